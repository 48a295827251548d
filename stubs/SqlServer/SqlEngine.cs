/*
 * Runs T-SQL batches on one SQLite connection. Execute passes each statement from
 * Translator.Translate to Run, which binds named parameters, reads each value as long, double,
 * string, byte array or null, and records the row count. SetKind then gives each column one Kind,
 * taken from its declared type or else from its values, and converts the column's values to fit
 * it. SQLite errors become a SqlFault whose SQL Server error number is picked from the message
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStub
{
    // The column types sent to the client (INTN 4/8, BITN, DATETIMEN, FLTN, NVARCHAR(max), VARBINARY(max)).
    public enum Kind
    {
        Int,
        BigInt,
        Bit,
        DateTime,
        Float,
        NVarChar,
        VarBinary
    }

    public sealed class Column
    {
        public string Name;
        public Kind Kind;
    }

    // One statement's outcome: a row set (Columns != null) and/or a row count (Count >= 0).
    public sealed class Result
    {
        public Column[] Columns;
        public List<object[]> Rows = new List<object[]>();
        public long Count = -1;
        public bool IsSelect;
    }

    public sealed class SqlFault : Exception
    {
        public readonly int Number;

        public SqlFault(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    // One SQLite connection (one per client connection) running translated T-SQL.
    public sealed class SqlEngine : IDisposable
    {
        static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK"
        };
        /// <summary>
        /// Columns declared decimal, numeric or money are sent as 8-byte float, date and time as
        /// datetime, and smallint or tinyint as 4-byte int. Clients therefore read double, DateTime
        /// and int values where SQL Server would send decimal, date, time, short or byte values.
        /// </summary>
        static readonly (string, Kind)[] DeclaredKinds =
        {
            ("bigint", Kind.BigInt), ("int", Kind.Int), ("bit", Kind.Bit), ("bool", Kind.Bit), ("date", Kind.DateTime), ("time", Kind.DateTime),
            ("float", Kind.Float), ("real", Kind.Float), ("double", Kind.Float), ("decimal", Kind.Float), ("numeric", Kind.Float), ("money", Kind.Float),
            ("binary", Kind.VarBinary), ("blob", Kind.VarBinary), ("image", Kind.VarBinary)
        };
        static readonly Regex BitAlias = new Regex(@"\bAS\s+bit\s*\)\s*(?:END\s+)?AS\s+(?:\[([^\]]+)\]|(\w+))", RegexOptions.IgnoreCase);
        static readonly Regex DateTimeText = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$");
        public static bool Trace = Environment.GetEnvironmentVariable("SQLSERVER_STUB_TRACE") == "1";

        readonly SqliteConnection connection;
        readonly sqlite3 db;

        public SqlEngine(string path)
        {
            connection = new SqliteConnection("Data Source=" + path + ";Pooling=False");
            connection.Open();
            db = connection.Handle;
            raw.sqlite3_busy_timeout(db, 30000);
            try
            {
                Run("PRAGMA journal_mode=WAL", null);
            }
            catch (SqlFault)
            {
                // another connection is switching it at the same moment: it ends up WAL either way
            }
        }

        public bool InTransaction
        {
            get
            {
                return raw.sqlite3_get_autocommit(db) == 0;
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        public static string FormatDate(DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        // Runs a T-SQL batch; each statement's result goes to sink. Throws SqlFault at the first failing statement.
        public void Execute(string tsql, IDictionary<string, object> parameters, Action<Result> sink)
        {
            foreach (string sql in Translator.Translate(tsql))
            {
                Result result = Run(sql, parameters);
                if (result != null)
                {
                    sink(result);
                }
            }
        }

        public void Begin()
        {
            // BEGIN IMMEDIATE takes SQLite's write lock at once, so a second connection's begin or
            // write waits up to the 30-second busy timeout and then fails as 1205. In SQL Server,
            // BEGIN TRANSACTION takes no lock by itself.
            Run("BEGIN IMMEDIATE", null);
        }

        public void Commit()
        {
            Run("COMMIT", null);
        }

        public void Rollback()
        {
            if (InTransaction)
            {
                Run("ROLLBACK", null);
            }
        }

        Result Run(string sql, IDictionary<string, object> parameters)
        {
            if (Trace)
            {
                Console.WriteLine("sql: " + sql);
            }
            if (raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt stmt, out string tail) != raw.SQLITE_OK)
            {
                throw Fault();
            }
            // A translated piece that still holds a second statement is refused with 102. SQL
            // Server runs consecutive statements even when no ';' separates them.
            if (!string.IsNullOrWhiteSpace(tail))
            {
                stmt?.Dispose();
                throw new SqlFault(102, "Incorrect syntax near '" + tail.Trim() + "': separate the statements with ';'.");
            }
            if (stmt == null)
            {
                return null;
            }
            using (stmt)
            {
                int count = raw.sqlite3_bind_parameter_count(stmt);
                for (int i = 1; i <= count; i++)
                {
                    string name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
                    object value = null;
                    if (name != null && parameters != null)
                    {
                        parameters.TryGetValue(name, out value);
                    }
                    Bind(stmt, i, value);
                }
                int columns = raw.sqlite3_column_count(stmt);
                var result = new Result();
                var declared = new string[columns];
                if (columns > 0)
                {
                    result.Columns = new Column[columns];
                    for (int i = 0; i < columns; i++)
                    {
                        result.Columns[i] = new Column { Name = raw.sqlite3_column_name(stmt, i).utf8_to_string() ?? "" };
                        declared[i] = raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
                    }
                }
                int rc;
                while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
                {
                    var row = new object[columns];
                    for (int i = 0; i < columns; i++)
                    {
                        switch (raw.sqlite3_column_type(stmt, i))
                        {
                            case raw.SQLITE_INTEGER:
                                row[i] = raw.sqlite3_column_int64(stmt, i);
                                break;
                            case raw.SQLITE_FLOAT:
                                row[i] = raw.sqlite3_column_double(stmt, i);
                                break;
                            case raw.SQLITE_TEXT:
                                row[i] = raw.sqlite3_column_text(stmt, i).utf8_to_string();
                                break;
                            case raw.SQLITE_BLOB:
                                row[i] = raw.sqlite3_column_blob(stmt, i).ToArray();
                                break;
                        }
                    }
                    result.Rows.Add(row);
                }
                if (rc != raw.SQLITE_DONE)
                {
                    throw Fault();
                }
                bool dml = raw.sqlite3_stmt_readonly(stmt) == 0 && Regex.IsMatch(sql, @"^\s*(INSERT|UPDATE|DELETE|REPLACE)\b", RegexOptions.IgnoreCase);
                result.IsSelect = !dml;
                if (dml)
                {
                    result.Count = raw.sqlite3_changes(db);
                }
                else if (columns > 0)
                {
                    result.Count = result.Rows.Count;
                }
                if (columns > 0)
                {
                    // CAST(... AS bit) AS [x] (EF's Any(), flags) has no declared type: remember it by its alias
                    var bits = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (Match m in BitAlias.Matches(sql))
                    {
                        bits.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
                    }
                    for (int i = 0; i < columns; i++)
                    {
                        string name = result.Columns[i].Name;
                        SetKind(result, i, declared[i] ?? (bits.Contains(name) ? "bit" : ReturningType(sql, name)));
                    }
                }
                return result;
            }
        }

        void Bind(sqlite3_stmt stmt, int index, object value)
        {
            switch (value)
            {
                case null:
                    raw.sqlite3_bind_null(stmt, index);
                    break;
                case bool b:
                    raw.sqlite3_bind_int64(stmt, index, b ? 1 : 0);
                    break;
                case long l:
                    raw.sqlite3_bind_int64(stmt, index, l);
                    break;
                case double d:
                    raw.sqlite3_bind_double(stmt, index, d);
                    break;
                case DateTime dt:
                    raw.sqlite3_bind_text(stmt, index, FormatDate(dt));
                    break;
                case byte[] bytes:
                    raw.sqlite3_bind_blob(stmt, index, bytes);
                    break;
                default:
                    raw.sqlite3_bind_text(stmt, index, System.Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
            }
        }

        // RETURNING columns carry no declared type: take it from the table being written.
        string ReturningType(string sql, string column)
        {
            Match m = Regex.Match(sql, @"^\s*(?:INSERT\s+INTO|UPDATE|DELETE\s+FROM)\s+(\[[^\]]+\]|""[^""]+""|\w+)", RegexOptions.IgnoreCase);
            if (!m.Success || !Regex.IsMatch(sql, @"\bRETURNING\b", RegexOptions.IgnoreCase))
            {
                return null;
            }
            string table = m.Groups[1].Value.Trim('[', ']', '"').Replace("'", "''");
            if (raw.sqlite3_prepare_v2(db, "SELECT type FROM pragma_table_info('" + table + "') WHERE name = ?1 COLLATE NOCASE", out sqlite3_stmt stmt) != raw.SQLITE_OK)
            {
                return null;
            }
            using (stmt)
            {
                raw.sqlite3_bind_text(stmt, 1, column);
                return raw.sqlite3_step(stmt) == raw.SQLITE_ROW ? raw.sqlite3_column_text(stmt, 0).utf8_to_string() : null;
            }
        }

        // Picks the column's type from its declared type, or from its values when undeclared or when the values don't fit.
        static void SetKind(Result result, int index, string declared)
        {
            Kind? kind = FromDeclared(declared);
            if (kind == null || !TryConvertAll(result, index, kind.Value))
            {
                kind = FromValues(result, index);
                TryConvertAll(result, index, kind.Value);
            }
            result.Columns[index].Kind = kind.Value;
        }

        static Kind? FromDeclared(string declared)
        {
            if (string.IsNullOrEmpty(declared))
            {
                return null;
            }
            string d = declared.ToLowerInvariant();
            foreach (var (word, kind) in DeclaredKinds)
            {
                if (d.Contains(word))
                {
                    return kind;
                }
            }
            return Kind.NVarChar;
        }

        static Kind FromValues(Result result, int index)
        {
            bool text = false, dates = true, blob = false, real = false, integer = false, wide = false;
            foreach (object[] row in result.Rows)
            {
                switch (row[index])
                {
                    case string s:
                        text = true;
                        dates &= DateTimeText.IsMatch(s);
                        break;
                    case byte[]:
                        blob = true;
                        break;
                    case double:
                        real = true;
                        break;
                    case long l:
                        integer = true;
                        wide |= l < int.MinValue || l > int.MaxValue;
                        break;
                }
            }
            if (text)
            {
                return dates && !blob && !real && !integer ? Kind.DateTime : Kind.NVarChar;
            }
            if (blob)
            {
                return real || integer ? Kind.NVarChar : Kind.VarBinary;
            }
            if (real)
            {
                return Kind.Float;
            }
            if (integer)
            {
                return wide ? Kind.BigInt : Kind.Int;
            }
            return Kind.NVarChar;
        }

        static bool TryConvertAll(Result result, int index, Kind kind)
        {
            var converted = new object[result.Rows.Count];
            for (int r = 0; r < converted.Length; r++)
            {
                object value = result.Rows[r][index];
                if (value != null && (converted[r] = ToKind(value, kind)) == null)
                {
                    return false;
                }
            }
            for (int r = 0; r < converted.Length; r++)
            {
                result.Rows[r][index] = converted[r];
            }
            return true;
        }

        // Converts a SQLite value to the CLR value of the TDS type, or null when it doesn't fit.
        static object ToKind(object value, Kind kind)
        {
            switch (kind)
            {
                case Kind.Int:
                    return value is long l && l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : null;
                case Kind.BigInt:
                    return value is long ? value : null;
                case Kind.Bit:
                    return value is long b ? (object)(b != 0) : null;
                case Kind.Float:
                    return value is long i ? (double)i : value is double ? value : null;
                case Kind.DateTime:
                    return value is string s && DateTime.TryParseExact(s.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt) ? (object)dt : null;
                case Kind.VarBinary:
                    return value as byte[];
                default:
                    return value is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes)
                        : value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        SqlFault Fault()
        {
            string message = raw.sqlite3_errmsg(db).utf8_to_string();
            // Messages outside these prefixes get 50000. A lock wait that runs out is reported as
            // 1205, the number SQL Server uses for a deadlock victim.
            int number = message.StartsWith("no such table") ? 208
                : message.StartsWith("no such column") ? 207
                : message.StartsWith("UNIQUE constraint") ? 2627
                : message.StartsWith("NOT NULL constraint") ? 515
                : message.StartsWith("no such function") ? 195
                : message.Contains("syntax error") ? 102
                : message.StartsWith("database is locked") ? 1205
                : message.Contains("no transaction is active") ? 3902
                : 50000;
            return new SqlFault(number, message);
        }
    }
}
