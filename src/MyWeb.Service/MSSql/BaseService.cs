/*
 * Generic data-access facade that passes each call straight to the injected IDataProvider, so
 * other services can create, update, query and delete any model type through one interface. The
 * optional transaction argument is forwarded unchanged, so callers can group several calls in one
 * transaction they own. Query results are copied into lists before they are returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SimpleSql;

namespace MyWeb.Service.MSSql
{
    public class BaseService : IBaseService
    {
        private readonly IDataProvider _database;
        public BaseService(IDataProvider db)
        {
            _database = db;
        }
        public void Create<T>(T model, IDbTransaction transaction = null)
        {
            _database.Insert<T>(model, transaction);
        }
        public DateTime GetCurrentTime(IDbTransaction transaction = null)
        {
            return _database.CurrentTime(transaction);
        }

        /// <summary>
        /// Returns the provider's affected-row count. filters chooses the rows to update, and the
        /// boolean flag is forwarded to the provider as it is.
        /// </summary>
        public int Update<T>(T model, object filters = null, bool ignoreNullPropertiesstring = false, IDbTransaction transaction = null)
        {
            return _database.Update(model, filters, ignoreNullPropertiesstring, transaction);
        }

        public int Excute(string sql, object param = null, IDbTransaction transaction = null)
        {
            return _database.Execute(sql, param, transaction);
        }

        public T QueryById<T>(int? id)
        {
            return _database.QueryById<T>(id);
        }
        public List<T> QueryByIds<T>(int?[] ids)
        {
            return _database.QueryByIds<T>(ids);
        }

        public List<T> PagedQuery<T>(Query query)
        {
            return _database.PagedQuery<T>(query).ToList();
        }
        public List<T> Query<T>(Query query)
        {
            return _database.Query<T>(query).ToList();
        }

        public void Delete<T>(Query query, IDbTransaction transaction = null)
        {
            _database.Delete<T>(query, transaction);
        }
    }
}
