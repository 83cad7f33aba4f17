/*
 * Stores one device's verification record and judges its measured values against fixed nominal
 * values and tolerances. Pressure readings at two loop currents, the volume integral at one
 * impulse count, and output current at two discharge levels each have a nominal array, a tolerance
 * array, a reading array and a verdict array. CopyData fills the pressure and volume readings from
 * Current records, IOut is assigned directly, and AnalizePoverka then resets every verdict, marks
 * each reading success or failed, and returns true only when none failed. The remaining properties
 * carry record metadata such as dates, ambient conditions and identifiers.
 */
using System;
using PeltaTo;

namespace ZendaVex
{
    class ResultAnalizer
    {
        /// <summary>
        /// Sentinel date that Produced holds until a real production date is set.
        /// </summary>
        private static readonly DateTime _emptyDateAccess = new DateTime(2001, 1, 1);
        public static DateTime EmptyDateAccess
        {
            get { return _emptyDateAccess; }
        }

        private String _poveritelFamily;

        private DeviceVersion _version;
        private DateTime _poverkaDate;
        private DateTime _chrono;

        private Kalibr _calibr;

        private int _recID;
        private int _recIDMySQL;
        private float _conditions_temperature;
        private float _conditions_pressure;
        private float _conditions_humidity;

        private String _manufacturer;
        private String _stateRegister;
        private DateTime _produced;

        public enum fMode { OTK = 0, POVERITEL = 1 };
        /// <summary>
        /// Static, so it is shared by every instance; its length sets the first dimension of p and
        /// presults, and the second dimension of 2 holds two readings per point.
        /// </summary>
        private static float[] currents = new float[] { 4.0f, 20.0f };
        private static float[] pval = new float[] { 0, 2.5f };
        /// <summary>
        /// With pval, it gives an inclusive accepted band: at 20 mA the reading must fall within
        /// 2.5 ± 0.00625, that is 2.49375 to 2.50625.
        /// </summary>
        private static float[] pdel = new float[] { 0.00625f, 0.00625f};
        private float[,] p = new float[currents.Length, 2];
        /// <summary>
        /// none is an alias of notused (0), so freshly allocated verdict arrays already read as
        /// notused.
        /// </summary>
        public enum tResult { notused = 0, none = notused, success = 1, failed = 2 };
        private tResult[,] presults = new tResult[currents.Length, 2];

        private static float[] impulses = new float[] { 16.0f };
        private static float[] vval = new float[] { 16.0f };
        /// <summary>
        /// A zero tolerance means the volume reading must equal 16 exactly under float comparison.
        /// </summary>
        private static float[] vdel = new float[] { 0 };
        private float[,] v = new float[impulses.Length, 2];
        private tResult[,] vresults = new tResult[impulses.Length, 2];

        private static float[] discharges = new float[] { 0.0f, 100.0f };
        /// <summary>
        /// Per instance rather than static, because AnalizePoverka overwrites element 0 for 0–20 mA
        /// outputs; that change persists for later calls on the same instance.
        /// </summary>
        private float[] ioutval = new float[] { 4.0f, 20.0f };
        private float[] ioutdel = new float[] { 0.04f, 0.04f};
        /// <summary>
        /// Not filled by CopyData; readings arrive through the IOut setter.
        /// </summary>
        private float[] iout = new float[discharges.Length];
        private tResult[] ioutresults = new tResult[discharges.Length];

        private fMode _mode = fMode.POVERITEL;

        public ResultAnalizer()
        {
            _version = new DeviceVersion();
            _poverkaDate = DateTime.Now;
            _chrono = DateTime.Now;
            _poveritelFamily = "";

            _calibr = new Kalibr();

            _manufacturer = "";
            _stateRegister = "";
            _produced = _emptyDateAccess;
        }

        /// <summary>
        /// These getters return the stored arrays themselves, not copies, so writing into them
        /// changes the tolerances used by analysis, and for static arrays, for every instance.
        /// </summary>
        public float[] Currents
        {
            get { return currents; }
        }
        public float[] PVal
        {
            get { return pval; }
        }
        public float[] PDel
        {
            get { return pdel; }
        }
        public float[,] P
        {
            get { return p; }
        }
        public tResult[,] PResults
        {
            get { return presults; }
        }

        public float[] Impulses
        {
            get { return impulses; }
        }
        public float[] VVal
        {
            get { return vval; }
        }
        public float[] VDel
        {
            get { return vdel; }
        }
        public tResult[,] VResults
        {
            get { return vresults; }
        }
        public float[,] V
        {
            get { return v; }
        }

        public float[] Discharges
        {
            get { return discharges; }
        }
        public float[] IOutVal
        {
            get { return ioutval; }
        }
        public float[] IOutDel
        {
            get { return ioutdel; }
        }
        public tResult[] IOutResults
        {
            get { return ioutresults; }
        }
        public float[] IOut
        {
            get { return iout; }
            // The replacement array must hold at least discharges.Length values, because
            // AnalizePoverka indexes it up to that length.
            set { iout = value; }
        }

        public DateTime Chrono
        {
            get { return _chrono; }
            set { _chrono = value; }
        }
        public DateTime PoverkaDate
        {
            get { return _poverkaDate; }
            set { _poverkaDate = value; }
        }

        public String PoveritelFamily
        {
            get { return _poveritelFamily; }
            set { _poveritelFamily = value; }
        }

        public DeviceVersion Version
        {
            get { return _version; }
        }
        public fMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public Kalibr Calibr
        {
            // The setter copies into the existing Kalibr through CopyFrom instead of swapping the
            // reference, so an object obtained earlier from the getter stays the live one.
            set { _calibr.CopyFrom(value); }
            get { return _calibr; }
        }

