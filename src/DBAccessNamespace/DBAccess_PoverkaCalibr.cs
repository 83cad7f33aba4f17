/*
 * Stores and loads calibration results for one analyzer in the ResultsCalibr table through a
 * shared DBAccess connection. The tNames enum, StrColumnNames and ColumnDescr are parallel arrays:
 * each enum value indexes both a column name and its type description, so all three must keep the
 * same order. CreateColumns passes the descriptions to DBAccess to build the table. AddRecord
 * flattens the analizer's calibration arrays into one INSERT, and GetRecords runs a
 * caller-supplied SELECT and copies the rows back into the analizer. Both data methods lock
 * _access.Sync, report failures through strerror and the logger, and return sql_ok only when no
 * exception was thrown.
 */
using System;
using System.Data.OleDb;

using CommonNamespace;
using ZendaVex;

namespace DBAccessNamespace
{
    internal class DBAccess_PoverkaCalibr
    {
        private DBAccess _access;                       // доступ к базе данных
        /// <summary>
        /// Column indexes into StrColumnNames, ColumnDescr and the row arrays. recid is an alias of
        /// id, so both are 0; size is 14 and sizes every array.
        /// </summary>
        public enum tNames
        {
            id = 0,
            recid = id,
            serial,
            adcinpmin0,
            adcinpmin1,
            adcinpmax0,
            adcinpmax1,
            iinpmin0,
            iinpmin1,
            iinpmax0,
            iinpmax1,
            adcioutmin,
            adcioutmax,
            iioutmin,
            iioutmax,
            size
        }
        public static string TableName = "ResultsCalibr";
        /// <summary>
        /// Indexed by tNames, so the entry at position n must be the column for enum value n.
        /// </summary>
        public static string[] StrColumnNames = new string[(int)tNames.size]
        {
            "id",
            "serial",
            "adcinpmin0",
            "adcinpmin1",
            "adcinpmax0",
            "adcinpmax1",
            "iinpmin0",
            "iinpmin1",
            "iinpmax0",
            "iinpmax1",
            "adcioutmin",
            "adcioutmax",
            "iioutmin",
            "iioutmax"
        };
        /// <summary>
        /// The id and serial columns are INTEGER, and the twelve calibration values are SINGLE,
        /// matching the int and float values that AddRecord writes and GetRecords casts back.
        /// </summary>
        public static DBParDescr[] ColumnDescr = new DBParDescr[(int)tNames.size]
        {
            new DBParDescr(StrColumnNames[(int)tNames.id], "INTEGER", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.serial], "INTEGER", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.adcinpmin0], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.adcinpmin1], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.adcinpmax0], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.adcinpmax1], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.iinpmin0], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.iinpmin1], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.iinpmax0], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.iinpmax1], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.adcioutmin], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.adcioutmax], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.iioutmin], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.iioutmax], "SINGLE", "0", "")
        };

        public DBAccess_PoverkaCalibr(DBAccess access)
        {
            _access = access;
        }
        public tCode CreateColumns(ref string strerror)
        {
            // DBAccess receives the column descriptions as given; its result and any error text
            // are returned unchanged.
            return _access.CreateTable_Columns(TableName, ColumnDescr, ref strerror);
        }
        /// <summary>
        /// Inserts one row. recid becomes the id column and is stored as int, so a value above
        /// int.MaxValue wraps; for example, 3000000000 is stored as -1294967296.
        /// </summary>
        public tCode AddRecord(ResultAnalizer analizer, uint recid, ref string strerror)
        {
            int i;
            string strQuery = "";
            string strNames = "";
            string strValues = "";
            tCode result = tCode.sql_fail;

            // Serializes use of the shared connection with other users of _access.Sync.
            lock (_access.Sync)
            {
                try
                {
                    using (OleDbCommand command = new OleDbCommand())
                    {
                        // The array order must follow tNames. The output columns take only element
                        // 0 of the m_adcout and m_iout arrays, while each input value takes
                        // elements 0 and 1.
                        object[] data = new object[(int)tNames.size]
                        {
                            (int)recid,
                            (int)analizer.Version._SerialNumVar,
                            analizer.Calibr.m_adcinpmin[0],
                            analizer.Calibr.m_adcinpmin[1],
                            analizer.Calibr.m_adcinpmax[0],
                            analizer.Calibr.m_adcinpmax[1],
                            analizer.Calibr.m_iinpmin[0],
                            analizer.Calibr.m_iinpmin[1],
                            analizer.Calibr.m_iinpmax[0],
                            analizer.Calibr.m_iinpmax[1],
                            analizer.Calibr.m_adcoutmin[0],
                            analizer.Calibr.m_adcoutmax[0],
                            analizer.Calibr.m_ioutmin[0],
                            analizer.Calibr.m_ioutmax[0]
                        };

                        // Builds "[name], ..." and "@name, ..." together. The comma is added only
                        // after the first entry, so neither list starts with a separator.
                        for (i = 0; i < (int)tNames.size; ++i)
                        {
                            if (data[i] != null)
                            {
                                if (strNames != "")
                                {
                                    strNames += ", ";
                                    strValues += ", ";
                                }
                                strNames += "[" + StrColumnNames[i] + "]";
                                strValues += "@" + StrColumnNames[i];
                            }
                        }
                        strQuery = string.Format("INSERT INTO {0} ({1}) VALUES({2})", TableName, strNames, strValues);

                        command.Connection = _access.Connection;
                        command.CommandText = strQuery;

                        // Called after the query text is built and before parameters are created,
                        // so the bound values are whatever this call leaves in data.
                        Common.ReplaceNanInObjectArray(data);

                        // OleDb binds parameters by position, not by name, so they are added in
                        // the same tNames order that produced the column list.
                        for (i = 0; i < (int)tNames.size; ++i)
                            command.Parameters.Add(new OleDbParameter("@" + StrColumnNames[i], data[i]));

                        command.ExecuteNonQuery();
                    }
                    // Reached only if ExecuteNonQuery returned without throwing. Otherwise result
                    // stays sql_fail and strerror holds the message.
                    result = tCode.sql_ok;
                }
                catch (OleDbException e)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип1, DBAccess_PoverkaCalibr::AddRecord): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип2, DBAccess_PoverkaCalibr::AddRecord): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
            };

            return result;
        }
        /// <summary>
        /// strQuery must return every column in StrColumnNames, including id, because each value is
        /// read by name. A missing column throws and is reported through strerror.
        /// </summary>
        public tCode GetRecords(string strQuery, ResultAnalizer analizer, ref string strerror)
        {
            int i = 0;
            tCode result = tCode.sql_fail;
            object[] data = new object[(int)tNames.size];
            OleDbDataReader reader = null;

            lock (_access.Sync)
            {
                try
                {
                    using (OleDbCommand command = new OleDbCommand())
                    {
                        command.Connection = _access.Connection;
                        command.CommandText = strQuery;

                        using (reader = command.ExecuteReader())
                        {
                            // Each row overwrites the same analizer fields, so after several rows
                            // the last one wins. With no rows, the analizer is left untouched and
                            // the method still returns sql_ok.
                            while (reader.Read())
                            {
                                // The id column is read here but is never copied into the
                                // analizer.
                                for (i = 0; i < (int)tNames.size; ++i)
                                    data[i] = reader[StrColumnNames[i]];

                                // The value is unboxed as int, then converted to uint. A stored -1
                                // becomes 4294967295. A DBNull value fails the cast, and the
                                // general catch reports it.
                                analizer.Version._SerialNumVar = (uint)(int)data[(int)tNames.serial];
                                // The float casts are unboxing operations, so the column must come
                                // back as SINGLE. If a cast throws partway through a row, the
                                // earlier fields of that row have already been written to the
                                // analizer.
                                analizer.Calibr.m_adcinpmin[0] = (float)data[(int)tNames.adcinpmin0];
                                analizer.Calibr.m_adcinpmin[1] = (float)data[(int)tNames.adcinpmin1];
                                analizer.Calibr.m_adcinpmax[0] = (float)data[(int)tNames.adcinpmax0];
                                analizer.Calibr.m_adcinpmax[1] = (float)data[(int)tNames.adcinpmax1];
                                analizer.Calibr.m_iinpmin[0] = (float)data[(int)tNames.iinpmin0];
                                analizer.Calibr.m_iinpmin[1] = (float)data[(int)tNames.iinpmin1];
                                analizer.Calibr.m_iinpmax[0] = (float)data[(int)tNames.iinpmax0];
                                analizer.Calibr.m_iinpmax[1] = (float)data[(int)tNames.iinpmax1];
                                analizer.Calibr.m_adcoutmin[0] = (float)data[(int)tNames.adcioutmin];
                                analizer.Calibr.m_adcoutmax[0] = (float)data[(int)tNames.adcioutmax];
                                analizer.Calibr.m_ioutmin[0] = (float)data[(int)tNames.iioutmin];
                                analizer.Calibr.m_ioutmax[0] = (float)data[(int)tNames.iioutmax];
                            }
                        }
                    }
                    result = tCode.sql_ok;
                }
                catch (OleDbException e)
                {
                    // Same reporting path as AddRecord: the message goes to strerror and to the
                    // logger, and result remains sql_fail.
                    strerror = "Ошибка при выборке данных в таблицу (тип1, DBAccess_PoverkaCalibr::GetRecords): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при выборке данных в таблицу (тип2, DBAccess_PoverkaCalibr::GetRecords): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
            };

            return result;
        }
    }
}
