namespace Talvania
{
    partial class ParameterSetGUIForm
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
            this.m_ButtonCancel = new System.Windows.Forms.Button();
            this.m_ButtonOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_ButtonCancel
            // 
            this.m_ButtonCancel.Location = new System.Drawing.Point(307, 42);
            this.m_ButtonCancel.Name = "m_ButtonCancel";
            this.m_ButtonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_ButtonCancel.TabIndex = 13;
            this.m_ButtonCancel.Text = "Отмена";
            this.m_ButtonCancel.UseVisualStyleBackColor = true;
            this.m_ButtonCancel.Click += new System.EventHandler(this.m_ButtonCancel_Click);
            // 
            // m_ButtonOk
            // 
            this.m_ButtonOk.Location = new System.Drawing.Point(307, 10);
            this.m_ButtonOk.Name = "m_ButtonOk";
            this.m_ButtonOk.Size = new System.Drawing.Size(75, 23);
            this.m_ButtonOk.TabIndex = 12;
            this.m_ButtonOk.Text = "Применить";
            this.m_ButtonOk.UseVisualStyleBackColor = true;
            this.m_ButtonOk.Click += new System.EventHandler(this.m_ButtonOk_Click);
            // 
            // ParameterSetGUIForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(394, 176);
            this.Controls.Add(this.m_ButtonCancel);
            this.Controls.Add(this.m_ButtonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParameterSetGUIForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.ParameterSetGUIForm_Shown);
            this.ResumeLayout(false);
        }

        #endregion

        protected System.Windows.Forms.Button m_ButtonOk;
        protected System.Windows.Forms.Button m_ButtonCancel;
    }
}
