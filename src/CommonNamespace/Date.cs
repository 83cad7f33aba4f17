/*
 * Calendar and clock arithmetic on Chrono records whose year is a byte offset from 2000, with
 * every year divisible by 4 treated as leap. The second, minute and hour steppers wrap their own
 * field and return true on a carry or borrow. The DATE_Browse* methods chain these so a wrap
 * ripples up into DATE_DateInr or DATE_DateDcr, which roll month and year. Day counts from
 * DATE_DaysInDate feed the hour differences, and DATE_GetDayOfWeek counts days the same way to
 * pick a weekday code.
 */
using System;

namespace CommonNamespace
{
    class Date
    {
        /// <summary>
        /// Month lengths indexed by month minus one; DATE_DaysInMonth and DATE_GetDayOfWeek replace
        /// February's 28 with 29 in leap years.
        /// </summary>
        public static byte[] days_in_month_c = new byte[] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        /// <summary>
        /// Weekday codes indexed by a day count modulo 7 in DATE_GetDayOfWeek; index 0 belongs to 1
        /// January of year 0, and the codes rise by one per day, wrapping from 7 to 1.
        /// </summary>
        public static byte[] day_of_week_c = new byte[] { 6, 7, 1, 2, 3, 4, 5 };

        /// <summary>
        /// Direction flags for the DATE_Browse* methods: false steps back, true steps forward.
        /// </summary>
        public const bool TIME_BACK = false;
        public const bool TIME_FORWARD = true;

        /// <summary>
        /// Mon must be 1–12, since any other value except 2 indexes outside days_in_month_c and
        /// throws. Example: Mon 2 gives 29 for Year 24 and 28 for Year 23. The plain %4 rule
        /// matches the Gregorian calendar for 2000–2099.
        /// </summary>
        public static byte DATE_DaysInMonth(byte Mon, byte Year)
        {
            if (Mon != 2) return (days_in_month_c[Mon - 1]);
            return (byte)((Year % 4 == 0) ? 29 : 28);
        }

        /// <summary>
        /// On 59 the seconds wrap to 0 and true is returned so the caller can carry into the
        /// minute. The minute and hour steppers use 59 and 23 as their tops, and the Dcr forms wrap
        /// 0 to the top and return true as a borrow.
        /// </summary>
        public static bool DATE_SecInr(Chrono pDat)
        {
            if (pDat.ti_sec < 59)
            {
                pDat.ti_sec++;
                return false;
            }
            else
            {
                pDat.ti_sec = 0;
                return true;
            }
        }

        public static bool DATE_SecDcr(Chrono pDat)
        {
            if (pDat.ti_sec > 0)
            {
                pDat.ti_sec--;
                return false;
            }
            else
            {
                pDat.ti_sec = 59;
                return true;
            }
        }

        public static bool DATE_MinInr(Chrono pDat)
        {
            if (pDat.ti_min < 59)
            {
                pDat.ti_min++;
                return false;
            }
            else
            {
                pDat.ti_min = 0;
                return true;
            }
        }

        public static bool DATE_MinDcr(Chrono pDat)
        {
            if (pDat.ti_min > 0)
            {
                pDat.ti_min--;
                return false;
            }
            else
            {
                pDat.ti_min = 59;
                return true;
            }
        }

        public static bool DATE_HourInr(Chrono pDat)
        {
            if (pDat.ti_hour < 23)
            {
                pDat.ti_hour++;
                return false;
            }
            else
            {
                pDat.ti_hour = 0;
                return true;
            }
        }

        public static bool DATE_HourDcr(Chrono pDat)
        {
            if (pDat.ti_hour > 0)
            {
                pDat.ti_hour--;
                return false;
            }
            else
            {
                pDat.ti_hour = 23;
                return true;
            }
        }

        /// <summary>
        /// The day is compared with the length of the month it had before any roll. Example: 28 Feb
        /// of year 23 becomes 1 Mar, and 28 Feb of year 24 becomes 29 Feb. 31 Dec becomes 1 Jan of
        /// the next year.
        /// </summary>
        public static void DATE_DateInr(Chrono pDat)
        {
            pDat.da_day++;
            if (pDat.da_day > DATE_DaysInMonth(pDat.da_mon, pDat.da_year))
            {
                pDat.da_day = 1;
                pDat.da_mon++;
                if (pDat.da_mon > 12)
                {
                    pDat.da_mon = 1;
                    pDat.da_year++;
                }
            }
            return;
        }

