// Stand-in for SQL Server, which can't be had on these machines: a connection that runs the T-SQL
// that track sends on SQLite (Microsoft.Data.Sqlite, on the file its connection string names).
// It rewrites only what track's SQL uses; SQLite takes [bracketed] names as they are. Guids are
// kept as lowercase text, as track's SQL writes them; text and uniqueidentifier columns ignore
// case, as under SQL Server's usual collation.

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dapper;
using Microsoft.Data.Sqlite;

namespace stubs.SqlServerStandIn
{
    public class SqlServerConnection : SqliteConnection
    {
        static SqlServerConnection()
        {
            // Dapper would bind a Guid as a 16-byte blob and couldn't read text back into a Guid.
            SqlMapper.RemoveTypeMap(typeof(Guid));
            SqlMapper.RemoveTypeMap(typeof(Guid?));
            SqlMapper.AddTypeHandler(new GuidAsTextHandler());
        }

        public SqlServerConnection(string connectionString)
            : base(connectionString)
        {
            CreateFunction("NEWID", () => Guid.NewGuid().ToString());
        }

        public override SqliteCommand CreateCommand()
        {
            return new TSqlCommand { Connection = this };
        }

        private sealed class TSqlCommand : SqliteCommand
        {
            public override string CommandText
            {
                get => base.CommandText;
                set => base.CommandText = TSql.ToSqlite(value);
            }
        }

        private sealed class GuidAsTextHandler : SqlMapper.TypeHandler<Guid>
        {
            public override void SetValue(IDbDataParameter parameter, Guid value)
            {
                parameter.Value = value.ToString();
            }

            public override Guid Parse(object value)
            {
                return Guid.Parse(value.ToString());
            }
        }
    }

    /// <summary>Rewrites T-SQL into SQLite's dialect.</summary>
    public static class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private static readonly Regex DateFormat = new Regex(@"SET\s+DATEFORMAT\s+ymd\s*;?", Options);
        private static readonly Regex Top1 = new Regex(@"\bSELECT\s+TOP\s+1\s", Options);
        private static readonly Regex Call = new Regex(@"\b(DATEDIFF|CONVERT|FORMAT|CAST)\s*\(", Options);
        private static readonly Regex As = new Regex(@"\bAS\b", Options);
        private static readonly Regex Decimal = new Regex(@"^decimal\s*\(\s*\d+\s*,\s*(\d+)\s*\)$", Options);
        private static readonly Regex CreateTable = new Regex(@"\bCREATE\s+TABLE\b[^;]*", Options);
        private static readonly Regex TextColumn = new Regex(@"\b(nvarchar\s*\(\s*\d+\s*\)|uniqueidentifier\b)", Options);

        public static string ToSqlite(string sql)
        {
            if (sql == null) return null;
            // SET DATEFORMAT ymd is dropped, not applied: SQLite keeps dates as text, while SQL
            // Server would use that setting to read date literals.
            sql = DateFormat.Replace(sql, "");
            // SQL Server's usual collation compares and sorts text and uniqueidentifiers without regard to case.
            sql = CreateTable.Replace(sql, table => TextColumn.Replace(table.Value, "$1 COLLATE NOCASE"));
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", Options);
            sql = sql.Replace("'True'", "1").Replace("'False'", "0");
            if (Top1.IsMatch(sql))
            {
                sql = Top1.Replace(sql, "SELECT ") + " LIMIT 1";
            }

            return RewriteCalls(sql);
        }

        private static string RewriteCalls(string sql)
        {
            var result = new StringBuilder();
            var pos = 0;
            for (var m = Call.Match(sql, pos); m.Success; m = Call.Match(sql, pos))
            {
                var open = m.Index + m.Length - 1;
                var close = ClosingParen(sql, open);
                var inner = RewriteCalls(sql.Substring(open + 1, close - open - 1));
                result.Append(sql, pos, m.Index - pos).Append(Rewrite(m.Groups[1].Value.ToUpperInvariant(), inner));
                pos = close + 1;
            }

            return result.Append(sql, pos, sql.Length - pos).ToString();
        }

