/*
 * Serves the registration page as a plain GET view with no model.
 */
using MyWeb.Service;
using System.Web;
using System.Web.Mvc;

namespace MyWeb.Areas.Web.Controllers
{
    public class RegisterController : Controller
    {
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }
    }
}
