using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Xunit;

namespace MyWeb.Tests
{
    /// <summary>
    /// 浏览器一样使用运行中的站点：cookie、表单、验证码图片
    /// </summary>
    public class SiteClient
    {
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("MYWEB_URL") ?? "http://127.0.0.1:8080";
        public const string AdminLoginId = "administrator";
        public const string AdminPassword = "admin123";
        public const string SiteName = "MyWeb测试站";

        private readonly HttpClient client;
        public readonly CookieContainer Cookies = new CookieContainer();

        public SiteClient()
        {
            // Redirects are not followed, so tests can inspect Location. Each client's own
            // CookieContainer is its session.
            client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(3) };
        }

        public HttpResponseMessage Send(HttpMethod method, string path, IDictionary<string, string> form = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (form != null)
            {
                request.Content = new FormUrlEncodedContent(form);
            }
            return client.SendAsync(request).Result;
        }

        /// <summary>
        /// GET，跟随站内跳转，返回最终页面
        /// </summary>
        public string Get(string path)
        {
            // Follows at most 5 redirects and then throws. A final status that is neither a
            // redirect nor a success fails with the body shown.
            for (int i = 0; i < 5; i++)
            {
                var response = Send(HttpMethod.Get, path);
                if ((int)response.StatusCode / 100 != 3)
                {
                    var body = response.Content.ReadAsStringAsync().Result;
                    Assert.True(response.IsSuccessStatusCode, path + " -> " + (int)response.StatusCode + "\n" + body);
                    return body;
                }
                // An absolute Location is cut to path and query, so the next request still goes to
                // BaseAddress.
                path = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location.PathAndQuery : response.Headers.Location.OriginalString;
            }
            throw new Exception("too many redirects: " + path);
        }

        /// <summary>
        /// 跳转地址（没有跳转时为null）
        /// </summary>
        public string RedirectOf(string path, IDictionary<string, string> form = null)
        {
            var response = Send(form == null ? HttpMethod.Get : HttpMethod.Post, path, form);
            return response.Headers.Location == null ? null : (response.Headers.Location.IsAbsoluteUri ? response.Headers.Location.PathAndQuery : response.Headers.Location.OriginalString);
        }

        public string Post(string path, IDictionary<string, string> form)
        {
            var response = Send(HttpMethod.Post, path, form);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// 提交表单，返回 {success, message, data}
        /// </summary>
        public JObject PostJson(string path, IEnumerable<KeyValuePair<string, string>> form)
        {
            // The status is not checked; a body that isn't JSON throws with the body in the
            // message.
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(form) };
            return Json(path, client.SendAsync(request).Result);
        }

        /// <summary>
        /// 像浏览器一样提交multipart表单：同名字段可重复，可带一个文件（默认一张8x8的png图片）
        /// </summary>
        public HttpResponseMessage PostMultipart(string path, IEnumerable<KeyValuePair<string, string>> fields, string fileField = null, HttpContent file = null, string fileName = "image.png")
        {
            var content = new MultipartFormDataContent();
            foreach (var field in fields)
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
            if (fileField != null)
            {
                // When file is null, an 8x8 PNG is sent.
                content.Add(file ?? new ByteArrayContent(Png(8, 8)), fileField, fileName);
            }
            return client.PostAsync(path, content).Result;
        }

        public static JObject Json(string path, HttpResponseMessage response)
        {
            var body = response.Content.ReadAsStringAsync().Result;
            try
            {
                return JObject.Parse(body);
            }
            catch (Exception)
            {
                throw new Exception(path + " did not answer JSON:\n" + body);
            }
        }

