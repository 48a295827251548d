/*
 * Defines the user account tables and the role-based permission model. User holds login and
 * profile data plus level and experience counters. UserToken stores auto-login tokens with an
 * expiry time. ExpRecord logs each experience award, and LvExp gives the experience needed for
 * each level. Roles link to permissions through RolePermission and to users through UserRole, so a
 * user's permissions can be found by joining UserRole to RolePermission to Permission.
 */
using System;

namespace MyWeb.Models.Database
{
    /// <summary>
    /// 用户
    /// </summary>
    [SimpleSql.DBTable("Users")]
    public class User
    {
        public int? Id { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string LoginId { get; set; }

        /// <summary>
        /// 密码（MD5）
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string Portrait { get; set; }

        /// <summary>
        /// 用户类型
        /// </summary>
        public EnumUserType? Type { get; set; }

        /// <summary>
        /// 用户状态
        /// </summary>
        public EnumUserStatus? Status { get; set; }

        /// <summary>
        /// 等级
        /// </summary>
        public int? Lv { get; set; }

        /// <summary>
        /// 当前等级经验
        /// </summary>
        public int? Exp { get; set; }

        /// <summary>
        /// 总经验
        /// </summary>
        public int? TotalExp { get; set; }

        /// <summary>
        /// 注册IP
        /// </summary>
        public string RegIp { get; set; }

        /// <summary>
        /// 最后登录时间
        /// </summary>
        public DateTime? LastLoginTime { get; set; }

        public DateTime? CreateTime { get; set; }

        public DateTime? LastModifyTime { get; set; }
    }

    public class UserQuery : SimpleSql.Query
    {
        public string LoginId { get; set; }

        public string LoginIdContains { get; set; }

        /// <summary>
        /// The stored Password column holds an MD5 digest, so a value given here must be in the
        /// same MD5 form to equal it.
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// 自动登录令牌
    /// </summary>
    [SimpleSql.DBTable("UserTokens")]
    public class UserToken
    {
        public int? Id { get; set; }

        public int? UserId { get; set; }

        /// <summary>
        /// 令牌
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime? ExpirationTime { get; set; }
    }

    public class UserTokenQuery : SimpleSql.Query
    {
        public int? UserId { get; set; }

        /// <summary>
        /// UserTokenQuery has no expiry filter, so a row found by Token may already be past its
        /// ExpirationTime, and the caller has to compare that time itself.
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// 经验记录
    /// </summary>
    [SimpleSql.DBTable("ExpRecords")]
    public class ExpRecord
    {
        public int? Id { get; set; }

        public int? UserId { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public EnumExpRecordType? Type { get; set; }

        /// <summary>
        /// 经验值
        /// </summary>
        public int? Exp { get; set; }

        public DateTime? CreateTime { get; set; }
    }

    public class ExpRecordQuery : SimpleSql.Query
    {
        public int? UserId { get; set; }

        /// <summary>
        /// ExpRecordQuery has no date filter. Checking for a SignIn record on a given day means
        /// filtering by UserId and Type and then comparing CreateTime.
        /// </summary>
        public EnumExpRecordType? Type { get; set; }
    }

    /// <summary>
    /// 等级所需经验
    /// </summary>
    [SimpleSql.DBTable("LvExps")]
    public class LvExp
    {
        /// <summary>
        /// Read this with User. Exp counts experience within the current Lv, while TotalExp counts
        /// all experience. So a row with Lv 1 and Exp 100 is the amount needed to move from level 1
        /// to level 2.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// 等级
        /// </summary>
        public int? Lv { get; set; }

        /// <summary>
        /// 升级所需经验
        /// </summary>
        public int? Exp { get; set; }
    }

    /// <summary>
    /// 角色
    /// </summary>
    [SimpleSql.DBTable("Roles")]
    public class Role
    {
        public int? Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }

    public class RoleQuery : SimpleSql.Query
    {
    }

    /// <summary>
    /// 权限
    /// </summary>
    [SimpleSql.DBTable("Permissions")]
    public class Permission
    {
        public int? Id { get; set; }

        /// <summary>
        /// 权限代码
        /// </summary>
        public string Code { get; set; }
    }

    public class PermissionQuery : SimpleSql.Query
    {
    }

    /// <summary>
    /// 角色权限
    /// </summary>
    [SimpleSql.DBTable("RolePermissions")]
    public class RolePermission
    {
        public int? Id { get; set; }

        public int? RoleId { get; set; }

        public int? PermissionId { get; set; }
    }

    public class RolePermissionQuery : SimpleSql.Query
    {
        public int? RoleId { get; set; }

        /// <summary>
        /// RoleIds lets a single query fetch the permissions for all of a user's roles at once,
        /// alongside the single RoleId filter.
        /// </summary>
        public int?[] RoleIds { get; set; }
    }

    /// <summary>
    /// 用户角色
    /// </summary>
    [SimpleSql.DBTable("UserRoles")]
    public class UserRole
    {
        public int? Id { get; set; }

        public int? UserId { get; set; }

        public int? RoleId { get; set; }
    }

    /// <summary>
    /// Filter by UserId to list a user's roles, or by RoleId to list a role's members.
    /// </summary>
    public class UserRoleQuery : SimpleSql.Query
    {
        public int? UserId { get; set; }

        public int? RoleId { get; set; }
    }
}
