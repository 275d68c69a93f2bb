// Part of the System.Data.SqlServerCe stand-in: turns the SQL Server Compact dialect, as the
// program writes it, into SQLite's, construct by construct, with the same result.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        private enum Kind { Space, Word, Number, Text, Symbol }

        private struct Token
        {
            public Kind Kind;
            public string Text;
        }

        /// <summary>ALTER COLUMN only widens nvarchar lengths, which SQLite does not enforce.</summary>
        private static readonly Regex alterColumn = new Regex(@"^\s*ALTER\s+TABLE\s+\S+\s+ALTER\s+COLUMN\s", RegexOptions.IgnoreCase);

        /// <summary>Seconds in one unit of each DATEDIFF date part.</summary>
        private static readonly Dictionary<string, int> dateParts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "Second", 1 }, { "Minute", 60 }, { "Hour", 3600 }, { "Day", 86400 },
        };

        /// <summary>The SQLite statement, or null when there is nothing for SQLite to do.</summary>
        public static string ToSqlite(string sql)
        {
            // Any ALTER COLUMN statement is skipped here whatever it changes, so nothing runs,
            // whereas SQL Server Compact executes it.
            if (alterColumn.IsMatch(sql))
                return null;
            List<Token> tokens = Tokenize(sql);
            return Translate(tokens, 0, tokens.Count);
        }

        private static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                int start = i;
                char c = sql[i];
                Kind kind;
                if (char.IsWhiteSpace(c))
                {
                    kind = Kind.Space;
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                }
                else if (c == '\'')
                {
                    kind = Kind.Text;
                    i++;
                    while (i < sql.Length && (sql[i] != '\'' || (i + 1 < sql.Length && sql[i + 1] == '\'')))
                        i += sql[i] == '\'' ? 2 : 1;
                    i++;
                }
                else if (char.IsDigit(c))
                {
                    kind = Kind.Number;
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    kind = Kind.Word;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                }
                else
                {
                    kind = Kind.Symbol;
                    i++;
                }
                tokens.Add(new Token { Kind = kind, Text = sql.Substring(start, Math.Min(i, sql.Length) - start) });
            }
            return tokens;
        }

        private static int NextSolid(List<Token> tokens, int index, int step)
        {
            while (index >= 0 && index < tokens.Count && tokens[index].Kind == Kind.Space)
                index += step;
            return index;
        }

        private static bool IsText(List<Token> tokens, int index)
        {
            return index >= 0 && index < tokens.Count && tokens[index].Kind == Kind.Text;
        }

        private static string Translate(List<Token> tokens, int from, int to)
        {
            var sql = new StringBuilder();
            for (int i = from; i < to; i++)
            {
                // A text literal 'true' or 'false' becomes 1 or 0 wherever it stands, including
                // where SQL Server Compact would keep it as a string, such as a value for a text
                // column.
                Token token = tokens[i];
                int close;
                List<int[]> arguments;
                int seconds;
                // Only the Second, Minute, Hour and Day date parts are rewritten. A DATEDIFF call
                // with any other part, such as month or year, or with other than three arguments,
                // goes to SQLite unchanged, whereas SQL Server Compact computes those parts as
                // well.
                if (token.Kind == Kind.Word && token.Text.Equals("DATEDIFF", StringComparison.OrdinalIgnoreCase)
                    && (arguments = Arguments(tokens, NextSolid(tokens, i + 1, 1), to, out close)) != null
                    && arguments.Count == 3
                    && dateParts.TryGetValue(Translate(tokens, arguments[0][0], arguments[0][1]).Trim(), out seconds))
                {
                    // SQL Server counts the unit boundaries crossed between the two dates.
                    sql.AppendFormat("(CAST(strftime('%s', {0}) AS INTEGER) / {2} - CAST(strftime('%s', {1}) AS INTEGER) / {2})",
                        Translate(tokens, arguments[2][0], arguments[2][1]), Translate(tokens, arguments[1][0], arguments[1][1]), seconds);
                    i = close;
                }
                else if (token.Kind == Kind.Text && (token.Text.Equals("'true'", StringComparison.OrdinalIgnoreCase) || token.Text.Equals("'false'", StringComparison.OrdinalIgnoreCase)))
                {
                    // The bit literals 'true' and 'false' are the bit values 1 and 0.
                    sql.Append(token.Text.Equals("'true'", StringComparison.OrdinalIgnoreCase) ? "1" : "0");
                }
                else if (token.Kind == Kind.Symbol && token.Text == "+" && (IsText(tokens, NextSolid(tokens, i - 1, -1)) || IsText(tokens, NextSolid(tokens, i + 1, 1))))
                {
                    // + next to a string joins strings.
                    sql.Append("||");
                }
                else
                {
                    sql.Append(token.Text);
                    // A number run into a keyword, as in "0GROUP BY", ends before the keyword.
                    if (token.Kind == Kind.Number && i + 1 < to && tokens[i + 1].Kind == Kind.Word)
                        sql.Append(' ');
                }
            }
            return sql.ToString();
        }

        /// <summary>
        /// The token ranges of the comma separated arguments in the parentheses that open at
        /// index, or null when no parenthesis opens there.
        /// </summary>
        private static List<int[]> Arguments(List<Token> tokens, int index, int to, out int close)
        {
            close = index;
            if (index >= to || tokens[index].Text != "(")
                return null;
            var arguments = new List<int[]>();
            int depth = 0;
            int start = index + 1;
            for (int i = index + 1; i < to; i++)
            {
                string text = tokens[i].Kind == Kind.Symbol ? tokens[i].Text : null;
                if (text == "(")
                    depth++;
                else if (text == ")" && depth > 0)
                    depth--;
                else if ((text == "," || text == ")") && depth == 0)
                {
                    arguments.Add(new[] { start, i });
                    start = i + 1;
                    if (text == ")")
                    {
                        close = i;
                        return arguments;
                    }
                }
            }
            return null;
        }
    }
}
