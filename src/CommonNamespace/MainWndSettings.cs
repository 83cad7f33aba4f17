/*
 * Holds the window size and state plus the archive search choices as public properties. Load casts
 * whatever Serializer.Load returns for a file, and Save passes this instance to Serializer.Save
 * and returns its bool result.
 */
using System;
using System.Windows.Forms;

namespace CommonNamespace
{
    /// <summary>
    /// Main window state and the archive search choices, kept in Settings\Exe\mainwindow.txt.
    /// </summary>
    public class MainWndSettings
    {
        /// <summary>
        /// Defaults for a fresh instance: a 1024x768 normal window, and both dates set to
        /// DateTime.Today as read when the instance is constructed, so they start at midnight.
        /// </summary>
        private System.Drawing.Size _size = new System.Drawing.Size(1024, 768);
        private FormWindowState _windowState = FormWindowState.Normal;
        private string _lastPoveritel = "";
        private uint _serial;
        private bool _checkSerial;
        private bool _checkDates;
        private DateTime _date1 = DateTime.Today;
        private DateTime _date2 = DateTime.Today;
        private bool _printCalibr;

        public System.Drawing.Size Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public FormWindowState WindowState
        {
            get { return _windowState; }
            set { _windowState = value; }
        }

        public string LastPoveritel
        {
            get { return _lastPoveritel; }
            set { _lastPoveritel = value; }
        }

        public uint Serial
        {
            get { return _serial; }
            set { _serial = value; }
        }

        public bool CheckSerial
        {
            get { return _checkSerial; }
            set { _checkSerial = value; }
        }

        public bool CheckDates
        {
            get { return _checkDates; }
            set { _checkDates = value; }
        }

        /// <summary>
        /// Nothing here requires Date1 to come before Date2.
        /// </summary>
        public DateTime Date1
        {
            get { return _date1; }
            set { _date1 = value; }
        }

        public DateTime Date2
        {
            get { return _date2; }
            set { _date2 = value; }
        }

        public bool PrintCalibr
        {
            get { return _printCalibr; }
            set { _printCalibr = value; }
        }

        public static MainWndSettings Load(string filename)
        {
            // The cast throws InvalidCastException if Serializer.Load returns another type; a null
            // result passes through as null.
            return (MainWndSettings)Serializer.Load(typeof(MainWndSettings), filename);
        }

        public bool Save(string filename)
        {
            return Serializer.Save(this, filename);
        }
    }
}
