/*
 * Exercises the site's back-office pages over HTTP as an administrator and checks each effect
 * twice: in the returned HTML or JSON, and directly in the database. Helpers seed forums, posts
 * and replies with parameterized SQL through SiteDb.Scalar, log in a fresh admin client, and build
 * form posts, switching to multipart when a file field is named. Each test uses NewName values so
 * that substring checks only match its own records. Most tests follow one pattern: create, find on
 * list or edit pages, change, then delete and confirm the row is gone from pages or flagged
 * IsDelete.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace MyWeb.Tests
{
    /// <summary>
    /// J29-J36 后台：消息、广告、幻灯片、板块与版主、友情链接、帖子、回复、角色与权限
    /// </summary>
    [Collection("Site")]
    public class ManageContentTests
    {
        private static string NewName()
        {
            // The "N" format gives 32 hex digits with no dashes, and the first 12 are kept. The
            // result contains no regex special characters, so it can also be placed inside
            // Assert.Matches patterns.
            return Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        private static object Db(string sql, params object[] values)
        {
            // Parameters are positional: the i-th value binds to @p{i}. For example, Db("... @p0
            // ... @p1", forumId, userId) binds forumId to @p0 and userId to @p1, so the SQL must
            // name them in the order the values are passed.
            return SiteDb.Scalar(sql, values.Select((x, i) => new SqlParameter("@p" + i, x)).ToArray());
        }

        private static int UserId(string loginId)
        {
            // If the query result is a plain null, Convert.ToInt32 returns 0 instead of throwing,
            // so an unknown login id would show up as user 0.
            return Convert.ToInt32(Db("select Id from Users where LoginId=@p0", loginId));
        }

        /// <summary>
        /// 像浏览器一样提交表单（同名字段可重复，可带一个图片文件）
        /// </summary>
        private static JObject Submit(SiteClient client, string path, IEnumerable<KeyValuePair<string, string>> fields, string fileField = null)
        {
            // Fields are taken as a sequence of pairs rather than a dictionary, so a name may
            // repeat; RolePermissionsAreReplacedOnEdit relies on this to send two permissionIds.
            // The multipart response goes through SiteClient.Json so that both branches hand back
            // a JObject.
            return fileField == null ? client.PostJson(path, fields) : SiteClient.Json(path, client.PostMultipart(path, fields, fileField));
        }

        private static Dictionary<string, string> Form(params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            // The arguments alternate name, value. Form("Title", "t", "Type", "Public") gives two
            // entries, and Form() gives an empty form for delete posts. An odd count throws on the
            // last name, and a repeated name keeps only its last value.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                form[pairs[i]] = pairs[i + 1];
            }
            return form;
        }

        private static SiteClient Admin()
        {
            // Each call builds a new client with its own login, so admin sessions are never shared
            // between tests.
            var admin = new SiteClient();
            admin.LoginManage();
            return admin;
        }

        private static int NewPost(string title)
        {
            // Each post gets its own forum, named "f" plus the title, so the post has a real
            // ForumId. OUTPUT inserted.Id returns the new identity from the same statement.
            var forumId = Db("insert into Forums (Name) output inserted.Id values (@p0)", "f" + title);
            return Convert.ToInt32(Db("insert into Posts (ForumId, UserId, Title, PContent) output inserted.Id values (@p0, @p1, @p2, N'内容')", forumId, UserId(SiteClient.AdminLoginId), title));
        }

        private static int NewReply(int postId, int? parentId)
        {
            // A null parent means a top-level reply. It is sent as DBNull.Value because ADO.NET
            // does not send a parameter whose Value is null. The (object) cast gives int? and
            // DBNull a common type for ??.
            return Convert.ToInt32(Db("insert into PostComments (PostId, UserId, ParentId, CContent) output inserted.Id values (@p0, @p1, @p2, N'回复')", postId, UserId(SiteClient.AdminLoginId), (object)parentId ?? DBNull.Value));
        }

        private static bool IsDeleted(string table, int id)
        {
            // The table name is joined into the SQL text because identifiers cannot be bound as
            // parameters; every caller here passes a literal table name.
            return Convert.ToBoolean(Db("select IsDelete from " + table + " where Id=@p0", id));
        }

        [Fact]
        public void J29_AdministratorSendsAMessageAndListsIt()
        {
            var admin = Admin();
            // The edit form must offer the userIds recipient field used for private messages.
            Assert.Contains("name=\"userIds\"", admin.Get("/Manage/Messages/Edit"));
            var title = NewName();
            Assert.True((bool)admin.PostJson("/Manage/Messages/Edit", Form("Title", title, "MContent", "公告内容", "Type", "Public"))["success"]);
            Assert.Contains(title, admin.Get("/Manage/Messages"));

            var visitor = new SiteClient();
            // An anonymous client is redirected to the login page. Its direct post to Edit is then
            // checked through the admin list, which must not show the title.
            Assert.StartsWith("/Manage/Login", visitor.RedirectOf("/Manage/Messages"));
            visitor.Post("/Manage/Messages/Edit", Form("Title", title + "x", "MContent", "x", "Type", "Public"));
            Assert.DoesNotContain(title + "x", admin.Get("/Manage/Messages"));
        }

        [Fact]
        public void PrivateMessageReachesOnlyTheNamedUsersPublicOneEveryUser()
        {
            var named = new SiteClient();
            // RegisterNewUser's return value is passed to UserId as a login id, giving the
            // database id needed for userIds.
            var namedId = UserId(named.RegisterNewUser());
            var other = new SiteClient();
            other.RegisterNewUser();
            var admin = Admin();
            var privateTitle = NewName();
            var publicTitle = NewName();
            // The private message names exactly one recipient through userIds; the public one
            // names none.
            Assert.True((bool)admin.PostJson("/Manage/Messages/Edit", Form("Title", privateTitle, "MContent", "私信内容", "Type", "Private", "userIds", namedId.ToString()))["success"]);
            Assert.True((bool)admin.PostJson("/Manage/Messages/Edit", Form("Title", publicTitle, "MContent", "公告内容", "Type", "Public"))["success"]);

            // Each user reads their own message page. The named user sees both titles; the other
            // user sees only the public one.
            var namedPage = named.Get("/Web/Users/Messages");
            Assert.Contains(privateTitle, namedPage);
            Assert.Contains(publicTitle, namedPage);
            var otherPage = other.Get("/Web/Users/Messages");
            Assert.DoesNotContain(privateTitle, otherPage);
            Assert.Contains(publicTitle, otherPage);
        }

        [Fact]
        public void J30_EditedEnabledAdvertisementShowsOnTheSite()
        {
            var admin = Admin();
            // Picks the existing ad slot whose position cell reads Nav_Bottom, capturing its id
            // from the first regex group; the test edits this slot rather than creating one.
            var id = SiteClient.Find(admin.Get("/Manage/Advertisements"), "<td>(\\d+)</td>\\s*<td>Nav_Bottom</td>");
            Assert.Contains("name=\"AContent\"", admin.Get("/Manage/Advertisements/Edit/" + id));
            var ad = "<b>" + NewName() + "</b>";
            Assert.True((bool)admin.PostJson("/Manage/Advertisements/Edit", Form("Id", id, "AContent", ad, "IsEnable", "true"))["success"]);
            // A fresh anonymous client confirms the ad is rendered publicly, not just visible to
            // the admin.
            Assert.Contains(ad, new SiteClient().Get("/Main/Index"));
            var contentTop = SiteClient.Find(admin.Get("/Manage/Advertisements"), "<td>(\\d+)</td>\\s*<td>Content_Top</td>");
            // Inserts an article with Status 2 and builds its public URL from the returned id.
            var article = "/Articles/Content/" + Db("insert into Articles (Title, AContent, Status) output inserted.Id values (@p0, N'<p>内容</p>', 2)", NewName());
            Assert.True((bool)admin.PostJson("/Manage/Advertisements/Edit", Form("Id", contentTop, "AContent", "<i>" + ad + "</i>", "IsEnable", "true"))["success"]);
            // The Content_Top ad must appear directly before the article's h1. The pattern is a
            // regex, which works because ad holds only tags and hex text.
            Assert.Matches("<i>" + ad + "</i>\\s*<h1>", new SiteClient().Get(article));

            // Disabling the slot while keeping its content must hide it from the home page.
            Assert.True((bool)admin.PostJson("/Manage/Advertisements/Edit", Form("Id", id, "AContent", ad, "IsEnable", "false"))["success"]);
            Assert.DoesNotContain(ad, new SiteClient().Get("/Main/Index"));
            // Both shared slots are reset to empty and disabled so their content does not leak
            // into other page checks; these results are not asserted.
            admin.PostJson("/Manage/Advertisements/Edit", Form("Id", id, "AContent", "", "IsEnable", "false"));
            admin.PostJson("/Manage/Advertisements/Edit", Form("Id", contentTop, "AContent", "", "IsEnable", "false"));
        }

        [Fact]
        public void J31_FlashImageUploadedListedAndDeleted()
        {
            var admin = Admin();
            Assert.Contains("name=\"OldImageUrl\"", admin.Get("/Manage/FlashImages/Edit"));
            // Sent as multipart with an ImageUrl file. OldImageUrl is empty because there is no
            // previous image.
            var result = Submit(admin, "/Manage/FlashImages/Edit", Form("Sort", "7", "IsValid", "true", "OldImageUrl", ""), "ImageUrl");
            var id = (string)result["data"]["Id"];
            // Captures the stored image path from the list row whose first cell is the new id.
            var url = SiteClient.Find(admin.Get("/Manage/FlashImages"), "<td>" + id + "</td>\\s*<td><img src=\"(/Files/images/[^\"]+)\"");
            // Fetches the uploaded file through the site; only the Get call itself is exercised.
            admin.Get(url);
            // The edit page must pre-fill the stored image path.
            Assert.Contains("value=\"" + url + "\"", admin.Get("/Manage/FlashImages/Edit/" + id));

            Assert.True((bool)admin.PostJson("/Manage/FlashImages/Delete/" + id, Form())["success"]);
            // The closing quote stops a match on longer ids, so Edit/1 does not match Edit/12.
            Assert.DoesNotContain("/Manage/FlashImages/Edit/" + id + "\"", admin.Get("/Manage/FlashImages"));
        }

        [Fact]
        public void J32_ForumWithIconAndManagersListedLookedUpAndDeleted()
        {
            var admin = Admin();
            // The lookup result is checked as raw text, so the assertion depends on Id being
            // serialized directly before LoginId.
            var users = admin.Get("/Manage/Forums/Users?LoginIdContains=" + SiteClient.AdminLoginId);
            var adminId = UserId(SiteClient.AdminLoginId);
            Assert.Contains("\"Id\":" + adminId + ",\"LoginId\":\"" + SiteClient.AdminLoginId + "\"", users);
            var name = NewName();
            // Posts multipart with an IconFile and one manager id.
            var result = Submit(admin, "/Manage/Forums/Edit", Form("Name", name, "Description", "描述", "Sort", "5", "Tags", "t", "ForumManagerUserIds", adminId.ToString()), "IconFile");
            // The same data.Id is read as int here and as string in other tests; JToken converts
            // either way.
            var id = (int)result["data"]["Id"];
            // The icon must sit in the cell directly before the forum name in the list table.
            Assert.Matches("<img src=\"/Files/[^\"]+\" alt=\"\" height=\"30\" />\\s*</td>\\s*<td>" + name, admin.Get("/Manage/Forums"));
            Assert.Contains("name=\"ForumManagerUserIds\" value=\"" + adminId + "\"", admin.Get("/Manage/Forums/Edit/" + id));
            Assert.Contains(name, new SiteClient().Get("/Forums"));

            Assert.True((bool)admin.PostJson("/Manage/Forums/Delete/" + id, Form())["success"]);
            // Deletion is soft: the row stays with IsDelete set.
            Assert.True(IsDeleted("Forums", id));
            Assert.DoesNotContain(name, new SiteClient().Get("/Forums"));
            // Requesting the deleted forum's posts page redirects back to the forum list.
            Assert.Equal("/Forums", new SiteClient().RedirectOf("/Forums/Posts?forumId=" + id));
        }

        [Fact]
        public void ForumManagersAreAddedResortedAndRemovedOnEdit()
        {
            var users = new SiteClient();
            var a = UserId(users.RegisterNewUser());
            var b = UserId(users.RegisterNewUser());
            var c = UserId(users.RegisterNewUser());
            var admin = Admin();
            // Managers are sent as one comma-separated value, in the order a then b.
            var id = (string)admin.PostJson("/Manage/Forums/Edit", Form("Name", NewName(), "ForumManagerUserIds", a + "," + b))["data"]["Id"];
            Assert.Contains("value=\"" + a + "," + b + "\"", admin.Get("/Manage/Forums/Edit/" + id));

            // Replacing a,b with c,a must drop b, add c, and keep the submitted order. A count of
            // 2 shows that rows are replaced rather than added.
            admin.PostJson("/Manage/Forums/Edit", Form("Id", id, "ForumManagerUserIds", c + "," + a));
            Assert.Contains("value=\"" + c + "," + a + "\"", admin.Get("/Manage/Forums/Edit/" + id));
            Assert.Equal(2, Convert.ToInt32(Db("select count(1) from ForumManagers where ForumId=@p0", id)));

            // An empty value must remove every manager row.
            admin.PostJson("/Manage/Forums/Edit", Form("Id", id, "ForumManagerUserIds", ""));
            Assert.Equal(0, Convert.ToInt32(Db("select count(1) from ForumManagers where ForumId=@p0", id)));
        }

        [Fact]
        public void J33_FriendLinkAddedEditedAndDeleted()
        {
            var admin = Admin();
            Assert.Contains("name=\"Url\"", admin.Get("/Manage/FriendLinks/Edit"));
            var name = NewName();
            var id = (string)admin.PostJson("/Manage/FriendLinks/Edit", Form("Name", name, "Url", "http://example.com/", "Sort", "3", "IsValid", "true"))["data"]["Id"];
            Assert.Contains("value=\"" + name + "\"", admin.Get("/Manage/FriendLinks/Edit/" + id));
            // A partial edit with only Id and Name must rename the link.
            admin.PostJson("/Manage/FriendLinks/Edit", Form("Id", id, "Name", name + "x"));
            Assert.Contains("<td>" + name + "x</td>", admin.Get("/Manage/FriendLinks"));

            Assert.True((bool)admin.PostJson("/Manage/FriendLinks/Delete/" + id, Form())["success"]);
            // name is a prefix of the renamed value, so this single check also covers the renamed
            // link.
            Assert.DoesNotContain(name, admin.Get("/Manage/FriendLinks"));
        }

        [Fact]
        public void J34_PostListedByTitleAndEdited()
        {
            var title = NewName();
            var id = NewPost(title);
            var admin = Admin();
            // The trailing quote pins the exact post id inside the TitleContains-filtered list.
            Assert.Contains("/Manage/Posts/Edit/" + id + "\"", admin.Get("/Manage/Posts?TitleContains=" + title));
            // Reads the currently selected forum option so the edit keeps the post in the same
            // forum.
            var forumId = SiteClient.Find(admin.Get("/Manage/Posts/Edit/" + id), "<option value=\"(\\d+)\" selected=\"selected\">");
            Assert.True((bool)admin.PostJson("/Manage/Posts/Edit", Form("Id", id.ToString(), "ForumId", forumId, "Title", title + "x", "PContent", "新内容", "IsTop", "true"))["success"]);
            Assert.Contains(title + "x", admin.Get("/Manage/Posts?ForumId=" + forumId));
            // Reads the stored content straight from the database to confirm the edit was saved.
            Assert.Equal("新内容", Db("select PContent from Posts where Id=@p0", id));
        }

        [Fact]
        public void DeletingAPostMarksItsRepliesAndFavoritesDeleted()
        {
            var id = NewPost(NewName());
            // The public forum page is built from the post's ForumId read back from the database.
            var forumPage = "/Forums/Posts?forumId=" + Db("select ForumId from Posts where Id=@p0", id);
            Assert.Contains("<td><a href=\"/Forums/Detail/" + id + "\"", new SiteClient().Get(forumPage));
            var reply = NewReply(id, null);
            var child = NewReply(id, reply);
            // A favorite pointing at the post, with ReferenceType 2, so the delete's effect on
            // favorites can be checked.
            var favorite = Convert.ToInt32(Db("insert into Favorites (UserId, ReferenceId, ReferenceType) output inserted.Id values (@p0, @p1, 2)", UserId(SiteClient.AdminLoginId), id));
            var admin = Admin();
            Assert.True((bool)admin.PostJson("/Manage/Posts/Delete/" + id, Form())["success"]);
            // Deleting the post must soft-delete replies at both levels and set ReferenceIsDelete
            // on the favorite.
            Assert.True(IsDeleted("Posts", id));
            Assert.True(IsDeleted("PostComments", reply));
            Assert.True(IsDeleted("PostComments", child));
            Assert.True(Convert.ToBoolean(Db("select ReferenceIsDelete from Favorites where Id=@p0", favorite)));
            Assert.DoesNotContain("<td><a href=\"/Forums/Detail/" + id + "\"", new SiteClient().Get(forumPage));
        }

        [Fact]
        public void J35_ReplyDeletedWithTheRepliesBelowIt()
        {
            var id = NewPost(NewName());
            // Builds a chain of top, below and deeper replies, plus a separate top-level sibling.
            var top = NewReply(id, null);
            var below = NewReply(id, top);
            var deeper = NewReply(id, below);
            var sibling = NewReply(id, null);
            var admin = Admin();
            // The PostId filter must list even the deepest reply with its own delete link.
            Assert.Contains("/Manage/PostComments/Delete/" + deeper + "\"", admin.Get("/Manage/PostComments?PostId=" + id));

            // Deleting top must flag its whole subtree, at any depth, but leave the sibling
            // untouched.
            Assert.True((bool)admin.PostJson("/Manage/PostComments/Delete/" + top, Form())["success"]);
            Assert.True(IsDeleted("PostComments", top) && IsDeleted("PostComments", below) && IsDeleted("PostComments", deeper));
            Assert.False(IsDeleted("PostComments", sibling));
            // Of the four replies only the sibling survives, so the stored count must be 1.
            Assert.Equal(1, Convert.ToInt32(Db("select CommentQuantity from Posts where Id=@p0", id)));
            var page = new SiteClient().Get("/Forums/Detail/" + id);
            // The detail page renders each visible comment with an id="comment-{id}" anchor.
            Assert.Contains("id=\"comment-" + sibling + "\"", page);
            Assert.DoesNotContain("id=\"comment-" + top + "\"", page);
            Assert.DoesNotContain("id=\"comment-" + below + "\"", page);
            Assert.DoesNotContain("id=\"comment-" + deeper + "\"", page);
        }

        [Fact]
        public void J36_RoleWithPermissionsListedAndDeleted()
        {
            var admin = Admin();
            // Captures the id of the permission checkbox labelled Forums.
            var permission = SiteClient.Find(admin.Get("/Manage/Roles/Edit"), "value=\"(\\d+)\" /> Forums<");
            var name = NewName();
            // No file field is given, so Submit goes through PostJson.
            var id = (string)Submit(admin, "/Manage/Roles/Edit", Form("Name", name, "permissionIds", permission))["data"]["Id"];
            // The role list shows the granted permission's name beside the role name.
            Assert.Matches("<td>" + name + "</td>\\s*<td>Forums</td>", admin.Get("/Manage/Roles"));

            Assert.True((bool)admin.PostJson("/Manage/Roles/Delete/" + id, Form())["success"]);
            Assert.DoesNotContain(name, admin.Get("/Manage/Roles"));
        }

        [Fact]
        public void RolePermissionsAreReplacedOnEdit()
        {
            var admin = Admin();
            var page = admin.Get("/Manage/Roles/Edit");
            var articles = SiteClient.Find(page, "value=\"(\\d+)\" /> Articles<");
            var forums = SiteClient.Find(page, "value=\"(\\d+)\" /> Forums<");
            var roles = SiteClient.Find(page, "value=\"(\\d+)\" /> Roles<");
            // A list is used instead of Form because permissionIds repeats; a dictionary would
            // keep only forums.
            var fields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Name", NewName()), new KeyValuePair<string, string>("permissionIds", articles), new KeyValuePair<string, string>("permissionIds", forums) };
            var id = (string)Submit(admin, "/Manage/Roles/Edit", fields)["data"]["Id"];
            Assert.Equal(2, Convert.ToInt32(Db("select count(1) from RolePermissions where RoleId=@p0", id)));

            // Editing with only the Roles permission must replace the earlier two.
            Submit(admin, "/Manage/Roles/Edit", Form("Id", id, "permissionIds", roles));
            // Together with the count of 1, matching the single stored PermissionId shows that the
            // old rows were removed, not kept alongside the new one.
            Assert.Equal(roles, Convert.ToString(Db("select PermissionId from RolePermissions where RoleId=@p0", id)));
            Assert.Equal(1, Convert.ToInt32(Db("select count(1) from RolePermissions where RoleId=@p0", id)));
            // The edit page must show the remaining permission's checkbox as checked.
            Assert.Contains("value=\"" + roles + "\" checked=\"checked\"", admin.Get("/Manage/Roles/Edit/" + id));
        }
    }
}
