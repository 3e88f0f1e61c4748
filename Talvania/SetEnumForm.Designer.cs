namespace Talvania
{
    partial class SetEnumForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.m_TextBoxCurValue = new System.Windows.Forms.TextBox();
            this.m_ComboBox = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.TabIndex = 17;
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
            this.m_TextBoxCurValue.TabIndex = 16;
            // 
            // m_ComboBox
            // 
            this.m_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ComboBox.FormattingEnabled = true;
            this.m_ComboBox.Location = new System.Drawing.Point(142, 44);
            this.m_ComboBox.Name = "m_ComboBox";
            this.m_ComboBox.Size = new System.Drawing.Size(150, 21);
            this.m_ComboBox.TabIndex = 18;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 47);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(87, 13);
            this.label5.TabIndex = 24;
            this.label5.Text = "новое значение";
            // 
            // SetEnumForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(394, 86);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.m_ComboBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_TextBoxCurValue);
            this.Name = "SetEnumForm";
            this.ShowInTaskbar = false;
            this.Controls.SetChildIndex(this.m_TextBoxCurValue, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.m_ComboBox, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_TextBoxCurValue;
        private System.Windows.Forms.ComboBox m_ComboBox;
        private System.Windows.Forms.Label label5;
    }
}
