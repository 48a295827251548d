/*
 * Contract for user favorites: create or delete one user's favorite, remove all favorites of a
 * referenced item with ReferenceDelete, and count an item's favorites.
 */
using Common;
using MyWeb.Models.Database;
using SimpleSql;

namespace MyWeb.Service
{
    public interface IFavoriteService
    {
        void Delete(int id, int userId);
        void Delete(int referenceId, EnumFavoriteReferenceType referenceType, int userId);

        void ReferenceDelete(int referenceId, EnumFavoriteReferenceType referenceType);

        void Create(int referenceId, EnumFavoriteReferenceType referenceType, int userId);
        int GetFavoriteCount(int referenceId, EnumFavoriteReferenceType referenceType);
    }
}