        public int RecId
        {
            get { return _recID; }
            set { _recID = value; }
        }

        public int RecIdMySQL
        {
            get { return _recIDMySQL; }
            set { _recIDMySQL = value; }
        }

        public float ConditionsTemperature
        {
            get { return _conditions_temperature; }
            set { _conditions_temperature = value; }
        }
        public float ConditionsPressure
        {
            get { return _conditions_pressure; }
            set { _conditions_pressure = value; }
        }
        public float ConditionsHumidity
        {
            get { return _conditions_humidity; }
            set { _conditions_humidity = value; }
        }

        public String Manufacturer
        {
            get { return _manufacturer; }
            set { _manufacturer = value; }
        }
        public String StateRegister
        {
            get { return _stateRegister; }
            set { _stateRegister = value; }
        }
        public DateTime Produced
        {
            get { return _produced; }
            set { _produced = value; }
        }

        /// <summary>
        /// Returns true only when every judged reading lies inside its band; output-current
        /// readings count only when the device version reports an output-current stage.
        /// </summary>
        public bool AnalizePoverka(DeviceVersion version, Kalibr calibr)
        {
            bool _iout_present, _archive_present;
            int c, e;
            int failed_cnt = 0;

            // Stores the version and calibration through CopyFrom into this record's own objects
            // before judging.
            _version.CopyFrom(version);
            _calibr.CopyFrom(calibr);

            // All verdicts are reset first so results from an earlier call do not linger, for
            // example output-current verdicts on a device that has no output stage.
            for (c = 0;c < presults.GetLength(0);c++) {
                for (e = 0;e < presults.GetLength(1);e++) {
                    presults[c,e] = tResult.notused;
                }
            }

            for (c = 0;c < vresults.GetLength(0);c++) {
                for (e = 0;e < vresults.GetLength(1);e++) {
                    vresults[c,e] = tResult.notused;
                }
            }

            for (c = 0;c < ioutresults.GetLength(0);c++) {
                ioutresults[c] = tResult.notused;
            }

            // The capability checks return an integer, and any nonzero value counts as present.
            _iout_present = (DeviceVersion.DoesItHave_IOut(version) != 0);
            _archive_present = (DeviceVersion.DoesItHave_Archive(version) != 0);

             for (c = 0;c < presults.GetLength(0);c++) {
                for (e = 0;e < presults.GetLength(1);e++) {
                    // Inclusive band check; at 4 mA the nominal is 0 with tolerance 0.00625, so
                    // readings from -0.00625 to 0.00625 pass and anything else raises failed_cnt.
                    if ((p[c,e] >= (pval[c] - pdel[c])) && (p[c,e] <= (pval[c] + pdel[c])))
                    {
                        presults[c,e] = tResult.success;
                    }
                    else
                    {
                        presults[c,e] = tResult.failed;
                        failed_cnt++;
                    }
                }
            }

            for (c = 0; c < vresults.GetLength(0); c++)
            {
                for (e = 0; e < vresults.GetLength(1); e++)
                {
                    if ((v[c, e] >= (vval[c] - vdel[c])) && (v[c, e] <= (vval[c] + vdel[c])))
                    {
                        vresults[c, e] = tResult.success;
                    }
                    else
                    {
                        vresults[c, e] = tResult.failed;
                        failed_cnt++;
                    }
                }
            }

            // Without an output stage, the output-current verdicts stay notused and add nothing to
            // failed_cnt.
            if (_iout_present)
            {
                try
                {
                    // For a 0–20 mA output, the low point expects 0 ± 0.01 instead of 4 ± 0.04; if
                    // reading TypeIOut throws, the exception is swallowed and the current values
                    // are kept.
                    if (_version.TypeIOut == DeviceVersion.tIOutType._0_20mA_IOut)
                    {
                        ioutval[0] = 0.0f;
                        ioutdel[0] = 0.01f;
                    }
                }
                catch (Exception)
                {
                }

                for (c = 0; c < ioutresults.GetLength(0); c++)
                {
                    // Each output reading is compared with the band for the same discharge index,
                    // for example 20 ± 0.04 at discharge 100.
                    if ((iout[c] >= (ioutval[c] - ioutdel[c])) && 
                        (iout[c] <= (ioutval[c] + ioutdel[c])))
                    {
                        ioutresults[c] = tResult.success;
                    }
                    else
                    {
                        ioutresults[c] = tResult.failed;
                        failed_cnt++;
                    }
                }
            }

            // A record passes only when no pressure, volume or output-current reading was outside
            // its band.
            return (failed_cnt == 0);
        }

        /// <summary>
        /// Requires at least currents.Length records, each with at least two pressure values, and
        /// takes the volume integral from the last record.
        /// </summary>
        public void CopyData(Current[] current)
        {
            int c, e;
            Current k;

            for (c = 0; c < presults.GetLength(0); c++)
            {
                k = current[c];
                for (e = 0; e < presults.GetLength(1); e++)
                {
                    p[c, e] = k._pressure[e];
                }
            }

            // Volume data always comes from the final element, whatever the array's length; with
            // exactly two records, that is the same record that supplied the 20 mA pressures.
            k = current[current.Length - 1];
            for (c = 0; c < vresults.GetLength(0); c++)
            {
                for (e = 0; e < vresults.GetLength(1); e++)
                {
                    // The integral is narrowed to float for storage alongside the other readings.
                    v[c, e] = (float)k._vintegral[e];
                }
            }
        }
    }
}
