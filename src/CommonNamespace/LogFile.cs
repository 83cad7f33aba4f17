using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace CommonNamespace
{
    /// <summary>
    /// Класс для файла журнала инкрементного записи в файл - отображение ошибок в текстовом файле
    /// </summary>
    class LogFile
    {
        /// <summary>
        /// Счетчик файлов
        /// </summary>
        private int m_opencnt;
        /// <summary>
        /// Максимальное кол-во записей в файле 
        /// </summary>
        private int m_maxreccnt;
        /// <summary>
        /// Количество записей
        /// </summary>
        private int m_reccnt;
        /// <summary>
        /// Нужно ли добавлять первую строчку в начало каждого нового файла
        /// </summary>
        private bool m_addfirstline;
        /// <summary>
        /// Файл в который записываются данные  
        /// </summary>
        private StreamWriter m_file;
        /// <summary>
        /// Путь к лог файлу 
        /// </summary>
        private string m_folder = "";
        /// <summary>
        /// Имя лог файла
        /// </summary>
        private string m_filename = "";
        /// <summary>
        /// Расширение лог файла без точки (log)
        /// </summary>
        private string m_fileext = "";
        /// <summary>
        /// Первая строчка лог файла - записывается в начало файла
        /// </summary>
        private string m_firstline = "";
        

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="folder">Папка</param>
        /// <param name="filename">Имя файла</param>
        /// <param name="fileext">Расширение файла (без точки)</param>
        /// <param name="maxreccnt">Максимально допустимое кол-во записей</param>
        /// <param name="addfirstline">Флаг, указывающий добавлять ли первую строчку (описание файла) </param>
        public LogFile(string folder, string filename, string fileext, int maxreccnt, bool addfirstline)
        {
            m_folder = folder;
            m_filename = filename;
            m_fileext = fileext;
            // maxreccnt should be above zero. AddLine rotates whenever the count reaches it, and
            // the header line written after rotation goes through the same check.
            m_maxreccnt = maxreccnt;
            m_addfirstline = addfirstline;
        }
        /// <summary>
        /// Количество записей
        /// </summary>
        /// <returns></returns>
        public int RecCnt { get { return m_reccnt; } }
        
        public void Open() { Open(true); }
        /// <summary>
        /// Открытие файла и определение номера последнего файла
        /// </summary>
        /// <param name="checkNew"></param>
        public void Open(bool checkNew)
        {
            int k; int number; string recString = ""; FileInfo[] files; string strfilename = ""; string strnumber = "";
            m_reccnt = 0;
            try
            {
                if (!Directory.Exists(m_folder))
                    Directory.CreateDirectory(m_folder);

                // Resume after the highest-numbered existing file. Names whose suffix after
                // m_filename is not an integer are skipped.
                if (checkNew)
                {
                    m_opencnt = 0;
                    try
                    {
                        files = null;
                        DirectoryInfo di = null;
                        di = new DirectoryInfo(m_folder);
                        if ((files = di.GetFiles(m_filename + "*." + m_fileext)) != null)
                        {
                            for (k = 0; k < files.Length; k++)
                            {
                                try
                                {
                                    strnumber = files[k].Name;
                                    strnumber = Path.GetFileNameWithoutExtension(strnumber);
                                    strnumber = strnumber.Remove(0, m_filename.Length);
                                    number = int.Parse(strnumber);
                                    if (number > m_opencnt)
                                        m_opencnt = number;
                                }
                                catch (System.Exception) { }
                            }
                        }
                    }
                    catch (System.Exception) { }
                    // Files are named folder\filenameNNN.ext. If the chosen file cannot be read,
                    // the next number is used. With no files at all, 000 is tried, fails, and
                    // logging starts in 001.
                    try
                    {
                        strfilename = string.Format("{0}\\{1}{2}.{3}", m_folder, m_filename, m_opencnt.ToString("D3"), m_fileext);
                        using (StreamReader r = new StreamReader(strfilename))
                        {
                            while ((recString = r.ReadLine()) != null)
                                m_reccnt++;
                        }
                    }
                    catch (System.Exception) { m_reccnt = 0; m_opencnt++; }
                    // A file whose line count, plus one for the header when enabled, reaches
                    // maxreccnt is not reopened.
                    if (m_reccnt + (m_addfirstline ? 1 : 0) >= m_maxreccnt)
                    {
                        m_reccnt = 0;
                        m_opencnt++;
                    }

                }
                else
                    m_opencnt++;

                // Append keeps existing lines, and FileShare.Read lets other programs read the log
                // while it is open. On any failure m_file stays null and AddLine retries Open on
                // each call.
                strfilename = string.Format("{0}\\{1}{2}.{3}", m_folder, m_filename, m_opencnt.ToString("D3"), m_fileext);
                m_file = new System.IO.StreamWriter(new FileStream(strfilename, FileMode.Append, FileAccess.Write, FileShare.Read), Encoding.GetEncoding(1251));
                m_file.BaseStream.Seek(0, SeekOrigin.End);
            }
            catch (System.Exception) { }
        }
        /// <summary>
        /// Закрытие файла
        /// </summary>
        public void Close()
        {
            try
            {
                if (m_file != null)
                {
                    m_file.Close();
                    m_file = null;
                }
            }
            catch (System.Exception) { }
        }
        /// <summary>
        /// Добавление сообщения (строки) в файл
        /// </summary>
        /// <param name="str">Строка сообщения</param>
        public void AddLine(string str)
        {
            // The first string ever passed is kept as the header repeated at the top of each later
            // file.
            if (m_firstline.Equals(""))
                m_firstline = str;
            // Rotation is checked before writing, so each file holds at most maxreccnt records,
            // the header included. Open(false) only moves to the next number.
            if (m_file == null)
                Open();
            else if (m_reccnt >= m_maxreccnt)
            {
                Close();
                Open(false);
                if (m_addfirstline)
                    AddLine(m_firstline);
            }
            try
            {
                if (m_file != null)
                {
                    // str is written as is, with no line break added. The count taken on reopening
                    // matches m_reccnt only if each str ends with one.
                    m_file.Write(str);
                    m_file.Flush();
                    m_reccnt++;
                }
            }
            catch (System.Exception) { }
        }
    }
}
