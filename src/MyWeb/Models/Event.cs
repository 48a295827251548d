/*
 * Plain data record for an event post. Its date is stored as a string.
 */
namespace MyWeb.Models
{
    public class Event
    {
        public int Id { get; set; }
        public string username { get; set; }
        public string Post { get; set; }
        public string date { get; set; }
    }
}
