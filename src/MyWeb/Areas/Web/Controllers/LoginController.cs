/*
 * Handles sign-in and sign-up posts, both gated by a one-shot verification code kept in session
 * under "VerificationCode". The Index post checks required fields and consumes the session code,
 * then hands the credentials to the user service, whose boolean result picks the reply. Register
 * first checks the length and characters of the login id and password, then consumes the code the
 * same way. It then rejects an id that a base-service query already returns, creates the user
 * record and logs the new account in. A code that reaches the comparison is cleared first, so each
 * code gets one attempt.
 */
using User = MyWeb.Models.Database.User;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Common;
using MyWeb.Extensions;
using MyWeb.Models;
using MyWeb.Models.Database;
using MyWeb.Service;

namespace MyWeb.Areas.Web.Controllers
{
    public class LoginController : Controller
    {
        private readonly IUserService _userService;
        private readonly IBaseService _baseService;

        public LoginController(IUserService userService, IBaseService baseService)
        {
            _userService = userService;
            _baseService = baseService;
        }

        #region 页面

        [HttpGet]
        public ActionResult Index(string from)
        {
            return View();
        }

        [HttpPost]
        public ActionResult Index(LoginRequest request)
        {
            this.CheckArgumentMissingForAjax(request.LoginId, "用户名");
            this.CheckArgumentMissingForAjax(request.Password, "密码");
            this.CheckArgumentMissingForAjax(request.VerificationCode, "验证码");

            //验证码校验
            if (Session["VerificationCode"] == null)
            {
                // The session holds no code, either because none was set or because an earlier
                // attempt already consumed it.
                return this.Fail("验证码错误");
            }
            if (string.IsNullOrWhiteSpace(request.VerificationCode))
            {
                return this.Fail("验证码不能为空");
            }
            var verificationCode = Session["VerificationCode"].ToString();
            // Cleared before comparing, so a wrong guess cannot be retried: the next attempt finds
            // null and fails above until a new code is stored.
            Session["VerificationCode"] = null;

            // String equality here is ordinal and case-sensitive, so "ab12" against a stored
            // "AB12" fails.
            if (request.VerificationCode == verificationCode)
            {
                // Only a code match reaches the credential check, so a wrong password also costs
                // the session code.
                return _userService.Login(request) ? this.Success(message: "登录成功") : this.Fail("用户名或密码错误");
            }
            return this.Fail("验证码错误");
        }

        [HttpPost]
        public ActionResult Register(RegisterRequest request)
        {
            this.CheckArgumentMissingForAjax(request.LoginId, "用户名");
            this.CheckArgumentMissingForAjax(request.Password, "密码");
            this.CheckArgumentMissingForAjax(request.RePassword, "确认密码");
            this.CheckArgumentMissingForAjax(request.VerificationCode, "验证码");

            // Together with the next check this accepts ids of 6 to 16 characters; "abcde" (5) and
            // a 17-character id both fail.
            if (request.LoginId.Length > 16)
            {
                return this.Fail("用户名最长为15个字符");
            }
            if (request.LoginId.Length < 6)
            {
                return this.Fail("用户名最短为6个字符");
            }
            //数字字母组合
            Regex regex = new Regex(@"^[0-9A-Za-z]*$");
            // Anchored pattern admits only ASCII digits and letters; "user_01" fails at the
            // underscore. The empty match allowed by * is already excluded by the length checks.
            if (!regex.IsMatch(request.LoginId))
            {
                return this.Fail("用户名只能包含数字或英文");
            }
            if (request.Password.Length > 16)
            {
                return this.Fail("密码最长为15个字符");
            }
            if (request.Password.Length < 6)
            {
                return this.Fail("密码最短为6个字符");
            }

            // RePassword is never length-checked itself; only equality with the already-checked
            // Password matters.
            if (request.Password != request.RePassword)
            {
                return this.Fail("两次密码输入不一致");
            }

            //验证码校验
            if (Session["VerificationCode"] == null)
            {
                return this.Fail("验证码错误");
            }
            if (string.IsNullOrWhiteSpace(request.VerificationCode))
            {
                return this.Fail("验证码不能为空");
            }
            var verificationCode = Session["VerificationCode"].ToString();
            Session["VerificationCode"] = null;

            if (request.VerificationCode == verificationCode)
            {
                //账号重复性检查
                if (_baseService
                        .Query<User>(new UserQuery
                        {
                            LoginId = request.LoginId
                        })
                        .FirstOrDefault() != null)
                {
                    // Any row returned by the id query counts as taken, and the code is already
                    // consumed at this point.
                    return this.Fail("用户名已存在");
                }

                //新建账号
                var user = new User
                {
                    LoginId = request.LoginId,
                    Password = SecretHelper.MD5Encrypt(request.Password),
                    RegIp = this.GetIPAddress(),
                    Nickname = request.LoginId,
                    Type = EnumUserType.Normal,
                    Exp = 0,
                    Lv = 1
                };
                // Created before the login call below, so that call has a stored record to match.
                _baseService.Create(user);

                //登录
                _userService.Login(new LoginRequest
                {
                    LoginId = request.LoginId,
                    Password = request.Password,
                    AutoLogin = true
                });

                // This reply does not depend on the value returned by the login call above.
                return this.Success(message: "注册成功");
            }
            return this.Fail("验证码错误");
        }

        #endregion
    }
}
