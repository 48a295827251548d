/*
 * Tests the public site and the user centre from outside: articles, comments, registration and
 * login, the profile, daily sign-in and experience, and the user's own articles, comments, posts,
 * messages, favorites and likes. Fixtures with no front-end page, such as categories and published
 * articles, are inserted straight into the database. Everything under test goes through SiteClient
 * requests and is checked in the returned HTML or JSON, then in table rows. Helpers wrap the
 * comment post, multipart posts carrying a generated PNG, and the token-bearing delete forms that
 * pages render. A random key in every name keeps each test's rows apart on shared lists.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

namespace MyWeb.Tests
{
    /// <summary>
    /// J4-J14 前台：文章、评论、注册登录、个人中心、签到、我的文章/评论/帖子/消息/收藏、点赞
    /// </summary>
    [Collection("Site")]
    public class FrontTests
    {
        /// <summary>
        /// Eight hex characters from a new Guid per test instance, appended to titles, names and
        /// messages.
        /// </summary>
        private readonly string key = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// 新分类（站点没有前台页面建分类）
        /// </summary>
        private static int NewCategory(string name)
        {
            // The category's Tags column is set to its name as well.
            return (int)SiteDb.Scalar("INSERT INTO Categories (Name, Tags) OUTPUT INSERTED.Id VALUES (@name, @name)", new SqlParameter("@name", name));
        }

        /// <summary>
        /// 已发布的文章（审核在后台）
        /// </summary>
        private static int NewArticle(string title, string tags = null, string content = "<p>正文</p>", int? categoryId = null, int status = 2)
        {
            // categoryId and tags go in as DBNull when null, since a SqlParameter whose Value is
            // null is not sent.
            return (int)SiteDb.Scalar("INSERT INTO Articles (CategoryId, Title, Description, Tags, AContent, Status) OUTPUT INSERTED.Id VALUES (@categoryId, @title, @title, @tags, @content, @status)",
                new SqlParameter("@categoryId", (object)categoryId ?? DBNull.Value), new SqlParameter("@title", title), new SqlParameter("@tags", (object)tags ?? DBNull.Value),
                new SqlParameter("@content", content), new SqlParameter("@status", status));
        }

        private static int UserId(string loginId)
        {
            return (int)SiteDb.Scalar("SELECT Id FROM Users WHERE LoginId=@loginId", new SqlParameter("@loginId", loginId));
        }

        private static object ArticleField(int id, string column)
        {
            // Returns the raw, boxed column value, so callers compare it with an int or bool of
            // the column's type.
            return SiteDb.Scalar("SELECT " + column + " FROM Articles WHERE Id=@id", new SqlParameter("@id", id));
        }

        private static JObject Comment(SiteClient client, int articleId, object targetCommentId, string text)
        {
            // targetCommentId is an object so a test can pass 0 for a top-level comment or the Id
            // token of an earlier reply; it is sent through ToString. Each call reads a fresh
            // verification code.
            return client.PostJson("/Articles/Comments", new Dictionary<string, string> { { "ArticleId", articleId.ToString() }, { "TargetCommentId", targetCommentId.ToString() }, { "CContent", text }, { "VerificationCode", client.ReadVerificationCode() } });
        }

        /// <summary>
        /// multipart表单，附一张width x height的png图片
        /// </summary>
        private static JObject PostWithImage(SiteClient client, string path, Dictionary<string, string> form, string fileField, int width, int height)
        {
            // The PNG is generated at the requested size, and the response is parsed as JSON by
            // SiteClient.Json.
            return SiteClient.Json(path, client.PostMultipart(path, form, fileField, new ByteArrayContent(SiteClient.Png(width, height))));
        }

        /// <summary>
        /// 提交页面上的删除表单（带表单中的防伪令牌），返回跳转地址
        /// </summary>
        private static string SubmitDelete(SiteClient client, string html, string action)
        {
            // The regex finds the form with this action and takes the value of the hidden token
            // input, which must directly follow the form tag. Posting that token back returns the
            // redirect target.
            var token = SiteClient.Find(html, "action=\"" + action + "\"[^>]*><input name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
            return client.RedirectOf(action, new Dictionary<string, string> { { "__RequestVerificationToken", token } });
        }

        private static int Unread(string html)
        {
            // Reads the first number rendered inside the unread element.
            return int.Parse(SiteClient.Find(html, "class=\"unread\">(\\d+)<"));
        }

        [Fact]
        public void J4_ArticleListsLatestByCategoryTagAndSearchArePaged()
        {
            var categoryId = NewCategory("分类" + key);
            NewArticle("文章" + key + "甲", "标签" + key, categoryId: categoryId);
            NewArticle("文章" + key + "乙", "标签" + key, categoryId: categoryId);
            var client = new SiteClient();

            Assert.Contains("文章" + key + "乙", client.Get("/Articles"));
            // With pageSize=1 only the newer article fits page 1, so lists are newest first and
            // the pager links to page 2.
            var html = client.Get("/Articles/Categories/" + categoryId + "?pageSize=1");
            Assert.Contains("<h1>分类" + key, html);
            Assert.Contains("文章" + key + "乙", html);
            Assert.DoesNotContain("文章" + key + "甲", html);
            Assert.Contains("文章" + key + "甲", client.Get("/Articles/Categories/" + categoryId + "?pageSize=1&page=2"));
            Assert.Contains("Page=2\">2</a>", html);
            // The tag is escaped because it contains non-ASCII characters.
            Assert.Contains("文章" + key + "甲", client.Get("/Articles/Tags?wd=" + Uri.EscapeDataString("标签" + key)));
            Assert.Contains("文章" + key + "甲", client.Get("/Articles/Search?wd=" + key));
            // An empty search term redirects to the home page.
            Assert.Equal("/", client.RedirectOf("/Articles/Search?wd="));
        }

        [Fact]
        public void J5_ArticlePageShowsContentsTagsCountsAndRemembersTheRead()
        {
            // The content has two h2 headings, one h3 and one image, to check the generated table
            // of contents and the image numbering.
            var id = NewArticle("阅读" + key, "甲" + key + ",乙" + key, "<h2>第一章</h2><h3>第一节</h3><p><img src=\"/a.png\" /></p><h2>第二章</h2>", NewCategory("分类" + key));
            var today = new SqlParameter("@date", DateTime.Today);
            // Today's read total is taken before the visit, with ISNULL for a day without a row
            // yet, so only the change is compared.
            var readsToday = Convert.ToInt32(SiteDb.Scalar("SELECT ISNULL(SUM(Quantity), 0) FROM ArticleStats WHERE Type=1 AND Date=@date", today));
            var client = new SiteClient();

            var html = client.Get("/Articles/Content/" + id);
            // Headings get ids id0, id1, id2 in document order regardless of level, and the
            // contents list links to them. Images are numbered from 0.
            Assert.Contains("<h2 id=\"id0\">第一章</h2>", html);
            Assert.Contains("<a href=\"#id1\">第一节</a>", html);
            Assert.Contains("<a href=\"#id2\">第二章</a>", html);
            Assert.Contains("data-image-id=\"0\"", html);
            // Comma-separated tags are shown as separate links.
            Assert.Contains(">乙" + key + "</a>", html);
            Assert.Contains("分类" + key, html);
            Assert.Equal(1, ArticleField(id, "ReadQuantity"));
            Assert.Equal(readsToday + 1, Convert.ToInt32(SiteDb.Scalar("SELECT SUM(Quantity) FROM ArticleStats WHERE Type=1 AND Date=@date", new SqlParameter("@date", DateTime.Today))));
            // The ReadRecords cookie holds the visited Id, and the home page lists it first under
            // recent reads.
            Assert.Equal(id.ToString(), client.Cookies.GetCookies(new Uri(SiteClient.BaseUrl))["ReadRecords"].Value);
            Assert.Matches("最近阅读</h3>\\s*<ul>\\s*<li><a href=\"/Articles/Content/" + id + "\"", client.Get("/"));

            // An article with status 1 is not shown; its page redirects home.
            Assert.Equal("/", client.RedirectOf("/Articles/Content/" + NewArticle("未审核" + key, status: 1)));
        }

        [Fact]
        public void J6_CommentOnAnArticleAndReplyToAComment()
        {
            var id = NewArticle("评论" + key);
            var anonymous = new SiteClient();
            // Target 0 makes a top-level comment. An anonymous client is accepted and shown as the
            // anonymous user.
            var first = Comment(anonymous, id, 0, "匿名评论" + key);
            Assert.True((bool)first["success"], first.ToString());
            Assert.Equal("匿名用户", (string)first["data"]["Nickname"]);

            var user = new SiteClient();
            var loginId = user.RegisterNewUser();
            var reply = Comment(user, id, first["data"]["Id"], "回复" + key);
            // A new user's nickname is their login Id, and the reply names the anonymous author as
            // its target.
            Assert.Equal(loginId, (string)reply["data"]["Nickname"]);
            Assert.Equal("匿名用户", (string)reply["data"]["TargetNickname"]);

            var html = anonymous.Get("/Articles/Content/" + id);
            Assert.Contains("匿名评论" + key, html);
            Assert.Contains("回复 #" + first["data"]["Id"], html);
            // The comment and the reply both count toward CommentQuantity.
            Assert.Equal(2, ArticleField(id, "CommentQuantity"));
        }

        [Fact]
        public void CommentRefusesReplyToOneselfWrongCodeAndUnknownTarget()
        {
            var id = NewArticle("评论规则" + key);
            var user = new SiteClient();
            user.RegisterNewUser();
            var own = Comment(user, id, 0, "自己的评论");
            // Replying to one's own comment is refused, and so is a target Id that does not exist.
            Assert.Equal("无法评论自己", (string)Comment(user, id, own["data"]["Id"], "回复自己")["message"]);
            Assert.Equal("TargetCommentId不存在", (string)Comment(user, id, 999999999, "x")["message"]);
            // Whitespace-only content counts as empty.
            Assert.Equal("内容不能为空", (string)Comment(user, id, 0, " ")["message"]);

            var code = user.ReadVerificationCode();
            // Picks whichever of two codes differs from the real one, so the code sent is always
            // wrong.
            var wrong = user.PostJson("/Articles/Comments", new Dictionary<string, string> { { "ArticleId", id.ToString() }, { "TargetCommentId", "0" }, { "CContent", "x" }, { "VerificationCode", code == "1234" ? "4321" : "1234" } });
            Assert.Equal("验证码错误", (string)wrong["message"]);
            // Only the first comment was stored; none of the refused attempts changed the count.
            Assert.Equal(1, ArticleField(id, "CommentQuantity"));
        }

        [Fact]
        public void J7_RegisterLogInWithRememberMeAndLogOut()
        {
            var client = new SiteClient();
            Assert.Contains("name=\"RePassword\"", client.Get("/Register"));
            Assert.Contains("name=\"AutoLogin\"", client.Get("/Login"));
            var loginId = client.RegisterNewUser();
            Assert.Contains(loginId, client.Get("/Web/Users"));

            // Logging out through the back-office logout action also ends the front-end session,
            // so the user centre redirects to login.
            client.Get("/Manage/Logout?returnUrl=/");
            Assert.Equal("/Login", client.RedirectOf("/Web/Users"));
            // The password is the one RegisterNewUser set. AutoLogin=true makes the response set
            // the cookie named M.
            var login = client.PostJson("/Login/Index", new Dictionary<string, string> { { "LoginId", loginId }, { "Password", "secret1" }, { "VerificationCode", client.ReadVerificationCode() }, { "AutoLogin", "true" } });
            Assert.Equal("登录成功", (string)login["message"]);

            var remembered = new SiteClient();
            // A new client holding only that cookie is shown as the user on the home page.
            remembered.Cookies.Add(new Uri(SiteClient.BaseUrl), new Cookie("M", client.Cookies.GetCookies(new Uri(SiteClient.BaseUrl))["M"].Value));
            Assert.Contains("<a href=\"/Web/Users\">" + loginId + "</a>", remembered.Get("/"));
        }

        [Fact]
        public void RegisterAndLoginRefuseTakenShortOrMismatchedNamesAndWrongPassword()
        {
            var client = new SiteClient();
            var loginId = client.RegisterNewUser();
            // One form is reused and changed step by step, so each post reaches the next check: a
            // taken name, a name shorter than 6, a non-alphanumeric name, then mismatched
            // passwords.
            var form = new Dictionary<string, string> { { "LoginId", loginId }, { "Password", "secret1" }, { "RePassword", "secret1" }, { "VerificationCode", client.ReadVerificationCode() } };
            Assert.Equal("用户名已存在", (string)client.PostJson("/Login/Register", form)["message"]);
            form["LoginId"] = "abc";
            Assert.Equal("用户名最短为6个字符", (string)client.PostJson("/Login/Register", form)["message"]);
            form["LoginId"] = "用户" + key;
            Assert.Equal("用户名只能包含数字或英文", (string)client.PostJson("/Login/Register", form)["message"]);
            form["LoginId"] = "u" + key;
            form["RePassword"] = "secret2";
            Assert.Equal("两次密码输入不一致", (string)client.PostJson("/Login/Register", form)["message"]);
            // A wrong password gets a message that does not say which part was wrong.
            Assert.Equal("用户名或密码错误", (string)client.Login(loginId, "secret2")["message"]);
        }

        [Fact]
        public void J8_ProfileWithPortraitUploadAndPasswordChange()
        {
            var client = new SiteClient();
            var loginId = client.RegisterNewUser();
            // The portrait is sent in the same multipart post as the profile fields.
            var result = PostWithImage(client, "/Web/Users", new Dictionary<string, string> { { "Nickname", "昵称" + key.Substring(0, 4) }, { "Email", key + "@myweb.com" }, { "Mobile", "13800000000" } }, "Portrait", 300, 300);
            Assert.True((bool)result["success"], result.ToString());
            var html = client.Get("/Web/Users");
            Assert.Contains("value=\"" + key + "@myweb.com\"", html);
            var portrait = SiteClient.Find(html, "<img src=\"(/Files/[^\"]+)\" alt=\"头像\"");
            // The 300x300 upload is stored scaled to a width of 128.
            using (var image = new Bitmap(new MemoryStream(new WebClient().DownloadData(SiteClient.BaseUrl + portrait))))
            {
                Assert.Equal(128, image.Width);
            }

            var reset = client.PostJson("/Web/Users/ResetPassword", new Dictionary<string, string> { { "OldPassword", "secret1" }, { "NewPassword", "secret2" }, { "RePassword", "secret2" } });
            Assert.True((bool)reset["success"], reset.ToString());
            // A new client logs in with the new password, showing the change was saved.
            Assert.True((bool)new SiteClient().Login(loginId, "secret2")["success"]);
        }

        [Fact]
        public void ProfileAndPasswordChangeRefuseBadInput()
        {
            var client = new SiteClient();
            client.RegisterNewUser();
            Assert.Equal("邮箱格式错误", (string)client.PostJson("/Web/Users", new Dictionary<string, string> { { "Nickname", "n" }, { "Email", "bad" } })["message"]);
            // Nine characters exceed the 1-to-8 nickname range.
            Assert.Equal("昵称长度应为1到8个字符", (string)client.PostJson("/Web/Users", new Dictionary<string, string> { { "Nickname", "123456789" } })["message"]);
            var form = new Dictionary<string, string> { { "OldPassword", "wrong1" }, { "NewPassword", "secret2" }, { "RePassword", "secret2" } };
            // Changing one field at a time shows the order of checks. With only the old password
            // wrong, that is the refusal. A mismatch is reported even with the wrong old password,
            // and a bad length even with a mismatch. So length comes first (6 to 15), then the
            // match, then the old password.
            Assert.Equal("旧密码不正确", (string)client.PostJson("/Web/Users/ResetPassword", form)["message"]);
            form["RePassword"] = "secret3";
            Assert.Equal("两次密码输入不一致", (string)client.PostJson("/Web/Users/ResetPassword", form)["message"]);
            form["NewPassword"] = "12345";
            Assert.Equal("密码最短为6个字符", (string)client.PostJson("/Web/Users/ResetPassword", form)["message"]);
            form["NewPassword"] = "12345678901234567";
            Assert.Equal("密码最长为15个字符", (string)client.PostJson("/Web/Users/ResetPassword", form)["message"]);
        }

        [Fact]
        public void J9_DailySignInAddsExperienceOnceADay()
        {
            var client = new SiteClient();
            var loginId = client.RegisterNewUser();
            // The first sign-in of the day gives 1 experience toward the 10 needed. A second
            // sign-in is refused, and only one ExpRecords row exists.
            var first = client.PostJson("/Web/Users/SignIn", new Dictionary<string, string>());
            Assert.Equal(1, (int)first["data"]["Exp"]);
            Assert.Equal(10, (int)first["data"]["NeedExp"]);
            Assert.Equal("今日已签到", (string)client.PostJson("/Web/Users/SignIn", new Dictionary<string, string>())["message"]);
            Assert.Contains("今日已签到", client.Get("/Web/Users"));
            Assert.Equal(1, SiteDb.Scalar("SELECT COUNT(1) FROM ExpRecords WHERE UserId=@id", new SqlParameter("@id", UserId(loginId))));
        }

        [Fact]
        public void ExpAddLevelsUpOnceSeveralTimesAndPastTheLvExpsTable()
        {
            // Lv, Exp 之前 => 签到+1后的 Lv, Exp, 下一级所需经验
            foreach (var c in new[] { new[] { 1, 8, 1, 9, 10 }, new[] { 1, 9, 2, 0, 20 }, new[] { 1, 29, 3, 0, 30 }, new[] { 20, 199, 21, 0, 10000 } })
            {
                var client = new SiteClient();
                var loginId = client.RegisterNewUser();
                // Each case gets a new user whose Lv and Exp are set directly, who then signs in
                // once. Lv1 at 8 goes to 9 of 10. At 9 the +1 reaches 10, giving Lv2 with 0 left
                // and 20 needed. At 29 the 30 points pay 10 and then 20, giving Lv3 with 0 left
                // and 30 needed. Lv20 at 199 reaches Lv21, past the level table, where 10000 is
                // needed.
                SiteDb.Execute("UPDATE Users SET Lv=@lv, Exp=@exp WHERE LoginId=@loginId", new SqlParameter("@lv", c[0]), new SqlParameter("@exp", c[1]), new SqlParameter("@loginId", loginId));
                var data = client.PostJson("/Web/Users/SignIn", new Dictionary<string, string>())["data"];
                Assert.Equal(new[] { c[2], c[3], c[4] }, new[] { (int)data["Lv"], (int)data["Exp"], (int)data["NeedExp"] });
                // TotalExp is 1 because the UPDATE sets only Lv and Exp, so the sign-in is the
                // only experience counted.
                Assert.Equal(1, SiteDb.Scalar("SELECT TotalExp FROM Users WHERE LoginId=@loginId", new SqlParameter("@loginId", loginId)));
            }
        }

        [Fact]
        public void J10_WriteEditAndDeleteMyArticleWithCoverImage()
        {
            var client = new SiteClient();
            client.RegisterNewUser();
            var categoryId = NewCategory("分类" + key);
            Assert.Contains("分类" + key, client.Get("/Web/Users/EditArticle"));
            // The form also sends IsTop and Sort. The checks below show both are ignored for a
            // user's own article: IsTop is not true and Sort is 50.
            var form = new Dictionary<string, string> { { "Title", "我的文章" + key }, { "CategoryId", categoryId.ToString() }, { "Description", "描述" }, { "Tags", "标签" }, { "AContent", "<h2>正文</h2>" }, { "verificationCode", client.ReadVerificationCode() }, { "IsTop", "true" }, { "Sort", "99" } };
            var result = PostWithImage(client, "/Web/Users/EditArticle", form, "CoverImg", 300, 200);
            Assert.True((bool)result["success"], result.ToString());
            var id = (int)SiteDb.Scalar("SELECT Id FROM Articles WHERE Title=@title", new SqlParameter("@title", "我的文章" + key));
            Assert.NotEqual(true, ArticleField(id, "IsTop"));
            Assert.Equal(50, ArticleField(id, "Sort"));
            var cover = (string)ArticleField(id, "CoverImg");
            Assert.StartsWith("/Files/", cover);
            client.Get(cover);
            Assert.Contains("我的文章" + key, client.Get("/Articles/Content/" + id));

            // 未上传封面：取内容中第一张足够大的本站图片，裁成240x160；不存在的、别处的图片跳过
            form = new Dictionary<string, string> { { "Title", "封面" + key }, { "CategoryId", categoryId.ToString() }, { "AContent", "<p><img src=\"/Files/none.png\" /><img src=\"http://127.0.0.1:1/a.png\" /><img src=\"" + SiteClient.BaseUrl + cover + "\" /></p>" }, { "verificationCode", client.ReadVerificationCode() } };
            Assert.True((bool)client.PostJson("/Web/Users/EditArticle", form)["success"]);
            // Only the third image qualifies: the cover uploaded above, given as an absolute URL
            // on this site.
            var generated = (string)SiteDb.Scalar("SELECT CoverImg FROM Articles WHERE Title=@title", new SqlParameter("@title", "封面" + key));
            Assert.StartsWith("/Files/images/", generated);
            using (var image = new Bitmap(new MemoryStream(new WebClient().DownloadData(SiteClient.BaseUrl + generated))))
            {
                Assert.Equal(new Size(240, 160), image.Size);
            }

            Assert.Contains("value=\"我的文章" + key + "\"", client.Get("/Web/Users/EditArticle/" + id));
            // Sending OldCoverImg with no new upload keeps the existing cover.
            form = new Dictionary<string, string> { { "Id", id.ToString() }, { "Title", "改过" + key }, { "CategoryId", categoryId.ToString() }, { "AContent", "<p>新</p>" }, { "OldCoverImg", cover }, { "verificationCode", client.ReadVerificationCode() } };
            Assert.True((bool)client.PostJson("/Web/Users/EditArticle", form)["success"]);
            Assert.Equal(cover, ArticleField(id, "CoverImg"));
            var html = client.Get("/Web/Users/Articles");
            Assert.Contains("改过" + key, html);
            // The listing links to the delete action. The delete itself is done later with the
            // token form from this same html.
            Assert.Contains("/Web/Users/DeleteArticle/" + id, html);

            // 删除只经页面上带令牌的表单：链接和没有令牌的提交都不删除
            client.Send(HttpMethod.Get, "/Web/Users/DeleteArticle/" + id);
            client.Post("/Web/Users/DeleteArticle/" + id, new Dictionary<string, string>());
            Assert.Equal(false, ArticleField(id, "IsDelete"));
            // A successful delete redirects back to the article list and sets IsDelete rather than
            // removing the row.
            Assert.Equal("/Web/Users/Articles", SubmitDelete(client, html, "/Web/Users/DeleteArticle/" + id));
            Assert.Equal(true, ArticleField(id, "IsDelete"));
            Assert.DoesNotContain("改过" + key, client.Get("/Web/Users/Articles"));
        }

        [Fact]
        public void J11_MyCommentsAndMyPosts()
        {
            var id = NewArticle("文章" + key);
            // The other comment comes from an anonymous client, so the reply's target shows as the
            // anonymous user in the list.
            var other = Comment(new SiteClient(), id, 0, "别人的评论" + key);
            var client = new SiteClient();
            var userId = UserId(client.RegisterNewUser());
            Comment(client, id, other["data"]["Id"], "我的回复" + key);
            var html = client.Get("/Web/Users/Comments");
            Assert.Contains("文章" + key, html);
            Assert.Contains("我的回复" + key, html);
            Assert.Contains("回复 匿名用户: 别人的评论" + key, html);

            // The post is inserted with only a user, title and content, which is enough for it to
            // appear under the user's posts.
            var postId = (int)SiteDb.Scalar("INSERT INTO Posts (UserId, Title, PContent) OUTPUT INSERTED.Id VALUES (@userId, @title, N'内容')", new SqlParameter("@userId", userId), new SqlParameter("@title", "帖子" + key));
            Assert.Contains("<a href=\"/Forums/Detail/" + postId + "\">帖子" + key + "</a>", client.Get("/Web/Users/Posts"));
        }

        [Fact]
        public void J12_MessageFromTheAdministratorIsListedReadAndDeleted()
        {
            var client = new SiteClient();
            client.RegisterNewUser();
            // The unread count is taken before the administrator sends anything, so only the
            // change is checked.
            var unread = Unread(client.Get("/"));
            var admin = new SiteClient();
            admin.LoginManage();
            // A Public message also reaches the user registered above.
            Assert.True((bool)admin.PostJson("/Manage/Messages/Edit", new Dictionary<string, string> { { "Title", "通知" + key }, { "MContent", "通知内容" + key }, { "Type", "Public" } })["success"]);

            var html = client.Get("/Web/Users/Messages");
            Assert.Equal(unread + 1, Unread(html));
            // The message Id is taken from its link in the list.
            var id = SiteClient.Find(html, "<a href=\"/Web/Users/Message/(\\d+)\">通知" + key);
            Assert.Contains("/Web/Users/ReadMessage/" + id, html);
            html = client.Get("/Web/Users/Message/" + id);
            Assert.Contains("通知内容" + key, html);
            // Opening the message marks it read, taking the count back to its earlier value.
            Assert.Equal(unread, Unread(html));

            // Deletion goes through the page's token form, like the article delete.
            SubmitDelete(client, html, "/Web/Users/DeleteMessage/" + id);
            Assert.DoesNotContain("通知" + key, client.Get("/Web/Users/Messages"));
        }

        [Fact]
        public void CheckNewMessagesDeliversNewPublicAndOwnPrivateMessagesOnly()
        {
            // This public message is dated a day before the user registers and must not be
            // delivered. Nor must the deleted one or the private message to the other user. Only
            // the private message to this user and the new public message are listed.
            SiteDb.Execute("INSERT INTO Messages (Title, MContent, Type, CreateTime) VALUES (@title, N'x', 1, @time)", new SqlParameter("@title", "旧公告" + key), new SqlParameter("@time", DateTime.Now.AddDays(-1)));
            var client = new SiteClient();
            var userId = UserId(client.RegisterNewUser());
            var otherId = UserId(new SiteClient().RegisterNewUser());
            var admin = new SiteClient();
            admin.LoginManage();
            admin.PostJson("/Manage/Messages/Edit", new Dictionary<string, string> { { "Title", "私信" + key }, { "MContent", "x" }, { "Type", "Private" }, { "userIds", userId.ToString() } });
            admin.PostJson("/Manage/Messages/Edit", new Dictionary<string, string> { { "Title", "别人的私信" + key }, { "MContent", "x" }, { "Type", "Private" }, { "userIds", otherId.ToString() } });
            SiteDb.Execute("INSERT INTO Messages (Title, MContent, Type, IsDelete) VALUES (@title, N'x', 1, 1)", new SqlParameter("@title", "已删公告" + key));
            SiteDb.Execute("INSERT INTO Messages (Title, MContent, Type) VALUES (@title, N'x', 1)", new SqlParameter("@title", "新公告" + key));

            var html = client.Get("/Web/Users/Messages");
            Assert.Contains("私信" + key, html);
            Assert.Contains("新公告" + key, html);
            Assert.DoesNotContain("旧公告" + key, html);
            Assert.DoesNotContain("别人的私信" + key, html);
            Assert.DoesNotContain("已删公告" + key, html);
            var unread = Unread(html);

            // ReadMessage without an Id marks all messages read, so the unread count drops to 0.
            client.Get("/Web/Users/ReadMessage");
            Assert.Equal(0, Unread(client.Get("/Web/Users/Messages?IsRead=true")));
            // At least the private message and the new public one were unread before.
            Assert.True(unread >= 2);
        }

        [Fact]
        public void J13_FavoriteAnArticleListAndRemoveIt()
        {
            var id = NewArticle("收藏" + key);
            var form = new Dictionary<string, string> { { "referenceId", id.ToString() }, { "referenceType", "Article" } };
            // Without login the endpoint answers 401 rather than a JSON message.
            Assert.Equal(HttpStatusCode.Unauthorized, new SiteClient().Send(HttpMethod.Post, "/Utility/Favorites", form).StatusCode);
            var client = new SiteClient();
            client.RegisterNewUser();
            Assert.Equal(1, (int)client.PostJson("/Utility/Favorites", form)["data"]["count"]);
            // Favoriting twice leaves the count at 1, so each user counts once per article.
            Assert.Equal(1, (int)client.PostJson("/Utility/Favorites", form)["data"]["count"]);
            Assert.Contains("取消收藏(1)", client.Get("/Articles/Content/" + id));

            var html = client.Get("/Web/Users/Favorites");
            Assert.Contains("收藏" + key, html);
            // The favorite's delete link carries its own Id, found in the page, and is posted with
            // the page's token.
            SubmitDelete(client, html, "/Web/Users/DeleteFavorite/" + SiteClient.Find(html, "/Web/Users/DeleteFavorite/(\\d+)"));
            Assert.DoesNotContain("收藏" + key, client.Get("/Web/Users/Favorites"));

            // After favoriting again, the Delete endpoint removes it and returns a count of 0.
            client.PostJson("/Utility/Favorites", form);
            Assert.Equal(0, (int)client.PostJson("/Utility/Favorites/Delete", form)["data"]["count"]);
        }

        [Fact]
        public void J14_LikeAnArticleAndTakeItBack()
        {
            var id = NewArticle("点赞" + key);
            var form = new Dictionary<string, string> { { "referenceId", id.ToString() }, { "referenceType", "Article" }, { "type", "Zan" } };
            Assert.Equal(HttpStatusCode.Unauthorized, new SiteClient().Send(HttpMethod.Post, "/Utility/Behaviors", form).StatusCode);
            var client = new SiteClient();
            client.RegisterNewUser();
            Assert.Equal(1, (int)client.PostJson("/Utility/Behaviors", form)["data"]["count"]);
            // A second like by the same user leaves the count at 1, and the article page then
            // offers to take it back.
            Assert.Equal(1, (int)client.PostJson("/Utility/Behaviors", form)["data"]["count"]);
            Assert.Contains("取消赞(1)", client.Get("/Articles/Content/" + id));
            // Taking it back returns 0, and the page shows the plain like link again.
            Assert.Equal(0, (int)client.PostJson("/Utility/Behaviors/Delete", form)["data"]["count"]);
            Assert.Contains(">赞(0)", client.Get("/Articles/Content/" + id));
        }
    }
}
