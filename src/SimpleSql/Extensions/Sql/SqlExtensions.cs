/*
 * Builds SQL Server paging and ORDER BY clauses from a Query; GetOrderBySql splits OrderBy on
 * commas and sends each item through GetOrderByItem, which brackets the column and picks its
 * direction.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace SimpleSql.Extensions
{
    /// <summary>
    /// sql拼接的时候的拓展辅助
    /// </summary>
    public static class SqlExtensions
    {
        public static string GetPagedSql(this Query query)
        {
            // OFFSET/FETCH is only valid after an ORDER BY, so this is appended after
            // GetOrderBySql's clause; Skip 20, Take 10 returns rows 21 to 30.
            return $" OFFSET {query.Skip} ROWS FETCH NEXT {query.Take} ROWS ONLY";//MssqlSERVER
        }


        //sqlserver  排序
        public static string GetOrderBySql(this Query query)
        {
            string orderStr = string.Empty;
            if (!string.IsNullOrEmpty(query.OrderBy))
            {
                if (query.OrderBy.Contains(","))//id desc ,name
                {
                    // Blank pieces, such as the one after the comma in "id desc,", are dropped; if
                    // every piece is blank, as in ",,", the [id] DESC default is used.
                    var arrayOrder = query.OrderBy.Split(',').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

                    if (arrayOrder.Any())
                    {
                        string resStr = arrayOrder.Aggregate(string.Empty, (current, orderBy) => current + GetOrderByItem(orderBy, query.OrderDirection == OrderDirection.Desc ? "desc" : string.Empty) + ",");
                        // Each item was followed by a comma, so the last one is trimmed off.
                        resStr = resStr.Trim(new[] { ',' });
                        orderStr += " ORDER BY " + resStr;
                    }
                    else
                    {
                        orderStr += $" ORDER BY [id] DESC";
                    }
                }
                else
                {
                    orderStr += " ORDER BY " + GetOrderByItem(query.OrderBy, query.OrderDirection == OrderDirection.Desc ? "DESC" : string.Empty);
                }
            }
            else
            {
                orderStr += $" ORDER BY [id] DESC";
            }
            return orderStr;
        }

        /// <summary>
        /// 排序项 [列名] 方向：列名后写了 asc 或 desc 的用所写方向，否则用 direction
        /// </summary>
        public static string GetOrderByItem(string orderBy, string direction)
        {
            // Group 1 lazily takes the name and group 2 an optional trailing asc or desc, so "
            // Name desc " gives "[Name] desc".
            var match = Regex.Match(orderBy, @"^\s*(.*?)(?:\s+(asc|desc))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Doubling ] keeps a name that contains ] inside the bracketed identifier.
            return "[" + match.Groups[1].Value.Replace("]", "]]") + "] " + (match.Groups[2].Success ? match.Groups[2].Value : direction);
        }

    }






}
