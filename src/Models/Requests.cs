/*
 * Carries form input for login, registration and forum editing as plain settable properties with
 * no validation. Checks such as matching Password against RePassword, or verifying
 * VerificationCode, are left to the callers.
 */
namespace MyWeb.Models
{
    /// <summary>
    /// 登录
    /// </summary>
    public class LoginRequest
    {
        public string LoginId { get; set; }

        public string Password { get; set; }

        public string VerificationCode { get; set; }

        /// <summary>
        /// 自动登录
        /// </summary>
        public bool AutoLogin { get; set; }
    }

    /// <summary>
    /// 注册
    /// </summary>
    public class RegisterRequest
    {
        public string LoginId { get; set; }

        public string Password { get; set; }

        public string RePassword { get; set; }

        public string VerificationCode { get; set; }
    }

    /// <summary>
    /// 板块编辑
    /// </summary>
    public class ForumRequest
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Icon { get; set; }

        public string Description { get; set; }

        public int? Sort { get; set; }

        /// <summary>
        /// ForumManagerUserIds below is a single comma-separated string, so it has to be split and
        /// parsed into ids before use.
        /// </summary>
        public string Tags { get; set; }

        /// <summary>
        /// 版主用户Id（用,分隔）
        /// </summary>
        public string ForumManagerUserIds { get; set; }
    }
}
