/*
 * Turns a list of verification report records into ARSHIN-format XML files by running an external
 * converter program. Prepare builds one ProgramArguments_One per record from the ArshinParams
 * settings and the record's device version, dates and ambient conditions. Export then splits those
 * entries by verification day. For each day it serializes the group to a temporary text file and
 * calls ConvertToXML, which runs the converter executable on that file. Every failure is reported
 * to the user in a message box and returned as false; nothing is thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using ZendaVex;
using CommonNamespace;
using DBMySqlNamespace;

namespace ARSHINFormatExporter
{
    class ArshinExporter
    {
        /// <summary>
        /// The converter executable and its output are both expected in the ARSHINFOLDER
        /// subdirectory of Application.StartupPath, as built at the start of Export.
        /// </summary>
        public const string ARSHINFORMATEXPORTER_EXE = "ARSHINFormatExporter.exe";
        public const string ARSHINPARAMS_TXT = "arshin_params.txt";
        public const string ARSHINFOLDER = "ARSHIN";
        /// <summary>
        /// One of these two strings is written into every entry's Type, chosen by the flag passed
        /// to the constructor.
        /// </summary>
        public const string TypePrimary = "PRIMARY";
        public const string TypePeriodical = "PERIODICAL";

        private DBMYSQL_Poverka _mySql;
        internal DBMYSQL_Poverka MySql
        {
            get { return _mySql; }
            set { _mySql = value; }
        }

        /// <summary>
        /// True selects TypePrimary and false selects TypePeriodical for every entry that Prepare
        /// builds.
        /// </summary>
        private bool _primary = true;

        public ArshinExporter(bool primary)
        {
            _primary = primary;
        }

        /// <summary>
        /// Appends one entry per element of dataArray to args.Arguments, in list order. On any
        /// exception it shows the message and returns false, and entries added before the failure
        /// stay in args.
        /// </summary>
        internal bool Prepare(ProgramArguments args, List<ZendaVex.ReportGenerator_Poverka.ReportGenerator_Poverka_Data> dataArray, ArshinParams parameters, string metrologistLastName)
        {
            string registerNumber = parameters._RegisterNumberWork;
            string organizationCode = parameters._OrganizationCodeWork;
            string organization = parameters._OrganizationWork;
            string certificateNumber = parameters._CertificateNumberWork;
            string methodic = parameters._MethodicWork;
            // Every entry gets this same fixed sticker value; parameters are not consulted for it.
            string stickerNum = "Нет";
            try
            {
                for (int i = 0; i < dataArray.Count; i++)
                {
                    ProgramArguments_One arg = new ProgramArguments_One();
                    var data = dataArray[i];
                    // The measuring-instrument filter below relies on this: a nonzero result from
                    // DoesItHave_IOut means the device has the I-out feature.
                    bool hasIOut = PeltaTo.DeviceVersion.DoesItHave_IOut(data.PoverkaData.Results.Version) != 0;
                    arg.RegisterNumber = registerNumber;
                    arg.SerialNumber = string.Format("{0}", IkarusClass.MakeStr_Serial(data.PoverkaData.Results.Version._SerialNumVar));
                    arg.DeviceName = string.Format("{0}", IkarusClass.MakeStr_DeviceName(data.PoverkaData.Results.Version));
                    arg.SignCipher = organizationCode;
                    arg.Organization = organization;
                    arg.VerificationDate = data.PoverkaData.Results.PoverkaDate;
                    // The valid-until date is four years after the verification date, minus one
                    // day. For example, a verification on day 15 of a month gives day 14 of the
                    // same month four years later.
                    arg.ValidDate = new DateTime(data.PoverkaData.Results.PoverkaDate.Year + 4, data.PoverkaData.Results.PoverkaDate.Month, data.PoverkaData.Results.PoverkaDate.Day) - new TimeSpan(1, 0, 0, 0);
                    arg.CertNum = certificateNumber;
                    arg.SignInPassport = true;
                    arg.SignOnDevice = true;
                    arg.MethodicName = methodic;
                    arg.StickerNum = stickerNum;
                    // The production year is filled from the verification year, not from any field
                    // of the device version.
                    arg.ProductionYear = string.Format("{0}", data.PoverkaData.Results.PoverkaDate.Year);
                    arg.MetrologistLastname = metrologistLastName;
                    // Each reference-standard string is stripped of CR, LF and square brackets
                    // before it is added. The same four characters are removed from the Mi fields
                    // below.
                    for (int k = 0; k < parameters._Mieta.Count; k++)
                    {
                        string mieta = parameters._Mieta[k];
                        mieta = mieta.Replace("\r", "");
                        mieta = mieta.Replace("\n", "");
                        mieta = mieta.Replace("[", "");
                        mieta = mieta.Replace("]", "");
                        arg.Mieta.Add(mieta);
                    }
                    // Instruments whose Mi contains "B7-80" are dropped when the device has no
                    // I-out. The text is checked twice, once with a Latin B and once with a
                    // Cyrillic В, so either spelling matches.
                    for (int k = 0; k < parameters._Mis.Count; k++)
                    {
                        string mi = parameters._Mis[k].Mi;
                        int pos1 = mi.IndexOf("B7-80");
                        int pos2 = mi.IndexOf("В7-80");
                        if ((pos1 != -1 || pos2 != -1) && !hasIOut)
                            continue;
                        // The constructor is given the Mi text and CopyFrom then fills the
                        // remaining fields. Only TypeNum, ManufactureNum and InventoryNum are
                        // cleaned afterwards, and only when they are non-null.
                        var miArg = new ProgramArguments_One.ProgramArguments_One_Mi(parameters._Mis[k].Mi);
                        miArg.CopyFrom(parameters._Mis[k]);
                        if (miArg.TypeNum != null)
                        {
                            miArg.TypeNum = miArg.TypeNum.Replace("\r", "");
                            miArg.TypeNum = miArg.TypeNum.Replace("\n", "");
                            miArg.TypeNum = miArg.TypeNum.Replace("[", "");
                            miArg.TypeNum = miArg.TypeNum.Replace("]", "");
                        }
                        if (miArg.ManufactureNum != null)
                        {
                            miArg.ManufactureNum = miArg.ManufactureNum.Replace("\r", "");
                            miArg.ManufactureNum = miArg.ManufactureNum.Replace("\n", "");
                            miArg.ManufactureNum = miArg.ManufactureNum.Replace("[", "");
                            miArg.ManufactureNum = miArg.ManufactureNum.Replace("]", "");
                        }
                        if (miArg.InventoryNum != null)
                        {
                            miArg.InventoryNum = miArg.InventoryNum.Replace("\r", "");
                            miArg.InventoryNum = miArg.InventoryNum.Replace("\n", "");
                            miArg.InventoryNum = miArg.InventoryNum.Replace("[", "");
                            miArg.InventoryNum = miArg.InventoryNum.Replace("]", "");
                        }
                        arg.Mis.Add(miArg);
                    }
                    // Conditions are formatted to three decimals through FloatFormatter, and each
                    // has its unit appended: °C, кПа or %.
                    arg.Temperature = string.Format("{0} °C", CommonNamespace.FloatFormatter.Set(data.PoverkaData.Results.ConditionsTemperature, "F3"));
                    arg.Pressure = string.Format("{0} кПа", CommonNamespace.FloatFormatter.Set(data.PoverkaData.Results.ConditionsPressure, "F3"));
                    arg.Humidity = string.Format("{0} %", CommonNamespace.FloatFormatter.Set(data.PoverkaData.Results.ConditionsHumidity, "F3"));
                    arg.Type = _primary ? TypePrimary : TypePeriodical;
                    args.Arguments.Add(arg);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns false if Prepare fails, if there are no entries, or if an exception is thrown.
        /// Otherwise it returns true whether or not any conversion succeeded; the success message
        /// appears only when at least one did.
        /// </summary>
        internal bool Export(string devType, List<ZendaVex.ReportGenerator_Poverka.ReportGenerator_Poverka_Data> dataArray, ArshinParams parameters, string metrologistLastName)
        {
            int NamesCount = 0;
            string ArshinDir = string.Format("{0}\\{1}", Application.StartupPath, ARSHINFOLDER);
            string ExporterFile = string.Format("{0}\\{1}", ArshinDir, ARSHINFORMATEXPORTER_EXE);
            try
            {
                ProgramArguments args = new ProgramArguments();
                // Reused for every day's group; it is cleared at the start of each pass.
                ProgramArguments dayArgs = new ProgramArguments();
                if (Prepare(args, dataArray, parameters, metrologistLastName))
                {
                    if (args.Arguments.Count > 0)
                    {
                        if (!Directory.Exists(ArshinDir))
                            Directory.CreateDirectory(ArshinDir);
                        //выгрузка отдельно по каждой дате поверки
                        int count;
                        // Each pass moves the last remaining entry into dayArgs, then moves every
                        // other entry with the same year, month and day. The time of day is
                        // ignored. The loop ends when args is empty, so every entry is exported
                        // exactly once.
                        while ((count = args.Arguments.Count) > 0)
                        {
                            dayArgs.Arguments.Clear();
                            dayArgs.Arguments.Add(args.Arguments[count - 1]);
                            args.Arguments.RemoveAt(count - 1);
                            count--;
                            DateTime dt = dayArgs.Arguments[0].VerificationDate;
                            if (args.Arguments.Count > 0)
                            {
                                // The scan runs backwards so that RemoveAt(i) does not shift
                                // entries that have not been visited yet.
                                for (int i = count - 1; i >= 0; i--)
                                {
                                    DateTime dt1 = args.Arguments[i].VerificationDate;
                                    bool ok = dt.Year == dt1.Year && dt.Month == dt1.Month && dt.Day == dt1.Day;
                                    if (ok)
                                    {
                                        dayArgs.Arguments.Add(args.Arguments[i]);
                                        args.Arguments.RemoveAt(i);
                                    }
                                }
                            }
                            string tmpTextFile = string.Format("{0}\\{1}", ArshinDir, "input.txt");
                            // The file name is devType, an underscore, then year, month and day
                            // with no separators. D2 pads month 3 to "03", and a four-digit year
                            // is unchanged. Two groups can only share a name if their days match,
                            // and grouping prevents that.
                            string OutputFileName = string.Format("{0}\\{1}_{2}{3}{4}.xml", ArshinDir, devType, dt.Year.ToString("D2"), dt.Month.ToString("D2"), dt.Day.ToString("D2"));
                            // The same input.txt is rewritten for each day. It is deleted after
                            // conversion, and a failed delete is ignored.
                            dayArgs.Serialize(tmpTextFile);
                            if (ConvertToXML(tmpTextFile, OutputFileName, ExporterFile))
                                NamesCount++;
                            try { File.Delete(tmpTextFile); }
                            catch (Exception) { }
                        }
                        if (NamesCount > 0)
                            MessageBox.Show("Экспорт успешно завершен!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show("Нет данных для экспорта!", "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs the converter with the input and output paths, each in quotes, and blocks until it
        /// exits. Only exit code 0 counts as success; a launch failure shows a message box and
        /// returns false.
        /// </summary>
        internal bool ConvertToXML(string input, string output, string converter)
        {
            string args = string.Format("\"{0}\" \"{1}\"", input, output);
            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = converter;
                    proc.StartInfo.Arguments = args;
                    proc.Start();
                    proc.WaitForExit();
                    return proc.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

    }
}
