/*
 * Builds a four-digit code with a cryptographic random generator, stores it in session and returns
 * it drawn on an 80 by 40 PNG.
 */
using Common;
using MyWeb.Extensions;
using MyWeb.Service;
using System.Linq;
using System.Web.Mvc;

namespace MyWeb.Areas.Utility.Controllers
{
    public class VerificationCodeImageController : Controller
    {
        public ActionResult Index()
        {
            int codeCount = 4;
            var allCode = new[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            var vCode = new System.Text.StringBuilder();
            using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                var buffer = new byte[4];
                for (int i = 0; i < codeCount; i++)
                {
                    // 获取随机验证码位数
                    random.GetBytes(buffer);
                    // Each digit uses four fresh random bytes, read as an unsigned integer and
                    // reduced modulo 10. For example, bytes FF FF FF FF give 4294967295, whose
                    // remainder 5 selects '5'.
                    vCode.Append(allCode[(int)(System.BitConverter.ToUInt32(buffer, 0) % (uint)allCode.Length)]);
                }
            }
            var vcodeValue = vCode.ToString();
            // Each request replaces the previous code, so only the most recently fetched image
            // matches the stored value.
            Session["VerificationCode"] = vcodeValue; // 存储验证码
            using (var image = new System.Drawing.Bitmap(80, 40))
            {
                using (var g = System.Drawing.Graphics.FromImage(image))
                {
                    // The code is drawn in blue, in a 26-pixel strikeout font, on a white
                    // background at offset (6,6).
                    using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(51, 122, 183)))
                    using (var font = new System.Drawing.Font("MS Sans Serif", 26, System.Drawing.FontStyle.Strikeout, System.Drawing.GraphicsUnit.Pixel))
                    {
                        g.Clear(System.Drawing.Color.FromArgb(255, 255, 255));
                        g.DrawString(vcodeValue, font, brush, new System.Drawing.PointF(6, 6));
                    }
                }

                using (var ms = new System.IO.MemoryStream())
                {
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    return File(ms.ToArray(), "image/png");
                }
            }
        }
    }
}
