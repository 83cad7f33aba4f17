// Stand-in for the Access (Jet OLE DB) engine on SQLite, used off Windows: runs Jet SQL, translated by JetSql, on the SQLite file.
namespace System.Data.OleDb
{
    using System.Collections.Generic;
    using Mono.Data.Sqlite;

    public sealed class OleDbCommand : IDisposable
    {
        private readonly OleDbParameterCollection _parameters = new OleDbParameterCollection();

        public OleDbCommand()
        {
            CommandText = "";
        }

        public OleDbConnection Connection { get; set; }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters
        {
            get { return _parameters; }
        }

        public int ExecuteNonQuery()
        {
            SqliteConnection conn = OpenConnection("ExecuteNonQuery");
            JetStatement st = JetSql.Translate(CommandText);
            try
            {
                if (st.AddTable != null)
                {
                    AddColumn(conn, st);
                    return 0;
                }
                using (SqliteCommand cmd = Prepare(conn, st))
                    return cmd.ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                throw OleDbException.FromSqlite(e);
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            SqliteConnection conn = OpenConnection("ExecuteReader");
            JetStatement st = JetSql.Translate(CommandText);
            if (st.AddTable != null)
                throw new OleDbException("ALTER TABLE returns no rows.");
            SqliteCommand cmd = Prepare(conn, st);
            try
            {
                return new OleDbDataReader(cmd, cmd.ExecuteReader());
            }
            catch (SqliteException e)
            {
                cmd.Dispose();
                throw OleDbException.FromSqlite(e);
            }
        }

        /// <summary>First column of the first row, typed as Jet would (SELECT @@IDENTITY gives Int32); null without rows.</summary>
        public object ExecuteScalar()
        {
            using (OleDbDataReader reader = ExecuteReader())
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
        }

        /// <summary>
        /// The body is empty: the SQLite commands made here are disposed where they are used or by
        /// the returned reader. System.Data's OleDbCommand differs: its Dispose releases the
        /// provider command it holds.
        /// </summary>
        public void Dispose()
        {
        }

        private SqliteConnection OpenConnection(string method)
        {
            if (Connection == null)
                throw new InvalidOperationException(method + ": Connection property has not been initialized.");
            if (Connection.State != ConnectionState.Open)
                throw new InvalidOperationException(method + " requires an open and available Connection. The connection's current state is closed.");
            return Connection.Sqlite;
        }

        /// <summary>Binds the k-th parameter to the k-th placeholder, converting values to how they are stored.</summary>
        private SqliteCommand Prepare(SqliteConnection conn, JetStatement st)
        {
            List<OleDbParameter> items = _parameters.Items;
            if (st.ParamCount > items.Count)
                throw new OleDbException("No value given for one or more required parameters.");
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = st.Sql;
            for (int k = 0; k < st.ParamCount; k++)
            {
                object v = items[k].Value;
                if (v == null)
                {
                    cmd.Dispose();
                    throw new OleDbException(string.Format("Parameter {0} has no default value.", items[k].Name));
                }
                if (v is DateTime)
                    v = JetSql.FormatDate((DateTime)v);
                else if (v is float)
                    v = (double)(float)v;
                else if (v is bool)
                    v = (bool)v ? -1 : 0;
                cmd.Parameters.Add(new SqliteParameter("@jetp" + k, v));
            }
            return cmd;
        }

        private static List<string[]> Query(SqliteConnection conn, string sql, string arg)
        {
            List<string[]> rows = new List<string[]>();
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.Add(new SqliteParameter("@a", arg));
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        string[] row = new string[r.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i), Globalization.CultureInfo.InvariantCulture);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        private static void Exec(SqliteConnection conn, string sql)
        {
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// ALTER TABLE t ADD col ... A plain column is added by SQLite's ALTER TABLE. A key column, or
        /// the first column of a table made by a bare CREATE TABLE, needs the table rebuilt (new table
        /// with the column definitions, rows copied, old one dropped, new one renamed; indexes re-created).
        /// </summary>
        private static void AddColumn(SqliteConnection conn, JetStatement st)
        {
            List<string[]> master = Query(conn,
                "SELECT name, sql FROM sqlite_master WHERE type = 'table' AND name = @a COLLATE NOCASE", st.AddTable);
            if (master.Count == 0)
                throw new OleDbException(string.Format("Cannot find table '{0}'.", st.AddTable));
            string table = master[0][0];

            List<string> columns = new List<string>();
            foreach (string[] row in Query(conn, "SELECT name FROM pragma_table_info(@a)", table))
                columns.Add(row[0]);
            foreach (string c in columns)
                if (string.Equals(c, st.AddColumnName, StringComparison.OrdinalIgnoreCase))
                    throw new OleDbException(string.Format("Field '{0}' already exists in table '{1}'.", st.AddColumnName, table));

            bool placeholder = columns.Remove(JetSql.Placeholder);
            if (!placeholder && !st.AddColumnIsKey)
            {
                Exec(conn, "ALTER TABLE " + Quote(table) + " ADD COLUMN " + st.AddColumnDef);
                return;
            }

            // Column definitions as stored in the table's CREATE statement, minus the placeholder.
            List<JetToken> t = JetSql.Tokenize(master[0][1]);
            int open = t.FindIndex(x => x.IsOp("("));
            int close = t.FindLastIndex(x => x.IsOp(")"));
            List<string> defs = new List<string>();
            foreach (List<JetToken> def in JetSql.SplitTop(t, open + 1, close))
            {
                if (def.Count == 0 || (def[0].Kind == 'S' ? def[0].Text.Trim('"') : def[0].Name) == JetSql.Placeholder)
                    continue;
                if (st.AddColumnIsKey && def.Exists(x => x.Is("PRIMARY")))
                    throw new OleDbException(string.Format("Table '{0}' already has a primary key.", table));
                defs.Add(JetSql.Join(def).Trim());
            }
            defs.Add(st.AddColumnDef);

            List<string> indexes = new List<string>();
            foreach (string[] row in Query(conn,
                "SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = @a AND sql IS NOT NULL", table))
                indexes.Add(row[0]);

            string tmp = table + "__jet_rebuild";
            List<string> quoted = columns.ConvertAll(Quote);
            string list = string.Join(", ", quoted.ToArray());
            Exec(conn, "SAVEPOINT jet_rebuild");
            try
            {
                Exec(conn, "CREATE TABLE " + Quote(tmp) + " (" + string.Join(", ", defs.ToArray()) + ")");
                if (columns.Count > 0)
                    Exec(conn, "INSERT INTO " + Quote(tmp) + " (" + list + ") SELECT " + list + " FROM " + Quote(table));
                Exec(conn, "DROP TABLE " + Quote(table));
                Exec(conn, "ALTER TABLE " + Quote(tmp) + " RENAME TO " + Quote(table));
                foreach (string sql in indexes)
                    Exec(conn, sql);
                Exec(conn, "RELEASE jet_rebuild");
            }
            catch
            {
                Exec(conn, "ROLLBACK TO jet_rebuild");
                Exec(conn, "RELEASE jet_rebuild");
                throw;
            }
        }
    }
}
