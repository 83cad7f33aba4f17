/*
 * Stores and reads test results split over three tables: a common table with one row per record,
 * and two tables with calibration and value rows linked to it by record id. Connect must succeed
 * before the other methods, because it creates the tables and the three helper objects that every
 * other method goes through. Writes go to the common table first, to obtain the record id, and
 * then to the two linked tables. Reads query the common table and then fetch the linked rows for
 * each result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonNamespace;
using ZendaVex;

namespace DBAccessNamespace
{
    class DBAccess_Poverka : DBAccess
    {
        DBAccess_PoverkaCommon dbCommon;
        DBAccess_PoverkaCalibr dbCalibr;
        DBAccess_PoverkaValues dbValues;

        public DBAccess_Poverka(ILogger logger) : base(logger) { }

        public override tCode Connect(ref string strerror)
        {
            int newColumns = 0;

            List<string> columns = new List<string>();

            tCode ret = base.Connect(ref strerror);

            // Nothing is created when the base connection fails, which leaves the helper fields
            // null.
            if (ret == tCode.sql_ok)
            {
                CreateTable(DBAccess_PoverkaCommon.TableName, ref strerror);
                CreateTable(DBAccess_PoverkaCalibr.TableName, ref strerror);
                CreateTable(DBAccess_PoverkaValues.TableName, ref strerror);

                dbCommon = new DBAccess_PoverkaCommon(this);
                dbCalibr = new DBAccess_PoverkaCalibr(this);
                dbValues = new DBAccess_PoverkaValues(this);

                // The column list is read before CreateColumns runs, so newColumns counts the
                // columns that were absent before this connect.
                GetTableColumnsList(DBAccess_PoverkaCommon.TableName, columns, ref strerror);

                if( ! columns.Contains(DBAccess_PoverkaCommon.StrColumnNames[(int)DBAccess_PoverkaCommon.tNames.nzav]) ) newColumns++;
                if( ! columns.Contains(DBAccess_PoverkaCommon.StrColumnNames[(int)DBAccess_PoverkaCommon.tNames.stateregister]) ) newColumns++;
                if( ! columns.Contains(DBAccess_PoverkaCommon.StrColumnNames[(int)DBAccess_PoverkaCommon.tNames.manufacturer]) ) newColumns++;

                dbCommon.CreateColumns(ref strerror);
                dbCalibr.CreateColumns(ref strerror);
                dbValues.CreateColumns(ref strerror);

                // Existing rows are backfilled only when all three columns were missing and have
                // just been added; a table missing only one or two of them is left as it is.
                if(newColumns == 3)
                {
                    ModifyColumnValues();
                }
            }

            return ret;
        }

        /// <summary>
        /// Stops at the first helper that fails, and nothing here undoes rows written by earlier
        /// steps; RecId is set on the analizer only after all three succeed. The common row must go
        /// first because its insert yields recid.
        /// </summary>
        public tCode AddRecord(ResultAnalizer analizer, ref string strerror)
        {
            uint recid = 0;
            tCode ret = tCode.sql_fail;

            if ((ret = dbCommon.AddRecord(analizer, ref recid, ref strerror)) != tCode.sql_ok) return ret;
            if((ret = dbCalibr.AddRecord(analizer, recid,ref strerror)) != tCode.sql_ok) return ret;
            if ((ret = dbValues.AddRecord(analizer, recid, ref strerror)) != tCode.sql_ok) return ret;

            analizer.RecId = (int)recid;

            return ret;
        }

        public tCode GetRecords(string strQuery, List<ResultAnalizer> analizers, ref string strerror)
        {
            return GetRecordsInt(strQuery, analizers, ref strerror);
        }

        /// <summary>
        /// The serial is written into the SQL text as an integer: serial 1234 gives "SELECT * FROM
        /// &lt;table&gt; WHERE &lt;serial column&gt;=1234".
        /// </summary>
        public tCode GetRecords(uint serial, List<ResultAnalizer> analizers, ref string strerror)
        {
            string strQuery =
                String.Format("SELECT * FROM {0} WHERE {1}={2}",
                    DBAccess_PoverkaCommon.TableName,
                    DBAccess_PoverkaCommon.StrColumnNames[(int)DBAccess_PoverkaCommon.tNames.serial],
                    (int)serial);

            return GetRecordsInt(strQuery, analizers, ref strerror);
        }

        public tCode GetRecords(DateTime d1, DateTime d2, List<ResultAnalizer> analizers, ref string strerror)
        {
            // Dates are written as #-delimited literals that span whole days: day 5 of month 3
            // becomes #YYYY-03-05 00:00:00#, and the end bound uses 23:59:59, so the first and
            // last days are both included in full.
            string strdt1 = "#{0}-{1}-{2} 00:00:00#";
            string strdt2 = "#{0}-{1}-{2} 23:59:59#";
            string strD1;
            string strD2;
            string strQuery;

            strD1 = String.Format(strdt1, 
                d1.Year.ToString("D2"), d1.Month.ToString("D2"), d1.Day.ToString("D2"));

            strD2 = String.Format(strdt2, 
                d2.Year.ToString("D2"), d2.Month.ToString("D2"), d2.Day.ToString("D2"));

            strQuery = String.Format("SELECT * FROM {0} WHERE {1} >= {2} AND {3} <= {4}",
                DBAccess_PoverkaCommon.TableName,
                DBAccess_PoverkaCommon.StrColumnNames[(int)DBAccess_PoverkaCommon.tNames.dateprint],
                strD1,
                DBAccess_PoverkaCommon.StrColumnNames[(int)DBAccess_PoverkaCommon.tNames.dateprint],
                strD2);

            return GetRecordsInt(strQuery, analizers, ref strerror);

        }

        /// <summary>
        /// Uses the same whole-day range as the previous overload, further restricted to one
        /// serial.
        /// </summary>
        public tCode GetRecords(uint serial, DateTime d1, DateTime d2, List<ResultAnalizer> analizers, ref string strerror)
        {
            string strdt1 = "#{0}-{1}-{2} 00:00:00#";
            string strdt2 = "#{0}-{1}-{2} 23:59:59#";
            string strD1;
            string strD2;
            string strQuery;

            strD1 = String.Format(strdt1, 
                d1.Year.ToString("D2"), d1.Month.ToString("D2"), d1.Day.ToString("D2"));

            strD2 = String.Format(strdt2, 
                d2.Year.ToString("D2"), d2.Month.ToString("D2"), d2.Day.ToString("D2"));

            strQuery = String.Format("SELECT * FROM {0} WHERE {1}={2} AND {3} >= {4} AND {5} <= {6}",
                DBAccess_PoverkaCommon.TableName,
                DBAccess_PoverkaCommon.StrColumnNames[(int)DBAccess_PoverkaCommon.tNames.serial],
                (int)serial,
                DBAccess_PoverkaCommon.StrColumnNames[(int)DBAccess_PoverkaCommon.tNames.dateprint],
                strD1,
                DBAccess_PoverkaCommon.StrColumnNames[(int)DBAccess_PoverkaCommon.tNames.dateprint],
                strD2);

            return GetRecordsInt(strQuery, analizers, ref strerror);

        }

        /// <summary>
        /// Clears the list first, so on failure it holds only what was loaded before the failing
        /// step. Each result from the common table then gets two follow-up queries keyed by its
        /// RecId, so N results cost 2N+1 queries. The first query that fails ends the loop, and its
        /// code is returned.
        /// </summary>
        public CommonNamespace.tCode GetRecordsInt(string strQuery, List<ResultAnalizer> analizers, ref string strerror)
        {
            int ii;
            CommonNamespace.tCode ret = CommonNamespace.tCode.sql_fail;

            analizers.Clear();

            if ((ret = dbCommon.GetRecords(strQuery, analizers, ref strerror)) != CommonNamespace.tCode.sql_ok) return ret;

            for (ii = 0; ii < analizers.Count; ii++)
            {
                strQuery =
                    String.Format("SELECT * FROM {0} WHERE {1}={2}",
                        DBAccess_PoverkaCalibr.TableName, DBAccess_PoverkaCalibr.StrColumnNames[(int)DBAccess_PoverkaCalibr.tNames.recid],
                        analizers[ii].RecId);

                if ((ret = dbCalibr.GetRecords(strQuery, analizers[ii], ref strerror)) != CommonNamespace.tCode.sql_ok) return ret;

                strQuery =
                   String.Format("SELECT * FROM {0} WHERE {1}={2}",
                       DBAccess_PoverkaValues.TableName, DBAccess_PoverkaValues.StrColumnNames[(int)DBAccess_PoverkaValues.tNames.recid],
                       analizers[ii].RecId);

                if ((ret = dbValues.GetRecords(strQuery, analizers[ii], ref strerror)) != CommonNamespace.tCode.sql_ok) return ret;
            }

            return CommonNamespace.tCode.sql_ok;
        }

        /// <summary>
        /// The three update methods only forward to the common-table helper.
        /// </summary>
        public tCode Update_Poveritel_Date(ResultAnalizer analizer, ref string strerror)
        {
            return dbCommon.Update_Poveritel_Date(analizer, ref strerror);
        }

        public tCode Update_ProducedDate(uint serial, DateTime dt, ref string strerror)
        {
            return dbCommon.Update_ProducedDate(serial, dt, ref strerror);
        }

        public tCode Update_ManufactureAndStateRegister(uint serial, string manufacture, string stateregister, ref string strerror)
        {
            return dbCommon.Update_ManufactureAndStateRegister(serial, manufacture, stateregister, ref strerror);
        }

        /// <summary>
        /// Backfills rows once the new columns exist. A temporary table gets the earliest dateprint
        /// for each serial, and that date is copied into produced for every row with the same
        /// serial. The temporary table is then dropped, and finally manufacturer and stateregister
        /// are set to fixed values on all rows.
        /// </summary>
        private void ModifyColumnValues()
        {
            string err = "";
            string[] queries = 
            {
                "CREATE TABLE TempResults (serial INTEGER, produced DATE );",
                "DELETE * FROM TempResults;",
                "INSERT INTO TempResults SELECT ResultsCommon.serial AS serial, Min(ResultsCommon.dateprint) AS produced FROM ResultsCommon GROUP BY ResultsCommon.serial;",
                "UPDATE ResultsCommon INNER JOIN TempResults ON ResultsCommon.serial=TempResults.serial SET ResultsCommon.produced = TempResults.produced WHERE ResultsCommon.serial=TempResults.serial;",
                "DROP TABLE TempResults;",
                "UPDATE ResultsCommon SET manufacturer='VALVOTIA',stateregister='58139-14' WHERE 1;",
            };

            // Statements run in the listed order, each one whatever the outcome of the previous
            // one.
            foreach( string query in queries)
            {
                ExecuteQuery(query, ref err);
            }
            
        }




    }
}
