/*
 * Holds a date plus an hour, with no minutes or seconds, as four byte fields.
 */
namespace CommonNamespace
{
    class ChronoArch
    {
        public byte da_day;
        public byte da_mon;
        public byte da_year;
        public byte ti_hour;


        public void Clear()
        {
            da_day = 0;
            da_mon = 0;
            da_year = 0;
            ti_hour = 0;
        }

        /// <summary>
        /// Clear sets every field to zero.
        /// </summary>
        public ChronoArch()
        {
            this.Clear();
        }
    }
}
