using User = MyWeb.Models.Database.User;
using Common;
using MyWeb.Extensions;
using MyWeb.Models;
using MyWeb.Models.Database;
using MyWeb.Service;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace MyWeb.Areas.Utility.Controllers
{
    public class InstallController : Controller
    {
        private readonly IBaseService _baseService;

        private readonly IUserService _userService;

        private readonly IWebConfigCacheService _webConfigCacheService;

        public InstallController(IBaseService baseService,
            IWebConfigCacheService webConfigCacheService,
            IUserService userService)
        {
            _baseService = baseService;
            _userService = userService;
            _webConfigCacheService = webConfigCacheService;
        }

        /// <summary>
        /// 配置数据库信息
        /// </summary>
        [HttpGet]
        public ActionResult Index()
        {
            // Once the site is installed, the database form is skipped and the visitor goes to
            // site setup.
            var installed = System.Configuration.ConfigurationManager.AppSettings["Installed"];
            if (installed == "true")
            {
                return Redirect("~/Utility/Install/Step2");
            }

            return View();
        }

        /// <summary>
        /// 设置数据库信息
        /// </summary>
        [HttpPost]
        public ActionResult Index(string dbAddress, string dbName, string userId, string password)
        {
            this.CheckArgumentMissingForAjax(dbAddress, "数据库地址");
            this.CheckArgumentMissingForAjax(dbName, "数据库名称");
            this.CheckArgumentMissingForAjax(userId, "数据库登录名");
            this.CheckArgumentMissingForAjax(password, "数据库登录密码");

            // The flag changes only when web.config is rewritten. ASP.NET restarts the application
            // after that, and later requests see the new setting.
            var installed = System.Configuration.ConfigurationManager.AppSettings["Installed"];
            if (installed == "true")
            {
                return this.Fail("重复安装，请刷新后重试");
            }

            try
            {
                var webConfigContent = string.Empty;
                using (var sr = new System.IO.StreamReader(this.Server.MapPath("~/Static/Install/webconfig.txt")))
                {
                    webConfigContent = sr.ReadToEnd();
                    // Each value passes through ConnectionStringValue before it replaces its
                    // placeholder. Characters such as ; or " are therefore quoted and escaped
                    // instead of ending the connection string or the XML attribute early.
                    webConfigContent = webConfigContent.Replace("{dbaddress}", ConnectionStringValue(dbAddress));
                    webConfigContent = webConfigContent.Replace("{dbname}", ConnectionStringValue(dbName));
                    webConfigContent = webConfigContent.Replace("{userid}", ConnectionStringValue(userId));
                    webConfigContent = webConfigContent.Replace("{password}", ConnectionStringValue(password));
                }
                // FileMode.Create truncates any existing web.config, so the filled template
                // replaces the whole file.
                using (var fs = new System.IO.FileStream(this.Server.MapPath("~/web.config"), System.IO.FileMode.Create))
                {
                    using (var sw = new System.IO.StreamWriter(fs))
                    {
                        sw.Write(webConfigContent);
                    }
                }

                return this.Success();
            }
            catch (System.Exception e)
            {
                return this.Fail("发生异常：" + e.Message);
            }
        }

        /// <summary>
        /// 连接字符串中的值：按连接字符串的规则加引号，再转义为xml属性值
        /// </summary>
        private static string ConnectionStringValue(string value)
        {
            // AppendKeyValuePair writes v=value using connection-string quoting rules, and
            // Substring(2) removes the leading v= again. For a value a;b the builder wraps it in
            // double quotes, and Escape turns those quotes into &quot; so the value can sit inside
            // an XML attribute. A plain value such as sa comes back unchanged.
            var builder = new System.Text.StringBuilder();
            System.Data.Common.DbConnectionStringBuilder.AppendKeyValuePair(builder, "v", value);
            return System.Security.SecurityElement.Escape(builder.ToString().Substring(2));
        }

        /// <summary>
        /// 创建数据库
        /// </summary>
        public ActionResult Step1()
        {
            var installed = System.Configuration.ConfigurationManager.AppSettings["Installed"];
            if (installed == "true")
            {
                return this.Fail("重复安装，请刷新后重试");
            }

            // 创建数据库
            try
            {
                var sql = string.Empty;
                using (var sr = new System.IO.StreamReader(this.Server.MapPath("~/Static/Install/sql.txt")))
                {
                    sql = sr.ReadToEnd();
                }

                // The whole script is sent in one call. If it throws, the code jumps to the catch,
                // and the installed marker is never written to web.config.
                _baseService.Excute(sql);

                // 创建数据库后，修改web.config
                var webConfig = string.Empty;
                using (var sr = new System.IO.StreamReader(this.Server.MapPath("~/web.config")))
                {
                    webConfig = sr.ReadToEnd();
                    // Only the {Installed} token is replaced, with the value true that the
                    // Installed checks compare against.
                    webConfig = webConfig.Replace("{Installed}", "true");
                }
                using (var fs = new System.IO.FileStream(this.Server.MapPath("~/web.config"), System.IO.FileMode.Create))
                {
                    using (var sw = new System.IO.StreamWriter(fs))
                    {
                        sw.Write(webConfig);
                    }
                }
            }
            catch (System.Exception e)
            {
                return this.Fail("创建失败：" + e.Message);
            }

            return this.Success();
        }

        /// <summary>
        /// 设置站点信息
        /// </summary>
        [HttpGet]
        public ActionResult Step2()
        {
            var users = _baseService.Query<User>(new UserQuery());
            if (users.Any())
            {
                return Redirect("~/");
            }

            // A new GUID is created on each page load, kept in session and rendered into the view.
            // The POST must send the same value back.
            var csrf = System.Guid.NewGuid().ToString();
            Session["step2"] = csrf;
            ViewBag.Csrf2 = csrf;

            return View();
        }

        /// <summary>
        /// 设置站点信息
        /// </summary>
        [HttpPost]
        public ActionResult Step2(string siteName, string siteAddress, string email, string loginId, string password, string nickname, string csrf)
        {
            this.CheckArgumentMissingForAjax(csrf, "csrf");
            this.CheckArgumentMissingForAjax(siteName, "站点名称");
            this.CheckArgumentMissingForAjax(siteAddress, "站点地址");
            this.CheckArgumentMissingForAjax(email, "站长邮箱");
            this.CheckArgumentMissingForAjax(loginId, "管理员帐号");
            this.CheckArgumentMissingForAjax(password, "管理员密码");
            this.CheckArgumentMissingForAjax(nickname, "管理员昵称");

            if (!RegexHelper.IsEmail(email))
            {
                return this.Fail("邮箱格式错误");
            }

            // Login ids and passwords are accepted at 6 to 16 characters. A length of 17 fails the
            // first test and a length of 5 fails the second.
            if (loginId.Length > 16)
            {
                return this.Fail("用户名最长为15个字符");
            }
            else if (loginId.Length < 6)
            {
                return this.Fail("用户名最短为6个字符");
            }

            if (password.Length > 16)
            {
                return this.Fail("密码最长为15个字符");
            }
            else if (password.Length < 6)
            {
                return this.Fail("密码最短为6个字符");
            }

            // A missing session token and a mismatched one both clear the stored token, so the
            // page must be reloaded to get a new one.
            if (Session["step2"] == null)
            {
                Session["step2"] = null;
                return this.Fail("非法请求，请刷新页面重试");
            }
            else if (Session["step2"].ToString() != csrf)
            {
                Session["step2"] = null;
                return this.Fail("非法请求，请刷新页面重试");
            }

            // This is checked again on post, so a repeated submission fails once an administrator
            // exists.
            var users = _baseService.Query<User>(new UserQuery());
            if (users.Any())
            {
                return this.Fail("已经存在用户信息，无法进行站点信息配置！请尝试删除数据库后重新安装");
            }

            // 站点配置
            var webConfigs = _baseService.Query<WebConfig>(new WebConfigQuery());
            // Each setting row is found by ConfigKey in a single loaded list and written back with
            // its own Update call.
            var siteNameConfig = webConfigs.FirstOrDefault(x => x.ConfigKey == "SiteName");
            siteNameConfig.ConfigValue = siteName;
            _baseService.Update(siteNameConfig);
            var siteAddressConfig = webConfigs.FirstOrDefault(x => x.ConfigKey == "SiteAddress");
            siteAddressConfig.ConfigValue = siteAddress;
            _baseService.Update(siteAddressConfig);
            var copyrightConfig = webConfigs.FirstOrDefault(x => x.ConfigKey == "Copyright");
            copyrightConfig.ConfigValue = "Copyright ©" + System.DateTime.Now.Year + " " + siteAddress.Replace("http://", string.Empty).Replace("https://", string.Empty).Replace("HTTP://", string.Empty).Replace("HTTPS://", string.Empty) + " 沪ICP备xxx号";
            _baseService.Update(copyrightConfig);
            // Clearing the cached web configuration makes the new site values visible to reads
            // that go through the cache.
            _webConfigCacheService.Remove();

            // 创建管理员
            var user = new User()
            {
                Email = email,
                Exp = 0,
                LoginId = loginId,
                Lv = 1,
                Nickname = nickname,
                Type = EnumUserType.管理员,
                RegIp = this.GetIPAddress(),
                Password = SecretHelper.MD5Encrypt(password),
            };
            // The administrator starts at level 1 with 0 experience. The stored password is the
            // output of SecretHelper.MD5Encrypt, not the submitted text.
            _baseService.Create(user);

            return this.Success();
        }
    }
}
