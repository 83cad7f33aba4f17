using System;
using System.Collections.Generic;

namespace ZendaVex
{
    /// <summary>
    /// One measuring means of the bench: its name, type and number, and its characteristics.
    /// </summary>
    public class PoverkaUnits_One
    {
        private string _strName = "";
        private string _strValue = "";

        public PoverkaUnits_One()
        {
        }

        public PoverkaUnits_One(string strName, string strValue)
        {
            _strName = strName;
            _strValue = strValue;
        }

        public string StrName
        {
            get { return _strName; }
            set { _strName = value; }
        }

        public string StrValue
        {
            get { return _strValue; }
            set { _strValue = value; }
        }
    }

    /// <summary>
    /// Measuring means printed in the protocol: List1 for devices without a current output, List2
    /// for devices with one. Kept in Settings\Exe\poverkaunits.txt.
    /// </summary>
    public class PoverkaUnits
    {
        private List<PoverkaUnits_One> _list1 = new List<PoverkaUnits_One>();
        private List<PoverkaUnits_One> _list2 = new List<PoverkaUnits_One>();

        public PoverkaUnits()
        {
        }

        /// <summary>
        /// With fill set, both lists get the bench's default measuring means.
        /// </summary>
        public PoverkaUnits(bool fill)
        {
            if (fill)
            {
                PoverkaUnits_One sks6 = new PoverkaUnits_One("Калибратор СКС6", "Воспроизведение тока 0÷20 мА, импульсов");
                _list1.Add(sks6);
                _list2.Add(new PoverkaUnits_One(sks6.StrName, sks6.StrValue));
                _list2.Add(new PoverkaUnits_One("Вольтметр", "Измерение напряжения постоянного тока 0÷10 В"));
                _list2.Add(new PoverkaUnits_One("Образцовый резистор 95 Ом", "Сопротивление 95 Ом"));
            }
        }

        public List<PoverkaUnits_One> List1
        {
            get { return _list1; }
            set { _list1 = value; }
        }

        public List<PoverkaUnits_One> List2
        {
            get { return _list2; }
            set { _list2 = value; }
        }

        public static PoverkaUnits Load(string filename)
        {
            return (PoverkaUnits)CommonNamespace.Serializer.Load(typeof(PoverkaUnits), filename);
        }

        public bool Save(string filename)
        {
            return CommonNamespace.Serializer.Save(this, filename);
        }
    }
}
