/*
 * Gives a ComboBox two modes: while ReadOnly is true it is a selection-only, owner-drawn list,
 * otherwise an editable, normally drawn box, and the constructor starts it read-only. Setting
 * ReadOnly stores the flag and applies the matching style at once, while enabling or disabling the
 * control re-applies a style without touching that flag.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace CommonNamespace
{
    #region Элемент управления ComboBox
    class MyComboBox : ComboBox
    {
        private System.ComponentModel.IContainer components = null;

        //сбросить используемые ресурсы
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Код, автоматически созданный конструктором компонентов

        //требуемый метод для поддержки конструктора – не изменяйте
        //содержимое этого метода с помощью редактора кода
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.EnabledChanged += new System.EventHandler(this.MyComboBox_EnabledChanged);
            this.DrawItem += new DrawItemEventHandler(MyComboBox_DrawItem);
            this.ResumeLayout(false);
        }
        #endregion
        public MyComboBox()
        {
            InitializeComponent();
            ReadOnly = true;
        }


        bool idreadonly; public bool ReadOnly { get { return idreadonly; } set { idreadonly = value; SetDropStyle(idreadonly); } }
        private void SetDropStyle(bool rdo)
        {
            if (rdo)
            {
                this.DropDownStyle = ComboBoxStyle.DropDownList;
                this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            }
            else
            {
                this.DropDownStyle = ComboBoxStyle.DropDown;
                this.DrawMode = System.Windows.Forms.DrawMode.Normal;
            }
        }

        private void MyComboBox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            // Index is -1 when there is no item to paint, so skipping it keeps Items from being
            // indexed out of range; when the flag is cleared, DrawMode is Normal and nothing is
            // painted here.
            if (idreadonly)
                if (e.Index > -1)
                    using (Brush b = new SolidBrush(e.ForeColor))
                    {
                        e.DrawBackground();
                        e.Graphics.DrawString(this.GetItemText(this.Items[e.Index]), this.Font, b, e.Bounds);
                        e.DrawFocusRectangle();
                    }
        }

        private void MyComboBox_EnabledChanged(object sender, EventArgs e)
        {
            // A disabled box gets the editable style, but idreadonly is kept, so enabling it again
            // restores the style ReadOnly chose.
            if (this.Enabled)
                SetDropStyle(idreadonly);
            else
                SetDropStyle(false);

        }
    }
    #endregion
}
