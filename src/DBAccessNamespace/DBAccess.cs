/*
 * Wraps a single OleDb connection to a database file and runs schema and statement helpers against
 * it. Connect tries two Jet provider strings in turn. Check reconnects on demand when the
 * connection is missing or not open. Every public operation takes a lock on the shared Sync
 * object, and errors are reported through the strerror out-parameter and a tCode result rather
 * than thrown. Connection errors, and only those, are also sent to the optional logger. The
 * helpers use Connection as it stands, so Connect or Check must succeed before they are called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using CommonNamespace;

namespace DBAccessNamespace
{
    class DBAccess
    {
        /// <summary>
        /// Replaced on every Connect attempt and set to null by Disconnect; it is null both before
        /// the first connect and after a failed one.
        /// </summary>
        private OleDbConnection _conn;
        private ILogger _logger;
        /// <summary>
        /// Settable so that several instances can share one lock object. Monitor locks are
        /// re-entrant, so Check can call Connect and Disconnect while already holding it.
        /// </summary>
        private object _sync = new object();
        private string _dbFilePath = "";

        public DBAccess(ILogger logger)
        {
            _logger = logger;
        }
        public string DBFilePath
        {
            get { return _dbFilePath; }
            set { _dbFilePath = value; }
        }
        public OleDbConnection Connection
        {
            get { return _conn; }
        }
        public object Sync
        {
            get { return _sync; }
            set { _sync = value; }
        }
        /// <summary>
        /// Tries up to two attempts, stopping at the first successful Open. An OleDbException logs
        /// and sets strerror on each attempt and still moves on to the next one. Any other
        /// exception is logged only on the last attempt. The result is sql_ok only if some attempt
        /// opened.
        /// </summary>
        public virtual tCode Connect(ref string strerror)
        {
            int i;
            int count = 2;
            tCode code = tCode.sql_fail;
            string provider = "";
            lock (_sync)
                for (i = 0; i < count; i++)
                {
                    try
                    {
                        // The first attempt uses the Jet 4.0 provider string and the second uses
                        // the other provider name. The data source and credentials are the same in
                        // both.
                        if (i == 0)
                            provider = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                                        "Data Source=" + _dbFilePath + ";" +
                                        "User Id=admin;" +
                                        "Password=;";
                        else
                            provider = "Provider=Microsoft.Jet.OLEDB.12.0;" +
                                        "Data Source=" + _dbFilePath + ";" +
                                        "User Id=admin;" +
                                        "Password=;";
                        // Any connection left from an earlier call or attempt is disposed before a
                        // new one is built, so at most one is held.
                        if (_conn != null)
                        {
                            _conn.Dispose();
                            _conn = null;
                        }
                        _conn = new OleDbConnection();
                        _conn.ConnectionString = provider;
                        _conn.Open();
                        code = tCode.sql_ok;
                        break;
                    }
                    catch (OleDbException e1)
                    {
                        // _conn can be null here if the failure happened before the new connection
                        // was assigned. The empty catch absorbs the resulting exception, so the
                        // error path itself never throws.
                        try
                        {
                            _conn.Dispose();
                            _conn = null;
                        }
                        catch (Exception)
                        {
                        }
                        strerror = "Ошибка при попытке открытия базы данных (тип1, DBAccess::Connect): " + e1.Message;
                        AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                        code = tCode.sql_fail;
                    }
                    catch (Exception e2)
                    {
                        try
                        {
                            _conn.Dispose();
                            _conn = null;
                        }
                        catch (Exception)
                        {
                        }
                        if (i == count - 1)
                        {
                            strerror = "Ошибка при попытке открытия базы данных (тип2, DBAccess::Connect): " + e2.Message;
                            AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                            code = tCode.sql_fail;
                        }
                    }
                }
            return code;
        }
        /// <summary>
        /// Closes the connection if one exists and always leaves _conn null afterwards, even when
        /// Close throws. The result is sql_ok only if no exception occurred.
        /// </summary>
        public virtual tCode Disconnect(ref string strerror)
        {
            tCode code = tCode.sql_fail;
            lock (_sync)
            {
                try
                {
                    if (_conn != null)
                        _conn.Close();
                    code = tCode.sql_ok;

                }
                catch (OleDbException e1)
                {
                    strerror = "Ошибка при попытке закрытия базы данных (тип1, DBAccess::Disconnect): " + e1.Message;
                    AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception e2)
                {
                    strerror = "Ошибка при попытке закрытия базы данных (тип2, DBAccess::Disconnect): " + e2.Message;
                    AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                _conn = null;
            }
            return code;
        }
        /// <summary>
        /// A null connection leads to a Connect. A connection in any state other than Open is first
        /// disconnected and then reconnected. It returns true only when an open connection is in
        /// place afterwards.
        /// </summary>
        public virtual bool Check(ref string strerror)
        {
            lock (_sync)
            {
                try
                {
                    if (_conn == null)
                    {
                        if (Connect(ref strerror) != tCode.sql_ok)
                            return false;
                    }
                    else if (_conn.State != System.Data.ConnectionState.Open)
                    {
                        Disconnect(ref strerror);
                        if (Connect(ref strerror) != tCode.sql_ok)
                            return false;
                    }
                    return true;
                }
                catch (OleDbException e1)
                {
                    strerror = "Ошибка при проверке соединения с базой данных (тип1, DBAccess::Check): " + e1.Message;
                    AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                    return false;
                }
                catch (Exception e2)
                {
                    strerror = "Ошибка при проверке соединения с базой данных (тип2, DBAccess::Check): " + e2.Message;
                    AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                    return false;
                }
            }
        }


        /// <summary>
        /// The text of name is placed right after CREATE TABLE without change, so it must contain
        /// whatever else the statement needs. Errors set strerror but are not logged.
        /// </summary>
        public tCode CreateTable(string name, ref string strerror)
        {
            tCode code = tCode.sql_fail;
            lock (Sync)
            {
                try
                {
                    string query = string.Format("CREATE TABLE {0}", name);
                    using (OleDbCommand cmd = new OleDbCommand())
                    {
                        cmd.Connection = this.Connection;
                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();
                    }
                    code = tCode.sql_ok;
                }
                catch (OleDbException e1)
                {
                    strerror = "Ошибка при создании таблицы (тип1, DBAccess::CreateTable): " + e1.Message;
                }
                catch (Exception e2)
                {
                    strerror = "Ошибка при создании таблицы (тип2, DBAccess::CreateTable): " + e2.Message;
                }
            }
            return code;
        }


        /// <summary>
        /// Each column is added with an ALTER TABLE followed by an UPDATE. The UPDATE writes the
        /// default into rows that already exist, since the DEFAULT clause only affects later
        /// inserts.
        /// </summary>
        public tCode CreateTable_Columns(string table, DBParDescr[] descr, ref string strerror)
        {
            int i;
            tCode code = tCode.sql_fail;
            DBParDescr cur = null;
            lock (Sync)
            {
                try
                {
                    string query = "";

                    using (OleDbCommand cmd = new OleDbCommand())
                    {
                        for (i = 0; i < descr.Length; i++)
                        {
                            // A failing column only overwrites strerror and the loop goes on to
                            // the next one. The method still returns sql_ok, with strerror holding
                            // the last column error.
                            try
                            {
                                cur = descr[i];

                                query = string.Format("ALTER TABLE {0} ADD {1} {2} DEFAULT {3}",
                                                      table, cur.Name, cur.Type, cur.Default);
                                // ExtInfo, when it is non-empty, is appended after the DEFAULT
                                // clause separated by a space.
                                if (cur.ExtInfo != null && cur.ExtInfo != "")
                                    query += " " + cur.ExtInfo;
                                cmd.Connection = this.Connection;
                                cmd.CommandText = query;
                                cmd.ExecuteNonQuery();

                                query = string.Format("UPDATE {0} SET {1}={2}", table, cur.Name, cur.Default);
                                cmd.Connection = this.Connection;
                                cmd.CommandText = query;
                                cmd.ExecuteNonQuery();
                            }
                            catch (OleDbException e1)
                            {
                                strerror = "Ошибка при создании таблицы (тип1, DBAccess::CreateTable_Columns): " + e1.Message;
                            }
                            catch (Exception e2)
                            {
                                strerror = "Ошибка при создании таблицы (тип2, DBAccess::CreateTable_Columns): " + e2.Message;
                            }
                        }
                    }
                    code = tCode.sql_ok;
                }
                catch (OleDbException e1)
                {
                    strerror = "Ошибка при создании таблицы (тип1.2, CreateTable): " + e1.Message;
                }
                catch (Exception e2)
                {
                    strerror = "Ошибка при создании таблицы (тип2.2, CreateTable): " + e2.Message;
                }
            }
            return code;
        }


        /// <summary>
        /// Rebuilds the value from whole seconds down, dropping milliseconds and ticks. The result
        /// has DateTimeKind.Unspecified.
        /// </summary>
        public static DateTime GetDateTime(DateTime par)
        {
            return new DateTime(par.Year, par.Month, par.Day, par.Hour, par.Minute, par.Second);
        }

        public void AddExceptionToLogger(string msg)
        {
            if (_logger != null)
                _logger.AddMessage(CommunicationsNamespace.ClassError.exception_error, 0, msg);
        }

        /// <summary>
        /// Produces "year-month-day hour:minute:second" with each part padded to at least two
        /// digits, so 9 becomes "09".
        /// </summary>
        public static string GetStrDate(DateTime tm)
        {
            return string.Format("{0}-{1}-{2} {3}:{4}:{5}", tm.Year.ToString("D2"), tm.Month.ToString("D2"), tm.Day.ToString("D2"),
                                                            tm.Hour.ToString("D2"), tm.Minute.ToString("D2"), tm.Second.ToString("D2"));
        }


        /// <summary>
        /// Clears columns first, so after a failure the list may be empty or partly filled.
        /// </summary>
        public tCode GetTableColumnsList(string table, List<string> columns, ref string strerror)
        {
            int i;
            string col;
            tCode code = tCode.sql_fail;
            lock (Sync)
            {
                OleDbDataReader reader = null;
                try
                {
                    columns.Clear();

                    // The condition 1 = 0 returns no rows, but the reader still exposes the schema
                    // table. Each of its rows describes one column, and its ColumnName is
                    // collected in column order.
                    string query = string.Format("SELECT * FROM {0} WHERE 1 = 0", table);

                    using (OleDbCommand cmd = new OleDbCommand())
                    {
                        cmd.Connection = this.Connection;
                        cmd.CommandText = query;
                        using (reader = cmd.ExecuteReader())
                        {
                            DataTable tbl = reader.GetSchemaTable();
                            if (tbl != null)
                                for (i = 0; i < tbl.Rows.Count; i++)
                                {
                                    DataRow dr = tbl.Rows[i];
                                    col = (string)dr["ColumnName"];
                                    columns.Add(col);
                                }
                        }
                    }

                    code = tCode.sql_ok;
                }
                catch (OleDbException e1)
                {
                    strerror = "Ошибка при анализе таблицы (тип1.2, GetTableColumnsList): " + e1.Message;
                }
                catch (Exception e2)
                {
                    strerror = "Ошибка при анализе таблицы (тип2.2, GetTableColumnsList): " + e2.Message;
                }
            }
            return code;
        }

        /// <summary>
        /// Runs any non-query statement on the current connection under the lock. Errors are
        /// reported only through strerror and the sql_fail code; nothing is logged.
        /// </summary>
        public tCode ExecuteQuery(string strQuery, ref string strerror)
        {
            tCode code = tCode.sql_fail;
            lock (Sync)
            {
                try
                {
                    using (OleDbCommand myCommand = new OleDbCommand())
                    {
                        myCommand.Connection = this.Connection;
                        myCommand.CommandText = strQuery;
                        myCommand.ExecuteNonQuery();
                    }
                    code = tCode.sql_ok;
                }
                catch (OleDbException e1)
                {
                    strerror = "Ошибка при выполнении запроса (тип1, DBAccess::ExecuteQuery): " + e1.Message;
                }
                catch (Exception e2)
                {
                    strerror = "Ошибка при выполнении запроса (тип2, DBAccess::ExecuteQuery): " + e2.Message;
                }
            }
            return code;
        }
    }
}
