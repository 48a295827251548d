/*
 * Declares the data-access contract the rest of the program calls: raw SQL execution, scalar and
 * typed queries, paged queries, and table-level insert, update, delete and filtered select driven
 * by a model or Query object. Every member takes an optional IDbTransaction, so a caller can get
 * one from BeginTransaction and pass it to several calls to make them share one connection and
 * transaction; without it each call stands alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MyWeb.Models;

namespace MyWeb.DAL
{
    public interface IDataProvider
    {
        DateTime CurrentTime(IDbTransaction transaction = null);
        IDbTransaction BeginTransaction();
        int Execute(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = default(int?), CommandType? commandType = default(CommandType?));

        IEnumerable<T> PagedQuery<T>(string sql, Query query, IDbTransaction transaction = null);

        int Update(object model, object filters = null, bool ignoreNullPropertiesstring = false, string tableName = null, IDbTransaction transaction = null);

        void Delete<T>(Query query, string tableName = null, IDbTransaction transaction = null);

        void Insert<T>(T model, string tableName = null, IDbTransaction transaction = null);
        IEnumerable<T> Query<T>(Query query = null, string tableName = null, IDbTransaction transaction = null);

        T[] Query<T>(string sql, object param = null, IDbTransaction transaction = null, bool buffered = true, int? commandTimeout = default(int?), CommandType? commandType = default(CommandType?));
        T ExecuteScalar<T>(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = default(int?), CommandType? commandType = default(CommandType?));
    }
}
