/*
 * Handles users, roles, permissions, login and experience through IDataProvider. Login and
 * LoginManage hash the submitted password with SecretHelper.MD5Encrypt and look the user up by
 * loginid and hash. They then record the login time and store an Info object in the ASP.NET
 * session. For System users they also gather role and permission data through this class's own
 * Query overloads. Role create and update write the role and then its RolePermission links. ExpAdd
 * records an ExpRecord and recalculates user.Lv and Exp from per-level thresholds given by
 * GetNeedExp.
 */
using Common;
using MyWeb.DAL;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MyWeb.BLL.MSSql
{
    public class UserService : IUserService
    {
        readonly IDataProvider _database;

        public UserService(IDataProvider db)
        {
            _database = db;
        }

        #region 方法
        public IEnumerable<User> Query(UserQuery query)
        {
            return _database.Query<User>(query);
        }

        /// <summary>
        /// An empty ids array returns an empty array without touching the database. Otherwise the
        /// ints are joined into the IN list, so ids 3 and 7 give "in (3,7)".
        /// </summary>
        public IEnumerable<User> QueryUsers(params int[] ids)
        {
            if (ids.Any())
            {
                return _database.Query<User>("select * from users where id in (" + string.Join(",", ids) + ")");
            }
            return new User[0];
        }



        public IEnumerable<Role> Query(RoleQuery query)
        {
            return _database.Query<Role>(query);
        }

        public IEnumerable<UserRole> Query(UserRoleQuery query)
        {
            return _database.Query<UserRole>(query);
        }

        public IEnumerable<RolePermission> Query(RolePermissionQuery query)
        {
            return _database.Query<RolePermission>(query);
        }

        public IEnumerable<Permission> Query(PermissionQuery query)
        {
            return _database.Query<Permission>(query);
        }



        /// <summary>
        /// The links use item.Id as it stands after Insert. A null permissionIds creates the role
        /// with no links. Each entry, including duplicates and nulls, becomes one RolePermission
        /// row.
        /// </summary>
        public void Create(Role item, int?[] permissionIds)
        {
            _database.Insert(item);
            if (permissionIds != null)
            {
                foreach (int? pid in permissionIds)
                {
                    _database.Insert(new RolePermission
                    {
                        RoleId = item.Id,
                        PermissionId = pid
                    });
                }
            }
        }

        /// <summary>
        /// Links are replaced, not merged. All rows for the role are deleted first, so passing null
        /// or an empty array leaves the role with no permissions.
        /// </summary>
        public void Update(Role item, int?[] permissionIds)
        {
            _database.Update(item, whereObj: new { id = item.Id }, ignoreNullValues: false);

            _database.Execute("delete from rolepermissions where roleid=@roleid", new { roleid = item.Id });
            if (permissionIds != null)
            {
                foreach (int? pid in permissionIds)
                {
                    _database.Insert(new RolePermission
                    {
                        RoleId = item.Id,
                        PermissionId = pid
                    });
                }
            }
        }



        /// <summary>
        /// Each item is inserted separately, in array order; an empty call inserts nothing.
        /// </summary>
        public void Create(params UserRole[] items)
        {
            foreach (var item in items)
            {
                _database.Insert(item);
            }
        }
        #endregion

        #region 删除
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
        #endregion


        #region 登录相关
        public bool Login(LoginRequest request)
        {
            // The caller's request is changed in place. After this line request.Password holds the
            // hash, and both the query and the remember-me cookie below use it.
            request.Password = SecretHelper.MD5Encrypt(request.Password);

            // The whole request object is the parameter source here, while LoginManage passes only
            // LoginId and Password.
            User user = _database.Query<User>("select * from users where loginid=@loginid and password=@password", request).FirstOrDefault();
            if (user != null)
            {
                int userId = user.Id.Value;
                SetLastLoginTime(userId);
                Info info = new Info
                {
                    Id = user.Id,
                    LoginId = user.LoginId,
                    Type = user.Type
                };
                // Info is put into the session before Roles and Permissions are set; those later
                // assignments go onto the same object.
                HttpContext.Current.Session["Info"] = info;

                // Only System users get roles and permissions. Their UserRole rows give role ids,
                // which select both the Role rows and the RolePermission rows. The permission ids
                // from those rows select the Permission rows. Codes are lowercased, so
                // Info.Permissions holds only lowercase text.
                if (user.Type == EnumUserType.System)
                {
                    IEnumerable<UserRole> userroles = Query(new UserRoleQuery { UserId = userId, PageSize = int.MaxValue });
                    info.Roles = Query(new RoleQuery
                    {
                        Ids = userroles.Select(x => x.RoleId).ToArray(),
                        PageSize = int.MaxValue
                    }).ToArray();
                    IEnumerable<RolePermission> rps = Query(new RolePermissionQuery
                    {
                        RoleIds = userroles.Select(x => x.RoleId).ToArray(),
                        PageSize = int.MaxValue
                    });
                    info.Permissions = Query(new PermissionQuery
                    {
                        Ids = rps.Select(x => x.PermissionId).ToArray(),
                        PageSize = int.MaxValue
                    }).Select(x => x.Code.ToLower()).ToArray();
                }

                //记住我
                if (request.AutoLogin)
                {
                    // The cookie "M" holds the MD5 of user.LoginId, the literal separator and the
                    // already-hashed password, then "|" and request.LoginId. It is kept for 365
                    // days.
                    HttpContext.Current.Response.Cookies["M"].Value = SecretHelper.MD5Encrypt(user.LoginId + "~#$#~" + request.Password) + "|" + request.LoginId;
                    HttpContext.Current.Response.Cookies["M"].Expires = System.DateTime.Now.AddDays(365);
                }
                else if (HttpContext.Current.Response.Cookies["M"] != null)
                {
                    // Without AutoLogin, an existing "M" cookie gets an expiry of now.
                    HttpContext.Current.Response.Cookies["M"].Expires = System.DateTime.Now;
                }

                return true;
            }
            return false;
        }

        public bool LoginManage(LoginRequest request)
        {
            request.Password = SecretHelper.MD5Encrypt(request.Password);

            User user = _database.Query<User>("select * from users where loginid=@loginid and password=@password", new { request.LoginId, request.Password }).FirstOrDefault();
            if (user != null)
            {
                // Matching credentials are not enough here. Any Type other than Admin or System,
                // including null, returns false before the login time is written or the session is
                // set.
                if (!new EnumUserType?[] { EnumUserType.Admin, EnumUserType.System }.Contains(user.Type))
                {
                    return false;
                }

                int userId = user.Id.Value;
                SetLastLoginTime(userId);
                Info info = new Info
                {
                    Id = user.Id,
                    LoginId = user.LoginId,
                    Type = user.Type
                };
                HttpContext.Current.Session["Info"] = info;

                if (user.Type == EnumUserType.System)
                {
                    IEnumerable<UserRole> userroles = Query(new UserRoleQuery { UserId = userId, PageSize = int.MaxValue });
                    info.Roles = Query(new RoleQuery
                    {
                        Ids = userroles.Select(x => x.RoleId).ToArray(),
                        PageSize = int.MaxValue
                    }).ToArray();
                    IEnumerable<RolePermission> rps = Query(new RolePermissionQuery
                    {
                        RoleIds = userroles.Select(x => x.RoleId).ToArray(),
                        PageSize = int.MaxValue
                    });
                    info.Permissions = Query(new PermissionQuery
                    {
                        Ids = rps.Select(x => x.PermissionId).ToArray(),
                        PageSize = int.MaxValue
                    }).Select(x => x.Code.ToLower()).ToArray();
                }

                //记住我
                if (request.AutoLogin)
                {
                    HttpContext.Current.Response.Cookies["M"].Value = SecretHelper.MD5Encrypt(user.LoginId + "~#$#~" + request.Password) + "|" + request.LoginId;
                    HttpContext.Current.Response.Cookies["M"].Expires = System.DateTime.Now.AddDays(365);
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
        /// Both timestamps come from the database server's getdate(), not from the web server's
        /// clock.
        /// </summary>
        public void SetLastLoginTime(int id)
        {
            _database.Execute("update users set LastLoginTime=getdate(),LastModifyTime=getdate() where id=@id"
        , new { id }
        );
        }
        #endregion


        #region 经验相关
        /// <summary>
        /// Returns null when no user has userId. Otherwise it writes an ExpRecord first, then
        /// stores the new Lv, Exp and TotalExp on the user and returns it.
        /// </summary>
        public User ExpAdd(int userId, EnumExpRecordType type, int exp)
        {
            UserQuery query = new UserQuery
            {
                Id = userId
            };
            User user = Query(query).FirstOrDefault();
            if (user == null)
            {
                return null;
            }

            int? lv = user.Lv;
            int? lastexp = user.Exp;
            int needExp = GetNeedExp(lv.Value);

            ExpRecord record = new ExpRecord
            {
                Exp = exp,
                Type = type,
                UserId = userId
            };
            _database.Insert(record);

            //经验加到当前经验上后，如果超过需要的经验，则升级，升级后计算是否还能继续升级
            lastexp = lastexp + exp;
            // Example: Lv 1, Exp 80, GetNeedExp(1) = 100 and exp 150 give a sum of 230. The loop
            // moves to Lv 2 with 130 left. If GetNeedExp(2) = 120, it moves to Lv 3 with 10 left,
            // and stops once 10 is below GetNeedExp(3). Each level gained costs one threshold
            // query. If user.Exp is null, the sum stays null, the comparison is false and no level
            // is gained.
            while (lastexp >= needExp)
            {
                lv = lv + 1;
                lastexp = lastexp - needExp;
                needExp = GetNeedExp(lv.Value);
                if (lastexp < needExp)
                {
                    break;
                }
            }

            user.Lv = lv;
            user.Exp = lastexp;
            user.TotalExp = user.TotalExp + exp;
            _database.Update(user, ignoreNullValues: false);
            return user;
        }

        public IEnumerable<ExpRecord> Query(ExpRecordQuery query)
        {
            return _database.Query<ExpRecord>(query);
        }

        /// <summary>
        /// The threshold comes from the LVEXPS row for lv; a level with no row falls back to 10000.
        /// </summary>
        public int GetNeedExp(int lv)
        {
            LvExp item = _database.Query<LvExp>("select * from LVEXPS where LV=@lv", new { lv }).FirstOrDefault();
            if (item != null)
            {
                return item.Exp.Value;
            }
            return 10000;
        }
        #endregion
    }
}
