/*
 * Handles user, role and permission persistence, login and a level/experience counter over
 * IDataProvider, using both raw SQL and query objects. Login and LoginManage check the hashed
 * password and stamp the login time. They then write an Info object into the HTTP session, and for
 * EnumUserType.管理员 users they also load that user's roles and lower-cased permission codes. When
 * auto-login is requested they store a token row and set the cookie "M". Both depend on
 * HttpContext.Current, so they need a live request. ExpAdd logs an ExpRecord and carries surplus
 * experience across thresholds read through GetNeedExp.
 */
using Common;
using MyWeb.Models;
using MyWeb.Models.Database;
using SimpleSql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MyWeb.Service.MSSql
{
    public class UserService : IUserService
    {
        /// <summary>
        /// Every query and write in this class goes through this provider.
        /// </summary>
        private readonly IDataProvider _database;
        public UserService(IDataProvider db)
        {
            _database = db;
        }

        /// <summary>
        /// The ids are joined straight into the IN list, so ids 3 and 7 give "where id in (3,7)".
        /// An empty call returns an empty array without querying, because "in ()" is not valid SQL.
        /// </summary>
        public IEnumerable<User> QueryUsers(params int[] ids)
        {
            if (ids.Any())
                return _database.Query<User>($"select * from users where id in ({string.Join(",", ids)})");
            return new User[0];
        }

        /// <summary>
        /// The role is inserted before its links, which read item.Id after the insert. A null
        /// permissionIds creates a role with no links, and each array entry, including a null one,
        /// becomes one RolePermission row.
        /// </summary>
        public void Create(Role item, int?[] permissionIds)
        {
            _database.Insert(item);
            if (permissionIds != null)
            {
                foreach (var id in permissionIds)
                {
                    _database.Insert(new RolePermission()
                    {
                        RoleId = item.Id,
                        PermissionId = id
                    });
                }
            }
        }

        /// <summary>
        /// This replaces the role's whole permission set: every existing link is deleted, then the
        /// given ids are inserted. For example, a role holding {1,2} updated with {2,5} ends with
        /// {2,5}. Passing null removes all of its permissions.
        /// </summary>
        public void Update(Role item, int?[] permissionIds)
        {
            _database.Update(item, new { item.Id });

            _database.Execute("delete from rolepermissions where roleid=@roleid", new { roleid = item.Id });

            if (permissionIds != null)
            {
                foreach (var id in permissionIds)
                {
                    _database.Insert(new RolePermission()
                    {
                        RoleId = item.Id,
                        PermissionId = id
                    });
                }
            }
        }

        /// <summary>
        /// Each UserRole is inserted separately; an empty call writes nothing.
        /// </summary>
        public void Create(params UserRole[] items)
        {
            foreach (var item in items)
            {
                _database.Insert(item);
            }
        }

        /// <summary>
        /// Deletes only Role rows matching the query. Links to those roles are removed through the
        /// UserRole and RolePermission overloads.
        /// </summary>
        public void Delete(RoleQuery query)
        {
            _database.Delete<Role>(query);
        }

        public void Delete(UserRoleQuery query)
        {
            _database.Delete<UserRole>(query);
        }

        public void Delete(RolePermissionQuery query)
        {
            _database.Delete<RolePermission>(query);
        }

        public bool Login(LoginRequest request)
        {
            request.Password = SecretHelper.MD5Encrypt(request.Password);
            var user = _database.Query<User>("select * from users where loginid=@loginid and password=@password", request).FirstOrDefault();
            if (user != null)
            {

                // The login time is stamped before the session is populated, as soon as the
                // credentials match.
                SetLastLoginTime(user.Id.Value);

                var info = new Info()
                {
                    Id = user.Id,
                    LoginId = user.LoginId,
                    Type = user.Type
                };
                HttpContext.Current.Session["Info"] = info;

                // Only EnumUserType.管理員 users get Roles and Permissions loaded; for every other
                // type they stay unset.
                switch (user.Type)
                {
                    case EnumUserType.管理员:
                        {
                            // The user's role ids drive two lookups: the Role entities themselves
                            // and the RolePermission links for all of those roles together.
                            var userRoles = _database.Query<UserRole>(new UserRoleQuery { UserId = user.Id.Value });
                            info.Roles = _database.QueryByIds<Role>(userRoles.Select(x => x.RoleId).ToArray()).ToArray();

                            var rolePermissions = _database.Query<RolePermission>(new RolePermissionQuery { RoleIds = userRoles.Select(x => x.RoleId).ToArray() });
                            // Permission codes are stored lower-cased, so "Article.Edit" becomes
                            // "article.edit". Any check against Info.Permissions has to compare in
                            // lower case.
                            info.Permissions = _database.QueryByIds<Permission>(rolePermissions.Select(x => x.PermissionId).ToArray()).Select(x => x.Code.ToLower()).ToArray();
                        }
                        break;
                }
                // A fresh GUID replaces any earlier token. The first existing UserToken row for
                // the user is updated, or one is inserted, and both the row and cookie "M" expire
                // 30 days from now.
                if (request.AutoLogin)
                {
                    var token = Guid.NewGuid().ToString();
                    var utoken = _database.Query<UserToken>(new UserTokenQuery { UserId = user.Id }).FirstOrDefault();
                    if (utoken != null)
                    {
                        utoken.Token = token;
                        utoken.ExpirationTime = DateTime.Now.AddDays(30);
                        _database.Update(utoken);
                    }
                    else
                    {
                        utoken = new UserToken()
                        {
                            UserId = user.Id,
                            Token = token,
                            ExpirationTime = DateTime.Now.AddDays(30)
                        };
                        _database.Insert(utoken);
                    }

                    HttpContext.Current.Response.Cookies["M"].Value = token;
                    HttpContext.Current.Response.Cookies["M"].Expires = DateTime.Now.AddDays(30);
                }
                else if (HttpContext.Current.Response.Cookies["M"] != null)
                {
                    // When auto-login is not requested, cookie "M" is given an expiry of now.
                    HttpContext.Current.Response.Cookies["M"].Expires = System.DateTime.Now;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// This matches Login except that only LoginId and Password are bound as parameters. Users
        /// whose Type is neither 作家 nor 管理员 are rejected before the login time or session is
        /// touched, though request.Password has already been overwritten with its hash.
        /// </summary>
        public bool LoginManage(LoginRequest request)
        {
            request.Password = SecretHelper.MD5Encrypt(request.Password);
            var user = _database.Query<User>("select * from users where loginid=@loginid and password=@password", new { request.LoginId, request.Password }).FirstOrDefault();
            if (user != null)
            {
                if (!new EnumUserType?[] { EnumUserType.作家, EnumUserType.管理员 }.Contains(user.Type))
                {
                    return false;
                }

                SetLastLoginTime(user.Id.Value);

                var info = new Info()
                {
                    Id = user.Id,
                    LoginId = user.LoginId,
                    Type = user.Type
                };
                HttpContext.Current.Session["Info"] = info;

                switch (user.Type)
                {
                    case EnumUserType.管理员:
                        {
                            var userRoles = _database.Query<UserRole>(new UserRoleQuery { UserId = user.Id.Value });
                            info.Roles = _database.QueryByIds<Role>(userRoles.Select(x => x.RoleId).ToArray()).ToArray();

                            var rolePermissions = _database.Query<RolePermission>(new RolePermissionQuery { RoleIds = userRoles.Select(x => x.RoleId).ToArray() });
                            info.Permissions = _database.QueryByIds<Permission>(rolePermissions.Select(x => x.PermissionId).ToArray()).Select(x => x.Code.ToLower()).ToArray();
                        }
                        break;
                }
                if (request.AutoLogin)
                {
                    var token = Guid.NewGuid().ToString();
                    var utoken = _database.Query<UserToken>(new UserTokenQuery { UserId = user.Id }).FirstOrDefault();
                    if (utoken != null)
                    {
                        utoken.Token = token;
                        utoken.ExpirationTime = DateTime.Now.AddDays(30);
                        _database.Update(utoken);
                    }
                    else
                    {
                        utoken = new UserToken()
                        {
                            UserId = user.Id,
                            Token = token,
                            ExpirationTime = DateTime.Now.AddDays(30)
                        };
                        _database.Insert(utoken);
                    }

                    HttpContext.Current.Response.Cookies["M"].Value = token;
                    HttpContext.Current.Response.Cookies["M"].Expires = DateTime.Now.AddDays(30);
                }
                else if (HttpContext.Current.Response.Cookies["M"] != null)
                {
                    HttpContext.Current.Response.Cookies["M"].Expires = System.DateTime.Now;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both timestamps come from the database server's getdate(), not the web server's clock.
        /// </summary>
        public void SetLastLoginTime(int id)
        {
            _database.Execute("update users set LastLoginTime=getdate(),LastModifyTime=getdate() where id=@id", new { id });
        }

        /// <summary>
        /// Returns null without logging anything when the user is missing. Otherwise it inserts the
        /// ExpRecord first and then applies the gain. For example, with Lv 1, Exp 80, a threshold
        /// of 100 for level 1 and a gain of 50: cexp becomes 130, so lv becomes 2 and cexp 30, and
        /// the loop stops once 30 is below level 2's threshold. Lv must be non-null, because
        /// lv.Value is read.
        /// </summary>
        public User ExpAdd(int userId, EnumExpRecordType type, int exp)
        {
            var user = _database.QueryById<User>(userId);
            if (user == null)
            {
                return null;
            }
            int? lv = user.Lv;
            int? cexp = user.Exp;
            int upExp = GetNeedExp(lv.Value);
            _database.Insert(new ExpRecord()
            {
                Exp = exp,
                Type = type,
                UserId = userId
            });
            cexp += exp;
            // Each pass spends one threshold and fetches the next, so a large gain can raise lv
            // several times in one call.
            while (cexp >= upExp)
            {
                lv += 1;
                cexp -= upExp;
                upExp = GetNeedExp(lv.Value);
                if (cexp < upExp)
                {
                    break;
                }
            }
            user.Lv = lv;
            user.Exp = cexp;
            // TotalExp grows by the full gain, while Exp keeps only the remainder left after the
            // thresholds.
            user.TotalExp = user.TotalExp + exp;
            _database.Update(user);
            return user;
        }

        /// <summary>
        /// This is one query per call, and ExpAdd calls it once per level crossed. When no LVEXPS
        /// row exists for the given lv, the threshold falls back to 10000.
        /// </summary>
        public int GetNeedExp(int lv)
        {
            var lvx = _database.Query<LvExp>("select * from LVEXPS where LV=@lv", new { lv }).FirstOrDefault();
            if (lvx != null)
            {
                return lvx.Exp.Value;
            }
            return 10000;
        }

        /// <summary>
        /// All counts come from a single-row query. DATEDIFF(day, …, getdate()) = 0 counts rows
        /// whose date falls on the database server's current calendar day. Articles and comments
        /// are counted only with Status 2 and IsDelete 0, while posts and post comments are
        /// filtered on IsDelete alone.
        /// </summary>
        public TotalInfo GetTotalInfo()
        {
            return _database.Query<TotalInfo>(@"select 
(select count(1) from users where DATEDIFF(day,LastLoginTime,getdate())=0) as TodayLoginCount,
(select count(1) from users where DATEDIFF(day,CreateTime,getdate())=0) as TodayRegisterCount,
(select count(1) from users) as TotalUserCount,
(select count(1) from articles where Status=2 and IsDelete=0) as TotalArticleCount,
(select count(1) from comments where status=2 and IsDelete=0) as TotalCommentCount,
(select count(1) from posts where IsDelete=0) as TotalPostCount,
(select count(1) from postcomments where IsDelete=0) as TotalPostCommentCount").FirstOrDefault();
        }
    }
}
