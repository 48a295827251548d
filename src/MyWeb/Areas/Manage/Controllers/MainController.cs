/*
 * Serves the Manage area's shell pages: the frame views, the menu list and a dashboard. Each
 * action gathers data through the injected services and hands it to its view, either as the model
 * or through ViewBag, and keeps no state between requests. The ManageLogin filter runs before
 * every action, so each one can assume a signed-in user.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MyWeb.Attributes;
using MyWeb.Extensions;
using MyWeb.Models;
using MyWeb.Models.Database;
using MyWeb.Service;
using SimpleSql;

namespace MyWeb.Areas.Manage.Controllers
{
    [ManageLogin]
    public class MainController : Controller
    {
        private readonly IArticleService _articleService;
        private readonly IBaseService _baseService;
        private readonly IUserService _userService;
        public MainController(IArticleService articleService, IBaseService baseService, IUserService userService)
        {
            _articleService = articleService;
            _baseService = baseService;
            _userService = userService;
        }
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Head()
        {
            return View();
        }

        public ActionResult Menu()
        {
            // Menus come back sorted by Sort, with Id breaking ties, both ascending.
            var query = new MenuQuery() { OrderDirection = SimpleSql.OrderDirection.Asc };
            query.SetOrderBy("Sort,Id");
            var list = _baseService.Query<Menu>(query);
            return View(list);
        }

        public ActionResult Welcome()
        {
            ViewBag.User = UserState.User;
            ViewBag.TotalInfo = _userService.GetTotalInfo();

            // PageSize 1 with FirstOrDefault yields a single matching row, or null when none
            // match.
            ViewBag.LastArticle = _baseService.Query<Article>(new ArticleQuery()
            {
                PageSize = 1,
                Status = EnumArticleStatus.PUBLISHED
            }).FirstOrDefault();
            ViewBag.LastPost = _baseService.Query<Post>(new PostQuery()
            {
                PageSize = 1,
                IsEnable = true
            }).FirstOrDefault();
            ViewBag.IP = this.GetIPAddress();
            // The window runs from midnight seven days ago up to midnight tomorrow, so it spans
            // eight calendar days including all of today; the comment stats below use the same
            // bounds.
            ViewBag.ArticleStats = _baseService.Query<ArticleStat>(new ArticleStatQuery()
            {
                DateFrom = DateTime.Now.AddDays(-7).Date,
                DateTo = DateTime.Now.Date.AddDays(1)
            });
            ViewBag.CommentStats = _articleService.CommentDateCreateStats(DateTime.Now.AddDays(-7).Date, DateTime.Now.Date.AddDays(1));
            ViewBag.CategoryQuantityStats = _articleService.CategoryQuantityStats();
            return View();
        }
        public ActionResult Error403()
        {
            return View();
        }

    }
}