        /// <summary>
        /// From day 1 it moves to the previous month, or to December of the previous year from
        /// January, then takes that month's length as the day. Example: 1 Mar of year 24 becomes 29
        /// Feb.
        /// </summary>
        public static void DATE_DateDcr(Chrono pDat)
        {
            if (pDat.da_day > 1)
            {
                pDat.da_day--;
                return;
            }
            else
            {
                if (pDat.da_mon > 1)
                {
                    pDat.da_mon--;
                }
                else
                {
                    pDat.da_mon = 12;
                    pDat.da_year--;
                }
            }
            pDat.da_day = DATE_DaysInMonth(pDat.da_mon, pDat.da_year);
        }

        /// <summary>
        /// Returns chrono1 minus chrono2 in hours with a fraction: the day gap times 24 plus signed
        /// hour, minute and second differences, any of which may be negative. Example: day 2
        /// 01:30:30 minus day 1 23:00:00 gives 24 - 22 + (30 + 30/60)/60 ≈ 2.508.
        /// </summary>
        public static float DATE_ChronoDifFloat(Chrono ptrChrono1, Chrono ptrChrono2)
        {
            long /*(day)*/ new_days;
            sbyte /*(hours)*/ new_hours;
            sbyte /*(minutes)*/ new_minutes;
            sbyte /*(seconds)*/ new_seconds;

            new_days = DATE_DaysInDate(ptrChrono1) - DATE_DaysInDate(ptrChrono2);
            new_hours = (sbyte)((sbyte)ptrChrono1.ti_hour - (sbyte)ptrChrono2.ti_hour);
            new_minutes = (sbyte)((sbyte)ptrChrono1.ti_min - (sbyte)ptrChrono2.ti_min);
            new_seconds = (sbyte)((sbyte)ptrChrono1.ti_sec - (sbyte)ptrChrono2.ti_sec);

            return ((new_days * 24f) + new_hours + ((new_minutes + new_seconds / 60f) / 60f));
        }

        /// <summary>
        /// Whole hours only, so minutes and seconds are ignored. On the same day, 10:59 minus 10:00
        /// gives 0, and 11:00 minus 10:59 gives 1.
        /// </summary>
        public static long DATE_ChronoDifInt(Chrono ptrChrono1, Chrono ptrChrono2)
        {
            long /*day*/ new_days;
            sbyte /*hour*/ new_hours;

            new_days = DATE_DaysInDate(ptrChrono1) - DATE_DaysInDate(ptrChrono2);
            new_hours = (sbyte)((sbyte)ptrChrono1.ti_hour - (sbyte)ptrChrono2.ti_hour);

            return (new_days * 24) + new_hours;
        }

        //работа с датой
        public static long DATE_DaysInDate(Chrono pDat)
        {
            // Counts days from 1 January of year 0, which is day 0. It adds 1461 per whole 4-year
            // cycle, then the leftover years, then the months before da_mon, then da_day - 1.
            // Example: 1 Mar of year 5 gives 1461 + 366 + 31 + 28 + 0 = 1886.
            long /*WORD*/ YearsInCycle;
            long /*WORD*/ ost;
            long /*LWORD*/ Days;
            byte cnt;

            ost = pDat.da_year >> 2;
            YearsInCycle = pDat.da_year % 4;
            Days = (ost * (1461));

            for (cnt = 0; cnt < YearsInCycle; cnt++)
            {
                // cnt stays below 4 here, so only the first year of a cycle gets 366.
                Days += (cnt % 4 == 0) ? (366) : (365);
            }
            for (cnt = 0; cnt < (pDat.da_mon - 1); cnt++)
            {
                Days += DATE_DaysInMonth((byte)(cnt + 1), pDat.da_year);
            }

            Days += pDat.da_day - 1;
            return Days;
        }


        /// <summary>
        /// The month wraps between December and January with a year change, and da_day is left as
        /// is, so day 31 stays even when the new month is shorter. DATE_BrowseMonthReportDay also
        /// sets and clamps the day.
        /// </summary>
        public static void DATE_BrowseMonth(bool Direct, Chrono pDat)
        {

            switch (Direct)
            {
                case TIME_BACK: //false:
                    if (pDat.da_mon > 1)
                    {
                        pDat.da_mon--;
                        return;
                    }
                    else
                    {
                        pDat.da_mon = 12;
                        pDat.da_year--;
                    }
                    break;

                case TIME_FORWARD: //true:
                    if (pDat.da_mon < 12)
                    {
                        pDat.da_mon++;
                        return;
                    }
                    else
                    {
                        pDat.da_mon = 1;
                        pDat.da_year++;
                    }
                    break;

                default:
                    break;
            }
        }

