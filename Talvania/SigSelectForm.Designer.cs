namespace Talvania
{
    partial class SigSelectForm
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
            this.m_SigGroupListBox = new System.Windows.Forms.ListBox();
            this.m_SignalListBox = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_ButtonOk
            // 
            this.m_ButtonOk.Location = new System.Drawing.Point(388, 27);
            // 
            // m_ButtonCancel
            // 
            this.m_ButtonCancel.Location = new System.Drawing.Point(388, 66);
            // 
            // m_SigGroupListBox
            // 
            this.m_SigGroupListBox.FormattingEnabled = true;
            this.m_SigGroupListBox.Location = new System.Drawing.Point(24, 27);
            this.m_SigGroupListBox.Name = "m_SigGroupListBox";
            this.m_SigGroupListBox.Size = new System.Drawing.Size(130, 277);
            this.m_SigGroupListBox.TabIndex = 14;
            this.m_SigGroupListBox.SelectedIndexChanged += new System.EventHandler(this.m_SigGroupListBox_SelectedIndexChanged);
            this.m_SigGroupListBox.Click += new System.EventHandler(this.m_SigGroupListBox_Click);
            // 
            // m_SignalListBox
            // 
            this.m_SignalListBox.FormattingEnabled = true;
            this.m_SignalListBox.Location = new System.Drawing.Point(160, 27);
            this.m_SignalListBox.Name = "m_SignalListBox";
            this.m_SignalListBox.ScrollAlwaysVisible = true;
            this.m_SignalListBox.Size = new System.Drawing.Size(193, 277);
            this.m_SignalListBox.TabIndex = 15;
            this.m_SignalListBox.Click += new System.EventHandler(this.m_SignalListBox_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(21, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(95, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "Группа сигналов:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(160, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "Сигналы:";
            // 
            // SigSelectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(489, 332);
            
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_SigGroupListBox);
            this.Controls.Add(this.m_SignalListBox);
            this.Name = "SigSelectForm";
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.Controls.SetChildIndex(this.m_ButtonOk,0);
            this.Controls.SetChildIndex(this.m_ButtonCancel, 0);
            this.Controls.SetChildIndex(this.m_SignalListBox, 0);
            this.Controls.SetChildIndex(this.m_SigGroupListBox, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox m_SigGroupListBox;
        private System.Windows.Forms.ListBox m_SignalListBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;

    }
}
