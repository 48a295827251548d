using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace MyWeb.BLL
{
    /// <summary>
    /// 内容表（Contents）的业务逻辑
    /// </summary>
    public class Contents
    {
        private static SqlConnection GetConnection()
        {
            return new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
        }

        /// <summary>
        /// A null or blank filter adds no WHERE clause; any other text is appended as given.
        /// </summary>
        private static string Where(string where)
        {
            return string.IsNullOrWhiteSpace(where) ? string.Empty : " WHERE " + where;
        }

        /// <summary>
        /// 记录数
        /// </summary>
        public int GetCount(string where)
        {
            using (var conn = GetConnection())
            using (var cmd = new SqlCommand("SELECT COUNT(1) FROM Contents" + Where(where), conn))
            {
                conn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// 分页列表，pageIndex从0开始
        /// </summary>
        public DataSet GetPageList(int pageSize, int pageIndex, string where, string orderBy)
        {
            // pageIndex is zero-based: pageSize 4 with pageIndex 2 skips 8 rows and returns rows
            // 9–12. OFFSET/FETCH needs an ORDER BY, so orderBy must not be empty.
            var sql = string.Format("SELECT * FROM Contents{0} ORDER BY {1} OFFSET {2} ROWS FETCH NEXT {3} ROWS ONLY",
                Where(where), orderBy, pageIndex * pageSize, pageSize);
            var ds = new DataSet();
            using (var conn = GetConnection())
            using (var adapter = new SqlDataAdapter(sql, conn))
            {
                // Fill opens and closes the connection itself, so no explicit Open is needed here.
                adapter.Fill(ds);
            }
            return ds;
        }

        /// <summary>
        /// 一条记录
        /// </summary>
        public Model.Contents GetModel(int id)
        {
            using (var conn = GetConnection())
            using (var cmd = new SqlCommand("SELECT * FROM Contents WHERE Id=@Id", conn))
            {
                cmd.Parameters.AddWithValue("@Id", id);
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    // An id with no row returns null rather than an empty model.
                    if (!reader.Read())
                    {
                        return null;
                    }
                    var model = new Model.Contents();
                    // Every public property of Model.Contents needs a column of the same name, or
                    // GetOrdinal throws. DBNull becomes null.
                    foreach (var property in typeof(Model.Contents).GetProperties())
                    {
                        var ordinal = reader.GetOrdinal(property.Name);
                        property.SetValue(model, reader.IsDBNull(ordinal) ? null : reader.GetValue(ordinal), null);
                    }
                    return model;
                }
            }
        }
    }
}
