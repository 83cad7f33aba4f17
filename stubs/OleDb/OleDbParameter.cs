// Stand-in for the Access (Jet OLE DB) engine on SQLite, used off Windows: command parameters (bound by position, as Jet does).
namespace System.Data.OleDb
{
    using System.Collections.Generic;

    public sealed class OleDbParameter
    {
        internal readonly string Name;
        internal readonly object Value;

        public OleDbParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// Jet ignores parameter names: the n-th placeholder in the text (?, @name) takes the n-th
    /// parameter added here.
    /// </summary>
    public sealed class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> Items = new List<OleDbParameter>();

        internal OleDbParameterCollection()
        {
        }

        public OleDbParameter Add(OleDbParameter value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            Items.Add(value);
            return value;
        }

        public void Clear()
        {
            Items.Clear();
        }
    }
}