        /// <summary>
        /// 一张width x height的png图片
        /// </summary>
        public static byte[] Png(int width, int height)
        {
            using (var image = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// 读验证码图片，像人一样读出其中的4位数字
        /// </summary>
        public string ReadVerificationCode()
        {
            var bytes = client.GetByteArrayAsync("/Utility/VerificationCodeImage").Result;
            using (var image = new Bitmap(new MemoryStream(bytes)))
            {
                var pixels = Pixels(image);
                // Renders every code from 0000 to 9999 and compares raw pixels with the image, so
                // up to 10000 renders per read. The match must be exact; if no code matches, this
                // throws.
                for (int i = 0; i < 10000; i++)
                {
                    var code = i.ToString("D4");
                    if (Pixels(DrawCode(code)).SequenceEqual(pixels))
                    {
                        return code;
                    }
                }
            }
            throw new Exception("verification code not read");
        }

        private static Bitmap DrawCode(string code)
        {
            // Size, background, font, colour and offset must match the site's image pixel for
            // pixel, or no code is ever recognised.
            var image = new Bitmap(80, 40);
            using (var g = Graphics.FromImage(image))
            {
                g.Clear(Color.FromArgb(255, 255, 255));
                g.DrawString(code, new Font("MS Sans Serif", 26, FontStyle.Strikeout, GraphicsUnit.Pixel), new SolidBrush(Color.FromArgb(51, 122, 183)), new PointF(6, 6));
            }
            return image;
        }

        private static byte[] Pixels(Bitmap image)
        {
            // Both images are locked as 32bpp ARGB, so their bytes compare whatever format the PNG
            // was stored in. Stride × Height includes any row padding.
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var bytes = new byte[data.Stride * data.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            image.UnlockBits(data);
            return bytes;
        }

        /// <summary>
        /// 前台登录
        /// </summary>
        public JObject Login(string loginId, string password)
        {
            return PostJson("/Login/Index", new Dictionary<string, string> { { "LoginId", loginId }, { "Password", password }, { "VerificationCode", ReadVerificationCode() } });
        }

        /// <summary>
        /// 注册并登录一个新用户，返回其帐号
        /// </summary>
        public string RegisterNewUser()
        {
            // "u" plus 10 hex characters, 11 in all, with the fixed password "secret1".
            var loginId = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var result = PostJson("/Login/Register", new Dictionary<string, string> { { "LoginId", loginId }, { "Password", "secret1" }, { "RePassword", "secret1" }, { "VerificationCode", ReadVerificationCode() } });
            Assert.True((bool)result["success"], result.ToString());
            return loginId;
        }

        /// <summary>
        /// 管理员登录后台
        /// </summary>
        public void LoginManage()
        {
            var location = RedirectOf("/Manage/Login", new Dictionary<string, string> { { "LoginId", AdminLoginId }, { "Password", AdminPassword }, { "VerificationCode", ReadVerificationCode() } });
            // Login counts only when it redirects exactly to /Manage/Main.
            Assert.Equal("/Manage/Main", location);
        }

        /// <summary>
        /// 页面中第一个匹配的分组
        /// </summary>
        public static string Find(string html, string pattern)
        {
            var match = Regex.Match(html, pattern);
            Assert.True(match.Success, "not found: " + pattern);
            // Group 1 is returned, so the pattern must contain a capture group.
            return match.Groups[1].Value;
        }
    }

    /// <summary>
    /// 站点数据库（安装向导建的MyWeb库），测试用它准备数据
    /// </summary>
    public static class SiteDb
    {
        public static readonly string Name = Environment.GetEnvironmentVariable("MYWEB_DB") ?? "MyWeb";
        /// <summary>
        /// Only the catalog follows MYWEB_DB; the server address is fixed.
        /// </summary>
        public static readonly string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=" + Name + ";User ID=sa;Password=MyWeb;";

        public static int Execute(string sql, params SqlParameter[] parameters)
        {
            using (var conn = new SqlConnection(ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params SqlParameter[] parameters)
        {
            using (var conn = new SqlConnection(ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// 安装向导：整个测试运行中只做一次（J1的测试检查它的结果）
    /// </summary>
    public class InstalledSite
    {
        private static readonly object Lock = new object();
        private static bool installed;
        public static readonly List<string> Answers = new List<string>();

        public InstalledSite()
        {
            // The static flag under the lock keeps the wizard to one run per process, however many
            // fixture instances are created.
            lock (Lock)
            {
                if (installed)
                {
                    return;
                }
                var client = new SiteClient();
                // Installs only when the home page redirects to the wizard; otherwise Answers
                // stays empty.
                if (client.RedirectOf("/") == "/Utility/Install")
                {
                    // each step that rewrites web.config restarts the site: a request that meets the old one unloading is sent again
                    Answers.Add(UntilAnswered(() => client.Send(HttpMethod.Post, "/Utility/Install", new Dictionary<string, string> { { "dbAddress", "127.0.0.1,1433" }, { "dbName", SiteDb.Name }, { "userId", "sa" }, { "password", "My&Web;1" } })));
                    System.Threading.Thread.Sleep(4000);
                    Answers.Add(UntilAnswered(() => client.Send(HttpMethod.Get, "/Utility/Install/Step1")));
                    // the restarted site has Installed=true: the wizard then goes on to Step2
                    for (int i = 0; i < 120 && client.RedirectOf("/Utility/Install") != "/Utility/Install/Step2"; i++)
                    {
                        // Polls at most 120 × 500 ms, about 60 seconds, then carries on
                        // regardless.
                        System.Threading.Thread.Sleep(500);
                    }
                    var csrf = SiteClient.Find(client.Get("/Utility/Install/Step2"), "name=\"csrf\" value=\"([^\"]+)\"");
                    // The bad e-mail is posted first to collect the format error. The same csrf is
                    // then reused for the corrected post.
                    var form = new Dictionary<string, string> { { "csrf", csrf }, { "siteName", SiteClient.SiteName }, { "siteAddress", "http://127.0.0.1:8080" }, { "email", "bad-email" }, { "loginId", SiteClient.AdminLoginId }, { "password", SiteClient.AdminPassword }, { "nickname", "站长" } };
                    Answers.Add(client.Post("/Utility/Install/Step2", form));
                    form["email"] = "admin@myweb.com";
                    Answers.Add(client.Post("/Utility/Install/Step2", form));
                }
                installed = true;
            }
        }

        private static string UntilAnswered(Func<HttpResponseMessage> send)
        {
            var response = send();
            // Retries while the status is 500 or above, up to 60 × 500 ms, about 30 seconds. The
            // last body is returned even if it is still an error.
            for (int i = 0; i < 60 && (int)response.StatusCode >= 500; i++)
            {
                System.Threading.Thread.Sleep(500);
                response = send();
            }
            return response.Content.ReadAsStringAsync().Result;
        }
    }

    /// <summary>
    /// Every class in the "Site" collection shares one InstalledSite and runs one test at a time.
    /// RuleTests is outside it.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<InstalledSite>
    {
    }
}
