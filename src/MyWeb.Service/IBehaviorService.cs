/*
 * Contract for recording and removing a user's behaviors on a referenced item, and for counting
 * one behavior type for an item.
 */
using MyWeb.Models.Database;
using SimpleSql;

namespace MyWeb.Service
{
    public interface IBehaviorService
    {
        void Delete(int referenceId, EnumBehaviorReferenceType referenceType, EnumBehaviorType type, int userId);
        void Create(Behavior item);
        /// <summary>
        /// 查找referenceId的某个行为的数量
        /// </summary>
        int GetBehaviorCount(int referenceId, EnumBehaviorReferenceType referenceType, EnumBehaviorType type);
    }
}
