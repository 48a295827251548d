/*
 * Serves the forum area of the site: it lists boards and their posts, shows one post with its
 * comments, searches post titles, saves posts and comments, and pins posts. The read actions load
 * posts through the base service, collect the author and last-replier ids, and fetch those users
 * in one batch so the views get everything through ViewBag. The write actions run their checks in
 * this order: login, required arguments, the session verification code, then ownership or
 * moderator rights, then HTML sanitizing, then create or update. The current user comes from
 * UserState, and board moderators come from the forum service.
 */
using User = MyWeb.Models.Database.User;
using MyWeb.Models.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using Ganss.Xss;
using HtmlAgilityPack;
using MyWeb.Extensions;
using MyWeb.Service;
using Common;
using MyWeb.Areas.Web.Models;
using MyWeb.Models;
using SimpleSql;

namespace MyWeb.Areas.Web.Controllers
{
    public class ForumsController : Controller
    {
        private readonly IBaseService _baseService;
        private readonly IPostService _postService;
        private readonly IUserService _userService;
        private readonly IWebConfigCacheService _webConfigCacheService;
        private readonly IPostCacheService _postCacheService;
        private readonly IFavoriteService _favoriteService;
        private readonly IBehaviorService _behaviorService;
        private readonly IForumService _forumService;

