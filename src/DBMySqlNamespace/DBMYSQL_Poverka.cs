/*
 * Extends DBMYSQL into a store for ResultAnalizer records spread over three tables, each handled
 * by a helper object built around this instance. After a successful connect it creates the
 * database and the three tables. AddRecord writes the common row first and passes the id it
 * returns as the key for the calibration and values rows, then updates fields keyed by serial
 * number. Reads first fill the list from the common table, then complete each entry from the other
 * two tables by its RecIdMySQL. A service-desk owner lookup is forwarded to its own helper.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using MySql.Data;
using MySql.Data.MySqlClient;
using CommonNamespace;
using raldarenParsNamespace;
using ZendaVex;

namespace DBMySqlNamespace
{
    class DBMYSQL_Poverka : DBMYSQL
    {
        DBMYSQL_PoverkaCommon dbCommon;
        DBMYSQL_PoverkaCalibr dbCalibr;
        DBMYSQL_PoverkaValues dbValues;
        DBMYSQL_ServiceDesk dbServiceDesk;

        /// <summary>
        /// Used in every query built in this class and handed to the three table helpers at
        /// construction.
        /// </summary>
        static public string DataBaseName = "raldaren";

        public DBMYSQL_Poverka(ILogger logger)
            : base(logger)
        {
            dbCommon = new DBMYSQL_PoverkaCommon(this, DataBaseName);
            dbCalibr = new DBMYSQL_PoverkaCalibr(this, DataBaseName);
            dbValues = new DBMYSQL_PoverkaValues(this, DataBaseName);
            dbServiceDesk = new DBMYSQL_ServiceDesk(this);
        }

        /// <summary>
        /// Table creation runs only when the connection opened, and the results of the create calls
        /// are ignored. An existing database therefore does not stop the CREATE TABLE calls, and
        /// the returned code reflects only the connection. strerror may still carry a create error
        /// alongside sql_ok.
        /// </summary>
        public override tCode Connect(string ip, string port, string user, string pass, ref string strerror)
        {
            tCode ret = base.Connect(ip, port, user, pass, ref strerror);
            if (ret == tCode.sql_ok)
            {
                CreateDataBase(DataBaseName, ref strerror);
                dbCommon.CreateTable(ref strerror);
                dbCalibr.CreateTable(ref strerror);
                dbValues.CreateTable(ref strerror);
            }
            return ret;
        }

        /// <summary>
        /// The order matters because dbCommon.AddRecord fills RecID_Common, which the calibration
        /// and values inserts use as their key. The first failing step returns its code and skips
        /// the steps after it.
        /// </summary>
        public tCode AddRecord(ResultAnalizer analizer, bool chronoFromRec, ref string strerror)
        {
            Int64 RecID_Common = 0;
            tCode ret = tCode.sql_fail;
            if ((ret = dbCommon.AddRecord(analizer, ref RecID_Common, chronoFromRec, ref strerror)) != tCode.sql_ok) return ret;
            if ((ret = dbCalibr.AddRecord(analizer, RecID_Common, ref strerror)) != tCode.sql_ok) return ret;
            if ((ret = dbValues.AddRecord(analizer, RecID_Common, ref strerror)) != tCode.sql_ok) return ret;
            if ((ret = dbCommon.Update_ProducedDate(analizer.Version._SerialNumVar, analizer.Produced, ref strerror)) != tCode.sql_ok) return ret;
            if ((ret = dbCommon.Update_ManufactureAndStateRegister(analizer.Version._SerialNumVar, analizer.Manufacturer, analizer.StateRegister, ref strerror)) != tCode.sql_ok) return ret;
            return ret;
        }

        public tCode GetRecords(string strQuery, List<ResultAnalizer> analizers, ref string strerror)
        {
            return GetRecordsInt(strQuery, analizers, ref strerror);
        }

        /// <summary>
        /// Matches the serial against the serial column, cast to int as AddRecord stores it.
        /// </summary>
        public tCode GetRecords(UInt32 serial, List<ResultAnalizer> analizers, ref string strerror)
        {
            // The serial is cast to int, so values above Int32.MaxValue turn negative, e.g.
            // 4294967295 is matched as -1.
            string strQuery =
                string.Format("SELECT * FROM `{0}`.`{1}` WHERE `{2}`='{3}'",
                DataBaseName, DBMYSQL_PoverkaCommon.TableName, DBMYSQL_PoverkaCommon.StrColumnNames[(int)DBMYSQL_PoverkaCommon.tNames.serial], (int)serial);
            return GetRecordsInt(strQuery, analizers, ref strerror);
        }

        public tCode GetRecords(DateTime d1, DateTime d2, List<ResultAnalizer> analizers, ref string strerror)
        {
            // The bounds are whole days, with the time of day in d1 and d2 ignored. d1 is taken
            // from 00:00:00 and d2 up to 23:59:59 inclusive, so passing the same day for both
            // covers that entire day of dateprint.
            string str1 = string.Format("{0}-{1}-{2} 00:00:00", d1.Year.ToString("D2"), d1.Month.ToString("D2"), d1.Day.ToString("D2"));
            string str2 = string.Format("{0}-{1}-{2} 23:59:59", d2.Year.ToString("D2"), d2.Month.ToString("D2"), d2.Day.ToString("D2"));

            string strQuery =
                string.Format("SELECT * FROM `{0}`.`{1}` WHERE `{2}` >= '{3}' AND `{4}` <= '{5}'",
                DataBaseName, DBMYSQL_PoverkaCommon.TableName, 
                DBMYSQL_PoverkaCommon.StrColumnNames[(int)DBMYSQL_PoverkaCommon.tNames.dateprint], str1,
                DBMYSQL_PoverkaCommon.StrColumnNames[(int)DBMYSQL_PoverkaCommon.tNames.dateprint], str2);
            return GetRecordsInt(strQuery, analizers, ref strerror);
        }

        public tCode GetRecords(UInt32 serial, DateTime d1, DateTime d2, List<ResultAnalizer> analizers, ref string strerror)
        {
            string str1 = string.Format("{0}-{1}-{2} 00:00:00", d1.Year.ToString("D2"), d1.Month.ToString("D2"), d1.Day.ToString("D2"));
            string str2 = string.Format("{0}-{1}-{2} 23:59:59", d2.Year.ToString("D2"), d2.Month.ToString("D2"), d2.Day.ToString("D2"));

            string strQuery =
                string.Format("SELECT * FROM `{0}`.`{1}` WHERE `{2}`='{3}' AND `{4}` >= '{5}' AND `{6}` <= '{7}'",
                DataBaseName, DBMYSQL_PoverkaCommon.TableName,
                DBMYSQL_PoverkaCommon.StrColumnNames[(int)DBMYSQL_PoverkaCommon.tNames.serial], (int)serial,
                DBMYSQL_PoverkaCommon.StrColumnNames[(int)DBMYSQL_PoverkaCommon.tNames.dateprint], str1,
                DBMYSQL_PoverkaCommon.StrColumnNames[(int)DBMYSQL_PoverkaCommon.tNames.dateprint], str2);
            return GetRecordsInt(strQuery, analizers, ref strerror);
        }

        /// <summary>
        /// The list is cleared first. A failure partway through returns with the entries read so
        /// far, some of them incomplete. If the common query matches nothing and succeeds, the loop
        /// never runs and the result is sql_ok with an empty list.
        /// </summary>
        public tCode GetRecordsInt(string strQuery, List<ResultAnalizer> analizers, ref string strerror)
        {
            int i;
            tCode ret = tCode.sql_fail;
            analizers.Clear();
            if ((ret = dbCommon.GetRecords(strQuery, analizers, ref strerror)) != tCode.sql_ok) return ret;

            for (i = 0; i < analizers.Count; i++)
            {
                // The id is written unquoted because it is compared as a number. Each record costs
                // two more queries, one for the calibration table and one for the values table.
                strQuery = string.Format("SELECT * FROM `{0}`.`{1}` WHERE {2}={3}", DataBaseName, DBMYSQL_PoverkaCalibr.TableName, DBMYSQL_PoverkaCalibr.StrColumnNames[(int)DBMYSQL_PoverkaCalibr.tNames.id], analizers[i].RecIdMySQL);
                if ((ret = dbCalibr.GetRecords(strQuery, analizers[i], ref strerror)) != tCode.sql_ok) return ret;
                strQuery = string.Format("SELECT * FROM `{0}`.`{1}` WHERE {2}={3}", DataBaseName, DBMYSQL_PoverkaValues.TableName, DBMYSQL_PoverkaValues.StrColumnNames[(int)DBMYSQL_PoverkaValues.tNames.id], analizers[i].RecIdMySQL);
                if ((ret = dbValues.GetRecords(strQuery, analizers[i], ref strerror)) != tCode.sql_ok) return ret;
            }

            return tCode.sql_ok;
        }

        public tCode Update_Poveritel_Date(ResultAnalizer analizer, ref string strerror)
        {
            return dbCommon.Update_Poveritel_Date(analizer, ref strerror);
        }

        public tCode Update_ProducedDate(UInt32 serial, DateTime dt, ref string strerror)
        {
            return dbCommon.Update_ProducedDate(serial, dt, ref strerror);
        }

        public tCode Update_ManufactureAndStateRegister(UInt32 serial, string manufacture, string stateregister, ref string strerror)
        {
            return dbCommon.Update_ManufactureAndStateRegister(serial, manufacture, stateregister, ref strerror);
        }

        /// <summary>
        /// Passes straight through to the service-desk helper. fromHistory and data are handled
        /// there.
        /// </summary>
        public tCode ServiceDeskFindOwner(DBMYSQL_ServiceDesk.tProductType product, UInt32 serial, DBMYSQL_ServiceDesk.DBMYSQL_ServiceDeskData data, bool fromHistory, ref string strerror)
        {
            return dbServiceDesk.FindOwner(product, serial, data, fromHistory, ref strerror);
        }
    }
}
