/*
 * Stores and loads the calibration values of a ResultAnalizer in the resultscalibr table through a
 * shared DBMYSQL connection. Column order is given in parallel by the tNames enum, StrColumnNames,
 * ColumnDescr and AddRecord's objs array, and both AddRecord and GetRecords index them with
 * tNames, so all four must keep the same order. CreateTable sets up the table, AddRecord inserts
 * one row through named parameters, and GetRecords runs a caller-supplied query and copies each
 * row into the analizer. Each method holds _access.Sync for its whole database use, since the
 * connection object belongs to the shared DBMYSQL.
 */
using System;
using CommonNamespace;
using MySql.Data.MySqlClient;
using ZendaVex;

namespace DBMySqlNamespace
{
    class DBMYSQL_PoverkaCalibr
    {
        /// <summary>
        /// Table name used by all three methods in the `database`.`table` form.
        /// </summary>
        public static string TableName = "resultscalibr";
        private DBMYSQL _access = null;
        private string _dbname = "";

        /// <summary>
        /// size is not a column; it equals the column count, 14, and bounds every loop over the
        /// arrays.
        /// </summary>
        public enum tNames {id, serial, adcinpmin0, adcinpmin1, adcinpmax0, adcinpmax1, 
                            iinpmin0, iinpmin1, iinpmax0, iinpmax1,
                            adcioutmin, adcioutmax, iioutmin, iioutmax, size};
        public static string[] StrColumnNames = {"id", "serial", "adcinpmin0", "adcinpmin1", "adcinpmax0", "adcinpmax1", 
                                                            "iinpmin0", "iinpmin1", "iinpmax0", "iinpmax1",
                                                            "adcioutmin", "adcioutmax", "iioutmin", "iioutmax"};
        /// <summary>
        /// Each column gets an SQL type and the default text "0"; id and serial are INT and the
        /// calibration values are FLOAT.
        /// </summary>
        public static DBParDescr[] ColumnDescr = {new DBParDescr( StrColumnNames[(int)tNames.id],         "INT",      "0"),
			                                                new DBParDescr( StrColumnNames[(int)tNames.serial],     "INT",      "0"),
			                                                new DBParDescr( StrColumnNames[(int)tNames.adcinpmin0], "FLOAT",    "0"),
                                                            new DBParDescr( StrColumnNames[(int)tNames.adcinpmin1], "FLOAT",    "0"),
			                                                new DBParDescr( StrColumnNames[(int)tNames.adcinpmax0], "FLOAT",    "0"),
                                                            new DBParDescr( StrColumnNames[(int)tNames.adcinpmax1], "FLOAT",    "0"),
                                                            new DBParDescr( StrColumnNames[(int)tNames.iinpmin0],   "FLOAT",    "0"),
			                                                new DBParDescr( StrColumnNames[(int)tNames.iinpmin1],   "FLOAT",    "0"),
                                                            new DBParDescr( StrColumnNames[(int)tNames.iinpmax0],   "FLOAT",    "0"),
			                                                new DBParDescr( StrColumnNames[(int)tNames.iinpmax1],   "FLOAT",    "0"),
                                                            new DBParDescr( StrColumnNames[(int)tNames.adcioutmin], "FLOAT",    "0"),
                                                            new DBParDescr( StrColumnNames[(int)tNames.adcioutmax], "FLOAT",    "0"),
                                                            new DBParDescr( StrColumnNames[(int)tNames.iioutmin],   "FLOAT",    "0"),
                                                            new DBParDescr( StrColumnNames[(int)tNames.iioutmax],   "FLOAT",    "0")};




