/*
 * Handles the admin login form. GET shows the page with an optional message. POST checks a
 * one-time verification code kept in session, then hands the credential check to
 * IUserService.LoginManage. It redirects to Main on success, or back to Login with a URL-encoded
 * message otherwise.
 */
using MyWeb.Models;
using MyWeb.Service;
using System;
using System.Web;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    public class LoginController : Controller
    {
        private readonly IUserService _userService;
        public LoginController(IUserService userService)
        {
            _userService = userService;
        }
        [HttpGet]
        public ActionResult Index(string message)
        {
            ViewBag.Message = message;
            return View();
        }
        [HttpPost]
        public ActionResult Index(LoginRequest request)
        {
            if (Session["VerificationCode"] == null)
            {
                return Redirect("~/Manage/Login?message=" + HttpUtility.UrlEncode("验证码错误"));
            }
            // An empty code is rejected before the session code is consumed, so the same code can
            // still be tried.
            if (string.IsNullOrWhiteSpace(request.VerificationCode))
            {
                return Redirect("~/Manage/Login?message=" + HttpUtility.UrlEncode("验证码不能为空"));
            }
            var verificationCode = Session["VerificationCode"].ToString();
            // The code is cleared before comparing, so each code allows one attempt and a wrong
            // guess needs a new code.
            Session["VerificationCode"] = null;
            // The match is exact and case-sensitive.
            if (request.VerificationCode == verificationCode)
            {
                if (_userService.LoginManage(request))
                {
                    return Redirect("~/Manage/Main");
                }
                else
                {
                    return Redirect("~/Manage/Login?message=" + HttpUtility.UrlEncode("登陆失败"));
                }
            }
            return Redirect("~/Manage/Login?message=" + HttpUtility.UrlEncode("验证码错误"));
        }
    }
}
