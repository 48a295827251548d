/*
 * Rejects an editor image upload by replying with a JSON error result and storing nothing.
 */
using MyWeb.Uploader;
using MyWeb.Uploader.Handlers;
using System.Web;

namespace MyWeb.Areas.Admin.Uploader.Handlers
{
    /// <summary>
    /// 未登录或非管理员时的Web编辑器图片上传处理.
    /// </summary>
    public class NotAdminLoginedHandler : Handler
    {
        public NotAdminLoginedHandler(HttpContext context)
            : base(context)
        { }

        public override void Process()
        {
            // The message says the login timed out or that only administrators may upload images.
            WriteJson(new UploadResult<string>("登陆超时或者非管理员无法上传图片。"));
        }
    }
}
