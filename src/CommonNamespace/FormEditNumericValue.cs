/*
 * Shows a small modal dialog for editing one number, either a float or an int, with a caption and
 * a label. The constructor stores the title, label, type, starting value, optional bounds and sign
 * flag, and the Load handler then pushes them into the controls through SetValues. The OK button,
 * or Enter in the box, runs OnOK, which parses the text back into Value and checks it against
 * whichever bounds are set. The dialog closes with DialogResult.OK only when both steps pass. On
 * any failure the dialog stays open, and Value may already hold the parsed number.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CommonNamespace
{
    public partial class FormEditNumericValue : Form
    {
        /// <summary>
        /// Size is the field's default, but neither SetValues nor OnOK has a case for it. With Size
        /// the box keeps its designer text, and OK closes with Value unchanged.
        /// </summary>
        public enum valuetype { Float, Integer, Size };
        private string m_title = "";
        private string m_strname = "";
        /// <summary>
        /// Value and the two bounds are boxed. OnOK unboxes the bounds straight to float or int, so
        /// for Float they must hold a float and for Integer an int. Otherwise the unboxing throws
        /// and OnOK shows the exception message. A null bound means no limit on that side.
        /// </summary>
        private object m_value;
        private object m_minvalue;
        private object m_maxvalue;
        private valuetype m_type = valuetype.Size;
        private bool m_allownegative = true;

        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public string StrName
        {
            get { return m_strname; }
            set { m_strname = value; }
        }

        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public object MinValue
        {
            get { return m_minvalue; }
            set { m_minvalue = value; }
        }

        public object MaxValue
        {
            get { return m_maxvalue; }
            set { m_maxvalue = value; }
        }

        public valuetype ValueType
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public bool AllowNegative
        {
            get { return m_allownegative; }
            set { m_allownegative = value; }
        }

        public FormEditNumericValue(string title, string strname, valuetype type, object val, 
            object minval, object maxval, bool allownegative)
        {
            m_title = title;
            m_strname = strname;
            m_type = type;
            m_value = val;
            m_minvalue = minval;
            m_maxvalue = maxval;
            m_allownegative = allownegative;
            InitializeComponent();
        }

        /// <summary>
        /// Copies the stored settings into the controls. Float accepts a boxed float or double, and
        /// Integer accepts the boxed integral types listed and casts them down to int. Anything
        /// else, including a null Value, throws into the empty catch. In that case the title and
        /// label are already set but the box keeps whatever text it had.
        /// </summary>
        private void SetValues()
        {
            int i_val = 0;
            float f_val = 0.0f;

            try
            {
                this.Text = m_title;
                labelName.Text = m_strname;
                switch (m_type)
                {
                    case valuetype.Float:
                        textValue.AllowFloat = true;
                        textValue.AllowNagative = m_allownegative;
                        if (m_value.GetType() == typeof(System.Single))
                            f_val = (float)m_value;
                        else if (m_value.GetType() == typeof(System.Double))
                            f_val = (float)((double)m_value);
                        else
                            f_val = (float)m_value;
                        textValue.Text = FloatFormatter.Set(f_val);
                        break;
                    case valuetype.Integer:
                        textValue.AllowFloat = false;
                        textValue.AllowNagative = m_allownegative;
                        if (m_value.GetType() == typeof(System.Int32))
                            i_val = (int)m_value;
                        else if (m_value.GetType() == typeof(System.UInt32))
                            i_val = (int)((uint)m_value);
                        else if (m_value.GetType() == typeof(System.Int64))
                            i_val = (int)((long)m_value);
                        else if (m_value.GetType() == typeof(System.UInt64))
                            i_val = (int)((ulong)m_value);
                        else if (m_value.GetType() == typeof(System.Int16))
                            i_val = (int)((short)m_value);
                        else if (m_value.GetType() == typeof(System.UInt16))
                            i_val = (int)((ushort)m_value);
                        else
                            i_val = (int)m_value;
                        textValue.Text = i_val.ToString();
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            OnOK();
        }

        private void OnOK()
        {
            try
            {
                // A text that does not parse (empty, or a lone minus sign) throws into the catch
                // below, which keeps the dialog open. A float takes '.' as FloatFormatter.Get does.
                switch (m_type)
                {
                    case valuetype.Float:
                        // The '.' is swapped for the current culture's separator before parsing.
                        // In a culture using ',', the text "3.5" becomes "3,5" and parses as 3.5.
                        m_value = float.Parse(textValue.Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
                        break;
                    case valuetype.Integer:
                        textValue.AllowFloat = false;
                        textValue.AllowNagative = m_allownegative;
                        m_value = int.Parse(textValue.Text);
                        break;
                }

                // Value was already overwritten above, so a rejected number stays in Value even
                // though the dialog stays open. Only non-null bounds are checked, and both ends
                // are inclusive. With MinValue 0 and MaxValue 10, the value 10 passes but 12 shows
                // the range message and returns.
                switch (m_type)
                {
                    case valuetype.Float:
                        if ((m_minvalue != null) && (m_maxvalue != null))
                        {
                            if (((float)m_value < (float)m_minvalue) || ((float)m_value > (float)m_maxvalue))
                            {
                                MessageBox.Show(string.Format("Значение должно быть в пределах {0}÷{1}!", 
                                    ((float)m_minvalue).ToString(), ((float)m_maxvalue).ToString()), 
                                    "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return;
                            }
                        }
                        else if (m_minvalue != null)
                        {
                            if ((float)m_value < (float)m_minvalue)
                            {
                                MessageBox.Show(string.Format("Значение должно быть не менее {0}!", 
                                    ((float)m_minvalue).ToString()), 
                                    "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return;
                            }
                        }
                        else if (m_maxvalue != null)
                        {
                            if ((float)m_value > (float)m_maxvalue)
                            {
                                MessageBox.Show(string.Format("Значение должно быть не более {0}!",
                                    ((float)m_maxvalue).ToString()), 
                                    "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return;
                            }
                        }
                        break;
                    case valuetype.Integer:
                        // Same inclusive checks as the float branch, but on int: with MinValue 1
                        // and MaxValue 5, the value 0 and the value 6 each show the range message.
                        if ((m_minvalue != null) && (m_maxvalue != null))
                        {
                            if (((int)m_value < (int)m_minvalue) || ((int)m_value > (int)m_maxvalue))
                            {
                                MessageBox.Show(string.Format("Значение должно быть в пределах {0}÷{1}!",
                                    ((int)m_minvalue).ToString(), ((int)m_maxvalue).ToString()), 
                                    "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return;
                            }
                        }
                        else if (m_minvalue != null)
                        {
                            if ((int)m_value < (int)m_minvalue)
                            {
                                MessageBox.Show(string.Format("Значение должно быть не менее {0}!", 
                                    ((int)m_minvalue).ToString()), 
                                    "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return;
                            }
                        }
                        else if (m_maxvalue != null)
                        {
                            if ((int)m_value > (int)m_maxvalue)
                            {
                                MessageBox.Show(string.Format("Значение должно быть не более {0}!",
                                    ((int)m_maxvalue).ToString()), 
                                    "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return;
                            }
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Setting DialogResult on a form shown with ShowDialog closes it. Every failed path
            // above returns before this line.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Escape gives the same result as buttonCancel, which is also wired as CancelButton. Enter
        /// runs the same OnOK as the OK button.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                DialogResult = DialogResult.Cancel;
            else if (e.KeyCode == Keys.Enter)
            {
                OnOK();
            }
        }

        /// <summary>
        /// Enter in the box confirms directly, so the user need not move focus to OK.
        /// </summary>
        private void textValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                OnOK();
            }
        }

        /// <summary>
        /// SetValues runs at load rather than in the constructor, so it sees property changes made
        /// between construction and showing the dialog.
        /// </summary>
        private void FormEditNumericValue_Load(object sender, EventArgs e)
        {
            SetValues();
        }
    }
}
