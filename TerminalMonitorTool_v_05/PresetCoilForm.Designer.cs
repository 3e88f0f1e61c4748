namespace TerminalMonitorTool_v_05
{
    partial class PresetCoilForm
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
            this.comboBox_Coils = new System.Windows.Forms.ComboBox();
            this.button_Activate = new System.Windows.Forms.Button();
            this.buttonDeactivate = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // comboBox_Coils
            // 
            this.comboBox_Coils.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Coils.FormattingEnabled = true;
            this.comboBox_Coils.Location = new System.Drawing.Point(26, 32);
            this.comboBox_Coils.Name = "comboBox_Coils";
            this.comboBox_Coils.Size = new System.Drawing.Size(121, 21);
            this.comboBox_Coils.TabIndex = 0;
            // 
            // button_Activate
            // 
            this.button_Activate.Location = new System.Drawing.Point(169, 32);
            this.button_Activate.Name = "button_Activate";
            this.button_Activate.Size = new System.Drawing.Size(87, 23);
            this.button_Activate.TabIndex = 1;
            this.button_Activate.Text = "Включить";
            this.button_Activate.UseVisualStyleBackColor = true;
            this.button_Activate.Click += new System.EventHandler(this.button_Activate_Click);
            // 
            // buttonDeactivate
            // 
            this.buttonDeactivate.Location = new System.Drawing.Point(169, 76);
            this.buttonDeactivate.Name = "buttonDeactivate";
            this.buttonDeactivate.Size = new System.Drawing.Size(87, 23);
            this.buttonDeactivate.TabIndex = 2;
            this.buttonDeactivate.Text = "Отключить";
            this.buttonDeactivate.UseVisualStyleBackColor = true;
            this.buttonDeactivate.Click += new System.EventHandler(this.buttonDeactivate_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(44, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Выходное реле";
            // 
            // PresetCoilForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(294, 148);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonDeactivate);
            this.Controls.Add(this.button_Activate);
            this.Controls.Add(this.comboBox_Coils);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "PresetCoilForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Управление выходными реле";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox comboBox_Coils;
        private System.Windows.Forms.Button button_Activate;
        private System.Windows.Forms.Button buttonDeactivate;
        private System.Windows.Forms.Label label1;
    }
}
