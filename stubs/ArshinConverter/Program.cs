// Stand-in for the outside ARSHIN converter: reads the program's input file and writes one XML element per device.
using System;
using System.IO;
using System.Xml;

namespace ArshinConverter
{
    /// <summary>
    /// Called as ARSHINFormatExporter.exe "input" "output" (ArshinExporter.ConvertToXML). The input is
    /// the program's ProgramArguments (XmlSerializer, UTF-8): Arguments/ProgramArguments_One per
    /// device. The output holds one result element per device with the same fields. Exit code 0 on
    /// success, 1 when the input cannot be read or the output cannot be written, 2 on bad arguments.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ARSHINFormatExporter.exe <input> <output>");
                return 2;
            }
            try
            {
                XmlDocument input = new XmlDocument();
                input.Load(LocalPath(args[0]));
                XmlNodeList devices = input.SelectNodes("/ProgramArguments/Arguments/ProgramArguments_One");
                if (devices.Count == 0)
                {
                    throw new InvalidDataException("no ProgramArguments_One in " + args[0]);
                }
                XmlDocument output = new XmlDocument();
                output.AppendChild(output.CreateXmlDeclaration("1.0", "utf-8", null));
                XmlElement application = output.CreateElement("application");
                output.AppendChild(application);
                foreach (XmlNode device in devices)
                {
                    XmlElement result = output.CreateElement("result");
                    foreach (XmlNode field in device.ChildNodes)
                    {
                        if (field is XmlElement)
                        {
                            result.AppendChild(output.ImportNode(field, true));
                        }
                    }
                    application.AppendChild(result);
                }
                output.Save(LocalPath(args[1]));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>The program hands over Windows paths; off Windows their backslashes are folder separators.</summary>
        private static string LocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }
    }
}
