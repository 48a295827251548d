/*
 * Registers two global MVC filters that apply to every controller action: HandleErrorAttribute and
 * BusinessExceptionFilter.
 */
using System.Web;
using System.Web.Mvc;
using MyWeb.Exceptions;

namespace MyWeb
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
            filters.Add(new BusinessExceptionFilter());
        }
    }
}
