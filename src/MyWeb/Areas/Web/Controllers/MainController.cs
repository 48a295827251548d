/*
 * Builds the home page, first redirecting to the install page when the "Installed" app setting is
 * absent. Otherwise it fills ViewBag with site metadata and the lists the view renders, each from
 * its own query. These are published articles, recent posts, the forums those posts belong to,
 * valid flash images, cached tags and hot articles, recent comments and cover-image articles. The
 * forum lookup uses the post results, so posts are fetched before forums.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Mvc;
using MyWeb.Models;
using MyWeb.Models.Database;
using MyWeb.Service;

namespace MyWeb.Areas.Web.Controllers
{
    public class MainController : Controller
    {
        private readonly IWebConfigCacheService _webConfigCacheService;
        private readonly IArticleService _articleService;
        private readonly IUserService _userService;
        private readonly IArticleCacheService _articleCacheService;
        private readonly IPostService _postService;
        private readonly IBaseService _baseService;

        public MainController(IPostService postService, IWebConfigCacheService webConfigCacheService, IArticleService articleService, IUserService userService, IArticleCacheService articleCacheService, IBaseService baseService)
        {
            _webConfigCacheService = webConfigCacheService;
            _articleService = articleService;
            _userService = userService;
            _articleCacheService = articleCacheService;
            _postService = postService;
            _baseService = baseService;
        }

        // GET
        public ActionResult Index()
        {
            //判断系统是否已初始化
            if (ConfigurationManager.AppSettings["Installed"] == null)
            {
                // Only the key's presence is tested; any value, even an empty one, counts as
                // installed.
                return Redirect("~/Utility/Install");
            }

            // Site name and meta fields come from the config cache service on every request.
            var info = _webConfigCacheService.Query();
            ViewBag.Description = info.MetaDescription;
            ViewBag.Keywords = info.MetaKeywords;
            ViewBag.Title = info.SiteName;

            //右上广告位新帖
            var articleQuery = new ArticleQuery
            {
                PageSize = 20,
                Status = EnumArticleStatus.PUBLISHED,
                OrderDirection = SimpleSql.OrderDirection.Desc
            };
            articleQuery.SetOrderBy("IsTop,Sort,Id");
            // PageSize limits this to the first 20 published articles under the ordering set just
            // above.
            ViewBag.NewArticles = _baseService.PagedQuery<Article>(articleQuery);

            //首页中间新帖
            var postQuery = new PostQuery
            {
                PageSize = 12,
                OrderDirection = SimpleSql.OrderDirection.Desc
            };
            postQuery.SetOrderBy("IsTop,Id");
            var posts = _baseService.PagedQuery<Post>(postQuery);
            ViewBag.NewPosts = posts;

            //下方板块

            List<Forum> forums = new List<Forum>();
            // With no posts the forum query is skipped and ViewBag gets an empty list rather than
            // null, so the view can iterate either way.
            if (posts.Any())
            {
                //获取新帖关联的板块
                int?[] forumIds =
                    posts.Select(x => x.ForumId)
                        .Distinct()
                        .ToArray();

                // Distinct removes repeats: three posts in forum 4 and one in forum 7 give ids [4,
                // 7]. A post with no ForumId adds a single null entry.
                forums = _baseService.QueryByIds<Forum>(forumIds);
            }
            ViewBag.Forums = forums;

            //右上幻灯
            var flashImageQuery = new FlashImageQuery
            {
                PageSize = 5,
                IsValid = true,
            };
            flashImageQuery.SetOrderBy("Sort,Id");
            // Returns at most 5 images, filtered by IsValid and ordered by Sort then Id.
            ViewBag.FlashImages = _baseService.PagedQuery<FlashImage>(flashImageQuery);

            //右上热门标签
            ViewBag.Tags = _articleCacheService.QueryTags(28);

            //右上热门帖子
            ViewBag.HotArticles = _articleCacheService.QueryHotArticles(8);

            //右上最新回复
            ViewBag.LastComments = _articleService.GetCommentViews(_articleService.PagedQuery(new CommentQuery
            {
                PageSize = 5
            }));

            //右上封面图帖子
            ViewBag.HotCoverImgArticles = _articleService.QueryHotCoverImgArticles(6);

            // The view reads everything from the ViewBag entries set above, so renaming a key here
            // requires the same change in the view.
            return View();
        }
    }
}
