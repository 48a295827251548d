/*
 * Declares the data-access contract: typed insert, update, delete and queries driven by Query
 * objects, raw SQL with parameter objects, and paging. Most members take an optional
 * IDbTransaction, so several calls can share a transaction started with BeginTransaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SimpleSql
{
    public interface IDataProvider
    {
        IDbTransaction BeginTransaction();

        DateTime CurrentTime(IDbTransaction transaction = null);

        int Execute(string sql, object param = null, IDbTransaction transaction = null);

        /// <summary>
        /// Paged结果集
        /// </summary>
        List<T> PagedQuery<T>(Query query, IDbTransaction transaction = null);

        /// <summary>
        /// 在支持更新的情况下才允许更新，一般更新修改mod请使用事务支持，
        /// 防止更新字段而修改，如名称，创建日期？
        /// </summary>
        int Update<T>(T model, object filters = null, bool ignoreNullPropertiesstring = false, IDbTransaction transaction = null);

        /// <summary>
        /// Delete picks its rows through a Query rather than a model, unlike Insert and Update.
        /// </summary>
        void Delete<T>(Query query, IDbTransaction transaction = null);

        void Insert<T>(T model, IDbTransaction transaction = null);

        /// <summary>
        /// 无分页结果集
        /// </summary>
        List<T> Query<T>(Query query, IDbTransaction transaction = null);

        /// <summary>
        /// sql query
        /// </summary>
        List<T> Query<T>(string sql, object param = null, IDbTransaction transaction = null);

        /// <summary>
        /// 查询返回一个值
        /// </summary>
        T ExecuteScalar<T>(string sql, object param = null, IDbTransaction transaction = null);
        /// <summary>
        /// 带参查询
        /// </summary>
        T QueryById<T>(int? id);

        /// <summary>
        /// The ids are nullable, matching QueryById's int? parameter.
        /// </summary>
        List<T> QueryByIds<T>(int?[] ids);
    }
}
