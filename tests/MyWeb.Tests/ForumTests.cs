/*
 * Drives the forum pages and the upload endpoints through SiteClient, which keeps one cookie
 * session per instance. Results are checked in the returned HTML or JSON and directly in the
 * database through SiteDb. Static helpers seed forums, posts, replies and manager rows with SQL,
 * so a test goes through the web only for the step it checks. Other helpers wrap the form posts
 * for writing, replying, pinning and uploading. A random prefix in every name and title makes
 * assertions on shared pages and tables match only the test's own rows. The Site collection keeps
 * these tests from running in parallel with the collection's other tests.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using Xunit;

namespace MyWeb.Tests
{
    /// <summary>
    /// J15 论坛, J16 帖子详情, J17 发帖, J18 回复, J19 置顶, J20 上传
    /// </summary>
    [Collection("Site")]
    public class ForumTests
    {
        /// <summary>
        /// "f" plus eight hex characters, new for each test instance. This keeps forum names,
        /// titles and reply texts unique, which PostId and the reply lookups rely on.
        /// </summary>
        private readonly string prefix = "f" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static int NewForum(string name)
        {
            // OUTPUT INSERTED.Id returns the new identity, so the seeded forum, enabled and not
            // deleted, is known without a second query.
            return (int)SiteDb.Scalar("INSERT INTO Forums (Name, Description, Sort, IsEnable, IsDelete) OUTPUT INSERTED.Id VALUES (@n, N'板块说明', 50, 1, 0)", new SqlParameter("@n", name));
        }

        private static int UserId(string loginId)
        {
            return (int)SiteDb.Scalar("SELECT Id FROM Users WHERE LoginId=@l", new SqlParameter("@l", loginId));
        }

        private static void SetLv(string loginId, int lv)
        {
            SiteDb.Execute("UPDATE Users SET Lv=@lv WHERE LoginId=@l", new SqlParameter("@lv", lv), new SqlParameter("@l", loginId));
        }

        /// <summary>
        /// Seeded content always holds one image under /Files, which the detail page should render
        /// with the content-image class. daysAgo moves CreateTime back for the "today" figure. A
        /// null tag list is sent as DBNull because a SqlParameter whose Value is null is not sent
        /// at all.
        /// </summary>
        private static int NewPost(int forumId, int userId, string title, string tags = null, int isEnable = 1, int isDelete = 0, int comments = 0, int daysAgo = 0)
        {
            return (int)SiteDb.Scalar("INSERT INTO Posts (ForumId, UserId, Title, Tags, PContent, IsEnable, IsDelete, CommentQuantity, CreateTime) OUTPUT INSERTED.Id VALUES (@f, @u, @t, @tags, N'<p>内容<img src=\"/Files/a.png\" /></p>', @e, @d, @c, @time)",
                new SqlParameter("@f", forumId), new SqlParameter("@u", userId), new SqlParameter("@t", title), new SqlParameter("@tags", (object)tags ?? DBNull.Value),
                new SqlParameter("@e", isEnable), new SqlParameter("@d", isDelete), new SqlParameter("@c", comments), new SqlParameter("@time", DateTime.Now.AddDays(-daysAgo)));
        }

        private static int PostId(string title)
        {
            // Titles carry the test prefix, so this returns the one post the test wrote.
            return (int)SiteDb.Scalar("SELECT Id FROM Posts WHERE Title=@t", new SqlParameter("@t", title));
        }

        private static JObject WritePost(SiteClient client, int forumId, string title, int? id = null, string tags = "")
        {
            // Each call reads a fresh verification code through the same client. Passing an Id
            // turns the post into an edit of that post.
            var form = new Dictionary<string, string> { { "ForumId", forumId.ToString() }, { "Title", title }, { "Tags", tags }, { "PContent", "<p>" + title + "</p>" }, { "VerificationCode", client.ReadVerificationCode() } };
            if (id.HasValue)
            {
                form["Id"] = id.ToString();
            }
            return client.PostJson("/Forums/Edit", form);
        }

        private static JObject Reply(SiteClient client, int postId, string content, int? parentId = null, int? id = null, string code = null)
        {
            // code lets a test send a chosen verification code; when it is null, the client's
            // current code is read. ParentId makes the reply answer another reply, and Id edits an
            // existing reply.
            var form = new Dictionary<string, string> { { "PostId", postId.ToString() }, { "CContent", content }, { "VerificationCode", code ?? client.ReadVerificationCode() } };
            if (parentId.HasValue)
            {
                form["ParentId"] = parentId.ToString();
            }
            if (id.HasValue)
            {
                form["Id"] = id.ToString();
            }
            return client.PostJson("/Forums/Comment", form);
        }

        private static JObject Pin(SiteClient client, int postId, bool isTop)
        {
            // bool.ToString gives "True" or "False", lowered here to true or false.
            return client.PostJson("/Forums/PinToTop", new Dictionary<string, string> { { "PostId", postId.ToString() }, { "isTop", isTop.ToString().ToLower() } });
        }

        /// <summary>
        /// 用同一cookie上传文件（multipart/form-data）
        /// </summary>
        private static Tuple<HttpStatusCode, string> Upload(SiteClient client, string path, string field, string fileName, byte[] bytes)
        {
            // No other form fields are sent. The status code is kept alongside the body because
            // the image endpoint refuses with HTTP status codes, while the settings endpoint
            // answers with a JSON message.
            var response = client.PostMultipart(path, new Dictionary<string, string>(), field, new ByteArrayContent(bytes), fileName);
            return Tuple.Create(response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        private static byte[] Png()
        {
            // J20 compares the downloaded file with a second call, so it relies on the same size
            // giving the same bytes.
            return SiteClient.Png(4, 4);
        }

        [Fact]
        public void J15_ForumsShowForumsPagedPostsAndSearch()
        {
            var client = new SiteClient();
            var loginId = client.RegisterNewUser();
            var forumId = NewForum(prefix + "板块");
            NewPost(forumId, UserId(loginId), prefix + "第一帖");
            NewPost(forumId, UserId(loginId), prefix + "第二帖");

            var html = client.Get("/Forums");
            Assert.Contains("<a href=\"/Forums/Posts?forumId=" + forumId + "\">" + prefix + "板块</a>", html);
            Assert.Contains(prefix + "第二帖", html);

            // With pageSize=1 the newer post alone fills page 1, so listings are newest first and
            // a link to Page=2 appears.
            html = client.Get("/Forums/Posts?forumId=" + forumId + "&pageSize=1");
            Assert.Contains(prefix + "第二帖", html);
            Assert.DoesNotContain(prefix + "第一帖", html);
            Assert.Contains("Page=2", html);
            Assert.Contains(prefix + "第一帖", client.Get("/Forums/Posts?forumId=" + forumId + "&pageSize=1&page=2"));

            html = client.Get("/Forums/Search?wd=" + prefix);
            Assert.Contains(prefix + "第一帖", html);
            Assert.Contains(prefix + "板块", html);
            // The posts list without a forumId redirects back to the forum index.
            Assert.Equal("/Forums", client.RedirectOf("/Forums/Posts"));
        }

        [Fact]
        public void J16_DetailShowsContentPagedRepliesWithParentsAndCountsReads()
        {
            var client = new SiteClient();
            var userId = UserId(client.RegisterNewUser());
            var forumId = NewForum(prefix);
            var postId = NewPost(forumId, userId, prefix + "帖子");
            // Replies are inserted directly. The second has ParentId set to the first, so its
            // entry must quote the first reply in a blockquote just before its own content.
            var parentId = (int)SiteDb.Scalar("INSERT INTO PostComments (PostId, UserId, CContent) OUTPUT INSERTED.Id VALUES (@p, @u, N'一楼内容')", new SqlParameter("@p", postId), new SqlParameter("@u", userId));
            SiteDb.Execute("INSERT INTO PostComments (PostId, UserId, ParentId, CContent) VALUES (@p, @u, @parent, N'二楼内容')", new SqlParameter("@p", postId), new SqlParameter("@u", userId), new SqlParameter("@parent", parentId));

            var html = client.Get("/Forums/Detail/" + postId);
            Assert.Contains(prefix + "帖子", html);
            Assert.Contains("class=\"content-image\"", html);
            Assert.Contains("一楼内容", html);
            Assert.Matches("<blockquote class=\"parent\">[^<]*：一楼内容</blockquote>\\s*<div class=\"comment-content\">二楼内容", html);

            // Page 2 of one-reply pages holds only the second reply, which still quotes the first.
            // That is why the absence check looks for the first reply only inside a
            // comment-content div.
            html = client.Get("/Forums/Detail/" + postId + "?pageSize=1&page=2");
            Assert.Contains("二楼内容", html);
            Assert.DoesNotContain("<div class=\"comment-content\">一楼内容", html);
            Assert.Contains("Page=1", html);
            // Each detail view adds one read, so the two Gets above leave ReadQuantity at 2.
            Assert.Equal(2, (int)SiteDb.Scalar("SELECT ReadQuantity FROM Posts WHERE Id=" + postId));
        }

        [Fact]
        public void J17_WriteAndEditPost()
        {
            var client = new SiteClient();
            client.RegisterNewUser();
            var forumId = NewForum(prefix);
            Assert.Contains("name=\"PContent\"", client.Get("/Forums/Edit?forumId=" + forumId));

            Assert.True((bool)WritePost(client, forumId, prefix + "新帖")["success"]);
            // The response is only checked for success, so the new post's Id is found by its
            // prefixed title.
            var postId = PostId(prefix + "新帖");
            Assert.Contains(prefix + "新帖", client.Get("/Forums/Posts?forumId=" + forumId));

            Assert.Contains("value=\"" + prefix + "新帖\"", client.Get("/Forums/Edit/" + postId));
            Assert.True((bool)WritePost(client, forumId, prefix + "改过", postId)["success"]);
            Assert.Contains(prefix + "改过", client.Get("/Forums/Detail/" + postId));
        }

        [Fact]
        public void PostAndReplySaveOnlyTheirFormFieldsWithoutScriptAndTitleKeptAsText()
        {
            var client = new SiteClient();
            var userId = UserId(client.RegisterNewUser());
            var otherId = UserId(new SiteClient().RegisterNewUser());
            var forumId = NewForum(prefix);
            var title = prefix + "\"引号$0";
            // Besides the editable fields, the form sends another user's UserId and IsTop=true.
            // The checks below show both are ignored: the post is stored under the logged-in user
            // and is not pinned.
            var form = new Dictionary<string, string> { { "ForumId", forumId.ToString() }, { "Title", title }, { "PContent", "<p>正文<img src=\"/Files/a.png\" title=\"a.png\" /><script>alert(1)</script></p>" }, { "VerificationCode", client.ReadVerificationCode() }, { "UserId", otherId.ToString() }, { "IsTop", "true" } };
            Assert.True((bool)client.PostJson("/Forums/Edit", form)["success"]);
            var postId = PostId(title);
            Assert.Equal(userId, (int)SiteDb.Scalar("SELECT UserId FROM Posts WHERE Id=" + postId));
            Assert.NotEqual(true, SiteDb.Scalar("SELECT IsTop FROM Posts WHERE Id=" + postId));
            var content = (string)SiteDb.Scalar("SELECT PContent FROM Posts WHERE Id=" + postId);
            // The stored content has the image's title attribute set to the post title,
            // HTML-encoded, with "$0" kept as literal text.
            Assert.Contains("title=\"" + prefix + "&quot;引号$0\"", content);
            Assert.DoesNotContain("<script>", content);

            Assert.True((bool)Reply(client, postId, prefix + "回复<script>alert(1)</script>")["success"]);
            // Script tags and their content are removed from replies, leaving only the plain text.
            Assert.Equal(prefix + "回复", SiteDb.Scalar("SELECT CContent FROM PostComments WHERE PostId=" + postId));
        }

        [Fact]
        public void PostLimitsForNormalUsersByLevelAndRefusals()
        {
            var client = new SiteClient();
            var loginId = client.RegisterNewUser();
            var forumId = NewForum(prefix);

            // PostLvFrom=1：Lv1每天1帖，Lv2每天2帖，Lv0不能发帖
            Assert.True((bool)WritePost(client, forumId, prefix + "1")["success"]);
            Assert.Equal("达到Lv1会员每日发帖数量限制", (string)WritePost(client, forumId, prefix + "2")["message"]);
            SetLv(loginId, 0);
            Assert.Equal("Lv1以下会员没有发帖权限", (string)WritePost(client, forumId, prefix + "2")["message"]);
            SetLv(loginId, 2);
            Assert.True((bool)WritePost(client, forumId, prefix + "2")["success"]);
            Assert.Equal("达到Lv2会员每日发帖数量限制", (string)WritePost(client, forumId, prefix + "3")["message"]);

            // A client without login is refused first. After registering, it is raised to Lv5 for
            // the remaining refusals: editing another user's post, an unknown forum, a wrong code
            // and an empty title.
            var other = new SiteClient();
            Assert.Equal("请先登录！", (string)WritePost(other, forumId, prefix + "4")["message"]);
            SetLv(other.RegisterNewUser(), 5);
            // Editing a post of another user is refused with the generic save-failure message.
            Assert.Equal("保存失败！", (string)WritePost(other, forumId, prefix + "4", PostId(prefix + "1"))["message"]);
            Assert.Equal("板块不存在", (string)WritePost(other, 0, prefix + "4")["message"]);
            // The code "x" is sent directly instead of being read, to reach the verification-code
            // refusal.
            var wrong = other.PostJson("/Forums/Edit", new Dictionary<string, string> { { "ForumId", forumId.ToString() }, { "Title", "t" }, { "PContent", "c" }, { "VerificationCode", "x" } });
            Assert.Equal("验证码错误", (string)wrong["message"]);
            Assert.Equal("标题不能为空", (string)WritePost(other, forumId, "")["message"]);
        }

        [Fact]
        public void J18_ReplyToPostAndToReplyThenEditReply()
        {
            var author = new SiteClient();
            var forumId = NewForum(prefix);
            var postId = NewPost(forumId, UserId(author.RegisterNewUser()), prefix + "帖子");
            var client = new SiteClient();
            var replierId = UserId(client.RegisterNewUser());

            // For a logged-in user the detail page carries the reply form.
            Assert.Contains("action=\"/Forums/Comment\"", client.Get("/Forums/Detail/" + postId));
            Assert.True((bool)Reply(client, postId, prefix + "楼一")["success"]);
            var firstId = (int)SiteDb.Scalar("SELECT Id FROM PostComments WHERE CContent=@c", new SqlParameter("@c", prefix + "楼一"));
            // Passing firstId as the parent makes the second reply answer the first.
            Assert.True((bool)Reply(client, postId, prefix + "楼二", firstId)["success"]);

            Assert.Matches("<blockquote class=\"parent\">[^<]*：" + prefix + "楼一</blockquote>\\s*<div class=\"comment-content\">" + prefix + "楼二", client.Get("/Forums/Detail/" + postId));
            // Both replies count toward CommentQuantity, and LastUserId follows the latest
            // replier. The posts list shows the count at the start of a "2 / " cell.
            Assert.Equal(2, (int)SiteDb.Scalar("SELECT CommentQuantity FROM Posts WHERE Id=" + postId));
            Assert.Equal(replierId, (int)SiteDb.Scalar("SELECT LastUserId FROM Posts WHERE Id=" + postId));
            Assert.Contains("<td>2 / ", client.Get("/Forums/Posts?forumId=" + forumId));

            Assert.Contains(prefix + "楼一</textarea>", client.Get("/Forums/EditComment/" + firstId));
            Assert.True((bool)Reply(client, postId, prefix + "改过", id: firstId)["success"]);
            Assert.Contains(prefix + "改过", client.Get("/Forums/Detail/" + postId));
            // Editing a reply changes its text but not the reply count.
            Assert.Equal(2, (int)SiteDb.Scalar("SELECT CommentQuantity FROM Posts WHERE Id=" + postId));

            // 别人的回复不能编辑
            Assert.Equal("/Forums", author.RedirectOf("/Forums/EditComment/" + firstId));
            // Posting an edit of someone else's reply is refused as if the reply did not exist.
            Assert.Equal("回复不存在！", (string)Reply(author, postId, "x", id: firstId)["message"]);
        }

        [Fact]
        public void ReplyRefusals()
        {
            var client = new SiteClient();
            // The refusals come in order: login, verification code, content, then post. An
            // anonymous call with a wrong code gets the login message, and each later call gets
            // past the earlier checks to reach the next one.
            Assert.Equal("请先登录！", (string)Reply(client, 1, "x", code: "x")["message"]);
            client.RegisterNewUser();
            Assert.Equal("验证码错误", (string)Reply(client, 1, "x", code: "x")["message"]);
            Assert.Equal("内容不能为空", (string)Reply(client, 1, "")["message"]);
            // Post 0 does not exist, so an otherwise valid reply to it is refused.
            Assert.Equal("帖子不存在！", (string)Reply(client, 0, "x")["message"]);
        }

        [Fact]
        public void J19_ForumManagerPinsAndUnpinsPost()
        {
            var client = new SiteClient();
            var userId = UserId(client.RegisterNewUser());
            var forumId = NewForum(prefix);
            // A ForumManagers row for this forum makes the user its manager, and the detail page
            // then shows the pin form.
            SiteDb.Execute("INSERT INTO ForumManagers (ForumId, UserId, Sort) VALUES (@f, @u, 1)", new SqlParameter("@f", forumId), new SqlParameter("@u", userId));
            var oldId = NewPost(forumId, userId, prefix + "旧帖");
            NewPost(forumId, userId, prefix + "新帖");

            Assert.Contains("action=\"/Forums/PinToTop\"", client.Get("/Forums/Detail/" + oldId));
            Assert.True((bool)Pin(client, oldId, true)["success"]);
            var html = client.Get("/Forums/Posts?forumId=" + forumId);
            // The pinned older post carries the pinned marker and is listed before the newer one.
            Assert.True(html.IndexOf("[置顶] <a href=\"/Forums/Detail/" + oldId + "\">") < html.IndexOf(prefix + "新帖"));

            Assert.True((bool)Pin(client, oldId, false)["success"]);
            html = client.Get("/Forums/Posts?forumId=" + forumId);
            Assert.DoesNotContain("[置顶]", html);
            // Once unpinned, the order falls back to newest first.
            Assert.True(html.IndexOf(prefix + "新帖") < html.IndexOf(prefix + "旧帖"));
        }

        [Fact]
        public void PinningOnlyByThatForumsManager()
        {
            var manager = new SiteClient();
            var managerId = UserId(manager.RegisterNewUser());
            var forumId = NewForum(prefix);
            var otherForumId = NewForum(prefix + "b");
            // The user manages only the other forum, so both the pin form and the pin request are
            // refused for this forum's post.
            SiteDb.Execute("INSERT INTO ForumManagers (ForumId, UserId, Sort) VALUES (@f, @u, 1)", new SqlParameter("@f", otherForumId), new SqlParameter("@u", managerId));
            var postId = NewPost(forumId, managerId, prefix + "帖子");

            Assert.DoesNotContain("/Forums/PinToTop", manager.Get("/Forums/Detail/" + postId));
            Assert.False((bool)Pin(manager, postId, true)["success"]);
            Assert.Equal("请先登录", (string)Pin(new SiteClient(), postId, true)["message"]);
            Assert.False((bool)SiteDb.Scalar("SELECT IsTop FROM Posts WHERE Id=" + postId));
        }

        [Fact]
        public void J20_UploadEditorImageAndAdminSettingsImage()
        {
            var client = new SiteClient();
            // Editor image uploads need Lv2; UploadRefusals covers the lower level.
            SetLv(client.RegisterNewUser(), 2);
            var answer = Upload(client, "/Utility/Upload/Image", "file", "a.png", Png());
            Assert.Equal(HttpStatusCode.OK, answer.Item1);
            var path = (string)JObject.Parse(answer.Item2)["image"];
            // Images are stored under a folder named for today's date as yyyyMMdd and keep their
            // .png extension. The file served back equals the uploaded bytes.
            Assert.StartsWith("/Files/" + DateTime.Now.ToString("yyyyMMdd") + "/", path);
            Assert.EndsWith(".png", path);
            Assert.Equal(Png(), client.Send(HttpMethod.Get, path).Content.ReadAsByteArrayAsync().Result);

            var admin = new SiteClient();
            admin.LoginManage();
            // The settings upload reads its file from the UploadFile field. It answers with JSON
            // whose data.url lies under /Files/webconfigs/.
            var result = JObject.Parse(Upload(admin, "/Utility/Upload/WebConfig", "UploadFile", "logo.png", Png()).Item2);
            Assert.True((bool)result["success"], result.ToString());
            Assert.StartsWith("/Files/webconfigs/", (string)result["data"]["url"]);
            Assert.True(admin.Send(HttpMethod.Get, (string)result["data"]["url"]).IsSuccessStatusCode);
        }

        [Fact]
        public void UploadRefusals()
        {
            var client = new SiteClient();
            // Without login, the image endpoint answers 401 while the settings endpoint answers
            // with a JSON message.
            Assert.Equal(HttpStatusCode.Unauthorized, Upload(client, "/Utility/Upload/Image", "file", "a.png", Png()).Item1);
            Assert.Equal("登陆超时", (string)JObject.Parse(Upload(client, "/Utility/Upload/WebConfig", "UploadFile", "a.png", Png()).Item2)["message"]);
            var loginId = client.RegisterNewUser();
            // A freshly registered user gets 403 until raised to Lv2. After that, only the file
            // type is rejected: .exe gives 400.
            Assert.Equal(HttpStatusCode.Forbidden, Upload(client, "/Utility/Upload/Image", "file", "a.png", Png()).Item1);
            SetLv(loginId, 2);
            Assert.Equal(HttpStatusCode.BadRequest, Upload(client, "/Utility/Upload/Image", "file", "a.exe", Png()).Item1);
            // Even at Lv2, a user who is not an administrator is refused the settings upload.
            Assert.Equal("普通用户无法上传文件", (string)JObject.Parse(Upload(client, "/Utility/Upload/WebConfig", "UploadFile", "a.png", Png()).Item2)["message"]);

            var admin = new SiteClient();
            admin.LoginManage();
            // For the administrator, a file sent under a field other than UploadFile counts as no
            // file.
            Assert.Equal("没有文件数据", (string)JObject.Parse(Upload(admin, "/Utility/Upload/WebConfig", "other", "a.png", Png()).Item2)["message"]);
        }

        [Fact]
        public void ForumStatsCountEnabledPostsTheirRepliesAndTodaysPosts()
        {
            var client = new SiteClient();
            var userId = UserId(client.RegisterNewUser());
            var forumId = NewForum(prefix);
            // Only enabled, undeleted posts count: two topics with 2 + 3 = 5 replies, and only the
            // one created today in the today figure. The disabled (7) and deleted (11) posts are
            // left out.
            NewPost(forumId, userId, prefix + "今天", comments: 2);
            NewPost(forumId, userId, prefix + "昨天", comments: 3, daysAgo: 1);
            NewPost(forumId, userId, prefix + "停用", isEnable: 0, comments: 7);
            NewPost(forumId, userId, prefix + "删除", isDelete: 1, comments: 11);

            // The same figures appear next to the forum name on the index and on the forum's own
            // post list.
            Assert.Matches(prefix + "</a>\\s*<p>[^<]*</p>\\s*</td>\\s*<td>主题 2 / 回复 5 / 今日 1</td>", client.Get("/Forums"));
            Assert.Contains("主题 2 / 回复 5 / 今日 1", client.Get("/Forums/Posts?forumId=" + forumId));
        }

        [Fact]
        public void RelatedPostsShareATagOrTheForum()
        {
            var client = new SiteClient();
            var userId = UserId(client.RegisterNewUser());
            var forumId = NewForum(prefix);
            var otherForumId = NewForum(prefix + "b");
            // Tags are comma separated. The seed post shares tag y with a post in another forum,
            // and its forum with another post. The unrelated post shares neither, and the disabled
            // post shares tag x but is not enabled.
            var postId = NewPost(forumId, userId, prefix + "本帖", prefix + "x," + prefix + "y");
            NewPost(otherForumId, userId, prefix + "同标签", "z," + prefix + "y");
            NewPost(forumId, userId, prefix + "同板块");
            NewPost(otherForumId, userId, prefix + "无关");
            NewPost(forumId, userId, prefix + "停用", prefix + "x", isEnable: 0);

            // Only the related-posts list is cut out, so titles elsewhere on the page do not
            // affect the checks. (?s) lets .*? span lines.
            var related = SiteClient.Find(client.Get("/Forums/Detail/" + postId), "(?s)<ul class=\"related-posts\">(.*?)</ul>");
            Assert.Contains(prefix + "同标签", related);
            Assert.Contains(prefix + "同板块", related);
            Assert.DoesNotContain(prefix + "无关", related);
            Assert.DoesNotContain(prefix + "停用", related);
            Assert.DoesNotContain(prefix + "本帖", related);
        }
    }
}
