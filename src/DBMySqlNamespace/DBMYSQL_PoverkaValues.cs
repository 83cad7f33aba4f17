/*
 * Stores and reloads the value tables of a ZendaVex.ResultAnalizer (P, V and IOut) in one MySQL
 * table. Each row holds one value index of one value type, tagged with a record id and a serial
 * number. AddRecord inserts one parameterised row per array element. GetRecords runs a
 * caller-supplied query and writes the returned rows back into the analyzer arrays in place. Every
 * operation locks the shared DBMYSQL Sync object before it touches the shared connection.
 */
using CommonNamespace;//Common
using MySql.Data.MySqlClient;//MySqlConnection
using System;

namespace DBMySqlNamespace
{
    /// <summary>
    /// Таблица значений результатов поверки (давление, объем, выходной ток)
    /// </summary>
    class DBMYSQL_PoverkaValues
    {
        #region Структура таблицы

        public static string TableName = "resultsvalues";
        /// <summary>
        /// The enum values index both StrColumnNames and the parameter arrays, and size gives the
        /// column count (6). A new column has to be added before size, and in the same position in
        /// StrColumnNames and ColumnDescr.
        /// </summary>
        public enum tNames
        {
            id = 0,
            serial = 1,
            valtype,
            operation,
            val1,
            val2,

            size
        } 
        public static string[] StrColumnNames = new string[(int)tNames.size]{
         "id",
         "serial",
         "valtype",
         "operation",
         "val1",
         "val2"
        };

        /// <summary>
        /// Column types here must match the casts in GetRecords. The INT columns are unboxed as
        /// int, and the FLOAT columns as float.
        /// </summary>
        public static DBParDescr[] ColumnDescr = new DBParDescr[(int)tNames.size]{
            new DBParDescr(StrColumnNames[(int)tNames.id], "INT"     , "0"), 
            new DBParDescr(StrColumnNames[(int)tNames.serial], "INT"     , "0"), 
            new DBParDescr(StrColumnNames[(int)tNames.valtype], "INT"     , "0"),
            new DBParDescr(StrColumnNames[(int)tNames.operation], "INT"     , "0"),
            new DBParDescr(StrColumnNames[(int)tNames.val1], "FLOAT"    , "0"),
            new DBParDescr(StrColumnNames[(int)tNames.val2], "FLOAT"    , "0"), 
        };
        #endregion

        #region Типы значений
        /// <summary>
        /// Типы значений
        /// </summary>
        public enum tValType
        {
            /// <summary>
            /// The numeric value of each member is what the valtype column stores, so reordering
            /// these members changes how existing rows are read back.
            /// </summary>
            pressure,
            volume,
            iout, 
            /// <summary>
            /// size bounds the type loop in AddRecord.
            /// </summary>
            size
        }
        #endregion

        private DBMYSQL _access;
        private string _dbname="";

        public DBMYSQL_PoverkaValues(DBMYSQL access, string dbname)
        {
            _access = access;
            _dbname = dbname;
        }

        /// <summary>
        /// Создание таблицы
        /// </summary>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public tCode CreateTable(ref string strerror)
        {
            // The result of the first call is discarded, and only the code from
            // CreateTable_Columns is returned.
            lock (_access.Sync)
            {
                _access.CreateTable(_dbname, TableName, ColumnDescr, ref strerror);
                return _access.CreateTable_Columns(_dbname, TableName, ColumnDescr, ref strerror);
            }
        }

