/*
 * Reads pairs of software and hardware version codes, either from two strings or from a text file
 * with one pair per line, and keeps them as integers. Versions takes the first four characters of
 * each string and passes them to CodeConverter, which fills two bytes. Those bytes are combined
 * into a 16-bit value, and the value is -1 when the string is too short. VersionsArray.Load splits
 * each line at its first space and builds one Versions per line into a list that the Array
 * property exposes directly.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CommonNamespace
{
    /// <summary>
    ///Класс для хранения версии по
    /// </summary>
    class Versions
    {
        /// <summary>
        /// Конструктор для Ссылок
        /// </summary>
        /// <param name="soft"></param>
        /// <param name="hard"></param>
        public Versions(string soft, string hard)
        {
            Convert(soft, hard);
        }
        /// <summary>
        /// Конструктор для архивных
        /// </summary>
        /// <param name="soft"></param>
        public Versions(string soft)
        {
            Convert(soft, "");
        }

        /// <summary>
        /// Parses both strings independently, so one of them can be -1 while the other is valid.
        /// </summary>
        private void Convert(string soft, string hard)
        {
            m_soft = Convert(soft);
            m_hard = Convert(hard);
        }

        private int Convert(string str)
        {
            int ret = 0;
            byte[] val = new byte[2];
            // Null, empty and strings shorter than 4 characters all yield -1, which is also the
            // field default.
            if (str != null && !str.Equals("") && str.Length >= 4)
            {
                // The call at source offset 0 fills val[1], which becomes the high byte. The call
                // at offset 2 fills val[0], the low byte.
                CodeConverter.AsciiByteToBinByte(str.ToCharArray(0, 4), 0, val, 1);
                CodeConverter.AsciiByteToBinByte(str.ToCharArray(0, 4), 2, val, 0);
                ret = val[0] | (val[1] << 8);
                return ret;
            }
            return -1;
        }

        private int m_soft = -1;
        private int m_hard = -1;

        public int Soft
        {
            get { return m_soft; }
        }
        public int Hard
        {
            get { return m_hard; }
        }
    }

    class VersionsArray
    {
        public VersionsArray()
        {
        }
        
        /// <summary>
        /// Загрузить из файла
        /// </summary>
        /// <param name="filename"></param>
        public void Load(string filename)
        {
            // Clearing first means a missing file or a failed read leaves an empty or partial list
            // rather than stale entries.
            m_array.Clear();
            if (File.Exists(filename))
            {
                try
                {
                    int i; 
                    string str = "";
                    string strsoft = "";
                    string strhard = "";

                    using (StreamReader sr = new StreamReader(filename))
                    while ((str = sr.ReadLine()) != null)
                    {
                        strsoft = "";
                        strhard = "";
                        // With "AAAA BBBB", i is 4, so soft is "AAAA" and hard is "BBBB". With "12
                        // 3456", i is 2, so soft stays "" and becomes -1.
                        if ((i = str.IndexOf(" ")) != -1)
                        {
                            if (i >= 4)
                            {
                                strsoft = str.Substring(0, 4);
                            }
                            str = str.Remove(0, i + 1);
                            if (str.Length >= 4)
                            {
                                strhard = str.Substring(0, 4);
                            }
                        }
                        else
                        {
                            if (str.Length >= 4)
                            {
                                strsoft = str.Substring(0, 4);
                            }
                        }
                        // Every line adds an entry, so blank or short lines produce entries with
                        // both values -1.
                        m_array.Add(new Versions(strsoft, strhard));
                    }
                }
                catch (Exception)
                {
                }
            }

        }

        private List<Versions> m_array = new List<Versions>();
        public List<Versions> Array
        {
            get { return m_array; }
        }

    }

}
