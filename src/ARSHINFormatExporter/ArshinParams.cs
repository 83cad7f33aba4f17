/*
 * Reads a legacy text parameter file into public fields. Each line holds entries of the form
 * KEY=[value] separated by spaces, and Parse pulls them out one at a time through
 * GetParamStringValue. That helper returns an entry's value and cuts the entry out of the line, so
 * Parse can keep looping over the same line until a full pass finds nothing. Scalar keys overwrite
 * their field, so the last occurrence in the file wins. Metrologist and MIETA keys append to
 * lists, and each MI entry adds a new instrument; its type, manufacture and inventory numbers are
 * attached when they appear on the same line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace ARSHINFormatExporter
{
    internal class ArshinParams
    {
        /// <summary>
        /// Key names as they appear in the file. Each key is searched as " KEY=[", so a key that is
        /// a prefix of another (MI and MI_TYPENUM, ORGANIZATION_OLD and ORGANIZATION_OLD_CODE)
        /// never matches the longer one, because "=[" must follow the name directly.
        /// </summary>
        private const string MIETA_NUMBER = "MIETA_NUMBER";
        //Многие константы с _ - запрос из самого интерфейса (нового)
        public string _OrganizationOld = "";
        //Организация в которой выполняется поверка (нового)
        public string _OrganizationNew = "";

        /// <summary>
        /// The three MI_ keys are looked up only right after an MI entry is found in the same pass,
        /// and their values go onto that instrument rather than into fields of this class.
        /// </summary>
        private const string MI = "MI";
        private const string MI_TYPENUM = "MI_TYPENUM";
        private const string MI_MANUFACTURENUM = "MI_MANUFACTURENUM";
        private const string MI_INVENTOTYNUM = "MI_INVENTOTYNUM";
        /// <summary>
        /// Set from ORGANIZATION_WORK. Like the other string fields, it stays empty if its key
        /// never appears in the file.
        /// </summary>
        public string _OrganizationWork = "";
        //Код организации организации владельца прибора
        public string _OrganizationCodeOld = "";
        //Код организации в которой выполняется поверка
        public string _OrganizationCodeNew = "";
        //Код ФСА тарирующей организации
        public string _OrganizationCodeWork = "";

        private const string ORGANIZATION_OLD = "ORGANIZATION_OLD";
        private const string ORGANIZATION_OLD_CODE = "ORGANIZATION_OLD_CODE";
        private const string ORGANIZATION_NEW = "ORGANIZATION_NEW";
        private const string ORGANIZATION_NEW_CODE = "ORGANIZATION_NEW_CODE";
        private const string ORGANIZATION_WORK = "ORGANIZATION_WORK";
        private const string ORGANIZATION_WORK_CODE = "ORGANIZATION_WORK_CODE";
        //Регистрационный номер в Федеральном информационном фонде (нового интерфейса)
        public string _RegisterNumberOld = "";
        //ФГИС (нового интерфейса)
        public string _RegisterNumberNew = "";
        //Регистрационный номер в Федеральном информационном фонде (текущего интерфейса)
        public string _RegisterNumberWork = "";

        private const string REGISTER_NUMBER_OLD = "REGISTER_NUMBER_OLD";
        private const string REGISTER_NUMBER_NEW = "REGISTER_NUMBER_NEW";
        private const string REGISTER_NUMBER_WORK = "REGISTER_NUMBER_WORK";
        //Методики поверки  (нового интерфейса)
        public string _MethodicOld = "";
        //Методики поверики (тым что есть сейчас)
        public string _MethodicNew = "";
        //Методики поверики (тым что есть сейчас)
        public string _MethodicWork = "";

        private const string METHODIC_OLD = "METHODIC_OLD";
        private const string METHODIC_NEW = "METHODIC_NEW";
        private const string METHODIC_WORK = "METHODIC_WORK";
        //Номер свидетельста - ранее не было
        public string _CertificateNumberOld = "";
        //Номер свидетельста - ранее не было
        public string _CertificateNumberNew = "";
        //Номер свидетельста - ранее не было
        public string _CertificateNumberWork = "";

        private const string CERTIFICATE_NUMBER_OLD = "CERTIFICATE_NUMBER_OLD";
        private const string CERTIFICATE_NUMBER_NEW = "CERTIFICATE_NUMBER_NEW";
        private const string CERTIFICATE_NUMBER_WORK = "CERTIFICATE_NUMBER_WORK";
        private const string METROLOGIST_LASTNAME = "METROLOGIST_LASTNAME";
        /// <summary>
        /// Every METROLOGIST_LASTNAME entry adds one item in file order, duplicates included;
        /// MIETA_NUMBER fills _Mieta the same way.
        /// </summary>
        public List<string> _Metrologists = new List<string>();
        public List<string> _Mieta = new List<string>();
        /// <summary>
        /// One instrument per MI entry, built from the MI value; its other numbers are set only
        /// when they are present on the same line.
        /// </summary>
        public List<ProgramArguments_One.ProgramArguments_One_Mi> _Mis = new List<ProgramArguments_One.ProgramArguments_One_Mi>();

        /// <summary>
        /// Конструктор
        /// </summary>
        public ArshinParams()
        { }
        /// <summary>
        /// Получить параметры из строки
        /// </summary>
        /// <param name="param"> Параметр</param>
        /// <param name="source">Строка</param>
        /// <param name="strvalue">Значение</param>
        /// <returns></returns>
        private static bool GetParamStringValue(string param, ref string source, ref string strvalue)
        {
            string substr; string tmpsrc; int i; int j; int l; int offset = 0;
            // The key must be preceded by a space and followed by "=[". The value runs to the
            // first "]" after it, so a value cannot itself contain "]".
            substr = string.Format(" {0}=[", param);
            tmpsrc = source;
            // A line that does not start with a space gets one prepended, so a key at the very
            // start still matches the leading-space pattern; offset records that tmpsrc is one
            // character longer than source.
            if (source.Length > 0 && source[0] != ' ')
            {
                tmpsrc = " " + source;
                offset = 1;
            }
            if ((i = tmpsrc.IndexOf(substr)) != -1)
            {
                l = substr.Length;
                if ((j = tmpsrc.IndexOf("]", i + l)) != -1)
                {
                    strvalue = tmpsrc.Substring(i + l, j - i - l);
                    // Example: source "A=[x] B=[y]" and key A give tmpsrc " A=[x] B=[y]", i=0, l=4
                    // and j=5. The value is "x", and Remove(0, 5) leaves " B=[y]", which now
                    // starts with a space.
                    source = source.Remove(i, j - i - offset + 1);
                    return true;
                }
            }
            // On no match, or a key without a closing bracket, both source and strvalue are left
            // unchanged.
            return false;
        }
        /// <summary>
        /// Для обратной совместимости - чтение текстового файла-архива с параметрами
        /// </summary>
        /// <param name="path">Путь к файлу-архиву</param>
        /// <returns></returns>
        internal bool Parse(string path)
        {
            int count = 0; string data = ""; string strval = "";
            ProgramArguments_One.ProgramArguments_One_Mi mi;
            try
            {
                // A missing file is not treated as an error: nothing is read and Parse still
                // returns true.
                if (File.Exists(path))
                {
                    // Lines are decoded with code page 1251, the Windows Cyrillic encoding.
                    using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding(1251)))
                    {
                        while ((data = sr.ReadLine()) != null)
                        {
                            // count and mi are reset for each line; mi only links the MI_ numbers
                            // to the instrument added in the current pass.
                            count = 0; mi = null;
                            while (data.Length > 0)
                            {
                                // Each pass tries every key once and removes what it finds. The
                                // loop ends when the line is used up or when a pass extracts
                                // nothing, which leaves unknown text behind and stops the loop
                                // from running forever.
                                int before = count;
                                // Scalar fields are overwritten, so when a key repeats the last
                                // value read wins.
                                if (GetParamStringValue(ORGANIZATION_OLD, ref data, ref strval))
                                { _OrganizationOld = strval; count++; }
                                if (GetParamStringValue(ORGANIZATION_NEW, ref data, ref strval))
                                { _OrganizationNew = strval; count++; }
                                if (GetParamStringValue(ORGANIZATION_WORK, ref data, ref strval))
                                { _OrganizationWork = strval; count++; }

                                if (GetParamStringValue(ORGANIZATION_OLD_CODE, ref data, ref strval))
                                { _OrganizationCodeOld = strval; count++; }
                                if (GetParamStringValue(ORGANIZATION_NEW_CODE, ref data, ref strval))
                                { _OrganizationCodeNew = strval; count++; }
                                if (GetParamStringValue(ORGANIZATION_WORK_CODE, ref data, ref strval))
                                { _OrganizationCodeWork = strval; count++; }

                                if (GetParamStringValue(REGISTER_NUMBER_OLD, ref data, ref strval))
                                { _RegisterNumberOld = strval; count++; }
                                if (GetParamStringValue(REGISTER_NUMBER_NEW, ref data, ref strval))
                                { _RegisterNumberNew = strval; count++; }
                                if (GetParamStringValue(REGISTER_NUMBER_WORK, ref data, ref strval))
                                { _RegisterNumberWork = strval; count++; }

                                if (GetParamStringValue(METHODIC_OLD, ref data, ref strval))
                                { _MethodicOld = strval; count++; }
                                if (GetParamStringValue(METHODIC_NEW, ref data, ref strval))
                                { _MethodicNew = strval; count++; }
                                if (GetParamStringValue(METHODIC_WORK, ref data, ref strval))
                                { _MethodicWork = strval; count++; }

                                if (GetParamStringValue(CERTIFICATE_NUMBER_OLD, ref data, ref strval))
                                { _CertificateNumberOld = strval; count++; }
                                if (GetParamStringValue(CERTIFICATE_NUMBER_NEW, ref data, ref strval))
                                { _CertificateNumberNew = strval; count++; }
                                if (GetParamStringValue(CERTIFICATE_NUMBER_WORK, ref data, ref strval))
                                { _CertificateNumberWork = strval; count++; }

                                // List keys accumulate instead of overwriting.
                                if (GetParamStringValue(METROLOGIST_LASTNAME, ref data, ref strval))
                                { _Metrologists.Add(strval); count++; }
                                if (GetParamStringValue(MIETA_NUMBER, ref data, ref strval))
                                { _Mieta.Add(strval); count++; }
                                if (GetParamStringValue(MI, ref data, ref strval))
                                {
                                    // The instrument is added to _Mis before its numbers are read;
                                    // mi keeps the reference, so the assignments below reach the
                                    // stored object.
                                    _Mis.Add(mi = new ProgramArguments_One.ProgramArguments_One_Mi(strval));
                                    count++;

                                    // The first MI_TYPENUM, MI_MANUFACTURENUM and MI_INVENTOTYNUM
                                    // left on the line are attached. A missing one leaves that
                                    // property untouched.
                                    if (GetParamStringValue(MI_TYPENUM, ref data, ref strval))
                                        mi.TypeNum = strval;
                                    if (GetParamStringValue(MI_MANUFACTURENUM, ref data, ref strval))
                                        mi.ManufactureNum = strval;
                                    if (GetParamStringValue(MI_INVENTOTYNUM, ref data, ref strval))
                                        mi.InventoryNum = strval;
                                }
                                if (count == before)
                                    break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // Any exception, such as an unreadable file, makes Parse return false. Fields and
                // lists filled before the failure keep their values.
                return false;
            }
            return true;
        }
    }
}
