/*
 * Holds six int flag fields, five int value fields, a comment and a verify date. The constructor
 * calls Clear, so every new instance starts from the same reset state.
 */
using System;

namespace DBMySqlNamespace
{
    class DBMYSQL_DataServoceFields
    {
        public int m_bInterface;
        public int m_bVerified;
        public int m_bPacked;
        public int m_bShipped;
        public int m_bLocation;
        public int m_bComment;

        public int m_Interface;
        public int m_Verified;
        public int m_Packed;
        public int m_Shipped;
        public int m_Location;

        public String m_Comment;
        public DateTime m_verifyDate;

        public DBMYSQL_DataServoceFields() { Clear(); }
        /// <summary>
        /// Resets every field, so one instance can be reused without leftover values.
        /// </summary>
        public void Clear()
        {
            m_bInterface = 0;
            m_bVerified = 0;
            m_bPacked = 0;
            m_bShipped = 0;
            m_bLocation = 0;
            m_bComment = 0;

            m_Interface = 0;
            m_Verified = 0;
            m_Packed = 0;
            m_Shipped = 0;
            m_Location = 0;

            m_Comment = "";
            // Zero ticks is the earliest DateTime value.
            m_verifyDate = new DateTime(0);
        }
    }
}
