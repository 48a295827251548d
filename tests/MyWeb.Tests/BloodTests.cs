using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MyWeb.Tests
{
    /// <summary>
    /// J37-J44 献血页面（HomeController，数据在DBEntities库）
    /// </summary>
    public class BloodTests
    {
        private const string Login = "Please Login first";

        private static object Db(string sql, params SqlParameter[] parameters)
        {
            // Reads the DBEntities database directly, bypassing the site; ExecuteScalar gives the
            // first column of the first row, or null when nothing matches.
            using (var conn = new SqlConnection("Data Source=127.0.0.1,1433;Initial Catalog=DBEntities;User ID=sa;Password=MyWeb;"))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        private static string NewName()
        {
            // "b" plus the first 10 hex characters of a new Guid, 11 characters in all; unique per
            // call so tests never share users.
            return "b" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// 通过注册页注册一个献血者，返回其用户名（密码secret1，邮箱 用户名@mail.example）
        /// </summary>
        private static string SignUp(SiteClient client, string blood = "A+")
        {
            var name = NewName();
            // Cell is "139" plus the 8 hex characters after the leading "b", 11 characters in all.
            var form = new Dictionary<string, string> { { "username", name }, { "password", "secret1" }, { "fullname", "全名" + name }, { "email", name + "@mail.example" }, { "bloodgroup", blood }, { "Cell", "139" + name.Substring(1, 8) } };
            Assert.Equal("You have been registered successfully", client.Post("/Home/saveUser", form));
            return name;
        }

        private static string LogIn(SiteClient client, string name, string password = "secret1")
        {
            // The site answers with a redirect path on success and "Not" on a wrong password,
            // which callers compare against.
            return client.Post("/Home/Login", new Dictionary<string, string> { { "userid", name }, { "password", password } });
        }

        /// <summary>
        /// 管理员：DBEntities.sql 自带的Users行（admin / admin123）
        /// </summary>
        private static SiteClient Admin()
        {
            var client = new SiteClient();
            Assert.Equal("/Home/AdminDashboard", LogIn(client, "admin", "admin123"));
            return client;
        }

        private static List<string> Events(string html)
        {
            // Lazy match, so each event item is captured separately, in page order; items whose
            // text spans a line break are not matched.
            return Regex.Matches(html, "<li class=\"event\">(.*?)</li>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        [Fact]
        public void J37_SignUpLogInAndLogOut()
        {
            var client = new SiteClient();
            Assert.Contains("action=\"/Home/saveUser\"", client.Get("/Home/Signup"));
            var name = SignUp(client);
            Assert.Contains("action=\"/Home/Login\"", client.Get("/Home/Index"));
            Assert.Equal("/Home/Dashboard", LogIn(client, name));
            Assert.Contains("献血活动", client.Get("/Home/Dashboard"));
            Assert.Contains("action=\"/Home/Login\"", client.Get("/Home/logout"));
            Assert.Contains(Login, client.Get("/Home/Dashboard"));
        }

        [Fact]
        public void LoginAnswersNotOnWrongPasswordAndPagesNeedLogin()
        {
            var client = new SiteClient();
            var name = SignUp(client);
            Assert.Equal("Not", LogIn(client, name, "wrong"));
            // Every page, including RequestBlood with a contact argument, must answer with the
            // login prompt when no one is logged in.
            foreach (var page in new[] { "Dashboard", "AdminDashboard", "Announcement", "Evaluation", "SimpleSearch", "profile", "DeleteUser", "AddUser", "RequestBlood?contact=a@mail.example;1" })
            {
                Assert.Contains(Login, client.Get("/Home/" + page));
            }
            Assert.Equal(Login, client.Post("/Home/SetPassword", new Dictionary<string, string> { { "oldpassword", "secret1" }, { "newpassword", "x" } }));
            // This client never logged in, so the search must not reveal the new user.
            Assert.DoesNotContain(name, client.Get("/Home/SearchResult?q=" + name));
        }

        [Fact]
        public void J38_AdminAnnouncesAndDashboardsShowEvents()
        {
            var admin = Admin();
            Assert.Contains("action=\"/Home/makeAnnouncement\"", admin.Get("/Home/Announcement"));
            var post = "献血活动" + NewName();
            Assert.Equal("Event has been added", admin.Post("/Home/makeAnnouncement", new Dictionary<string, string> { { "date", "2024-06-14" }, { "comments", post } }));
            // [0] is the newest event; this holds only if no other announcement is posted between
            // the post and this read.
            Assert.Contains(post, Events(admin.Get("/Home/AdminDashboard"))[0]);

            var user = new SiteClient();
            LogIn(user, SignUp(user));
            Assert.Contains(post, Events(user.Get("/Home/Dashboard"))[0]);
        }

        [Fact]
        public void DashboardPagesThreeEventsNewestFirst()
        {
            var admin = Admin();
            // Four posts, three per page, newest first: page 1 holds posts[3], posts[2], posts[1]
            // and page 2 starts with posts[0].
            var posts = Enumerable.Range(1, 4).Select(i => "活动" + i + NewName()).ToList();
            foreach (var post in posts)
            {
                admin.Post("/Home/makeAnnouncement", new Dictionary<string, string> { { "date", "2024-06-14" }, { "comments", post } });
            }
            var first = admin.Get("/Home/Dashboard");
            Assert.Equal(3, Events(first).Count);
            Assert.Contains(posts[3], Events(first)[0]);
            Assert.Contains(posts[1], Events(first)[2]);
            Assert.Contains("href=\"/Home/Dashboard?page=2\"", first);
            Assert.Contains(posts[0], Events(admin.Get("/Home/Dashboard?page=2"))[0]);
        }

        [Fact]
        public void AdminPagesRefuseAPlainUser()
        {
            var client = new SiteClient();
            LogIn(client, SignUp(client));
            foreach (var page in new[] { "AdminDashboard", "Announcement", "DeleteUser", "AddUser" })
            {
                Assert.Contains(Login, client.Get("/Home/" + page));
            }
            Assert.Equal(Login, client.Post("/Home/makeAnnouncement", new Dictionary<string, string> { { "date", "2024-06-14" }, { "comments", "x" } }));
            var other = SignUp(new SiteClient());
            Assert.Equal(Login, client.Post("/Home/Delete", new Dictionary<string, string> { { "username", other }, { "email", other + "@mail.example" } }));
            // A fresh login still works, proving the refused delete removed nothing.
            Assert.Equal("/Home/Dashboard", LogIn(new SiteClient(), other));
        }

        [Fact]
        public void J39_SearchDonorsByBloodGroupOrAnyField()
        {
            var client = new SiteClient();
            var name = SignUp(client, "AB-");
            LogIn(client, name);
            Assert.Contains("action=\"/Home/SimpleSearchResult\"", client.Get("/Home/SimpleSearch"));
            var byBlood = JArray.Parse(client.Get("/Home/SimpleSearchResult?q=" + Uri.EscapeDataString("AB-")));
            // Search rows carry the full name in value, blood group in detail1 and email in
            // detail3.
            Assert.Contains(byBlood, x => (string)x["value"] == "全名" + name);
            Assert.All(byBlood, x => Assert.Contains("AB-", (string)x["detail1"]));
            // The name is unique, so Single throws unless exactly one row matches.
            var any = JArray.Parse(client.Get("/Home/SearchResult?q=" + name));
            Assert.Equal("AB-", (string)any.Single()["detail1"]);
            Assert.Equal(name + "@mail.example", (string)any.Single()["detail3"]);
        }

        [Fact]
        public void J40_FeedbackIsSaved()
        {
            var client = new SiteClient();
            var name = SignUp(client);
            LogIn(client, name);
            Assert.Contains("action=\"/Home/saveFeedback\"", client.Get("/Home/Evaluation"));
            Assert.Equal("Thanks for giving us valuable feedback", client.Post("/Home/saveFeedback", new Dictionary<string, string> { { "performance", "好" }, { "comments", "很方便" } }));
            // Saved under the author's UserName, with the comments field in comment1.
            Assert.Equal("很方便", Db("SELECT comment1 FROM Comments WHERE UserName = @n", new SqlParameter("@n", name)));
        }

        [Fact]
        public void J41_ForgottenPasswordNeedsNameAndEmail()
        {
            var client = new SiteClient();
            var name = SignUp(client);
            Assert.Contains("action=\"/Home/GetPassword\"", client.Get("/Home/ForgetPassword"));
            Assert.Equal("Your Password is secret1", client.Post("/Home/GetPassword", new Dictionary<string, string> { { "username", name }, { "email", name + "@mail.example" } }));
            Assert.Equal("Invalid information", client.Post("/Home/GetPassword", new Dictionary<string, string> { { "username", name }, { "email", "other@mail.example" } }));
        }

        [Fact]
        public void J42_ProfileUpdateAndPasswordChange()
        {
            var client = new SiteClient();
            var name = SignUp(client);
            LogIn(client, name);
            Assert.Contains("value=\"全名" + name + "\"", client.Get("/Home/profile"));
            var form = new Dictionary<string, string> { { "username", name }, { "fullname", "新名字" }, { "email", name + "@mail.example" }, { "bloodgroup", "B+" }, { "Cell", "12345" } };
            Assert.Equal("Your Profile has been updated", client.Post("/Home/UpdateProfile", form));
            Assert.Contains("value=\"新名字\"", client.Get("/Home/profile"));

            Assert.Contains("action=\"/Home/SetPassword\"", client.Get("/Home/ChangePassword"));
            Assert.Equal("Your password has been changed", client.Post("/Home/SetPassword", new Dictionary<string, string> { { "oldpassword", "secret1" }, { "newpassword", "secret2" } }));
            // A separate client proves the new password was stored, not just kept in the session.
            Assert.Equal("/Home/Dashboard", LogIn(new SiteClient(), name, "secret2"));
        }

        [Fact]
        public void SetPasswordRefusesWrongOldPassword()
        {
            var client = new SiteClient();
            var name = SignUp(client);
            LogIn(client, name);
            Assert.Equal("Invalid information", client.Post("/Home/SetPassword", new Dictionary<string, string> { { "oldpassword", "wrong" }, { "newpassword", "secret2" } }));
            Assert.Equal("/Home/Dashboard", LogIn(new SiteClient(), name));
        }

        [Fact]
        public void J43_AdminAddsAndDeletesUsers()
        {
            var admin = Admin();
            Assert.Contains("action=\"/Home/saveUser\"", admin.Get("/Home/AddUser"));
            // SignUp through the admin session still posts to saveUser and expects the same
            // success text.
            var name = SignUp(admin);
            Assert.Contains("action=\"/Home/UpdateProfile\"", admin.Get("/Home/UpdateUser"));
            Assert.Contains("action=\"/Home/Delete\"", admin.Get("/Home/DeleteUser"));
            var form = new Dictionary<string, string> { { "username", name }, { "email", name + "@mail.example" } };
            Assert.Equal("User has been deleted", admin.Post("/Home/Delete", form));
            // Deleting the same user again must report it missing.
            Assert.Equal("No such user found", admin.Post("/Home/Delete", form));
            Assert.Equal("Not", LogIn(new SiteClient(), name));
        }

        [Fact]
        public void J44_RequestBloodFromADonor()
        {
            var client = new SiteClient();
            LogIn(client, SignUp(client));
            Assert.Contains("action=\"/Home/RequestBlood\"", client.Get("/Home/SimpleSearch"));
            // 这台机器连不上邮件服务器：页面如实说没有发出
            Assert.Contains("献血请求发送失败", client.Get("/Home/RequestBlood?contact=" + Uri.EscapeDataString("donor@mail.example;13900000000")));
        }
    }
}
