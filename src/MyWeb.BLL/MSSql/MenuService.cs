/*
 * Menu lookup: the MenuQuery goes straight to the injected data provider, and its results are
 * returned without further processing.
 */
using MyWeb.DAL;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL.MSSql
{
    public class MenuService : IMenuService
    {
        private readonly IDataProvider _database;
        public MenuService(IDataProvider db)
        {
            _database = db;
        }

        public IEnumerable<Menu> Query(MenuQuery query)
        {
            return _database.Query<Menu>(query);
        }
    }
}
