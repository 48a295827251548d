using MyWeb.Service;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MyWeb.Extensions
{
    /// <summary>
    /// 控制器扩展：json结果、参数检查、返回地址、图片保存
    /// </summary>
    public static class ControllerExtensions
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        /// <summary>
        /// 成功的json结果
        /// </summary>
        public static JsonResult Success(this Controller controller, object data = null, string message = null)
        {
            return new JsonResult
            {
                Data = new { success = true, message = message, data = data },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        /// <summary>
        /// 失败的json结果
        /// </summary>
        public static JsonResult Fail(this Controller controller, string message = null)
        {
            return new JsonResult
            {
                Data = new { success = false, message = message },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        /// <summary>
        /// 记录编辑后返回的列表地址
        /// </summary>
        public static void SetReturnUrl(this Controller controller, string name)
        {
            var referrer = controller.Request.UrlReferrer;
            controller.ViewBag.ReturnUrl = referrer != null && referrer.AbsolutePath.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
                ? referrer.PathAndQuery
                : "/Manage/" + name;
        }

        /// <summary>
        /// 返回地址：参数returnUrl或来源页
        /// </summary>
        public static string GetReturnUrl(this Controller controller)
        {
            var returnUrl = controller.Request["returnUrl"];
            if (!string.IsNullOrWhiteSpace(returnUrl))
            {
                return returnUrl;
            }
            return controller.Request.UrlReferrer != null ? controller.Request.UrlReferrer.PathAndQuery : "~/";
        }

        /// <summary>
        /// 参数为空时抛出业务异常
        /// </summary>
        public static void CheckArgumentMissingForAjax(this Controller controller, object value, string name = null)
        {
            if (value == null || (value is string && string.IsNullOrWhiteSpace((string)value)))
            {
                throw new BusinessExceptionForAjax(EnumBusinessExceptionStatusCode.BadRequest, (name ?? "参数") + "不能为空");
            }
        }

        /// <summary>
        /// 参数为空或长度不在范围内时抛出业务异常
        /// </summary>
        public static void CheckArgumentMissingAndLengthForAjax(this Controller controller, string value, int minLength, int maxLength, string name)
        {
            controller.CheckArgumentMissingForAjax(value, name);
            if (value.Length < minLength || value.Length > maxLength)
            {
                throw new BusinessExceptionForAjax(EnumBusinessExceptionStatusCode.BadRequest, string.Format("{0}长度应为{1}到{2}个字符", name, minLength, maxLength));
            }
        }

        /// <summary>
        /// 图片扩展名是否合法
        /// </summary>
        public static bool ExtensionValid(this HttpPostedFileBase file)
        {
            return ImageExtensions.Contains(Path.GetExtension(file.FileName ?? string.Empty).ToLower());
        }

        /// <summary>
        /// 保存上传图片到~/Files/，返回站点路径
        /// </summary>
        public static string SaveImage(this Controller controller, HttpPostedFileBase file)
        {
            var path = NewImagePath(controller, file);
            file.SaveAs(controller.Server.MapPath("~" + path));
            return path;
        }

        /// <summary>
        /// 缩放后保存上传图片到~/Files/，返回站点路径
        /// </summary>
        public static string ResizeAndSaveImage(this Controller controller, HttpPostedFileBase file, int width, int height)
        {
            var path = NewImagePath(controller, file);
            using (var image = Image.FromStream(file.InputStream))
            using (var resized = new Bitmap(image, width, height))
            {
                resized.Save(controller.Server.MapPath("~" + path), image.RawFormat);
            }
            return path;
        }

        /// <summary>
        /// 读取本站图片（站点路径，或以本站地址开头的地址），不是本站文件或无法读取时返回null
        /// </summary>
        public static Image LoadSiteImage(this Controller controller, string url, string siteAddress = null)
        {
            if (!string.IsNullOrEmpty(siteAddress) && url.StartsWith(siteAddress.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
            {
                url = url.Substring(siteAddress.TrimEnd('/').Length);
            }
            try
            {
                var root = controller.Server.MapPath("~/").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var path = url.StartsWith("/") ? Path.GetFullPath(controller.Server.MapPath("~" + url)) : null;
                return path != null && path.StartsWith(root) ? Image.FromFile(path) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string NewImagePath(Controller controller, HttpPostedFileBase file)
        {
            var dir = "/Files/" + DateTime.Now.ToString("yyyyMMdd") + "/";
            Directory.CreateDirectory(controller.Server.MapPath("~" + dir));
            return dir + DateTime.Now.Ticks + Path.GetExtension(file.FileName).ToLower();
        }

        /// <summary>
        /// 客户端IP
        /// </summary>
        public static string GetIPAddress(this Controller controller)
        {
            var forwarded = controller.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            return string.IsNullOrWhiteSpace(forwarded) ? controller.Request.UserHostAddress : forwarded.Split(',')[0].Trim();
        }

        /// <summary>
        /// 是否最高权限（超级管理员）
        /// </summary>
        public static bool IsTopPrivilege(this Info info)
        {
            return info.Type == MyWeb.Models.EnumUserType.ADMINISTRATOR_SUPER;
        }
    }
}
