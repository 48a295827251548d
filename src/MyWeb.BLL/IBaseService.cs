/*
 * Declares shared data-access helpers: current time, generic insert, model-based update and raw
 * SQL execution. Each takes an optional IDbTransaction, so several calls can share one
 * transaction.
 */
using System;
using System.Data;

namespace MyWeb.BLL
{
    public interface IBaseService
    {
        DateTime GetCurrentTime(IDbTransaction transaction = null);

        void Create<T>(T model, string tableName = null, IDbTransaction transaction = null);

        /// <summary>
        /// Returns an int, and filters defaults to null.
        /// </summary>
        int Update(object model, object filters = null, bool ignoreNullPropertiesstring = false, string tableName = null, IDbTransaction transaction = null);

        int Excute(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null);

    }
}
