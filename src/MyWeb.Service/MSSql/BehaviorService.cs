/*
 * Records, removes and counts user behaviors attached to a referenced item, with every call going
 * directly to the injected IDataProvider.
 */
using MyWeb.Models.Database;
using SimpleSql;
using System;

namespace MyWeb.Service.MSSql
{
    public class BehaviorService : IBehaviorService
    {
        private readonly IDataProvider _database;
        public BehaviorService(IDataProvider db)
        {
            _database = db;
        }

        public void Create(Behavior item)
        {
            _database.Insert<Behavior>(item);
        }

        /// <summary>
        /// All four values go into the delete filter, so other users' behaviors of the same kind on
        /// the same item are kept.
        /// </summary>
        public void Delete(int referenceId, EnumBehaviorReferenceType referenceType, EnumBehaviorType type, int userId)
        {
            _database.Delete<Behavior>(new BehaviorQuery()
            {
                UserId = userId,
                ReferenceId = referenceId,
                ReferenceType = referenceType,
                Type = type
            });
        }

        /// <summary>
        /// Counts across all users for one reference and one behavior type.
        /// </summary>
        public int GetBehaviorCount(int referenceId, EnumBehaviorReferenceType referenceType, EnumBehaviorType type)
        {
            return _database.ExecuteScalar<int>("select count(1) from Behaviors where ReferenceId=@referenceId and ReferenceType=@referenceType and type=@type",
            new { referenceId, referenceType, type });
        }
    }
}
