/*
 * Implements the data-access contract against SQL Server through Dapper, reading the "MSSQL"
 * connection string from the application configuration. Each operation either runs on the
 * connection of a supplied transaction, unwrapped with SqlServerTransaction.GetSqlTransaction, or
 * opens its own connection and disposes it when done. Delete, Insert, Update and the Query-based
 * select build their SQL by reflection over a model or Query object: the table name comes from a
 * DBTableAttribute unless one is passed in, and property names become column and parameter names
 * by naming convention. Paged selects first fill Query.Count from a count over the unpaged SQL,
 * then append the ORDER BY/OFFSET suffix.
 */
using Dapper;
using MyWeb.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using SqlServerTransaction = SimpleSql.SqlServerTransaction;

namespace MyWeb.DAL
{
    /// <summary>
    /// SqlServer 数据库提供接口
    /// </summary>
    public class SqlServerDataProvider : IDataProvider
    {
        /// <summary>
        /// 获取数据库链接
        /// </summary>
        private IDbConnection GetDbConnection()
        {
            // Opens a fresh connection on every call; the caller must dispose it or hand it to a
            // transaction object, as BeginTransaction does.
            var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            connection.Open();
            return connection;
        }

        public T[] Query<T>(string sql, object param = null, IDbTransaction transaction = null, bool buffered = true, int? commandTimeout = default(int?), CommandType? commandType = default(CommandType?))
        {
            // With a transaction, the command must run on that transaction's own connection and
            // carry the underlying SqlTransaction; otherwise a short-lived connection is used.
            if(transaction!=null)
                return transaction.Connection.Query<T>(sql, param, SqlServerTransaction.GetSqlTransaction(transaction), buffered, commandTimeout, commandType).ToArray();
            // ToArray drains the results inside the using block, which matters when buffered is
            // false because the rows are then read lazily from the still-open connection.
            using (var connection = GetDbConnection())
                return connection.Query<T>(sql, param, buffered: buffered, commandTimeout: commandTimeout, commandType: commandType).ToArray();
        }