        /// <summary>
        /// Inserts all rows for one analyzer under one record id, reusing a single command. There
        /// is no transaction, so rows inserted before an exception stay in the table while the
        /// method returns sql_fail. For example, P with 3 rows, V with 2 rows and IOut of length 4
        /// give 9 inserts.
        /// </summary>
        public tCode AddRecord(ZendaVex.ResultAnalizer analizer, long recid, ref string strerror)
        {
            string query ="";
            string cNames = "", cVals="";
            
            tCode ret = tCode.sql_fail;
            object[] pars = new object[(int)tNames.size];
            lock (_access.Sync)
            {
                try
                {
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        // Builds "id, serial, valtype, operation, val1, val2" and the matching
                        // "@id, @serial, …" placeholders in column order.
                        for (int i = 0; i < (int)tNames.size; i++)
                        {
                            if (cNames != "")
                            {
                                cNames += ", ";
                                cVals += ", ";
                            }
                            cNames += StrColumnNames[i];
                            cVals += "@" + StrColumnNames[i];
                        }

                        query = string.Format("INSERT INTO `{0}`.`{1}` ({2}) VALUES({3})", _dbname, TableName, cNames, cVals);
                        
                        cmd.Connection = _access.Connection;
                        cmd.CommandText = query;

                        // The long record id is narrowed to int for the INT column.
                        pars[(int)tNames.id] = (int)recid;
                        pars[(int)tNames.serial] = (int)analizer.Version._SerialNumVar;
                        // id and serial stay fixed in pars while valtype, operation and the two
                        // values are overwritten for each row.
                        for (int i = 0; i < (int)tValType.size; i++)
                        {
                            pars[(int)tNames.valtype] = i;

                            switch ((tValType)i)
                            {
                                case tValType.pressure:
                                    for (int k = 0; k < analizer.P.GetLength(0); k++)
                                    {
                                        pars[(int)tNames.operation] = k;
                                        pars[(int)tNames.val1] = analizer.P[k, 0];
                                        pars[(int)tNames.val2] = analizer.P[k, 1];

                                        Common.ReplaceNanInObjectArray(pars);

                                        // Parameters are cleared and rebuilt for every row because
                                        // the values in pars change between inserts.
                                        cmd.Parameters.Clear();
                                        for (int j = 0; j < (int)tNames.size; j++)
                                        {
                                            cmd.Parameters.Add(new MySqlParameter("@" + StrColumnNames[j], pars[j]));
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    break;
                                case tValType.volume:
                                    for (int k = 0; k < analizer.V.GetLength(0); k++)
                                    {
                                        pars[(int)tNames.operation] = k;
                                        pars[(int)tNames.val1] = analizer.V[k, 0];
                                        pars[(int)tNames.val2] = analizer.V[k, 1];

                                        Common.ReplaceNanInObjectArray(pars);

                                        cmd.Parameters.Clear();
                                        for (int j = 0; j < (int)tNames.size; j++)
                                        {
                                            cmd.Parameters.Add(new MySqlParameter("@" + StrColumnNames[j], pars[j]));
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    break;
                                case tValType.iout:
                                    for (int k = 0; k < analizer.IOut.Length; k++)
                                    {
                                        pars[(int)tNames.operation] = k;
                                        pars[(int)tNames.val1] = analizer.IOut[k];
                                        // IOut is one-dimensional, so val2 is always stored as 0
                                        // for the iout type.
                                        pars[(int)tNames.val2] = (float)0;

                                        Common.ReplaceNanInObjectArray(pars);

                                        cmd.Parameters.Clear();
                                        for (int j = 0; j < (int)tNames.size; j++)
                                        {
                                            cmd.Parameters.Add(new MySqlParameter("@" + StrColumnNames[j], pars[j]));
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    break;
                            }
                        }
                    }
                    ret = tCode.sql_ok;
                }
                catch (MySqlException ex)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип1, DBMYSQL_PoverkaValues::AddRecord): " + ex.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception ex)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип2, DBMYSQL_PoverkaValues::AddRecord): " + ex.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
            }
            return ret;
        }

        /// <summary>
        /// Expects strQuery to return all six columns by name. The analyzer arrays are updated only
        /// for rows whose indexes fit, and entries with no matching row keep their previous values.
        /// When several rows hit the same slot, the later row in query order overwrites the earlier
        /// one.
        /// </summary>
        public tCode GetRecords(string strQuery, ZendaVex.ResultAnalizer analizer, ref string strerror)
        {
            int k = 0;
            int operation = 0;
            int type = 0;

            tCode ret = tCode.sql_fail;
            object[] pars = new object[(int)tNames.size];
            MySqlDataReader rdr = null;
            lock (_access.Sync)
            {
                try
                {
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        cmd.Connection = _access.Connection;
                        cmd.CommandText = strQuery;
                        using (rdr = cmd.ExecuteReader())
                        {
                            float val1, val2;
                            while(rdr.Read())
                            {
                                for (int i = 0; i < (int)tNames.size; i++)
                                {
                                    pars[i] = rdr[StrColumnNames[i]];
                                }
                                // These are unboxing casts, so each INT column must arrive as
                                // Int32 and each FLOAT column as Single. Any other type throws
                                // InvalidCastException, which is caught below.
                                int serNum = (int)pars[(int)tNames.serial];
                                operation = (int)pars[(int)tNames.operation];
                                type = (int)pars[(int)tNames.valtype];
                                val1 = (float)pars[(int)tNames.val1];
                                val2 = (float)pars[(int)tNames.val2];

                                // A valtype outside the enum matches no case and the row is
                                // ignored.
                                switch ((tValType)type)
                                {
                                    case tValType.pressure:
                                        // Only the upper bound is checked. A negative operation
                                        // throws IndexOutOfRangeException, which is caught below
                                        // and makes the method return sql_fail.
                                        if (operation < analizer.P.GetLength(0))
                                        {
                                            analizer.P[operation,0] = val1;
                                            analizer.P[operation,1] = val2;
                                        }
                                        break;
                                    case tValType.volume:
                                        if (operation < analizer.V.GetLength(0))
                                        {
                                            analizer.V[operation, 0] = val1;
                                            analizer.V[operation, 1] = val2;
                                        }
                                        break;
                                    case tValType.iout:
                                        if (operation < analizer.IOut.Length)
                                        {
                                            analizer.IOut[operation] = val1;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    ret = tCode.sql_ok;
                }
                catch (MySqlException ex)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип1, DBMYSQL_PoverkaValues::GetRecord): " + ex.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception ex)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип2, DBMYSQL_PoverkaValues::GetRecord): " + ex.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
            }
            return ret;
        }
    }
}
