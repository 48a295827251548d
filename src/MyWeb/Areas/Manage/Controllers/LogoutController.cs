/*
 * Logs out by clearing the Info session entry and expiring the M cookie, then redirects to the URL
 * returned by GetReturnUrl.
 */
using MyWeb.Extensions;
using System.Web;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    public class LogoutController : Controller
    {
        public ActionResult Index()
        {
            System.Web.HttpContext.Current.Session["Info"] = null;
            System.Web.HttpContext.Current.Response.Cookies["M"].Expires = System.DateTime.Now;
            return Redirect(this.GetReturnUrl());
        }
    }
}
