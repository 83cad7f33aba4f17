/*
 * Edits one DIInput's mode, level, pulse weight and debounce time. Set copies the Tunes object
 * into the controls, and Get copies the controls back into it. Tunes must be assigned first; if it
 * is null, either method's exception is caught and shown in a message box instead of propagating.
 */
using System;
using System.Windows.Forms;
using PeltaTo;

namespace ZendaVex
{
    public partial class Form_DInpCtrl : UserControl
    {
        private DIInput _tunes;

        public Form_DInpCtrl()
        {
            InitializeComponent();
            // Items are added in array order, so a combo index equals the stored _type or _level
            // code.
            for (int i = 0; i < DIInput.StrDIType.Length; i++)
                comboMode.Items.Add(DIInput.StrDIType[i]);
            for (int i = 0; i < DIInput.StrLevelType.Length; i++)
                comboLevel.Items.Add(DIInput.StrLevelType[i]);
        }

        internal DIInput Tunes { get { return _tunes; } set { _tunes = value; } }
    
        public void TotalUpdate() { Set(); }   
        public void TotalGet() { Get(); }   

        public void Set()
        {
            try
            {
                // A stored code beyond the item count makes SelectedIndex throw, and controls set
                // before that keep their new values.
                comboMode.SelectedIndex = _tunes._type;
                comboLevel.SelectedIndex = _tunes._level;
                textWeight.Text = CommonNamespace.FloatFormatter.Set(_tunes._weight);
                textTBounce.Text = _tunes._tantibounce.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        public void Get()
        {
            try
            {
                // Parsed first: a time outside 0..65535 or not a whole number throws before any
                // field is written.
                ushort tantibounce = ushort.Parse(textTBounce.Text);
                // With no selection SelectedIndex is -1, so the code falls back to 0.
                _tunes._type = (byte)(comboMode.SelectedIndex >= 0 ? comboMode.SelectedIndex : 0);
                _tunes._level = (byte)(comboLevel.SelectedIndex >= 0 ? comboLevel.SelectedIndex : 0);
                _tunes._weight = CommonNamespace.FloatFormatter.Get(textWeight.Text);
                _tunes._tantibounce = tantibounce;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}