        //---------------------------------------------------------------------------------------------------------------//
        public DBMYSQL_PoverkaCalibr(DBMYSQL access, string dbname)
        {
            _access = access;
            _dbname = dbname;
        }
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        public tCode CreateTable(ref string strerror)
        {
            tCode ret;

            // The lock is taken on the shared DBMYSQL object, so other code that locks the same
            // Sync waits until both calls finish.
            System.Threading.Monitor.Enter(_access.Sync);
            try
            {
                _access.CreateTable(_dbname, TableName, ColumnDescr, ref strerror);
                // Only the result of CreateTable_Columns is returned to the caller.
                ret = _access.CreateTable_Columns(_dbname, TableName, ColumnDescr, ref strerror);
            }
            finally
            {
                System.Threading.Monitor.Exit(_access.Sync);
            }
            return ret;
        }
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        public tCode AddRecord(ResultAnalizer analizer, long recid, ref string strerror)
        {
            // recid becomes the id column and the analizer's serial number the serial column; the
            // other twelve values come from the calibration arrays, the output values from element
            // 0 only. Returns sql_ok only when the insert completes without an exception;
            // otherwise it returns sql_fail with strerror set.
            int i;
            string strQuery = "";
            string strCommon = "";
            string strCommonReplace = "";
            tCode tret = tCode.sql_fail;
            object[] objs;

            System.Threading.Monitor.Enter(_access.Sync);
            try
            {
                using (var command = new MySqlCommand())
                {
                    // The (int) casts on recid and on the serial number run unchecked by default,
                    // so values above int.MaxValue keep only their low 32 bits and may turn
                    // negative.
                    objs = new object[] {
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

                    // Builds the column list and the matching placeholder list together; for
                    // example, the first two entries give "id, serial" and "@id, @serial".
                    for (i = 0; i < (int)tNames.size; i++)
                      {
                          if (objs[i] != null)
                          {
                              if (strCommon != "")
                              {
                                  strCommon += ", ";
                                  strCommonReplace += ", ";
                              }
                              strCommon += StrColumnNames[i];
                              strCommonReplace += "@" + StrColumnNames[i];
                          }
                      }
                      // Database and table names go into the text inside backticks; the values
                      // travel only as parameters.
                      strQuery = String.Format("INSERT INTO `{0}`.`{1}` ({2}) VALUES({3})", _dbname, TableName, strCommon, strCommonReplace);

                      command.Connection = _access.Connection;
                      command.CommandText = strQuery;

                    Common.ReplaceNanInObjectArray(objs);
                    // One parameter is added per column, named to match the placeholders built
                    // above.
                    for (i = 0; i < (int)tNames.size; i++)
                    {
                        command.Parameters.Add(new MySqlParameter("@" + StrColumnNames[i], objs[i]));
                    }
                    command.ExecuteNonQuery();
                }
                tret = tCode.sql_ok;
            }
            catch (MySql.Data.MySqlClient.MySqlException e)
            {
                // MySQL errors and any other exception are both written to strerror and the
                // logger; the two messages differ only in the type marker.
                strerror = "Ошибка при добавлении данных в таблицу (тип1, DBMYSQL_PoverkaCalibr::AddRecord): " + e.Message;
                _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
            }
            catch (System.Exception e)
            {
                strerror = "Ошибка при добавлении данных в таблицу (тип2, DBMYSQL_PoverkaCalibr::AddRecord): " + e.Message;
                _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
            }
            finally
            {
                System.Threading.Monitor.Exit(_access.Sync);
            }

            return tret;
        }
        //---------------------------------------------------------------------------------------------------------------//
        //---------------------------------------------------------------------------------------------------------------//

        //---------------------------------------------------------------------------------------------------------------//
        public tCode GetRecords(string strQuery, ResultAnalizer analizer, ref string strerror)
        {
            // strQuery must return all fourteen columns under these names. Every row overwrites
            // the same analizer fields, so with several rows the last one wins. With no rows the
            // analizer is left unchanged, yet the method still returns sql_ok.
            int i;
            tCode tret = tCode.sql_fail;
            object[] objs = new object[(int)tNames.size];
            MySql.Data.MySqlClient.MySqlDataReader reader = null;

            System.Threading.Monitor.Enter(_access.Sync);
            try
            {
                using (var command = new MySqlCommand())
                {
                    command.Connection = _access.Connection;
                    command.CommandText = strQuery;
                    
                    using (reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            for (i = 0; i < (int)tNames.size; i++)
                            {
                                // A missing column makes the indexer throw, which the general
                                // catch turns into sql_fail; fields already assigned from earlier
                                // rows keep their new values.
                                objs[i] = reader[StrColumnNames[i]];
                            }

                            // The boxed value must be an int; a NULL in the column arrives as
                            // DBNull and makes the cast throw.
                            analizer.Version._SerialNumVar = (UInt32)(int)objs[(int)tNames.serial];
                            // Unboxing requires each FLOAT column to arrive as a float; any other
                            // boxed type, DBNull included, throws and ends the read with sql_fail.
                            analizer.Calibr.m_adcinpmin[0] = (float)objs[(int)tNames.adcinpmin0];
                            analizer.Calibr.m_adcinpmin[1] = (float)objs[(int)tNames.adcinpmin1];
                            analizer.Calibr.m_adcinpmax[0] = (float)objs[(int)tNames.adcinpmax0];
                            analizer.Calibr.m_adcinpmax[1] = (float)objs[(int)tNames.adcinpmax1];
                            analizer.Calibr.m_iinpmin[0] = (float)objs[(int)tNames.iinpmin0];
                            analizer.Calibr.m_iinpmin[1] = (float)objs[(int)tNames.iinpmin1];
                            analizer.Calibr.m_iinpmax[0] = (float)objs[(int)tNames.iinpmax0];
                            analizer.Calibr.m_iinpmax[1] = (float)objs[(int)tNames.iinpmax1];
                            analizer.Calibr.m_adcoutmin[0] = (float)objs[(int)tNames.adcioutmin];
                            analizer.Calibr.m_adcoutmax[0] = (float)objs[(int)tNames.adcioutmax];
                            analizer.Calibr.m_ioutmin[0] = (float)objs[(int)tNames.iioutmin];
                            analizer.Calibr.m_ioutmax[0] = (float)objs[(int)tNames.iioutmax];
                        }
                    }
                }
                tret = tCode.sql_ok;
            }
            catch (MySql.Data.MySqlClient.MySqlException e)
            {
                strerror = "Ошибка при выборке данных в таблицу (тип1, DBMYSQL_PoverkaCalibr::GetRecord): " + e.Message;
                _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
            }
            catch (System.Exception e)
            {
                strerror = "Ошибка при выборке данных в таблицу (тип2, DBMYSQL_PoverkaCalibr::GetRecord): " + e.Message;
                _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
            }
            finally
            {
                System.Threading.Monitor.Exit(_access.Sync);
            }

            return tret;
        }
        //---------------------------------------------------------------------------------------------------------------//
    }
}
