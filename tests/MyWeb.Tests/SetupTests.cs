/*
 * Checks the install wizard, the verification code and the front home page against the shared
 * site. InstalledSite.Answers holds four answers from the install steps, and the third is a
 * refusal for a bad e-mail format. Once the site is installed, further install requests are
 * refused, step 2 redirects home, and the administrator can still log in.
 */
using System.Collections.Generic;
using Xunit;

namespace MyWeb.Tests
{
    /// <summary>
    /// J1 安装向导, J2 验证码图片, J3 首页
    /// </summary>
    [Collection("Site")]
    public class SetupTests
    {
        [Fact]
        public void InstallWizardWritesConfigCreatesSchemaAndAdministrator()
        {
            Assert.Equal(4, InstalledSite.Answers.Count);
            Assert.Contains("\"success\":true", InstalledSite.Answers[0]);
            Assert.Contains("\"success\":true", InstalledSite.Answers[1]);
            Assert.Contains("邮箱格式错误", InstalledSite.Answers[2]);
            Assert.Contains("\"success\":true", InstalledSite.Answers[3]);

            var client = new SiteClient();
            // A second install is refused with the repeat-install message, whatever the database
            // fields say.
            var again = client.PostJson("/Utility/Install", new Dictionary<string, string> { { "dbAddress", "127.0.0.1,1433" }, { "dbName", "x" }, { "userId", "sa" }, { "password", "x" } });
            Assert.Equal("重复安装，请刷新后重试", (string)again["message"]);
            // After installing, step 2 of the wizard just redirects to the home page.
            Assert.Equal("/", client.RedirectOf("/Utility/Install/Step2"));
            client.LoginManage();
        }

        [Fact]
        public void InstallStepsRefuseMissingFieldsShortNamesAndForgedToken()
        {
            var client = new SiteClient();
            // Checks run in order: empty site name, login id shorter than 6 characters, password
            // longer than 15. The forged csrf token is refused only once every field passes, so
            // each step fixes one field to reach the next check.
            var form = new Dictionary<string, string> { { "csrf", "forged" }, { "siteName", "" }, { "siteAddress", "http://x" }, { "email", "a@b.com" }, { "loginId", "admin1" }, { "password", "secret1" }, { "nickname", "n" } };
            Assert.Equal("站点名称不能为空", (string)client.PostJson("/Utility/Install/Step2", form)["message"]);
            form["siteName"] = "x";
            form["loginId"] = "adm";
            Assert.Equal("用户名最短为6个字符", (string)client.PostJson("/Utility/Install/Step2", form)["message"]);
            form["loginId"] = "admin1";
            // Seventeen characters, two over the limit.
            form["password"] = "12345678901234567";
            Assert.Equal("密码最长为15个字符", (string)client.PostJson("/Utility/Install/Step2", form)["message"]);
            form["password"] = "secret1";
            Assert.Equal("非法请求，请刷新页面重试", (string)client.PostJson("/Utility/Install/Step2", form)["message"]);
        }

        [Fact]
        public void VerificationCodeImageKeepsFourDigitsForTheForms()
        {
            var client = new SiteClient();
            var code = client.ReadVerificationCode();
            Assert.Matches("^[0-9]{4}$", code);
            // A wrong code is refused with the code error, and a login through Login with a fresh
            // code then succeeds.
            var wrong = client.PostJson("/Login/Index", new Dictionary<string, string> { { "LoginId", SiteClient.AdminLoginId }, { "Password", SiteClient.AdminPassword }, { "VerificationCode", code == "1234" ? "4321" : "1234" } });
            Assert.Equal("验证码错误", (string)wrong["message"]);
            Assert.True((bool)client.Login(SiteClient.AdminLoginId, SiteClient.AdminPassword)["success"]);
        }

        [Fact]
        public void HomePageShowsSiteNameListsAndPartials()
        {
            var client = new SiteClient();
            // A visitor sees the site name, the latest articles, latest posts and recent logins
            // sections, and a login link; /Main/Index shows the site name too.
            var html = client.Get("/");
            Assert.Contains(SiteClient.SiteName, html);
            Assert.Contains("最新文章", html);
            Assert.Contains("最新帖子", html);
            Assert.Contains("最近登录", html);
            Assert.Contains("href=\"/Login\"", html);
            Assert.Contains(SiteClient.SiteName, client.Get("/Main/Index"));
        }
    }
}
