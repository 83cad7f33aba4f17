/*
 * Writes objects to UTF-8 XML files with XmlSerializer and reads them back. Most failures show up
 * as a false or null result, not an exception.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace CommonNamespace
{
    class Serializer
    {
        /// <summary>
        /// Creates a missing parent directory, returning false if that fails, then overwrites the
        /// file with XML of obj's runtime type. A null obj or any serializer error is swallowed and
        /// gives false; an error opening the file is not caught here.
        /// </summary>
        public static bool Save(Object obj, string filename)
        {
            bool bRetVal = false;

            string directoryName = Path.GetDirectoryName(filename);
            try
            {
                if (!string.IsNullOrEmpty(directoryName) && false == Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
            }
            catch (Exception)
            {
                return false;
            }

            using (StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8))
            {
                try
                {
                    XmlSerializer s = new XmlSerializer(obj.GetType());
                    s.Serialize(sw, obj);
                    bRetVal = true;
                }
                catch (Exception)
                {
                }
                finally
                {
                    sw.Close();
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Returns null when the file is absent or doesn't deserialize as type; callers cast the
        /// result. An error opening an existing file is not caught here.
        /// </summary>
        public static Object Load(Type type, string filename)
        {
            Object obj = null;

            if (File.Exists(filename))
            {
                using (StreamReader sr = new StreamReader(filename, Encoding.UTF8))
                {
                    try
                    {
                        XmlSerializer s = new XmlSerializer(type);
                        obj = s.Deserialize(sr);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        sr.Close();
                    }
                }
            }

            return obj;
        }
    }
}
