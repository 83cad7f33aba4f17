/*
 * Stores and reads analyzer verification results in the ResultsCommon table over OleDb, through a
 * shared DBAccess whose connection, lock object and logger every method uses. Three parallel
 * tables (column names, the tNames indices and the column descriptors) are kept in the same order,
 * and all reads and writes index them by tNames. AddRecord first reads earlier rows of the same
 * serial through GetRecords to carry over the production date and the manufacturer data, then
 * inserts the new row, then writes those carried values to every row of that serial through the
 * two Update_ methods. Each method returns tCode and reports errors through the ref strerror
 * string and the logger; the methods that have try blocks catch exceptions instead of passing them
 * on.
 */
using System;
using System.Data.OleDb;
using ZendaVex;
using CommonNamespace;
using System.Collections.Generic;

namespace DBAccessNamespace
{
    /// <summary>
    /// Wraps one DBAccess, and every method locks its Sync object, so calls from several threads
    /// run one at a time on the same connection.
    /// </summary>
    class DBAccess_PoverkaCommon
    {
        /// <summary>
        /// Source of the connection, the lock object, the logger and ExecuteQuery; it is set once
        /// in the constructor and never replaced.
        /// </summary>
        DBAccess _access;

        public  DBAccess_PoverkaCommon(DBAccess access)
        {
            _access = access;
        }

        #region Constructor

