/*
 * Reads WebConfig rows through IDataProvider, passing the query object through unchanged.
 * WebConfigCacheService calls it with PageSize int.MaxValue to load every row.
 */
using MyWeb.DAL;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL.MSSql
{
    public class WebConfigService : IWebConfigService
    {
        readonly IDataProvider _database;

        public WebConfigService(IDataProvider db)
        {
            _database = db;
        }


        #region 方法
        public IEnumerable<WebConfig> Query(WebConfigQuery query)
        {
            return _database.Query<WebConfig>(query);
        }
        #endregion
    }
}
