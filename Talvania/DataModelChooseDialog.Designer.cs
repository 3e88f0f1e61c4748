namespace Talvania
{
    partial class DataModelChooseDialog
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
            this.m_buttonOk = new System.Windows.Forms.Button();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.m_DataModelsListView = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // m_buttonOk
            // 
            this.m_buttonOk.Location = new System.Drawing.Point(155, 232);
            this.m_buttonOk.Name = "m_buttonOk";
            this.m_buttonOk.Size = new System.Drawing.Size(90, 25);
            this.m_buttonOk.TabIndex = 1;
            this.m_buttonOk.Text = "Выбрать";
            this.m_buttonOk.UseVisualStyleBackColor = true;
            this.m_buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Location = new System.Drawing.Point(251, 232);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(90, 25);
            this.m_buttonCancel.TabIndex = 2;
            this.m_buttonCancel.Text = "Отмена";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            this.m_buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // m_DataModelsListView
            // 
            this.m_DataModelsListView.Location = new System.Drawing.Point(12, 38);
            this.m_DataModelsListView.MultiSelect = false;
            this.m_DataModelsListView.Name = "m_DataModelsListView";
            this.m_DataModelsListView.Size = new System.Drawing.Size(329, 174);
            this.m_DataModelsListView.TabIndex = 0;
            this.m_DataModelsListView.UseCompatibleStateImageBehavior = false;
            // 
            // DataModelChooseDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(353, 266);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOk);
            this.Controls.Add(this.m_DataModelsListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "DataModelChooseDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Выберите устройство";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ListView m_DataModelsListView;
        private System.Windows.Forms.Button m_buttonOk;
        private System.Windows.Forms.Button m_buttonCancel;
    }
}
