using MyWeb.Service;
using System.Web.Mvc;

namespace MyWeb.Attributes
{
    /// <summary>
    /// 前台登录检查：未登录时转到登录页
    /// </summary>
    public class Login : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Setting Result skips the action, and base runs only for logged-in users.
            if (UserState.Info == null)
            {
                filterContext.Result = new RedirectResult("~/Login");
                return;
            }

            base.OnActionExecuting(filterContext);
        }
    }
}
