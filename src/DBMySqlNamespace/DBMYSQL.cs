/*
 * Keeps one MySqlConnection per instance and guards it, and every command sent through it, with
 * one lock object. The connection string is stored first, either through ConnectionStr or by the
 * five-argument Connect. Connect(ref) then opens a fresh connection, and Check reopens it when it
 * is missing or not open. The DDL helpers and ExecuteQuery run ExecuteNonQuery on Connection as it
 * stands and never open it themselves, so Connect or Check must succeed first. Failures come back
 * as tCode.sql_fail with the message in strerror, and only the connection methods also send that
 * message to the logger. DBParDescr supplies the column name, type and default text for the table
 * helpers.
 */
using System;
using System.Data;
using CommonNamespace;
using MySql.Data;
using MySql.Data.MySqlClient;
using CommunicationsNamespace;

namespace DBMySqlNamespace
{
    class DBMYSQL
    {
        /// <summary>
        /// Null before the first Connect, after a failed Connect and after Disconnect. Check treats
        /// null as the signal to connect again.
        /// </summary>
        private MySqlConnection _conn = null;
        private CommonNamespace.ILogger _logger;
        /// <summary>
        /// Every connection method and command helper locks on this object. Because Sync has a
        /// setter, several instances can be made to serialize on one shared lock.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Stays empty until it is set or the five-argument Connect builds it. Connect(ref) opens
        /// with whatever text is stored here.
        /// </summary>
        private string _connectionStr = "";

        public DBMYSQL(CommonNamespace.ILogger logger)
        {
            _logger = logger;
        }

        public string ConnectionStr
        {
            get
            {
                return _connectionStr;
            }
            set
            {
                _connectionStr = value;
            }
        }

        public MySqlConnection Connection
        {
            get
            {
                return _conn;
            }
        }

        public object Sync
        {
            get
            {
                return _sync;
            }
            set
            {
                _sync = value;
            }
        }

        /// <summary>
        /// The string names no database, so commands must qualify tables as `db`.`table`, as
        /// CreateTable and CreateTable_Columns do. TreatTinyAsBoolean=false makes Connector/NET
        /// return TINYINT columns as numbers rather than bool.
        /// </summary>
        public virtual tCode Connect(string ip, string port, string user, string pass, ref string strerror)
        {
            _connectionStr = string.Format("Server={0};Port={1};Uid={2};Pwd={3};Charset=cp1251;TreatTinyAsBoolean=false;", ip, port, user, pass);
            return Connect(ref strerror);
        }

        /// <summary>
        /// Any previous connection is disposed before a new one is made, so calling this again
        /// replaces the old connection and does not stack a second one. Only the failure paths
        /// write strerror, so callers should not read it after sql_ok.
        /// </summary>
        public virtual tCode Connect(ref string strerror)
        {
            tCode ret = tCode.sql_fail;
            lock (_sync)
            {
                try
                {
                    if (_conn != null)
                    {
                        _conn.Dispose();
                        _conn = null;
                    }

                    // If ConnectionString rejects the text, the error lands in the general catch
                    // rather than the MySqlException one.
                    _conn = new MySqlConnection();
                    _conn.ConnectionString = _connectionStr;
                    _conn.Open();
                    ret = tCode.sql_ok;
                }
                catch (MySqlException e)
                {
                    try { _conn.Dispose(); _conn = null; }
                    catch (Exception) { }
                    strerror = "Ошибка при попытке открытия базы данных (тип1, DBMYSQL::Connect): " + e.Message;
                    AddExceptionToLogger(this.GetType().ToString() + ": " + strerror);
                    ret = tCode.sql_fail;
                }
                catch (Exception e)
                {
                    try { _conn.Dispose(); _conn = null; }
                    catch (Exception) { }
                    strerror = "Ошибка при попытке открытия базы данных (тип2, DBMYSQL::Connect): " + e.Message;
                    AddExceptionToLogger(this.GetType().ToString() + ": " + strerror);
                    ret = tCode.sql_fail;
                }
            }

            return ret;
        }

