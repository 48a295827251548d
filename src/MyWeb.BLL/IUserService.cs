/*
 * Declares the user-side contract. It covers two bool login checks, one plain and one for
 * management, and overloaded queries for users, roles, user-role links, permissions and experience
 * records. It also covers role create and update with permission id arrays, user-role creation,
 * query-based deletes and experience-value handling.
 */
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL
{
    public interface IUserService
    {
        bool Login(LoginRequest request);

        void SetLastLoginTime(int id);

        bool LoginManage(LoginRequest request);

        IEnumerable<User> Query(UserQuery query);

        /// <summary>
        /// Because of params, callers may pass ids one by one or as one array.
        /// </summary>
        IEnumerable<User> QueryUsers(params int[] ids);

        IEnumerable<Role> Query(RoleQuery query);

        IEnumerable<UserRole> Query(UserRoleQuery query);

        IEnumerable<RolePermission> Query(RolePermissionQuery query);

        IEnumerable<Permission> Query(PermissionQuery query);

        IEnumerable<ExpRecord> Query(ExpRecordQuery query);

        /// <summary>
        /// The permissionIds elements are nullable ints, so an array may hold null entries; Update
        /// takes the same shape.
        /// </summary>
        void Create(Role item, int?[] permissionIds);

        void Update(Role item, int?[] permissionIds);

        void Create(params UserRole[] items);

        void Delete(RoleQuery query);

        void Delete(UserRoleQuery query);

        void Delete(RolePermissionQuery query);
        /// <summary>
        /// 增加经验值
        /// </summary>
        /// <param name="type">记录类型</param>
        /// <param name="exp">经验增量</param>
        User ExpAdd(int userId, EnumExpRecordType type, int exp);

        /// <summary>
        /// Maps an integer level to an integer experience figure, alongside ExpAdd, which returns a
        /// User.
        /// </summary>
        int GetNeedExp(int lv);
    }
}
