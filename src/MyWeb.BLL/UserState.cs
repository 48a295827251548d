/*
 * Resolves the current request's user, first from the session and otherwise by checking a cookie
 * named M against the stored password. A user found through the cookie is then cached in the
 * session. IsLogin, IsAdminLogin and User all read Info, so each access repeats this lookup and
 * may query the database when the session holds no Info. Info holds the id, login and type, plus
 * roles and lower-cased permission codes for 超级会员 users.
 */
using Common;
using MyWeb.Models;
using MyWeb.Models.Database;
using System;
using System.Linq;
using System.Web;

namespace MyWeb.BLL
{
    public class UserState
    {
        public static Info Info
        {
            get
            {
                Info _info = null;
                // The session is checked before the cookie, and HttpContext.Current needs an
                // enabled session. A session value that is not an Info yields null without trying
                // the cookie.
                if (HttpContext.Current.Session["Info"] != null)
                {
                    _info = HttpContext.Current.Session["Info"] as Info;
                }
                else if (HttpContext.Current.Request.Cookies["M"] != null)
                {
                    var cookie = HttpContext.Current.Request.Cookies["M"].Value;
                    if (!string.IsNullOrWhiteSpace(cookie))
                    {
                        // The cookie must split on '|' into exactly two parts, hash first and
                        // LoginId second, and the second must not be blank. For example,
                        // "hash|user1" looks up LoginId user1.
                        var array = cookie.Split(new char[] { '|' });
                        if (array.Length == 2 && !string.IsNullOrWhiteSpace(array[1]))
                        {
                            var userService = Services.GetService<IUserService>();
                            var user = userService.Query(new UserQuery { LoginId = array[1] }).FirstOrDefault();
                            if (user != null)
                            {
                                // The expected hash is the MD5 of LoginId, a fixed separator and
                                // the stored Password. When the stored password differs from the
                                // one the cookie was made with, they do not match and Info stays
                                // null.
                                var md5CookieString = SecretHelper.MD5Encrypt(user.LoginId + "~#$#~" + user.Password);
                                if (md5CookieString == array[0])
                                {
                                    //用户登陆成功，写Session
                                    userService.SetLastLoginTime(user.Id.Value);

                                    // Id and Type must have values. SetLastLoginTime runs on each
                                    // restore from the cookie, and later calls in the same session
                                    // skip this path.
                                    _info = new Info()
                                    {
                                        Id = user.Id.Value,
                                        LoginId = user.LoginId,
                                        Type = user.Type.Value
                                    };
                                    HttpContext.Current.Session["Info"] = _info;

                                    // Only 超级会员 users load Roles and Permissions; for 管理员 and
                                    // other types both stay null. Roles come from the user's
                                    // UserRole rows, and permissions from those roles'
                                    // RolePermission rows.
                                    if (user.Type == EnumUserType.超级会员)
                                    {
                                        var userRoles = userService.Query(new UserRoleQuery { UserId = user.Id.Value, PageSize = Int32.MaxValue });

                                        _info.Roles = userService.Query(new RoleQuery { Ids = userRoles.Select(x => x.RoleId).ToArray(), PageSize = Int32.MaxValue }).ToArray();
                                        var rolePermissions = userService.Query(new RolePermissionQuery { RoleIds = userRoles.Select(x => x.RoleId).ToArray(), PageSize = Int32.MaxValue });
                                        // Codes are lower-cased, so checks against Permissions
                                        // must use lower-case codes.
                                        _info.Permissions = userService.Query(new PermissionQuery { Ids = rolePermissions.Select(x => x.PermissionId).ToArray(), PageSize = Int32.MaxValue }).Select(x => x.Code.ToLower()).ToArray();
                                    }
                                }
                            }
                        }
                    }
                }

                return _info;
            }
        }
        public static bool IsLogin
        {
            get
            {
                // Each access runs the full Info lookup, so a valid cookie also logs the user in.
                if (UserState.Info != null)
                {
                    return true;
                }
                return false;
            }
        }

        public static bool IsAdminLogin
        {
            get
            {
                // Info is read up to three times, and both 超级会员 and 管理员 count as admin.
                if (UserState.Info != null && (UserState.Info.Type == EnumUserType.超级会员 || UserState.Info.Type == EnumUserType.管理员))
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
                if (UserState.Info == null)
                {
                    return null;
                }
                // Loads the full User record on every access, using the id held in Info; null when
                // nobody is logged in.
                return Services.GetService<IUserService>().QueryUsers(new int[] { UserState.Info.Id.Value }).FirstOrDefault();
            }
        }
    }
    public class Info
    {
        public int? Id { get; set; }
        public string LoginId { get; set; }
        public EnumUserType? Type { get; set; }

        public Role[] Roles { get; set; }
        public string[] Permissions { get; set; }
    }
}
