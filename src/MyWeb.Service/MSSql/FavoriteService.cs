/*
 * Manages users' favorites of referenced items: creating them, deleting them per user, flagging
 * them when the referenced item is deleted, and counting them per item.
 */
using MyWeb.Models.Database;
using SimpleSql;

namespace MyWeb.Service.MSSql
{
    public class FavoriteService : IFavoriteService
    {
        private readonly IDataProvider _database;
        public FavoriteService(IDataProvider db)
        {
            _database = db;
        }

        public void Create(int referenceId, EnumFavoriteReferenceType referenceType, int userId)
        {
            var favorite = new Favorite() { ReferenceId = referenceId, UserId = userId, ReferenceType = referenceType };
            _database.Insert(favorite);
        }

        /// <summary>
        /// The user id is part of the filter, so a favorite id that belongs to another user matches
        /// nothing.
        /// </summary>
        public void Delete(int id, int userId)
        {
            _database.Delete<Favorite>(new FavoriteQuery() { Id = id, UserId = userId });
        }

        public void ReferenceDelete(int referenceId, EnumFavoriteReferenceType referenceType)
        {
            // Rows are kept and only flagged with ReferenceIsDelete and a new modify time, so
            // existing favorites of a removed item are marked rather than removed.
            _database.Execute("update favorites set ReferenceIsDelete=1,lastmodifytime=getdate() where referenceId=@referenceId and referencetype=@referenceType",
            new { referenceId, referenceType });

        }

        public void Delete(int referenceId, EnumFavoriteReferenceType referenceType, int userId)
        {
            _database.Delete<Favorite>(new FavoriteQuery()
            {
                UserId = userId,
                ReferenceId = referenceId,
                ReferenceType = referenceType
            });
        }

        public int GetFavoriteCount(int referenceId, EnumFavoriteReferenceType referenceType)
        {
            // Counts every favorite row for the reference, including rows flagged by
            // ReferenceDelete.
            return _database.ExecuteScalar<int>("select count(1) from Favorites where ReferenceId=@referenceId and ReferenceType=@referenceType",
            new { referenceId, referenceType });
        }
    }
}
