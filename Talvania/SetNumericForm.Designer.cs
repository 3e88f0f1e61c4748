namespace Talvania
{
    partial class SetNumericForm
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.label5 = new System.Windows.Forms.Label();
            this.m_NumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.m_TextBoxStepValue = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_TextBoxMaxValue = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_TextBoxMinValue = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_TextBoxCurValue = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_NumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 143);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(87, 13);
            this.label5.TabIndex = 23;
            this.label5.Text = "новое значение";
            // 
            // m_NumericUpDown
            // 
            this.m_NumericUpDown.Location = new System.Drawing.Point(142, 144);
            this.m_NumericUpDown.Name = "m_NumericUpDown";
            this.m_NumericUpDown.Size = new System.Drawing.Size(150, 20);
            this.m_NumericUpDown.TabIndex = 22;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 111);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 13);
            this.label4.TabIndex = 21;
            this.label4.Text = "шаг";
            // 
            // m_TextBoxStepValue
            // 
            this.m_TextBoxStepValue.BackColor = System.Drawing.SystemColors.Window;
            this.m_TextBoxStepValue.Enabled = false;
            this.m_TextBoxStepValue.ForeColor = System.Drawing.SystemColors.InfoText;
            this.m_TextBoxStepValue.Location = new System.Drawing.Point(142, 111);
            this.m_TextBoxStepValue.Name = "m_TextBoxStepValue";
            this.m_TextBoxStepValue.Size = new System.Drawing.Size(150, 20);
            this.m_TextBoxStepValue.TabIndex = 20;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 79);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(83, 13);
            this.label3.TabIndex = 19;
            this.label3.Text = "максимальное";
            // 
            // m_TextBoxMaxValue
            // 
            this.m_TextBoxMaxValue.BackColor = System.Drawing.SystemColors.Window;
            this.m_TextBoxMaxValue.Enabled = false;
            this.m_TextBoxMaxValue.ForeColor = System.Drawing.SystemColors.InfoText;
            this.m_TextBoxMaxValue.Location = new System.Drawing.Point(142, 78);
            this.m_TextBoxMaxValue.Name = "m_TextBoxMaxValue";
            this.m_TextBoxMaxValue.Size = new System.Drawing.Size(150, 20);
            this.m_TextBoxMaxValue.TabIndex = 18;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 47);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "минимальное";
            // 
            // m_TextBoxMinValue
            // 
            this.m_TextBoxMinValue.BackColor = System.Drawing.SystemColors.Window;
            this.m_TextBoxMinValue.Enabled = false;
            this.m_TextBoxMinValue.ForeColor = System.Drawing.SystemColors.InfoText;
            this.m_TextBoxMinValue.Location = new System.Drawing.Point(142, 45);
            this.m_TextBoxMinValue.Name = "m_TextBoxMinValue";
            this.m_TextBoxMinValue.Size = new System.Drawing.Size(150, 20);
            this.m_TextBoxMinValue.TabIndex = 16;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "текущее значение";
            // 
            // m_TextBoxCurValue
            // 
            this.m_TextBoxCurValue.BackColor = System.Drawing.SystemColors.Window;
            this.m_TextBoxCurValue.Enabled = false;
            this.m_TextBoxCurValue.ForeColor = System.Drawing.SystemColors.InfoText;
            this.m_TextBoxCurValue.Location = new System.Drawing.Point(142, 12);
            this.m_TextBoxCurValue.Name = "m_TextBoxCurValue";
            this.m_TextBoxCurValue.Size = new System.Drawing.Size(150, 20);
            this.m_TextBoxCurValue.TabIndex = 14;
            // 
            // SetNumericForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(394, 176);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.m_NumericUpDown);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_TextBoxStepValue);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_TextBoxMaxValue);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_TextBoxMinValue);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_TextBoxCurValue);
            this.Name = "SetNumericForm";
            this.ShowInTaskbar = false;
            this.Controls.SetChildIndex(this.m_TextBoxCurValue, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.m_TextBoxMinValue, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.m_TextBoxMaxValue, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.m_TextBoxStepValue, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.m_NumericUpDown, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_NumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown m_NumericUpDown;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox m_TextBoxStepValue;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_TextBoxMaxValue;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox m_TextBoxMinValue;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_TextBoxCurValue;

    }
}
