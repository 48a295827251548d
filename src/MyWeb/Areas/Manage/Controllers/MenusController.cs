/*
 * Lists and saves menu entries for the Manage area. Index shows all menus in Sort then Id order,
 * GET Edit supplies a blank or stored menu to the form, and POST Edit inserts or updates depending
 * on whether an Id was posted.
 */
using MyWeb.Attributes;
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using SimpleSql;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    [ManageLogin]
    public class MenusController : Controller
    {
        private readonly IBaseService _baseService;
        public MenusController(IBaseService baseService)
        {
            _baseService = baseService;
        }

        public ActionResult Index()
        {
            var query = new MenuQuery() { OrderDirection = OrderDirection.Asc };
            query.SetOrderBy("Sort,Id");
            var list = _baseService.Query<Menu>(query);
            return View(list);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            var item = new Menu()
            {
                Sort = 50
            };

            if (id.HasValue)
            {
                item = _baseService.QueryById<Menu>(id);
            }

            this.SetReturnUrl("Menus");
            return View(item);
        }

        [HttpPost]
        public ActionResult Edit(Menu item)
        {
            // Sort is set before TryUpdateModel re-applies the posted values, so 50 remains only
            // when the form sends no Sort; with an Id, the stored row replaces this object and
            // only posted fields are laid over it.
            item.Sort = 50;
            if (item.Id.HasValue)
            {
                item = _baseService.QueryById<Menu>(item.Id);
            }
            TryUpdateModel<Menu>(item);
            if (item.Id.HasValue)
            {
                _baseService.Update(item, new { item.Id });
            }
            else
            {
                _baseService.Create(item);
            }

            return this.Success(new { item.Id });
        }
    }
}