        /// <summary>
        /// Every data access and cache lookup in the actions below goes through these injected
        /// services; the controller keeps no state of its own between requests.
        /// </summary>
        public ForumsController(IBaseService baseService,
            IPostService postService,
            IUserService userService,
            IWebConfigCacheService webConfigCacheService,
            IPostCacheService postCacheService,
            IFavoriteService favoriteService,
            IBehaviorService behaviorService,
            IForumService forumService)
        {
            _baseService = baseService;
            _postService = postService;
            _userService = userService;
            _webConfigCacheService = webConfigCacheService;
            _postCacheService = postCacheService;
            _favoriteService = favoriteService;
            _behaviorService = behaviorService;
            _forumService = forumService;
        }
        public ActionResult Index()
        {
            //获取可用的板块
            var forums = _baseService.Query<Forum>(new ForumQuery() { IsEnable = true });
            //按Sort排序
            var sortedForums = forums.OrderByDescending(x => x.Sort);
            ViewBag.Forums = sortedForums;

            //查询板块的统计数据
            var stats = _postService.ForumStats(sortedForums.Select(x => x.Id.Value).ToArray());
            var lastPosts = new List<Post>();
            foreach (var forum in sortedForums)
            {
                // With PageSize 1, this keeps only the first enabled post the paged query returns
                // for each board. Boards with no enabled post get no entry, so lastPosts can be
                // shorter than the board list.
                var post = _baseService.PagedQuery<Post>(new PostQuery()
                {
                    ForumId = forum.Id,
                    IsEnable = true,
                    PageSize = 1
                }).FirstOrDefault();
                if (post != null)
                {
                    lastPosts.Add(post);
                }
            }
            var lastUserIds = lastPosts.Select(x => x.UserId.Value).ToList();
            // Last repliers are added next to authors so the view can show both names. Posts with
            // no reply have no LastUserId and are skipped.
            lastUserIds.AddRange(lastPosts.Where(x => x.LastUserId.HasValue).Select(x => x.LastUserId.Value));
            ViewBag.Users = _userService.QueryUsers(lastUserIds.ToArray());
            ViewBag.Posts = lastPosts;
            ViewBag.Stats = stats;

            var postQuery = new PostQuery()
            {
                PageSize = 20,
                OrderDirection = SimpleSql.OrderDirection.Desc,
                IsEnable = true
            };
            // Uses the Desc direction set above on IsTop and then Id, so pinned posts group ahead
            // of the rest and newer ids come first within each group.
            postQuery.SetOrderBy("IsTop,Id");
            ViewBag.NewPosts = _baseService.PagedQuery<Post>(postQuery);
            ViewBag.HotPosts = _postCacheService.QueryHotPosts(10);

            return View();
        }
        public ActionResult Posts(PostQuery query)
        {
            //板块列表
            if (!query.ForumId.HasValue)
            {
                // A request without a board id has nothing to list, so it goes back to the board
                // index.
                return Redirect($"~/Forums");
            }

            var forum =
                _baseService.Query<Forum>(new ForumQuery() { Id = query.ForumId, IsEnable = true }).FirstOrDefault();
            // Disabled or unknown boards are treated the same as a missing id.
            if (forum == null)
            {
                return Redirect($"~/Forums");
            }
            ViewBag.Forum = forum;
            ViewBag.Description = forum.Description;
            ViewBag.Keywords = forum.Tags;

            //版主
            ViewBag.ForumManagers = _forumService.GetForumManagers(forum.Id);
            //今日主题数，跟贴数
            var stat = _postService.ForumStats(new int[] { forum.Id.Value }).FirstOrDefault();
            ViewBag.Stat = stat;

            // Forces IsEnable and the ordering whatever the client bound into the query, so hidden
            // posts never show in the list.
            query.IsEnable = true;
            query.SetOrderBy("IsTop,Id");
            var posts = _baseService.PagedQuery<Post>(query);
            var userIds = posts.Select(x => x.UserId.Value).ToList();
            userIds.AddRange(posts.Where(x => x.LastUserId.HasValue).Select(x => x.LastUserId.Value));

            ViewBag.HotPosts = _postCacheService.QueryHotPosts(10);
            ViewBag.Users = _userService.QueryUsers(userIds.ToArray());

            // PageCount is read after PagedQuery has run on the same query object, so the pager
            // reflects this result.
            ViewBag.Pagination = PaginationHelper.GetPagination(query.Page, query.PageCount);
            return View(posts);
        }
        /// <summary>
        /// 编辑回复
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult EditComment(int? id)
        {
            if (!UserState.IsLogin || !id.HasValue)
            {
                return Redirect("/Forums");
            }
            var postComment = _baseService.QueryById<PostComment>(id.Value);
            if (postComment == null)
            {
                return Redirect("/Forums");
            }
            // Only the comment's author may open its edit page; anyone else is sent back to the
            // index.
            if (postComment.UserId != UserState.Info.Id)
            {
                return Redirect("/Forums");
            }
            var post = _baseService.QueryById<Post>(postComment.PostId);
            if (post == null)
            {
                return Redirect("/Forums");
            }
            var user = _baseService.QueryById<User>(postComment.UserId);
            ViewBag.User = user;
            ViewBag.Post = post;
            return View(postComment);
        }
        /// <summary>
        /// 发帖页面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit(int? id, int? forumId, string returnUrl = "/Forums")
        {
            if (!UserState.IsLogin)
            {
                return Redirect("/Forums");
            }
            var post = new Post() { IsTop = false };
            // There are three cases: with an id, edit that post and take its board; with only
            // forumId, start a new post in that board; with neither, go back to the index.
            if (id.HasValue)
            {
                post = _baseService.QueryById<Post>(id);
                if (post != null)
                {
                    if (post.UserId != UserState.Info.Id)
                    {
                        // A non-owner goes back to the caller's returnUrl instead of the index.
                        return Redirect(returnUrl);
                    }
                    forumId = post.ForumId;
                }
            }
            else if (forumId.HasValue)
            {
                post.ForumId = forumId;
            }
            else
            {
                return Redirect("/Forums");
            }

            // If the id did not match a post, forumId is still whatever came in on the request,
            // and the board lookup decides whether the page opens.
            var forum = _baseService.Query<Forum>(new ForumQuery() { Id = forumId, IsEnable = true }).FirstOrDefault();
            if (forum == null)
            {
                return Redirect("/Forums");
            }
            ViewBag.Forum = forum;
            ViewBag.ReturnUrl = returnUrl;
            return View(post);
        }
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult Edit(PostRequest request)
        {
            if (!UserState.IsLogin)
            {
                return this.Fail("请先登录！");
            }
            //检查参数
            this.CheckArgumentMissingForAjax(request.Title, "标题");
            this.CheckArgumentMissingForAjax(request.PContent, "内容");
            this.CheckArgumentMissingForAjax(request.VerificationCode, "验证码");
            this.CheckArgumentMissingForAjax(request.ForumId, "板块Id");

            // The code must equal the value stored in the session. When no code is stored, every
            // request fails here.
            var isMatchVCode = false;
            if (Session["VerificationCode"] != null && Session["VerificationCode"].ToString() == request.VerificationCode)
            {
                isMatchVCode = true;
            }
            if (!isMatchVCode)
            {
                throw new BusinessExceptionForAjax(EnumBusinessExceptionStatusCode.BadRequest, "验证码错误");
            }
            // Only Normal users face level limits. Example: with PostLvFrom "3", a Lv 2 user is
            // refused. If the setting cannot be parsed, lv stays 0 and no level floor applies.
            if (UserState.Info.Type == EnumUserType.Normal)
            {
                //上限判断
                var userLv = UserState.User.Lv;
                var situation = _webConfigCacheService.Query().PostLvFrom;
                if (!string.IsNullOrWhiteSpace(situation))
                {
                    var lv = 0;
                    int.TryParse(situation, out lv);
                    if (lv > 0)
                    {
                        if (userLv < lv)
                        {
                            return this.Fail("Lv" + situation + "以下会员没有发帖权限");
                        }
                    }
                }
                // The daily cap on new posts equals the user's level: a Lv 5 user who has already
                // made 5 posts today cannot create another. Edits carry an Id and skip this check.
                if (request.Id == null && _postService.UserTodayPostCount(UserState.Info.Id.Value) >= userLv)
                {
                    return this.Fail("达到Lv" + userLv + "会员每日发帖数量限制");
                }
            }

            Post post = null;
            if (request.Id != null)
            {
                post = _baseService.QueryById<Post>(request.Id);
                if (post != null)
                {
                    if (post.UserId != UserState.Info.Id)
                    {
                        return this.Fail("保存失败！");
                    }
                }
            }
            else
            {
                post = new Post()
                {
                    UserId = UserState.Info.Id
                };
            }

            // Reached when an Id was given but no post has it.
            if (post == null)
            {
                return this.Fail("帖子不存在！");
            }

            // Binding is limited to these five fields, so UserId, IsTop and IsEnable cannot be set
            // from the request body. For a new post, UserId stays the one set above.
            TryUpdateModel(post, new[] { "ForumId", "Title", "Description", "Tags", "PContent" });
            // Sanitizing runs after binding, so the stored content is always the sanitized form.
            post.PContent = new HtmlSanitizer().Sanitize(post.PContent);

            // The board is checked after binding, because ForumId may have been changed by the
            // request.
            var forum = _baseService.Query<Forum>(new ForumQuery() { Id = post.ForumId, IsEnable = true }).FirstOrDefault();
            if (forum == null)
            {
                return this.Fail("板块不存在");
            }
            //内容替换title（标题编码后作为属性值）
            string title = HttpUtility.HtmlAttributeEncode(post.Title).Replace("$", "$$");
            Regex imgReg;
            // Finds title attributes that look like an image file name, such as title="photo.png",
            // and replaces each one with the post title. For example, with the title A & B it
            // becomes title="A &amp; B".
            imgReg = new Regex("title=\"\\w+.(png|jpg|gif)\"");
            string replacementTitle = string.Format("title=\"{0}\"", title);
            post.PContent = imgReg.Replace(post.PContent, replacementTitle);

            // The same rewrite for alt attributes, so images in the content carry the post title
            // instead of a file name.
            imgReg = new Regex("alt=\"\\w+.(png|jpg|gif)\"");
            string replacementAlt = string.Format("alt=\"{0}\"", title);
            post.PContent = imgReg.Replace(post.PContent, replacementAlt);


            if (post.Id.HasValue)
            {
                _baseService.Update(post, new { post.Id }, false);
            }
            else
            {
                _baseService.Create(post);
            }
            return this.Success();
        }