        /// <summary>
        /// 按条件删除
        /// </summary>
        /// <typeparam name="T">删除实例类型</typeparam>
        /// <param name="query">删除条件</param>
        /// <param name="tableName">表名</param>
        /// <param name="transaction">事务对象</param>
        public void Delete<T>(Query query, string tableName = null, IDbTransaction transaction = null)
        {
            #region 获取表名，删除条件
            // The table name comes from DBTableAttribute on T, the static type, whereas Insert and
            // Update look at the runtime type of the model.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                var attr = typeof(T).GetCustomAttributes(typeof(DBTableAttribute)).FirstOrDefault();
                if (attr != null)
                {
                    tableName = ((DBTableAttribute)attr).Name;
                }
                else
                {
                    throw new Exception("表名不能为空");
                }
            }
            //查询条件
            var whereSql = new List<string>();
            //参数
            var parameters = new DynamicParameters();
            //特殊属性名，不作为查询条件
            var specialPropNames = new string[] { "Page", "PageSize", "PageCount", "Take", "Skip", "Count", "OrderBy", "OrderDirection" };
            //遍历属性，非空属性根据属性名拼接查询条件
            foreach (PropertyInfo pi in query.GetType().GetProperties())
            {
                // Paging and ordering properties are skipped; every other non-null property of the
                // Query's runtime type becomes one condition, and the conditions are joined with
                // AND.
                var piv = pi.GetValue(query);
                var name = pi.Name;
                if (!specialPropNames.Contains(name) && piv != null)
                {
                    // Ids is tested before the suffix rules and gives Id IN (1,2,3), with the
                    // values written into the SQL text rather than passed as parameters; null
                    // entries are dropped.
                    if (name == "Ids")
                    {
                        //Ids 对应 Id in (Ids) 语法
                        var ids = (piv as int?[]).Where(x => x.HasValue).ToArray();
                        // If Ids has no non-null values, the method returns without deleting
                        // anything and without an error, instead of deleting with the remaining
                        // conditions.
                        if (ids.Any())
                            whereSql.Add("Id IN (" + string.Join(",", ids) + ")");
                        else
                            return;
                    }
                    else if (name.EndsWith("Contains"))
                    {
                        //替换Contains为空得到字段名，对应模糊查询（xxx like xxx）
                        var colname = name.Remove(name.LastIndexOf("Contains"), "Contains".Length);
                        // Suffixes are checked in the order Contains, From, To, then plural array,
                        // so a name is handled by the first rule it matches; e.g. NameContains =
                        // "ab" yields Name LIKE @NameContains with the value %ab%.
                        whereSql.Add(colname + " LIKE @" + name);
                        parameters.Add("@" + name, string.Format("%{0}%", piv));
                    }
                    else if (name.EndsWith("From"))
                    {
                        //替换From为空得到字段名，对应大于等于（xxx>=@xxx）
                        var colname = name.Remove(name.LastIndexOf("From"), "From".Length);
                        // E.g. CreateTimeFrom yields CreateTime >= @CreateTimeFrom; since the name
                        // ends with the suffix, LastIndexOf removes exactly that ending.
                        whereSql.Add(colname + " >= @" + name);
                        parameters.Add("@" + name, piv);
                    }
                    else if (name.EndsWith("To"))
                    {
                        //替换To为空得到字段名，对应小于(xxx<=@xxx)
                        var colname = name.Remove(name.LastIndexOf("To"), "To".Length);
                        // Any property name ending in To is handled this way, e.g. PriceTo yields
                        // Price <= @PriceTo; the bound is inclusive.
                        whereSql.Add(colname + " <= @" + name);
                        parameters.Add("@" + name, piv);
                    }
                    else if (name.EndsWith("s") && piv is Array)
                    {
                        //以s结尾的数组对应in
                        var ids = (piv as int?[]).Where(x => x.HasValue).ToArray();
                        if (ids.Any())
                        {
                            // Removing the final s gives the column, e.g. TypeIds = {1, null, 3}
                            // yields TypeId in (1,3); an array with no non-null values ends the
                            // call without deleting, as with Ids.
                            var colname = name.Remove(name.LastIndexOf("s"), "s".Length);
                            whereSql.Add(colname + " in (" + string.Join(",", ids) + ")");
                        }
                        else
                            return;
                    }
                    else
                    {
                        //拼接为 xxx=xxx
                        whereSql.Add(name + "=@" + name);
                        // Any other non-null property becomes an equality test with a parameter of
                        // the same name.
                        parameters.Add("@" + name, piv);
                    }
                }
            }
            #endregion 获取表名，删除条件

            #region 拼接SQL，执行删除
            //SQL
            var sql = string.Empty;
            // A delete with no condition is refused with an exception, so a Query whose condition
            // properties are all null cannot clear a table.
            if (whereSql.Any())
            {
                sql = "DELETE FROM " + tableName + " WHERE " + string.Join(" AND ", whereSql.ToArray()) + " ";
            }
            else
            {
                throw new Exception("没有删除条件");
            }

            try
            {
                if(transaction!=null)
                    transaction.Connection.Execute(sql, parameters, SqlServerTransaction.GetSqlTransaction(transaction));
                else
                    using (var connection = GetDbConnection())
                        connection.Execute(sql, parameters);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is the SQL followed
                // by the original exception text, so callers do not see the original exception
                // type.
                throw new Exception(sql + "\r\n" + ex.ToString());
            }
            #endregion 拼接SQL，执行删除
        }

