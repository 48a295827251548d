/*
 * Plain data record for a comment, with an Id key and three string fields.
 */
namespace MyWeb.Models
{
    public class Comment
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string performance { get; set; }
        public string comment1 { get; set; }
    }
}
