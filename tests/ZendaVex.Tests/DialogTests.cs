/*
 * Checks the settings and measurement-conditions dialogs opened from the main window's menu. Each
 * test scripts field values and button presses in queued answers and lets the window open the
 * dialog. It then reads the saved settings or conditions file back to see what was kept. Input
 * that breaks a rule is expected to leave the dialog open with one message, so each script retries
 * with corrected values before its final OK.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ZendaVex.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Answers the single-line text dialog used to add and edit verifier names by typing the
        /// text and confirming.
        /// </summary>
        private static void EnterText(CommonNamespace.FormEditTextValue f, string text)
        {
            Ui.Field<TextBox>(f, "textValue").Text = text;
            Ui.Click(f, "OK");
        }

        [Fact]
        public void SettingsDialogEditsVerifiersChecksDatabaseFileAndSaves()
        {
            Ui.CleanWorkFolder();
            // This path does not exist and OK must refuse it with a message naming the file; other
            // is an existing empty file, which ends up saved.
            string missing = Path.Combine(Application.StartupPath, "нет.mdb");
            string other = Path.Combine(Application.StartupPath, "Settings", "other.mdb");
            Directory.CreateDirectory(Path.GetDirectoryName(other));
            File.WriteAllBytes(other, new byte[0]);
            Ui ui = new Ui()
                .Answer<Form_Settings>(f =>
                {
                    // The two adds use the first two text answers (Сидоров, Козлов), and the edit
                    // of row 0 uses the third, so row 0 becomes Сидорова.
                    Ui.Field<Button>(f, "buttonPoveritelAdd").PerformClick();
                    Ui.Field<Button>(f, "buttonPoveritelAdd").PerformClick();
                    ListView list = Ui.Field<ListView>(f, "listViewPoveritel");
                    list.Items[0].Selected = true;
                    Ui.Field<Button>(f, "buttonPoveritelEdit").PerformClick();
                    list.Items[0].Selected = false;
                    list.Items[1].Selected = true;
                    // Removing row 1, Козлов, brings up the confirmation that is answered Yes.
                    Ui.Field<Button>(f, "buttonPoveritelRemove").PerformClick();
                    Ui.Field<TextBox>(f, "textIPAddr").Text = "127.0.0.1";
                    Ui.Field<CheckBox>(f, "checkBoxDbUseWorkFolder").Checked = false;
                    Ui.Field<TextBox>(f, "textBoxDbPath").Text = missing;
                    Ui.Field<Button>(f, "buttonOk").PerformClick();
                    // The dialog is still open after the refused path.
                    Assert.True(f.Visible);
                    Ui.Field<TextBox>(f, "textBoxDbPath").Text = "/";
                    Ui.Field<Button>(f, "buttonOk").PerformClick();
                    // Browse opens the file picker whose title starts with "Выбор файла базы
                    // данных", and it is cancelled, so the path is then typed in directly.
                    Ui.Field<Button>(f, "buttonDbBrowse").PerformClick();
                    Ui.Field<TextBox>(f, "textBoxDbPath").Text = other;
                    Ui.Field<Button>(f, "buttonOk").PerformClick();
                })
                .Answer<CommonNamespace.FormEditTextValue>(f => EnterText(f, "Сидоров"))
                .Answer<CommonNamespace.FormEditTextValue>(f => EnterText(f, "Козлов"))
                .Answer<CommonNamespace.FormEditTextValue>(f => EnterText(f, "Сидорова"))
                .AnswerMessage("Удалить запись \"Козлов\"", "Yes")
                .Answer(f => f.Text.StartsWith("Выбор файла базы данных"), f => Ui.Click(f, "Cancel"));
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    Ui.Pump(300);
                    Ui.Field<ToolStripMenuItem>(main, "settingsToolStripMenuItem").PerformClick();
                    // The toolbar's verifier list now reflects the saved settings: only Сидорова
                    // is left.
                    Assert.Equal("Сидорова", Ui.Field<MyPoveritelListItem>(main, "_myPoveritelList").Ctrl.ComboList.Items[0]);
                    main.Close();
                }
            });
            // No queued answer may be left unused, so every expected dialog must actually have
            // appeared.
            Assert.Equal(0, ui.Pending);
            Assert.Contains(ui.Messages, m => m.Contains("нет.mdb"));
            Settings saved = Settings.Load(Ui.Exe("settings.txt"));
            Assert.Equal(new[] { "Сидорова" }, saved.PoveritelList.ToArray());
            Assert.Equal("127.0.0.1", saved.IPAddress);
            Assert.False(saved.DbUseWorkFolder);
            Assert.Equal(other, saved.DbWorkFolder);
        }

        [Fact]
        public void ConditionsDialogRefusesValuesOutOfLimitsAndSaves()
        {
            Ui.CleanWorkFolder();
            // Each OK with one value out of limits gives one message: temperature 30, then
            // humidity 81, then correction -0.2.
            Ui ui = new Ui().Answer<Form_Conditions>(f =>
            {
                Ui.Field<TextBox>(f, "editTemperature").Text = "30";
                Ui.Field<Button>(f, "buttonOk").PerformClick();
                Ui.Field<TextBox>(f, "editTemperature").Text = "20.5";
                Ui.Field<TextBox>(f, "editHumidity").Text = "81";
                Ui.Field<Button>(f, "buttonOk").PerformClick();
                Ui.Field<TextBox>(f, "editHumidity").Text = "45";
                Ui.Field<TextBox>(f, "editRCorrection").Text = "-0.2";
                Ui.Field<Button>(f, "buttonOk").PerformClick();
                Ui.Field<TextBox>(f, "editRCorrection").Text = "-0.05";
                // The fourth OK carries 20.5, 45 and -0.05, all within limits, and closes the
                // dialog.
                Ui.Field<Button>(f, "buttonOk").PerformClick();
            });
            ui.Run(() =>
            {
                using (Form_Main main = new Form_Main())
                {
                    main.Show();
                    Ui.Pump(300);
                    Ui.Field<ToolStripMenuItem>(main, "conditionsToolStripMenuItem").PerformClick();
                    main.Close();
                }
            });
            Assert.Equal(3, ui.Messages.Count);
            Assert.Contains("температуры", ui.Messages[0]);
            Assert.Contains("влажности", ui.Messages[1]);
            Assert.Contains("поправки", ui.Messages[2]);
            // The values read back are the last ones typed, so refused values never reached the
            // file.
            Conditions saved = Conditions.Load(Ui.Exe("conditions.txt"));
            Assert.Equal(20.5f, saved.Temperatute);
            Assert.Equal(45f, saved.Humidity);
            Assert.Equal(-0.05f, saved.RCorrection);
        }
    }
}
