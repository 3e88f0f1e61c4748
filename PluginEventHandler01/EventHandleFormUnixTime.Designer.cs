namespace PluginEventHandler01
{
    partial class EventHandleFormUnixTime
    {
        #region m_dataGridView
        private System.Windows.Forms.DataGridView m_dataGridView;
        #endregion
        #region groupBox1
        private System.Windows.Forms.GroupBox groupBox1;
        #endregion
        #region button1
        private System.Windows.Forms.Button m_buttonFrmFile;
        #endregion
        #region
        private System.Windows.Forms.Button m_buttonFrmDevice;
        #endregion
        #region
        private System.Windows.Forms.Button m_buttonCancel;
        #endregion
        #region
        private System.Windows.Forms.ProgressBar m_progressBar;
        #endregion
        #region
        private System.Windows.Forms.Button m_buttonSaveFile;
        #endregion
        #region
        private System.Windows.Forms.BindingSource m_EventDataTableBindingSource;
        #endregion
        #region
        private EventDataSet eventDataSet;
        #endregion
        #region
        private System.Windows.Forms.DataGridViewTextBoxColumn датаИВремяDataGridViewTextBoxColumn;
        #endregion
        #region
        private System.Windows.Forms.DataGridViewTextBoxColumn причинаDataGridViewTextBoxColumn;
        #endregion
        #region
        private System.Windows.Forms.DataGridViewTextBoxColumn токКзDataGridViewTextBoxColumn;
        #endregion
        #region
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_dataGridView = new System.Windows.Forms.DataGridView();
            this.датаИВремяDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.причинаDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.токКзDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_EventDataTableBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.eventDataSet = new PluginEventHandler01.EventDataSet();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_buttonFrmFile = new System.Windows.Forms.Button();
            this.m_buttonFrmDevice = new System.Windows.Forms.Button();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_buttonSaveFile = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.m_dataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_EventDataTableBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eventDataSet)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_dataGridView
            // 
            this.m_dataGridView.AllowUserToAddRows = false;
            this.m_dataGridView.AllowUserToDeleteRows = false;
            this.m_dataGridView.AllowUserToResizeColumns = false;
            this.m_dataGridView.AllowUserToResizeRows = false;
            this.m_dataGridView.AutoGenerateColumns = false;
            this.m_dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.датаИВремяDataGridViewTextBoxColumn,
            this.причинаDataGridViewTextBoxColumn,
            this.токКзDataGridViewTextBoxColumn});
            this.m_dataGridView.DataSource = this.m_EventDataTableBindingSource;
            this.m_dataGridView.Location = new System.Drawing.Point(12, 22);
            this.m_dataGridView.MultiSelect = false;
            this.m_dataGridView.Name = "m_dataGridView";
            this.m_dataGridView.ReadOnly = true;
            this.m_dataGridView.RowHeadersVisible = false;
            this.m_dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_dataGridView.Size = new System.Drawing.Size(510, 405);
            this.m_dataGridView.TabIndex = 0;
            // 
            // датаИВремяDataGridViewTextBoxColumn
            // 
            this.датаИВремяDataGridViewTextBoxColumn.DataPropertyName = "Дата и время";
            this.датаИВремяDataGridViewTextBoxColumn.HeaderText = "Дата и время";
            this.датаИВремяDataGridViewTextBoxColumn.Name = "датаИВремяDataGridViewTextBoxColumn";
            this.датаИВремяDataGridViewTextBoxColumn.ReadOnly = true;
            this.датаИВремяDataGridViewTextBoxColumn.Width = 240;
            // 
            // причинаDataGridViewTextBoxColumn
            // 
            this.причинаDataGridViewTextBoxColumn.DataPropertyName = "Причина";
            this.причинаDataGridViewTextBoxColumn.HeaderText = "Причина";
            this.причинаDataGridViewTextBoxColumn.Name = "причинаDataGridViewTextBoxColumn";
            this.причинаDataGridViewTextBoxColumn.ReadOnly = true;
            this.причинаDataGridViewTextBoxColumn.Width = 150;
            // 
            // токКзDataGridViewTextBoxColumn
            // 
            this.токКзDataGridViewTextBoxColumn.DataPropertyName = "Ток к.з.";
            this.токКзDataGridViewTextBoxColumn.HeaderText = "Ток к.з.";
            this.токКзDataGridViewTextBoxColumn.Name = "токКзDataGridViewTextBoxColumn";
            this.токКзDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // m_EventDataTableBindingSource
            // 
            this.m_EventDataTableBindingSource.DataMember = "EventDataTable";
            this.m_EventDataTableBindingSource.DataSource = this.eventDataSet;
            // 
            // eventDataSet
            // 
            this.eventDataSet.DataSetName = "EventDataSet";
            this.eventDataSet.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_buttonFrmFile);
            this.groupBox1.Controls.Add(this.m_buttonFrmDevice);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.groupBox1.Location = new System.Drawing.Point(12, 433);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(235, 58);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Прочитать";
            // 
            // m_buttonFrmFile
            // 
            this.m_buttonFrmFile.Location = new System.Drawing.Point(123, 19);
            this.m_buttonFrmFile.Name = "m_buttonFrmFile";
            this.m_buttonFrmFile.Size = new System.Drawing.Size(93, 23);
            this.m_buttonFrmFile.TabIndex = 3;
            this.m_buttonFrmFile.Text = "из файла";
            this.m_buttonFrmFile.UseVisualStyleBackColor = true;
            this.m_buttonFrmFile.Click += new System.EventHandler(this.m_buttonFrmFile_Click);
            // 
            // m_buttonFrmDevice
            // 
            this.m_buttonFrmDevice.Location = new System.Drawing.Point(6, 19);
            this.m_buttonFrmDevice.Name = "m_buttonFrmDevice";
            this.m_buttonFrmDevice.Size = new System.Drawing.Size(93, 23);
            this.m_buttonFrmDevice.TabIndex = 2;
            this.m_buttonFrmDevice.Text = "из устройства";
            this.m_buttonFrmDevice.UseVisualStyleBackColor = true;
            this.m_buttonFrmDevice.Click += new System.EventHandler(this.m_buttonFrmDevice_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Location = new System.Drawing.Point(429, 452);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(93, 23);
            this.m_buttonCancel.TabIndex = 4;
            this.m_buttonCancel.Text = "Отмена";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            this.m_buttonCancel.Click += new System.EventHandler(this.m_buttonCancel_Click);
            // 
            // m_progressBar
            // 
            this.m_progressBar.Location = new System.Drawing.Point(12, 497);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(510, 14);
            this.m_progressBar.TabIndex = 5;
            // 
            // m_buttonSaveFile
            // 
            this.m_buttonSaveFile.Location = new System.Drawing.Point(265, 452);
            this.m_buttonSaveFile.Name = "m_buttonSaveFile";
            this.m_buttonSaveFile.Size = new System.Drawing.Size(93, 23);
            this.m_buttonSaveFile.TabIndex = 6;
            this.m_buttonSaveFile.Text = "Сохранить";
            this.m_buttonSaveFile.UseVisualStyleBackColor = true;
            this.m_buttonSaveFile.Click += new System.EventHandler(this.m_buttonSaveFile_Click);
            // 
            // EventHandleForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(534, 519);
            this.Controls.Add(this.m_buttonSaveFile);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.m_dataGridView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventHandleForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Окно событий";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EventHandleForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.m_dataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_EventDataTableBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eventDataSet)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
    #endregion
}
