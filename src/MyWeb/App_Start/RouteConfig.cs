/*
 * Registers routing. Requests for .axd files are ignored, and {controller}/{action}/{id} defaults
 * to Main/Index. Controllers in MyWeb.Areas.Web.Controllers are preferred when resolving a
 * request.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace MyWeb
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "Main", action = "Index", id = UrlParameter.Optional },
                new[] { "MyWeb.Areas.Web.Controllers" }
            );
        }
    }
}
