/*
 * Provides admin create, edit, list and delete for FlashImage records, gated by the ManageLogin
 * filter. Index pages the rows ordered by Sort then Id. The GET Edit builds a blank or stored
 * record for the form. The POST Edit merges posted fields onto the stored row, saves any uploaded
 * image under a per-day folder, then updates or inserts. Delete removes a row through a
 * FlashImageQuery filtered by Id, and all data access goes through the injected IBaseService.
 */
using MyWeb.Attributes;
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    [ManageLogin]
    public class FlashImagesController : Controller
    {
        private readonly IBaseService _baseService;
        public FlashImagesController(IBaseService baseService)
        {
            _baseService = baseService;
        }
        public ActionResult Index(FlashImageQuery query)
        {
            query.SetOrderBy("Sort,Id");
            var items = _baseService.PagedQuery<FlashImage>(query);
            ViewBag.Query = query;
            return View(items);
        }
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // A new record is prefilled with Sort 50 so the form starts with a middle sort value.
            var item = new FlashImage()
            {
                Sort = 50
            };
            if (id != null)
            {
                item = _baseService.QueryById<FlashImage>(id);
            }
            this.SetReturnUrl("FlashImages");
            return View(item);
        }
        [HttpPost]
        public ActionResult Edit(FlashImage item)
        {
            // Reloads the stored row so that fields missing from the form keep their saved values,
            // and TryUpdateModel then overwrites only the posted ones.
            if (item.Id != null)
            {
                item = _baseService.QueryById<FlashImage>(item.Id);
            }
            this.TryUpdateModel(item);
            // A non-blank OldImageUrl keeps the existing path and ignores any upload. Otherwise a
            // file is saved only if it is present, non-empty and passes ExtensionValid; if not,
            // ImageUrl keeps whatever was bound or stored.
            if (string.IsNullOrWhiteSpace(Request["OldImageUrl"]))
            {
                var file = Request.Files["ImageUrl"];
                // Uploads are grouped into one folder per day, named by the eight-digit yyyyMMdd
                // stamp of the server's local time.
                var directory = DateTime.Now.ToString("yyyyMMdd");
                if (file != null && file.ContentLength > 0 && file.ExtensionValid())
                {
                    //文件保存路径
                    var savePath = $"{Path.DirectorySeparatorChar}{Path.Combine("Files", "images", directory)}{Path.DirectorySeparatorChar}";
                    var mapPath = Server.MapPath($"~{savePath}");
                    // The day folder is created on the first upload of that day.
                    if (!Directory.Exists(mapPath)) Directory.CreateDirectory(mapPath);
                    //文件名
                    var fileName = $"{Guid.NewGuid().ToString().Replace("-", string.Empty)}{Path.GetExtension(file.FileName)}";
                    //保存文件
                    file.SaveAs(mapPath + fileName);
                    // The stored URL always uses forward slashes, whatever the disk separator,
                    // giving /Files/images/<day>/<32 hex chars><original extension>.
                    item.ImageUrl = "/Files/images/" + directory + "/" + fileName;
                }
            }
            else
            {
                item.ImageUrl = Request["OldImageUrl"];
            }
            // An Id that is still null means a new record; the Id returned below is read from item
            // after Create.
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
            _baseService.Delete<FlashImage>(new FlashImageQuery { Id = id });
            return this.Success();
        }
    }
}
