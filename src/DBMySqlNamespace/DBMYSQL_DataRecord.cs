/*
 * Holds one device record as strings and compares two records by the numeric value of selected
 * fields. IsEquals checks the type, serial, archive, iout, hw, sw and swi fields and the four
 * checksum fields; it ignores the board serial, interface, dates, location, comment and
 * verification fields.
 */
using MySql.Data.MySqlClient;

namespace DBMySqlNamespace
{
    class DBMYSQL_DataRecord
    {
        public string m_id;
        public string m_devtype;
        public string m_serial;
        public string m_serialplata;
        public string m_archive;
        public string m_iout;
        public string m_hw;
        public string m_sw;
        public string m_swi;
        public string m_crc_sw_mean;
        public string m_crc_sw_nomean;

        public string m_crc_tunes;
        public string m_crc_kalibr;
            
        public string m_interface;
        public string m_makedate;
        public string m_verified;
        public string m_packed;
        public string m_shipped;
        public string m_created;
        public string m_updated;
        public string m_location;
        public string m_comment;
        public string m_verify;

        /// <summary>
        /// Compares field by field and returns false at the first mismatch. Because values are
        /// parsed, "007" equals "7". A null, non-numeric or out-of-range field in either record
        /// throws from int.Parse instead of returning false.
        /// </summary>
        public bool IsEquals(DBMYSQL_DataRecord cmp)
        {
            if (int.Parse(m_devtype) != int.Parse(cmp.m_devtype))
                return false;
            if (int.Parse(m_serial) != int.Parse(cmp.m_serial))
                return false;
            if (int.Parse(m_archive) != int.Parse(cmp.m_archive))
                return false;
            if (int.Parse(m_iout) != int.Parse(cmp.m_iout))
                return false;
            if (int.Parse(m_hw) != int.Parse(cmp.m_hw))
                return false;
            if (int.Parse(m_sw) != int.Parse(cmp.m_sw))
                return false;
            if (int.Parse(m_swi) != int.Parse(cmp.m_swi))
                return false;

            // Checksums must also be plain decimal integers, since int.Parse with default settings
            // rejects hex text such as "1A2B".
            if (int.Parse(m_crc_sw_mean) != int.Parse(cmp.m_crc_sw_mean))
                return false;
            if (int.Parse(m_crc_sw_nomean) != int.Parse(cmp.m_crc_sw_nomean))
                return false;
            if (int.Parse(m_crc_tunes) != int.Parse(cmp.m_crc_tunes))
                return false;
            if (int.Parse(m_crc_kalibr) != int.Parse(cmp.m_crc_kalibr))
                return false;           

            // Reached only when all eleven compared fields match.
            return true;
        }
    }
}
