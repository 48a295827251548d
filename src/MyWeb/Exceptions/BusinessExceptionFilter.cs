using MyWeb.Extensions;
using MyWeb.Service;
using System.Web.Mvc;

namespace MyWeb.Exceptions
{
    /// <summary>
    /// ajax业务异常：返回失败的json结果
    /// </summary>
    public class BusinessExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext filterContext)
        {
            // Only a BusinessExceptionForAjax raised from an MVC Controller becomes a Fail result.
            // Any other exception stays unhandled for later filters.
            var exception = filterContext.Exception as BusinessExceptionForAjax;
            var controller = filterContext.Controller as Controller;
            if (exception != null && controller != null)
            {
                filterContext.Result = controller.Fail(exception.Message);
                filterContext.ExceptionHandled = true;
            }
        }
    }
}
