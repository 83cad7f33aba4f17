using System.Windows.Forms;

namespace USBHid
{
    /// <summary>
    /// Holds up to MAX_PHYS_DEVICES (6) entries. m_Cnt is how many of them are in use.
    /// </summary>
    public class TrackSerialNumbersAr
    {
        public const int MAX_PHYS_DEVICES =  6;
        public const int HID_DEV_CONNECTABLE_MAX =  128;
        public const int HID_DEV_INTERFACE_CNT=  128;

        public int m_Cnt;
        public TrackSerialNumbers[] m_serialNumList = new TrackSerialNumbers[MAX_PHYS_DEVICES];
        
        public TrackSerialNumbersAr()
        {
            // The entries are created once. Clear resets them in place, so references to an entry
            // stay the same object.
            for (int i = 0; i < m_serialNumList.Length; ++i)
                m_serialNumList[i] = new TrackSerialNumbers();
            Clear();
        }

        public void Clear()
        {
            for (int i = 0; i < m_serialNumList.Length; ++i)
                m_serialNumList[i].Clear();
            // Only the first m_Cnt entries are meaningful.
            m_Cnt = 0;
        }
    }    
}
