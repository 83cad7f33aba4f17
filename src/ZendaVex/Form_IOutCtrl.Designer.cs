namespace ZendaVex
{
    partial class Form_IOutCtrl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.textGmin = new CommonNamespace.MyNumericTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textGmax = new CommonNamespace.MyNumericTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textGmin
            // 
            this.textGmin.AllowFloat = true;
            this.textGmin.AllowNagative = true;
            this.textGmin.Location = new System.Drawing.Point(9, 23);
            this.textGmin.Name = "textGmin";
            this.textGmin.Size = new System.Drawing.Size(100, 20);
            this.textGmin.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Gmin (м3/ч):";
            // 
            // textGmax
            // 
            this.textGmax.AllowFloat = true;
            this.textGmax.AllowNagative = true;
            this.textGmax.Location = new System.Drawing.Point(115, 23);
            this.textGmax.Name = "textGmax";
            this.textGmax.Size = new System.Drawing.Size(100, 20);
            this.textGmax.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(112, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Gmax (м3/ч):";
            // 
            // Form_IOutCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textGmax);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textGmin);
            this.Controls.Add(this.label1);
            this.Name = "Form_IOut";
            this.Size = new System.Drawing.Size(225, 49);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private CommonNamespace.MyNumericTextBox textGmin;
        private System.Windows.Forms.Label label1;
        private CommonNamespace.MyNumericTextBox textGmax;
        private System.Windows.Forms.Label label2;
    }
}
