/*
 * Provides admin create, edit, list and delete for FriendLink rows. Index lists them ascending by
 * Sort then Id. Edit loads a link or falls back to defaults, and on post merges the fields, then
 * updates or inserts. Delete removes a row by Id.
 */
using MyWeb.Attributes;
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    [ManageLogin]
    public class FriendLinksController : Controller
    {
        private readonly IBaseService _baseService;
        public FriendLinksController(IBaseService baseService)
        {
            _baseService = baseService;
        }
        public ActionResult Index(FriendLinkQuery query)
        {
            query.SetOrderBy("Sort,Id");
            // The direction is set to ascending explicitly; the other list pages here only call
            // SetOrderBy.
            query.OrderDirection = SimpleSql.OrderDirection.Asc;
            var items = _baseService.PagedQuery<FriendLink>(query);
            ViewBag.Query = query;
            return View(items);
        }
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            FriendLink item = null;
            if (id != null)
            {
                item = _baseService.QueryById<FriendLink>(id);
            }
            // A missing id and an unknown id both yield a new valid link with Sort 50, so the view
            // always gets a model.
            if (item == null)
            {
                item = new FriendLink()
                {
                    IsValid = true,
                    Sort = 50
                };
            }
            this.SetReturnUrl("FriendLinks");
            return View(item);
        }
        [HttpPost]
        public ActionResult Edit(FriendLink item)
        {
            if (item.Id != null)
            {
                // Reloads the row so TryUpdateModel merges onto stored values. An unknown Id fails
                // instead of being inserted as a new link.
                item = _baseService.QueryById<FriendLink>(item.Id);
                if (item == null)
                {
                    return this.Fail("友情链接不存在");
                }
            }
            this.TryUpdateModel(item);
            if (item.Id != null)
            {
                _baseService.Update(item, new { Id = item.Id });
            }
            else
            {
                _baseService.Create(item);
            }
            return this.Success(new { item.Id });
        }
        [HttpPost]
        public ActionResult Delete(int id)
        {
            _baseService.Delete<FriendLink>(new FriendLinkQuery { Id = id });
            return this.Success();
        }
    }
}
