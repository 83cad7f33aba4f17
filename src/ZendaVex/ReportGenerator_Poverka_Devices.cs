/*
 * Holds one name and value text pair, both set by the constructor and exposed as public fields.
 */
namespace ZendaVex
{
    class ReportGenerator_Poverka_Devices
    {
        public string Name;
        public string Value;

        public ReportGenerator_Poverka_Devices(string name, string val)
        {
            Name = name;
            Value = val;
        }

    }//ReportGenerator_Poverka_Devices
}//namespace ZendaVex