        public ActionResult Detail(int? id, int? pageSize, int? page)
        {
            if (!id.HasValue)
            {
                return Redirect("~/Forums");
            }
            var post = _baseService.QueryById<Post>(id);
            // Disabled posts are hidden here even though the id exists.
            if (post == null || post.IsEnable != true)
            {
                return Redirect("~/Forums");
            }
            ViewBag.Title = post.Title;
            ViewBag.Description = post.Description;
            ViewBag.Keywords = post.Tags;
            ViewBag.RelatedPosts = _postService.QueryRelatedPosts(post, 10);
            var doc = new HtmlDocument();
            doc.LoadHtml(post.PContent);
            var imgNodes = doc.DocumentNode.SelectNodes("//img");
            var images = new List<ImageItem>();
            if (imgNodes != null && imgNodes.Count > 0)
            {
                // Each img gets a class and a data-image-id equal to its position. Only images
                // with a src go into the list, so ids can have gaps: with three images where the
                // second has no src, the list holds ids 0 and 2.
                for (int i = 0; i < imgNodes.Count; i++)
                {
                    var node = imgNodes[i];
                    node.AddClass("content-image");
                    node.Attributes.Add("data-image-id", i.ToString());
                    var src = node.GetAttributeValue("src", string.Empty);
                    if (!string.IsNullOrWhiteSpace(src))
                    {
                        images.Add(new ImageItem()
                        {
                            Id = i,
                            Alt = node.GetAttributeValue("alt", post.Title),
                            Src = src
                        });
                    }
                }
                // The rewritten HTML replaces the content only when there were images; otherwise
                // the stored content is shown unchanged.
                post.PContent = doc.DocumentNode.InnerHtml;
            }
            ViewBag.Images = images;
            var forum = _baseService.QueryById<Forum>(post.ForumId);
            ViewBag.Forum = forum;

            var userIds = new List<int>();
            userIds.Add(post.UserId.Value);

            ViewBag.Post = post;
            // Comments come oldest first, paged by the caller's page and pageSize.
            var query = new PostCommentQuery()
            {
                PageSize = pageSize ?? 0,
                Page = page ?? 0,
                OrderDirection = SimpleSql.OrderDirection.Asc,
                PostId = id
            };
            var comments = _baseService.PagedQuery<PostComment>(query);

            // Parent comments are fetched separately so that replies can quote comments from other
            // pages.
            var parentIds = comments.Where(x => x.ParentId != null).Select(x => x.ParentId).ToArray();

            var parentComments = _baseService.QueryByIds<PostComment>(parentIds);
            if (parentComments.Any())
            {
                userIds.AddRange(parentComments.Select(x => x.UserId.Value));
            }
            userIds.AddRange(comments.Select(x => x.UserId.Value));
            // Distinct removes repeats before the batch user lookup, since one user may be author,
            // commenter and parent author at once.
            ViewBag.Users = _userService.QueryUsers(userIds.Distinct().ToArray());
            ViewBag.Parents = parentComments;
            ViewBag.Query = query;
            ViewBag.Pagination = PaginationHelper.GetPagination(query.Page, query.PageCount);

            //查询收藏
            if (UserState.IsLogin)
            {
                ViewBag.Favorite = _baseService.Query<Favorite>(new FavoriteQuery()
                {
                    UserId = UserState.Info.Id,
                    ReferenceId = post.Id,
                    ReferenceType = EnumFavoriteReferenceType.Post
                }).FirstOrDefault() != null;
                ViewBag.Zan = _baseService.Query<Behavior>(new BehaviorQuery()
                {
                    UserId = UserState.Info.Id,
                    ReferenceId = post.Id,
                    ReferenceType = EnumBehaviorReferenceType.Post,
                    Type = EnumBehaviorType.Zan
                }).FirstOrDefault() != null;
                //检查是否板块管理员
                if (forum != null && _forumService.GetForumManagers(forum.Id).Any(x=>x.Id== UserState.Info.Id))
                {
                    ViewBag.IsManager = true;
                }
            }

            ViewBag.ZanCount = _behaviorService.GetBehaviorCount(post.Id.Value, EnumBehaviorReferenceType.Post, EnumBehaviorType.Zan);
            ViewBag.FavoriteCount = _favoriteService.GetFavoriteCount(post.Id.Value, EnumFavoriteReferenceType.Post);

            //记录阅读量
            _postService.Read(post.Id.Value);

            return View(comments);
        }
        /// <summary>
        /// 编辑回复
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult Comment(PostCommentRequest request)
        {
            if (!UserState.IsLogin)
            {
                return this.Fail("请先登录！");
            }

            //检查参数
            this.CheckArgumentMissingForAjax(request.PostId, "帖子Id");
            this.CheckArgumentMissingForAjax(request.CContent, "内容");
            this.CheckArgumentMissingForAjax(request.VerificationCode, "验证码");
            // Content is sanitized before any other check, so both the edit path and the create
            // path store only the sanitized HTML.
            request.CContent = new HtmlSanitizer().Sanitize(request.CContent);

            //检查验证码
            bool isMatchVCode = false;
            if (Session["VerificationCode"] != null && Session["VerificationCode"].ToString() == request.VerificationCode)
            {
                isMatchVCode = true;
            }
            if (!isMatchVCode)
            {
                throw new BusinessExceptionForAjax(EnumBusinessExceptionStatusCode.BadRequest, "验证码错误");
            }
            // A user whose status is not Enable cannot comment, even when logged in with a valid
            // code.
            if (UserState.User.Status != EnumUserStatus.Enable)
            {
                return this.Fail("用户状态异常，请稍后重试或联系管理员");
            }
            //检查post
            var post = _baseService.QueryById<Post>(request.PostId);
            if (post == null)
            {
                return this.Fail("帖子不存在！");
            }

            // When editing, only CContent changes. A comment that is missing or owned by someone
            // else gets the same "reply not found" reply.
            if (request.Id != null)  //编辑
            {
                var postComment = _baseService.QueryById<PostComment>(request.Id);
                if (postComment != null)
                {
                    if (postComment.UserId == UserState.Info.Id)
                    {
                        postComment.CContent = request.CContent;
                        _baseService.Update(postComment, new { postComment.Id }, false);
                        return this.Success();
                    }
                }
                return this.Fail("回复不存在！");
            }
            else
            {
                var postComment = new PostComment()
                {
                    CContent = request.CContent,
                    PostId = request.PostId,
                    UserId = UserState.Info.Id,
                    ParentId = request.ParentId
                };
                // The comment is created first, and then the post's last-reply fields and comment
                // count are updated from it, so lists can show the latest replier.
                _baseService.Create(postComment);

                post.LastCreateTime = postComment.CreateTime;
                post.LastUserId = postComment.UserId;
                post.CommentQuantity = post.CommentQuantity + 1;

                _baseService.Update(post, null, false);
            }

            return this.Success();
        }
        [HttpGet]
        [ValidateInput(false)]
        public ActionResult Search(string wd, int? page, int? pageSize)
        {
            // HTML input validation is off here, so wd reaches the query and ViewBag as typed.
            var query = new PostQuery() { TitleContains = wd, Page = page ?? 0, PageSize = pageSize ?? 0, IsEnable = true };
            //搜索
            if (!string.IsNullOrEmpty(query.TitleContains))
            {
                var posts = _baseService.PagedQuery<Post>(query);
                var forums = new List<Forum>();
                var users = new List<User>();
                // Boards and users are only looked up when the search returns posts; otherwise the
                // view gets empty lists.
                if (posts.Any())
                {
                    var forumIds = posts.Select(x => x.ForumId).Distinct().ToArray();
                    forums = _baseService.QueryByIds<Forum>(forumIds);
                    var userIds = posts.Select(x => x.UserId.Value).ToList();
                    userIds.AddRange(posts.Where(x => x.LastUserId.HasValue).Select(x => x.LastUserId.Value));
                    users = _userService.QueryUsers(userIds.ToArray()).ToList();
                }


                ViewBag.Forums = forums;
                ViewBag.Users = users;
                ViewBag.Title = wd;
                ViewBag.Description = wd;
                ViewBag.Keywords = wd;
                ViewBag.Path = wd;
                ViewBag.Pagination = PaginationHelper.GetPagination(query.Page, query.PageCount);

                ViewBag.HotPosts = _postCacheService.QueryHotPosts(10);
                return View(posts);
            }

            // An empty search term goes to the site root instead of showing a results page.
            return Redirect("~/");
        }

        [HttpPost]
        public ActionResult PinToTop(PinToTopRequest request)
        {
            if (!UserState.IsLogin)
            {
                return this.Fail("请先登录");
            }
            var post = _baseService.QueryById<Post>(request.PostId);
            if (post == null)
            {
                return this.Fail("");
            }
            var forum = _baseService.QueryById<Forum>(post.ForumId);
            if (forum == null)
            {
                return this.Fail("");
            }
            //当前用户是否版主
            if (_forumService.GetForumManagers(forum.Id).Any(x => x.Id == UserState.Info.Id) == false)
            {
                return this.Fail("");
            }
            post.IsTop = request.isTop;
            // Update returns a count, and zero or less is treated as failure.
            if (_baseService.Update(post, new { post.Id }, false) <= 0)
            {
                return this.Fail("");
            }
            return this.Success();
        }
    }
}
