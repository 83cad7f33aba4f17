/*
 * Builds an About dialog entirely in the constructor, with no separate layout method: one label
 * with the application's product name and the assembly version, and one OK button that both Enter
 * and Esc trigger.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace CommonNamespace
{
    /// <summary>
    /// Shows the program's name and version, read from the assembly.
    /// </summary>
    public class Form_AboutBox : Form
    {
        public Form_AboutBox()
        {
            // GetEntryAssembly can return null when there is no managed entry point, so the
            // executing assembly is the fallback for the version.
            Assembly asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            AssemblyName name = asm.GetName();
            Label labelText = new Label();
            Button buttonOk = new Button();

            labelText.Location = new Point(12, 12);
            labelText.Size = new Size(300, 50);
            labelText.Text = string.Format("{0}\r\nВерсия {1}", Application.ProductName, name.Version);
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new Point(237, 70);
            buttonOk.Size = new Size(75, 23);
            buttonOk.Text = "OK";
            this.AcceptButton = buttonOk;
            // With the same button as Accept and Cancel button, both keys close the form with
            // DialogResult.OK.
            this.CancelButton = buttonOk;
            this.ClientSize = new Size(324, 105);
            this.Controls.Add(labelText);
            this.Controls.Add(buttonOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "О программе";
        }
    }
}
