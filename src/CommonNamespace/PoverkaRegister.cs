/*
 * Keeps an in-memory list of device records, each holding a device type, serial number and date as
 * strings, and saves and loads it as a tab-separated text file in code page 1251. Load builds a
 * new register from a file. Append merges further records into it, keyed by serial number. Store
 * then replaces the whole file with the current list. Store writes the columns in tColumns order
 * and ends every field with a tab, which is the layout Load splits on, so a stored file reads back
 * field for field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace CommonNamespace
{
    class PoverkaRegister
    {
        /// <summary>
        /// Exposed through Data without a copy, so callers that add or edit items change this
        /// register directly.
        /// </summary>
        private List<PoverkaRegisterData> _data;
        internal List<PoverkaRegisterData> Data
        {
            get { return _data; }
        }

        internal class PoverkaRegisterData
        {
            public PoverkaRegisterData() : this("", "", "") { }
            public string StrDevType = "";
            public string StrSerial = "";
            public string StrDate = "";
            public PoverkaRegisterData(string strDevType, string strSerial, string strDate)
            {
                StrDevType = strDevType;
                StrSerial = strSerial;
                StrDate = strDate;
            }
        }

        public PoverkaRegister()
        {
            _data = new List<PoverkaRegisterData>();
        }

        /// <summary>
        /// Start and DevType share 0 so parsing begins at the first column; Size equals 3, the
        /// column count, and sizes the array in Store.
        /// </summary>
        private enum tColumns
        {
            Start = 0,
            DevType = 0,
            Serial,
            Date,
            Size
        }

        /// <summary>
        /// A missing file gives an empty register. A read error gives null, so a partly read
        /// register is never stored over the file.
        /// </summary>
        internal static PoverkaRegister Load(string path)
        {
            
            PoverkaRegister pr = new PoverkaRegister();
            if (File.Exists(path))
            {
                
                try
                {
                    string line = "";
                    using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding(1251)))
                    {
                        // Every line adds one record, a blank one too: a line with no tab gives a
                        // record of three empty strings.
                        while ((line = sr.ReadLine()) != null)
                        {
                            int index = -1;
                            tColumns column = tColumns.Start;
                            PoverkaRegisterData prd = new PoverkaRegisterData();

                            // Fields are cut from the front one tab at a time, so any text after
                            // the last tab is dropped. Example: "X\tY\tZ\t" gives DevType X,
                            // Serial Y and Date Z. A fourth or later field matches no case and is
                            // skipped.
                            while ((index = line.IndexOf("\t", 0)) != -1)
                            {
                                string si = line.Substring(0, index);
                                line = line.Remove(0, index + 1);
                                try
                                {
                                    switch (column)
                                    {
                                        case tColumns.DevType:
                                            prd.StrDevType = si;
                                            break;
                                        case tColumns.Serial:
                                            prd.StrSerial = si;
                                            break;
                                        case tColumns.Date:
                                            prd.StrDate = si;
                                            break;
                                    }
                                }
                                catch (Exception)
                                {
                                    break;
                                }

                                column++;
                            }
                            pr.Data.Add(prd);
                        }
                    }
                }
                catch(Exception)
                {
                    pr = null;
                }
            }
            return pr;
        }

        /// <summary>
        /// Сохраняет базу текущих серийных номеров в файл
        /// </summary>
        /// <param name="path">полный путь к файлу для сохранения</param>
        internal void Store(string path)
        {
            // FileMode.Create truncates an existing file, so the old contents are replaced rather
            // than extended; FileShare.Read lets other readers open the file during the write.
            using (StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read), Encoding.GetEncoding(1251)))
            { 
                int i;
                int j;
                string linestr;
                // One array is reused for every record; its indexes follow tColumns, so column
                // order matches what Load expects.
                string[] arrstr = new string[(int)tColumns.Size];

                for (i = 0; i < _data.Count; i++)
                {
                    PoverkaRegisterData prd = _data[i];
                    arrstr[(int)tColumns.DevType] = prd.StrDevType;
                    arrstr[(int)tColumns.Serial] = prd.StrSerial;
                    arrstr[(int)tColumns.Date] = prd.StrDate;
                    linestr = "";
                    for (j = 0; j < (int)tColumns.Size; j++)
                        linestr += string.Format("{0}\t", arrstr[j]);
                    linestr += "\r\n";
                    sw.Write(linestr);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// Merges by serial number with a case-sensitive ordinal comparison: a match gets the
        /// incoming date and device type, otherwise the incoming object itself is added, so both
        /// lists then share it. When serials repeat inside data, later entries match the one added
        /// earlier in this call and overwrite its fields, so the last one wins. Each incoming
        /// record scans the whole list.
        /// </summary>
        internal void Append(List<PoverkaRegisterData> data)
        {
            for (int i = 0; i < data.Count; i++)
            {                
                int j = 0;
                for (; j < _data.Count; j++)
                    if (data[i].StrSerial.Equals(_data[j].StrSerial))
                    {
                        _data[j].StrDate = data[i].StrDate;
                        _data[j].StrDevType = data[i].StrDevType;
                        break;
                    }                
                // j reaches _data.Count only when the scan ran to its end without a match.
                if (j == _data.Count)
                    _data.Add(data[i]);
            }
           
        }
    }
}
