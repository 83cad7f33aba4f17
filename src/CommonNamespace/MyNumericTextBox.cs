using System;
using System.Windows.Forms;

namespace CommonNamespace
{
    /// <summary>
    /// Text box that accepts typed digits and control keys only, one '.' when AllowFloat is set
    /// and a leading '-' when AllowNagative is set.
    /// </summary>
    public class MyNumericTextBox : TextBox
    {
        private bool m_allowfloat = true;
        private bool m_allownegative = true;

        public bool AllowFloat
        {
            get { return m_allowfloat; }
            set { m_allowfloat = value; }
        }

        public bool AllowNagative
        {
            get { return m_allownegative; }
            set { m_allownegative = value; }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            char c = e.KeyChar;
            string rest = this.Text.Remove(this.SelectionStart, this.SelectionLength);

            if (Char.IsDigit(c) || Char.IsControl(c))
            {
            }
            else if ((c == '.') && m_allowfloat && (rest.IndexOf('.') < 0))
            {
            }
            else if ((c == '-') && m_allownegative && (this.SelectionStart == 0) && (rest.IndexOf('-') < 0))
            {
            }
            else
            {
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }
    }
}
