/*
 * Holds one parameter description as four public strings (name, type, default value and extra
 * info), all set by the constructor.
 */
namespace DBAccessNamespace
{
	using System;
	
	internal class DBParDescr
	{
		public string Name;
		public string Type;
		public string Default;
		public string ExtInfo;
		public DBParDescr(string name, string type, string defval, string extinfo)
		{
			Name = name;
			Type = type;
			Default = defval;
			ExtInfo = extinfo;
		}
	}
}
