using System.Linq;

namespace SimpleSql.Extensions
{
    /// <summary>
    /// sql拼接的时候的拓展辅助
    /// </summary>
    public static class SqlExtensions
    {
        public static string GetPagedSql(this Query query)
        {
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
                    var arrayOrder = query.OrderBy.Split(',').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

                    if (arrayOrder.Any())
                    {
                        string resStr = arrayOrder.Aggregate(string.Empty, (current, orderBy) => current + ("[" + orderBy.Trim().Replace("]", "]]") + "] ") + (query.OrderDirection == OrderDirection.Desc ? "desc" : string.Empty) + ",");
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
                    orderStr += $" ORDER BY [{query.OrderBy.Replace("]", "]]")}] {(query.OrderDirection == OrderDirection.Desc ? "DESC" : string.Empty)}";
                }
            }
            else
            {
                orderStr += $" ORDER BY [id] DESC";
            }
            return orderStr;
        }

    }






}
