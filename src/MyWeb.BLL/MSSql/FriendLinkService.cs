/*
 * Friend links are read and deleted through the injected data provider. In both cases a
 * FriendLinkQuery, passed unchanged, decides which rows are affected.
 */
using MyWeb.DAL;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL.MSSql
{
    public class FriendLinkService : IFriendLinkService
    {
        private readonly IDataProvider _database;
        public FriendLinkService(IDataProvider db)
        {
            _database = db;
        }

        public IEnumerable<FriendLink> Query(FriendLinkQuery query)
        {
            return _database.Query<FriendLink>(query);
        }

        public void Delete(FriendLinkQuery query)
        {
            _database.Delete<FriendLink>(query);
        }
    }
}
