/*
 * Navigation entries are read and deleted through the injected data provider, and a NavQuery
 * object selects the rows for both operations.
 */
using MyWeb.DAL;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL.MSSql
{
    public class NavService : INavService
    {
        private readonly IDataProvider _database;
        public NavService(IDataProvider db)
        {
            _database = db;
        }

        public IEnumerable<Nav> Query(NavQuery query)
        {
            return _database.Query<Nav>(query);
        }

        public void Delete(NavQuery query)
        {
            _database.Delete<Nav>(query);
        }
    }
}
