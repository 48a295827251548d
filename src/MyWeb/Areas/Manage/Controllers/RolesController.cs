/*
 * Lets the manage area list, create, edit and delete roles along with their permission links.
 * Index pages through roles, loads only the role-permission links for that page, and loads only
 * the permissions those links reference. The GET Edit prepares a blank or stored role along with
 * every permission and the role's current links. The POST Edit copies the submitted fields onto
 * the role and passes the chosen permission ids to the user service. Delete removes the user
 * links, then the permission links, then the role itself.
 */
using System.Collections.Generic;
using System.Linq;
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
    public class RolesController : Controller
    {
        private readonly IUserService _userService;
        private readonly IBaseService _baseService;

        public RolesController(IUserService userService,IBaseService baseService)
        {
            _userService = userService;
            _baseService = baseService;
        }


        public ActionResult Index(RoleQuery query)
        {
            var roles = _baseService.PagedQuery<Role>(query);
            // Only the ids of roles on the current page are sent, so links for other pages are not
            // loaded.
            var rolePermissions = _baseService.Query<RolePermission>(new RolePermissionQuery { RoleIds = roles.Select(x => x.Id).ToArray() });
            ViewBag.RolePermissions = rolePermissions;
            ViewBag.Permissions = _baseService.QueryByIds<Permission>(rolePermissions.Select(x => x.PermissionId).ToArray());
            ViewBag.Query = query;
            return View(roles);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // With no id a blank role is shown for creation. An id that matches no role redirects
            // back to the list.
            var model = new Role();
            if (id.HasValue)
            {
                model = _baseService.QueryById<Role>(id);
                if (model == null)
                {
                    return Redirect("~/Manage/Roles");
                }
            }
            // Every permission is offered in ascending order, so the form can tick the ones found
            // in rolePermissions.
            ViewBag.Permissions = _baseService.Query<Permission>(new PermissionQuery{ OrderDirection = SimpleSql.OrderDirection.Asc });
            var rolePermissions = new List<RolePermission>();
            if (model.Id.HasValue)
            {
                rolePermissions = _baseService.Query<RolePermission>(new RolePermissionQuery{RoleId = model.Id.Value });
            }
            ViewBag.RolePermissions = rolePermissions;
            this.SetReturnUrl("Roles");
            return View(model);
        }

        [HttpPost]
        public ActionResult Edit(Role item, int?[] permissionIds)
        {
            if (item.Id.HasValue)
            {
                // An existing role is reloaded first so that fields absent from the form keep
                // their stored values. A new role keeps the bound instance.
                item = _baseService.QueryById<Role>(item.Id);
                if (item == null)
                {
                    return this.Fail("角色不存在");
                }
            }
            TryUpdateModel(item);

            // Whether the role still has an Id after the update decides between updating it and
            // creating it, and the permission ids go with it in both cases.
            if (item.Id.HasValue)
            {
                _userService.Update(item, permissionIds);
            }
            else
            {
                _userService.Create(item, permissionIds);
            }

            return this.Success(new { item.Id });
        }

        [HttpPost]
        public ActionResult Delete(int id)
        {
            // Links are removed before the role so that no user or permission entry is left
            // pointing at a deleted role. No existence check is made, so an unknown id still
            // reports success.
            _userService.Delete(new UserRoleQuery{ RoleId = id });
            _userService.Delete(new RolePermissionQuery { RoleId = id });
            _userService.Delete(new RoleQuery { Id = id });
            return this.Success();
        }
    }
}