        /// <summary>
        /// 插入
        /// </summary>
        /// <typeparam name="T">插入实例类型</typeparam>
        /// <param name="model">实例</param>
        /// <param name="tableName">表名</param>
        /// <param name="transaction">事务对象</param>
        public void Insert<T>(T model, string tableName = null, IDbTransaction transaction = null)
        {
            #region 获取表名，列名
            if (model == null)
            {
                throw new Exception("对象不能为空");
            }

            if (string.IsNullOrWhiteSpace(tableName))
            {
                var attr = model.GetType().GetCustomAttributes(typeof(DBTableAttribute)).FirstOrDefault();
                if (attr != null)
                {
                    tableName = ((DBTableAttribute)attr).Name;
                }
                else
                {
                    throw new Exception("表名不能为空");
                }
            }

            //列名集合
            List<string> cols = new List<string>();
            //参数名集合
            List<string> pars = new List<string>();

            // Columns come from the model's non-null properties except Id, so Id is left to the
            // database and omitted columns get whatever the table supplies.
            Type type = model.GetType();
            foreach (PropertyInfo pi in type.GetProperties())
            {
                var piv = pi.GetValue(model);
                var name = pi.Name;
                if (name != "Id" && piv != null)
                {
                    cols.Add(name);
                    pars.Add("@" + name);
                }
            }

            // cols and pars always grow together, so this is reached exactly when no property
            // other than Id has a value.
            if (!cols.Any() || !pars.Any())
            {
                throw new Exception("对象没有可用属性");
            }
            #endregion

            #region 拼接SQL，执行插入
            // The model itself is the parameter object, so @Name is read from model.Name; OUTPUT
            // INSERTED.* makes the insert return the stored row, including a generated Id and
            // defaulted columns.
            var sql = "INSERT INTO " + tableName
                 + " (" + string.Join(",", cols.ToArray()) + ") "
                 + "OUTPUT INSERTED.* "
                 + "VALUES(" + string.Join(",", pars.ToArray()) + ")";
            try
            {
                T result;
                if (transaction != null)
                    result = transaction.Connection.Query<T>(sql, model, SqlServerTransaction.GetSqlTransaction(transaction)).FirstOrDefault();
                else
                    using (var connection = GetDbConnection())
                        result = connection.Query<T>(sql, model).FirstOrDefault();
                // Every property of the returned row object is copied back onto the model, so
                // afterwards the caller's instance carries the generated Id and database defaults;
                // a null result leaves the model unchanged.
                if (result != null)
                {
                    var resultType = result.GetType();
                    var properties = resultType.GetProperties();
                    for (int i = 0; i < properties.Length; i++)
                    {
                        properties[i].SetValue(model, properties[i].GetValue(result));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(sql + "\r\n" + ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// The opened connection is passed into the SqlServerTransaction and is not disposed here;
        /// the other methods reach it again through transaction.Connection, so the returned object
        /// must be passed to them.
        /// </summary>
        public IDbTransaction BeginTransaction()
        {
            var connection = GetDbConnection();
            return new SqlServerTransaction(connection);
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="param">参数。可以使用匿名对象（new{Id=2}）、实体类型</param>
        /// <returns>执行条数</returns>
        public int Execute(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = default(int?), CommandType? commandType = default(CommandType?))
        {
            // Same pattern of supplied transaction or own connection as the rest of the class; the
            // result is the affected-row count that Dapper reports.
            if (transaction != null)
            {
                return transaction.Connection.Execute(sql, param, SqlServerTransaction.GetSqlTransaction(transaction), commandTimeout, commandType);
            }
            else
            {
                using (var connection = GetDbConnection())
                {
                    return connection.Execute(sql, param, null, commandTimeout, commandType);
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row, converted to T.
        /// </summary>
        public T ExecuteScalar<T>(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = default(int?), CommandType? commandType = default(CommandType?))
        {
            if (transaction != null)
            {
                return transaction.Connection.ExecuteScalar<T>(sql, param, SqlServerTransaction.GetSqlTransaction(transaction), commandTimeout, commandType);
            }
            else
            {
                using (var connection = GetDbConnection())
                {
                    return connection.ExecuteScalar<T>(sql, param, null, commandTimeout, commandType);
                }
            }
        }

        /// <summary>
        /// 数据库当前时间
        /// </summary>
        public DateTime CurrentTime(IDbTransaction transaction = null)
        {
            // getdate() reads the database server's clock, so the value matches the GETDATE() used
            // by Update even if the web server's clock differs.
            if (transaction != null)
            {
                return transaction.Connection.ExecuteScalar<DateTime>("select getdate()", transaction: SqlServerTransaction.GetSqlTransaction(transaction));
            }
            else
            {
                using (var connection = GetDbConnection())
                {
                    return connection.ExecuteScalar<DateTime>("select getdate()", null);
                }
            }
        }
        /// <summary>
        /// 分页查询
        /// </summary>
        /// <typeparam name="T">查询实例类型</typeparam>
        /// <param name="sql">sql语句</param>
        /// <param name="query">查询条件</param>
        /// <param name="transaction">事务对象</param>
        /// <returns>查询结果</returns>
        public IEnumerable<T> PagedQuery<T>(string sql, Query query, IDbTransaction transaction = null)
        {
            // The Query object itself is the parameter object for both the count and the page, so
            // the SQL may reference its properties such as @Name; Count is set before paging so
            // the caller gets the total as well as the page.
            if (transaction != null)
            {
                query.Count = transaction.Connection.GetCount(sql, query, SqlServerTransaction.GetSqlTransaction(transaction));
                // The given sql should have no ORDER BY of its own, because GetCount wraps it as a
                // derived table and the appended suffix adds an ORDER BY after it.
                var pagedSql = sql + query.ToPagedSql();
                return transaction.Connection.Query<T>(pagedSql, query, SqlServerTransaction.GetSqlTransaction(transaction)).ToArray();
            }
            using (var connection = GetDbConnection())
            {
                query.Count = connection.GetCount(sql, query);
                var pagedSql = sql + query.ToPagedSql();
                // ToArray runs the page query before the connection is disposed.
                return connection.Query<T>(pagedSql, query).ToArray();
            }
        }
        /// <summary>
        /// 按条件查询
        /// </summary>
        /// <typeparam name="T">查询实例类型</typeparam>
        /// <param name="query">查询条件</param>
        /// <param name="tableName">表名</param>
        /// <param name="transaction">事务对象</param>
        /// <returns>满足查询条件的对象集合</returns>
        public IEnumerable<T> Query<T>(Query query = null, string tableName = null, IDbTransaction transaction = null)
        {
            #region 获取表名，查询条件
            // As in Delete, the table name comes from DBTableAttribute on T when none is passed.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                var attr = typeof(T).GetCustomAttributes(typeof(DBTableAttribute)).FirstOrDefault();
                if (attr != null)
                {
                    tableName = ((DBTableAttribute)attr).Name;
                }
                else
                {
                    throw new Exception("表名不能为空");
                }
            }

            //未指定查询条件时查询全部
            query = query ?? new Query { PageSize = int.MaxValue };
            //查询条件
            var whereSql = new List<string>();
            //参数
            var parameters = new DynamicParameters();
            //特殊属性名，不作为查询条件
            var specialPropNames = new string[] { "Page", "PageSize", "PageCount", "Take", "Skip", "Count", "OrderBy", "OrderDirection" };
            //遍历属性，非空属性根据属性名拼接查询条件
            foreach (PropertyInfo pi in query.GetType().GetProperties())
            {
                // Conditions follow the same naming rules as Delete, but an empty Ids or plural
                // array makes the method return an empty array at once, without querying and
                // without setting Count.
                var piv = pi.GetValue(query);
                var name = pi.Name;
                if (!specialPropNames.Contains(name) && piv != null)
                {
                    if (name == "Ids")
                    {
                        //Ids 对应 Id in (Ids) 语法
                        var ids = (piv as int?[]).Where(x => x.HasValue).ToArray();
                        if (ids.Any())
                            whereSql.Add("Id IN (" + string.Join(",", ids) + ")");
                        else
                            return new T[] { };
                    }
                    else if (name.EndsWith("Contains"))
                    {
                        //替换Contains为空得到字段名，对应模糊查询（xxx like xxx）
                        var colname = name.Remove(name.LastIndexOf("Contains"), "Contains".Length);
                        whereSql.Add(colname + " LIKE @" + name);
                        parameters.Add("@" + name, string.Format("%{0}%", piv));
                    }
                    else if (name.EndsWith("From"))
                    {
                        //替换From为空得到字段名，对应大于等于（xxx>=@xxx）
                        var colname = name.Remove(name.LastIndexOf("From"), "From".Length);
                        whereSql.Add(colname + " >= @" + name);
                        parameters.Add("@" + name, piv);
                    }
                    else if (name.EndsWith("To"))
                    {
                        //替换To为空得到字段名，对应小于(xxx<=@xxx)
                        var colname = name.Remove(name.LastIndexOf("To"), "To".Length);
                        whereSql.Add(colname + " <= @" + name);
                        parameters.Add("@" + name, piv);
                    }
                    else if (name.EndsWith("s") && piv is Array)
                    {
                        //以s结尾的数组对应in
                        var ids = (piv as int?[]).Where(x =>x.HasValue).ToArray();
                        if (ids.Any())
                        {
                            var colname = name.Remove(name.LastIndexOf("s"), "s".Length);
                            // These values are written as literal integers into the SQL text,
                            // while every other condition goes through parameters.
                            whereSql.Add(colname + " in (" + string.Join(",", ids) + ")");
                        }
                        else
                            return new T[] { };
                    }
                    else
                    {
                        //拼接为 xxx=xxx
                        whereSql.Add(name + "=@" + name);
                        parameters.Add("@" + name, piv);
                    }
                }
            }
            #endregion 获取表名，查询条件

            #region 拼接SQL，执行查询
            //SQL
            var sql = string.Empty;
            if (whereSql.Any())
            {
                // With no condition the select is unfiltered, unlike Delete, which refuses to run
                // without one.
                sql = "SELECT * FROM " + tableName + " WHERE " + string.Join(" AND ", whereSql.ToArray()) + " ";
            }
            else
            {
                sql = "SELECT * FROM " + tableName + " ";
            }

            try
            {
                if (transaction != null)
                {
                    // The count uses the same filter SQL and parameters as the page, so Count is
                    // the total of matching rows across all pages; e.g. 95 matches with Skip 90
                    // and Take 10 set Count to 95 and return 5 rows.
                    query.Count = transaction.Connection.GetCount(sql, parameters, SqlServerTransaction.GetSqlTransaction(transaction));
                    var pagedSql = sql + query.ToPagedSql();
                    return transaction.Connection.Query<T>(pagedSql, parameters, SqlServerTransaction.GetSqlTransaction(transaction)).ToArray();
                }
                else {
                    using (var connection = GetDbConnection())
                    {
                        query.Count = connection.GetCount(sql, parameters);
                        var pagedSql = sql + query.ToPagedSql();
                        return connection.Query<T>(pagedSql, parameters).ToArray();
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception(sql + "\r\n" + ex.ToString());
            }
            #endregion 拼接SQL，执行查询
        }

        /// <summary>
        /// 按条件更新
        /// </summary>
        /// <param name="model">更新对象。可以使用匿名对象（new{Id=2，Name="test"}）、实体类型。</param>
        /// <param name="filters">更新条件。可以使用匿名对象（new{Id=2}）、实体类型。
        /// 默认主键为过滤条件，不为空时更新条件包含主键
        /// </param>
        /// <param name="ignoreNullPropertiesstring">无视model中的空属性</param>
        /// <param name="tableName">表名，未指定的情况通过反射分析</param>
        /// <returns>更新条数</returns>
        public int Update(object model, object filters = null, bool ignoreNullPropertiesstring = false, string tableName = null, IDbTransaction transaction = null)
        {
            #region 获取表名，更新字段
            if (model == null)
            {
                throw new Exception("对象不能为空");
            }

            if (string.IsNullOrWhiteSpace(tableName))
            {
                var attr = model.GetType().GetCustomAttributes(typeof(DBTableAttribute)).FirstOrDefault();
                if (attr != null)
                {
                    tableName = ((DBTableAttribute)attr).Name;
                }
                else
                {
                    throw new Exception("表名不能为空");
                }
            }

            //更新包含修改时间
            bool hasLastModifyTime = false;

            //更新字段
            var setSql = new List<string>();
            //更新条件
            var whereSql = new List<string>();
            var parameters = new DynamicParameters();

            // Every filter property must be non-null because it becomes an equality test; filter
            // parameters get a p prefix so they cannot clash with SET parameters for the same
            // property, e.g. filtering and setting Name at once.
            if (filters != null)
            {
                foreach (PropertyInfo pi in filters.GetType().GetProperties())
                {
                    var piv = pi.GetValue(filters);
                    var name = pi.Name;
                    if (piv != null)
                    {
                        whereSql.Add((name + "=@p" + name));
                        parameters.Add(("p" + name), piv);
                    }
                    else
                    {
                        throw new Exception("更新条件不能为空");
                    }
                }
            }

            foreach (PropertyInfo pi in model.GetType().GetProperties())
            {
                var name = pi.Name;
                var piv = pi.GetValue(model);

                // LastModifyTime is never taken from the model; if the model has that property at
                // all, the SET list gets LastModifyTime=GETDATE() instead, whatever its value.
                if (name == "LastModifyTime")
                {
                    hasLastModifyTime = true;
                    continue;
                }

                // Without filters, Id is the key: it must be non-null and becomes Id=@pId; this
                // check comes before the null-skipping below, so a null Id throws even when nulls
                // are ignored.
                if (name == "Id" && filters == null)
                {
                    if (piv != null)
                    {
                        whereSql.Add(name + "=@p" + name);
                        parameters.Add("p" + name, piv);
                    }
                    else
                    {
                        throw new Exception("更新条件不能为空");
                    }
                }

                // When nulls are ignored, null properties are left out of SET and keep their
                // stored values; otherwise a null property writes NULL to its column.
                if (ignoreNullPropertiesstring && piv == null)
                {
                    continue;
                }

                // Id is never written, and when filters are given the model's Id is ignored
                // entirely.
                if (name != "Id")
                {
                    setSql.Add(name + "=@" + name);
                    parameters.Add(name, piv);
                }
            }

            // A model whose only properties are Id and LastModifyTime ends here, since the
            // GETDATE() assignment is not counted in setSql.
            if (!setSql.Any())
            {
                throw new Exception("没有需要更新的字段");
            }
            if (!whereSql.Any())
            {
                throw new Exception("更新条件不能为空");
            }
            #endregion 获取表名，更新字段

            #region 拼接SQL，执行更新
            // E.g. Update(new { Id = 2, Name = "test" }, tableName: "Users") builds UPDATE Users
            // SET Name=@Name WHERE Id=@pId; an anonymous model has no DBTableAttribute, so it
            // needs tableName.
            var sql = "UPDATE " + tableName
                     + " SET " + string.Join(",", setSql) + (hasLastModifyTime ? ",LastModifyTime=GETDATE()" : string.Empty)
                     + " WHERE " + string.Join(" AND ", whereSql.ToArray());
            try
            {
                // Returns the number of rows updated, so 0 means no row matched the conditions.
                if (transaction != null)
                {
                    return transaction.Connection.Execute(sql, parameters, SqlServerTransaction.GetSqlTransaction(transaction));
                }
                else
                {
                    using (var connection = GetDbConnection())
                    {
                        return connection.Execute(sql, parameters);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(sql + "\r\n" + ex.ToString());
            }
            #endregion 拼接SQL，执行更新
        }
    }
}