        public virtual tCode Disconnect(ref string strerror)
        {
            tCode ret = tCode.sql_fail;
            lock (_sync)
            {
                try
                {
                    if (_conn != null) _conn.Close();
                    ret = tCode.sql_ok;
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при попытке закрытия базы данных (тип1, DBMYSQL::Disconnect): " + e.Message;
                    AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при попытке закрытия базы данных (тип2, DBMYSQL::Disconnect): " + e.Message;
                    AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }

                _conn = null;
            }
            return ret;
        }

        /// <summary>
        /// Returns true when the connection is already open or has just been reopened. Any state
        /// other than Open, such as Closed or Broken, causes a Disconnect followed by a Connect.
        /// The lock is re-entrant, so the nested Connect and Disconnect calls, which lock the same
        /// object again, do not deadlock. Disconnect's result is ignored, and Connect may overwrite
        /// its strerror.
        /// </summary>
        public virtual bool Check(ref string strerror)
        {
            lock (_sync)
            {
                try
                {
                    if (_conn == null)
                    {
                        if (Connect(ref strerror) != tCode.sql_ok) return false;
                    }
                    else
                    {
                        if (_conn.State != ConnectionState.Open)
                        {
                            Disconnect(ref strerror);
                            if (Connect(ref strerror) != tCode.sql_ok) return false;
                        }
                    }

                    return true;
                }
                catch (MySqlException oe)
                {
                    strerror = "Ошибка при проверке соединения с базой данных (тип1, DBMYSQL::Check): " + oe.Message;
                    AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                    return false;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при проверке соединения с базой данных (тип2, DBMYSQL::Check): " + e.Message;
                    AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs on the current Connection without calling Check. With no open connection,
        /// ExecuteNonQuery throws and the general catch returns sql_fail. If the database already
        /// exists, MySQL reports an error, which shows up here as sql_fail. Failures go only to
        /// strerror and are not logged.
        /// </summary>
        public tCode CreateDataBase(string name, ref string strerror)
        {
            tCode ret = tCode.sql_fail;
            lock (Sync)
            {
                try
                {      
                    string cmd = string.Format("CREATE DATABASE `{0}` CHARACTER SET cp1251", name);
                    using (MySqlCommand Command = new MySqlCommand())
                    {
                        Command.Connection = Connection;
                        Command.CommandText = cmd;
                        Command.ExecuteNonQuery();
                    }

                    ret = tCode.sql_ok;
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при создании таблицы (тип1, DBMYSQL::CreateDataBase): " + e.Message;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при создании таблицы (тип2, DBMYSQL::CreateDataBase): " + e.Message;
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses only descr[0] to create the table. An empty array throws IndexOutOfRangeException,
        /// which is caught and returned as sql_fail. The remaining columns are added by
        /// CreateTable_Columns.
        /// </summary>
        public tCode CreateTable(string dbname, string table, DBParDescr[] descr, ref string strerror)
        {
            string cmd = "";
            tCode ret = tCode.sql_fail;
            lock (Sync)
            {
                try
                {
                    using (MySqlCommand Command = new MySqlCommand())
                    {
                        cmd = string.Format(
                            "CREATE TABLE `{0}`.`{1}` (`{2}` {3} DEFAULT {4})",
                            dbname, table, descr[0].Name, descr[0].Type, descr[0].Default);

                        Command.Connection = Connection;
                        Command.CommandText = cmd;
                        Command.ExecuteNonQuery();

                        ret = tCode.sql_ok;
                    }
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип1, DBMYSQL::CreateTable): " + e.Message;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип2, DBMYSQL::CreateTable): " + e.Message;
                }
            }
            return ret;
        }

        /// <summary>
        /// Each ALTER is tried on its own, and a failing column, such as one that already exists,
        /// only overwrites strerror while the loop continues. sql_ok therefore means the loop
        /// finished, not that every column was added, and strerror keeps the last column's failure.
        /// A null descr fails at descr.Length, which the outer catch turns into sql_fail.
        /// </summary>
        public tCode CreateTable_Columns(string dbname, string table, DBParDescr[] descr, ref string strerror)
        {
            int i;
            tCode ret = tCode.sql_fail;
            DBParDescr par = null;

            lock (Sync)
            {
                try
                {
                    string cmd = "";
                    using (MySqlCommand Command = new MySqlCommand())
                    {
                        for (i = 0; i < descr.Length; i++)
                        {
                            try
                            {
                                par = descr[i];
                                // Type and Default are inserted as raw SQL, so a text default must
                                // carry its own quotes, e.g. Default "'none'" versus "0".
                                cmd = string.Format(
                                    "ALTER TABLE `{0}`.`{1}` ADD `{2}` {3} DEFAULT {4}",
                                    dbname, table, par.Name, par.Type, par.Default);

                                Command.Connection = Connection;
                                Command.CommandText = cmd;
                                Command.ExecuteNonQuery();
                            }
                            catch (MySqlException e)
                            {
                                strerror = "Ошибка при создании таблицы (тип1, DBMYSQL::CreateTable_Columns): " + e.Message;
                            }
                            catch (Exception e)
                            {
                                strerror = "Ошибка при создании таблицы (тип2, DBMYSQL::CreateTable_Columns): " + e.Message;
                            }
                        }
                    }

                    ret = tCode.sql_ok;
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при создании таблицы (тип1.2, DBMYSQL::CreateTable_Columns): " + e.Message;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при создании таблицы (тип2.2, DBMYSQL::CreateTable_Columns): " + e.Message;
                }
            }

            return ret;
        }

        /// <summary>
        /// Drops the fraction of a second, e.g. 12:00:05.750 becomes 12:00:05. The result's Kind is
        /// Unspecified because none is passed.
        /// </summary>
        static public DateTime GetDateTime(DateTime par)
        {
            return new DateTime(par.Year, par.Month, par.Day, par.Hour, par.Minute, par.Second);
        }

        public void AddExceptionToLogger(string msg)
        {
            // When no logger was supplied, the message is dropped.
            if (_logger != null) _logger.AddMessage(ClassError.exception_error, 0, msg);
        }

        /// <summary>
        /// Builds text in the year-month-day hour:minute:second form that MySQL DATETIME accepts.
        /// D2 pads each part to at least two digits, e.g. hour 9 and minute 5 give "09:05".
        /// </summary>
        static public string GetStrDate(DateTime tm)
        {
            return string.Format("{0}-{1}-{2} {3}:{4}:{5}",
                tm.Year.ToString("D2"),
                tm.Month.ToString("D2"),
                tm.Day.ToString("D2"),
                tm.Hour.ToString("D2"),
                tm.Minute.ToString("D2"),
                tm.Second.ToString("D2"));
        }

        /// <summary>
        /// Runs any statement that returns no rows. The affected-row count is discarded, and
        /// failures go only to strerror.
        /// </summary>
        public tCode ExecuteQuery(string strQuery, ref string strerror)
        {
            tCode ret = tCode.sql_fail;
            lock (Sync)
            {
                try
                {
                    using (MySqlCommand Command = new MySqlCommand())
                    {
                        Command.Connection = Connection;
                        Command.CommandText = strQuery;
                        Command.ExecuteNonQuery();
                        ret = tCode.sql_ok;
                    }
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при выполнении запроса (тип1, DBMYSQL::ExecuteQuery): " + e.Message;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при выполнении запроса (тип2, DBMYSQL::ExecuteQuery): " + e.Message;
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Each field is inserted verbatim into DDL: Name inside backticks, and Type and Default
    /// unquoted.
    /// </summary>
    class DBParDescr
    {
        public string Name;
        public string Type;
        public string Default;

        public DBParDescr(string name, string type, string defval)
        {
            Name = name;
            Type = type;
            Default = defval;
        }
    }
}
