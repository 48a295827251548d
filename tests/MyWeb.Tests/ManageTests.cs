/*
 * Drives the management area end to end over HTTP through SiteClient sessions, checking both the
 * pages or JSON answers it returns and, through SiteDb, the database rows behind them. The private
 * helpers open a logged-in administrator session and create a category, an article in that
 * category or a comment. Each helper asserts the JSON success flag and returns the new Id from
 * data.Id, so a test can chain them to build the rows it needs. Names come from NewName, so tests
 * in the shared "Site" collection can find their own rows by substring among rows left by other
 * tests and earlier runs. Each test covers one area: login and logout, home and welcome figures,
 * articles, categories, comment trees, menus, front navigation and the notice page.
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
    /// J21 后台登录/退出, J22 后台首页, J23 文章, J24 分类, J25 评论, J26 菜单, J27 导航, J28 公告
    /// </summary>
    [Collection("Site")]
    public class ManageTests
    {
        /// <summary>
        /// Returns the first 12 of the 32 lowercase hex digits that a Guid prints in "N" format.
        /// That is unique enough for names and titles to be found by substring in lists that also
        /// hold other rows.
        /// </summary>
        private static string NewName()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        private static object Db(string sql, int id)
        {
            return SiteDb.Scalar(sql, new SqlParameter("@id", id));
        }

        /// <summary>
        /// Posting the form without an Id creates a category (the same endpoint updates when an Id
        /// is sent). On failure, the whole JSON answer becomes the assert message.
        /// </summary>
        private static int NewCategory(SiteClient admin, string name)
        {
            var result = admin.PostJson("/Manage/Categories/Edit", new Dictionary<string, string> { { "Name", name }, { "Tags", "t" } });
            Assert.True((bool)result["success"], result.ToString());
            return (int)result["data"]["Id"];
        }

        /// <summary>
        /// Creates an article with fixed content, Status 2 and IsTop false; the returned Id is what
        /// later rows and checks are looked up by.
        /// </summary>
        private static int NewArticle(SiteClient admin, int categoryId, string title)
        {
            var result = admin.PostJson("/Manage/Articles/Edit", new Dictionary<string, string> { { "Title", title }, { "CategoryId", categoryId.ToString() }, { "AContent", "<p>内容</p>" }, { "Status", "2" }, { "IsTop", "false" } });
            Assert.True((bool)result["success"], result.ToString());
            return (int)result["data"]["Id"];
        }

        /// <summary>
        /// Reads the verification code through the same client that posts, so the code comes from
        /// that client's session. A targetCommentId of 0 makes a top-level comment; any other Id
        /// makes a reply to that comment.
        /// </summary>
        private static int Comment(SiteClient client, int articleId, int targetCommentId)
        {
            var result = client.PostJson("/Articles/Comments", new Dictionary<string, string> { { "ArticleId", articleId.ToString() }, { "TargetCommentId", targetCommentId.ToString() }, { "CContent", "评论" + NewName() }, { "VerificationCode", client.ReadVerificationCode() } });
            Assert.True((bool)result["success"], result.ToString());
            return (int)result["data"]["Id"];
        }

        /// <summary>
        /// Each call opens its own session, so administrator cookies are never shared between
        /// tests.
        /// </summary>
        private static SiteClient Admin()
        {
            var admin = new SiteClient();
            admin.LoginManage();
            return admin;
        }

        [Fact]
        public void LoginRefusesWrongCodeAndNonAdministratorAndLogoutEndsTheSession()
        {
            var client = new SiteClient();
            // A fresh client has no session, so the protected home page redirects to login.
            Assert.StartsWith("/Manage/Login", client.RedirectOf("/Manage/Main"));
            Assert.Contains("管理登录", client.Get("/Manage/Main"));
            var code = client.ReadVerificationCode();
            // Picks a code that cannot equal the real one: 4321 when the real code is 1234,
            // otherwise 1234.
            var form = new Dictionary<string, string> { { "LoginId", SiteClient.AdminLoginId }, { "Password", SiteClient.AdminPassword }, { "VerificationCode", code == "1234" ? "4321" : "1234" } };
            // The error message comes back URL-encoded in the redirect. The comparison ignores
            // case because percent-encoded hex digits may be written in either case.
            Assert.Equal("/Manage/Login?message=" + WebUtility.UrlEncode("验证码错误"), client.RedirectOf("/Manage/Login", form), StringComparer.OrdinalIgnoreCase);

            // A user registered through a different client is not an administrator. Logging in
            // here must fail, and the next check shows the session is still unauthenticated.
            var loginId = new SiteClient().RegisterNewUser();
            form = new Dictionary<string, string> { { "LoginId", loginId }, { "Password", "secret1" }, { "VerificationCode", client.ReadVerificationCode() } };
            Assert.Equal("/Manage/Login?message=" + WebUtility.UrlEncode("登陆失败"), client.RedirectOf("/Manage/Login", form), StringComparer.OrdinalIgnoreCase);
            Assert.StartsWith("/Manage/Login", client.RedirectOf("/Manage/Main"));

            client.LoginManage();
            Assert.Contains(SiteClient.AdminLoginId, client.Get("/Manage/Main"));
            // Logout redirects exactly to the given returnUrl. Afterwards another protected page
            // sends the client back to login, which shows the session ended.
            Assert.Equal("/Manage/Login", client.RedirectOf("/Manage/Logout?returnUrl=/Manage/Login"));
            Assert.StartsWith("/Manage/Login", client.RedirectOf("/Manage/Articles"));
        }

        [Fact]
        public void HomeShowsHeadMenuWelcomeFiguresAndError403()
        {
            var admin = Admin();
            var home = admin.Get("/Manage/Main");
            // The head menu on the home page links to the articles and notice pages and offers
            // logout.
            Assert.Contains("<a href=\"/Manage/Articles\">文章</a>", home);
            Assert.Contains("<a href=\"/Manage/Notice\">公告</a>", home);
            Assert.Contains("/Manage/Logout", home);

            var category = NewName();
            var title = NewName();
            // Builds a category holding one new article, then comments on it as an anonymous
            // visitor, so the welcome page has known rows to show.
            var articleId = NewArticle(admin, NewCategory(admin, category), title);
            Comment(new SiteClient(), articleId, 0);
            var welcome = admin.Get("/Manage/Main/Welcome");
            // The welcome page links the article to its front content page, opened in a new tab.
            Assert.Contains("<a href=\"/Articles/Content/" + articleId + "\" target=\"_blank\">" + title + "</a>", welcome);
            // The category row must show 1, because the category was created with exactly this one
            // article.
            Assert.Contains("<tr><td>" + category + "</td><td>1</td></tr>", welcome);
            // Today's row is matched by pattern, not by a fixed count, because other tests add
            // rows on the same day; the figure only has to be a positive integer.
            Assert.Matches("<tr><td>" + DateTime.Now.ToString("yyyy-MM-dd") + "</td><td>[1-9][0-9]*</td></tr>", welcome);
            Assert.Contains("403 没有权限", admin.Get("/Manage/Main/Error403"));
        }

        [Fact]
        public void ArticlesTakeAnUploadedOrContentCoverAndDeleteWithCommentsAndFavorites()
        {
            var admin = Admin();
            var categoryId = NewCategory(admin, NewName());
            var title = NewName();
            // Getting the edit action without an Id shows the new-article form.
            Assert.Contains("新增文章", admin.Get("/Manage/Articles/Edit"));
            var form = new Dictionary<string, string> { { "Title", title }, { "CategoryId", categoryId.ToString() }, { "AContent", "<p>内容</p>" }, { "Status", "2" } };
            // Sends the form as multipart with a generated 300 by 200 PNG in the CoverImgFile
            // field; SiteClient.Json parses the answer.
            var result = SiteClient.Json("/Manage/Articles/Edit", admin.PostMultipart("/Manage/Articles/Edit", form, "CoverImgFile", new ByteArrayContent(SiteClient.Png(300, 200)), "cover.png"));
            Assert.True((bool)result["success"], result.ToString());
            var id = (int)result["data"]["Id"];
            var cover = (string)Db("SELECT CoverImg FROM Articles WHERE Id=@id", id);
            // An uploaded file becomes the cover and is stored under /Files/.
            Assert.StartsWith("/Files/", cover);

            var second = NewArticle(admin, categoryId, title + "b");
            // An article created without an upload, whose content holds no image, gets no cover.
            Assert.Null(Db("SELECT CoverImg FROM Articles WHERE Id=@id", second) as string);
            // Posts only Id and AContent. The new content's images are a /Files path that names no
            // file, a relative path and the first article's uploaded cover. With no upload, the
            // cover is then taken from these images.
            var edited = admin.PostJson("/Manage/Articles/Edit", new Dictionary<string, string> { { "Id", second.ToString() }, { "AContent", "<p><img src=\"/Files/none.png\" /><img src=\"files/a.png\" /><img src=\"" + cover + "\" /></p>" } });
            Assert.True((bool)edited["success"], edited.ToString());
            Assert.StartsWith("/Files/images/", (string)Db("SELECT CoverImg FROM Articles WHERE Id=@id", second));
            // Fields left out of the edit form keep their stored values, so the title is
            // unchanged.
            Assert.Equal(title + "b", (string)Db("SELECT Title FROM Articles WHERE Id=@id", second));

            // The list is filtered by title substring and category together, so it holds both
            // articles and the first one's edit link.
            var list = admin.Get("/Manage/Articles?TitleContains=" + title + "&CategoryId=" + categoryId);
            Assert.Contains(">" + title + "</a>", list);
            Assert.Contains(">" + title + "b</a>", list);
            Assert.Contains("/Manage/Articles/Edit/" + id, list);
            Assert.Contains(title, admin.Get("/Manage/Articles/Edit/" + id));

            var commentId = Comment(new SiteClient(), id, 0);
            // Inserts a favorite for the first article straight into the table, so the delete can
            // be seen reaching favorites.
            SiteDb.Execute("INSERT INTO Favorites (UserId, ReferenceId, ReferenceType) VALUES (1, @id, 1)", new SqlParameter("@id", id));
            // Deleting is soft: it sets IsDelete on the article and on its comment, and it sets
            // ReferenceIsDelete on the favorite.
            Assert.True((bool)admin.PostJson("/Manage/Articles/Delete/" + id, new Dictionary<string, string>())["success"]);
            Assert.True((bool)Db("SELECT IsDelete FROM Articles WHERE Id=@id", id));
            Assert.True((bool)Db("SELECT IsDelete FROM Comments WHERE Id=@id", commentId));
            Assert.True((bool)Db("SELECT ReferenceIsDelete FROM Favorites WHERE ReferenceId=@id AND ReferenceType=1", id));
            // The second article in the same category must stay undeleted.
            Assert.False((bool)Db("SELECT IsDelete FROM Articles WHERE Id=@id", second));
        }

        [Fact]
        public void CategoriesEditAndDeleteWithTheirArticlesAndComments()
        {
            var admin = Admin();
            var name = NewName();
            var id = NewCategory(admin, name);
            // PageSize=1000 keeps the new category on the first page despite rows left by earlier
            // runs.
            Assert.Contains(">" + name + "</a>", admin.Get("/Manage/Categories?PageSize=1000"));
            Assert.Contains(name, admin.Get("/Manage/Categories/Edit/" + id));
            // Posting an Id with only a Name renames that category.
            Assert.True((bool)admin.PostJson("/Manage/Categories/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "Name", name + "x" } })["success"]);
            Assert.Equal(name + "x", (string)Db("SELECT Name FROM Categories WHERE Id=@id", id));

            var articleId = NewArticle(admin, id, NewName());
            var commentId = Comment(new SiteClient(), articleId, 0);
            // An article in a second category is a control that must survive the delete.
            var otherArticleId = NewArticle(admin, NewCategory(admin, NewName()), NewName());
            // Deleting a category soft-deletes it together with its articles and their comments.
            Assert.True((bool)admin.PostJson("/Manage/Categories/Delete/" + id, new Dictionary<string, string>())["success"]);
            Assert.True((bool)Db("SELECT IsDelete FROM Categories WHERE Id=@id", id));
            Assert.True((bool)Db("SELECT IsDelete FROM Articles WHERE Id=@id", articleId));
            Assert.True((bool)Db("SELECT IsDelete FROM Comments WHERE Id=@id", commentId));
            Assert.False((bool)Db("SELECT IsDelete FROM Articles WHERE Id=@id", otherArticleId));
        }

        [Fact]
        public void CommentsListWithUsersAndDeleteTakesTheRepliesBelowAndRecounts()
        {
            var admin = Admin();
            var articleId = NewArticle(admin, NewCategory(admin, NewName()), NewName());
            // A registered user and an anonymous visitor take turns commenting, so the list can
            // show the user's login id.
            var user = new SiteClient();
            var loginId = user.RegisterNewUser();
            var visitor = new SiteClient();
            // Builds a chain: top, a reply to it and a reply to that reply, plus an unrelated
            // top-level comment. That is four comments, and CommentQuantity counts all of them.
            var top = Comment(user, articleId, 0);
            var reply = Comment(visitor, articleId, top);
            var replyOfReply = Comment(user, articleId, reply);
            var other = Comment(visitor, articleId, 0);
            Assert.Equal(4, (int)Db("SELECT CommentQuantity FROM Articles WHERE Id=@id", articleId));

            var list = admin.Get("/Manage/Comments?ArticleId=" + articleId);
            Assert.Contains("共 4 条", list);
            Assert.Contains(loginId, list);
            Assert.Contains("/Manage/Comments/Delete/" + replyOfReply, list);
            // Filtering by TargetCommentId lists only the direct reply to top, not the nested
            // reply below it.
            Assert.Contains("共 1 条", admin.Get("/Manage/Comments?ArticleId=" + articleId + "&TargetCommentId=" + top));

            // Deleting top also soft-deletes both levels of replies below it. It then recounts the
            // article down to the one remaining comment.
            Assert.True((bool)admin.PostJson("/Manage/Comments/Delete/" + top, new Dictionary<string, string>())["success"]);
            foreach (var id in new[] { top, reply, replyOfReply })
            {
                Assert.True((bool)Db("SELECT IsDelete FROM Comments WHERE Id=@id", id));
            }
            Assert.False((bool)Db("SELECT IsDelete FROM Comments WHERE Id=@id", other));
            Assert.Equal(1, (int)Db("SELECT CommentQuantity FROM Articles WHERE Id=@id", articleId));
        }

        [Fact]
        public void MenusListAndEditShowInTheMenu()
        {
            var admin = Admin();
            // The menu list already holds the categories entry.
            Assert.Contains("/Manage/Categories", admin.Get("/Manage/Menus"));
            var name = NewName();
            var created = admin.PostJson("/Manage/Menus/Edit", new Dictionary<string, string> { { "Name", name }, { "Url", "/Manage/Notice" }, { "Sort", "99" } });
            Assert.True((bool)created["success"], created.ToString());
            var id = (int)created["data"]["Id"];
            Assert.Contains(name, admin.Get("/Manage/Menus/Edit/" + id));
            // Only Id and Name are posted, so the stored Url /Manage/Notice must be kept for the
            // head-menu check below.
            Assert.True((bool)admin.PostJson("/Manage/Menus/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "Name", name + "x" } })["success"]);
            Assert.Contains("<li><a href=\"/Manage/Notice\">" + name + "x</a></li>", admin.Get("/Manage/Main"));
        }

        [Fact]
        public void NavsEditAndDeleteClearTheFrontNavCache()
        {
            var admin = Admin();
            var name = NewName();
            var created = admin.PostJson("/Manage/Navs/Edit", new Dictionary<string, string> { { "Name", name }, { "Url", "/Forums" } });
            Assert.True((bool)created["success"], created.ToString());
            var id = (int)created["data"]["Id"];
            // A separate anonymous client reads the front article page, and its navigation shows
            // the new nav at once.
            var front = new SiteClient();
            Assert.Contains("<a href=\"/Forums\">" + name + "</a>", front.Get("/Articles"));
            Assert.Contains(name, admin.Get("/Manage/Navs"));
            Assert.Contains(name, admin.Get("/Manage/Navs/Edit/" + id));

            // The same front client must see the rename and then the delete straight away, which
            // requires the edit and delete actions to clear the front nav cache.
            Assert.True((bool)admin.PostJson("/Manage/Navs/Edit", new Dictionary<string, string> { { "Id", id.ToString() }, { "Name", name + "x" } })["success"]);
            Assert.Contains("<a href=\"/Forums\">" + name + "x</a>", front.Get("/Articles"));
            Assert.True((bool)admin.PostJson("/Manage/Navs/Delete/" + id, new Dictionary<string, string>())["success"]);
            Assert.DoesNotContain(name, front.Get("/Articles"));
        }

        [Fact]
        public void NoticePageShows()
        {
            // The notice page renders its heading for an administrator and also for a client that
            // never logged in.
            Assert.Contains("<h2>公告</h2>", Admin().Get("/Manage/Notice"));
            Assert.Contains("<h2>公告</h2>", new SiteClient().Get("/Manage/Notice"));
        }
    }
}
