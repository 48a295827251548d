/*
 * Builds SQL Server text for paging. ToPagedSql turns a Query's ordering and Skip/Take into an
 * ORDER BY ... OFFSET ... FETCH suffix that is appended to a select. GetCount counts the rows a
 * select would return by wrapping it as a derived table, and callers run it on the unpaged SQL
 * before appending the suffix.
 */
using Dapper;
using MyWeb.Models;
using System.Data;
using System.Linq;

namespace MyWeb.DAL
{
    public static class SqlExtensions
    {
        /// <summary>
        /// Default alias for the derived table in GetCount, because SQL Server requires a derived
        /// table to be named.
        /// </summary>
        private const string TempTableName = "_ttn_";

        #region Function

        /// <summary>
        /// 转化为分页SQL
        /// </summary>
        /// <param name="query">查询条件</param>
        public static string ToPagedSql(this Query query)
        {
            // An ORDER BY is always produced because OFFSET ... FETCH only works after one; e.g.
            // an empty OrderBy with Skip 20 and Take 10 gives " order by id desc offset 20 rows
            // fetch next 10 rows only".
            var sql = string.Empty;

            //拼接为 order by xxx 或者 order by xxx desc
            if (!string.IsNullOrEmpty(query.OrderBy))
            {
                if (query.OrderBy.Contains(","))
                {
                    var orderBys = query.OrderBy.Split(',').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                    if (orderBys.Any())
                    {
                        // Every item gets the same direction; e.g. OrderBy "A,,B" drops the blank
                        // piece, passes A and B through GetOrderByItem, joins them with commas and
                        // trims the trailing comma.
                        var orderbysql = orderBys.Aggregate(string.Empty, (current, orderBy) => current + SimpleSql.Extensions.SqlExtensions.GetOrderByItem(orderBy, query.OrderDirection == OrderDirection.Desc ? "desc" : string.Empty) + ",");
                        orderbysql = orderbysql.Trim(',');
                        sql += (" order by " + orderbysql);
                    }
                    else
                    {
                        // A value made only of commas or blanks falls back to the same default
                        // ordering as an empty OrderBy.
                        sql += (" order by id desc");
                    }
                }
                else
                {
                    sql += (" order by " + SimpleSql.Extensions.SqlExtensions.GetOrderByItem(query.OrderBy, query.OrderDirection == OrderDirection.Desc ? "desc" : string.Empty));
                }
            }
            else
            {
                sql += (" order by id desc");
            }

            //拼接为 offset 10 rows fetch next 15 rows only
            sql += string.Format(" offset {0} rows fetch next {1} rows only", query.Skip, query.Take);

            return sql;
        }
        /// <summary>
        /// 通过包裹子查询获取count大小
        /// </summary>
        /// <param name="asTableName">子查询的名称</param>
        public static int GetCount(this IDbConnection connection, string sql, object param = null, IDbTransaction transaction = null, string asTableName = TempTableName)
        {
            if (string.IsNullOrWhiteSpace(asTableName))
                asTableName = TempTableName;
            // E.g. "select * from A" becomes " select count(*) from (select * from A) _ttn_", so
            // the given SQL must be valid as a derived table.
            sql = " select count(*) from (" + sql + ") " + asTableName;
            return connection.ExecuteScalar<int>(sql, param, transaction);
        }
        #endregion
    }
}
