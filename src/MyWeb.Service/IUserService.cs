/*
 * Contract for login, roles with their permissions, user-role links, experience points and site
 * totals. The Create and Delete overloads are told apart by argument type, such as Role, UserRole
 * or a query object.
 */
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.Service
{
    public interface IUserService
    {
        bool Login(LoginRequest request);
        void SetLastLoginTime(int id);
        bool LoginManage(LoginRequest request);
        IEnumerable<User> QueryUsers(params int[] ids);
        void Create(Role item, int?[] permissionIds);

        void Update(Role item, int?[] permissionIds);


        void Create(params UserRole[] items);
        void Delete(RoleQuery query);

        void Delete(UserRoleQuery query);

        void Delete(RolePermissionQuery query);

        User ExpAdd(int userId, EnumExpRecordType type, int exp);

        int GetNeedExp(int lv);

        TotalInfo GetTotalInfo();
    }
}
