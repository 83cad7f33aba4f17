namespace ZendaVex
{
    partial class Form_DInpCtrl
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

        private void InitializeComponent()
        {
            this.labelTBounce = new System.Windows.Forms.Label();
            this.labelWeight = new System.Windows.Forms.Label();
            this.labelLevel = new System.Windows.Forms.Label();
            this.labelMode = new System.Windows.Forms.Label();
            this.textTBounce = new CommonNamespace.MyNumericTextBox();
            this.textWeight = new CommonNamespace.MyNumericTextBox();
            this.comboLevel = new CommonNamespace.MyComboBox();
            this.comboMode = new CommonNamespace.MyComboBox();
            this.SuspendLayout();
            // 
            // labelTBounce
            // 
            this.labelTBounce.AutoSize = true;
            this.labelTBounce.Location = new System.Drawing.Point(324, 5);
            this.labelTBounce.Name = "labelTBounce";
            this.labelTBounce.Size = new System.Drawing.Size(98, 13);
            this.labelTBounce.TabIndex = 14;
            this.labelTBounce.Text = "Антидребезг (мс):";
            // 
            // labelWeight
            // 
            this.labelWeight.AutoSize = true;
            this.labelWeight.Location = new System.Drawing.Point(218, 5);
            this.labelWeight.Name = "labelWeight";
            this.labelWeight.Size = new System.Drawing.Size(98, 13);
            this.labelWeight.TabIndex = 12;
            this.labelWeight.Text = "Вес имп. (л/имп.):";
            // 
            // labelLevel
            // 
            this.labelLevel.AutoSize = true;
            this.labelLevel.Location = new System.Drawing.Point(113, 5);
            this.labelLevel.Name = "labelLevel";
            this.labelLevel.Size = new System.Drawing.Size(54, 13);
            this.labelLevel.TabIndex = 11;
            this.labelLevel.Text = "Уровень:";
            // 
            // labelMode
            // 
            this.labelMode.AutoSize = true;
            this.labelMode.Location = new System.Drawing.Point(7, 5);
            this.labelMode.Name = "labelMode";
            this.labelMode.Size = new System.Drawing.Size(45, 13);
            this.labelMode.TabIndex = 9;
            this.labelMode.Text = "Режим:";
            // 
            // textTBounce
            // 
            this.textTBounce.AllowFloat = false;
            this.textTBounce.AllowNagative = false;
            this.textTBounce.Location = new System.Drawing.Point(325, 21);
            this.textTBounce.Name = "textTBounce";
            this.textTBounce.Size = new System.Drawing.Size(100, 20);
            this.textTBounce.TabIndex = 15;
            // 
            // textWeight
            // 
            this.textWeight.AllowFloat = true;
            this.textWeight.AllowNagative = true;
            this.textWeight.Location = new System.Drawing.Point(219, 21);
            this.textWeight.Name = "textWeight";
            this.textWeight.Size = new System.Drawing.Size(100, 20);
            this.textWeight.TabIndex = 13;
            // 
            // comboLevel
            // 
            this.comboLevel.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLevel.FormattingEnabled = true;
            this.comboLevel.Location = new System.Drawing.Point(113, 21);
            this.comboLevel.Name = "comboLevel";
            this.comboLevel.ReadOnly = true;
            this.comboLevel.Size = new System.Drawing.Size(100, 21);
            this.comboLevel.TabIndex = 10;
            // 
            // comboMode
            // 
            this.comboMode.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMode.FormattingEnabled = true;
            this.comboMode.Location = new System.Drawing.Point(7, 21);
            this.comboMode.Name = "comboMode";
            this.comboMode.ReadOnly = true;
            this.comboMode.Size = new System.Drawing.Size(100, 21);
            this.comboMode.TabIndex = 8;
            // 
            // Form_DInpCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textTBounce);
            this.Controls.Add(this.labelTBounce);
            this.Controls.Add(this.textWeight);
            this.Controls.Add(this.labelWeight);
            this.Controls.Add(this.labelLevel);
            this.Controls.Add(this.comboLevel);
            this.Controls.Add(this.labelMode);
            this.Controls.Add(this.comboMode);
            this.Name = "Form_DICtrl";
            this.Size = new System.Drawing.Size(433, 45);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private CommonNamespace.MyNumericTextBox textTBounce;
        private System.Windows.Forms.Label labelTBounce;
        private CommonNamespace.MyNumericTextBox textWeight;
        private System.Windows.Forms.Label labelWeight;
        private System.Windows.Forms.Label labelLevel;
        private CommonNamespace.MyComboBox comboLevel;
        private System.Windows.Forms.Label labelMode;
        private CommonNamespace.MyComboBox comboMode;
    }
}
