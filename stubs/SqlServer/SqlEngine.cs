// Stand-in for SQL Server, for development and tests where no SQL Server can run.
// SqlEngine runs T-SQL on one in-memory SQLite database, rewriting the little that SQLite does not
// read: N'..' literals, TOP(n), dbo. prefixes, CLUSTERED, SET statements, CREATE PROCEDURE (kept
// here, not in SQLite) and EXEC of such a procedure with @variables by position. Text columns are
// created COLLATE NOCASE (like the CI_AS collation) and date literals and DateTime values are
// stored as text in one form, 'yyyy-MM-dd HH:mm:ss.fff', so that they compare right.

using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// An error that reaches the client as an ERROR token (SqlException with this number).
    /// </summary>
    public sealed class SqlError : Exception
    {
        public int Number { get; }

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    internal enum ColKind { Int4, Int8, Bit, DateTime, Decimal, Float, NVarChar }

    internal sealed class SqlColumn
    {
        public string Name;
        public ColKind Kind;
    }

    /// <summary>
    /// What one statement answers: a result set when Columns is set, otherwise a row count.
    /// </summary>
    internal sealed class SqlResult
    {
        public List<SqlColumn> Columns;
        public List<object[]> Rows = new List<object[]>();
        public long Count;
        public bool HasCount;
    }

    internal sealed class Procedure
    {
        public string Name;
        public List<(string Name, string Type)> Params = new();
        public string Body;
    }

    internal sealed class SqlEngine : IDisposable
    {
        /// <summary>Value of an RPC parameter sent with no value (C# null).</summary>
        public static readonly object Missing = new object();

        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Regex ProcRegex = new Regex(
            @"^\s*CREATE\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", Opt);
        private static readonly Regex DateRegex = new Regex(
            @"^\d{4}-\d{2}-\d{2}(?:[ T]\d{2}:\d{2}(?::\d{2}(?:\.\d{1,7})?)?)?$");

        private readonly object gate = new object();
        private readonly SqliteConnection db;
        /// <summary>
        /// Procedures live only in this dictionary, never in SQLite; a second CREATE PROCEDURE with
        /// an existing name replaces the first silently, where SQL Server refuses it with error
        /// 2714.
        /// </summary>
        private readonly Dictionary<string, Procedure> procedures = new(StringComparer.OrdinalIgnoreCase);

        public SqlEngine()
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
        }

        public void Dispose()
        {
            lock (gate)
            {
                db.Dispose();
            }
        }

        /// <summary>
        /// Runs a script split into batches on lines holding only GO; the first error stops it.
        /// </summary>
        public void RunScript(string text, string source)
        {
            foreach (string batch in Regex.Split(text, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                try
                {
                    Execute(batch, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
                }
                catch (Exception e)
                {
                    string head = batch.Trim();
                    throw new InvalidOperationException($"{source}: {e.Message}{Environment.NewLine}in: {head[..Math.Min(200, head.Length)]}", e);
                }
            }
        }

        /// <summary>
        /// sp_executesql: every declared parameter must have a value, as on SQL Server.
        /// </summary>
        public List<SqlResult> ExecuteSql(string sql, string declaration, Dictionary<string, object> args)
        {
            foreach (var a in args)
            {
                if (a.Value == Missing)
                {
                    throw new SqlError(8178, $"The parameterized query '({declaration})' expects the parameter '{a.Key}', which was not supplied.");
                }
            }
            return Execute(sql ?? "", args);
        }

        /// <summary>
        /// A batch: CREATE PROCEDURE takes the whole batch; otherwise statements split on ';'.
        /// </summary>
        public List<SqlResult> Execute(string sql, Dictionary<string, object> args)
        {
            var results = new List<SqlResult>();
            string text = Split(sql, false)[0];
            Match m = ProcRegex.Match(text);
            if (m.Success)
            {
                // The body is not parsed here, so its errors show only at EXEC; SQL Server checks
                // the syntax when the procedure is created.
                Procedure proc = ParseProcedure(m);
                lock (gate)
                {
                    procedures[proc.Name] = proc;
                }
                return results;
            }
            foreach (string statement in Split(text, true))
            {
                string s = statement.Trim();
                string word = Regex.Match(s, @"^\w+").Value.ToUpperInvariant();
                // Every SET statement is dropped, including SET @variable = ..., which on SQL
                // Server assigns the variable; options such as NOCOUNT have no effect here.
                if (word == "SET")
                {
                    continue;
                }
                if (word == "EXEC" || word == "EXECUTE")
                {
                    results.AddRange(ExecStatement(s, args));
                }
                else
                {
                    results.Add(RunSqlite(s, args));
                }
            }
            return results;
        }

        private Procedure FindProcedure(string name)
        {
            name = Regex.Replace(name, @"^(\[?dbo\]?\.)|\[|\]", "", RegexOptions.IgnoreCase);
            lock (gate)
            {
                if (procedures.TryGetValue(name, out Procedure proc))
                {
                    return proc;
                }
            }
            throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        }

        private static Procedure ParseProcedure(Match m)
        {
            var proc = new Procedure { Name = m.Groups[1].Value };
            string list = m.Groups[2].Value.Trim();
            if (list.StartsWith('(') && list.EndsWith(')'))
            {
                list = list[1..^1];
            }
            foreach (string p in SplitTopLevel(list))
            {
                // A parameter may only be a name and a type with an optional length; a default (=
                // value), OUTPUT or AS gives error 102 here, while SQL Server accepts them.
                Match pm = Regex.Match(p.Trim(), @"^(@\w+)\s+(\w+)\s*(?:\([^)]*\))?$", Opt);
                if (!pm.Success)
                {
                    throw new SqlError(102, $"Incorrect syntax near '{p.Trim()}'.");
                }
                proc.Params.Add((pm.Groups[1].Value, pm.Groups[2].Value.ToLowerInvariant()));
            }
            string body = m.Groups[3].Value.Trim();
            Match bm = Regex.Match(body, @"^BEGIN\b(.*)\bEND\s*;?$", Opt);
            proc.Body = bm.Success ? bm.Groups[1].Value : body;
            return proc;
        }

        /// <summary>
        /// EXEC name @variable, ... with one variable for each parameter, in order.
        /// </summary>
        private List<SqlResult> ExecStatement(string s, Dictionary<string, object> args)
        {
            Match m = Regex.Match(s, @"^EXEC(?:UTE)?\s+((?:\[?dbo\]?\.)?\[?\w+\]?)\s*(.*)$", Opt);
            if (!m.Success)
            {
                throw new SqlError(102, $"Incorrect syntax near '{s}'.");
            }
            Procedure proc = FindProcedure(m.Groups[1].Value);
            List<string> names = SplitTopLevel(m.Groups[2].Value).Select(a => a.Trim()).ToList();
            if (names.Count > proc.Params.Count)
            {
                throw new SqlError(8144, $"Procedure or function {proc.Name} has too many arguments specified.");
            }
            var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < proc.Params.Count; i++)
            {
                var p = proc.Params[i];
                if (i >= names.Count)
                {
                    throw new SqlError(201, $"Procedure or function '{proc.Name}' expects parameter '{p.Name}', which was not supplied.");
                }
                // Each argument must be an @variable held in args; SQL Server also takes literals,
                // named arguments and omitted parameters that have defaults.
                if (!names[i].StartsWith('@') || !args.TryGetValue(names[i], out object v))
                {
                    throw new SqlError(137, $"Must declare the scalar variable \"{names[i]}\".");
                }
                vars[p.Name] = Coerce(v, p.Type);
            }
            return Execute(proc.Body, vars);
        }

        /// <summary>
        /// Converts a procedure argument to the parameter's declared type.
        /// </summary>
        private static object Coerce(object v, string type)
        {
            if (v == null || v is DBNull)
            {
                return DBNull.Value;
            }
            try
            {
                switch (type)
                {
                    case "datetime":
                        return v is DateTime dt ? dt : ParseDate(Convert.ToString(v, Inv));
                    case "int":
                        // int becomes a 64-bit value with no range check, where SQL Server gives
                        // an overflow error outside the 32-bit range.
                        return Convert.ToInt64(v, Inv);
                    case "nvarchar":
                        return v is DateTime d ? d.ToString(DateFormat, Inv) : Convert.ToString(v, Inv);
                    default:
                        return v;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new SqlError(8114, $"Error converting data type {v.GetType().Name} to {type}.");
            }
        }

        /// <summary>
        /// How a value is bound to SQLite: dates as text in the one stored form, decimals as REAL.
        /// </summary>
        private static object ToDb(object v)
        {
            switch (v)
            {
                case null:
                    return DBNull.Value;
                case DateTime d:
                    return d.ToString(DateFormat, Inv);
                case decimal m:
                    // Decimals are bound as double, so digits beyond double precision are lost,
                    // unlike SQL Server's exact decimal.
                    return (double)m;
                case bool b:
                    return b ? 1L : 0L;
                default:
                    return v;
            }
        }

        private static DateTime ParseDate(string s)
        {
            if (DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out DateTime d))
            {
                return d;
            }
            throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        }

        private SqlResult RunSqlite(string statement, Dictionary<string, object> args)
        {
            string sql = Rewrite(statement);
            var raw = new List<object[]>();
            var result = new SqlResult();
            string[] names;
            string[] types;
            lock (gate)
            {
                try
                {
                    using SqliteCommand cmd = db.CreateCommand();
                    cmd.CommandText = sql;
                    foreach (var a in args)
                    {
                        cmd.Parameters.AddWithValue(a.Key.ToLowerInvariant(), ToDb(a.Value));
                    }
                    using SqliteDataReader rd = cmd.ExecuteReader();
                    if (rd.FieldCount == 0)
                    {
                        result.Count = Math.Max(0, rd.RecordsAffected);
                        result.HasCount = Regex.IsMatch(sql, @"^(INSERT|UPDATE|DELETE|REPLACE)\b", RegexOptions.IgnoreCase);
                        return result;
                    }
                    names = new string[rd.FieldCount];
                    types = new string[rd.FieldCount];
                    for (int i = 0; i < rd.FieldCount; i++)
                    {
                        names[i] = rd.GetName(i);
                        types[i] = rd.GetDataTypeName(i);
                    }
                    while (rd.Read())
                    {
                        var row = new object[rd.FieldCount];
                        rd.GetValues(row);
                        raw.Add(row);
                    }
                }
                catch (SqliteException e)
                {
                    // Any SQLite failure reaches the client as number 50000 with SQLite's message,
                    // not the number SQL Server gives for that error.
                    throw new SqlError(50000, e.Message);
                }
                catch (InvalidOperationException e)
                {
                    throw new SqlError(137, e.Message);
                }
            }
            result.Columns = new List<SqlColumn>();
            for (int i = 0; i < names.Length; i++)
            {
                var col = new SqlColumn { Name = names[i], Kind = KindOf(types[i], raw.Select(r => r[i])) };
                foreach (object[] row in raw)
                {
                    row[i] = ToClr(row[i], col.Kind, types[i]);
                }
                result.Columns.Add(col);
            }
            result.Rows = raw;
            return result;
        }

        /// <summary>
        /// The TDS type of a declared SQL type; "INTEGER", "REAL", "TEXT", "BLOB" are SQLite's
        /// storage classes, given for expressions, so the values decide.
        /// </summary>
        private static ColKind KindOf(string declared, IEnumerable<object> values)
        {
            switch (declared.ToLowerInvariant())
            {
                case "int": return ColKind.Int4;
                case "bigint": return ColKind.Int8;
                case "bit": return ColKind.Bit;
                case "datetime": return ColKind.DateTime;
                case "decimal": return ColKind.Decimal;
                case "nvarchar": return ColKind.NVarChar;
            }
            var list = values.Where(v => v is not DBNull).ToList();
            if (list.Any(v => v is string)) return ColKind.NVarChar;
            if (list.Any(v => v is double)) return ColKind.Float;
            if (list.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue))) return ColKind.Int8;
            // A column typed by its values falls back to Int4 when there are no rows or all values
            // are null, where SQL Server reports the expression's real type.
            return ColKind.Int4;
        }

        private static object ToClr(object v, ColKind kind, string declared)
        {
            if (v is DBNull)
            {
                return null;
            }
            try
            {
                switch (kind)
                {
                    case ColKind.Int4: return Convert.ToInt32(v, Inv);
                    case ColKind.Int8: return Convert.ToInt64(v, Inv);
                    case ColKind.Bit: return v is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(v, Inv) != 0;
                    case ColKind.DateTime: return v is string t ? ParseDate(t) : throw new InvalidCastException();
                    case ColKind.Float: return Convert.ToDouble(v, Inv);
                    case ColKind.NVarChar: return v as string ?? Convert.ToString(v, Inv);
                    default:
                        // Every decimal column gets scale 8 and a limit of 10^10, whatever the
                        // declared precision and scale: 12345678901.5 fails with 8115 even in a
                        // decimal(20,2) column, which SQL Server accepts.
                        decimal d = Math.Round(Convert.ToDecimal(v, Inv), 8);
                        if (Math.Abs(d) >= 10_000_000_000m)
                        {
                            throw new OverflowException();
                        }
                        return d;
                }
            }
            catch (OverflowException)
            {
                throw new SqlError(8115, $"Arithmetic overflow error converting {v} to data type {declared}.");
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException)
            {
                throw new SqlError(245, $"Conversion failed when converting the value '{v}' to data type {declared}.");
            }
        }

        /// <summary>
        /// Rewrites one statement for SQLite. Literals and [identifiers] are left alone except that
        /// N'..' loses its N and date literals take the stored form.
        /// </summary>
        private static string Rewrite(string statement)
        {
            bool createTable = Regex.IsMatch(statement, @"^\s*CREATE\s+TABLE\b", RegexOptions.IgnoreCase);
            var sb = new StringBuilder();
            var code = new StringBuilder();
            int i = 0;
            while (i < statement.Length)
            {
                char c = statement[i];
                if ((c == 'N' || c == 'n') && i + 1 < statement.Length && statement[i + 1] == '\''
                    && (i == 0 || !(char.IsLetterOrDigit(statement[i - 1]) || statement[i - 1] == '_' || statement[i - 1] == '@')))
                {
                    i++;
                    continue;
                }
                if (c != '\'' && c != '[' && c != '"')
                {
                    code.Append(c);
                    i++;
                    continue;
                }
                sb.Append(RewriteCode(code.ToString(), createTable));
                code.Clear();
                int end = QuotedEnd(statement, i);
                if (end < 0)
                {
                    sb.Append(statement, i, statement.Length - i);
                    break;
                }
                string quoted = statement.Substring(i, end - i);
                if (c == '\'')
                {
                    string value = quoted[1..^1].Replace("''", "'");
                    if (DateRegex.IsMatch(value) && DateTime.TryParse(value, Inv, DateTimeStyles.None, out DateTime d))
                    {
                        value = d.ToString(DateFormat, Inv);
                    }
                    sb.Append('\'').Append(value.Replace("'", "''")).Append('\'');
                }
                else if (quoted.Equals("[dbo]", StringComparison.OrdinalIgnoreCase) && end < statement.Length && statement[end] == '.')
                {
                    end++;
                }
                else
                {
                    sb.Append(quoted);
                }
                i = end;
            }
            sb.Append(RewriteCode(code.ToString(), createTable));
            string sql = sb.ToString().Trim();
            Match top = Regex.Match(sql, @"^SELECT\s+(DISTINCT\s+)?TOP\s*(?:\(\s*([^()]+?)\s*\)|(\d+)\b)", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                string limit = top.Groups[2].Success ? top.Groups[2].Value : top.Groups[3].Value;
                sql = "SELECT " + top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + limit;
            }
            return sql;
        }

        private static string RewriteCode(string code, bool createTable)
        {
            code = Regex.Replace(code, @"@\w+", m => m.Value.ToLowerInvariant());
            code = Regex.Replace(code, @"\bdbo\s*\.", "", RegexOptions.IgnoreCase);
            if (createTable)
            {
                code = Regex.Replace(code, @"\b(NON)?CLUSTERED\b", "", RegexOptions.IgnoreCase);
                code = Regex.Replace(code, @"\bCOLLATE\s+\w+", "", RegexOptions.IgnoreCase);
                // NOCASE folds only ASCII letters, so É and é still differ here, unlike a CI_AS
                // collation; a COLLATE already in the script is removed first.
                code = Regex.Replace(code, @"\b(n?varchar|n?char|n?text|sysname)\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
            }
            return code;
        }

        /// <summary>
        /// Splits a batch into statements on ';' (or not), dropping comments, keeping literals,
        /// "identifiers" and [identifiers] whole.
        /// </summary>
        private static List<string> Split(string sql, bool onSemicolon)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                char next = i + 1 < sql.Length ? sql[i + 1] : '\0';
                if (c == '-' && next == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                    {
                        i++;
                    }
                    sb.Append(' ');
                }
                else if (c == '/' && next == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    sb.Append(' ');
                }
                else if (c == '\'' || c == '"' || c == '[')
                {
                    int end = QuotedEnd(sql, i);
                    end = end < 0 ? sql.Length : end;
                    sb.Append(sql, i, end - i);
                    i = end;
                }
                else if (c == ';' && onSemicolon)
                {
                    parts.Add(sb.ToString());
                    sb.Clear();
                    i++;
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }
            parts.Add(sb.ToString());
            return onSemicolon ? parts.Where(p => p.Trim().Length > 0).ToList() : parts;
        }

        /// <summary>
        /// Index just past the quote that closes the one at i (doubled quotes inside), or -1.
        /// </summary>
        private static int QuotedEnd(string s, int i)
        {
            char close = s[i] == '[' ? ']' : s[i];
            for (int j = i + 1; j < s.Length; j++)
            {
                if (s[j] == close)
                {
                    if (j + 1 < s.Length && s[j + 1] == close)
                    {
                        j++;
                        continue;
                    }
                    return j + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Splits on commas outside parentheses.
        /// </summary>
        private static List<string> SplitTopLevel(string s)
        {
            var parts = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    parts.Add(s[start..i]);
                    start = i + 1;
                }
            }
            parts.Add(s[start..]);
            return parts.Where(p => p.Trim().Length > 0).ToList();
        }
    }
}
