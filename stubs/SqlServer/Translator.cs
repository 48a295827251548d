/*
 * Turns a T-SQL batch into a list of SQLite statements. Mask moves string literals into a list and
 * drops comments, Split cuts the batch into statements, and Rewrite applies the regex rewrites
 * before putting the literals back; statements that Rewrite turns into null are left out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    // Turns a T-SQL batch into SQLite statements. Only the constructs MyWeb (SimpleSql, Dapper, EF6) sends are handled.
    // String literals are masked as \x01<n>\x01 and comments dropped first, so the rewrites never touch text in quotes.
    public static class Translator
    {
        const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

        static readonly HashSet<string> SplitAfterValues = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "IF", "DECLARE" };
        static readonly HashSet<string> SplitInUpdate = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "DECLARE" };
        static readonly HashSet<string> SplitInSet = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "IF", "DECLARE", "CREATE", "DROP", "BEGIN", "COMMIT", "ROLLBACK" };

        static readonly (Regex, string)[] Simple =
        {
            (new Regex(@"\[dbo\]\s*\.\s*|\bdbo\.", Opts), ""),
            (new Regex(@"\bWITH\s*\(\s*NOLOCK\s*\)", Opts), ""),
            (new Regex(@"^INSERT\s+(?!INTO\b)", Opts), "INSERT INTO "),
            (new Regex(@"^DELETE\s+(?!FROM\b)", Opts), "DELETE FROM "),
            (new Regex(@"\[?\b(?:big)?int\b\]?\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(?:\s+NOT\s+NULL)?\s+PRIMARY\s+KEY(?:\s+(?:NON)?CLUSTERED)?", Opts), "INTEGER PRIMARY KEY AUTOINCREMENT"),
            (new Regex(@"\[?\b(?:big)?int\b\]?\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", Opts), "INTEGER"),
            (new Regex(@"\b(\w+\]?)\s*\(\s*max\s*\)", Opts), "$1"),
            (new Regex(@"\b(?:NON)?CLUSTERED\b|\b(?:TEXTIMAGE_)?ON\s+\[PRIMARY\]", Opts), ""),
            (new Regex(@"\bDEFAULT\s+((?:getdate|getutcdate|sysdatetime|newid)\s*\(\s*\))", Opts), "DEFAULT ($1)"),
            (new Regex(@"\b(?:getdate|sysdatetime)\s*\(\s*\)", Opts), Now),
            (new Regex(@"\bgetutcdate\s*\(\s*\)", Opts), "strftime('%Y-%m-%d %H:%M:%f','now')"),
            (new Regex(@"\bnewid\s*\(\s*\)", Opts), "lower(hex(randomblob(16)))"),
            (new Regex(@"\bscope_identity\s*\(\s*\)|@@IDENTITY\b", Opts), "last_insert_rowid()"),
            (new Regex(@"@@ROWCOUNT\b", Opts), "changes()"),
            (new Regex(@"\bISNULL\s*\(", Opts), "IFNULL("),
            (new Regex(@"\bLEN\s*\(", Opts), "LENGTH("),
        };

        static readonly Regex Output = new Regex(@"\s+OUTPUT\s+((?:INSERTED|DELETED)\.(?:\*|\[[^\]]+\]|\w+)(?:\s*,\s*(?:INSERTED|DELETED)\.(?:\*|\[[^\]]+\]|\w+))*)", Opts);
        static readonly Regex Top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(?:\(\s*([^()]+?)\s*\)|(\d+))", Opts);
        static readonly Regex Offset = new Regex(@"\bOFFSET\s+(\([^()]+\)|[@\w]+)\s+ROWS?(?:\s+FETCH\s+(?:NEXT|FIRST)\s+(\([^()]+\)|[@\w]+)\s+ROWS?\s+ONLY)?", Opts);
        static readonly Regex TextColumn = new Regex(@"(?<=[(,]\s*)((?:\[[^\]]+\]|\w+)\s+\[?(?:n?varchar|n?char|n?text|sysname)\b\]?(?:\s*\(\s*\d+\s*\))?)(?!\s+COLLATE)", Opts);
        static readonly Regex ServerProperty = new Regex("\\bserverproperty\\s*\\(\\s*\x01(\\d+)\x01\\s*\\)", Opts);
        static readonly Regex Literal = new Regex("\x01(\\d+)\x01");

        public static List<string> Translate(string tsql)
        {
            var literals = new List<string>();
            var result = new List<string>();
            foreach (string statement in Split(Mask(tsql, literals)))
            {
                string sql = Rewrite(statement.Trim(), literals);
                if (sql != null)
                {
                    result.Add(sql);
                }
            }
            return result;
        }

        // Replaces string literals by markers (the N prefix is dropped) and comments by a space.
        static string Mask(string s, List<string> literals)
        {
            var sb = new StringBuilder(s.Length);
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                char next = i + 1 < s.Length ? s[i + 1] : '\0';
                bool nPrefix = (c == 'N' || c == 'n') && next == '\'' && (i == 0 || !IsWordChar(s[i - 1]));
                if (c == '\'' || nPrefix)
                {
                    int start = nPrefix ? i + 1 : i;
                    int j = start + 1;
                    while (j < s.Length && !(s[j] == '\'' && (j + 1 >= s.Length || s[j + 1] != '\'')))
                    {
                        j += s[j] == '\'' ? 2 : 1;
                    }
                    j = Math.Min(j, s.Length - 1);
                    literals.Add(s.Substring(start, j - start + 1));
                    sb.Append('\x01').Append(literals.Count - 1).Append('\x01');
                    i = j + 1;
                }
                else if (c == '-' && next == '-')
                {
                    while (i < s.Length && s[i] != '\n')
                    {
                        i++;
                    }
                    sb.Append(' ');
                }
                else if (c == '/' && next == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                    sb.Append(' ');
                }
                else if (c == '[' || c == '"')
                {
                    int j = SkipQuoted(s, i);
                    sb.Append(s, i, j - i);
                    i = j;
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }
            return sb.ToString();
        }

        static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }

        // Returns the index after a [bracketed] or "quoted" identifier starting at i.
        static int SkipQuoted(string s, int i)
        {
            char close = s[i] == '[' ? ']' : '"';
            int j = i + 1;
            while (j < s.Length)
            {
                if (s[j] == close)
                {
                    if (j + 1 < s.Length && s[j + 1] == close)
                    {
                        j += 2;
                        continue;
                    }
                    return j + 1;
                }
                j++;
            }
            return s.Length;
        }

        // Splits on ';' and where T-SQL lets a statement start without one (EF's "INSERT ... VALUES (...) SELECT ...").
        static List<string> Split(string s)
        {
            var parts = new List<string>();
            int start = 0, depth = 0, i = 0;
            string first = null;
            bool sawValues = false;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '[' || c == '"')
                {
                    i = SkipQuoted(s, i);
                    continue;
                }
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth = Math.Max(0, depth - 1);
                }
                else if (c == ';' && depth == 0)
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                    first = null;
                    sawValues = false;
                }
                else if (char.IsLetter(c) && (i == 0 || !IsWordChar(s[i - 1])))
                {
                    int j = i;
                    while (j < s.Length && IsWordChar(s[j]))
                    {
                        j++;
                    }
                    string word = s.Substring(i, j - i).ToUpperInvariant();
                    if (depth == 0)
                    {
                        bool split = first == "INSERT" ? sawValues && SplitAfterValues.Contains(word)
                            : first == "UPDATE" || first == "DELETE" ? SplitInUpdate.Contains(word)
                            : first == "SET" && SplitInSet.Contains(word);
                        if (split)
                        {
                            parts.Add(s.Substring(start, i - start));
                            start = i;
                            first = null;
                            sawValues = false;
                        }
                        if (first == null)
                        {
                            first = word;
                        }
                        else if (word == "VALUES")
                        {
                            sawValues = true;
                        }
                    }
                    i = j;
                    continue;
                }
                i++;
            }
            parts.Add(s.Substring(start));
            return parts;
        }

        static string Rewrite(string s, List<string> literals)
        {
            if (s.Length == 0)
            {
                return null;
            }
            string first = Regex.Match(s, @"^\w+").Value.ToUpperInvariant();
            // SET options, variable assignments, USE and PRINT take effect in SQL Server; here
            // these statements are dropped and nothing runs for them.
            if (first == "SET" || first == "USE" || first == "GO" || first == "PRINT")
            {
                return null;
            }
            // SQL Server would test whether the database exists and run the IF body; here the
            // whole statement, body included, becomes SELECT 1.
            if (Regex.IsMatch(s, @"^IF\s+db_id\s*\(", Opts))
            {
                return "SELECT 1";
            }
            if (Regex.IsMatch(s, @"^BEGIN\s+TRAN(SACTION)?\b", Opts))
            {
                return "BEGIN IMMEDIATE";
            }
            if (Regex.IsMatch(s, @"^(COMMIT|ROLLBACK)(\s+(TRAN|TRANSACTION|WORK)\b.*)?$", Opts | RegexOptions.Singleline))
            {
                return first;
            }
            string returning = null;
            s = Output.Replace(s, m =>
            {
                returning = Regex.Replace(m.Groups[1].Value, @"\b(?:INSERTED|DELETED)\.", "", Opts);
                return "";
            });
            foreach (var (regex, replacement) in Simple)
            {
                s = regex.Replace(s, replacement);
            }
            if (first == "CREATE" && Regex.IsMatch(s, @"^CREATE\s+TABLE\b", Opts))
            {
                // SQL Server's default collation compares text without case
                s = TextColumn.Replace(s, "$1 COLLATE NOCASE");
            }
            s = RewriteTop(s);
            s = Offset.Replace(s, m => " LIMIT " + (m.Groups[2].Success ? m.Groups[2].Value : "-1") + " OFFSET " + m.Groups[1].Value);
            s = ReplaceCalls(s, "DATEDIFF", DateDiff);
            s = ReplaceCalls(s, "CONVERT", Convert);
            s = ServerProperty.Replace(s, m =>
            {
                // SQL Server reports the running instance's properties; here EngineEdition and
                // ProductVersion get fixed values and any other property name gives NULL.
                string name = literals[int.Parse(m.Groups[1].Value)].Trim('\'');
                return name.Equals("EngineEdition", StringComparison.OrdinalIgnoreCase) ? "3"
                    : name.Equals("ProductVersion", StringComparison.OrdinalIgnoreCase) ? "'11.0.2100.60'" : "NULL";
            });
            if (returning != null)
            {
                s += " RETURNING " + returning;
            }
            return Literal.Replace(s, m => literals[int.Parse(m.Groups[1].Value)]);
        }

        // SELECT TOP n ... -> SELECT ... LIMIT n, the LIMIT going at the end of the SELECT's own parenthesis level.
        static string RewriteTop(string s)
        {
            var matches = Top.Matches(s);
            for (int k = matches.Count - 1; k >= 0; k--)
            {
                Match m = matches[k];
                string count = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                int end = m.Index + m.Length, depth = 0;
                while (end < s.Length)
                {
                    char c = s[end];
                    if (c == '[' || c == '"')
                    {
                        end = SkipQuoted(s, end);
                        continue;
                    }
                    if (c == '(')
                    {
                        depth++;
                    }
                    else if (c == ')' && depth-- == 0)
                    {
                        break;
                    }
                    end++;
                }
                s = s.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + s.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd()
                    + " LIMIT " + count + s.Substring(end);
            }
            return s;
        }

        // Replaces every call NAME(args) by what make returns for its arguments (split on top-level commas).
        static string ReplaceCalls(string s, string name, Func<List<string>, string> make)
        {
            var regex = new Regex(@"\b" + name + @"\s*\(", Opts);
            int from = 0;
            Match m;
            while ((m = regex.Match(s, from)).Success)
            {
                var args = new List<string>();
                int depth = 0, argStart = m.Index + m.Length, i = argStart;
                for (; i < s.Length; i++)
                {
                    char c = s[i];
                    if (c == '(')
                    {
                        depth++;
                    }
                    else if (c == ')' && depth-- == 0)
                    {
                        break;
                    }
                    else if (c == ',' && depth == 0)
                    {
                        args.Add(s.Substring(argStart, i - argStart).Trim());
                        argStart = i + 1;
                    }
                }
                args.Add(s.Substring(argStart, Math.Min(i, s.Length) - argStart).Trim());
                string replacement = make(args);
                if (replacement == null)
                {
                    from = m.Index + m.Length;
                    continue;
                }
                s = s.Substring(0, m.Index) + replacement + s.Substring(Math.Min(i + 1, s.Length));
                from = m.Index + replacement.Length;
            }
            return s;
        }

        static string DateDiff(List<string> a)
        {
            if (a.Count != 3)
            {
                return null;
            }
            switch (a[0].ToLowerInvariant())
            {
                case "dd":
                case "d":
                case "day":
                    return "CAST(julianday(date(" + a[2] + ")) - julianday(date(" + a[1] + ")) AS INTEGER)";
                // Only day units are converted; for other dateparts, unlike SQL Server, the
                // DATEDIFF call is left as written.
                default:
                    return null;
            }
        }

        static string Convert(List<string> a)
        {
            if (a.Count < 2)
            {
                return null;
            }
            string type = a[0];
            bool text = Regex.IsMatch(type, @"^n?(var)?char\b", Opts);
            string style = a.Count > 2 ? a[2] : null;
            if (text && style == "23")
            {
                return "date(" + a[1] + ")";
            }
            if (text && (style == "120" || style == "20"))
            {
                return "strftime('%Y-%m-%d %H:%M:%S', " + a[1] + ")";
            }
            // The style argument is ignored except for styles 23, 120 and 20 on a character type,
            // whereas SQL Server uses it to format the value.
            return "CAST(" + a[1] + " AS " + type + ")";
        }
    }
}