        /// <summary>
        /// Table name written into every query text built here.
        /// </summary>
        public static string TableName = "ResultsCommon";
        /// <summary>
        /// Entry i is the column name for tNames value i; AddRecord and GetRecords index this array
        /// with casts of tNames, so its order must match tNames and ColumnDescr exactly.
        /// </summary>
        public static string[] StrColumnNames = new string []{
            "id",                       // 0
            "serial",                   // 1
            "chrono",                   // 2
            "poveritel",                // 3
            "mode",                     // 4
            "dateprint",                // 5
            "deviceType",               // 6
            "hardwareVersion",          // 7
            "softwareVersion",          // 8
            "crcPoMean",                // 9
            "crcPoNoMean",              // 10
            "crcTunes",                 // 11
            "crcKalibr",                // 12
            "model",                    // 13
            "software",                 // 14
            "ioutFields",               // 15
            "conditions_temperature",   // 16
            "conditions_pressure",      // 17
            "conditions_humidity",      // 18
            "manufacturer",             // 19
            "stateregister",            // 20
            "produced"                  // 21
        };
        /// <summary>
        /// Indices into StrColumnNames, ColumnDescr and the param arrays. nzav equals produced
        /// (21), so it takes no slot of its own and size follows it as 22, the slot count used for
        /// the param arrays.
        /// </summary>
        public enum tNames
        {
            id,                 // 0
            serial,             // 1
            chrono,             // 2
            poveritel,          // 3
            mode,               // 4
            dateprint,          // 5
            deviceType,         // 6
            hardwareVersion,    // 7
            softwareVersion,    // 8
            crcPoMean,          // 9
            crcPoNoMean,        // 10
            crcTunes,           // 11
            crcKalibr,          // 12
            model,              // 13
            software,           // 14
            ioutFields,         // 15
            conditions_temperature, //16
            conditions_pressure, // 17
            conditions_humidity, // 18
            manufacturer,       // 19
            stateregister,      // 20
            produced,           // 21
            nzav = produced,
            size
        }
        public static DBParDescr[] ColumnDescr = new DBParDescr[]{
                new DBParDescr(StrColumnNames[ (int)tNames.id ],                        "COUNTER",      "0",    "PRIMARY KEY"),
                new DBParDescr(StrColumnNames[ (int)tNames.serial ],                    "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.chrono ],                    "DATETIME",     "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.poveritel ],                 "STRING",       "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.mode ],                      "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.dateprint ],                 "DATETIME",     "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.deviceType ],                "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.hardwareVersion ],           "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.softwareVersion ],           "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.crcPoMean ],                 "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.crcPoNoMean ],               "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.crcTunes ],                  "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.crcKalibr ],                 "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.model ],                     "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.software ],                  "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.ioutFields ],                "INTEGER",      "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.conditions_temperature ],    "SINGLE",       "24.2",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.conditions_pressure ],       "SINGLE",       "101.99",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.conditions_humidity ],       "SINGLE",       "29",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.manufacturer ],              "STRING(32)",   "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.stateregister ],             "STRING(32)",   "0",    ""),
                new DBParDescr(StrColumnNames[ (int)tNames.produced ],                  "DATETIME",     "0",    "")
        };

        #endregion Constructor

        #region Create

        /// <summary>
        /// How an already existing table is treated is decided inside DBAccess.CreateTable_Columns,
        /// not here.
        /// </summary>
        public tCode CreateColumns(ref string strerror)
        {
            return _access.CreateTable_Columns(TableName, ColumnDescr, ref strerror);
        }

        #endregion Create

        #region Add
        /// <summary>
        /// Inserts one row for analizer and returns its new id through recid. It also changes
        /// analizer: Produced, Manufacturer and StateRegister may be replaced by values from older
        /// rows of the same serial. A failed lookup is only logged, and the insert still runs with
        /// the analizer's own values; a failed insert leaves code at sql_fail, and the updates are
        /// then skipped.
        /// </summary>
        public tCode AddRecord(ResultAnalizer analizer, ref uint recid, ref string strerror)
        {
            int
                i;
            string
                query = "",
                columns = "",
                values = "",
                strById="",
                strBySerial="";
            tCode 
                code = tCode.sql_fail;
            // One slot per column indexed by tNames; the id slot is never filled and stays null.
            object[] param = new object[(int)tNames.size];
            List<ResultAnalizer> 
                results;
            OleDbCommand 
                comm;
            Boolean
                isExistManufacturerStateRegister = false,
                isExistProduced = false;

            // C# locks are reentrant for the thread holding them, so the nested GetRecords and
            // Update_ calls, which lock the same object, do not block here.
            lock(_access.Sync)
            {
                // Поиск изменения даты производства и информации о заводе выпуска
                try
                {
                    // Newest verification first, so values come from the most recent records that
                    // have them. The serial is a number and goes into the query text directly, cast
                    // to int as it is stored.
                    strById = string.Format("SELECT * FROM {0} WHERE {1}={2} ORDER BY {3} DESC",
                            TableName,
                            StrColumnNames[(int)tNames.serial],
                            (int)analizer.Version._SerialNumVar,
                            StrColumnNames[(int)tNames.dateprint]);

                    results = new List<ResultAnalizer>();

                    // If the lookup fails, results stays empty, nothing is carried over and
                    // strerror keeps the message GetRecords wrote.
                    if (GetRecords(strById, results, ref strerror) == tCode.sql_ok)
                    {
                        foreach (ResultAnalizer res in results)
                        {
                            // EmptyDateAccess marks a production date that was never set. Only the
                            // first (newest) date found is taken.
                            if (!isExistProduced && res.Produced != ResultAnalizer.EmptyDateAccess)
                            {
                                analizer.Produced = res.Produced;
                                isExistProduced = true;
                            }
                            // The state register is copied only together with a non-empty
                            // manufacturer, from the newest record that has one.
                            if (!isExistManufacturerStateRegister && res.Manufacturer.Equals("") == false)
                            {
                                analizer.Manufacturer = res.Manufacturer;
                                analizer.StateRegister = res.StateRegister;
                                isExistManufacturerStateRegister = true;
                            }

                            // Once both values are found, older rows cannot change anything, so
                            // the scan stops.
                            if (isExistProduced && isExistManufacturerStateRegister) break;

                        }
                    }
                }
                catch (Exception e)
                {
                    // Only logged: code stays sql_fail here, but the insert below still runs and
                    // sets code on success.
                    strerror = "Ошибка при добавлении данных в таблицу (тип 0-1, DBAccess_PoverkaCommon::AddRecord): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }

                try
                {
                    using (comm = new OleDbCommand())
                    {
                        // The serial is stored as INTEGER; GetRecords turns it back with
                        // (uint)(int).
                        param[(int)tNames.serial] = (int)analizer.Version._SerialNumVar;
                        // chrono holds the time of insertion, while the verification date goes to
                        // dateprint.
                        param[(int)tNames.chrono] = DBAccess.GetDateTime(DateTime.Now);
                        param[(int)tNames.poveritel] = analizer.PoveritelFamily;
                        param[(int)tNames.mode] = (int)analizer.Mode;
                        param[(int)tNames.dateprint] = DBAccess.GetDateTime(analizer.PoverkaDate);
                        param[(int)tNames.deviceType] = (int)analizer.Version._DeviceType;
                        param[(int)tNames.hardwareVersion] = (int)analizer.Version._HardwareVersion;
                        param[(int)tNames.softwareVersion] = (int)analizer.Version._SoftwareVersion;
                        param[(int)tNames.crcPoMean] = (int)analizer.Version._CrcPoMean;
                        param[(int)tNames.crcPoNoMean] = (int)analizer.Version._CrcPoNoMean;
                        param[(int)tNames.crcTunes] = (int)analizer.Version._CrcTunes;
                        param[(int)tNames.crcKalibr] = (int)analizer.Version._CrcKalibr;
                        param[(int)tNames.model] = (int)analizer.Version._Model;
                        param[(int)tNames.software] = (int)analizer.Version._Software;
                        param[(int)tNames.ioutFields] = (int)analizer.Version._IOUTFields;
                        param[(int)tNames.conditions_temperature] = analizer.ConditionsTemperature;
                        param[(int)tNames.conditions_pressure] = analizer.ConditionsPressure;
                        param[(int)tNames.conditions_humidity] = analizer.ConditionsHumidity;
                        param[(int)tNames.manufacturer] = analizer.Manufacturer;
                        param[(int)tNames.stateregister] = analizer.StateRegister;
                        param[(int)tNames.produced] = DBAccess.GetDateTime(analizer.Produced);


                        // Builds matching column and placeholder lists in tNames order, starting
                        // after id. For example, serial and chrono give "[serial], [chrono]" and
                        // "@serial, @chrono"; a separator is added before every item except the
                        // first.
                        for (i = (int)tNames.serial; i < (int)tNames.size; i++)
                        {
                            if (param[i] == null) continue;

                            if (values != "")
                            {
                                columns += ", ";
                                values += ", ";
                            }

                            columns += "[" + StrColumnNames[i] + "]";
                            values += "@" + StrColumnNames[i];
                        }

                        query = string.Format("INSERT INTO {0} ({1}) VALUES({2})", TableName, columns, values);

                        comm.Connection = _access.Connection;
                        comm.CommandText = query;

                        // Замена параметров NaN на null
                        Common.ReplaceNanInObjectArray(param);

                        
                        // OleDb binds parameters by position, not by name, so they are added in
                        // the same tNames order as the placeholders in the query text, skipping
                        // the null values left out of it.
                        for (i = (int)tNames.serial; i < (int)tNames.size; i++)
                        {
                            if (param[i] == null) continue;
                            comm.Parameters.Add(new OleDbParameter("@" + StrColumnNames[i], param[i]));
                        }

                        // The new row exists from this point on, even if reading its id below
                        // throws.
                        comm.ExecuteNonQuery();
                        // @@IDENTITY gives the last counter value made on this connection, so it
                        // is read straight after the insert and still under the lock, with no
                        // other insert on the shared connection in between.
                        using (OleDbCommand comm2 = new OleDbCommand())
                        {
                            comm2.Connection = _access.Connection;

                            comm2.CommandText = "SELECT @@IDENTITY";
                            // ExecuteScalar returns a boxed object; it is unboxed as int and then
                            // converted, and a box of any other type throws InvalidCastException,
                            // which the general handler below catches.
                            recid = (uint)((int)comm2.ExecuteScalar());
                        }
                    }

                    code = tCode.sql_ok;
                }
                catch (OleDbException e)
                {
                    // Database errors get the type 1 message and any other exception the type 2
                    // message; code stays sql_fail in both cases, so the updates below are
                    // skipped.
                    strerror = "Ошибка при добавлении данных в таблицу (тип1, DBAccess_PoverkaCommon::AddRecord): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип2, DBAccess_PoverkaCommon::AddRecord): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }

                // Writes the carried-over values back to every record of this serial, the new one
                // included. An update runs only while every step before it succeeded, and its
                // result replaces code as the return value.
                try
                {
                    // analizer now holds the values copied from older rows, so the update spreads
                    // them to every row of the serial, the new one included.
                    if (code == tCode.sql_ok && isExistManufacturerStateRegister)
                    {
                        code = Update_ManufactureAndStateRegister(analizer.Version._SerialNumVar, analizer.Manufacturer, analizer.StateRegister, ref strerror);
                    }

                    if (code == tCode.sql_ok && isExistProduced)
                    {
                        code = Update_ProducedDate(analizer.Version._SerialNumVar, analizer.Produced, ref strerror);
                    }

                }
                catch(Exception e)
                {
                    // Exceptions thrown by the update calls end up here; each call returns its own
                    // code when it finishes normally.
                    strerror = "Ошибка при добавлении данных в таблицу (тип 0-2, DBAccess_PoverkaCommon::AddRecord): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);            
                }
            }
            // recid was set as soon as the insert succeeded, even when a later update returned
            // sql_fail.
            return code;
        }
        #endregion Add

        #region Get
        /// <summary>
        /// Runs the caller's query text unchanged and appends one ResultAnalizer per row to
        /// analizers without clearing it first. The result set must contain every tNames column,
        /// and none of them may be NULL: the name lookup or the casts below throw otherwise, code
        /// stays sql_fail, and rows read before the failing one stay in the list.
        /// </summary>
        public tCode GetRecords(string strQuery, List<ResultAnalizer> analizers, ref string strerror)
        {
            int
                i;
            tCode
                code = tCode.sql_fail;
            // Reused across rows; each row overwrites all 22 slots before any of them is read.
            object[]
                param = new object[(int)tNames.size];
            OleDbDataReader
                reader = null;
            OleDbCommand 
                comm;
            ResultAnalizer 
                analizer;

            lock(_access.Sync)
            {
                try
                {
                    using (comm = new OleDbCommand())
                    {
                        comm.Connection = _access.Connection;
                        comm.CommandText = strQuery;

                        using (reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                analizer = new ResultAnalizer();

                                for (i = 0; i < (int)tNames.size; i++)
                                {
                                    param[i] = reader[StrColumnNames[i]];
                                }

                                // Each cast must match the type the column returns; for example, a
                                // DBNull in poveritel makes the string cast throw
                                // InvalidCastException.
                                analizer.RecId = (int)param[(int)tNames.id];
                                // Reverses the int cast made in AddRecord.
                                analizer.Version._SerialNumVar = (uint)(int)param[(int)tNames.serial];
                                analizer.PoveritelFamily = (string)param[(int)tNames.poveritel];
                                analizer.Mode = (ResultAnalizer.fMode)(int)param[(int)tNames.mode];
                                analizer.PoverkaDate = (DateTime)param[(int)tNames.dateprint];
                                analizer.Chrono = (DateTime)param[(int)tNames.chrono];
                                analizer.ConditionsTemperature = (Single)param[(int)tNames.conditions_temperature];
                                analizer.ConditionsPressure = (Single)param[(int)tNames.conditions_pressure];
                                analizer.ConditionsHumidity = (Single)param[(int)tNames.conditions_humidity];
                                analizer.Manufacturer = (string)param[(int)tNames.manufacturer];
                                analizer.StateRegister = (string)param[(int)tNames.stateregister];
                                analizer.Produced = (DateTime)param[(int)tNames.produced];

                                // Stored as INTEGER and returned as int, then narrowed to the
                                // ushort the Version fields use.
                                analizer.Version._DeviceType = (ushort)(int)param[(int)tNames.deviceType];
                                analizer.Version._HardwareVersion = (ushort)(int)param[(int)tNames.hardwareVersion];
                                analizer.Version._SoftwareVersion = (ushort)(int)param[(int)tNames.softwareVersion];
                                analizer.Version._CrcPoMean = (ushort)(int)param[(int)tNames.crcPoMean];
                                analizer.Version._CrcPoNoMean = (ushort)(int)param[(int)tNames.crcPoNoMean];
                                analizer.Version._CrcTunes = (ushort)(int)param[(int)tNames.crcTunes];
                                analizer.Version._CrcKalibr = (ushort)(int)param[(int)tNames.crcKalibr];
                                analizer.Version._Model = (ushort)(int)param[(int)tNames.model];
                                analizer.Version._Software = (ushort)(int)param[(int)tNames.software];
                                analizer.Version._IOUTFields = (ushort)(int)param[(int)tNames.ioutFields];

                                analizers.Add(analizer);
                            }
                        }
                    }
                    // A query that matches no rows also ends here with sql_ok and an unchanged
                    // list.
                    code = tCode.sql_ok;
                }
                catch (OleDbException e)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип1, DBAccess_PoverkaCommon::GetRecord): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип2, DBAccess_PoverkaCommon::GetRecord): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
            }
            return code;
        }

        #endregion Get

        /// <summary>
        /// Changes poveritel and dateprint of the single row whose id is analizer.RecId. A RecId
        /// that matches no row changes nothing and still returns sql_ok, because the count from
        /// ExecuteNonQuery is not checked.
        /// </summary>
        public tCode Update_Poveritel_Date(ResultAnalizer analizer, ref string strerror)
        {
            string
                query = "",
                sets = "";
            tCode 
                code = tCode.sql_fail;
            OleDbCommand 
                comm;

            lock(_access.Sync)
            {

                try
                {
                    using (comm = new OleDbCommand())
                    {
                        // The verifier name goes in through a parameter, so quotes in it need no
                        // escaping.
                        sets = sets + StrColumnNames[(int)tNames.poveritel] + "=@" + StrColumnNames[(int)tNames.poveritel];
                        sets+= ", ";
                        // The date is written as a literal between # signs, in the text form
                        // produced by DBAccess.GetStrDate.
                        sets = sets + StrColumnNames[(int)tNames.dateprint] + "=#"+DBAccess.GetStrDate(analizer.PoverkaDate) +"#";

                        query = string.Format("UPDATE {0} SET {1} WHERE {2}={3};",
                            TableName, sets, StrColumnNames[(int)tNames.id], analizer.RecId);

                        comm.Connection = _access.Connection;
                        comm.CommandText = query;
                        // This is the only parameter, so position binding cannot mismatch; a null
                        // name is stored as an empty string.
                        comm.Parameters.Add(new OleDbParameter("@" + StrColumnNames[(int)tNames.poveritel], (object)analizer.PoveritelFamily ?? ""));

                        comm.ExecuteNonQuery();
                    }
                    code = tCode.sql_ok;
                }
                catch (OleDbException e)
                {
                    strerror = "Ошибка при изменении данных в таблице (тип1, DBAccess_PoverkaCommon::Update_Poveritel_Date): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при изменении данных в таблице (тип2, DBAccess_PoverkaCommon::Update_Poveritel_Date): " + e.Message;
                    _access.AddExceptionToLogger(GetType().ToString() + ": " + strerror);
                }
            }
            return code;
        }

        /// <summary>
        /// Sets produced on every row of the given serial; error reporting is left to
        /// DBAccess.ExecuteQuery, which fills strerror.
        /// </summary>
        public tCode Update_ProducedDate(UInt32 serial, DateTime dt, ref string strerror)
        {
            tCode code = tCode.sql_fail;
            string query;
            string sets = "";

            lock(_access.Sync)
            {
                sets += string.Format("{0}=#{1}#", StrColumnNames[(int)tNames.produced], DBAccess.GetStrDate(dt));

                // The serial is cast to int to match the form AddRecord stores.
                query = string.Format("UPDATE {0} SET {1} WHERE {2}={3};",
                    TableName, sets, StrColumnNames[(int)tNames.serial], (int)serial);

                code = _access.ExecuteQuery(query, ref strerror);
            }
            return code;
        }

        /// <summary>
        /// Sets manufacturer and stateregister on every row of the serial. Both values are written
        /// as quoted literals in the query text, which is why they pass through EscapeSqlString;
        /// for example, O'Neil is written as 'O''Neil'. A null value gives null from
        /// EscapeSqlString, which string.Format writes as nothing, so the column is set to ''.
        /// </summary>
        public tCode Update_ManufactureAndStateRegister(UInt32 serial, string manufacture, string stateregister, ref string strerror)
        {
            tCode code = tCode.sql_fail;
            string query;
            string sets = "";

            lock(_access.Sync)
            {
                sets += string.Format("{0}='{1}'", StrColumnNames[(int)tNames.manufacturer], EscapeSqlString(manufacture));
                sets += ", ";
                sets += string.Format("{0}='{1}'", StrColumnNames[(int)tNames.stateregister], EscapeSqlString(stateregister));

                query = string.Format("UPDATE {0} SET {1} WHERE {2}={3};",
                    TableName, sets, StrColumnNames[(int)tNames.serial], (int)serial);

                code = _access.ExecuteQuery(query, ref strerror);
            }
            return code;
        }

        /// <summary>
        /// Экранирование одинарных кавычек в строковом литерале SQL
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            // null is returned as null; any other value gets each single quote doubled.
            return (value == null) ? null : value.Replace("'", "''");
        }

    }//class DBAccess_PoverkaCommon
}//namespace DBAccessNamespace
