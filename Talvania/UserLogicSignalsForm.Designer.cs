namespace Talvania
{
    partial class UserLogicSignalsForm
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
            this.SigListBox = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SigFromFileButton = new System.Windows.Forms.Button();
            this.SigFromDevButton = new System.Windows.Forms.Button();
            this.ApplyButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // SigListBox
            // 
            this.SigListBox.FormattingEnabled = true;
            this.SigListBox.Location = new System.Drawing.Point(32, 41);
            this.SigListBox.Name = "SigListBox";
            this.SigListBox.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.SigListBox.Size = new System.Drawing.Size(205, 472);
            this.SigListBox.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(216, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Определяемые пользователем сигналы:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(256, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(108, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Загрузить сигналы:";
            // 
            // SigFromFileButton
            // 
            this.SigFromFileButton.Location = new System.Drawing.Point(257, 88);
            this.SigFromFileButton.Name = "SigFromFileButton";
            this.SigFromFileButton.Size = new System.Drawing.Size(118, 23);
            this.SigFromFileButton.TabIndex = 3;
            this.SigFromFileButton.Text = "Из файла логики";
            this.SigFromFileButton.UseVisualStyleBackColor = true;
            this.SigFromFileButton.Click += new System.EventHandler(this.SigFromFileButton_Click);
            // 
            // SigFromDevButton
            // 
            this.SigFromDevButton.Location = new System.Drawing.Point(257, 135);
            this.SigFromDevButton.Name = "SigFromDevButton";
            this.SigFromDevButton.Size = new System.Drawing.Size(118, 23);
            this.SigFromDevButton.TabIndex = 4;
            this.SigFromDevButton.Text = "Из устройства";
            this.SigFromDevButton.UseVisualStyleBackColor = true;
            this.SigFromDevButton.Click += new System.EventHandler(this.SigFromDevButton_Click);
            // 
            // ApplyButton
            // 
            this.ApplyButton.Location = new System.Drawing.Point(257, 399);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new System.Drawing.Size(118, 23);
            this.ApplyButton.TabIndex = 5;
            this.ApplyButton.Text = "Применить";
            this.ApplyButton.UseVisualStyleBackColor = true;
            this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.Location = new System.Drawing.Point(257, 456);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(118, 23);
            this.CancelButton.TabIndex = 6;
            this.CancelButton.Text = "Отмена";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // UserLogicSignalsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(407, 540);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.ApplyButton);
            this.Controls.Add(this.SigFromDevButton);
            this.Controls.Add(this.SigFromFileButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.SigListBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserLogicSignalsForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Пользовательская логика";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.UserLogicSignalsForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ListBox SigListBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button SigFromFileButton;
        private System.Windows.Forms.Button SigFromDevButton;
        private System.Windows.Forms.Button ApplyButton;
        private new System.Windows.Forms.Button CancelButton;
    }
}
