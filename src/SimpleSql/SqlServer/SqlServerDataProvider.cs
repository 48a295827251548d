/*
 * Implements IDataProvider for SQL Server through SqlClient, turning object properties into
 * parameterized SQL and turning result rows back into objects. Public methods build SQL text and
 * SqlParameter lists from criteria objects, parameter objects or models. They then pass them to
 * one of three private executors: SqlQuery for readers, SqlExecute for non-queries and
 * SqlExecuteScalar for single values. Each executor opens and disposes its own connection unless
 * it is given a transaction, in which case it runs on that transaction's connection. SqlQuery
 * loads every row into a case-insensitive column dictionary, then builds an anonymous type through
 * a JSON round trip, a scalar through GetValue, or an entity through GetObject. Execution errors
 * are rethrown with the SQL text put in front of the original exception text.
 */
using Newtonsoft.Json;
using SimpleSql.Extensions;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace SimpleSql
{
    public class SqlServerDataProvider : IDataProvider
    {
        /// <summary>
        /// Opens a new connection from the "MSSQL" connection string on every call; whoever calls
        /// this owns the connection and must dispose it or hand it to a transaction.
        /// </summary>
        private IDbConnection GetDbConnection()
        {
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString);
            conn.Open();
            return conn;
        }
        /// <summary>
        /// Runs caller-written SQL. A sequence of SqlParameter is used as is; any other object has
        /// each public property turned into a parameter named "@" plus its column name. Null values
        /// and names in baseStringArr are skipped, so the SQL must not refer to them.
        /// </summary>
        public List<T> Query<T>(string sql, object param = null, IDbTransaction transaction = null)
        {
            if (param != null && param is IEnumerable<SqlParameter>)
            {
                return SqlQuery<T>(sql, (param as IEnumerable<SqlParameter>).ToArray(), transaction);
            }
            else
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                if (param != null)
                {
                    foreach (var item in param.GetType().GetProperties())
                    {
                        var value = item.GetValue(param);
                        var name = item.GetColumnName();
                        if (!baseStringArr.Contains(name) && value != null)
                        {
                            // Expands an array into an IN list: with Ids = {3, 5} and the text "Id
                            // IN @Ids", the SQL becomes "Id IN (@Ids0,@Ids1)" with @Ids0 = 3 and
                            // @Ids1 = 5.
                            if (value is Array)
                            {
                                Array array = value as Array;
                                StringBuilder sb = new StringBuilder();
                                sb.Append("(");
                                int i = 0;
                                int length = array.Length;
                                // An empty array makes the whole query return an empty list
                                // without touching the database, because "IN ()" would not be
                                // valid SQL.
                                if (length == 0)
                                {
                                    return new List<T>();
                                }
                                foreach (var _value in array)
                                {
                                    sb.Append("@" + name + i);
                                    if (i < length - 1)
                                    {
                                        sb.Append(",");
                                    }
                                    sqlParameters.Add(new SqlParameter("@" + name + i, _value));
                                    i++;
                                }
                                sb.Append(")");
                                // The word boundary keeps "@Ids" from matching inside a longer
                                // name such as "@IdsOld". Matching ignores case, so "@ids" in the
                                // text is rewritten too.
                                Regex rx = new Regex("@" + name + @"\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                sql = rx.Replace(sql, sb.ToString());
                            }
                            else
                            {
                                sqlParameters.Add(new SqlParameter("@" + name, value));
                            }
                        }
                    }
                }
                try
                {
                    return SqlQuery<T>(sql, sqlParameters.ToArray(), transaction);
                }
                catch (Exception ex)
                {
                    // The original exception is folded into the new message text after the SQL,
                    // not kept as InnerException; this wrap is used the same way by every public
                    // method below.
                    throw new Exception(sql + "\r\n" + ex);
                }
            }
        }
        /// <summary>
        /// Deletes the rows of T's table that match every condition built from the criteria
        /// object's properties, joined with AND. It uses the raw property names, not GetColumnName,
        /// and brackets only the IN column. Null properties and paging or ordering names are
        /// skipped.
        /// </summary>
        public void Delete<T>(Query query, IDbTransaction transaction = null)
        {
            var tableName = typeof(T).GetTableName();
            List<string> strings = new List<string>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            foreach (var pro in query.GetType().GetProperties())
            {
                var value = pro.GetValue(query);
                var name = pro.Name;
                if (!baseStringArr.Contains(name) && value != null)
                {
                    if (value is Array)
                    {
                        // The IN column is the singular of the property name, so a property Ids
                        // produces "[Id] IN (@Ids0,@Ids1)".
                        string s = ToSingular(name);
                        Array array = value as Array;
                        StringBuilder sb = new StringBuilder();
                        sb.Append("[" + s + "] IN (");
                        int i = 0;
                        int length = array.Length;
                        if (length == 0)
                        {
                            // An empty array returns without deleting anything, so an empty list
                            // never widens the delete.
                            return;
                        }
                        foreach (var item in array)
                        {
                            sb.Append("@" + name + i);
                            if (i < length - 1)
                            {
                                sb.Append(",");
                            }
                            parameters.Add(new SqlParameter("@" + name + i, item));
                            i++;
                        }
                        sb.Append(")");
                        strings.Add(sb.ToString());
                    }
                    else if (name.EndsWith("Contains"))
                    {
                        // Removes only the last "Contains": NameContains = "ab" gives "Name LIKE
                        // @NameContains" with the value "%ab%".
                        var s = name.Remove(name.LastIndexOf("Contains"), "Contains".Length);
                        strings.Add(s + " LIKE @" + name);
                        parameters.Add(new SqlParameter("@" + name, string.Format("%{0}%", value)));
                    }
                    else if (name.EndsWith("From"))
                    {
                        // Lower bound: CreateTimeFrom becomes "CreateTime >= @CreateTimeFrom". The
                        // suffix checks run in order, Contains first, then From, then To.
                        var s = name.Remove(name.LastIndexOf("From"), "From".Length);
                        strings.Add(s + " >= @" + name);
                        parameters.Add(new SqlParameter("@" + name, value));
                    }
                    else if (name.EndsWith("To"))
                    {
                        // Any name ending in "To" is read as an upper bound, so AmountTo gives
                        // "Amount <= @AmountTo".
                        var s = name.Remove(name.LastIndexOf("To"), "To".Length);
                        strings.Add(s + " <= @" + name);
                        parameters.Add(new SqlParameter("@" + name, value));
                    }
                    else
                    {
                        strings.Add(name + "=@" + name);
                        parameters.Add(new SqlParameter("@" + name, value));
                    }
                }
            }
            string sql = string.Empty;
            if (strings.Any())
            {
                sql = "DELETE FROM " + tableName + " WHERE " + string.Join(" AND ", strings.ToArray()) + " ";
            }
            else
            {
                // Refuses to run when no condition was built, so this method never issues a DELETE
                // without a WHERE.
                throw new Exception("没有删除条件");
            }
            try
            {
                SqlExecute(sql, parameters.ToArray(), transaction);
            }
            catch (Exception ex)
            {
                throw new Exception(sql + "\r\n" + ex);
            }
        }
        /// <summary>
        /// Inserts the model into T's table, leaving out the property named "Id" and every
        /// null-valued property, so the database supplies those columns. OUTPUT INSERTED.* returns
        /// the stored row, including any generated Id and defaults. Throws if the model is null or
        /// has no non-null property to insert.
        /// </summary>
        public void Insert<T>(T model, IDbTransaction transaction = null)
        {
            if (model == null)
            {
                throw new Exception("对象不能为空");
            }
            var tableName = typeof(T).GetTableName();
            List<string> strings = new List<string>();
            List<string> paramNames = new List<string>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            var t = model.GetType();
            foreach (var item in t.GetProperties())
            {
                var value = item.GetValue(model);
                var name = item.Name;
                if (name != "Id" && value != null)
                {
                    strings.Add(name ?? "");
                    paramNames.Add("@" + name);
                    parameters.Add(new SqlParameter("@" + name, value));
                }
            }
            if (!strings.Any() || !paramNames.Any())
            {
                throw new Exception("对象没有可用属性");
            }
            string sql = "INSERT INTO " + tableName + " (" + string.Join(",", strings.ToArray()) + ") OUTPUT INSERTED.* VALUES(" + string.Join(",", paramNames.ToArray()) + ")";
            try
            {
                // The inserted row is read back through SqlQuery<T>, and every property of the
                // result is copied onto the caller's model. A property with no matching column
                // gets the new instance's default.
                var m = SqlQuery<T>(sql, parameters.ToArray(), transaction).FirstOrDefault();
                if (m != null)
                {
                    Type type = m.GetType();
                    var props = type.GetProperties();
                    for (int i = 0; i < props.Length; i++)
                    {
                        props[i].SetValue(model, props[i].GetValue(m));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(sql + "\r\n" + ex);
            }
        }
        /// <summary>
        /// The returned transaction carries the newly opened connection; every call that receives
        /// it runs on that connection instead of opening its own.
        /// </summary>
        public IDbTransaction BeginTransaction()
        {
            return new SqlServerTransaction(GetDbConnection());
        }
        /// <summary>
        /// Runs a non-query and returns the affected row count. The param object is handled as in
        /// ExecuteScalar: a SqlParameter sequence passes straight through, anything else goes
        /// through GetParameters, which may rewrite the SQL.
        /// </summary>
        public int Execute(string sql, object param = null, IDbTransaction transaction = null)
        {
            SqlParameter[] parameters = null;
            if (param != null)
            {
                if (param is IEnumerable<SqlParameter>)
                {
                    parameters = (param as IEnumerable<SqlParameter>).ToArray();
                }
                else
                {
                    parameters = GetParameters(param, ref sql);
                }
            }
            return SqlExecute(sql, parameters, transaction);
        }
        private int SqlExecute(string sql, SqlParameter[] parameters, IDbTransaction transaction = null)
        {
            // With no transaction this opens its own connection and disposes it at the end. With a
            // transaction, conn is null, which a using block allows, and the command borrows
            // transaction.Connection, which stays open.
            using (IDbConnection conn = transaction == null ? GetDbConnection() : null)
            {
                using (SqlCommand cmd = new SqlCommand(sql, (conn ?? transaction.Connection) as SqlConnection))
                {
                    if (parameters != null && parameters.Any())
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    if (transaction != null)
                    {
                        // The command has to be enlisted explicitly; SqlClient will not run a
                        // command on a connection that has a pending transaction unless the
                        // command carries that transaction.
                        cmd.Transaction = SqlServerTransaction.GetSqlTransaction(transaction);
                    }
                    var n = cmd.ExecuteNonQuery();
                    // Detaches the parameters, because a SqlParameter can belong to only one
                    // command's collection at a time. This lets callers pass the same objects to
                    // another command.
                    cmd.Parameters.Clear();
                    return n;
                }
            }
        }
        /// <summary>
        /// Returns the first column of the first row converted to T, or default(T) when there are
        /// no rows or the value is NULL.
        /// </summary>
        public T ExecuteScalar<T>(string sql, object param = null, IDbTransaction transaction = null)
        {
            SqlParameter[] parameters = null;
            if (param != null)
            {
                if (param is IEnumerable<SqlParameter>)
                {
                    parameters = (param as IEnumerable<SqlParameter>).ToArray();
                }
                else
                {
                    parameters = GetParameters(param, ref sql);
                }
            }
            return SqlExecuteScalar<T>(sql, parameters, transaction);
        }
        private SqlParameter[] GetParameters(object param, ref string sql)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            foreach (var item in param.GetType().GetProperties())
            {
                var name = item.GetColumnName();
                if (!baseStringArr.Contains(name))
                {
                    var value = item.GetValue(param);
                    if (value != null)
                    {
                        if (value is Array)
                        {
                            Array array = value as Array;
                            int i = 0;
                            foreach (var _value in array)
                            {
                                sqlParameters.Add(new SqlParameter("@" + name + i, _value));
                                i++;
                            }
                            sql = new Regex("@" + name + @"\b", RegexOptions.IgnoreCase).Replace(sql, "(" + string.Join(",", Enumerable.Range(0, i).Select(x => "@" + name + x)) + ")");
                        }
                        else
                        {
                            sqlParameters.Add(new SqlParameter("@" + name, value));
                        }
                    }
                }
            }
            return sqlParameters.ToArray();
        }
        private T SqlExecuteScalar<T>(string sql, SqlParameter[] parameters = null, IDbTransaction transaction = null)
        {
            // Connection handling follows SqlExecute: use a private connection when there is no
            // transaction, otherwise the transaction's open one.
            using (IDbConnection conn = transaction == null ? GetDbConnection() : null)
            {
                using (SqlCommand cmd = new SqlCommand(sql, (conn ?? transaction.Connection) as SqlConnection))
                {
                    if (parameters != null && parameters.Any())
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    if (transaction != null)
                    {
                        cmd.Transaction = SqlServerTransaction.GetSqlTransaction(transaction);
                    }
                    var val = cmd.ExecuteScalar();
                    // ExecuteScalar yields null when there are no rows and DBNull when the first
                    // column is NULL; both become default(T), for example 0 for int.
                    if (val == null || val is DBNull)
                    {
                        return default(T);
                    }
                    else
                    {
                        // This is an unboxing cast, so T must match the column's runtime type
                        // exactly: a bigint value read as int throws InvalidCastException.
                        var t = (T)val;
                        cmd.Parameters.Clear();
                        return t;
                    }
                }
            }
        }
        /// <summary>
        /// Reads the time from the database server's clock with getdate(), not from the local
        /// machine. This lets callers stamp values consistently with server-side GETDATE()
        /// defaults.
        /// </summary>
        public DateTime CurrentTime(IDbTransaction transaction = null)
        {
            using (IDbConnection conn = transaction == null ? GetDbConnection() : null)
            {
                using (SqlCommand cmd = new SqlCommand("select getdate()", (conn ?? transaction.Connection) as SqlConnection))
                {
                    if (transaction != null)
                    {
                        cmd.Transaction = SqlServerTransaction.GetSqlTransaction(transaction);
                    }
                    return (DateTime)cmd.ExecuteScalar();
                }
            }
        }
        private bool IsDateTime(Type t)
        {
            // Matches both DateTime and DateTime?, so the string-parsing paths below apply to
            // either.
            return t.Equals(typeof(DateTime)) || t.Equals(typeof(DateTime?));
        }
        private bool IsNullableEnum(Type t)
        {
            Type u = Nullable.GetUnderlyingType(t);
            return (u != null) && u.IsEnum;
        }
        private bool IsAnonymousType(Type type)
        {
            // Anonymous types are recognised by their generated type name, which contains all
            // three markers; an ordinary class whose name lacks any of them is not treated as
            // anonymous.
            string name = type.Name;
            return name.Contains("<>") && name.Contains("__") && name.Contains("AnonymousType");
        }
        private bool IsClass(Type type)
        {
            // Every reference type except string counts as a nested object for ReadToDictionary.
            return type != typeof(string) && type.IsClass;
        }
        /// <summary>
        /// Builds a nested dictionary shaped like the anonymous type so Json.NET can construct it.
        /// A class-typed property recurses, and its path is added to pInfos. A leaf looks up the
        /// dotted path plus its column name, so in new { User = new { Name = "" } } the leaf reads
        /// the row column "User.Name". Columns missing from the row are left out, and DBNull
        /// becomes null.
        /// </summary>
        private Dictionary<string, object> ReadToDictionary(Dictionary<string, object> dic, Type type, List<PropertyInfo> pInfos = null)
        {
            // Keys ignore case, in the same way as the row dictionary built in SqlQuery.
            Dictionary<string, object> keyValuePairs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in type.GetProperties())
            {
                if (IsClass(item.PropertyType))
                {
                    List<PropertyInfo> nestedPInfos = new List<PropertyInfo>();
                    if (pInfos != null)
                    {
                        nestedPInfos.AddRange(pInfos);
                    }
                    nestedPInfos.Add(item);
                    keyValuePairs.Add(item.Name, ReadToDictionary(dic, item.PropertyType, nestedPInfos));
                }
                else
                {
                    var key = (pInfos == null ? string.Empty : string.Join(".", pInfos.Select(x => x.Name)) + ".") + item.GetColumnName();
                    if (dic.ContainsKey(key))
                    {
                        if (IsNullableEnum(item.PropertyType))
                        {
                            // A nullable enum is parsed from the value's text, so both a stored
                            // number "2" and a member name work. NULL gives null.
                            keyValuePairs.Add(item.GetColumnName(), dic[key] is DBNull ? null : Enum.Parse(Nullable.GetUnderlyingType(item.PropertyType), dic[key].ToString()));
                        }
                        else if (IsDateTime(item.PropertyType))
                        {
                            var value = dic[key];
                            if (value is DBNull)
                            {
                                keyValuePairs.Add(item.GetColumnName(), null);
                            }
                            else
                            {
                                if (value.GetType().Equals(typeof(string)))
                                {
                                    // A DateTime stored as text is parsed; text that cannot be
                                    // parsed becomes null instead of throwing.
                                    if (DateTime.TryParse(value.ToString(), out DateTime d))
                                    {
                                        keyValuePairs.Add(item.GetColumnName(), d);
                                    }
                                    else
                                    {
                                        keyValuePairs.Add(item.GetColumnName(), null);
                                    }
                                }
                                else
                                {
                                    keyValuePairs.Add(item.GetColumnName(), dic[key] is DBNull ? null : dic[key]);
                                }
                            }
                        }
                        else
                        {
                            keyValuePairs.Add(item.GetColumnName(), dic[key] is DBNull ? null : dic[key]);
                        }
                    }
                }
            }
            return keyValuePairs;
        }
        /// <summary>
        /// Converts a single-column result to a scalar T using the dictionary's first entry, which
        /// is the first column read.
        /// </summary>
        private T GetValue<T>(Dictionary<string, object> dic, Type type)
        {
            object val = dic.FirstOrDefault().Value;
            // A Guid read as text is parsed first; the DBNull check in this condition keeps NULL
            // from reaching Guid.Parse.
            if (type == typeof(Guid) && val != DBNull.Value)
            {
                val = Guid.Parse(val.ToString());
            }
            if (val == DBNull.Value)
            {
                return default(T);
            }
            if (type.IsEnum)
            {
                // Enums are parsed from trimmed text, so both " 2 " and a member name convert.
                return (T)Enum.Parse(type, val == null ? "" : val.ToString().Trim());
            }
            // Converts to the underlying type of a Nullable, so a long value 5 with T = int?
            // becomes the int 5 and then boxes to int?.
            return (T)Convert.ChangeType(val, GetUnderType(type));
        }
        /// <summary>
        /// Creates T through its parameterless constructor and sets only the properties whose
        /// column name appears in the row; the others keep their defaults. Apart from the enum and
        /// DateTime cases, values are assigned as read, so each column's type must fit its property
        /// or SetValue throws.
        /// </summary>
        private T GetObject<T>(Dictionary<string, object> dic, Type type)
        {
            T t = (T)Activator.CreateInstance(type);
            foreach (var item in type.GetProperties().Where(x => dic.ContainsKey(x.GetColumnName())))
            {
                if (IsNullableEnum(item.PropertyType))
                {
                    item.SetValue(t, dic[item.GetColumnName()] is DBNull ? null : Enum.Parse(Nullable.GetUnderlyingType(item.PropertyType), dic[item.GetColumnName()].ToString()));
                }
                else if (IsDateTime(item.PropertyType))
                {
                    var value = dic[item.GetColumnName()];
                    if (value is DBNull)
                    {
                        item.SetValue(t, null);
                    }
                    else
                    {
                        if (value.GetType().Equals(typeof(string)))
                        {
                            // A DateTime column that arrives as text is parsed, and unparseable
                            // text is stored as null.
                            if (DateTime.TryParse(value.ToString(), out DateTime d))
                            {
                                item.SetValue(t, d);
                            }
                            else
                            {
                                item.SetValue(t, null);
                            }
                        }
                        else
                        {
                            item.SetValue(t, dic[item.GetColumnName()] is DBNull ? null : dic[item.GetColumnName()]);
                        }
                    }
                }
                else
                {
                    item.SetValue(t, dic[item.GetColumnName()] is DBNull ? null : dic[item.GetColumnName()]);
                }
            }
            return t;
        }
        /// <summary>
        /// Runs a reader and maps each row by the kind of T. Anonymous types go through
        /// ReadToDictionary and JSON. Value types, string and byte[] use only the first column
        /// through GetValue. Everything else goes through GetObject.
        /// </summary>
        private List<T> SqlQuery<T>(string sql, SqlParameter[] parameters = null, IDbTransaction transaction = null)
        {
            Type type = typeof(T);
            using (IDbConnection conn = transaction == null ? GetDbConnection() : null)
            {
                using (SqlCommand cmd = new SqlCommand(sql, (conn ?? transaction.Connection) as SqlConnection))
                {
                    if (parameters != null && parameters.Any())
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    if (transaction != null)
                    {
                        cmd.Transaction = SqlServerTransaction.GetSqlTransaction(transaction);
                    }
                    var reader = cmd.ExecuteReader();
                    List<T> list = new List<T>();
                    while (reader.Read())
                    {
                        // Column names are looked up ignoring case. A row with two columns of the
                        // same name, such as a join returning two Id columns, makes Add throw.
                        Dictionary<string, object> dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var name = reader.GetName(i);
                            dictionary.Add(name, reader.GetValue(i));
                        }
                        if (IsAnonymousType(type))
                        {
                            var values = ReadToDictionary(dictionary, type);
                            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            };
                            // Anonymous types have no settable properties, so they are serialized
                            // and deserialized to let Json.NET fill them through their
                            // constructor.
                            string json = JsonConvert.SerializeObject(values);
                            list.Add(JsonConvert.DeserializeObject<T>(json, jsonSerializerSettings));
                        }
                        else if (type.IsValueType || type == typeof(string) || type == typeof(byte[]))
                        {
                            list.Add(GetValue<T>(dictionary, type));
                        }
                        else
                        {
                            list.Add(GetObject<T>(dictionary, type));
                        }
                    }
                    // The reader is closed before the parameters are cleared and before the
                    // connection is disposed, which finishes reading while the connection is still
                    // open.
                    reader.Close();
                    cmd.Parameters.Clear();
                    return list;
                }
            }
        }
        private Type GetUnderType(Type oldType)
        {
            // Nullable.GetUnderlyingType returns null for a non-nullable type, so int? maps to int
            // and int stays int.
            Type newType = Nullable.GetUnderlyingType(oldType);
            return newType != null ? newType : oldType;
        }
        public List<T> Query<T>(Query query, IDbTransaction transaction = null)
        {
            // Returns every matching row with no paging; Count on the query is left untouched.
            return GetQuery<T>(query, false, transaction);
        }
        public List<T> PagedQuery<T>(Query query, IDbTransaction transaction = null)
        {
            // Sets query.Count to the total number of matches and returns only the page chosen by
            // the query's paging SQL.
            return GetQuery<T>(query, true, transaction);
        }
        /// <summary>
        /// Builds a SELECT over T's table with the same suffix rules as Delete, except that names
        /// come from GetColumnName and every column is bracketed. Conditions are joined with AND,
        /// and a COUNT query shares the same WHERE clause and parameters. An empty array returns an
        /// empty list without querying and without setting Count.
        /// </summary>
        private List<T> GetQuery<T>(Query query, bool paged, IDbTransaction transaction = null)
        {
            Type type = typeof(T);
            string tbName = type.GetTableName();
            List<string> strings = new List<string>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            foreach (var pro in query.GetType().GetProperties())
            {
                var value = pro.GetValue(query);
                var name = pro.GetColumnName();
                if (!baseStringArr.Contains(name) && value != null)
                {
                    if (value is Array)
                    {
                        string s = ToSingular(name);
                        Array array = value as Array;
                        StringBuilder sb = new StringBuilder();
                        sb.Append("[" + s + "] IN (");
                        int i = 0;
                        int length = array.Length;
                        if (length == 0)
                        {
                            return new List<T>();
                        }
                        foreach (var item in array)
                        {
                            sb.Append("@" + name + i);
                            if (i < length - 1)
                            {
                                sb.Append(",");
                            }
                            parameters.Add(new SqlParameter("@" + name + i, item));
                            i++;
                        }
                        sb.Append(")");
                        strings.Add(sb.ToString());
                    }
                    else if (name.EndsWith("Contains"))
                    {
                        var s = name.Remove(name.LastIndexOf("Contains"), "Contains".Length);
                        strings.Add("[" + s + "] LIKE @" + name);
                        parameters.Add(new SqlParameter("@" + name, string.Format("%{0}%", value)));
                    }
                    else if (name.EndsWith("From"))
                    {
                        var s = name.Remove(name.LastIndexOf("From"), "From".Length);
                        strings.Add("[" + s + "] >= @" + name);
                        parameters.Add(new SqlParameter("@" + name, value));
                    }
                    else if (name.EndsWith("To"))
                    {
                        var s = name.Remove(name.LastIndexOf("To"), "To".Length);
                        strings.Add("[" + s + "] <= @" + name);
                        parameters.Add(new SqlParameter("@" + name, value));
                    }
                    else
                    {
                        strings.Add("[" + name + "]=@" + name);
                        parameters.Add(new SqlParameter("@" + name, value));
                    }
                }
            }
            // Selects each property of T by its column name, so every property must map to a real
            // column: properties Id and Name give "[Id],[Name]".
            string cols = string.Join(",", new string[] { string.Join(",", type.GetProperties().Select(x => "[" + x.GetColumnName() + "]").ToArray()) });
            string sq = "SELECT " + cols + " FROM [" + tbName + "]";
            string cq = "SELECT COUNT(1) FROM [" + tbName + "]";
            if (strings.Any())
            {
                sq = sq + " WHERE " + string.Join(" AND ", strings.ToArray());
                cq = cq + " WHERE " + string.Join(" AND ", strings.ToArray());
            }
            // The ORDER BY comes after the WHERE clause, and in paged mode the paging clause comes
            // after the ORDER BY.
            sq = sq + " " + query.GetOrderBySql();
            try
            {
                if (paged)
                {
                    // The count runs before the page query using the same SqlParameter objects;
                    // this works only because SqlExecuteScalar clears them from its command once
                    // the count comes back.
                    query.Count = SqlExecuteScalar<int>(cq, parameters.ToArray(), transaction);
                    sq = sq + " " + query.GetPagedSql();
                }
                return SqlQuery<T>(sq, parameters.ToArray(), transaction);
            }
            catch (Exception ex)
            {
                throw new Exception(sq + "\r\n" + ex);
            }
        }

        public int Update<T>(T model, object filters = null, bool ignoreNullPropertiesstring = false, IDbTransaction transaction = null)
        {
            if (model == null)
            {
                throw new Exception("对象不能为空");
            }
            var tableName = typeof(T).GetTableName();
            List<string> strings = new List<string>();
            List<string> whereSql = new List<string>();
            bool updateTime = false;
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (filters != null)
            {
                foreach (var item in filters.GetType().GetProperties())
                {
                    var value = item.GetValue(filters);
                    var name = item.Name;
                    if (value != null)
                    {
                        whereSql.Add(name + "=@p" + name);
                        parameters.Add(new SqlParameter("@p" + name, value));
                    }
                    else
                    {
                        throw new Exception("更新条件不能为空");
                    }
                }
            }
            foreach (var item in model.GetType().GetProperties())
            {
                var name = item.Name;
                var value = item.GetValue(model);
                // LastModifyTime is never bound from the model; if the property exists, the SET
                // clause gets ",LastModifyTime=GETDATE()" so the server's clock is used.
                if (name == "LastModifyTime")
                {
                    updateTime = true;
                    continue;
                }
                // The Id check comes before the null-skip below, so a null Id throws even when
                // null properties are being ignored.
                if (name == "Id" && filters == null)
                {
                    if (value != null)
                    {
                        whereSql.Add(name + "=@p" + name);
                        parameters.Add(new SqlParameter("@p" + name, value));
                    }
                    else
                    {
                        throw new Exception("更新条件不能为空");
                    }
                }
                // When ignoring nulls, null properties keep their stored values; otherwise they
                // are sent as DBNull and overwrite the column with NULL.
                if (ignoreNullPropertiesstring && value == null)
                {
                    continue;
                }
                // Id is never written, whether or not filters were given.
                if (name != "Id")
                {
                    strings.Add(name + "=@" + name);
                    parameters.Add(new SqlParameter("@" + name, value ?? DBNull.Value));
                }
            }
            if (!strings.Any())
            {
                throw new Exception("没有需要更新的字段");
            }
            if (!whereSql.Any())
            {
                throw new Exception("更新条件不能为空");
            }
            // Example: model { Id = 7, Name = "a", Remark = null, LastModifyTime } with no filters
            // and no null-skip gives "UPDATE T SET
            // Name=@Name,Remark=@Remark,LastModifyTime=GETDATE() WHERE Id=@pId".
            string sql = "UPDATE " + tableName + " SET " + string.Join(",", strings) + (updateTime ? ",LastModifyTime=GETDATE()" : string.Empty) + " WHERE " + string.Join(" AND ", whereSql.ToArray());
            try
            {
                return SqlExecute(sql, parameters.ToArray(), transaction);
            }
            catch (Exception ex)
            {
                throw new Exception(sql + "\r\n" + ex);
            }
        }
        /// <summary>
        /// 单数
        /// </summary>
        public string ToSingular(string word)
        {
            // Tries four case-sensitive rules in order, and the first match wins: "Categories"
            // becomes "Category", "Keys" becomes "Key", "Boxes" becomes "Box", and "Ids" becomes
            // "Id". "Status" stays unchanged because "u" before the final "s" is excluded, and
            // uppercase words such as "IDS" are not matched.
            Regex plural1 = new Regex("(?<keep>[^aeiou])ies$");
            Regex plural2 = new Regex("(?<keep>[aeiou]y)s$");
            Regex plural3 = new Regex("(?<keep>[sxzh])es$");
            Regex plural4 = new Regex("(?<keep>[^sxzhyu])s$");

            if (plural1.IsMatch(word))
                return plural1.Replace(word, "${keep}y");
            else if (plural2.IsMatch(word))
                return plural2.Replace(word, "${keep}");
            else if (plural3.IsMatch(word))
                return plural3.Replace(word, "${keep}");
            else if (plural4.IsMatch(word))
                return plural4.Replace(word, "${keep}");

            // A word that matches no rule, or an empty word, comes back unchanged.
            return word;
        }
        /// <summary>
        /// 复数
        /// </summary>
        public string ToPlural(string word)
        {
            // Rules are tried in order, and the first match wins: "Category" becomes "Categories",
            // "Key" becomes "Keys", "Box" becomes "Boxes", and "User" becomes "Users". A lone "y"
            // and an empty word come back unchanged because every rule needs a suitable character
            // there.
            Regex plural1 = new Regex("(?<keep>[^aeiou])y$");
            Regex plural2 = new Regex("(?<keep>[aeiou]y)$");
            Regex plural3 = new Regex("(?<keep>[sxzh])$");
            Regex plural4 = new Regex("(?<keep>[^sxzhy])$");

            if (plural1.IsMatch(word))
                return plural1.Replace(word, "${keep}ies");
            else if (plural2.IsMatch(word))
                return plural2.Replace(word, "${keep}s");
            else if (plural3.IsMatch(word))
                return plural3.Replace(word, "${keep}es");
            else if (plural4.IsMatch(word))
                return plural4.Replace(word, "${keep}s");

            return word;
        }

        /// <summary>
        /// 根据主键获取实体
        /// </summary>
        public T QueryById<T>(int? id)
        {
            // A null id returns default(T) without querying. Otherwise the query runs on its own
            // connection outside any transaction, and only the first matching row is returned.
            if (id != null)
            {
                var tableName = typeof(T).GetTableName();
                // SELECT * returns every column, and GetObject then fills only the properties
                // whose column names match.
                var sql = "SELECT * FROM " + tableName + " WHERE ID = @id";
                return SqlQuery<T>(sql, new SqlParameter[] { new SqlParameter("@id", id) }).FirstOrDefault();
            }
            return default(T);
        }
        /// <summary>
        /// 根据主键集合获取实体集合
        /// </summary>
        public List<T> QueryByIds<T>(int?[] ids)
        {
            if (ids != null)
            {
                // Null ids are dropped before building the list; if none remain, an empty list is
                // returned without querying.
                ids = ids.Where(x => x != null).ToArray();
                if (ids.Any())
                {
                    var tableName = typeof(T).GetTableName();
                    // The ids are int values written straight into the IN list: {1, null, 3} gives
                    // "ID IN (1,3)". The rows come back in whatever order the database returns
                    // them.
                    var sql = "SELECT * FROM " + tableName + " WHERE ID IN (" + string.Join(",", ids) + ")";
                    return SqlQuery<T>(sql).ToList();
                }
                else
                {
                    return new List<T>();
                }
            }
            else
            {
                return new List<T>();
            }
        }

        /// <summary>
        /// Property names reserved for paging and ordering. Query, GetParameters, Delete and
        /// GetQuery never turn them into conditions or parameters, and Contains compares them
        /// case-sensitively.
        /// </summary>
        private string[] baseStringArr = new string[] { "Page", "PageSize", "PageCount", "Take", "Skip", "Count", "OrderBy", "OrderDirection" };
    }
}
