/*
 * Reads and writes device records kept per serial number in the MySQL table adevices of database
 * adi, and keeps older copies of those rows in ahistory. Each method takes the lock of the shared
 * DBMYSQL object and runs _access.Check before its command. Each reports its outcome as a tCode
 * and puts a message in strerror rather than throwing database errors. DevicesRecord_Write is the
 * main path: it loads the newest row for the serial and compares it with the new record. It then
 * either copies the old row to history and updates it in place, or inserts a new row. Finally it
 * applies optional service fields through DevicesRecord_WriteFields. C# locks re-enter on the same
 * thread, so these nested calls do not block each other.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using CommonNamespace;


namespace DBMySqlNamespace
{
    class DBMYSQL_Data
    {
        /// <summary>
        /// Timeout in seconds, applied to every MySqlCommand this class creates.
        /// </summary>
        private const int commandtimeout = 60;
        public static string TableName_ADevices = "adevices";
        public static string TableName_AHistory = "ahistory";
        /// <summary>
        /// Indexed by tNames, so the order here must match that enum entry for entry.
        /// </summary>
        public static string[] StrColumnNames = new string[] { "id", "devtype", "serial", "serial_plata", "archive", "iout", "hw", "sw", "swi", "crc_sw_mean", "crc_sw_nomean", "crc_tunes", "crc_kalibr", "interface", "makedate", "verified", "packed", "shipped", "created", "updated", "location", "comment", "eml", "verify" };
        public const int CALIBR_STATUS_EMPTY = -1;
        public const int CALIBR_STATUS_NO = 0;
        public const int CALIBR_STATUS_YES = 1;
        public const int POVERKA_STATUS_EMPTY = -1;
        public const int POVERKA_STATUS_NOTPOVERKA = 0;
        public const int POVERKA_STATUS_POVEREN = 1;
        public const int POVERKA_STATUS_POVEREN_SUSPENDED = 2;
        public const int PACKED_NO = 0;
        public const int PACKED_YES = 1;
        public const int SHIPPED_NO = 0;
        public const int SHIPPED_YES = 1;
        public const int PRODUCED_NO = 0;
        public const int PRODUCED_YES = 1;

        /// <summary>
        /// Positions in StrColumnNames; size_dcn equals the number of names (24).
        /// </summary>
        public enum tNames { id_dcn, devtype_dcn, serial_dcn, serialplata_dcn, archive_dcn, iout_dcn, hw_dcn, sw_dcn, swi_dcn,
                                crc_sw_mean_dcn, crc_sw_nomean_dcn, crc_tunes_dcn, crc_kalibr_dcn, interface_dcn, 
                                makedate_dcn, verified_dcn, packed_dcn, shipped_dcn, created_dcn, updated_dcn, location_dcn, comment_dcn,
                                eml_dcn, verify_dcn,
                                size_dcn}
        
        /// <summary>
        /// Supplies the connection, the Sync lock object and Check, all shared by every method
        /// here.
        /// </summary>
        private DBMYSQL _access;
        private string _dbname = "adi"; 
        /// <summary>
        /// Column names of adevices, filled once by the constructor and used to build the history
        /// copy in DevicesRecord_CopyInternal.
        /// </summary>
        List<string> _adevicescolumns = new List<string>(); 
        
        public DBMYSQL_Data(DBMYSQL access)
        {
            string strerror = "";

            _access = access;

            // The result code and error text are not kept, so a failure here leaves the column
            // list empty.
            GetColumnsOfTable(_adevicescolumns, _dbname, TableName_ADevices, ref strerror);
        }

        public List<string> aDdevicesColumns {
            get { return _adevicescolumns; } 
        }

        ///////////////////////////////////////////////////////////////////////
        // DevicesRecord_GetLast
        // Получить последнюю запись по серийному номеру
        tCode DevicesRecord_GetLastInternal(int serial, DBMYSQL_DataRecord rec, ref string strerror)
        {
            tCode code = tCode.sql_fail;
            string cmdtext = "";
            MySqlCommand cmd = null;
            MySqlDataReader rdr = null;

            lock (_access.Sync)
            {
                try
                {
                    if (!_access.Check(ref strerror))
                    {
                        return tCode.sql_fail;
                    }

                    // Picks the row for this serial with the highest id, which is treated as the
                    // newest. The serial is an int, so only digits reach the SQL text.
                    cmdtext = String.Format("SELECT * FROM `{0}`.`{1}` WHERE `{2}`='{3}' ORDER BY `{4}` DESC LIMIT 1;",
                        _dbname, TableName_ADevices, StrColumnNames[(int)tNames.serial_dcn], serial.ToString(), StrColumnNames[(int)tNames.id_dcn]);
                    cmd = new MySqlCommand(cmdtext, _access.Connection); cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = cmdtext;
                    rdr = cmd.ExecuteReader();
                    // The result is decided from HasRows before reading. With LIMIT 1 the loop
                    // below fills rec at most once, and rec stays untouched when nothing is found.
                    code = (rdr.HasRows) ? tCode.sql_ok : tCode.sql_notfound;
                    while (rdr.Read())
                    {
                        DevicesRecord_FillRecordInternal(rdr, rec, ref strerror);
                    }
                    rdr.Close();
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при работе с базой данных (тип1, MYSQL, DevicesRecord_GetLastInternal): " + e.Message;
                    code = tCode.sql_fail;
                }
                catch(Exception e)
                {
                    strerror = "Ошибка при работе с базой данных (тип2, MYSQL, DevicesRecord_GetLastInternal): " + e.Message;
                    code = tCode.sql_fail;
                }
                finally
                {
                    // Runs even after the early return on a failed Check, since that return is
                    // inside the try.
                    if (cmd != null) { cmd.Dispose(); cmd = null; }
                    if (rdr != null) { rdr.Dispose(); rdr = null; }
                }
            }

            return code;
        }

        tCode DevicesRecord_FillRecordInternal(MySqlDataReader rdr, DBMYSQL_DataRecord rec, ref string strerror)
        {
            int i = 0;
            string colname, valuestr;
            tCode code = tCode.sql_fail;

            lock (_access.Sync)
            {
                try
                {
                    // Matches each result column by name, so column order in the table does not
                    // matter. Columns not in StrColumnNames are ignored.
                    for (i = 0; i < rdr.FieldCount; i++)
                    {
                        colname = ""; valuestr = "";
                        // A failed name or value read is swallowed and leaves an empty string, so
                        // a single unreadable field does not stop the rest of the record from
                        // loading.
                        try { colname = rdr.GetName(i); } catch (Exception) { }
                        try { valuestr = rdr.GetString(i); } catch (Exception) { }

                        // The eml column is recognised but not stored. serial_plata and the other
                        // mapped columns are copied as strings.
                        if (colname == StrColumnNames[(int)tNames.id_dcn]) rec.m_id = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.devtype_dcn]) rec.m_devtype = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.serial_dcn]) rec.m_serial = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.serialplata_dcn]) rec.m_serialplata = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.archive_dcn]) rec.m_archive = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.iout_dcn]) rec.m_iout = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.hw_dcn]) rec.m_hw = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.sw_dcn]) rec.m_sw = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.swi_dcn]) rec.m_swi = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.crc_sw_mean_dcn]) rec.m_crc_sw_mean = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.crc_sw_nomean_dcn]) rec.m_crc_sw_nomean = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.crc_tunes_dcn]) rec.m_crc_tunes = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.crc_kalibr_dcn]) rec.m_crc_kalibr = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.interface_dcn]) rec.m_interface = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.makedate_dcn]) rec.m_makedate = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.verified_dcn]) rec.m_verified = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.packed_dcn]) rec.m_packed = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.shipped_dcn]) rec.m_shipped = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.location_dcn]) rec.m_location = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.comment_dcn]) rec.m_comment = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.created_dcn]) rec.m_created = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.updated_dcn]) rec.m_updated = valuestr;
                        else if (colname == StrColumnNames[(int)tNames.eml_dcn]) { }
                        else if (colname == StrColumnNames[(int)tNames.verify_dcn]) rec.m_verify = valuestr;
                    }
                    code = tCode.sql_ok;
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при работе с базой данных (тип1, MYSQL, DevicesRecord_FillRecordInternal): " + e.Message;
                    code = tCode.sql_fail;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при работе с базой данных (тип2, MYSQL, DevicesRecord_FillRecordInternal): " + e.Message;
                    code = tCode.sql_fail;
                }
            }

            return code;
        }

        tCode DevicesRecord_CopyInternal(long id, ref string strerror)
        {
            int i = 0;
            tCode code = tCode.sql_fail;
            string cmdtext = "", colname = "", colnames = "";
            MySqlCommand cmd = null;

            lock (_access.Sync)
            {
                try
                {
                    if (!_access.Check(ref strerror))
                    {
                        return tCode.sql_fail;
                    }

                    // Builds a backquoted list of every adevices column except id, so the history
                    // row gets its own id. For columns id, devtype, serial this gives "`devtype`,
                    // `serial`".
                    for (i = 0; i < _adevicescolumns.Count; i++)
                    {
                        if (_adevicescolumns[i] != StrColumnNames[(int)tNames.id_dcn])
                        {
                            colname = "`" + _adevicescolumns[i] + "`";
                            if (colnames != "") colnames += ", ";
                            colnames += colname;
                        }
                    }
                    // The same list is used on both sides of INSERT ... SELECT, so values land in
                    // columns with the same names. ahistory must have all of these columns. The id
                    // is a long, so it is inserted as plain digits.
                    cmdtext = String.Format("INSERT INTO `{0}`.`{1}` ({2}) SELECT {3} FROM `{4}`.`{5}` WHERE `{6}`='{7}';",
                        _dbname, TableName_AHistory, colnames, colnames, _dbname, TableName_ADevices, StrColumnNames[(int)tNames.id_dcn], id);

                    cmd = new MySqlCommand(cmdtext, _access.Connection); cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = cmdtext;
                    cmd.ExecuteNonQuery();
                    code = tCode.sql_ok;
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при работе с базой данных (тип1, MYSQL, DevicesRecord_CopyInternal): " + e.Message;
                    code = tCode.sql_fail;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при работе с базой данных (тип2, MYSQL, DevicesRecord_CopyInternal): " + e.Message;
                    code = tCode.sql_fail;
                }
                finally
                {
                    if (cmd != null) { cmd.Dispose(); cmd = null; }
                }
            }

            return code;
        }

        // Получить список полей таблицы
        public tCode GetColumnsOfTable(List<string> columns, string database, string table, ref string strerror)
        {
            tCode code = tCode.sql_fail;
            // DESC returns one row per column, with the column name in the first field.
            string cmdtext = String.Format("DESC `{0}`.`{1}`", database, table);
            MySqlCommand cmd = null;
            MySqlDataReader rdr = null;

            lock (_access.Sync)
            {
                try
                {
                    // The list is cleared before Check, so the caller sees an empty list on any
                    // failure.
                    columns.Clear();
                    if (!_access.Check(ref strerror))
                    {
                        return tCode.sql_fail;
                    }

                    cmd = new MySqlCommand(cmdtext, _access.Connection); cmd.CommandTimeout = commandtimeout;
                    rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        columns.Add((string)rdr[0]);
                    }
                    rdr.Close();
                    code = tCode.sql_ok;
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при работе с базой данных (тип1, MYSQL, GetColumnsOfTable): " + e.Message;
                    code = tCode.sql_fail;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при работе с базой данных (тип2, MYSQL, GetColumnsOfTable): " + e.Message;
                    code = tCode.sql_fail;
                }
                finally
                {
                    if (cmd != null) { cmd.Dispose(); cmd = null; }
                    if (rdr != null) { rdr.Dispose(); rdr = null; }
                }
            }

            return code;
        }

        /// <summary>
        /// Updates only the service fields whose b-flags are above zero on the newest row for the
        /// serial. A row must already exist, otherwise GetLast's code is returned. With copyrec,
        /// that row is first copied to ahistory. If no flag is set, no UPDATE runs but sql_ok is
        /// still returned.
        /// </summary>
        public tCode DevicesRecord_WriteFields(int serial, DBMYSQL_DataServoceFields fields, bool copyrec, ref string strerror)
        {
            int f_added = 0;
            tCode code = tCode.sql_fail, code1 = tCode.sql_fail;
            DBMYSQL_DataRecord last_rec = null;
            string cmdtext = "",     fieldstr = "",    fieldvalue = "";        
            
            MySqlCommand cmd = null;

            lock (_access.Sync)
            {
                last_rec = new DBMYSQL_DataRecord();
                if ((code = DevicesRecord_GetLast(serial, last_rec, ref strerror)) != tCode.sql_ok)
                {
                    return code;
                }

                if (copyrec)
                {
                    // Runs before the UPDATE, so history holds the values as they were before this
                    // change.
                    if ((code = DevicesRecord_CopyInternal(Int64.Parse(last_rec.m_id), ref strerror)) != tCode.sql_ok)
                    {
                        return code;
                    }
                }

                try
                {
                    if (!_access.Check(ref strerror))
                    {
                        return tCode.sql_fail;
                    }

                    // Created with empty text so parameters can be attached while the SET list
                    // grows. The real text is assigned just before execution.
                    cmd = new MySqlCommand(cmdtext, _access.Connection); cmd.CommandTimeout = commandtimeout;

                    if (fields.m_bInterface > 0)
                    {
                        // f_added counts clauses already written, so a comma separator is added
                        // only between clauses.
                        if (f_added > 0) cmdtext += ", ";
                        // The interface value is written unquoted into the SQL text.
                        fieldstr = String.Format("`{0}`={1}", StrColumnNames[(int)tNames.interface_dcn], fields.m_Interface);
                        cmdtext += fieldstr;
                        f_added++;
                    }
                    if (fields.m_bVerified > 0)
                    {
                        if (f_added > 0) cmdtext += ", ";

                        if (fields.m_Verified > 0)
                        {
                            // D2 pads to at least two digits, so month 3 becomes "03" and a
                            // four-digit year is unchanged, giving 'YYYY-MM-DD HH:MM:SS'.
                            fieldvalue = String.Format("'{0}-{1}-{2} {3}:{4}:{5}'",
                                fields.m_verifyDate.Year.ToString("D2"), fields.m_verifyDate.Month.ToString("D2"), fields.m_verifyDate.Day.ToString("D2"),
                                fields.m_verifyDate.Hour.ToString("D2"), fields.m_verifyDate.Minute.ToString("D2"), fields.m_verifyDate.Second.ToString("D2"));
                        }
                        else
                        {
                            fieldvalue = "NULL";
                        }

                        fieldstr = String.Format("`{0}`={1}", StrColumnNames[(int)tNames.verify_dcn], fieldvalue);
                        cmdtext += fieldstr;
                        // The verify date and the verified value are always written together, as
                        // one counted clause.
                        fieldstr = String.Format(", `{0}`='{1}'", StrColumnNames[(int)tNames.verified_dcn], fields.m_Verified.ToString());
                        cmdtext += fieldstr;
                        f_added++;
                    }
                    if (fields.m_bPacked > 0)
                    {
                        if (f_added > 0) cmdtext += ", ";

                        // A positive value stamps the server's current time, and zero or less
                        // clears the column to NULL. Shipped below works the same way.
                        if (fields.m_Packed > 0) fieldvalue = "NOW()";
                        else fieldvalue = "NULL";

                        fieldstr = String.Format("`{0}`={1}", StrColumnNames[(int)tNames.packed_dcn], fieldvalue);
                        cmdtext += fieldstr;
                        f_added ++;
                    }
                    if (fields.m_bShipped > 0)
                    {
                        if (f_added > 0) cmdtext += ", ";

                        if (fields.m_Shipped > 0) fieldvalue = "NOW()";
                        else fieldvalue = "NULL";

                        fieldstr = String.Format("`{0}`={1}", StrColumnNames[(int)tNames.shipped_dcn], fieldvalue);
                        cmdtext += fieldstr;
                        f_added++;
                    }
                    if (fields.m_bLocation > 0)
                    {
                        if (f_added > 0) cmdtext += ", ";
                        fieldstr = String.Format("`{0}`=@location", StrColumnNames[(int)tNames.location_dcn]);
                        // Location and comment are passed as parameters, unlike the other values,
                        // which are formatted into the text.
                        cmd.Parameters.AddWithValue("@location", fields.m_Location.ToString());
                        cmdtext += fieldstr;
                        f_added++;
                    }
                    if (fields.m_bComment > 0)
                    {
                        if (f_added > 0) cmdtext += ", ";
                        fieldstr = String.Format("`{0}`=@comment", StrColumnNames[(int)tNames.comment_dcn]);
                        cmd.Parameters.AddWithValue("@comment", fields.m_Comment);
                        cmdtext += fieldstr;
                        f_added++;
                    }

                    if (f_added > 0)
                    {
                        if (f_added > 0) cmdtext += ", ";
                        // updated is stamped only when at least one other field is being changed.
                        fieldstr = String.Format("`{0}`={1}", StrColumnNames[(int)tNames.updated_dcn], "NOW()");
                        cmdtext += fieldstr;

                        if (cmdtext.Length > 0)
                        {
                            // Removes a trailing separator if one remains, either ", " or a lone
                            // ','.
                            if (cmdtext.EndsWith(", ")) cmdtext = cmdtext.Remove(cmdtext.Length - 2, 2);
                            else if (cmdtext[cmdtext.Length - 1] == ',') cmdtext = cmdtext.Remove(cmdtext.Length - 1, 1);
                        }

                        // Targets the id of the row read at the start, so only the newest row for
                        // the serial changes. With interface=2 and packed set, the statement
                        // becomes: UPDATE `adi`.`adevices` SET `interface`=2, `packed`=NOW(),
                        // `updated`=NOW() WHERE `adevices`.`id`='<id>';
                        fieldstr = String.Format(" WHERE `{0}`.`{1}`='{2}';", TableName_ADevices, StrColumnNames[(int)tNames.id_dcn], last_rec.m_id);
                        cmdtext += fieldstr;
                        cmdtext = String.Format("UPDATE `{0}`.`{1}` SET ", _dbname, TableName_ADevices) + cmdtext;

                        cmd.CommandText = cmdtext;
                        cmd.ExecuteNonQuery();
                    }
                    code1 = tCode.sql_ok;
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при работе с базой данных (тип1), MYSQL, DevicesRecord_WriteFields: " + e.Message;
                    code1 = tCode.sql_fail;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при работе с базой данных (тип2), MYSQL, DevicesRecord_WriteFields: " + e.Message;
                    code1 = tCode.sql_fail;
                }
                finally
                {
                    if (cmd != null) { cmd.Dispose(); cmd = null; }
                }
            }

            return code1;
        }

        // Записать информацию в базу данных
        public tCode DevicesRecord_Write(ref long id, DBMYSQL_DataRecord rec, DBMYSQL_DataServoceFields fields, ref string strerror)
        {
            tCode code = tCode.sql_fail, code1 = tCode.sql_fail;
            bool changed = true, storedexist = true;
            long wid = 0;
            DBMYSQL_DataRecord storedrec = null;

            lock (_access.Sync)
            {
                storedrec = new DBMYSQL_DataRecord();
                // sql_ok and sql_notfound both continue below; any other code ends the method with
                // sql_fail.
                code = DevicesRecord_GetLast(Int32.Parse(rec.m_serial), storedrec, ref strerror);

                switch (code)
                {
                    case tCode.sql_ok:
                    case tCode.sql_notfound:
                        {
                            if (code == tCode.sql_ok)
                            {
                                // An equal record means no adevices columns are rewritten. Only
                                // the service fields may still change.
                                if (rec.IsEquals(storedrec))
                                {
                                    changed = false;
                                }
                            }
                            else
                            {
                                storedexist = false;
                            }

                            if (changed)
                            {
                                if (storedexist)
                                {
                                    // The old row goes to history before it is overwritten, and
                                    // created is left as it was (updatecreated false).
                                    code1 = DevicesRecord_CopyInternal(Int64.Parse(storedrec.m_id), ref strerror);
                                    if (code1 != tCode.sql_ok) return code1;

                                    code1 = DevicesRecord_UpdateInternal(Int64.Parse(storedrec.m_id), rec, false, ref strerror);
                                    if (code1 != tCode.sql_ok) return code1;

                                    wid = Int64.Parse(storedrec.m_id);
                                }
                                else
                                {
                                    // A new row is inserted with created and updated stamped, and
                                    // its new id is returned in wid.
                                    code1 = DevicesRecord_WriteInternal(ref wid, rec, ref strerror);
                                    if (code1 != tCode.sql_ok) return code1;
                                }

                                if (fields != null)
                                {
                                    // copyrec is false because the row was already copied to
                                    // history above, or is new. On the insert path, GetLast inside
                                    // WriteFields finds the new row because UpdateInternal has
                                    // already set its serial.
                                    code1 = DevicesRecord_WriteFields(Int32.Parse(rec.m_serial), fields, false, ref strerror);
                                    if (code1 != tCode.sql_ok) return code1;
                                }
                            }
                            else
                            {
                                if ((storedexist) && (fields != null))
                                {
                                    // Nothing else is written in this branch, so WriteFields makes
                                    // the history copy itself before changing the fields. If
                                    // fields is null, nothing is written at all.
                                    code1 = DevicesRecord_WriteFields(Int32.Parse(rec.m_serial), fields, true, ref strerror);
                                    if (code1 != tCode.sql_ok) return code1;
                                }

                                // storedexist is always true here, because an unchanged record can
                                // only follow sql_ok.
                                wid = Int64.Parse(storedrec.m_id);
                            }
                        }
                        break;

                    default: return tCode.sql_fail;
                }
            }

            // вышли за пределы switch - успешное завершение функции
            id = wid;
            return tCode.sql_ok;
        }

        public tCode DevicesRecord_GetLast(int serial, DBMYSQL_DataRecord rec, ref string strerror)
        {
            tCode code = tCode.sql_fail;
            
            lock (_access.Sync)
            {
                // On sql_notfound the record is left unchanged and a readable message naming the
                // serial replaces strerror.
                code = DevicesRecord_GetLastInternal(serial, rec, ref strerror);
                if (code == tCode.sql_notfound)
                {
                    strerror = String.Format("В базе данных не найдена запись для прибора c серийным номером {0}, MYSQL, DevicesRecord_GetLast", serial.ToString());
                }
            }

            return code;
        }

        /// <summary>
        /// Overwrites devtype, serial, archive, iout, hw, sw, swi and the four CRC columns of one
        /// row by id, all as parameters. Other columns such as serial_plata, interface and makedate
        /// are not touched. updatecreated also stamps created, and updated is always stamped.
        /// </summary>
        tCode DevicesRecord_UpdateInternal(long id, DBMYSQL_DataRecord rec, bool updatecreated, ref string strerror)
        {
            tCode code = tCode.sql_fail;
            string cmdtext = "";
            string updatedfield = "";
            MySqlCommand cmd = null;

            lock (_access.Sync)
            {
                try
                {
                    if (!_access.Check(ref strerror))
                    {
                        return tCode.sql_fail;
                    }

                    cmd = new MySqlCommand(cmdtext, _access.Connection); cmd.CommandTimeout = commandtimeout;

                    cmdtext = String.Format("UPDATE `{0}`.`{1}` SET ", _dbname, TableName_ADevices);

                    updatedfield = String.Format("`{0}`=@devtype, ", StrColumnNames[(int)tNames.devtype_dcn]);
                    cmd.Parameters.AddWithValue("@devtype", rec.m_devtype);
                    cmdtext += updatedfield;
                    updatedfield = String.Format("`{0}`=@serial, ", StrColumnNames[(int)tNames.serial_dcn]);
                    cmd.Parameters.AddWithValue("@serial", rec.m_serial);
                    cmdtext += updatedfield;
                    updatedfield = String.Format("`{0}`=@archive, ", StrColumnNames[(int)tNames.archive_dcn]);
                    cmd.Parameters.AddWithValue("@archive", rec.m_archive);
                    cmdtext += updatedfield;
                    updatedfield = String.Format("`{0}`=@iout, ", StrColumnNames[(int)tNames.iout_dcn]);
                    cmd.Parameters.AddWithValue("@iout", rec.m_iout);
                    cmdtext += updatedfield;
                    updatedfield = String.Format("`{0}`=@hw, ", StrColumnNames[(int)tNames.hw_dcn]);
                    cmd.Parameters.AddWithValue("@hw", rec.m_hw);
                    cmdtext += updatedfield;
                    updatedfield = String.Format("`{0}`=@sw, ", StrColumnNames[(int)tNames.sw_dcn]);
                    cmd.Parameters.AddWithValue("@sw", rec.m_sw);
                    cmdtext += updatedfield;
                    updatedfield = String.Format("`{0}`=@swi, ", StrColumnNames[(int)tNames.swi_dcn]);
                    cmd.Parameters.AddWithValue("@swi", rec.m_swi);
                    cmdtext += updatedfield;
                    updatedfield = String.Format("`{0}`=@crc_sw_mean, ", StrColumnNames[(int)tNames.crc_sw_mean_dcn]);
                    cmd.Parameters.AddWithValue("@crc_sw_mean", rec.m_crc_sw_mean);
                    cmdtext += updatedfield;
                    updatedfield = String.Format("`{0}`=@crc_sw_nomean, ", StrColumnNames[(int)tNames.crc_sw_nomean_dcn]);
                    cmd.Parameters.AddWithValue("@crc_sw_nomean", rec.m_crc_sw_nomean);
                    cmdtext += updatedfield;
                    updatedfield = String.Format("`{0}`=@crc_tunes, ", StrColumnNames[(int)tNames.crc_tunes_dcn]);
                    cmd.Parameters.AddWithValue("@crc_tunes", rec.m_crc_tunes);
                    cmdtext += updatedfield;
                    updatedfield = String.Format("`{0}`=@crc_kalibr, ", StrColumnNames[(int)tNames.crc_kalibr_dcn]);
                    cmd.Parameters.AddWithValue("@crc_kalibr", rec.m_crc_kalibr);
                    cmdtext += updatedfield;

                    if (updatecreated)
                    {
                        updatedfield = String.Format("`{0}`={1}, ", StrColumnNames[(int)tNames.created_dcn], "NOW()");
                        cmdtext += updatedfield;
                    }

                    updatedfield = String.Format("`{0}`={1}, ", StrColumnNames[(int)tNames.updated_dcn], "NOW()");
                    cmdtext += updatedfield;

                    if (cmdtext.Length > 0)
                    {
                        // Every clause ends with ", ", so the last one is trimmed:
                        // "...`updated`=NOW(), " becomes "...`updated`=NOW()".
                        if (cmdtext.EndsWith(", ")) cmdtext = cmdtext.Remove(cmdtext.Length - 2, 2);
                        else if (cmdtext[cmdtext.Length - 1] == ',') cmdtext = cmdtext.Remove(cmdtext.Length - 1, 1);
                    }

                    updatedfield = String.Format(" WHERE `{0}`.`{1}`='{2}';", TableName_ADevices, StrColumnNames[(int)tNames.id_dcn], id);
                    cmdtext += updatedfield;

                    cmd.CommandText = cmdtext;
                    cmd.ExecuteNonQuery();
                    code = tCode.sql_ok;
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при работе с базой данных (тип1, MYSQL, DevicesRecord_UpdateInternal): " + e.Message;
                    code = tCode.sql_fail;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при работе с базой данных (тип2, MYSQL, DevicesRecord_UpdateInternal): " + e.Message;
                    code = tCode.sql_fail;
                }
                finally
                {
                    if (cmd != null) { cmd.Dispose(); cmd = null; }
                }
            }

            return code;
        }

        tCode DevicesRecord_WriteInternal(ref long id, DBMYSQL_DataRecord rec, ref string strerror)
        {
            tCode code = tCode.sql_fail;
            string cmdtext = "";
            MySqlCommand cmd = null;

            lock (_access.Sync)
            {
                try
                {
                    if (!_access.Check(ref strerror))
                    {
                        return tCode.sql_fail;
                    }

                    // Inserts a row holding only serial '0' to obtain the auto-increment id. The
                    // real values are written by the UpdateInternal call below.
                    cmdtext = String.Format("INSERT INTO `{0}`.`{1}` SET `{2}`='{3}';",
                        _dbname, TableName_ADevices, StrColumnNames[(int)tNames.serial_dcn], "0");
                    cmd = new MySqlCommand(cmdtext, _access.Connection); cmd.CommandTimeout = commandtimeout;
                    cmd.CommandText = cmdtext;
                    cmd.ExecuteNonQuery();
                    // LastInsertedId is read from this same command right after execution, giving
                    // the id of the row just inserted.
                    id = cmd.LastInsertedId;

                    // updatecreated is true so the new row gets its created stamp. This method
                    // then returns UpdateInternal's code.
                    code = DevicesRecord_UpdateInternal(id, rec, true, ref strerror);
                }
                catch (MySqlException e)
                {
                    strerror = "Ошибка при работе с базой данных (тип1, MYSQL, DevicesRecord_WriteInternal): " + e.Message;
                    code = tCode.sql_fail;
                }
                catch (Exception e)
                {
                    strerror = "Ошибка при работе с базой данных (тип2, MYSQL, DevicesRecord_WriteInternal): " + e.Message;
                    code = tCode.sql_fail;
                }
                finally
                {
                    if (cmd != null) { cmd.Dispose(); cmd = null; }
                }
            }

            return code;
        }
    }
}
