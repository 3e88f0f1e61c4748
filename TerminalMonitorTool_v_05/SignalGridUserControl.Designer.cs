namespace TerminalMonitorTool_v_05 
{
    partial class SignalGrid 
    {
        /// <summary> 
        /// Обязательная переменная конструктора.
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

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Метод необходим для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_DataGridView = new System.Windows.Forms.DataGridView();
            this.SignalDefinition = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SignalStatus = new System.Windows.Forms.DataGridViewImageColumn();
            ((System.ComponentModel.ISupportInitialize)(this.m_DataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // m_DataGridView
            // 
            this.m_DataGridView.AllowUserToAddRows = false;
            this.m_DataGridView.AllowUserToDeleteRows = false;
            this.m_DataGridView.AllowUserToResizeColumns = false;
            this.m_DataGridView.AllowUserToResizeRows = false;
            this.m_DataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.m_DataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_DataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SignalDefinition,
            this.SignalStatus});
            this.m_DataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_DataGridView.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.m_DataGridView.Location = new System.Drawing.Point(0, 0);
            this.m_DataGridView.MultiSelect = false;
            this.m_DataGridView.Name = "m_DataGridView";
            this.m_DataGridView.ReadOnly = true;
            this.m_DataGridView.RowHeadersVisible = false;
            this.m_DataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.m_DataGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_DataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_DataGridView.Size = new System.Drawing.Size(374, 279);
            this.m_DataGridView.TabIndex = 0;
            // 
            // SignalDefinition
            // 
            this.SignalDefinition.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.SignalDefinition.FillWeight = 164.467F;
            this.SignalDefinition.HeaderText = "Сигнал";
            this.SignalDefinition.Name = "SignalDefinition";
            this.SignalDefinition.ReadOnly = true;
            this.SignalDefinition.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // SignalStatus
            // 
            this.SignalStatus.FillWeight = 35.53299F;
            this.SignalStatus.HeaderText = "Состояние";
            this.SignalStatus.Name = "SignalStatus";
            this.SignalStatus.ReadOnly = true;
            // 
            // SignalGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_DataGridView);
            this.Name = "SignalGrid";
            this.Size = new System.Drawing.Size(374, 279);
            ((System.ComponentModel.ISupportInitialize)(this.m_DataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.DataGridView m_DataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn SignalDefinition;
        private System.Windows.Forms.DataGridViewImageColumn SignalStatus;


    }
}
