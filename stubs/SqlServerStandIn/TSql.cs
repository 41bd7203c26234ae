// Part of the SQL Server stand-in: splits T-SQL into tokens and statements, and translates the
// statements that the data access layer and EF6 send into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    // Kind: i identifier or keyword, q [quoted] identifier, s string, n number, b 0x binary, v @variable, o operator
    public record struct Tok(char Kind, string Text)
    {
        public bool Is(string keyword) => Kind == 'i' && Text.Equals(keyword, StringComparison.OrdinalIgnoreCase);

        public bool IsName => Kind == 'i' || Kind == 'q';
    }

    public static class TSql
    {
        private static readonly string[] Starters = { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "IF", "BEGIN", "DECLARE", "EXEC", "EXECUTE", "END", "ELSE" };

        public static List<Tok> Tokenize(string sql)
        {
            List<Tok> toks = new List<Tok>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                char next = i + 1 < sql.Length ? sql[i + 1] : '\0';
                int start = i;
                if (char.IsWhiteSpace(c))
                    i++;
                else if (c == '-' && next == '-')
                    i = sql.IndexOf('\n', i) < 0 ? sql.Length : sql.IndexOf('\n', i);
                else if (c == '/' && next == '*')
                    i = sql.IndexOf("*/", i, StringComparison.Ordinal) + 2;
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    StringBuilder name = new StringBuilder();
                    for (i++; !(sql[i] == close && (i + 1 >= sql.Length || sql[i + 1] != close)); i++)
                    {
                        name.Append(sql[i]);
                        if (sql[i] == close)
                            i++;
                    }
                    i++;
                    toks.Add(new Tok('q', name.ToString()));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && next == '\''))
                {
                    StringBuilder text = new StringBuilder();
                    for (i = sql.IndexOf('\'', i) + 1; !(sql[i] == '\'' && (i + 1 >= sql.Length || sql[i + 1] != '\'')); i++)
                    {
                        text.Append(sql[i]);
                        if (sql[i] == '\'')
                            i++;
                    }
                    i++;
                    toks.Add(new Tok('s', text.ToString()));
                }
                else if (c == '0' && (next == 'x' || next == 'X'))
                {
                    for (i += 2; i < sql.Length && Uri.IsHexDigit(sql[i]); i++) { }
                    toks.Add(new Tok('b', sql.Substring(start + 2, i - start - 2)));
                }
                else if (char.IsDigit(c))
                {
                    // Numbers take only digits and dots, so a literal with an exponent such as
                    // 1E5, which SQL Server reads as a float, splits into a number and an
                    // identifier.
                    for (; i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.'); i++) { }
                    toks.Add(new Tok('n', sql.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    for (i++; i < sql.Length && (char.IsLetterOrDigit(sql[i]) || "_@#$".IndexOf(sql[i]) >= 0); i++) { }
                    toks.Add(new Tok(c == '@' ? 'v' : 'i', sql.Substring(start, i - start)));
                }
                else
                {
                    string two = sql.Substring(i, Math.Min(2, sql.Length - i));
                    // Only <>, <=, >= and != are read as two-character operators; SQL Server's
                    // compound assignments such as += and its !< and !> come apart into single
                    // characters here.
                    i += two == "<>" || two == "<=" || two == ">=" || two == "!=" ? 2 : 1;
                    toks.Add(new Tok('o', sql.Substring(start, i - start)));
                }
            }
            return toks;
        }

        // The index after the statement that starts at i: T-SQL needs no semicolon between statements,
        // so a statement also ends where the next one starts, outside parentheses and CASE ... END.
        public static int FindEnd(List<Tok> toks, int i)
        {
            int depth = 0, cases = 0;
            for (int k = i + 1; k < toks.Count; k++)
            {
                Tok t = toks[k];
                if (t.Text == "(")
                    depth++;
                else if (t.Text == ")")
                    depth--;
                else if (t.Is("CASE"))
                    cases++;
                else if (t.Is("END") && cases > 0)
                    cases--;
                else if (depth == 0 && cases == 0 && (t.Text == ";" || (t.Kind == 'i' && Starters.Contains(t.Text.ToUpperInvariant())
                    && !toks[k - 1].Is("UNION") && !toks[k - 1].Is("ALL"))))
                    return k;
            }
            return toks.Count;
        }

        // A statement, or an expression, in SQLite's dialect; bits gets the names of the select items
        // that are a cast to bit, which SQLite returns as integers.
        public static string Translate(List<Tok> toks, HashSet<string> bits = null)
        {
            StringBuilder sql = new StringBuilder();
            Stack<(int Depth, string Count)> limits = new Stack<(int, string)>();
            int depth = 0;
            bool bit = false;
            for (int k = 0; k < toks.Count; k++)
            {
                Tok t = toks[k];
                Tok next = k + 1 < toks.Count ? toks[k + 1] : default;
                Tok previous = k > 0 ? toks[k - 1] : default;
                string text = t.Text;
                if (depth == 1 && t.Is("bit") && previous.Is("AS"))
                    bit = true;
                else if (depth == 0 && (t.Text == "," || t.Is("AS")))
                {
                    if (bit && t.Is("AS"))
                        bits?.Add(next.Text);
                    bit = false;
                }
                if (t.IsName && next.Text == "." && t.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                {
                    k++;
                    continue;
                }
                if (t.IsName && next.Text == "." && (t.Is("sys") || t.Is("INFORMATION_SCHEMA")))
                {
                    text = t.Text + "_" + toks[k + 2].Text;
                    k += 2;
                }
                else if (t.Is("TOP") && next.Text == "(")
                {
                    limits.Push((depth, toks[k + 2].Text));
                    k += 3;
                    continue;
                }
                else if (t.Is("max") && previous.Text == "(" && next.Text == ")")
                {
                    // nvarchar(max): SQLite keeps no lengths
                    sql.Length = sql.ToString().LastIndexOf('(');
                    depth--;
                    k++;
                    continue;
                }
                else if ((t.Is("INSERT") && !next.Is("INTO")) || (t.Is("DELETE") && !next.Is("FROM")))
                    text += t.Is("INSERT") ? " INTO" : " FROM";
                else if (t.Is("scope_identity"))
                    text = "last_insert_rowid";
                else if (t.Is("ISNULL"))
                    text = "ifnull";
                else if (t.Kind == 'q')
                    text = "\"" + t.Text.Replace("\"", "\"\"") + "\"";
                else if (t.Kind == 's')
                    text = "'" + t.Text.Replace("'", "''") + "'";
                else if (t.Kind == 'b')
                    text = "X'" + t.Text + "'";
                else if (t.Kind == 'v' && t.Text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase))
                    text = "changes()";
                else if (t.Text == "+" && (previous.Kind == 's' || next.Kind == 's'))
                    text = "COLLATE NOCASE ||"; // compared as the database's CI collation does
                else if (t.Text == "(")
                    depth++;
                else if (t.Text == ")")
                {
                    if (limits.Count > 0 && limits.Peek().Depth == depth)
                        sql.Append(" LIMIT ").Append(limits.Pop().Count);
                    depth--;
                }
                sql.Append(' ').Append(text);
            }
            while (limits.Count > 0)
                sql.Append(" LIMIT ").Append(limits.Pop().Count);
            return sql.ToString();
        }

        // CREATE TABLE: column types are kept as SQLite's declared types, which the result sets read back;
        // an IDENTITY column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT.
        public static string TranslateCreateTable(List<Tok> toks)
        {
            int k = toks.FindIndex(t => t.Text == "(");
            string table = toks[k - 1].Text;
            List<string> columns = new List<string>();
            string identity = null;
            List<List<Tok>> items = Split(toks, k);
            foreach (List<Tok> whole in items)
            {
                int constraint = whole.FindIndex(t => t.Is("CONSTRAINT") || t.Is("PRIMARY"));
                List<Tok> item = constraint < 0 ? whole : whole.GetRange(0, constraint);
                if (item.Count == 0)
                    continue;
                string type = item[1].Text.ToLowerInvariant();
                int m = 2;
                if (m < item.Count && item[m].Text == "(")
                {
                    string length = item[m + 1].Text;
                    type += length.Equals("max", StringComparison.OrdinalIgnoreCase) ? "" : "(" + string.Concat(item.Skip(m + 1).TakeWhile(t => t.Text != ")").Select(t => t.Text)) + ")";
                    m = item.FindIndex(m, t => t.Text == ")") + 1;
                }
                string column = "\"" + item[0].Text + "\" ";
                // IDENTITY(seed, increment) always becomes AUTOINCREMENT starting at 1 with step
                // 1, where SQL Server honours the given seed and increment.
                if (item.Any(t => t.Is("IDENTITY")))
                {
                    identity = item[0].Text;
                    column += "INTEGER PRIMARY KEY AUTOINCREMENT";
                }
                else
                    column += type;
                if (item.Skip(m).Select(t => t.Text.ToUpperInvariant()).Contains("NOT"))
                    column += " NOT NULL";
                // SQLite's NOCASE folds only ASCII letters, while SQL Server's case-insensitive
                // collations also fold accented and other non-ASCII letters.
                if (type.Contains("char") || type == "xml")
                    column += " COLLATE NOCASE";
                columns.Add(column);
            }
            foreach (List<Tok> whole in items)
            {
                int key = whole.FindIndex(t => t.Is("KEY"));
                if (key < 0)
                    continue;
                int open = whole.FindIndex(key, t => t.Text == "(");
                List<string> keys = whole.Skip(open + 1).TakeWhile(t => t.Text != ")").Where(t => t.IsName && !t.Is("ASC") && !t.Is("DESC")).Select(t => "\"" + t.Text + "\"").ToList();
                if (!(keys.Count == 1 && keys[0] == "\"" + identity + "\""))
                    columns.Add("PRIMARY KEY (" + string.Join(", ", keys) + ")");
            }
            return "CREATE TABLE \"" + table + "\" (" + string.Join(", ", columns) + ")";
        }

        // CREATE [UNIQUE] [NON]CLUSTERED INDEX name ON table (columns), INCLUDE, WITH and ON left out
        public static string TranslateCreateIndex(List<Tok> toks)
        {
            int on = toks.FindIndex(t => t.Is("ON"));
            int open = toks.FindIndex(on, t => t.Text == "(");
            int close = toks.FindIndex(open, t => t.Text == ")");
            return "CREATE " + (toks[1].Is("UNIQUE") ? "UNIQUE " : "") + "INDEX \"" + toks[on - 1].Text + "\" ON \"" + toks[open - 1].Text + "\" ("
                + Translate(toks.GetRange(open + 1, close - open - 1)) + ")";
        }

        // The comma separated items inside the parentheses that open at index open.
        private static List<List<Tok>> Split(List<Tok> toks, int open)
        {
            List<List<Tok>> items = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            for (int k = open + 1; k < toks.Count; k++)
            {
                if (toks[k].Text == ")" && depth == 0)
                    break;
                if (toks[k].Text == "(")
                    depth++;
                else if (toks[k].Text == ")")
                    depth--;
                if (toks[k].Text == "," && depth == 0)
                    items.Add(new List<Tok>());
                else
                    items[items.Count - 1].Add(toks[k]);
            }
            return items;
        }
    }
}
