/*
 * Asks for one string in a fixed modal dialog: OK or Enter copies the text box into Value and
 * returns DialogResult.OK, while Cancel or Esc returns Cancel and leaves Value as passed in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonNamespace
{
    /// <summary>
    /// Edits one text value; the counterpart of FormEditNumericValue for strings.
    /// </summary>
    public class FormEditTextValue : Form
    {
        private string m_title = "";
        private string m_strname = "";
        private string m_value = "";
        private Label labelName;
        private TextBox textValue;
        private Button buttonOk;
        private Button buttonCancel;

        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public FormEditTextValue(string title, string strname, string val)
        {
            m_title = title;
            m_strname = strname;
            m_value = val;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelName = new Label();
            this.textValue = new TextBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(13, 13);
            this.labelName.Text = m_strname;
            this.textValue.Location = new Point(16, 30);
            this.textValue.Size = new Size(215, 20);
            this.textValue.Text = m_value;
            this.textValue.TabIndex = 0;
            this.buttonOk.Location = new Point(237, 12);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(237, 41);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Отмена";
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(322, 71);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.textValue);
            this.Controls.Add(this.labelName);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = m_title;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Value is taken only here, so edits are dropped on Cancel; setting DialogResult
            // closes the modal form.
            m_value = textValue.Text;
            this.DialogResult = DialogResult.OK;
        }
    }
}
