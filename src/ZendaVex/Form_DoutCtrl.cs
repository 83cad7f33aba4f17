using System;
using System.Windows.Forms;
using PeltaTo;
using CommonNamespace;

namespace ZendaVex
{
    public partial class Form_DOutCtrl : UserControl
    {
        /// <summary>
        /// Значения ДОУТ
        /// </summary>
        DOutput _tunes;

        /// <summary>
        /// Конструктор
        /// </summary>
        public Form_DOutCtrl()
        {
            InitializeComponent();

            // Инициализация режима работы ДОУТ
            for (int i = 0; i < DOutput.StrMode.Length; i++)
            {
                // Items follow DOutput.StrMode order, so an item's index equals the Mode value.
                // Set and Get rely on this.
                comboMode.Items.Add(DOutput.StrMode[i]);
            }
        }

        /// <summary>
        /// ДОУТ, с которой работаем при отображении и чтении элемента управления
        /// </summary>
        internal DOutput Tunes
        {
            get { return _tunes; }
            set { _tunes = value; }
        }

        /// <summary>
        /// Полное обновление содержимого элемена управлени
        /// </summary>
        public void TotalUpdate()
        {
            this.Set();
        }

        /// <summary>
        /// Полное чтение содержимого элемена управления
        /// </summary>
        public void TotalGet()
        {
            this.Get();
        }

        /// <summary>
        /// Установка внутренних значений в элемент управления
        /// </summary>
        public void Set()
        {
            try
            {
                this.textUstavkaMin.Text = FloatFormatter.Set(_tunes.UstavkaMin);
                this.textUstavkaMax.Text = FloatFormatter.Set(_tunes.UstavkaMax);
                // A Mode outside the list throws ArgumentOutOfRangeException after both setpoints
                // are already shown. The message box reports it and the caller is not told.
                this.comboMode.SelectedIndex = _tunes.Mode;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Извлечение внутренних значений из элемента управления
        /// </summary>
        public void Get()
        {
            try
            {
                // With nothing selected (index -1), mode 0 is stored. Mode is written before the
                // setpoints are parsed, so a bad setpoint text still leaves the new mode in
                // _tunes.
                _tunes.Mode = (UInt16)((comboMode.SelectedIndex >= 0)? comboMode.SelectedIndex : 0);
                _tunes.UstavkaMin = FloatFormatter.Get(this.textUstavkaMin.Text);
                _tunes.UstavkaMax = FloatFormatter.Get(this.textUstavkaMax.Text);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }//class Form_DOutCtrl
}//namespace ZendaVex
