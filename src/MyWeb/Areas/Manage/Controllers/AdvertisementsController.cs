/*
 * Lists advertisements page by page and edits existing ones for the Manage area, behind the
 * ManageLogin attribute. An edit reloads the stored row, lays the posted values over it, writes it
 * back by id and then clears the advertisement cache. No action here creates a new advertisement.
 */
using MyWeb.Attributes;
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using System.Collections.Generic;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    [ManageLogin]
    public class AdvertisementsController : Controller
    {
        private readonly IAdvertisementCacheService _advertisementCacheService;

        private readonly IBaseService _baseService;

        public AdvertisementsController(IAdvertisementCacheService advertisementCacheService,
            IBaseService baseService)
        {
            _advertisementCacheService = advertisementCacheService;
            _baseService = baseService;
        }

        /// <summary>
        /// 广告条列表
        /// </summary>
        public ActionResult Index(AdvertisementQuery query)
        {
            // The query object gives PagedQuery its filter and paging values, and it is also
            // placed in ViewBag.Query for the view to read.
            var items = _baseService.PagedQuery<Advertisement>(query);

            ViewBag.Query = query;

            return View(items);
        }

        /// <summary>
        /// 编辑广告条
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            Advertisement item = null;
            if (id.HasValue)
            {
                item = _baseService.QueryById<Advertisement>(id);
            }
            // A missing id and an id with no matching row both end here, and the user is sent back
            // to the list.
            if (item == null)
            {
                return Redirect("~/Manage/Advertisements");
            }

            this.SetReturnUrl("Advertisements");

            return View(item);
        }

        /// <summary>
        /// 编辑广告条
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult Edit(Advertisement item)
        {
            if (item.Id.HasValue)
            {
                // The bound object is replaced with the stored row, so TryUpdateModel overwrites
                // only the properties present in the posted form. All other properties keep their
                // database values.
                item = _baseService.QueryById<Advertisement>(item.Id);
            }
            TryUpdateModel(item);

            if (item.Id.HasValue)
            {
                _baseService.Update(item, new { id = item.Id });
                // The cache is cleared only after the update succeeds, so it cannot keep the
                // values from before this edit.
                _advertisementCacheService.Remove();
            }
            else
            {
                // A post without an id is not saved; it redirects to the list instead.
                return Redirect("~/Manage/Advertisements");
            }

            return this.Success(new
            {
                id = item.Id
            });
        }
    }
}
