/*
 * Manages forums in the admin area. Index pages Forum rows ordered by Sort then Id. Delete only
 * sets IsDelete and saves, so rows stay in the table. The GET Edit copies a Forum into a
 * ForumRequest and loads its managers for the view. The POST Edit loads or creates a Forum, binds
 * the posted fields, optionally stores an icon upload, saves the forum, then writes the manager
 * list tagged with the logged-in user's Id. Users is a JSON lookup used to pick managers.
 */
using User = MyWeb.Models.Database.User;
using MyWeb.Attributes;
using MyWeb.Extensions;
using MyWeb.Models;
using MyWeb.Models.Database;
using MyWeb.Service;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    [ManageLogin]
    public class ForumsController : Controller
    {
        private readonly IWebConfigCacheService _webConfigCacheService;
        private readonly IPostService _postService;
        private readonly IBaseService _baseService;
        private readonly IUserService _userService;
        private readonly IForumService _forumService;
        public ForumsController(
            IPostService postService,
            IWebConfigCacheService webConfigCacheService,
            IBaseService baseService,
            IUserService userService,
            IForumService forumService)
        {
            _postService = postService;
            _webConfigCacheService = webConfigCacheService;
            _baseService = baseService;
            _userService = userService;
            _forumService = forumService;
        }
        [HttpGet]
        public ActionResult Index(ForumQuery query)
        {
            query.SetOrderBy("Sort,Id");
            var items = _baseService.PagedQuery<Forum>(query);
            ViewBag.Query = query;
            return View(items);
        }
        [HttpPost]
        public ActionResult Delete(int id)
        {
            var item = _baseService.QueryById<Forum>(id);
            if (item != null)
            {
                // This is a soft delete: the row is kept with IsDelete set, and an unknown id
                // still reports success.
                item.IsDelete = true;
                _baseService.Update<Forum>(item);
            }
            return this.Success();
        }
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // The form uses ForumRequest rather than Forum so it can carry ForumManagerUserIds
            // alongside the forum fields. An unknown id falls through to a blank request with Sort
            // 50.
            var item = new ForumRequest()
            {
                Sort = 50
            };
            if (id != null)
            {
                var forum = _baseService.QueryById<Forum>(id);
                if (forum != null)
                {
                    item.Id = forum.Id;
                    item.Name = forum.Name;
                    item.Icon = forum.Icon;
                    item.Description = forum.Description;
                    item.Sort = forum.Sort;
                    item.Tags = forum.Tags;

                    ViewBag.ForumManagers = _forumService.GetForumManagers(item.Id);
                }
            }
            this.SetReturnUrl("Forums");
            return View(item);
        }
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult Edit(ForumRequest request)
        {
            var item = new Forum();
            if (request.Id != null)
            {
                item = _baseService.QueryById<Forum>(request.Id.Value);
                // Editing a forum that no longer exists fails here, before any binding or saving.
                if (item == null)
                {
                    return this.Fail("板块不存在");
                }
            }
            this.TryUpdateModel(item);
            // An Icon already set, whether stored or posted, wins over an upload. The IconFile
            // upload is used only when Icon is empty, and SaveImage supplies the path.
            if (string.IsNullOrEmpty(item.Icon))
            {
                var iconFile = Request.Files["IconFile"];
                if (iconFile != null && iconFile.ContentLength > 0 && iconFile.ExtensionValid())
                {
                    item.Icon = this.SaveImage(iconFile);
                }
            }
            if (item.Id != null)
            {
                _baseService.Update(item, new { Id = item.Id });
                // Managers are written after the forum itself; .Value throws if the current user's
                // Id is null.
                _forumService.UpdateForumManagers(request.ForumManagerUserIds, item.Id.Value, UserState.Info.Id.Value);
            }
            else
            {
                _baseService.Create(item);
                // Depends on Create having assigned item.Id, because .Value throws if it is still
                // null.
                _forumService.CreateForumManagers(request.ForumManagerUserIds, item.Id.Value, UserState.Info.Id.Value);
            }
            return this.Success(new { item.Id });
        }
        [HttpGet]
        public ActionResult Users(UserQuery query)
        {
            var items = new List<User>();
            // Returns an empty list unless LoginIdContains holds non-whitespace text, so an empty
            // search never pages through every user. AllowGet is required because MVC refuses JSON
            // results on GET without it.
            if (!string.IsNullOrWhiteSpace(query.LoginIdContains))
            {
                items = _baseService.PagedQuery<User>(query);
            }
            return Json(new { success = true, data = items }, JsonRequestBehavior.AllowGet);
        }
    }
}
