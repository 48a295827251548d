/*
 * Child actions that render page fragments: the signed-in user's panel, the recently logged-in
 * users, the articles listed in the reader's cookie, and the navigation bar with site settings.
 * Each action puts its data in ViewBag or the model and returns a partial view. Values that depend
 * on a login are set only when UserState reports one, so views must cope with them being absent.
 * All services arrive through the constructor and are never reassigned.
 */
using Common;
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

    public class PartialController : Controller
    {
        readonly IArticleService _articleService;
        readonly IArticleCacheService _articleCacheService;
        readonly INavCacheService _navCacheService;
        readonly IWebConfigCacheService _webConfigCacheService;
        readonly IUserService _userService;
        readonly IBaseService _baseService;
        readonly IMessageService _messageService;
        public PartialController(IArticleService articleService, IArticleCacheService articleCacheService, INavCacheService navCacheService, IWebConfigCacheService webConfigCacheService, IUserService userService, IBaseService baseService, IMessageService messageService)
        {
            _articleService = articleService;
            _webConfigCacheService = webConfigCacheService;
            _userService = userService;
            _articleCacheService = articleCacheService;
            _navCacheService = navCacheService;
            _baseService = baseService;
            _messageService = messageService;
        }

        /// <summary>
        /// 用户信息
        /// </summary>
        /// <returns></returns>
        public ActionResult UserInfo()
        {
            if (UserState.IsLogin)
            {
                // Only the first sign-in record returned is checked. The user counts as signed in
                // today when its date matches the server's current date, so a record from 23:50
                // yesterday gives false.
                var exp = _baseService.PagedQuery<ExpRecord>(new ExpRecordQuery()
                {
                    UserId = UserState.Info.Id,
                    Type = EnumExpRecordType.SignIn,
                    PageSize = 1
                }).FirstOrDefault();
                if (exp == null)
                    ViewBag.SignIned = false;
                else if (exp.CreateTime.Value.Date == DateTime.Now.Date)
                    ViewBag.SignIned = true;
                else
                    ViewBag.SignIned = false;
                // Experience still needed, worked out from the user's current level.
                ViewBag.NeedExp = _userService.GetNeedExp(UserState.User.Lv.Value);
            }
            return PartialView();
        }

        /// <summary>
        /// 最近登录用户
        /// </summary>
        /// <returns></returns>
        public ActionResult ActiveUsers()
        {
            // Newest LastLoginTime first, capped at 18 users.
            var query = new UserQuery() { OrderDirection = OrderDirection.Desc, PageSize = 18 };
            query.SetOrderBy("LastLoginTime");
            var users = _baseService.PagedQuery<User>(query);
            ViewBag.ActiveUsers = users;
            return PartialView();
        }

        /// <summary>
        /// 最近阅读的文章
        /// </summary>
        /// <returns></returns>
        public ActionResult UserRight()
        {
            List<Article> userReads = new List<Article>();
            if (Request.Cookies["ReadRecords"] != null)
            {
                // Splits the comma-separated cookie value into nullable ids for the batch lookup.
                var ids = Request.Cookies["ReadRecords"].Value.Split(',').Select(x => (int?)ConvertHelper.TryConvertToInt(x, 0)).ToArray();
                if (ids.Any())
                {
                    var articles = _baseService.QueryByIds<Article>(ids);
                    // Rebuilds the list in cookie order rather than query order and drops ids with
                    // no matching article. For ids 9,5 the view shows article 9 before 5, whatever
                    // order the query returns them in.
                    userReads.AddRange(ids.Select(id => articles.FirstOrDefault(x => x.Id == id)).Where(article => article != null));
                }
            }

            ViewBag.Articles = userReads.ToArray();
            return PartialView();
        }

        /// <summary>
        /// 导航
        /// </summary>
        /// <returns></returns>
        public ActionResult Nav()
        {
            // The cached nav list becomes the view's model, while site name, address and logo come
            // from the cached config through ViewBag.
            var navList = _navCacheService.QueryNavs();
            var config = _webConfigCacheService.Query();
            ViewBag.SiteName = config.SiteName;
            ViewBag.SiteAddress = config.SiteAddress;
            ViewBag.Logo = config.Logo;
            if (UserState.IsLogin)
            {
                // Set only for logged-in users, so the view must handle UnreadMessageCount being
                // unset.
                ViewBag.UnreadMessageCount = _messageService.GetUnreadMessageCount(UserState.Info.Id.Value);
            }
            return PartialView(navList);
        }
    }
}
