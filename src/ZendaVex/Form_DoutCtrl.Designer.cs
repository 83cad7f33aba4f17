namespace ZendaVex
{
    partial class Form_DOutCtrl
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
            this.label1 = new System.Windows.Forms.Label();
            this.comboMode = new CommonNamespace.MyComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textUstavkaMin = new CommonNamespace.MyNumericTextBox();
            this.textUstavkaMax = new CommonNamespace.MyNumericTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Режим:";
            // 
            // comboMode
            // 
            this.comboMode.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMode.FormattingEnabled = true;
            this.comboMode.Location = new System.Drawing.Point(7, 21);
            this.comboMode.Name = "comboMode";
            this.comboMode.ReadOnly = true;
            this.comboMode.Size = new System.Drawing.Size(233, 21);
            this.comboMode.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(241, 4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Уставка min:";
            // 
            // textUstavkaMin
            // 
            this.textUstavkaMin.AllowFloat = true;
            this.textUstavkaMin.AllowNagative = true;
            this.textUstavkaMin.Location = new System.Drawing.Point(244, 21);
            this.textUstavkaMin.Name = "textUstavkaMin";
            this.textUstavkaMin.Size = new System.Drawing.Size(100, 20);
            this.textUstavkaMin.TabIndex = 3;
            // 
            // textUstavkaMax
            // 
            this.textUstavkaMax.AllowFloat = true;
            this.textUstavkaMax.AllowNagative = true;
            this.textUstavkaMax.Location = new System.Drawing.Point(348, 21);
            this.textUstavkaMax.Name = "textUstavkaMax";
            this.textUstavkaMax.Size = new System.Drawing.Size(100, 20);
            this.textUstavkaMax.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(345, 4);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Уставка max:";
            // 
            // Form_DOutCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textUstavkaMax);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textUstavkaMin);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboMode);
            this.Controls.Add(this.label1);
            this.Name = "Form_DOutCtrl";
            this.Size = new System.Drawing.Size(453, 47);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private CommonNamespace.MyComboBox comboMode;
        private System.Windows.Forms.Label label2;
        private CommonNamespace.MyNumericTextBox textUstavkaMin;
        private CommonNamespace.MyNumericTextBox textUstavkaMax;
        private System.Windows.Forms.Label label3;
    }
}
