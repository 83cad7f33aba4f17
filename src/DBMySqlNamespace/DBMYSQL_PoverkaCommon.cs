/*
 * Stores device verification results in a MySQL table and reads them back, mapping the fields of a
 * ZendaVex.ResultAnalizer to columns. StrColumnNames, the tNames enum and ColumnDescr all use one
 * index order. CreateTable uses that order to build the table, AddRecord to build a parameterized
 * INSERT, and GetRecords to copy rows back into new analizer objects. The Update methods change a
 * few columns on rows matched by serial number and write the values straight into the SQL text.
 * Every method locks the shared DBMYSQL's Sync object before touching its connection, and reports
 * its outcome as a tCode with the message in strerror.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Data;
using Common = CommonNamespace.Common;
using CommonNamespace;

namespace DBMySqlNamespace
{
    class DBMYSQL_PoverkaCommon
    {
        /// <summary>
        /// Shared access object that supplies the Sync lock, the open Connection, ExecuteQuery,
        /// table creation and the exception logger used by every method here.
        /// </summary>
        private DBMYSQL _access;
        /// <summary>
        /// Public and non-readonly, so any reassignment changes the table name for every instance,
        /// because each query reads it at call time.
        /// </summary>
        public static string TableName = "resultscommon";
        /// <summary>
        /// Schema name put in front of the table in every statement as `db`.`table`.
        /// </summary>
        private string _dbname = "";

        /// <summary>
        /// Column names in the order of tNames, so StrColumnNames[(int)tNames.x] is the name of
        /// column x. Adding a column means adding it at the same position here, in tNames and in
        /// ColumnDescr. This array must stay above ColumnDescr, because static initializers run in
        /// text order and ColumnDescr indexes into it.
        /// </summary>
        public static string[] StrColumnNames = new string[]{
            "id",
            "serial",
            "chrono",
            "poveritel",
            "mode",
            "dateprint",
            "deviceType",
            "hardwareVersion",
            "softwareVersion",
            "crcPoMean",
            "crcPoNoMean",
            "crcTunes",
            "crcKalibr",
            "model",
            "software",
            "idaccess",
            "ioutFields",
            "conditions_temperature",
            "conditions_pressure",
            "conditions_humidity",
            "manufacturer",
            "stateregister",
            "produced"
        };

        /// <summary>
        /// Table layout passed to CreateTable and CreateTable_Columns. Each entry pairs a column
        /// name with its SQL type and a third string, which for id carries the auto-increment
        /// primary key clause.
        /// </summary>
        public static DBParDescr[] ColumnDescr = new DBParDescr[]
            {
                new DBParDescr(StrColumnNames[(int)tNames.id], "INT", "NULL AUTO_INCREMENT PRIMARY KEY"),
                new DBParDescr(StrColumnNames[(int)tNames.serial], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.chrono], "DATETIME", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.poveritel], "VARCHAR(64)", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.mode], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.dateprint], "DATETIME", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.deviceType], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.hardwareVersion], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.softwareVersion], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.crcPoMean], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.crcPoNoMean], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.crcTunes], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.crcKalibr], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.model], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.software], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.idaccess], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.ioutFields], "INT", "0"),
                new DBParDescr(StrColumnNames[(int)tNames.conditions_temperature], "FLOAT", "24.2"),
                new DBParDescr(StrColumnNames[(int)tNames.conditions_pressure], "FLOAT", "101.99"),
                new DBParDescr(StrColumnNames[(int)tNames.conditions_humidity], "FLOAT", "29"),
                new DBParDescr(StrColumnNames[(int)tNames.manufacturer], "ENUM('VALVOTIA')", "'VALVOTIA'"),
                new DBParDescr(StrColumnNames[(int)tNames.stateregister], "ENUM('','58139-14')", "'58139-14'"),
                new DBParDescr(StrColumnNames[(int)tNames.produced], "DATETIME", "0")
            };

        /// <summary>
        /// Indexes into StrColumnNames and into the per-row object arrays. size is not a column: it
        /// equals the column count (23) and sizes those arrays.
        /// </summary>
        public enum tNames
        {
            id,
            serial,
            chrono,
            poveritel,
            mode,
            dateprint,
            deviceType,
            hardwareVersion,
            softwareVersion,
            crcPoMean,
            crcPoNoMean, 
            crcTunes,
            crcKalibr,
            model,
            software,
            idaccess,
            ioutFields,
            conditions_temperature,
            conditions_pressure,
            conditions_humidity,
            manufacturer,
            stateregister,
            produced,

            /// <summary>
            /// Must stay last so its value keeps matching the number of columns.
            /// </summary>
            size
        }
        public DBMYSQL_PoverkaCommon(DBMYSQL access, string dbname)
        {
            _access = access;
            _dbname = dbname;
        }
        /// <summary>
        /// Returns an empty string for null; otherwise MySqlHelper.EscapeString escapes quotes and
        /// backslashes so the value can sit inside a single-quoted SQL literal.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? "" : MySqlHelper.EscapeString(value);
        }
        public tCode CreateTable(ref string strerror)
        {
            // Stays sql_fail unless the column step runs and reports success.
            tCode res = tCode.sql_fail;
            lock (_access.Sync)
            {
                // The return value of this call is not kept; the method's result comes only from
                // CreateTable_Columns on the next line.
                _access.CreateTable(_dbname, TableName, ColumnDescr, ref strerror);
                res = _access.CreateTable_Columns(_dbname, TableName, ColumnDescr, ref strerror);
            }
            return res;
        }
        public tCode AddRecord(ZendaVex.ResultAnalizer analizer, ref long recid, bool chronoFromRec, ref string strerror)
        {

            int i = 0;
            String strquery = "", strQ = "";
            tCode res = tCode.sql_fail;
            // Indexed by tNames. Slot id is never set and stays null, so the INSERT leaves id to
            // the auto-increment.
            object[] mas = new object[(int)tNames.size];

            lock (_access.Sync)
            {
                try
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {

                        mas[(int)tNames.serial] = (int)analizer.Version._SerialNumVar;
                        // With chronoFromRec false the row gets the current time; otherwise it
                        // gets the time held in the analizer.
                        mas[(int)tNames.chrono] = (!chronoFromRec) ? DBMYSQL.GetDateTime(DateTime.Now) : DBMYSQL.GetDateTime(analizer.Chrono);
                        mas[(int)tNames.poveritel] = analizer.PoveritelFamily;
                        mas[(int)tNames.mode] = (int)analizer.Mode;
                        mas[(int)tNames.dateprint] = DBMYSQL.GetDateTime(analizer.PoverkaDate);
                        mas[(int)tNames.deviceType] = (int)analizer.Version._DeviceType;
                        mas[(int)tNames.hardwareVersion] = (int)analizer.Version._HardwareVersion;
                        mas[(int)tNames.softwareVersion] = (int)analizer.Version._SoftwareVersion;
                        mas[(int)tNames.crcPoMean] = (int)analizer.Version._CrcPoMean;
                        mas[(int)tNames.crcPoNoMean] = (int)analizer.Version._CrcPoNoMean;
                        mas[(int)tNames.crcTunes] = (int)analizer.Version._CrcTunes;
                        mas[(int)tNames.crcKalibr] = (int)analizer.Version._CrcKalibr;
                        mas[(int)tNames.model] = (int)analizer.Version._Model;
                        mas[(int)tNames.software] = (int)analizer.Version._Software;
                        mas[(int)tNames.idaccess] = analizer.RecId;
                        mas[(int)tNames.ioutFields] = (int)analizer.Version._IOUTFields;
                        mas[(int)tNames.conditions_temperature] = analizer.ConditionsTemperature;
                        mas[(int)tNames.conditions_pressure] = analizer.ConditionsPressure;
                        mas[(int)tNames.conditions_humidity] = analizer.ConditionsHumidity;
                        mas[(int)tNames.manufacturer] = analizer.Manufacturer;
                        mas[(int)tNames.stateregister] = analizer.StateRegister;
                        mas[(int)tNames.produced] = analizer.Produced;


                        // Starts at serial to skip id. Only non-null slots become columns; a null
                        // slot leaves its column out of the INSERT, so the table default applies.
                        // The comma is added only once the list is non-empty, so the text never
                        // starts with a separator.
                        for (i = (int)tNames.serial; i < (int)tNames.size; i++)
                        {
                            if (mas[i] != null)
                            {
                                if (strquery != "")
                                {
                                    strquery += ", ";
                                    strQ += ", ";
                                }

                                strquery += StrColumnNames[i];
                                strQ += "@" + StrColumnNames[i];
                            }
                        }

                        // Produces, for example, INSERT INTO `db`.`resultscommon` (serial, chrono,
                        // ...) VALUES(@serial, @chrono, ...). Values are bound as parameters, not
                        // put into the text.
                        strquery = string.Format(@"INSERT INTO `{0}`.`{1}` ({2}) VALUES({3})", _dbname, TableName, strquery, strQ);

                        command.Connection = _access.Connection;
                        command.CommandText = strquery;

                        // Runs after the query text is built and before binding, so the parameters
                        // receive whatever this call leaves in the array.
                        Common.ReplaceNanInObjectArray(mas);

                        for (i = (int)tNames.serial; i < (int)tNames.size; i++)
                            command.Parameters.Add(new MySqlParameter("@" + StrColumnNames[i], mas[i]));

                        command.ExecuteNonQuery();
                        // The id value the auto-increment assigned to the new row, handed back to
                        // the caller through recid.
                        recid = command.LastInsertedId;
                    }
                    res = tCode.sql_ok;
                }
                catch (MySqlException ex)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип1, DBMYSQL_PoverkaCommon::AddRecord): " + ex.Message;
                    _access.AddExceptionToLogger(this.GetType().ToString() + ": " + strerror);
                }
                catch (Exception ex)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип2, DBMYSQL_PoverkaCommon::AddRecord): " + ex.Message;
                    _access.AddExceptionToLogger(this.GetType().ToString() + ": " + strerror);
                }
            }
            return res;
        }
        /// <summary>
        /// strQuery is run as given and must return every column in StrColumnNames, because each
        /// row is read by name. A missing column or a NULL value throws inside the loop; the
        /// general catch then returns sql_fail, and rows already added to analizers stay in the
        /// list.
        /// </summary>
        public tCode GetRecords(string strQuery, List<ZendaVex.ResultAnalizer> analizers, ref string strerror)
        {
            int i = 0;
            tCode res = tCode.sql_fail;
            // Reused for every row; the inner loop overwrites all slots before they are read.
            object[] mas = new object[(int)tNames.size];
            MySqlDataReader dataReader = null;

            lock (_access.Sync)
            {
                try
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        command.Connection = _access.Connection;
                        command.CommandText = strQuery;
                        using (dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                ZendaVex.ResultAnalizer analizer = new ZendaVex.ResultAnalizer();
                                for (i = 0; i < (int)tNames.size; i++)
                                    mas[i] = dataReader[StrColumnNames[i]];

                                // Each unboxing cast must match the stored type exactly: INT to
                                // int, FLOAT to float, DATETIME to DateTime. Any other boxed type
                                // throws InvalidCastException.
                                analizer.RecIdMySQL = (int)mas[(int)tNames.id];
                                // Unboxes to int first and then converts, because unboxing an int
                                // straight to uint throws. In the default unchecked context this
                                // reverses the (int) cast in AddRecord: 3000000000 is stored as
                                // -1294967296 and read back as 3000000000.
                                analizer.Version._SerialNumVar = (uint)(int)mas[(int)tNames.serial];
                                analizer.PoveritelFamily = (string)mas[(int)tNames.poveritel];
                                analizer.Mode = (ZendaVex.ResultAnalizer.fMode)(int)mas[(int)tNames.mode];
                                analizer.PoverkaDate = (DateTime)mas[(int)tNames.dateprint];
                                analizer.ConditionsTemperature = (float)mas[(int)tNames.conditions_temperature];
                                analizer.ConditionsPressure = (float)mas[(int)tNames.conditions_pressure];
                                analizer.ConditionsHumidity = (float)mas[(int)tNames.conditions_humidity];
                                analizer.Manufacturer = (string)mas[(int)tNames.manufacturer];
                                analizer.StateRegister = (string)mas[(int)tNames.stateregister];
                                analizer.Produced = (DateTime)mas[(int)tNames.produced];

                                // The conversion to ushort keeps only the low 16 bits, so a stored
                                // 70000 would come back as 4464.
                                analizer.Version._DeviceType = (ushort)(int)mas[(int)tNames.deviceType];
                                analizer.Version._HardwareVersion = (ushort)(int)mas[(int)tNames.hardwareVersion];
                                analizer.Version._SoftwareVersion = (ushort)(int)mas[(int)tNames.softwareVersion];
                                analizer.Version._CrcPoMean = (ushort)(int)mas[(int)tNames.crcPoMean];
                                analizer.Version._CrcPoNoMean = (ushort)(int)mas[(int)tNames.crcPoNoMean];
                                analizer.Version._CrcTunes = (ushort)(int)mas[(int)tNames.crcTunes];
                                analizer.Version._CrcKalibr = (ushort)(int)mas[(int)tNames.crcKalibr];
                                analizer.Version._Model = (ushort)(int)mas[(int)tNames.model];
                                analizer.Version._Software = (ushort)(int)mas[(int)tNames.software];
                                analizer.RecId = (int)mas[(int)tNames.idaccess];
                                analizer.Version._IOUTFields = (ushort)(int)mas[(int)tNames.ioutFields];
                                analizers.Add(analizer);
                            }
                        }
                    }
                    // Reached only after every row has been read without an exception.
                    res = tCode.sql_ok;
                }
                catch (MySqlException ex)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип1, DBMYSQL_PoverkaCommon::GetRecords): " + ex.Message;
                    _access.AddExceptionToLogger(this.GetType().ToString() + ": " + strerror);
                }
                catch (Exception ex)
                {
                    strerror = "Ошибка при добавлении данных в таблицу (тип2, DBMYSQL_PoverkaCommon::GetRecords): " + ex.Message;
                    _access.AddExceptionToLogger(this.GetType().ToString() + ": " + strerror);
                }
            }
            return res;
        }
        /// <summary>
        /// Sets the verifier and print date on the rows of this serial whose idaccess equals
        /// analizer.RecId, not by the table id. Values are written into the SQL text, so the name
        /// goes through Escape.
        /// </summary>
        public tCode Update_Poveritel_Date(ZendaVex.ResultAnalizer analizer, ref string strerror)
        {
            // Matching by serial as well keeps the update to rows of this device. RecId and the
            // serial go in unquoted as numbers, and the serial gets the same int cast AddRecord
            // uses, so it matches the stored value.
            string strquery = "", strvalues = "";
            tCode res = tCode.sql_fail;

            lock (_access.Sync)
            {
                try
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        strvalues += string.Format(@"`{0}`='{1}'", StrColumnNames[(int)tNames.poveritel], Escape(analizer.PoveritelFamily));
                        strvalues += ", ";
                        // The date text comes from GetStrDate and is quoted but not escaped.
                        strvalues += string.Format(@"`{0}`='{1}'", StrColumnNames[(int)tNames.dateprint], DBMYSQL.GetStrDate(analizer.PoverkaDate));


                        strquery = string.Format(@"UPDATE `{0}`.`{1}` SET {2} WHERE `{3}`={4} AND `{5}`={6};",
                           _dbname, TableName, strvalues, StrColumnNames[(int)tNames.idaccess], analizer.RecId,
                           StrColumnNames[(int)tNames.serial], (int)analizer.Version._SerialNumVar);

                        command.Connection = _access.Connection;
                        command.CommandText = strquery;
                        command.ExecuteNonQuery();
                    }
                    res = tCode.sql_ok;
                }
                catch (System.Data.OleDb.OleDbException ex)
                {
                    strerror = "Ошибка при изменении данных в таблице (тип1, DBMYSQL_PoverkaCommon::Update_Poveritel_Date): " + ex.Message;
                    _access.AddExceptionToLogger(this.GetType().ToString() + ": " + strerror);
                }
                catch (Exception ex)
                {
                    strerror = "Ошибка при изменении данных в таблице (тип2, DBMYSQL_PoverkaCommon::Update_Poveritel_Date): " + ex.Message;
                    _access.AddExceptionToLogger(this.GetType().ToString() + ": " + strerror);
                }
            }
            return res;
        }


        /// <summary>
        /// Sets the produced date on every row whose serial matches, whatever its idaccess. This
        /// method has no try block; errors are whatever _access.ExecuteQuery reports in its tCode
        /// and strerror.
        /// </summary>
        public tCode Update_ProducedDate(uint serial, DateTime dt, ref string strerror)
        {
            tCode res = tCode.sql_fail;
            string strquery;
            string strvalues = "";

            lock (_access.Sync)
            {
                strvalues += string.Format(@"`{0}`='{1}'", StrColumnNames[(int)tNames.produced], DBMYSQL.GetStrDate(dt));

                // The serial is written quoted, as '123', and MySQL converts it to a number to
                // compare with the INT column.
                strquery = string.Format(@"UPDATE `{0}`.`{1}` SET {2} WHERE `{3}`='{4}';",
                   _dbname, TableName, strvalues, StrColumnNames[(int)tNames.serial], (int)serial);
                res = _access.ExecuteQuery(strquery, ref strerror); ;
            }
            return res;
        }

        /// <summary>
        /// Changes manufacturer and stateregister on every row of the serial. Both are ENUM
        /// columns, so a value outside the lists in ColumnDescr is rejected or stored as an empty
        /// string, depending on the server's SQL mode.
        /// </summary>
        public tCode Update_ManufactureAndStateRegister(uint serial, string manufacture, string stateregister, ref string strerror)
        {
            tCode res = tCode.sql_fail;
            string strquery;
            string strvalues = "";

            lock (_access.Sync)
            {
                // Escape also turns a null argument into '', which is a valid stateregister value
                // but not a valid manufacturer value.
                strvalues += string.Format(@"`{0}`='{1}'", StrColumnNames[(int)tNames.manufacturer], Escape(manufacture));
                strvalues += ", ";
                strvalues += string.Format(@"`{0}`='{1}'", StrColumnNames[(int)tNames.stateregister], Escape(stateregister));

                strquery = string.Format(@"UPDATE `{0}`.`{1}` SET {2} WHERE `{3}`='{4}';",
                   _dbname, TableName, strvalues, StrColumnNames[(int)tNames.serial], (int)serial);
                res = _access.ExecuteQuery(strquery, ref strerror); ;
            }
            return res;
        }
    }
}
