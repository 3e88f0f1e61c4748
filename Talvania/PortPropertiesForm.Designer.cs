namespace Talvania
{
	partial class PortPropertiesForm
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
			this.m_comboBoxPortName = new System.Windows.Forms.ComboBox();
			this.m_comboBoxBaudRate = new System.Windows.Forms.ComboBox();
			this.m_buttorOk = new System.Windows.Forms.Button();
			this.m_buttonCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.m_numericUpDownSlaveAddr = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownSlaveAddr)).BeginInit();
			this.SuspendLayout();
			// 
			// m_comboBoxPortName
			// 
			this.m_comboBoxPortName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboBoxPortName.FormattingEnabled = true;
			this.m_comboBoxPortName.Location = new System.Drawing.Point(107, 14);
			this.m_comboBoxPortName.Name = "m_comboBoxPortName";
			this.m_comboBoxPortName.Size = new System.Drawing.Size(109, 21);
			this.m_comboBoxPortName.TabIndex = 0;
			// 
			// m_comboBoxBaudRate
			// 
			this.m_comboBoxBaudRate.AutoCompleteCustomSource.AddRange(new string[] {
				"2400",
				"4800",
				"9600",
				"19200",
				"38400",
				"57600",
				"115200"});
			this.m_comboBoxBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_comboBoxBaudRate.FormattingEnabled = true;
			this.m_comboBoxBaudRate.Location = new System.Drawing.Point(107, 49);
			this.m_comboBoxBaudRate.Name = "m_comboBoxBaudRate";
			this.m_comboBoxBaudRate.Size = new System.Drawing.Size(109, 21);
			this.m_comboBoxBaudRate.TabIndex = 1;
			// 
			// m_buttorOk
			// 
			this.m_buttorOk.Location = new System.Drawing.Point(249, 14);
			this.m_buttorOk.Name = "m_buttorOk";
			this.m_buttorOk.Size = new System.Drawing.Size(94, 23);
			this.m_buttorOk.TabIndex = 2;
			this.m_buttorOk.Text = "Принять";
			this.m_buttorOk.UseVisualStyleBackColor = true;
			// 
			// m_buttonCancel
			// 
			this.m_buttonCancel.Location = new System.Drawing.Point(249, 43);
			this.m_buttonCancel.Name = "m_buttonCancel";
			this.m_buttonCancel.Size = new System.Drawing.Size(94, 23);
			this.m_buttonCancel.TabIndex = 3;
			this.m_buttonCancel.Text = "Отмена";
			this.m_buttonCancel.UseVisualStyleBackColor = true;
			this.m_buttonCancel.Click += new System.EventHandler(this.m_buttonCancel_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(67, 17);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Порт";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(3, 51);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Скорость обмена";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(61, 85);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(38, 13);
			this.label3.TabIndex = 6;
			this.label3.Text = "Адрес";
			// 
			// m_numericUpDownSlaveAddr
			// 
			this.m_numericUpDownSlaveAddr.Location = new System.Drawing.Point(107, 84);
			this.m_numericUpDownSlaveAddr.Maximum = new decimal(new int[] {
				255,
				0,
				0,
				0});
			this.m_numericUpDownSlaveAddr.Minimum = new decimal(new int[] {
				1,
				0,
				0,
				0});
			this.m_numericUpDownSlaveAddr.Name = "m_numericUpDownSlaveAddr";
			this.m_numericUpDownSlaveAddr.Size = new System.Drawing.Size(109, 20);
			this.m_numericUpDownSlaveAddr.TabIndex = 7;
			this.m_numericUpDownSlaveAddr.Value = new decimal(new int[] {
				1,
				0,
				0,
				0});
			// 
			// PortPropertiesForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(354, 123);
			this.Controls.Add(this.m_numericUpDownSlaveAddr);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_buttonCancel);
			this.Controls.Add(this.m_buttorOk);
			this.Controls.Add(this.m_comboBoxBaudRate);
			this.Controls.Add(this.m_comboBoxPortName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PortPropertiesForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Настройка связи";
			((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownSlaveAddr)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public System.Windows.Forms.ComboBox m_comboBoxPortName;
		private System.Windows.Forms.Button m_buttonCancel;
		public System.Windows.Forms.Button m_buttorOk;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		public System.Windows.Forms.ComboBox m_comboBoxBaudRate;
		private System.Windows.Forms.Label label3;
		public System.Windows.Forms.NumericUpDown m_numericUpDownSlaveAddr;
	}
}
