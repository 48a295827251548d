/*
 * Guards Manage actions. A request with no logged-in user is redirected to the login page, and the
 * users/roles action also requires top privilege, sending everyone else to Error403. The action
 * runs only when both checks pass.
 */
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using System;
using System.Web.Mvc;
using System.Web.Routing;

namespace MyWeb.Attributes
{
    public class ManageLogin : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (UserState.Info == null)
            {
                filterContext.Result = new RedirectToRouteResult("Manage_default", new RouteValueDictionary()
                {
                    { "area", "Manage"},
                    {"controller","Login" },
                    { "action","Index"},
                });
                // The return matters, because the checks below dereference UserState.Info, which
                // is null here.
                return;
            }

            // Names are lowercased so the match ignores URL casing, for example Users/Roles.
            var controller = filterContext.Controller.ControllerContext.RouteData.Values["controller"].ToString().ToLower();
            var action = filterContext.ActionDescriptor.ActionName.ToLower();
            if (controller == "users" && action == "roles"
                && !UserState.Info.IsTopPrivilege())
            {

                filterContext.Result = new RedirectToRouteResult("Manage_default", new RouteValueDictionary()
                {
                    { "area", "Manage"},
                    {"controller","Main" },
                    { "action","Error403"}
                });
                return;
            }

            base.OnActionExecuting(filterContext);
        }
    }
}
