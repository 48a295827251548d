/*
 * Serves the signed-in user's own area: profile, their comments, posts and articles, password
 * change, daily sign-in, messages and favorites. Each action reads the current user's id from
 * UserState.Info and uses it to limit queries or to check that a record belongs to that user. The
 * services come in through the constructor and are only read after that. Posted edits answer with
 * this.Success or this.Fail, while the delete actions and ReadMessage redirect to the referring
 * page, or to a fixed list page when there is none. Article saving is the longest path: a captcha
 * check, HTML sanitizing, a cover image that is uploaded or cut from the content, then title
 * rewriting before the insert or update.
 */
using Ganss.Xss;
using HtmlAgilityPack;
using MyWeb.Areas.Web.Models;
using MyWeb.Attributes;
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using SimpleSql;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;

namespace MyWeb.Areas.Web.Controllers
 {
    /// <summary>
    /// Every action reads UserState.Info.Id, and most use .Value, so each one relies on a current
    /// user being present when it runs; the attribute sits on the class so that it covers all
    /// actions.
    /// </summary>
    [Login]
    public class UsersController : Controller
    {
        /// <summary>
        /// These are assigned only in the constructor and never reassigned, so one request's
        /// controller uses the same service instances throughout.
        /// </summary>
        readonly IUserService _userService;
        readonly IBaseService _baseService;
        readonly IArticleService _articleService;
        readonly IPostService _postService;
        readonly IWebConfigCacheService _webConfigCacheService;
        readonly IMessageService _messageService;
        readonly IFavoriteService _favoriteService;

        public UsersController(
            IUserService userService,
            IBaseService baseService,
            IArticleService articleService,
            IPostService postService,
            IWebConfigCacheService webConfigCacheService,
            IMessageService messageService,
            IFavoriteService favoriteService)
        {
            // The constructor only stores the arguments and checks none of them.
            _userService = userService;
            _baseService = baseService;
            _articleService = articleService;
            _postService = postService;
            _webConfigCacheService = webConfigCacheService;
            _messageService = messageService;
            _favoriteService = favoriteService;
        }

        #region 个人资料
        [HttpGet]
        public ActionResult Index()
        {
            var info = _userService.QueryUsers(UserState.Info.Id.Value).FirstOrDefault();
            // The experience needed for the next level is computed from the stored level so the
            // view can show progress.
            ViewBag.NeedExp = _userService.GetNeedExp(info.Lv.Value);
            return View(info);
        }

        [HttpPost]
        public ActionResult Index(User request)
        {
            // The nickname must be present and 1 to 8 characters long. Email is checked only when
            // it is not blank, so an empty email passes and is stored as given.
            this.CheckArgumentMissingAndLengthForAjax(request.Nickname, 1, 8, "昵称");
            if (!string.IsNullOrWhiteSpace(request.Email))
            {
                if (!Common.RegexHelper.IsEmail(request.Email))
                {
                    return this.Fail("邮箱格式错误");
                }
            }

            // The record is reloaded from the database instead of saving the posted User, so only
            // Portrait, Nickname, Mobile and Email change and every other stored column keeps its
            // value.
            var info = _userService.QueryUsers(UserState.Info.Id.Value).FirstOrDefault();
            if (info == null)
            {
                return this.Fail("用户不存在");
            }

            // A non-empty OldPortrait is stored verbatim. Without it, an uploaded file is resized
            // to 128 by 128 and its saved path is stored, and no upload at all clears the portrait
            // to null.
            if (string.IsNullOrEmpty(Request["OldPortrait"]))
            {
                var file = Request.Files["Portrait"];
                if (file != null && file.ContentLength > 0)
                {
                    if (!file.ExtensionValid())
                    {
                        return this.Fail("文件格式错误");
                    }
                    var path = this.ResizeAndSaveImage(file, 128, 128);
                    info.Portrait = path;
                }
                else
                {
                    info.Portrait = null;
                }
            }
            else
            {
                info.Portrait = Request["OldPortrait"];
            }
            info.Nickname = request.Nickname;
            info.Mobile = request.Mobile;
            info.Email = request.Email;

            _baseService.Update(info);

            return this.Success();
        }
        #endregion

        #region 我的留言
        [HttpGet]
        public ActionResult Comments(CommentQuery query)
        {
            // The user id is overwritten after binding, so a UserId passed in the query string
            // cannot widen the list to other users' comments.
            query.UserId = UserState.Info.Id;
            var list = _articleService.PagedQuery(query);

            ViewBag.Articles = _baseService.QueryByIds<Article>(list.Select(x => x.ArticleId).ToArray());
            var targetComments = _baseService.QueryByIds<Comment>(list.Select(x => x.TargetCommentId).ToArray());
            ViewBag.TargetComments = targetComments;
            ViewBag.TargetCommentUsers = _userService.QueryUsers(targetComments.Where(x => x.UserId.HasValue).Select(x => x.UserId == null ? -1 : x.UserId.Value).ToArray());

            // The pager is built after the paged query has run and uses query.Page and
            // query.PageCount.
            ViewBag.Pagination = Common.PaginationHelper.GetPagination(query.Page, query.PageCount);
            return View(list);
        }
        #endregion

        #region 我的帖子
        [HttpGet]
        public ActionResult Posts(PostQuery query)
        {
            // The user id is forced to the current user, as in Comments.
            query.UserId = UserState.Info.Id;
            var list = _baseService.PagedQuery<Post>(query);
            ViewBag.Pagination = Common.PaginationHelper.GetPagination(query.Page, query.PageCount);
            return View(list);
        }
        #endregion

        #region 我的文章
        [HttpGet]
        public ActionResult Articles(ArticleQuery query)
        {
            // The user id is forced to the current user, and the query is handed to the view so it
            // can show the current filters.
            query.UserId = UserState.Info.Id;
            var list = _baseService.PagedQuery<Article>(query);
            ViewBag.Query = query;
            ViewBag.Pagination = Common.PaginationHelper.GetPagination(query.Page, query.PageCount);

            return View(list);
        }

        [HttpGet]
        public ActionResult EditArticle(int? id)
        {
            // A new article starts with Sort 50 and IsTop false. An existing one must exist and
            // belong to the current user, otherwise the action redirects to the article list.
            var item = new Article { Sort = 50, IsTop = false };
            if (id.HasValue)
            {
                item = _baseService.QueryById<Article>(id);
                if (item == null)
                {
                    return Redirect("~/Web/Users/Articles");
                }
                if (item.UserId != UserState.Info.Id)
                {
                    return Redirect("~/Web/Users/Articles");
                }
            }
            // All categories are loaded with an empty CategoryQuery for the category picker.
            ViewBag.Categories = _baseService.Query<Category>(new CategoryQuery());
            return View(item);
        }

        /// <summary>
        /// ValidateInput(false) lets HTML through in the posted content. Bind limits binding to the
        /// listed fields, so posted values for UserId, Status, Sort or CoverImg are never bound.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditArticle([Bind(Include = "Id,Title,CategoryId,Description,Tags,AContent")] Article item, string verificationCode)
        {
            // The session code is cleared after the first comparison whether or not it matches, so
            // each generated code works for one attempt only. A missing session value and a
            // mismatch both end in the same exception.
            this.CheckArgumentMissingForAjax(verificationCode, "验证码");
            //检查验证码是是否正确
            bool bInput = false;
            if (Session["VerificationCode"] != null)
            {
                string newCode = Session["VerificationCode"].ToString();
                Session["VerificationCode"] = null;
                if (newCode == verificationCode)
                {
                    bInput = true;
                }
            }
            if (!bInput)
            {
                throw new BusinessExceptionForAjax(EnumBusinessExceptionStatusCode.BadRequest, "验证码错误");
            }

            item.Sort = 50;
            if (item.Id.HasValue)
            {
                item = _baseService.QueryById<Article>(item.Id);
                if (item == null)
                {
                    return this.Fail("文章不存在");
                }

                if (item.UserId != UserState.Info.Id)
                {
                    return this.Fail("您无法编辑此文章");
                }
            }
            // The five posted fields are applied again onto the stored (or new) entity, so an edit
            // takes the posted text and keeps every other stored column.
            TryUpdateModel(item, new[] { "Title", "CategoryId", "Description", "Tags", "AContent" });
            // Null content becomes an empty string before sanitizing, so the regex calls below
            // always get a string.
            item.AContent = new HtmlSanitizer().Sanitize(item.AContent ?? string.Empty);
            // Every save, new or edited, puts the article back to NotRead.
            item.Status = EnumArticleStatus.NotRead;

            // A non-empty OldCoverImg is kept verbatim. Otherwise an upload is saved only when it
            // passes ExtensionValid. With no upload, a new article has no cover and an edited one
            // keeps its stored CoverImg.
            if (string.IsNullOrEmpty(Request["OldCoverImg"]))
            {
                var file = Request.Files["CoverImg"];
                if (file != null && file.ContentLength > 0)
                {
                    if (!file.ExtensionValid())//文件不正确
                    {

                    }
                    else
                    {
                        item.CoverImg = this.SaveImage(file);
                    }
                }
            }
            else
            {
                item.CoverImg = Request["OldCoverImg"];
            }

            // With no cover yet, one is cut from the first image in the content that can be loaded
            // and scaled to cover 240 by 160.
            if (string.IsNullOrWhiteSpace(item.CoverImg))
            {
                //未上传
                int width = 0;
                int height = 0;
                // The pattern matches img tags and captures the src value, quoted or unquoted,
                // into the imgUrl group.
                Regex reg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>");
                MatchCollection mc = reg.Matches(item.AContent);
                if (mc.Count > 0)
                {
                    bool completed = false;
                    foreach (Match m in mc)
                    {
                        if (!completed)
                        {
                            string imgUrl = m.Groups["imgUrl"].Value;
                            // LoadSiteImage gets the configured site address. A null result skips
                            // to the next tag, and the using block disposes each loaded image,
                            // including on continue.
                            using (var image = this.LoadSiteImage(imgUrl, _webConfigCacheService.Query().SiteAddress))
                            {
                                if (image == null)
                                {
                                    continue;//不是本站图片或无法读取，跳过
                                }
                                bool fits = false;
                                // The first try scales the width to 240; the second scales the
                                // height to 160. For example, 800x600 gives 240x180 (180 ≥ 160,
                                // fits). 1000x400 gives 240x96 on the first try, so the second
                                // gives 400x160 (400 ≥ 240, fits). 200x300 fails both tries (width
                                // 106) and is skipped. The integer division truncates.
                                if (image.Width >= 240)//图片宽度大于240，缩放至240
                                {
                                    width = 240;
                                    height = 240 * image.Height / image.Width;
                                    if (height >= 160)
                                    {
                                        fits = true;
                                    }
                                }
                                if (!fits)
                                {
                                    if (image.Height >= 160)
                                    {
                                        height = 160;
                                        width = 160 * image.Width / image.Height;
                                        if (width >= 240)
                                        {
                                            fits = true;
                                        }
                                    }
                                }
                                if (fits)
                                {
                                    // Setting completed makes the next loop pass break, so only
                                    // the first image that fits becomes the cover.
                                    completed = true;
                                    // The image is first drawn scaled into a width by height
                                    // bitmap, and then its centre 240 by 160 area is copied out.
                                    using (var oldImage = new System.Drawing.Bitmap(width, height))
                                    {
                                        using (var g = System.Drawing.Graphics.FromImage(oldImage))
                                        {
                                            //压缩图片
                                            g.DrawImage(image, new System.Drawing.Rectangle(0, 0, width, height), new System.Drawing.Rectangle(0, 0, image.Width, image.Height), System.Drawing.GraphicsUnit.Pixel);
                                            using (var newImage = new System.Drawing.Bitmap(240, 160))
                                            {
                                                using (var ng = System.Drawing.Graphics.FromImage(newImage))
                                                {
                                                    //用定义大小的Graphics画image，超出的截取，未超出的用白色填充
                                                    if (width == 240)
                                                    {
                                                        // When the width is 240 the crop is centred
                                                        // vertically: for 240x180 the source starts at y =
                                                        // (180-160)/2 = 10. Otherwise it is centred
                                                        // horizontally: for 400x160 it starts at x = 80.
                                                        ng.DrawImage(oldImage, new System.Drawing.Rectangle(0, 0, 240, 160), new System.Drawing.Rectangle(0, (height - 160) / 2, 240, 160), System.Drawing.GraphicsUnit.Pixel);
                                                    }
                                                    else
                                                    {
                                                        ng.DrawImage(oldImage, new System.Drawing.Rectangle(0, 0, 240, 160), new System.Drawing.Rectangle((width - 240) / 2, 0, 240, 160), System.Drawing.GraphicsUnit.Pixel);
                                                    }
                                                    // The file is saved as a JPEG with a random
                                                    // hyphen-free GUID name under ~/Files/images/ in a
                                                    // folder named by the day, and that folder is
                                                    // created on its first use.
                                                    string fileName = Guid.NewGuid().ToString().Replace("-", string.Empty);  //用Guid生成一个随机文件名
                                                    string extension = ".jpg";
                                                    string time = DateTime.Now.ToString("yyyyMMdd");
                                                    string serverPath = Server.MapPath("~/Files/images/" + time + "/");
                                                    //检查文件夹是否存在，不存在则创建
                                                    if (!Directory.Exists(serverPath))
                                                    {
                                                        Directory.CreateDirectory(serverPath);
                                                    }
                                                    newImage.Save(serverPath + fileName + extension, System.Drawing.Imaging.ImageFormat.Jpeg);

                                                    // A site-relative URL is stored, not the physical
                                                    // path.
                                                    item.CoverImg = "/Files/images/" + time + "/" + fileName + extension;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    continue;//大小不符合，跳过此文件
                                }
                            }
                        }
                        else
                        {
                            break;//找到合适的，退出循环
                        }
                    }
                }
            }

            // The owner is set to the current user on every save.
            item.UserId = UserState.Info.Id;

            //重构文章中的图片 title（标题编码后作为属性值）
            string title = HttpUtility.HtmlAttributeEncode(item.Title ?? string.Empty).Replace("$", "$$");
            Regex r = new Regex("title=\"\\w+.(png|jpg|gif)\"");
            item.AContent = r.Replace(item.AContent, ("title=\"" + title + "\""));
            //重构文章中的图片 alt
            r = new Regex("alt=\"\\w+.(png|jpg|gif)\"");
            item.AContent = r.Replace(item.AContent, "alt=\"" + title + "\"");
            // An article with an id is updated by that id; one without is inserted.
            if (item.Id.HasValue)
            {
                _baseService.Update(item, new { item.Id });
            }
            else
            {
                _baseService.Create(item);
            }

            return this.Success();
        }
        /// <summary>
        /// 删除一篇文章
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteArticle(int id)
        {
            // The delete runs only when the article exists and belongs to the current user;
            // otherwise nothing happens and the redirect still follows. Favorites that point at
            // the article go first, then its comments, then the article itself.
            var article = _baseService.QueryById<Article>(id);
            if (article != null)
            {
                if (article.UserId == UserState.Info.Id)
                {
                    _favoriteService.ReferenceDelete(id, EnumFavoriteReferenceType.Article);
                    _articleService.Delete(new CommentQuery { ArticleId = id });
                    _articleService.Delete(new ArticleQuery { Id = id });
                }
            }
            // The user goes back to the referring page when there is one, otherwise to the article
            // list.
            if (Request.UrlReferrer != null)
            {
                return Redirect(Request.UrlReferrer.ToString());
            }
            return Redirect("~/Web/Users/Articles");
        }
        #endregion

        #region 修改密码
        [HttpGet]
        public ActionResult ResetPassword()
        {
            return View();
        }

        [HttpPost]
        public ActionResult ResetPassword(ResetPasswordRequest request)
        {
            // All three fields must be present. The new password must then be 6 to 16 characters
            // long and equal the confirmation.
            this.CheckArgumentMissingForAjax(request.OldPassword, "旧密码");
            this.CheckArgumentMissingForAjax(request.NewPassword, "新密码");
            this.CheckArgumentMissingForAjax(request.RePassword, "确认密码");

            if (request.NewPassword.Length > 16)
            {
                return this.Fail("密码最长为15个字符");
            }
            if (request.NewPassword.Length < 6)
            {
                return this.Fail("密码最短为6个字符");
            }
            if (request.NewPassword != request.RePassword)
            {
                return this.Fail("两次密码输入不一致");
            }

            //查询用户密码
            var user = _baseService.Query<User>(new UserQuery
            {
                Id = UserState.Info.Id,
                Password = Common.SecretHelper.MD5Encrypt(request.OldPassword)
            }).FirstOrDefault();

            if (user == null)
            {
                return this.Fail("旧密码不正确");
            }

            // The new password is hashed the same way, and the change time is recorded.
            user.Password = Common.SecretHelper.MD5Encrypt(request.NewPassword);
            user.LastModifyTime = DateTime.Now;

            _baseService.Update(user);

            return this.Success();
        }
        #endregion

        #region 签到
        [HttpPost]
        public ActionResult SignIn()
        {
            // Only the first sign-in record returned is read (PageSize 1). If its date falls on
            // today's date by server local time, the sign-in is refused.
            var exps = _baseService.PagedQuery<ExpRecord>(new ExpRecordQuery { UserId = UserState.Info.Id, Type = EnumExpRecordType.SignIn, PageSize = 1 }).FirstOrDefault();
            if (exps != null)
            {
                if (exps.CreateTime.Value.Date == DateTime.Now.Date)
                {
                    return this.Fail("今日已签到");
                }
            }
            // One experience point is added. The reply carries the new level and experience, the
            // points added and the experience needed for the next level.
            var info = _userService.ExpAdd(UserState.Info.Id.Value, EnumExpRecordType.SignIn, 1);
            return this.Success(new { Lv = info.Lv, Exp = info.Exp, AddExp = 1, NeedExp = _userService.GetNeedExp(info.Lv.Value) });
        }
        #endregion

        #region 我的留言
        [HttpGet]
        public ActionResult Messages(UserMessageQuery query)
        {
            // The messages are forced to the current user and paged like the other lists.
            query.UserId = UserState.Info.Id;
            var messages = _messageService.Query(query);
            ViewBag.Query = query;
            ViewBag.Pagination = Common.PaginationHelper.GetPagination(query.Page, query.PageCount);
            return View(messages);
        }

        [HttpGet]
        public ActionResult Message(int id)
        {
            // A missing message or one that belongs to another user sends the user back to the
            // list. Opening one's own message marks it read before it is shown.
            var message = _messageService.Query(id);
            if (message == null)
            {
                return Redirect("~/Web/Users/Messages");
            }
            if (message.UserId != UserState.Info.Id)
            {
                return Redirect("~/Web/Users/Messages");
            }
            _messageService.Read(UserState.Info.Id.Value, message.Id);
            return View(message);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteMessage(int? id)
        {
            // The current user's id is passed along with the nullable message id to the service.
            _messageService.DeleteUserMessage(UserState.Info.Id.Value, id);
            if (Request.UrlReferrer != null)
            {
                return Redirect(Request.UrlReferrer.ToString());
            }
            return Redirect("~/Web/Users/Messages");
        }

        [HttpGet]
        public ActionResult ReadMessage(int? id)
        {
            // The current user's id and the nullable message id are passed to Read, the same call
            // Message makes for one message, and then the user is redirected back.
            _messageService.Read(UserState.Info.Id.Value, id);
            if (Request.UrlReferrer != null)
            {
                return Redirect(Request.UrlReferrer.ToString());
            }
            return Redirect("~/Web/Users/Messages");
        }
        #endregion


        #region 我的收藏
        [HttpGet]
        public ActionResult Favorites(FavoriteQuery query)
        {
            // The favorites are paged for the current user. Their reference ids are split by type
            // so that articles and posts can each be loaded in one batch.
            query.UserId = UserState.Info.Id;
            var list = _baseService.PagedQuery<Favorite>(query);
            ViewBag.Articles = _baseService.QueryByIds<Article>(list.
                Where(x => x.ReferenceType == EnumFavoriteReferenceType.Article).Select(x => x.ReferenceId).ToArray());
            ViewBag.Posts = _baseService.QueryByIds<Post>(list.
                Where(x => x.ReferenceType == EnumFavoriteReferenceType.Post).Select(x => x.ReferenceId).ToArray());

            ViewBag.Pagination = Common.PaginationHelper.GetPagination(query.Page, query.PageCount);
            return View(list);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteFavorite(int id)
        {
            // The current user's id is passed along with the favorite id, and then the user is
            // redirected back or to the favorites list.
            _favoriteService.Delete(id, UserState.Info.Id.Value);
            if (Request.UrlReferrer != null)
            {
                return Redirect(Request.UrlReferrer.ToString());
            }
            return Redirect("~/Web/Users/Favorites");
        }
        #endregion
    }
}
