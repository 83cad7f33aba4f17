/*
 * Checks that the main window stores results on a MariaDB server: connection at start, a run's
 * result, print dates and edited report data. Each test writes a verifier and the MySQL login with
 * Configure, starts the window, finishes runs and then queries the raldaren and adi databases
 * directly through Row. Serial is whole seconds since year one, taken mod 90,000,000 and raised by
 * 10,000,000, so it always has eight digits, from 10,000,000 to 99,999,999.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Xunit;

namespace ZendaVex.Tests
{
    /// <summary>Needs MariaDB on 127.0.0.1:3306 with the user from stubs/mysql/start.sh (test.sh starts it).</summary>
    public class MySqlTests
    {
        // A new serial each run: the server keeps earlier runs' rows.
        private static readonly uint Serial = (uint)(DateTime.Now.Ticks / 10000000 % 90000000) + 10000000;

        /// <summary>
        /// Starts from a clean work folder and saves one verifier and the MySQL login, with the
        /// given password, into the Settings folder.
        /// </summary>
        private static void Configure(string password)
        {
            Ui.CleanWorkFolder();
            Settings settings = new Settings();
            settings.PoveritelList.Add("Иванов");
            Assert.True(settings.Save(Ui.Exe("settings.txt")));
            DBMySqlNamespace.DBMYSQLSettings my = new DBMySqlNamespace.DBMYSQLSettings { Login = "zendavex", Password = password };
            Assert.True(CommonNamespace.Serializer.Save(my, Path.Combine(Application.StartupPath, "Settings", "mysqlsettings.txt")));
        }

        /// <summary>The first row of a query taking its values as @p0, @p1..., read as strings.</summary>
        private static string[] Row(string sql, params object[] values)
        {
            // Row connects with a fixed login of its own, apart from the one Configure writes, so
            // checks still work after the wrong-password start.
            using (MySqlConnection conn = new MySqlConnection("Server=127.0.0.1;Port=3306;Uid=zendavex;Pwd=zendavex;Charset=utf8mb4"))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    // Value i is bound as @pi, so the SQL refers to values by position.
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                using (MySqlDataReader r = cmd.ExecuteReader())
                {
                    // If the query returns no row, the test fails with the query text as the
                    // message.
                    Assert.True(r.Read(), sql);
                    string[] row = new string[r.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        // Dates use the same yyyy-MM-dd HH:mm:ss form the tests use for
                        // PoverkaDate, so they compare as strings; NULL becomes null.
                        row[i] = r.IsDBNull(i) ? null : (r[i] is DateTime ? ((DateTime)r[i]).ToString("yyyy-MM-dd HH:mm:ss") : r[i].ToString());
                    }
                    return row;
                }
            }
        }

        [Fact]
        public void StartConnectsAndWrongPasswordIsReported()
        {
            Configure("zendavex");
            Ui ui = new Ui();
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    // After a successful connection the window's MySQL data field is expected to
                    // be set.
                    Assert.NotNull(Ui.Field<object>(main, "_dbMySqlSData"));
                    main.Close();
                }
            });
            Assert.Empty(ui.Messages);
            // Start-up must leave the resultscommon table in raldaren.
            Assert.Equal("resultscommon", Row("SHOW TABLES FROM raldaren LIKE @p0", "resultscommon")[0]);

            Configure("wrong");
            ui = new Ui();
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    Ui.Pump(300);
                    // A refused login keeps the window running, leaves the field null and raises a
                    // message naming DBMYSQL::Connect.
                    Assert.True(main.Visible);
                    Assert.Null(Ui.Field<object>(main, "_dbMySqlSData"));
                    main.Close();
                }
            });
            Assert.Contains(ui.Messages, m => m.Contains("DBMYSQL::Connect") && m.Contains("Access denied"));
        }

        [Fact]
        public void RunResultIsSavedWithDeviceRecord()
        {
            Configure("zendavex");
            Ui ui = new Ui();
            ResultAnalizer result = null;
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    // FinishRun returns the stored result, whose date and RecId the MySQL rows
                    // must match.
                    result = Ui.FinishRun(main, Serial);
                    main.Close();
                }
            });
            Assert.Empty(ui.Messages);
            string date = result.PoverkaDate.ToString("yyyy-MM-dd HH:mm:ss");
            string[] common = Row("SELECT id, deviceType, dateprint, idaccess, stateregister FROM raldaren.resultscommon WHERE serial=@p0", Serial);
            // Columns 1 to 4 are compared; column 0, the row id, links one calibration row and
            // five value rows below.
            Assert.Equal(new[] { "5893", date, result.RecId.ToString(), "58139-14" }, new[] { common[1], common[2], common[3], common[4] });
            Assert.Equal("1", Row("SELECT COUNT(*) FROM raldaren.resultscalibr WHERE serial=@p0 AND id=@p1", Serial, common[0])[0]);
            Assert.Equal("5", Row("SELECT COUNT(*) FROM raldaren.resultsvalues WHERE serial=@p0 AND id=@p1", Serial, common[0])[0]);
            // The adi device record carries the same date in verify, with verified set to 1.
            Assert.Equal(new[] { "5893", "258", "1", date, "Установка даты поверки" },
                Row("SELECT devtype, sw, verified, verify, comment FROM adi.adevices WHERE serial=@p0", Serial));
        }

        [Fact]
        public void ProductionDateOfPrintReachesEveryRecordOfSerialAboveIntMax()
        {
            // Adding 3,000,000,000 gives 3,010,000,000 to 3,099,999,999, above int.MaxValue
            // 2,147,483,647. The (int) casts below therefore query a wrapped negative value, for
            // example 3,050,000,000 becomes -1,244,967,296.
            uint serial = Serial + 3000000000u;
            Configure("zendavex");
            // The Print dialog is confirmed and the metrologist list cancelled; the run finished
            // after printing adds a second record for the same serial.
            Ui ui = new Ui().Answer(f => f.Text == "Print", f => Ui.Click(f, "OK")).Answer<FormMetrologistList>(f => Ui.Click(f, "Отмена"));
            string printed = null;
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    printed = Ui.FinishRun(main, serial).PoverkaDate.ToString("yyyy-MM-dd HH:mm:ss");
                    Ui.Field<ToolStripMenuItem>(main, "печатьToolStripMenuItem").PerformClick();
                    Ui.FinishRun(main, serial);
                    main.Close();
                }
            });
            // Both records, the printed one and the one finished after it, must carry the print
            // date as produced in MySQL and in the local store, with one adi device row.
            Assert.Equal("2", Row("SELECT COUNT(*) FROM raldaren.resultscommon WHERE serial=@p0 AND produced=@p1", (int)serial, printed)[0]);
            Assert.Equal(new[] { printed, printed }, Ui.Stored(serial).Select(r => r.Produced.ToString("yyyy-MM-dd HH:mm:ss")));
            Assert.Equal("1", Row("SELECT COUNT(*) FROM adi.adevices WHERE serial=@p0", (int)serial)[0]);
        }

        [Fact]
        public void EditedReportDataReachesMySqlAndDeviceRecord()
        {
            uint serial = Serial + 1, other = Serial + 2;
            // Another device, saved first from its own Access file, gets the same Access id.
            Configure("zendavex");
            new Ui().Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    Ui.FinishRun(main, other);
                    main.Close();
                }
            });
            // The clean folder gives serial's run a fresh local file; the edit must reach serial's
            // rows only, not the rows of other that share the id.
            Configure("zendavex");
            DateTime day = DateTime.Today.AddDays(-3);
            Ui ui = new Ui().Answer<Form_EditReport>(f =>
            {
                Ui.Field<DateTimePicker>(f, "datePoverka").Value = day;
                Ui.Click(f, "OK");
            });
            string before = null;
            ResultAnalizer result = null;
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    before = Ui.FinishRun(main, serial).PoverkaDate.ToString("yyyy-MM-dd HH:mm:ss");
                    Ui.Field<ToolStripMenuItem>(main, "данныеОтчетаToolStripMenuItem").PerformClick();
                    result = Ui.Field<IkarusClass>(main, "_dev").Analizer;
                    main.Close();
                }
            });
            Assert.Empty(ui.Messages);
            string edited = result.PoverkaDate.ToString("yyyy-MM-dd HH:mm:ss");
            // Only the day is pinned, because the picker is given a date.
            Assert.StartsWith(day.ToString("yyyy-MM-dd"), edited);
            Assert.Equal(new[] { "Иванов", edited }, Row("SELECT poveritel, dateprint FROM raldaren.resultscommon WHERE serial=@p0", serial));
            Assert.NotEqual(edited, Row("SELECT dateprint FROM raldaren.resultscommon WHERE serial=@p0", other)[0]);
            Assert.Equal(new[] { "1", edited }, Row("SELECT verified, verify FROM adi.adevices WHERE serial=@p0", serial));
            // The newest history row for the serial keeps the date from before the edit.
            Assert.Equal(before, Row("SELECT verify FROM adi.ahistory WHERE serial=@p0 ORDER BY id DESC", serial)[0]);
        }
    }
}
