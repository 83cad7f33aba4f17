// Stand-in for the Access (Jet OLE DB) engine on SQLite, used off Windows: opens the "Data Source" file as a SQLite database.
namespace System.Data.OleDb
{
    using System.Data.Common;
    using System.IO;
    using Mono.Data.Sqlite;

    public sealed class OleDbConnection : IDisposable
    {
        private SqliteConnection _sqlite;

        public OleDbConnection()
        {
            ConnectionString = "";
        }

        /// <summary>Only "Data Source" is used; Provider, User Id and Password are accepted and ignored.</summary>
        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return _sqlite != null && _sqlite.State == ConnectionState.Open ? ConnectionState.Open : ConnectionState.Closed; }
        }

        internal SqliteConnection Sqlite
        {
            get { return _sqlite; }
        }

        /// <summary>
        /// Like Jet, the file must already exist (SQLite alone would create it). A zero-byte file is
        /// an empty database. A file that is not SQLite (e.g. a real Jet .mdb) fails here.
        /// </summary>
        public void Open()
        {
            if (_sqlite != null)
                throw new InvalidOperationException("The connection is already open.");

            string path = DataSourcePath(ConnectionString);
            if (!File.Exists(path))
                throw new OleDbException(string.Format("Could not find file '{0}'.", path));

            SqliteConnectionStringBuilder b = new SqliteConnectionStringBuilder();
            b.DataSource = path;
            b.FailIfMissing = true;
            SqliteConnection conn = new SqliteConnection(b.ToString());
            try
            {
                conn.Open();
                // Forces SQLite to read the header, so a foreign file is reported at Open as Jet does.
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT count(*) FROM sqlite_master";
                    cmd.ExecuteScalar();
                }
            }
            catch (SqliteException e)
            {
                conn.Dispose();
                throw OleDbException.FromSqlite(e);
            }
            _sqlite = conn;
        }

        public void Close()
        {
            if (_sqlite != null)
            {
                _sqlite.Dispose();
                _sqlite = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// "Data Source" of the OLE DB string as a local path: '\' read as '/', a relative path taken
        /// from the current directory.
        /// </summary>
        private static string DataSourcePath(string connectionString)
        {
            DbConnectionStringBuilder b = new DbConnectionStringBuilder();
            b.ConnectionString = connectionString ?? "";
            object value;
            if (!b.TryGetValue("Data Source", out value) || value == null || value.ToString().Trim() == "")
                throw new OleDbException("The connection string has no Data Source.");
            string path = value.ToString().Trim().Replace('\\', '/');
            return Path.GetFullPath(path);
        }
    }
}
