// Stand-in for IBM's DB2 .NET provider: turns the DB2 SQL forms that PostgreSQL lacks into
// PostgreSQL SQL before DB2Command runs them through Npgsql.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace IBM.Data.DB2
{
    /// <summary>
    /// Rewrites a DB2 statement for PostgreSQL. Only the text outside string literals,
    /// quoted identifiers, comments and dollar-quoted bodies is looked at; everything not
    /// listed below passes through unchanged:
    ///   ? markers                         -> $1, $2, ...
    ///   SET [CURRENT] SCHEMA [=] x        -> SET search_path TO x, public
    ///   SET CURRENT SQLID = 'x'           -> SET search_path TO x, public
    ///   (public stays on the path: DB2 finds routines through its own path, not the current schema)
    ///   CURRENT SCHEMA, CURRENT SQLID     -> UPPER(CURRENT_SCHEMA)
    ///   VALUES expr (no parenthesis next) -> SELECT expr
    ///   trailing FOR FETCH ONLY, FOR READ ONLY, WITH UR -> removed
    ///   LONG VARCHAR -> TEXT; CAST(x AS DOUBLE) -> CAST(x AS DOUBLE PRECISION)
    ///   x [NOT] IN 'a'                    -> x [NOT] IN ('a')
    ///   DROP SPECIFIC PROCEDURE|FUNCTION  -> DROP PROCEDURE|FUNCTION
    ///   FROM TABLE (f(...)) AS z          -> FROM f(...) AS z
    ///   INTEGER(x), VARCHAR(x), DATE(x), ... in SELECT/VALUES/CALL -> CAST(x AS type)
    /// </summary>
    internal static class SqlRewriter
    {
        // stands for a character inside a literal or quoted identifier in the masked text
        private const char Hidden = '\u0001';

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline;

        private static readonly Regex FirstWordPattern = new Regex(@"^[\s(]*([A-Za-z_]+)", Options);
        private static readonly Regex SetSchemaPattern = new Regex(@"^\s*SET\s+(CURRENT\s+SCHEMA|SCHEMA|CURRENT\s+SQLID)\b\s*=?\s*(.*?)\s*;?\s*$", Options);
        private static readonly Regex DropSpecificPattern = new Regex(@"^(\s*DROP\s+)SPECIFIC\s+(?=(PROCEDURE|FUNCTION)\b)", Options);
        private static readonly Regex TrailingClausesPattern = new Regex(@"(\s+(FOR\s+(FETCH|READ)\s+ONLY|WITH\s+UR))+\s*;?\s*$", Options);
        private static readonly Regex ValuesPattern = new Regex(@"^(\s*)VALUES\b(?!\s*\()", Options);
        private static readonly Regex CurrentSchemaPattern = new Regex(@"\bCURRENT\s+(SCHEMA|SQLID)\b", Options);
        private static readonly Regex LongVarcharPattern = new Regex(@"\bLONG\s+VARCHAR\b", Options);
        private static readonly Regex InConstantPattern = new Regex(@"\bIN\s+('[^']*')", Options);
        private static readonly Regex AsDoublePattern = new Regex(@"\bAS\s+DOUBLE(?=\s*\))", Options);
        private static readonly Regex TableFunctionPattern = new Regex(@"(\bFROM|\bJOIN|,)\s*(TABLE\s*)\(", Options);
        private static readonly Regex FunctionCallPattern = new Regex(@"^\s*[\w$.""\u0001]+\s*\(", Options);
        private static readonly Regex CastFunctionPattern = new Regex(
            @"\b(INTEGER|SMALLINT|BIGINT|DOUBLE|DECIMAL|NUMERIC|VARCHAR|CHAR|CLOB|LONG_VARCHAR|DATE|TIME|TIMESTAMP)\s*\(", Options);
        private static readonly Regex PlainIdentifierPattern = new Regex(@"^[A-Za-z_][A-Za-z0-9_$]*$", Options);
        private static readonly Regex WholeNumberPattern = new Regex(@"^\d+$", Options);

        /// <summary>
        /// The PostgreSQL form of a DB2 statement; markerCount tells how many ? markers it had
        /// (they are now $1..$markerCount).
        /// </summary>
        internal static string Rewrite(string sql, out int markerCount)
        {
            markerCount = 0;
            if (string.IsNullOrEmpty(sql))
            {
                return sql ?? "";
            }

            string setSchema = RewriteSetSchema(sql);
            if (setSchema != null)
            {
                return setSchema;
            }

            sql = Replace(sql, DropSpecificPattern, delegate(string text, Match m) { return Text(text, m.Groups[1]); });
            sql = Replace(sql, TrailingClausesPattern, delegate(string text, Match m) { return ""; });
            sql = Replace(sql, ValuesPattern, delegate(string text, Match m) { return Text(text, m.Groups[1]) + "SELECT"; });
            sql = Replace(sql, CurrentSchemaPattern, delegate(string text, Match m) { return "UPPER(CURRENT_SCHEMA)"; });
            sql = Replace(sql, LongVarcharPattern, delegate(string text, Match m) { return "TEXT"; });
            sql = Replace(sql, InConstantPattern, delegate(string text, Match m) { return "IN (" + Text(text, m.Groups[1]) + ")"; });
            sql = Replace(sql, AsDoublePattern, delegate(string text, Match m) { return Text(text, m) + " PRECISION"; });
            sql = RewriteTableFunctions(sql);

            string first = FirstWord(sql);
            if (first == "SELECT" || first == "VALUES" || first == "CALL" || first == "WITH")
            {
                sql = RewriteCastFunctions(sql);
            }

            return ReplaceMarkers(sql, out markerCount);
        }

        /// <summary>True when the statement is a CALL.</summary>
        internal static bool IsCall(string sql)
        {
            return FirstWord(sql) == "CALL";
        }

        /// <summary>The statement's first keyword in upper case ("" when none).</summary>
        internal static string FirstWord(string sql)
        {
            Match m = FirstWordPattern.Match(Mask(sql ?? ""));
            return m.Success ? m.Groups[1].Value.ToUpperInvariant() : "";
        }

        /// <summary>
        /// A copy of the text of the same length where the inside of string literals, quoted
        /// identifiers and dollar-quoted bodies is Hidden and comments are blanks.
        /// </summary>
        internal static string Mask(string sql)
        {
            char[] chars = sql.ToCharArray();
            int length = chars.Length;
            int i = 0;
            while (i < length)
            {
                char c = chars[i];
                char next = i + 1 < length ? chars[i + 1] : '\0';
                if (c == '\'' || c == '"')
                {
                    int end = i + 1;
                    while (end < length)
                    {
                        if (chars[end] == c)
                        {
                            if (end + 1 < length && chars[end + 1] == c)
                            {
                                chars[end] = Hidden;
                                chars[end + 1] = Hidden;
                                end += 2;
                                continue;
                            }
                            break;
                        }
                        chars[end] = Hidden;
                        end++;
                    }
                    i = end + 1;
                }
                else if (c == '-' && next == '-')
                {
                    while (i < length && chars[i] != '\n')
                    {
                        chars[i] = ' ';
                        i++;
                    }
                }
                else if (c == '/' && next == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? length : end + 2;
                    for (; i < end; i++)
                    {
                        chars[i] = ' ';
                    }
                }
                else if (c == '$' && (i == 0 || !IsIdentifierChar(chars[i - 1])))
                {
                    int tagEnd = i + 1;
                    while (tagEnd < length && (char.IsLetter(chars[tagEnd]) || chars[tagEnd] == '_'
                        || (tagEnd > i + 1 && char.IsDigit(chars[tagEnd]))))
                    {
                        tagEnd++;
                    }
                    if (tagEnd < length && chars[tagEnd] == '$')
                    {
                        string tag = sql.Substring(i, tagEnd - i + 1);
                        int close = sql.IndexOf(tag, tagEnd + 1, StringComparison.Ordinal);
                        if (close < 0)
                        {
                            close = length;
                        }
                        for (int k = tagEnd + 1; k < close; k++)
                        {
                            chars[k] = Hidden;
                        }
                        i = close + tag.Length;
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
            return new string(chars);
        }

        private static bool IsIdentifierChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$';
        }

        private static string Text(string sql, Group group)
        {
            return sql.Substring(group.Index, group.Length);
        }

        /// <summary>
        /// Replaces each match of the pattern in the masked text; the replacement is built
        /// from the original text.
        /// </summary>
        private static string Replace(string sql, Regex pattern, Func<string, Match, string> replacement)
        {
            string masked = Mask(sql);
            MatchCollection matches = pattern.Matches(masked);
            if (matches.Count == 0)
            {
                return sql;
            }
            StringBuilder result = new StringBuilder(sql.Length + 16);
            int last = 0;
            foreach (Match m in matches)
            {
                result.Append(sql, last, m.Index - last);
                result.Append(replacement(sql, m));
                last = m.Index + m.Length;
            }
            result.Append(sql, last, sql.Length - last);
            return result.ToString();
        }

        private static string ReplaceMarkers(string sql, out int markerCount)
        {
            string masked = Mask(sql);
            StringBuilder result = new StringBuilder(sql.Length + 16);
            markerCount = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                if (masked[i] == '?')
                {
                    markerCount++;
                    result.Append('$').Append(markerCount.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    result.Append(sql[i]);
                }
            }
            return result.ToString();
        }

        /// <summary>SET [CURRENT] SCHEMA and SET CURRENT SQLID as SET search_path; null for other statements.</summary>
        private static string RewriteSetSchema(string sql)
        {
            Match m = SetSchemaPattern.Match(Mask(sql));
            if (!m.Success || m.Groups[2].Length == 0)
            {
                return null;
            }
            string schema = Text(sql, m.Groups[2]);
            if (schema.Length >= 2 && schema[0] == '\'' && schema[schema.Length - 1] == '\'')
            {
                // a string constant names the schema as an unquoted identifier would
                schema = schema.Substring(1, schema.Length - 2).Replace("''", "'").Trim();
                if (!PlainIdentifierPattern.IsMatch(schema))
                {
                    schema = "\"" + schema.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
                }
            }
            return "SET search_path TO " + schema + ", public";
        }

        /// <summary>Index of the parenthesis closing the one at open, or -1.</summary>
        private static int FindClose(string masked, int open)
        {
            int depth = 0;
            for (int i = open; i < masked.Length; i++)
            {
                if (masked[i] == '(')
                {
                    depth++;
                }
                else if (masked[i] == ')')
                {
                    depth--;
                    if (depth == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>FROM TABLE (f(...)) AS z -> FROM f(...) AS z</summary>
        private static string RewriteTableFunctions(string sql)
        {
            int start = 0;
            while (start < sql.Length)
            {
                string masked = Mask(sql);
                Match m = TableFunctionPattern.Match(masked, start);
                if (!m.Success)
                {
                    break;
                }
                int open = m.Index + m.Length - 1;
                int close = FindClose(masked, open);
                start = m.Index + m.Length;
                if (close < 0)
                {
                    continue;
                }
                string inner = masked.Substring(open + 1, close - open - 1);
                Match call = FunctionCallPattern.Match(inner);
                if (!call.Success)
                {
                    continue;
                }
                int callClose = FindClose(inner, call.Index + call.Length - 1);
                if (callClose < 0 || inner.Substring(callClose + 1).Trim().Length != 0)
                {
                    continue;
                }
                int tableStart = m.Groups[2].Index;
                sql = sql.Substring(0, tableStart) + sql.Substring(open + 1, close - open - 1).Trim() + sql.Substring(close + 1);
                start = tableStart;
            }
            return sql;
        }

        /// <summary>INTEGER(x), VARCHAR(x), ... -> CAST(x AS type), innermost first.</summary>
        private static string RewriteCastFunctions(string sql)
        {
            while (true)
            {
                string masked = Mask(sql);
                int chosenStart = -1;
                int chosenEnd = -1;
                string chosenText = null;
                foreach (Match m in CastFunctionPattern.Matches(masked))
                {
                    if (!IsFunctionPosition(masked, m.Index))
                    {
                        continue;
                    }
                    int open = m.Index + m.Length - 1;
                    int close = FindClose(masked, open);
                    if (close < 0)
                    {
                        continue;
                    }
                    string cast = CastFor(m.Groups[1].Value.ToUpperInvariant(), SplitArguments(sql, masked, open, close));
                    if (cast != null)
                    {
                        chosenStart = m.Index;
                        chosenEnd = close;
                        chosenText = cast;
                    }
                }
                if (chosenText == null)
                {
                    return sql;
                }
                sql = sql.Substring(0, chosenStart) + chosenText + sql.Substring(chosenEnd + 1);
            }
        }

        /// <summary>
        /// False when the name at index is a type rather than a function call: after AS (as in
        /// CAST(x AS VARCHAR(10))), after :: or a qualifier dot, or inside a quoted name.
        /// </summary>
        private static bool IsFunctionPosition(string masked, int index)
        {
            int i = index - 1;
            while (i >= 0 && char.IsWhiteSpace(masked[i]))
            {
                i--;
            }
            if (i < 0)
            {
                return true;
            }
            char c = masked[i];
            if (c == '.' || c == ':' || c == '"' || c == Hidden || c == '$')
            {
                return false;
            }
            if (char.IsLetter(c))
            {
                int end = i;
                while (i >= 0 && IsIdentifierChar(masked[i]))
                {
                    i--;
                }
                string word = masked.Substring(i + 1, end - i);
                return !string.Equals(word, "AS", StringComparison.OrdinalIgnoreCase);
            }
            return true;
        }

        /// <summary>The arguments (original text, trimmed) between the parentheses at open and close.</summary>
        private static List<string> SplitArguments(string sql, string masked, int open, int close)
        {
            List<string> arguments = new List<string>();
            int depth = 0;
            int start = open + 1;
            for (int i = open + 1; i < close; i++)
            {
                char c = masked[i];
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
                    arguments.Add(sql.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            arguments.Add(sql.Substring(start, close - start).Trim());
            return arguments;
        }

        /// <summary>The CAST for a DB2 cast function and its arguments, or null to leave it.</summary>
        private static string CastFor(string name, List<string> arguments)
        {
            foreach (string argument in arguments)
            {
                if (argument.Length == 0)
                {
                    return null;
                }
            }
            int count = arguments.Count;
            string type;
            switch (name)
            {
                case "INTEGER":
                    type = count == 1 ? "integer" : null;
                    break;
                case "SMALLINT":
                    type = count == 1 ? "smallint" : null;
                    break;
                case "BIGINT":
                    type = count == 1 ? "bigint" : null;
                    break;
                case "DOUBLE":
                    type = count == 1 ? "double precision" : null;
                    break;
                case "DATE":
                    type = count == 1 ? "date" : null;
                    break;
                case "TIME":
                    type = count == 1 ? "time" : null;
                    break;
                case "TIMESTAMP":
                    type = count == 1 ? "timestamp" : null;
                    break;
                case "CLOB":
                case "LONG_VARCHAR":
                    type = count == 1 ? "text" : null;
                    break;
                case "DECIMAL":
                case "NUMERIC":
                    type = null;
                    if (count == 1)
                    {
                        type = "numeric";
                    }
                    else if (count <= 3 && WholeNumberPattern.IsMatch(arguments[1])
                        && (count == 2 || WholeNumberPattern.IsMatch(arguments[2])))
                    {
                        type = "numeric(" + arguments[1] + (count == 3 ? "," + arguments[2] : "") + ")";
                    }
                    break;
                case "VARCHAR":
                case "CHAR":
                    type = null;
                    string plain = name == "VARCHAR" ? "varchar" : "text";
                    if (count == 1)
                    {
                        type = plain;
                    }
                    else if (count == 2)
                    {
                        // a length, or (for CHAR) a date format such as ISO, which the cast leaves out
                        type = WholeNumberPattern.IsMatch(arguments[1]) ? name.ToLowerInvariant() + "(" + arguments[1] + ")" : plain;
                    }
                    break;
                default:
                    type = null;
                    break;
            }
            return type == null ? null : "CAST(" + arguments[0] + " AS " + type + ")";
        }
    }
}