        private static string Rewrite(string function, string inner)
        {
            var args = TopLevelSplit(inner, ",");
            switch (function)
            {
                // The first argument, the datepart, is ignored, so every DATEDIFF here gives
                // minutes; SQL Server counts in whatever unit that argument names.
                case "DATEDIFF":
                    // Only minutes are asked for: the minute boundaries crossed from a to b.
                    return $"(CAST(strftime('%s', {args[2]}) AS INTEGER) / 60 - CAST(strftime('%s', {args[1]}) AS INTEGER) / 60)";
                case "FORMAT":
                    // Only the yyyy, MM and dd tokens are translated; any other .NET format token
                    // that SQL Server's FORMAT accepts reaches strftime unchanged.
                    var format = args[1].Replace("yyyy", "%Y").Replace("MM", "%m").Replace("dd", "%d");
                    return $"strftime({format}, {args[0]})";
                case "CONVERT":
                    // SQL Server writes a uniqueidentifier as text in capitals.
                    if (Regex.IsMatch(args[0], @"^nvarchar\s*\(\s*36\s*\)$", Options)) return $"UPPER({args[1]})";
                    // With no style, CONVERT returns the value as it is for any target type but
                    // nvarchar(36), whereas SQL Server converts it to that type.
                    if (args.Count < 3) return args[1];
                    // Style 120 is the only style read; every other style falls through to the
                    // style-8 branch below, whereas SQL Server formats by the style given.
                    if (args[2] == "120") return $"strftime('%Y-%m-%d %H:%M:%S', {args[1]})";
                    // Style 8 of a datetime difference: its time of day, hh:mi:ss.
                    var operands = TopLevelSplit(args[1], "-");
                    return $"strftime('%H:%M:%S', strftime('%s', {operands[0]}) - strftime('%s', {operands[1]}), 'unixepoch')";
                default:
                    var split = As.Matches(inner).Cast<Match>().Last(a => Depth(inner, a.Index) == 0);
                    var value = inner.Substring(0, split.Index);
                    var type = inner.Substring(split.Index + split.Length).Trim();
                    var scale = Decimal.Match(type);
                    if (scale.Success) return $"ROUND(CAST({value} AS REAL), {scale.Groups[1].Value})";
                    switch (type.ToLowerInvariant())
                    {
                        case "uniqueidentifier": return $"({value})";
                        case "bit": return $"CAST({value} AS INTEGER)";
                        case "float":
                        case "decimal": return $"CAST({value} AS REAL)";
                        default: return $"CAST({inner})";
                    }
            }
        }

        private static int ClosingParen(string sql, int open)
        {
            var depth = 0;
            var quoted = false;
            for (var i = open; i < sql.Length; i++)
            {
                if (sql[i] == '\'') quoted = !quoted;
                else if (!quoted && sql[i] == '(') depth++;
                else if (!quoted && sql[i] == ')' && --depth == 0) return i;
            }

            throw new InvalidOperationException("Unbalanced parentheses in: " + sql);
        }

        /// <summary>The parenthesis depth at index, outside quoted text; -1 inside it.</summary>
        private static int Depth(string text, int index)
        {
            var depth = 0;
            var quoted = false;
            for (var i = 0; i < index; i++)
            {
                if (text[i] == '\'') quoted = !quoted;
                else if (!quoted && text[i] == '(') depth++;
                else if (!quoted && text[i] == ')') depth--;
            }

            return quoted ? -1 : depth;
        }

        private static List<string> TopLevelSplit(string text, string separator)
        {
            var parts = new List<string>();
            var start = 0;
            for (var i = text.IndexOf(separator, StringComparison.Ordinal); i >= 0; i = text.IndexOf(separator, i + 1, StringComparison.Ordinal))
            {
                if (Depth(text, i) != 0) continue;
                parts.Add(text.Substring(start, i - start).Trim());
                start = i + separator.Length;
            }

            parts.Add(text.Substring(start).Trim());
            return parts;
        }
    }
}
