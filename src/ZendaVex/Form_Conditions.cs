/*
 * A dialog that shows the four values of a Conditions object (temperature, pressure, humidity and
 * resistance correction) in text boxes. On OK it parses and range-checks them, then writes them
 * back. The object comes from the constructor or the Conditions setter, and SetValues reads it on
 * Load. buttonOk_Click passes the checked values to CopyFrom on it and sets DialogResult to OK.
 * The Cancel button and the Escape key set DialogResult to Cancel and leave the object alone.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CommonNamespace;

namespace ZendaVex
{
  /// <summary>
  /// Edits the Conditions object given to it, which Conditions returns after the dialog closes.
  /// </summary>
  public class Form_Conditions : Form
  {
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Label label3;
    private CommonNamespace.MyNumericTextBox editTemperature;
    private CommonNamespace.MyNumericTextBox editPressure;
    private System.Windows.Forms.Label label1;
    private CommonNamespace.MyNumericTextBox editHumidity;
    private System.Windows.Forms.Label label2;
    private CommonNamespace.MyNumericTextBox editRCorrection;
    private System.Windows.Forms.Label label4;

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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Conditions));
      this.buttonOk = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.editRCorrection = new CommonNamespace.MyNumericTextBox();
      this.editHumidity = new CommonNamespace.MyNumericTextBox();
      this.editPressure = new CommonNamespace.MyNumericTextBox();
      this.editTemperature = new CommonNamespace.MyNumericTextBox();
      this.SuspendLayout();
      // 
      // buttonOk
      // 
      this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonOk.Location = new System.Drawing.Point(138, 9);
      this.buttonOk.Name = "buttonOk";
      this.buttonOk.Size = new System.Drawing.Size(75, 23);
      this.buttonOk.TabIndex = 4;
      this.buttonOk.Text = "ОК";
      this.buttonOk.UseVisualStyleBackColor = true;
      this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(138, 33);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 5;
      this.buttonCancel.Text = "Отмена";
      this.buttonCancel.UseVisualStyleBackColor = true;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(13, 18);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(93, 13);
      this.label3.TabIndex = 7;
      this.label3.Text = "Температура, ⁰С:";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(13, 118);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(107, 13);
      this.label1.TabIndex = 9;
      this.label1.Text = "Атм.давление, кПа:";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(13, 68);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(101, 13);
      this.label2.TabIndex = 11;
      this.label2.Text = "Отн.влажность, %:";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(13, 163);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(137, 13);
      this.label4.TabIndex = 13;
      this.label4.Text = "Поправка R эталона, Ом:";
      // 
      // editRCorrection
      // 
      this.editRCorrection.AllowFloat = true;
      this.editRCorrection.AllowNagative = true;
      this.editRCorrection.Location = new System.Drawing.Point(16, 180);
      this.editRCorrection.Name = "editRCorrection";
      this.editRCorrection.Size = new System.Drawing.Size(100, 20);
      this.editRCorrection.TabIndex = 14;
      // 
      // editHumidity
      // 
      this.editHumidity.AllowFloat = true;
      this.editHumidity.AllowNagative = false;
      this.editHumidity.Location = new System.Drawing.Point(16, 85);
      this.editHumidity.Name = "editHumidity";
      this.editHumidity.Size = new System.Drawing.Size(100, 20);
      this.editHumidity.TabIndex = 12;
      // 
      // editPressure
      // 
      this.editPressure.AllowFloat = true;
      this.editPressure.AllowNagative = false;
      this.editPressure.Location = new System.Drawing.Point(16, 135);
      this.editPressure.Name = "editPressure";
      this.editPressure.Size = new System.Drawing.Size(100, 20);
      this.editPressure.TabIndex = 10;
      // 
      // editTemperature
      // 
      this.editTemperature.AllowFloat = true;
      this.editTemperature.AllowNagative = false;
      this.editTemperature.Location = new System.Drawing.Point(16, 35);
      this.editTemperature.Name = "editTemperature";
      this.editTemperature.Size = new System.Drawing.Size(100, 20);
      this.editTemperature.TabIndex = 8;
      // 
      // Form_Conditions
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(220, 211);
      this.Controls.Add(this.editRCorrection);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.editHumidity);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.editPressure);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.editTemperature);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOk);
      this.DoubleBuffered = true;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Form_Conditions";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Условия поверки";
      this.Load += new System.EventHandler(this.Form_Conditions_Load);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_Conditions_KeyDown);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// The object that SetValues displays and that buttonOk_Click writes into through CopyFrom.
    /// </summary>
    private Conditions m_conditions;

    public Form_Conditions(Conditions conditions)
    {
      m_conditions = conditions;
      InitializeComponent();
    }
    public Conditions Conditions
    {
      get
      {
        return m_conditions;
      }
      set
      {
        m_conditions = value;
      }
    }

    /// <summary>
    /// Fields are filled on Load, so a Conditions object assigned through Conditions before the
    /// dialog is shown is the one displayed.
    /// </summary>
    private void Form_Conditions_Load(object sender, EventArgs e)
    {
      SetValues();
    }

    private void buttonOk_Click(object sender, EventArgs e)
    {
      try
      {
        // The values are checked in a copy and stored into m_conditions only when all pass, so a
        // rejected entry is not kept there if the dialog is then cancelled.
        Conditions values = new Conditions();
        values.Temperatute = FloatFormatter.Get(editTemperature.Text);
        values.Pressure = FloatFormatter.Get(editPressure.Text);
        values.Humidity = FloatFormatter.Get(editHumidity.Text);
        // If any Get call throws, the catch below shows the message and DialogResult stays unset,
        // so the dialog stays open with the user's text intact.
        values.RCorrection = FloatFormatter.Get(editRCorrection.Text);

        String str;
        // The checks run in order, and the first failing field shows its message and returns,
        // leaving the dialog open. The comparisons are strict, so a value equal to Min or Max
        // passes.
        if (values.Temperatute < Conditions.TemperatuteMin || values.Temperatute > Conditions.TemperatuteMax)
        {
          str = String.Format("Значение температуры выходит за разрешенный диапазон \"{0}...{1}\"",
            FloatFormatter.Set(Conditions.TemperatuteMin, "0.##"),
            FloatFormatter.Set(Conditions.TemperatuteMax, "0.##"));
          MessageBox.Show(str, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          return;
        }
        if (values.Pressure < Conditions.PressureMin || values.Pressure > Conditions.PressureMax)
        {
          str = String.Format("Значение давления выходит за разрешенный диапазон \"{0}...{1}\"",
            FloatFormatter.Set(Conditions.PressureMin, "0.##"),
            FloatFormatter.Set(Conditions.PressureMax, "0.##"));
          MessageBox.Show(str, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          return;
        }
        // Humidity has only an upper limit here, so no lower bound is checked in this method.
        if (values.Humidity > Conditions.HumidityMax)
        {
          str = String.Format("Значение влажности выходит за разрешенный диапазон \"не более {0}\"",
            FloatFormatter.Set(Conditions.HumidityMax, "0.##"));
          MessageBox.Show(str, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          return;
        }

        // The allowed range is symmetric around zero: with RCorrectionDelta 0.5, both -0.5 and 0.5
        // pass while 0.6 fails.
        if (values.RCorrection < -Conditions.RCorrectionDelta || values.RCorrection > Conditions.RCorrectionDelta)
        {
          // The limits are formatted with "0.###", the same pattern SetValues uses for this field,
          // while the other three fields use "0.##".
          str = String.Format("Значение поправки сопротивления выходит за разрешенный диапазон \"{0}...{1}\"",
            FloatFormatter.Set(-Conditions.RCorrectionDelta, "0.###"),
            FloatFormatter.Set(Conditions.RCorrectionDelta, "0.###"));
          MessageBox.Show(str, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          return;
        }

        m_conditions.CopyFrom(values);
        // Setting DialogResult closes a dialog shown with ShowDialog, so the caller reads the
        // result only after CopyFrom has run.
        DialogResult = DialogResult.OK;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }
    }
    private void SetValues()
    {
      try
      {
        editTemperature.Text = FloatFormatter.Set(m_conditions.Temperatute, "0.##");
        editPressure.Text = FloatFormatter.Set(m_conditions.Pressure, "0.##");
        editHumidity.Text = FloatFormatter.Set(m_conditions.Humidity, "0.##");
        editRCorrection.Text = FloatFormatter.Set(m_conditions.RCorrection, "0.###");
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Исключение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      }
    }
    private void Form_Conditions_KeyDown(object sender, KeyEventArgs e)
    {
      // Escape ends the dialog the same way the Cancel button does, without copying anything into
      // m_conditions.
      if (e.KeyCode == Keys.Escape)
      {
        DialogResult = DialogResult.Cancel;
      }
    }
  }
}
