/*
 * Manages navigation entries for the site. Index lists them by Sort, and Edit loads a stored entry
 * or a default one, together with all categories for the form. Each save or delete writes through
 * the base service and then clears the nav cache, so later reads rebuild it from the database.
 */
using MyWeb.Attributes;
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using Newtonsoft.Json;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    [ManageLogin]
    public class NavsController : Controller
    {
        private readonly INavCacheService _navCacheService;
        private readonly IArticleService _articleService;
        private readonly IBaseService _baseService;
        public NavsController(INavCacheService navCacheService, IArticleService articleService, IBaseService baseService)
        {
            _articleService = articleService;
            _baseService = baseService;
            _navCacheService = navCacheService;
        }

        public ActionResult Index(NavQuery query)
        {
            query.SetOrderBy("Sort");
            var list = _baseService.Query<Nav>(query);
            return View(list);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            Nav item = null;
            if (id.HasValue)
            {
                item = _baseService.QueryById<Nav>(id);
            }
            // An id with no stored row also falls back to a new valid entry with Sort 50.
            if (item == null)
            {
                item = new Nav()
                {
                    IsValid = true,
                    Sort = 50
                };
            }
            ViewBag.Categories = _baseService.Query<Category>(new CategoryQuery());
            this.SetReturnUrl("Navs");
            return View(item);
        }

        [HttpPost]
        public ActionResult Edit(Nav item)
        {

            // IsValid and Sort are preset before TryUpdateModel, so they keep these values only
            // when the form omits them; with an Id, the stored row is reloaded and the posted
            // fields are laid over it.
            item.IsValid = true;
            item.Sort = 50;
            if (item.Id.HasValue)
            {
                item = _baseService.QueryById<Nav>(item.Id);
            }


            TryUpdateModel<Nav>(item);
            if (item.Id.HasValue)
            {
                _baseService.Update(item, new { item.Id });
            }
            else
            {
                _baseService.Create(item);
            }
            // Runs only after the write returns, since an exception above skips it.
            _navCacheService.Remove();

            return this.Success(new { item.Id });
        }


        [HttpPost]
        public ActionResult Delete(int id)
        {
            _baseService.Delete<Nav>(new NavQuery() { Id = id });
            _navCacheService.Remove();
            return this.Success();
        }
    }
}
