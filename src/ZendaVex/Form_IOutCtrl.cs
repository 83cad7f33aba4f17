using System;
using System.Windows.Forms;
using PeltaTo;
using CommonNamespace;

namespace ZendaVex
{
    public partial class Form_IOutCtrl : UserControl
    {
        /// <summary>
        /// Значения IOUT
        /// </summary>
        IOutput _tunes;

        /// <summary>
        /// Конструктор
        /// </summary>
        public Form_IOutCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// IOUT, с которым работаем при отображении и чтении элемента управления
        /// </summary>
        internal IOutput Tunes
        {
            get { return _tunes; }
            set { _tunes = value; }
        }

        /// <summary>
        /// Полное обновление содержимого элемента управления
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
            // Errors are only shown in a message box and not passed to the caller, so the text
            // boxes may be left partly filled.
            try
            {
                textGmin.Text = FloatFormatter.Set(_tunes._gmin);
                textGmax.Text = FloatFormatter.Set(_tunes._gmax);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Извлекает внутренние значения из элемента управления
        /// </summary>
        public void Get()
        {
            try
            {
                // Gmin is stored before Gmax is parsed. A bad Gmax text therefore leaves the new
                // Gmin already in _tunes and the old Gmax unchanged.
                _tunes._gmin = FloatFormatter.Get(textGmin.Text);
                _tunes._gmax = FloatFormatter.Get(textGmax.Text);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}
