/*
 * Exposes the signed-in user from the ASP.NET session, rebuilding the session entry from the "M"
 * login-token cookie when it is missing. IsLogin, IsAdminLogin and User all read Info, so each
 * access may query the database while no session entry exists. Info holds the id, login id and
 * type, plus roles and lower-cased permission codes for the 管理员 type.
 */
using MyWeb.Models;
using MyWeb.Models.Database;
using System;
using System.Linq;
using System.Web;

namespace MyWeb.Service
{
    public class UserState
    {
        /// <summary>
        /// 当前登录用户信息
        /// </summary>
        public static Info Info
        {
            get
            {
                Info info = null;
                // The session entry always wins; the cookie path below runs only when it is
                // absent.
                if (HttpContext.Current.Session["Info"] != null)
                {
                    info = HttpContext.Current.Session["Info"] as Info;
                }
                else
                {
                    //没有登录信息时如果有cookie则重新加载登录信息
                    if (HttpContext.Current.Request.Cookies["M"] != null)
                    {
                        string cookieValue = HttpContext.Current.Request.Cookies["M"].Value;
                        if (!String.IsNullOrWhiteSpace(cookieValue))
                        {
                            var db = Services.GetService<IBaseService>();
                            // Looks up the token by cookie value; an unknown or expired token
                            // leads to the cookie being expired below.
                            var token = db.Query<UserToken>(new UserTokenQuery { Token = cookieValue }).FirstOrDefault();
                            if (token != null && token.ExpirationTime > DateTime.Now)
                            {
                                var user = db.QueryById<User>(token.UserId);
                                if (user != null)
                                {
                                    // Restoring from the cookie records a login time, then caches
                                    // Info in session so later requests skip this path.
                                    Services.GetService<IUserService>().SetLastLoginTime(user.Id.Value);
                                    info = new Info
                                    {
                                        Id = user.Id.Value,
                                        LoginId = user.LoginId,
                                        Type = user.Type.Value
                                    };
                                    HttpContext.Current.Session["Info"] = info;
                                    // Only 管理员 loads roles and permissions here;
                                    // ADMINISTRATOR_SUPER passes IsAdminLogin but gets none from
                                    // this path.
                                    if (user.Type == EnumUserType.管理员)
                                    {
                                        var userRoles = db.Query<UserRole>(new UserRoleQuery { UserId = user.Id.Value });
                                        info.Roles = db.QueryByIds<Role>(userRoles.Select(x => x.RoleId).ToArray()).ToArray();
                                        var rolePermissions = db.Query<RolePermission>(new RolePermissionQuery { RoleIds = userRoles.Select(x => x.RoleId).ToArray() });
                                        // Permission codes are lower-cased, so checks against them
                                        // must compare in lower case.
                                        info.Permissions = db.QueryByIds<Permission>(rolePermissions.Select(x => x.PermissionId).ToArray()).Select(x => x.Code.ToLower()).ToArray();
                                    }
                                }
                            }
                            else
                            {
                                // Setting Expires to now on the response cookie tells the browser
                                // to discard it.
                                HttpContext.Current.Response.Cookies["M"].Expires = DateTime.Now;
                            }
                        }
                    }
                }

                return info;
            }
        }

        /// <summary>
        /// 用户已经登录
        /// </summary>
        public static bool IsLogin
        {
            get
            {
                if (Info != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 是否管理登录
        /// </summary>
        public static bool IsAdminLogin
        {
            get
            {
                // Each reference to Info repeats the whole getter, including the session lookup.
                if (Info != null && (Info.Type == EnumUserType.管理员 || Info.Type== EnumUserType.ADMINISTRATOR_SUPER))
                {
                    return true;
                }

                return false;
            }
        }

        public static User User
        {
            get
            {
                if (Info == null)
                {
                    return null;
                }
                // Loads a fresh User through IUserService on every access instead of reading it
                // from session.
                var users = Services.GetService<IUserService>().QueryUsers(new int[] { Info.Id.Value });
                return users.FirstOrDefault();
            }
        }
    }

    /// <summary>
    /// This is the session payload. On the cookie path, Roles and Permissions are set only for 管理员
    /// and otherwise stay null.
    /// </summary>
    public class Info
    {
        public int? Id { get; set; }

        public string LoginId { get; set; }

        public EnumUserType? Type { get; set; }

        /// <summary>
        /// 所有角色
        /// </summary>
        public Role[] Roles { get; set; }

        /// <summary>
        /// 所有权限
        /// </summary>
        public string[] Permissions { get; set; }
    }
}