        public static void DATE_BrowseDay(bool Direct, Chrono pDat)
        {

            switch (Direct)
            {
                case TIME_BACK: //false:
                    DATE_DateDcr(pDat);
                    break;

                case TIME_FORWARD: //true:
                    DATE_DateInr(pDat);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The date moves only when the hour wraps. Example: 23:xx on 31 Dec of year 23 goes
        /// forward to 00:xx on 1 Jan of year 24.
        /// </summary>
        public static void DATE_BrowseHour(bool Direct, Chrono pDat)
        {
            switch (Direct)
            {
                case TIME_BACK:    /*-1*/ //false:
                    if (DATE_HourDcr(pDat))
                    {
                        DATE_DateDcr(pDat);
                    }
                    break;

                case TIME_FORWARD:    /*1*/ //true:
                    if (DATE_HourInr(pDat))
                    {
                        DATE_DateInr(pDat);
                        return;
                    }
                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// A minute wrap carries into the hour and, if that wraps too, into the date; seconds are
        /// untouched.
        /// </summary>
        public static void DATE_BrowseMin(bool Direct, Chrono pDat)
        {
            switch (Direct)
            {
                case TIME_BACK:    /*-1*/ //false:
                    if (DATE_MinDcr(pDat))
                    {
                        if (DATE_HourDcr(pDat))
                        {
                            DATE_DateDcr(pDat);
                        }
                    }
                    break;

                case TIME_FORWARD:    /*1*/ //true:
                    if (DATE_MinInr(pDat))
                    {
                        if (DATE_HourInr(pDat))
                        {
                            DATE_DateInr(pDat);
                            return;
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Full cascade from seconds. Example: forward from 23:59:59 on a month's last day gives
        /// 00:00:00 on the 1st of the next month.
        /// </summary>
        public static void DATE_BrowseSec(bool Direct, Chrono pDat)
        {
            switch (Direct)
            {
                case TIME_BACK:
                    if (DATE_SecDcr(pDat))
                    {
                        if (DATE_MinDcr(pDat))
                        {
                            if (DATE_HourDcr(pDat))
                            {
                                DATE_DateDcr(pDat);
                            }
                        }
                    }
                    break;

                case TIME_FORWARD:
                    if (DATE_SecInr(pDat))
                    {
                        if (DATE_MinInr(pDat))
                        {
                            if (DATE_HourInr(pDat))
                            {
                                DATE_DateInr(pDat);
                                return;
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        public static void DATE_ResetMinAndSecChrono(Chrono pDat)
        {
            pDat.ti_min = 0;
            pDat.ti_sec = 0;
        }

        /// <summary>
        /// Clamps report_day to the month's length. Example: 31 gives 28 in month 2 of year 23 and
        /// 30 in month 4, while 15 stays 15.
        /// </summary>
        public static byte DATE_GetReportDayForDate(byte Mon, byte Year, byte report_day)
        {
            byte days = DATE_DaysInMonth(Mon, Year);
            if (days < report_day)
            {
                return (days);
            }
            else
            {
                return (report_day);
            }
        }

        /// <summary>
        /// Sets da_day to the month's last day and walks back up to 7 days until DATE_GetDayOfWeek
        /// matches. The passed chrono keeps the returned day. Codes 1–7 always match because 7
        /// consecutive days cover every code; any other value returns the month length minus 7,
        /// which is 24 for a 31-day month.
        /// </summary>
        public static byte DATE_GetLastDayOfWeekInMonth(Chrono chrono, byte day_of_week)
        {
            byte wd;

            //will be chrono updated
            chrono.da_day = DATE_DaysInMonth(chrono.da_mon, chrono.da_year);

            for (byte i = 0; i < 7; i++)
            {
                wd = DATE_GetDayOfWeek(chrono);
                if (wd == day_of_week)
                {
                    return (chrono.da_day); //will not updated
                }
                chrono.da_day--;
            }

            return (chrono.da_day); //will not updated
        }

        /// <summary>
        /// Counts days with 1 January of year 0 as 1: each earlier year, then earlier months with
        /// February made 29 in leap years, then da_day. (code - 1) % 7 indexes day_of_week_c, so 1
        /// January of year 0 yields 6 and 2 January yields 7.
        /// </summary>
        public static byte DATE_GetDayOfWeek(Chrono pChrono)
        {
            //get code day for computation
            ushort code = 0;
            ushort i;

            //current year scanning
            if (pChrono.da_year > 0)
            {
                for (i = 0; i < pChrono.da_year; ++i)
                {
                    if (i % 4 == 0)
                    {
                        code += 366;
                    }
                    else
                    {
                        code += 365;
                    }
                }
            }

            //current year's months
            for (i = 0; i < pChrono.da_mon; ++i)
            {
                // On the last pass only da_day is added, so the current month contributes its
                // elapsed days, not its length.
                if (i == pChrono.da_mon - 1)
                {
                    //days in current month
                    code += pChrono.da_day;
                }
                else
                {
                    code += days_in_month_c[i];
                    if (i == 1 && pChrono.da_year % 4 == 0)
                    {
                        //feb month , this year is lap year
                        code += 1;
                    }
                }
            }

            return (day_of_week_c[(code - 1) % 7]);
        }

        
        //проверка даты и времени
        public static bool DATE_CheckDateTime(Chrono pChrono)
        {
            if (DATE_CheckDate(pChrono) == true)
            {
                if (DATE_CheckTime(pChrono) == true)
                {
                    return (true);
                }
                else return (false);
            }
            else return (false);
        }

        //проверка даты
        public static bool DATE_CheckDate(Chrono pChrono)
        {
            // Checks ranges only: day 1–31, month 1–12 and a year offset of at least 10. The day
            // is not compared with the month's length.
            if (pChrono.da_day == 0 || pChrono.da_day > 31 || pChrono.da_mon == 0 || pChrono.da_mon > 12 ||
                pChrono.da_year < 10)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        //проверка времени
        public static bool DATE_CheckTime(Chrono pChrono)
        {
            if (pChrono.ti_hour > 23 || pChrono.ti_min > 59 ||
                pChrono.ti_sec > 59)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        /// <summary>
        /// Copies the date and hour only; minutes and seconds are not carried into the archive
        /// record.
        /// </summary>
        public static void DATE_ChronoToChronoArch(Chrono pChrono, ChronoArch pChronoArch)
        {
            pChronoArch.da_day = pChrono.da_day;
            pChronoArch.da_mon = pChrono.da_mon;
            pChronoArch.da_year = pChrono.da_year;
            pChronoArch.ti_hour = pChrono.ti_hour;
        }

        /// <summary>
        /// Clear runs before the copy, so the target's minutes and seconds are whatever
        /// Chrono.Clear leaves.
        /// </summary>
        public static void DATE_ChronoArchToChrono(ChronoArch pChronoArch, Chrono pChrono)
        {
            pChrono.Clear();
            pChrono.da_day = pChronoArch.da_day;
            pChrono.da_mon = pChronoArch.da_mon;
            pChrono.da_year = pChronoArch.da_year;
            pChrono.ti_hour = pChronoArch.ti_hour;
        }

        /// <summary>
        /// Example: ReportDay 31, going back from March of year 23, ends on 28 February.
        /// </summary>
        public static void DATE_BrowseMonthReportDay(bool Direct, Chrono pDat, byte ReportDay)
        {
            DATE_BrowseMonth(Direct, pDat);
            pDat.da_day = ReportDay;

            //коррекция для предотвращения перехода на следующий месяц за счет больших дней
            byte days_of_month = DATE_DaysInMonth(pDat.da_mon, pDat.da_year);
            if (pDat.da_day > days_of_month)
            {
                pDat.da_day = days_of_month;
            }
        }


        /// <summary>
        /// The year is stored as an offset from 2000, so 2024 becomes 24; only years 2000–2255 fit
        /// the byte.
        /// </summary>
        public static void DATE_DateTime_to_Chrono(Chrono dest, System.DateTime src)
        {
            dest.da_day = (byte)src.Day;
            dest.da_mon = (byte)src.Month;
            dest.da_year = (byte)(src.Year - 2000);

            dest.ti_hour = (byte)src.Hour;
            dest.ti_min = (byte)src.Minute;
            dest.ti_sec = (byte)src.Second;
        }

    }
}
