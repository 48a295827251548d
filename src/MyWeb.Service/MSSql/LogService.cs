/*
 * Writes log records, skipping items with no Type and discarding any exception from the insert so
 * logging failures never reach the caller.
 */
using MyWeb.Models.Database;
using SimpleSql;
using System;

namespace MyWeb.Service.MSSql
{
    public class LogService : ILogService
    {
        private readonly IDataProvider _database;
        public LogService(IDataProvider db)
        {
            _database = db;
        }

        public void Add(Log item)
        {
            try
            {
                if (item.Type!=null)
                {
                    _database.Insert<Log>(item);
                }
            }
            catch
            {

            }
        }
    }
}
