// Stand-in for the Access (Jet OLE DB) engine on SQLite, used off Windows: the error type the engine throws.
namespace System.Data.OleDb
{
    using System.Data.Common;

    /// <summary>
    /// Raised for every database-side failure (bad SQL, missing table, duplicate column, unreadable
    /// file). Message carries the engine's text.
    /// </summary>
    public sealed class OleDbException : DbException
    {
        internal OleDbException(string message)
            : base(message)
        {
        }

        internal OleDbException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Wraps a Mono.Data.Sqlite error. Its Message is "category\r\ndetail"; only the SQLite detail
        /// line is kept.
        /// </summary>
        internal static OleDbException FromSqlite(Exception e)
        {
            string msg = e.Message ?? "";
            int nl = msg.IndexOf('\n');
            if (nl >= 0 && nl + 1 < msg.Length)
                msg = msg.Substring(nl + 1).Trim();
            return new OleDbException(msg, e);
        }
    }
}
