/*
 * Serves the public article pages: a list of the newest published articles, a single article, a
 * category list, a title search and a tag list, plus an AJAX endpoint that posts comments. The
 * list actions share one pattern. Each builds an ArticleQuery limited to published articles, runs
 * it through the base service's PagedQuery, then fills ViewBag with page metadata, pagination, the
 * cached category list and the five latest comments. Content loads one article and checks who may
 * see it. It then rewrites the article HTML with HtmlAgilityPack to tag images and build a heading
 * table of contents, and records the visit both in a cookie and through the article service.
 * Comments validates the request, consumes the session verification code and stores a new Comment.
 */
using HtmlAgilityPack;
using MyWeb.Areas.Web.Models;
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using SimpleSql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MyWeb.Areas.Web.Controllers
{
    public class ArticlesController : Controller
    {
        private readonly IArticleService _articleService;
        private readonly IArticleCacheService _articleCacheService;
        private readonly IUserService _userService;
        private readonly IBaseService _baseService;
        private readonly IFavoriteService _favoriteService;
        private readonly IBehaviorService _behaviorService;
        private readonly ILogService _logService;

        /// <summary>
        /// Each service is stored as given and none is checked for null here, so a missing one only
        /// shows up when an action uses it.
        /// </summary>
        public ArticlesController(IArticleService articleService, IUserService userService, IBaseService baseService, IFavoriteService favoriteService, IBehaviorService behaviorService, IArticleCacheService articleCacheService, ILogService logService)
        {
            _articleService = articleService;
            _articleCacheService = articleCacheService;
            _userService = userService;
            _baseService = baseService;
            _favoriteService = favoriteService;
            _behaviorService = behaviorService;
            _logService = logService;
        }

        /// <summary>
        /// A missing page or pageSize becomes 0 through GetValueOrDefault, and how 0 is treated is
        /// left to PagedQuery.
        /// </summary>
        public ActionResult Index(int? page, int? pageSize)
        {
            var query = new ArticleQuery
            {
                OrderDirection = OrderDirection.Desc,
                Page = page.GetValueOrDefault(),
                PageSize = pageSize.GetValueOrDefault(),
                Status = EnumArticleStatus.PUBLISHED
            };
            // Orders by IsTop, then Sort, then Id, combined with the Desc direction set above.
            query.SetOrderBy($"{nameof(Article.IsTop)},{nameof(Article.Sort)},{nameof(Article.Id)}");
            ViewBag.Title = "最新文章";
            ViewBag.Path = "最新文章";
            ViewBag.Description = "最新文章";
            ViewBag.Keywords = "最新文章";

            var articles = _baseService.PagedQuery<Article>(query);
            // Pagination is built only after PagedQuery has run, because query.PageCount is read
            // from the same query object that the paged call received.
            ViewBag.Pagination = Common.PaginationHelper.GetPagination(query.Page, query.PageCount);
            ViewBag.Categories = _articleCacheService.QueryCategories();

            // The recent-comments sidebar shows one five-item page of comments, with no article or
            // status filter set here, turned into view models.
            ViewBag.LastComments = _articleService.GetCommentViews(_articleService.PagedQuery(new CommentQuery { PageSize = 5 }));

            return View(articles);
        }

        /// <summary>
        /// Every case that cannot show the article ends in a redirect to the site root rather than
        /// an error page: no id, an unknown id, or a viewer who is not allowed.
        /// </summary>
        public ActionResult Content(int? id)
        {
            if (id.HasValue)
            {
                var m = _baseService.QueryById<Article>(id);
                if (m != null)
                {
                    // An unpublished article is visible only to an administrator or to its author.
                    // An anonymous visitor or any other logged-in user is sent home.
                    if (m.Status != EnumArticleStatus.PUBLISHED)
                    {
                        //如果文章不是启用状态就只允许管理员或者自己查看
                        if (!UserState.IsLogin)
                        {
                            return Redirect("~/");
                        }
                        else if (!UserState.IsAdminLogin)
                        {
                            if (UserState.Info.Id != m.UserId)
                            {
                                return Redirect("~/");
                            }
                        }
                    }
                    ViewBag.Title = m.Title;
                    ViewBag.Description = m.Description;
                    ViewBag.Keywords = m.Tags;
                    ViewBag.Category = _baseService.QueryById<Category>(m.CategoryId);
                    // Loads every enabled comment of this article in one page by using
                    // int.MaxValue as the page size.
                    ViewBag.Comments = _articleService.PagedQuery(new CommentQuery { PageSize = int.MaxValue, ArticleId = m.Id.Value, Status = EnumCommentStatus.Enable });
                    ViewBag.Tags = _articleService.TagsHtml(m.Tags);

                    // The stored HTML is parsed once, and the same document is edited for both
                    // images and headings. The later InnerHtml write therefore keeps the image
                    // changes too.
                    var doc = new HtmlDocument();
                    doc.LoadHtml(m.AContent);
                    var h2 = doc.DocumentNode.SelectNodes("//h2|//h3");
                    // SelectNodes returns null when nothing matches, which is why both node lists
                    // are null-checked before use.
                    var imgNodes = doc.DocumentNode.SelectNodes("//img");
                    var images = new List<ImageItem>();
                    //给图片添加自定义属性
                    if (imgNodes != null && imgNodes.Count > 0)
                    {
                        // data-image-id is the image's position among all img nodes, but images
                        // without a src are left out of ViewBag.Images. The ids in that list can
                        // skip numbers: three images where the second has no src give ids 0 and 2.
                        for (int i = 0; i < imgNodes.Count; i++)
                        {
                            var item = imgNodes[i];
                            item.AddClass("content-image");
                            item.Attributes.Add("data-image-id", i.ToString());

                            var url = item.GetAttributeValue("src", string.Empty);
                            if (!string.IsNullOrWhiteSpace(url))
                            {
                                // Alt falls back to the article title when the img has no alt
                                // attribute.
                                images.Add(new ImageItem { Id = i, Alt = item.GetAttributeValue("alt", m.Title), Src = url });
                            }
                        }
                        // AContent is rewritten only when at least one image exists; otherwise the
                        // original markup is left as it was.
                        m.AContent = doc.DocumentNode.InnerHtml;
                    }
                    ViewBag.Images = images;

                    var contents = new List<ContentItem>();
                    // Builds a two-level table of contents. The first heading opens a top-level
                    // entry. A later heading with the same tag name as the current top-level one
                    // opens a new top-level entry, and any other tag becomes its child. For h2,
                    // h3, h3, h2 this gives id0 with children id1 and id2, then id3. If the
                    // article starts with an h3, h3 becomes the top level and later h2 headings
                    // nest under it.
                    if (h2 != null && h2.Count > 0)
                    {
                        ContentItem parentNode = null;
                        HtmlNode tmpH2 = null;

                        for (int i = 0; i < h2.Count; i++)
                        {
                            var node = h2[i];
                            if (parentNode == null)
                            {
                                // Each id comes from the heading's index in the combined h2/h3
                                // list, so it is unique within the page. It matches the id
                                // attribute written onto the node, which lets the contents link to
                                // the heading.
                                parentNode = new ContentItem { Id = "id" + i.ToString(), Text = node.InnerText };
                                tmpH2 = node;
                                node.Attributes.Add("id", parentNode.Id);
                                contents.Add(parentNode);
                            }
                            else if (tmpH2?.Name == node.Name)
                            {
                                var tmp = new ContentItem { Id = "id" + i.ToString(), Text = node.InnerText };
                                contents.Add(tmp);
                                parentNode = tmp;
                                node.Attributes.Add("id", tmp.Id);
                                tmpH2 = node;
                            }
                            else
                            {
                                var tmp = new ContentItem { Id = "id" + i.ToString(), Text = node.InnerText };
                                node.Attributes.Add("id", tmp.Id);
                                // parentNode cannot be null here, because the first heading always
                                // takes the first branch.
                                parentNode.Children.Add(tmp);
                            }
                        }
                        m.AContent = doc.DocumentNode.InnerHtml;
                    }

                    ViewBag.Contents = contents;
                    // Favorite and like flags are looked up only for a logged-in user. Anonymous
                    // visitors get no ViewBag.Favorite or ViewBag.Zan at all.
                    if (UserState.IsLogin)
                    {
                        var favorite = _baseService.Query<Favorite>(new FavoriteQuery { UserId = UserState.Info.Id, ReferenceId = m.Id, ReferenceType = EnumFavoriteReferenceType.Article }).FirstOrDefault();
                        ViewBag.Favorite = favorite != null;
                        var zan = _baseService.Query<Behavior>(new BehaviorQuery { UserId = UserState.Info.Id, ReferenceId = m.Id, ReferenceType = EnumBehaviorReferenceType.Article, Type = EnumBehaviorType.Zan }).FirstOrDefault();
                        ViewBag.Zan = zan != null;
                    }
                    // The like and favorite counts are fetched for every visitor, logged in or
                    // not.
                    ViewBag.ZanCount = _behaviorService.GetBehaviorCount(m.Id.Value, EnumBehaviorReferenceType.Article, EnumBehaviorType.Zan);
                    ViewBag.FavoriteCount = _favoriteService.GetFavoriteCount(m.Id.Value, EnumFavoriteReferenceType.Article);
                    ViewBag.RelatedArticles = _articleService.QueryRelatedArticles(m, 10);
                    //设置Cookies
                    SetCookie(m.Id.Value);
                    // SetCookie catches its own exceptions, so a cookie failure does not stop the
                    // read from being recorded or the view from being returned.
                    _articleService.Read(m.Id.Value);
                    return View(m);
                }
                else
                {
                    return Redirect("~/");
                }
            }
            else
            {
                return Redirect("~/");
            }
        }

        //设置文章访问Cookie
        private void SetCookie(int articleId)
        {
            // Keeps a ReadRecords cookie holding up to eight article ids, comma-separated, most
            // recent first. The current id is removed from the old list and put at the front, then
            // the list is cut to eight. With "3,5,7" and article 5 the result is "5,3,7"; with
            // eight ids stored, reading a new article drops the oldest. A missing or blank cookie
            // starts over with just this id.
            try
            {
                string str = string.Empty;
                string newRecord = articleId.ToString();
                if (Request.Cookies["ReadRecords"] != null)
                {
                    str = Request.Cookies["ReadRecords"].Value;
                    if (string.IsNullOrWhiteSpace(str))
                    {
                        str = newRecord;
                    }
                    else
                    {
                        // Matching is on the raw text pieces, so only a piece exactly equal to the
                        // id's string form is removed.
                        var list = str.Split(',').Where(x => x != newRecord).ToList();
                        list.Insert(0, newRecord);
                        if (list.Count > 8)
                        {
                            list = list.Take(8).ToList();
                        }
                        str = string.Join(",", list);
                    }
                }
                else
                {
                    str = newRecord;
                }
                Response.Cookies["ReadRecords"].Value = str;
                // The cookie is rewritten on every view, which also pushes its one-year expiry
                // forward each time.
                Response.Cookies["ReadRecords"].Expires = DateTime.Now.AddYears(1);
            }
            catch (Exception ex)
            {
                // Any failure is logged with the request URL under the DbOperation type and then
                // swallowed, so the article page still renders.
                _logService.Add(new Log
                {
                    Type = EnumLogType.DbOperation,
                    Message = ex.ToString(),
                    Url = Request.Url.ToString()
                });
            }
        }

        /// <summary>
        /// Needs a category id that exists; otherwise it redirects home. It uses the same
        /// published-only ordering as Index, limited to one category, and takes the page metadata
        /// from the category's name and tags.
        /// </summary>
        public ActionResult Categories(int? id, int? page, int? pageSize)
        {
            var query = new ArticleQuery
            {
                CategoryId = id,
                OrderDirection = OrderDirection.Desc,
                Page = page.GetValueOrDefault(),
                PageSize = pageSize.GetValueOrDefault(),
                Status = EnumArticleStatus.PUBLISHED
            };
            query.SetOrderBy($"{nameof(Article.IsTop)},{nameof(Article.Sort)},{nameof(Article.Id)}");

            if (query.CategoryId != null)
            {
                var m = _baseService.QueryById<Category>(query.CategoryId);
                if (m != null)
                {
                    // Articles are queried only after the category is confirmed, so an unknown id
                    // costs one lookup and no list query.
                    var articles = _baseService.PagedQuery<Article>(query);
                    ViewBag.Title = m.Name;
                    ViewBag.Path = m.Name;
                    ViewBag.Pagination = Common.PaginationHelper.GetPagination(query.Page, query.PageCount);
                    ViewBag.Description = m.Name;
                    ViewBag.Keywords = m.Tags;
                    ViewBag.Categories = _articleCacheService.QueryCategories();
                    ViewBag.LastComments = _articleService.GetCommentViews(_articleService.PagedQuery(new CommentQuery { PageSize = 5 }));
                    return View(articles);
                }
                else
                {
                    return Redirect("~/");
                }
            }
            else
            {
                return Redirect("~/");
            }
        }

        [HttpGet, ValidateInput(false)]
        public ActionResult Search(string wd, int? page, int? pageSize)
        {
            // Unlike Index and Categories, this query gets no SetOrderBy call.
            var query = new ArticleQuery
            {
                TitleContains = wd,
                Page = page.GetValueOrDefault(),
                PageSize = pageSize.GetValueOrDefault(),
                Status = EnumArticleStatus.PUBLISHED
            };
            // An empty or missing search word redirects home instead of listing every published
            // article.
            if (!string.IsNullOrEmpty(query.TitleContains))
            {
                var articles = _baseService.PagedQuery<Article>(query);
                ViewBag.Title = wd;
                ViewBag.Description = wd;
                ViewBag.Keywords = wd;
                ViewBag.Path = wd;
                ViewBag.Pagination = Common.PaginationHelper.GetPagination(query.Page, query.PageCount);
                ViewBag.Categories = _articleCacheService.QueryCategories();
                ViewBag.LastComments = _articleService.GetCommentViews(_articleService.PagedQuery(new CommentQuery { PageSize = 5 }));
                return View(articles);
            }
            else
            {
                return Redirect("~/");
            }
        }

        /// <summary>
        /// 评论
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Comments(CommentRequest request)
        {
            // Both ids are checked before anything else. TargetCommentId 0 means a top-level
            // comment, while a non-zero value must name an existing comment or the request throws.
            this.CheckArgumentMissingForAjax(request.ArticleId, "ArticleId");
            this.CheckArgumentMissingForAjax(request.TargetCommentId, "TargetCommentId");
            var article = _baseService.QueryById<Article>(request.ArticleId);
            if (article == null || article.Status != EnumArticleStatus.PUBLISHED)
            {
                return this.Fail("文章不存在");
            }

            Comment targetComment = null;
            User targetUser = null;
            if (request.TargetCommentId != 0)
            {
                targetComment = _baseService.QueryById<Comment>(request.TargetCommentId);
                if (targetComment == null)
                {
                    throw new BusinessExceptionForAjax(EnumBusinessExceptionStatusCode.BadRequest, "TargetCommentId不存在");
                }
                // A target comment with no UserId was posted anonymously. targetUser then stays
                // null and the reply is shown as addressed to an anonymous user. A logged-in user
                // cannot reply to their own comment.
                if (targetComment.UserId != null)
                {
                    if (UserState.IsLogin)
                    {
                        if (UserState.Info.Id == targetComment.UserId)
                        {
                            return this.Fail("无法评论自己");
                        }
                    }
                    targetUser = _userService.QueryUsers(targetComment.UserId.Value).FirstOrDefault();
                }
            }
            this.CheckArgumentMissingForAjax(request.CContent, "内容");
            this.CheckArgumentMissingForAjax(request.VerificationCode, "验证码");
            // The session code is cleared as soon as it is read, whether or not it matches, so
            // each code allows one attempt. A wrong or absent code throws
            // BusinessExceptionForAjax.
            bool isRight = false;
            if (Session["VerificationCode"] != null)
            {
                string temp = Session["VerificationCode"].ToString();
                Session["VerificationCode"] = null;
                if (temp == request.VerificationCode)
                {
                    isRight = true;
                }
            }
            if (!isRight)
            {
                throw new BusinessExceptionForAjax(EnumBusinessExceptionStatusCode.BadRequest, "验证码错误");
            }
            // The user status check comes after the code has been consumed, so a rejected disabled
            // user needs a new code to try again.
            if (UserState.IsLogin)
            {
                if (UserState.User.Status != EnumUserStatus.Enable)
                {
                    return this.Fail("用户状态异常，请稍后重试或联系管理员");
                }
            }
            var m = new Comment
            {
                ArticleId = request.ArticleId.Value,
                CContent = request.CContent,
                Status = EnumCommentStatus.Enable,
                TargetCommentId = request.TargetCommentId,
                Ip = this.GetIPAddress()
            };
            // A logged-in comment carries the user id; an anonymous one gets the fixed nickname
            // instead.
            if (UserState.IsLogin)
                m.UserId = UserState.Info.Id;
            else
                m.Nickname = "匿名用户";

            // The comment is stored first, and only then is the article service called with the
            // article id.
            _baseService.Create(m);
            _articleService.Comment(m.ArticleId.Value);

            // TargetNickname is null for a top-level comment. Delete is true for anonymous posts;
            // for a logged-in commenter m.UserId was just set to UserState.Info.Id, so it comes
            // out false. The commenter's nickname is read again from the user service rather than
            // from UserState.
            return this.Success(new
            {
                Nickname = UserState.IsLogin ? _userService.QueryUsers(UserState.Info.Id.Value).FirstOrDefault().Nickname : "匿名用户",
                TargetNickname = request.TargetCommentId == 0 ? null : targetUser == null ? "匿名用户" : targetUser.Nickname,
                CContent = m.CContent,
                Id = m.Id,
                CreateTime = m.CreateTime.Value.ToString("yyyy-MM-dd HH:mm:ss"),
                Delete = !UserState.IsLogin ? true : UserState.Info.Id != m.UserId
            });
        }

        /// <summary>
        /// Lists published articles whose tags contain wd. Unlike Search, an empty or missing wd is
        /// not redirected; it is passed into the query and the page metadata as given.
        /// </summary>
        [HttpGet]
        public ActionResult Tags(string wd, int? page, int? pageSize)
        {
            var query = new ArticleQuery
            {
                TagsContains = wd,
                Page = page.GetValueOrDefault(),
                PageSize = pageSize.GetValueOrDefault(),
                Status = EnumArticleStatus.PUBLISHED
            };
            ViewBag.Title = query.TagsContains;
            ViewBag.Path = query.TagsContains;
            ViewBag.Description = query.TagsContains;
            ViewBag.Keywords = query.TagsContains;
            var articles = _baseService.PagedQuery<Article>(query);
            ViewBag.Pagination = Common.PaginationHelper.GetPagination(query.Page, query.PageCount);
            ViewBag.Categories = _articleCacheService.QueryCategories();
            ViewBag.LastComments = _articleService.GetCommentViews(_articleService.PagedQuery(new CommentQuery { PageSize = 5 }));
            return View(articles);
        }
    }
}
