/*
 * Accepts image uploads through two actions with different access rules. WebConfig lets only
 * administrators post an UploadFile field; it decodes the file as an image and saves it under
 * /Files/webconfigs/ with a name based on ticks. Image takes the first posted file from non-Normal
 * users, or from Normal users at level 2 or above, and hands it to the SaveImage extension. Both
 * actions return the stored path.
 */
using Common;
using MyWeb.Extensions;
using MyWeb.Service;
using System.Linq;
using System.Web.Mvc;

namespace MyWeb.Areas.Utility.Controllers
{
    public class UploadController : Controller
    {
        public ActionResult WebConfig()
        {
            if (UserState.IsLogin)
            {
                if (UserState.IsAdminLogin)
                {
                    if (Request.Files.Count > 0)
                    {
                        var dir = "/Files/webconfigs/";
                        // The folder is created on first use, so the save below does not fail on a
                        // fresh deployment.
                        var dirServerPath = Server.MapPath(string.Format("~{0}", dir));
                        if (!System.IO.Directory.Exists(dirServerPath))
                        {
                            System.IO.Directory.CreateDirectory(dirServerPath);
                        }

                        var postFile = Request.Files["UploadFile"];
                        if (postFile != null)
                        {
                            // Because the file is decoded with System.Drawing, a file that is not
                            // a readable image throws here instead of being written to disk.
                            using (var image = System.Drawing.Image.FromStream(postFile.InputStream))
                            {
                                // The name is the current tick count plus the uploaded extension,
                                // so logo.png becomes something like 638000000000000000.png. A
                                // name without an extension gets .jpg.
                                var filename = string.Format("{0}{1}", System.DateTime.Now.Ticks, System.IO.Path.GetExtension(postFile.FileName));
                                if (!filename.Contains("."))
                                {
                                    filename = filename + ".jpg";
                                }

                                image.Save(dirServerPath + filename);
                                return this.Success(new
                                {
                                    url = dir + filename
                                });
                            }
                        }
                        return this.Fail("没有文件数据");
                    }

                    return this.Fail("没有文件数据");
                }

                return this.Fail("普通用户无法上传文件");
            }

            return this.Fail("登陆超时");
        }

        public ActionResult Image()
        {
            if (false == UserState.IsLogin)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.Unauthorized);
            }

            // Administrators and other non-Normal types pass. A Normal user needs Lv 2 or more, so
            // a user at Lv 1 gets 403.
            if (UserState.Info.Type == Models.EnumUserType.Normal && UserState.User.Lv < 2)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden);
            }

            if (HttpContext.Request.Files.Count <= 0)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }

            var file = HttpContext.Request.Files[0];
            if (false == file.ExtensionValid())
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }

            var path = this.SaveImage(file);
            // With DenyGet, MVC refuses to return this JSON result to a GET request.
            return Json(new
            {
                image = path
            }, JsonRequestBehavior.DenyGet);
        }
    }
}
