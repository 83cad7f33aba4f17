/*
 * Converts float, double and decimal values to text that always uses a dot as the decimal
 * separator, and parses such text back, whatever the current culture. Formatting uses the current
 * culture and then swaps its separator for a dot; parsing swaps the dot back before calling Parse.
 * Any exception is shown in a message box, and the method then returns its default, an empty
 * string or zero.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace CommonNamespace
{
    class FloatFormatter
    {
        /// <summary>
        /// Up to six fractional digits with trailing zeros dropped: 3.5 gives "3.5", 2 gives "2",
        /// 1.23456789 gives "1.234568".
        /// </summary>
        public const string _FloatFormatter = "0.######";

        public static string Set(float number)
        {
            return Set(number, _FloatFormatter);
        }

        public static string Set(float number, string format)
        {
            string text = "";
            // The float is widened to double before formatting, so the double overload of ToString
            // does the work.
            double value = number;

            try
            {
                if (format == "") text = value.ToString();
                else text = value.ToString(format);

                // With a culture whose separator is a comma, "3,5" becomes "3.5".
                text = text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return text;
        }

        public static float Get(string text)
        {
            float value = 0;

            try
            {
                // Reverses the step in Set so "3.5" parses in a comma culture; where the separator
                // is already a dot this changes nothing.
                text = text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                value = float.Parse(text);
            }
            catch (Exception ex)
            {
                // On bad input such as "abc" or null, the user sees the message and 0 is returned.
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return value;
        }

        public static string SetD(double number)
        {
            // SetD and SetDec default to the type's plain ToString rather than the six-digit
            // format used by Set.
            return SetD(number, "");
        }

        public static string SetD(double number, string format)
        {
            string text = "";

            try
            {
                if (format == "") text = number.ToString();
                else text = number.ToString(format);

                text = text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return text;
        }

        public static double GetD(string text)
        {
            double value = 0;

            try
            {
                text = text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                value = double.Parse(text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return value;
        }

        public static string SetDec(decimal number)
        {
            return SetDec(number, "");
        }

        public static string SetDec(decimal number, string format)
        {
            string text = "";

            try
            {
                if (format == "") text = number.ToString();
                else text = number.ToString(format);

                text = text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return text;
        }

    }//FloatFormatter
}
