/*
 * Renders the notice page view without a model or any data.
 */
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    public class NoticeController : Controller
    {
        // GET: Manage/Notice
        public ActionResult Index()
        {
            return View();
        }
    }
}
