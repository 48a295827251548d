/*
 * Carries a user's id, login id, type, database roles and permission strings.
 */
namespace MyWeb.Models
{
    public class UserInfo
    {
        public int Id { get; set; }
        public string LoginId { get; set; }
        public EnumUserType Type { get; set; }
        public Database.Role[] Roles { get; set; }
        public string[] Permissions { get; set; }
    }
}
