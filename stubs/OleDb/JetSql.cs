// Stand-in for the Access (Jet OLE DB) engine on SQLite, used off Windows: rewrites Jet SQL text into SQLite SQL.
namespace System.Data.OleDb
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    /// <summary>One lexical token, with the whitespace that preceded it, so text can be rebuilt as written.</summary>
    internal sealed class JetToken
    {
        // w word, q [bracketed] name, s 'string', S "string", n number, d #date#, p parameter,
        // v @@variable, o operator/punctuation, e trailing whitespace.
        public string Ws;
        public string Text;
        public char Kind;

        public JetToken(string ws, string text, char kind)
        {
            Ws = ws;
            Text = text;
            Kind = kind;
        }

        public bool Is(string word)
        {
            return Kind == 'w' && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsOp(string op)
        {
            return Kind == 'o' && Text == op;
        }

        /// <summary>Name as stored: [x] and x both give x.</summary>
        public string Name
        {
            get { return Kind == 'q' ? Text.Substring(1, Text.Length - 2) : Text; }
        }
    }

    /// <summary>What one Jet statement turns into.</summary>
    internal sealed class JetStatement
    {
        public string Sql;              // SQLite text, parameters named @jetp0, @jetp1, ...
        public int ParamCount;          // placeholders in the Jet text, in order
        public string AddTable;         // set for ALTER TABLE t ADD col ...: run by JetSql.AddColumn
        public string AddColumnName;
        public string AddColumnDef;     // SQLite column definition
        public bool AddColumnIsKey;     // PRIMARY KEY / COUNTER: SQLite cannot ADD it, the table is rebuilt
    }

    internal static class JetSql
    {
        /// <summary>
        /// Column given to a table created as "CREATE TABLE t" with no columns (SQLite needs one). It
        /// is never shown to readers and is dropped when the first real column is added.
        /// </summary>
        public const string Placeholder = "__jet_no_columns__";

        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public static string FormatDate(DateTime d)
        {
            return d.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        // ---------------------------------------------------------------- tokens

        public static List<JetToken> Tokenize(string sql)
        {
            List<JetToken> list = new List<JetToken>();
            int i = 0, n = sql.Length;
            while (true)
            {
                int ws0 = i;
                while (i < n && char.IsWhiteSpace(sql[i])) i++;
                string ws = sql.Substring(ws0, i - ws0);
                if (i >= n)
                {
                    if (ws.Length > 0) list.Add(new JetToken(ws, "", 'e'));
                    break;
                }
                int s = i;
                char c = sql[i];
                char kind;
                if (c == '\'' || c == '"')
                {
                    i++;
                    while (true)
                    {
                        if (i >= n)
                            throw new OleDbException(string.Format("Syntax error in string in query expression '{0}'.", sql.Substring(s)));
                        if (sql[i] == c)
                        {
                            if (i + 1 < n && sql[i + 1] == c) { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    kind = c == '\'' ? 's' : 'S';
                }
                else if (c == '[' || c == '#')
                {
                    int e = sql.IndexOf(c == '[' ? ']' : '#', i + 1);
                    if (e < 0)
                        throw new OleDbException(string.Format("Syntax error in query expression '{0}'.", sql.Substring(s)));
                    i = e + 1;
                    kind = c == '[' ? 'q' : 'd';
                }
                else if (c == '@' || c == '?')
                {
                    kind = 'p';
                    i++;
                    if (c == '@' && i < n && sql[i] == '@') { kind = 'v'; i++; }
                    if (c == '@')
                        while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_')) i++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$')) i++;
                    kind = 'w';
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E'))
                    {
                        int j = i + 1;
                        if (j < n && (sql[j] == '+' || sql[j] == '-')) j++;
                        if (j < n && char.IsDigit(sql[j]))
                        {
                            i = j;
                            while (i < n && char.IsDigit(sql[i])) i++;
                        }
                    }
                    kind = 'n';
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : "";
                    i += (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||") ? 2 : 1;
                    kind = 'o';
                }
                list.Add(new JetToken(ws, sql.Substring(s, i - s), kind));
            }
            return list;
        }

        public static string Join(List<JetToken> tokens)
        {
            StringBuilder sb = new StringBuilder();
            foreach (JetToken t in tokens)
                sb.Append(t.Ws).Append(t.Text);
            return sb.ToString();
        }

        /// <summary>Index of the first token at bracket depth 0 (from start) that is the word, or -1.</summary>
        private static int FindTop(List<JetToken> t, int start, int end, string word)
        {
            int depth = 0;
            for (int i = start; i < end; i++)
            {
                if (t[i].IsOp("(")) depth++;
                else if (t[i].IsOp(")")) depth--;
                else if (depth == 0 && (t[i].Is(word) || t[i].IsOp(word))) return i;
            }
            return -1;
        }

        /// <summary>Splits tokens [start, end) at commas of bracket depth 0.</summary>
        public static List<List<JetToken>> SplitTop(List<JetToken> t, int start, int end)
        {
            List<List<JetToken>> parts = new List<List<JetToken>>();
            List<JetToken> cur = new List<JetToken>();
            int depth = 0;
            for (int i = start; i < end; i++)
            {
                if (t[i].IsOp("(")) depth++;
                else if (t[i].IsOp(")")) depth--;
                if (depth == 0 && t[i].IsOp(","))
                {
                    parts.Add(cur);
                    cur = new List<JetToken>();
                    continue;
                }
                cur.Add(t[i]);
            }
            parts.Add(cur);
            return parts;
        }

        private static List<JetToken> Slice(List<JetToken> t, int start, int end)
        {
            return t.GetRange(start, Math.Max(0, end - start));
        }

        /// <summary>Number of tokens before a trailing ';' and whitespace.</summary>
        private static int BodyEnd(List<JetToken> t)
        {
            int end = t.Count;
            while (end > 0 && (t[end - 1].Kind == 'e' || t[end - 1].IsOp(";"))) end--;
            return end;
        }

        private static string Text(List<JetToken> t)
        {
            return Join(t).Trim();
        }

        // ---------------------------------------------------------------- statements

        public static JetStatement Translate(string jet)
        {
            List<JetToken> t = Tokenize(jet ?? "");
            JetStatement st = new JetStatement();

            // Literals and placeholders first; the statement rewrites below work on the result.
            foreach (JetToken tok in t)
            {
                switch (tok.Kind)
                {
                    case 'd':
                        tok.Text = "'" + FormatDate(ParseDateLiteral(tok.Text)) + "'";
                        tok.Kind = 's';
                        break;
                    case 'S':   // Jet reads "text" as a string literal, SQLite as a name
                        tok.Text = "'" + tok.Text.Substring(1, tok.Text.Length - 2).Replace("\"\"", "\"").Replace("'", "''") + "'";
                        tok.Kind = 's';
                        break;
                    case 'p':   // by position: the k-th placeholder is bound to the k-th parameter
                        tok.Text = "@jetp" + st.ParamCount++;
                        break;
                    case 'v':
                        if (string.Equals(tok.Text, "@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                        {
                            tok.Text = "last_insert_rowid()";
                            tok.Kind = 'o';
                        }
                        break;
                }
            }

            int end = BodyEnd(t);
            if (end >= 3 && t[0].Is("CREATE") && t[1].Is("TABLE"))
                st.Sql = CreateTable(t, end);
            else if (end >= 5 && t[0].Is("ALTER") && t[1].Is("TABLE") && t[3].Is("ADD") && !t[4].Is("CONSTRAINT"))
                AlterAdd(t, end, st);
            else if (end >= 2 && t[0].Is("SELECT"))
                st.Sql = SelectTop(t, end);
            else if (end >= 3 && t[0].Is("DELETE") && t[1].IsOp("*") && t[2].Is("FROM"))
            {
                t.RemoveAt(1);      // DELETE * FROM t  ->  DELETE FROM t
                st.Sql = Join(t);
            }
            else if (end >= 4 && t[0].Is("UPDATE") && (t[2].Is("INNER") || t[2].Is("JOIN")))
                st.Sql = UpdateJoin(t, end);
            if (st.Sql == null && st.AddTable == null)
                st.Sql = Join(t);
            return st;
        }

        /// <summary>
        /// Jet date literal: #yyyy-MM-dd HH:mm:ss#, #yyyy-MM-dd#, or US #M/d/yyyy[ H:mm:ss]#. Dates are
        /// stored as 'yyyy-MM-dd HH:mm:ss' text, so text comparison orders them.
        /// </summary>
        private static DateTime ParseDateLiteral(string lit)
        {
            string s = lit.Substring(1, lit.Length - 2).Trim();
            string[] formats = {
                "yyyy-M-d H:m:s", "yyyy-M-d H:m", "yyyy-M-d",
                "M/d/yyyy H:m:s", "M/d/yyyy h:m:s tt", "M/d/yyyy H:m", "M/d/yyyy"
            };
            DateTime d;
            if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d))
                return d;
            throw new OleDbException(string.Format("Syntax error in date in query expression '{0}'.", lit));
        }

        /// <summary>
        /// CREATE TABLE t            ->  CREATE TABLE t ("__jet_no_columns__" INTEGER)
        /// CREATE TABLE t (defs...)  ->  same, each column type translated.
        /// </summary>
        private static string CreateTable(List<JetToken> t, int end)
        {
            string head = Text(Slice(t, 0, 3));
            if (end == 3)
                return head + " (\"" + Placeholder + "\" INTEGER)";
            if (!t[3].IsOp("(") || !t[end - 1].IsOp(")"))
                return null;
            List<string> defs = new List<string>();
            foreach (List<JetToken> def in SplitTop(t, 4, end - 1))
            {
                bool key;
                defs.Add(ColumnDef(def, out key));
            }
            return head + " (" + string.Join(", ", defs.ToArray()) + ")";
        }

        /// <summary>ALTER TABLE t ADD [COLUMN] def: executed by AddColumn, which may rebuild the table.</summary>
        private static void AlterAdd(List<JetToken> t, int end, JetStatement st)
        {
            int at = t[4].Is("COLUMN") ? 5 : 4;
            List<JetToken> def = Slice(t, at, end);
            if (def.Count < 2)
                throw new OleDbException("Syntax error in field definition.");
            st.AddTable = t[2].Name;
            st.AddColumnName = def[0].Name;
            st.AddColumnDef = ColumnDef(def, out st.AddColumnIsKey);
        }

        /// <summary>
        /// Jet column definition -> SQLite. Types: COUNTER -> INTEGER PRIMARY KEY AUTOINCREMENT (its
        /// DEFAULT and PRIMARY KEY dropped); INTEGER/LONG -> INTEGER; SINGLE; DATETIME; DATE;
        /// STRING(n)/TEXT(n) -> VARCHAR(n), STRING -> VARCHAR(255). The declared type is what the
        /// reader uses to hand values back as Int32/Single/DateTime/String.
        /// </summary>
        private static string ColumnDef(List<JetToken> def, out bool key)
        {
            key = false;
            if (def.Count < 2 || def[1].Kind != 'w')
                return Text(def);
            string name = "\"" + def[0].Name.Replace("\"", "\"\"") + "\"";
            string type = def[1].Text.ToUpperInvariant();
            int i = 2;
            string size = null;
            if (i < def.Count && def[i].IsOp("("))
            {
                int close = def.FindIndex(i, x => x.IsOp(")"));
                if (close < 0) throw new OleDbException("Syntax error in field definition.");
                size = Text(Slice(def, i + 1, close));
                i = close + 1;
            }
            List<JetToken> rest = Slice(def, i, def.Count);

            string sqlType;
            switch (type)
            {
                case "COUNTER":
                case "AUTOINCREMENT":
                    key = true;
                    RemoveClause(rest, "DEFAULT");
                    RemoveClause(rest, "PRIMARY");
                    sqlType = "INTEGER PRIMARY KEY AUTOINCREMENT";
                    break;
                case "INTEGER":
                case "LONG":
                    sqlType = "INTEGER";
                    break;
                case "SINGLE":
                case "DATETIME":
                case "DATE":
                    sqlType = type;
                    break;
                case "STRING":
                case "TEXT":
                    sqlType = "VARCHAR(" + (size ?? "255") + ")";
                    break;
                default:
                    sqlType = size == null ? type : type + "(" + size + ")";
                    break;
            }
            if (FindTop(rest, 0, rest.Count, "PRIMARY") >= 0)
                key = true;
            string tail = Text(rest);
            return name + " " + sqlType + (tail.Length > 0 ? " " + tail : "");
        }

        /// <summary>Removes "DEFAULT value" or "PRIMARY KEY" from a column definition's tail.</summary>
        private static void RemoveClause(List<JetToken> rest, string word)
        {
            int at = FindTop(rest, 0, rest.Count, word);
            if (at < 0) return;
            int stop = at + 1;
            if (word == "PRIMARY")
            {
                if (stop < rest.Count && rest[stop].Is("KEY")) stop++;
            }
            else
            {
                if (stop < rest.Count && (rest[stop].IsOp("-") || rest[stop].IsOp("+"))) stop++;
                if (stop < rest.Count && rest[stop].IsOp("("))
                {
                    int depth = 0;
                    for (; stop < rest.Count; stop++)
                    {
                        if (rest[stop].IsOp("(")) depth++;
                        else if (rest[stop].IsOp(")") && --depth == 0) { stop++; break; }
                    }
                }
                else if (stop < rest.Count)
                    stop++;
            }
            rest.RemoveRange(at, stop - at);
        }

        /// <summary>SELECT [DISTINCT] TOP n ...  ->  SELECT [DISTINCT] ... LIMIT n</summary>
        private static string SelectTop(List<JetToken> t, int end)
        {
            int at = 1;
            if (t[at].Is("DISTINCT") || t[at].Is("ALL")) at++;
            if (at + 1 >= end || !t[at].Is("TOP") || t[at + 1].Kind != 'n')
                return null;
            if (at + 2 < end && t[at + 2].Is("PERCENT"))
                return null;
            string n = t[at + 1].Text;
            t.RemoveRange(at, 2);
            end -= 2;
            t.Insert(end, new JetToken(" ", "LIMIT " + n, 'o'));
            return Join(t);
        }

        /// <summary>
        /// UPDATE a INNER JOIN b ON c SET a.x = e, ... [WHERE w]  ->
        /// UPDATE a SET x = (SELECT e FROM b WHERE (c) AND (w)), ...
        ///   WHERE EXISTS (SELECT 1 FROM b WHERE (c) AND (w))
        /// (correlated subqueries, so it also runs on SQLite older than 3.33's UPDATE ... FROM).
        /// </summary>
        private static string UpdateJoin(List<JetToken> t, int end)
        {
            JetToken a = t[1];
            int j = t[2].Is("INNER") ? 3 : 2;
            if (!t[j].Is("JOIN") || j + 2 >= end) return null;
            JetToken b = t[j + 1];
            if (!t[j + 2].Is("ON")) return null;
            int set = FindTop(t, j + 3, end, "SET");
            if (set < 0) return null;
            int where = FindTop(t, set + 1, end, "WHERE");
            string on = Text(Slice(t, j + 3, set));
            string cond = "(" + on + ")";
            if (where >= 0)
                cond += " AND (" + Text(Slice(t, where + 1, end)) + ")";
            string from = " FROM " + b.Text + " WHERE " + cond;

            List<string> sets = new List<string>();
            foreach (List<JetToken> asg in SplitTop(t, set + 1, where >= 0 ? where : end))
            {
                int eq = asg.FindIndex(x => x.IsOp("="));
                if (eq < 1) return null;
                // Target a.x or x: SQLite names only the column; a column of b cannot be set.
                if (eq == 3 && asg[1].IsOp(".") && !string.Equals(asg[0].Name, a.Name, StringComparison.OrdinalIgnoreCase))
                    return null;
                if (eq != 1 && eq != 3) return null;
                string value = Text(Slice(asg, eq + 1, asg.Count));
                sets.Add(asg[eq - 1].Text + " = (SELECT " + value + from + ")");
            }
            return "UPDATE " + a.Text + " SET " + string.Join(", ", sets.ToArray())
                + " WHERE EXISTS (SELECT 1" + from + ")";
        }
    }
}
