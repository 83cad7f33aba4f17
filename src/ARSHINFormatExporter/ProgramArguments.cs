using System.Collections.Generic;
using CommonNamespace;

namespace ARSHINFormatExporter
{
    /// <summary>
    /// Input for the external converter: one entry per device. Written as XML (UTF-8), so the type
    /// and its members stay public with a parameterless constructor.
    /// </summary>
    public class ProgramArguments
    {
        private List<ProgramArguments_One> _arguments = new List<ProgramArguments_One>();

        public ProgramArguments()
        {
        }

        public List<ProgramArguments_One> Arguments
        {
            get { return _arguments; }
            set { _arguments = value; }
        }

        /// <summary>
        /// Overwrites path. Returns false if the file could not be written.
        /// </summary>
        public bool Serialize(string path)
        {
            return Serializer.Save(this, path);
        }
    }
}
