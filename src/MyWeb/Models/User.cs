namespace MyWeb.Models
{
    public class User
    {
        public int Id { get; set; }
        public string username { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Blood { get; set; }
        public string Type { get; set; }
        public string Cell { get; set; }
    }
}
