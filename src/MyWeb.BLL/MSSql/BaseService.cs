using MyWeb.DAL;
using System;
using System.Data;

namespace MyWeb.BLL.MSSql
{
    public class BaseService : IBaseService
    {
        private readonly IDataProvider _database;
        public BaseService(IDataProvider db)
        {
            _database = db;
        }

        /// <summary>
        /// 创建
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <param name="tableName"></param>
        /// <param name="transaction"></param>
        public void Create<T>(T model, string tableName = null, IDbTransaction transaction = null)
        {
            // With no tableName, the provider chooses the table. With no transaction, the insert
            // runs on its own.
            _database.Insert(model, tableName, transaction);
        }

        /// <summary>
        /// 获取当前时间
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public DateTime GetCurrentTime(IDbTransaction transaction = null)
        {
            // The time is read through the data provider and takes the same transaction, so
            // callers can stamp rows from one clock.
            return _database.CurrentTime(transaction);
        }

        /// <summary>
        /// 更新 
        /// </summary>
        /// <param name="model"></param>
        /// <param name="filters"></param>
        /// <param name="ignoreNullPropertiesstring"></param>
        /// <param name="tableName"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int Update(object model, object filters = null, bool ignoreNullPropertiesstring = false, string tableName = null, IDbTransaction transaction = null)
        {
            // The provider's return value is passed back as is. ignoreNullPropertiesstring is
            // forwarded without change.
            return _database.Update(model, filters, ignoreNullPropertiesstring, tableName, transaction);
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <param name="transaction"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="commandType"></param>
        /// <returns></returns>
        public int Excute(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            // Values should go in param rather than into the sql text. Leaving commandTimeout and
            // commandType null leaves them to the provider.
            return _database.Execute(sql, param, transaction, commandTimeout, commandType);
        }
    }
}
