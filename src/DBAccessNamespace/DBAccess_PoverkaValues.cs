using System;
using System.Data.OleDb;

using CommonNamespace;
using ZendaVex;

namespace DBAccessNamespace
{
    /// <summary>
    /// Saves and loads one device's verification values (pressure, volume, output current) in the
    /// ResultsValues table, one row per value. Every access to the shared connection happens under
    /// _access.Sync.
    /// </summary>
    internal class DBAccess_PoverkaValues
    {
        private DBAccess _access;                       // доступ к базе данных
        /// <summary>
        /// Each value is an index into StrColumnNames, ColumnDescr and the record arrays, so all
        /// four must stay in this order. recid is another name for id, the record id shared with
        /// the common table. size is the column count and sizes the arrays.
        /// </summary>
        public enum tNames
        {
            id = 0,
            recid = id,
            serial,
            valtype,
            operation,
            val1,
            val2,
            size
        }
        /// <summary>
        /// What the valtype column stores. The ordinals are written to the database, so members
        /// must not be reordered. size stays last because it is the loop bound.
        /// </summary>
        public enum tValType
        {
            pressure,
            volume,
            iout,
            size
        }
        public static string TableName = "ResultsValues";
        public static string[] StrColumnNames = new string[(int)tNames.size]
        {
            "id",
            "serial",
            "valtype",
            "operation",
            "val1",
            "val2"
        };
        /// <summary>
        /// The INTEGER and SINGLE types here must match the (int) and (float) casts in GetRecords,
        /// or reading throws InvalidCastException.
        /// </summary>
        public static DBParDescr[] ColumnDescr = new DBParDescr[(int)tNames.size]
        {
            new DBParDescr(StrColumnNames[(int)tNames.id], "INTEGER", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.serial], "INTEGER", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.valtype], "INTEGER", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.operation], "INTEGER", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.val1], "SINGLE", "0", ""),
            new DBParDescr(StrColumnNames[(int)tNames.val2], "SINGLE", "0", "")
        };

        public DBAccess_PoverkaValues(DBAccess access)
        {
            _access = access;
        }
        public tCode CreateColumns(ref string strerror)
        {
            return _access.CreateTable_Columns(TableName, ColumnDescr, ref strerror);
        }
        /// <summary>
        /// Inserts one row per row of P, one per row of V and one per element of IOut, all sharing
        /// id and serial. Each insert is a separate command, so an exception leaves the rows
        /// already written in place, fills strerror, logs it and returns sql_fail.
        /// </summary>
        public tCode AddRecord(ResultAnalizer analizer, uint recid, ref string strerror)
        {
            int i;
            int k;
            string strQuery = "";
            string strNames = "";
            string strValues = "";
            tCode result = tCode.sql_fail;
            object[] data = new object[(int)tNames.size];

            lock (_access.Sync)
            {
                try
                {
                    using (OleDbCommand command = new OleDbCommand())
                    {
                        for (i = 0; i < (int)tNames.size; ++i)
                        {
                            if (strNames != "")
                            {
                                strNames += ", ";
                                strValues += ", ";
                            }
                            strNames += "[" + StrColumnNames[i] + "]";
                            strValues += "@" + StrColumnNames[i];
                        }
                        strQuery = string.Format("INSERT INTO {0} ({1}) VALUES({2})", TableName, strNames, strValues);

                        command.Connection = _access.Connection;
                        command.CommandText = strQuery;

                        // recid and the serial number are cast to int because the columns are
                        // 32-bit INTEGER. GetRecords casts back through uint, which restores the
                        // value.
                        data[(int)tNames.id] = (int)recid;
                        data[(int)tNames.serial] = (int)analizer.Version._SerialNumVar;

                        // valtype is the tValType ordinal and operation is the index within that
                        // type's array. GetRecords relies on this pair to put each value back.
                        for (i = 0; i < (int)tValType.size; ++i)
                        {
                            data[(int)tNames.valtype] = i;

                            switch ((tValType)i)
                            {
                                case tValType.pressure:
                                    for (k = 0; k < analizer.P.GetLength(0); ++k)
                                    {
                                        data[(int)tNames.operation] = k;
                                        data[(int)tNames.val1] = analizer.P[k, 0];
                                        data[(int)tNames.val2] = analizer.P[k, 1];
                                        ExecuteInsert(command, data);
                                    }
                                    break;
                                case tValType.volume:
                                    for (k = 0; k < analizer.V.GetLength(0); ++k)
                                    {
                                        data[(int)tNames.operation] = k;
                                        data[(int)tNames.val1] = analizer.V[k, 0];
                                        data[(int)tNames.val2] = analizer.V[k, 1];
                                        ExecuteInsert(command, data);
                                    }
                                    break;
                                case tValType.iout:
                                    for (k = 0; k < analizer.IOut.Length; ++k)
                                    {
                                        data[(int)tNames.operation] = k;
                                        data[(int)tNames.val1] = analizer.IOut[k];
                                        // IOut has one value per index, so val2 is always written
                                        // as 0.
                                        data[(int)tNames.val2] = (float)0;
                                        ExecuteInsert(command, data);
                                    }
                                    break;
                            }
                        }
                    }
                    result = tCode.sql_ok;
                }
                catch (OleDbException e)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип1, DBAccess_PoverkaValues::AddRecord): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип2, DBAccess_PoverkaValues::AddRecord): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
            };

            return result;
        }
        /// <summary>
        /// Binds the current contents of data to the command and runs one insert. The command text
        /// is reused; only the parameters are rebuilt.
        /// </summary>
        private void ExecuteInsert(OleDbCommand command, object[] data)
        {
            int i;

            Common.ReplaceNanInObjectArray(data);

            // OLE DB binds parameters by position, not by name, so they must be added in the same
            // order as the placeholders.
            command.Parameters.Clear();
            for (i = 0; i < (int)tNames.size; ++i)
                command.Parameters.Add(new OleDbParameter("@" + StrColumnNames[i], data[i]));

            command.ExecuteNonQuery();
        }
        /// <summary>
        /// strQuery runs as given and must return every column in StrColumnNames. Values are
        /// written into the analizer arrays in place; elements absent from the result keep their
        /// previous values, and rows whose valtype or operation is out of range are skipped.
        /// </summary>
        public tCode GetRecords(string strQuery, ResultAnalizer analizer, ref string strerror)
        {
            int i = 0;
            int operation = 0;
            int type = 0;
            float val1;
            float val2;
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
                            while (reader.Read())
                            {
                                for (i = 0; i < (int)tNames.size; ++i)
                                    data[i] = reader[StrColumnNames[i]];

                                // A DBNull here throws during the cast, and the method returns
                                // sql_fail with the arrays possibly half updated.
                                operation = (int)data[(int)tNames.operation];
                                type = (int)data[(int)tNames.valtype];
                                val1 = (float)data[(int)tNames.val1];
                                val2 = (float)data[(int)tNames.val2];

                                switch ((tValType)type)
                                {
                                    case tValType.pressure:
                                        if (operation >= 0 && operation < analizer.P.GetLength(0))
                                        {
                                            analizer.P[operation, 0] = val1;
                                            analizer.P[operation, 1] = val2;
                                        }
                                        break;
                                    case tValType.volume:
                                        if (operation >= 0 && operation < analizer.V.GetLength(0))
                                        {
                                            analizer.V[operation, 0] = val1;
                                            analizer.V[operation, 1] = val2;
                                        }
                                        break;
                                    case tValType.iout:
                                        if (operation >= 0 && operation < analizer.IOut.Length)
                                        {
                                            analizer.IOut[operation] = val1;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    result = tCode.sql_ok;
                }
                catch (OleDbException e)
                {
                    strerror = "Ошибка при выборке данных в таблицу (тип1, DBAccess_PoverkaValues::GetRecords): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при выборке данных в таблицу (тип2, DBAccess_PoverkaValues::GetRecords): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
            };

            return result;
        }
    }
}
