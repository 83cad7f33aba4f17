/*
 * Holds a date and a time of day as six byte fields, which start at zero and can be overwritten
 * from another instance.
 */
namespace CommonNamespace
{
    class Chrono
    {

        public byte da_day;
        public byte da_mon;
        /// <summary>
        /// Being a byte, the year holds only values 0 to 255.
        /// </summary>
        public byte da_year;
        public byte ti_hour;
        public byte ti_min;
        public byte ti_sec;


        public void Clear()
        {
            da_day = 0;
            da_mon = 0;
            da_year = 0;
            ti_hour = 0;
            ti_min = 0;
            ti_sec = 0;
        }

        /// <summary>
        /// Assigns each field in turn, so later changes to src do not reach this instance.
        /// </summary>
        public void Copy(Chrono src)
        {
            da_day = src.da_day;
            da_mon = src.da_mon;
            da_year = src.da_year;
            ti_hour = src.ti_hour;
            ti_min = src.ti_min;
            ti_sec = src.ti_sec;
        }

        public Chrono()
        {
            this.Clear();
        }

    }
}
