/*
 * Builds a fixed-size dialog that contains a read-only grid with five columns, two buttons that
 * start disabled, and a progress bar. It also declares two plain structs that hold per-channel
 * fields. The form attaches no event handlers, so outside code must enable the buttons, fill the
 * grid and advance the progress bar through the public controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PluginRecReader14x
{
    public class RecReaderForm : Form
    {
        #region [Components]
        /// <summary>
        /// Public so that outside code can add rows; users cannot add, delete, resize or edit rows.
        /// </summary>
        public DataGridView m_dataGridView;
        public Button m_buttonReadRec;
        public ProgressBar m_progressBar;
        public Button m_buttonCancel;
        private DataGridViewTextBoxColumn col_RecIndex;
        private DataGridViewTextBoxColumn col_RecDateAndTime;
        private DataGridViewTextBoxColumn col_DateTimeFinishRec;
        private DataGridViewTextBoxColumn col_TrigTimeColumn;
        private DataGridViewTextBoxColumn col_RecActivator;
        #endregion

        private System.ComponentModel.IContainer components = null;

        public RecReaderForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the designer container only when disposing explicitly, then lets the base form
        /// release its own resources.
        /// </summary>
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
            this.m_dataGridView = new System.Windows.Forms.DataGridView();
            this.m_buttonReadRec = new System.Windows.Forms.Button();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.col_RecIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_RecDateAndTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_DateTimeFinishRec = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_TrigTimeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_RecActivator = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.m_dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // m_dataGridView
            // 
            this.m_dataGridView.AllowUserToAddRows = false;
            this.m_dataGridView.AllowUserToDeleteRows = false;
            this.m_dataGridView.AllowUserToResizeColumns = false;
            this.m_dataGridView.AllowUserToResizeRows = false;
            this.m_dataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.m_dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col_RecIndex,
            this.col_RecDateAndTime,
            this.col_DateTimeFinishRec,
            this.col_TrigTimeColumn,
            this.col_RecActivator});
            this.m_dataGridView.Location = new System.Drawing.Point(13, 12);
            this.m_dataGridView.MultiSelect = false;
            this.m_dataGridView.Name = "m_dataGridView";
            this.m_dataGridView.ReadOnly = true;
            this.m_dataGridView.RowHeadersVisible = false;
            this.m_dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_dataGridView.Size = new System.Drawing.Size(653, 329);
            this.m_dataGridView.StandardTab = true;
            this.m_dataGridView.TabIndex = 2;
            // 
            // m_buttonReadRec
            // 
            this.m_buttonReadRec.Enabled = false;
            this.m_buttonReadRec.Location = new System.Drawing.Point(679, 12);
            this.m_buttonReadRec.Name = "m_buttonReadRec";
            this.m_buttonReadRec.Size = new System.Drawing.Size(127, 36);
            this.m_buttonReadRec.TabIndex = 1;
            this.m_buttonReadRec.Text = "Загрузить";
            this.m_buttonReadRec.UseVisualStyleBackColor = true;
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Enabled = false;
            this.m_buttonCancel.Location = new System.Drawing.Point(679, 85);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(127, 36);
            this.m_buttonCancel.TabIndex = 0;
            this.m_buttonCancel.Text = "Прервать";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_progressBar
            // 
            this.m_progressBar.Location = new System.Drawing.Point(12, 347);
            this.m_progressBar.Maximum = 511;
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(654, 13);
            this.m_progressBar.TabIndex = 3;
            // 
            // col_RecIndex
            // 
            this.col_RecIndex.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.col_RecIndex.HeaderText = "№ п/п";
            this.col_RecIndex.Name = "col_RecIndex";
            this.col_RecIndex.ReadOnly = true;
            this.col_RecIndex.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.col_RecIndex.Width = 42;
            // 
            // col_RecDateAndTime
            // 
            this.col_RecDateAndTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.col_RecDateAndTime.HeaderText = "Дата и время начала записи";
            this.col_RecDateAndTime.Name = "col_RecDateAndTime";
            this.col_RecDateAndTime.ReadOnly = true;
            this.col_RecDateAndTime.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.col_RecDateAndTime.Width = 110;
            // 
            // col_DateTimeFinishRec
            // 
            this.col_DateTimeFinishRec.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.col_DateTimeFinishRec.HeaderText = "Дата и время окончания записи";
            this.col_DateTimeFinishRec.Name = "col_DateTimeFinishRec";
            this.col_DateTimeFinishRec.ReadOnly = true;
            this.col_DateTimeFinishRec.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.col_DateTimeFinishRec.Width = 126;
            // 
            // col_TrigTimeColumn
            // 
            this.col_TrigTimeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.col_TrigTimeColumn.HeaderText = "Дата и время активации записи";
            this.col_TrigTimeColumn.Name = "col_TrigTimeColumn";
            this.col_TrigTimeColumn.ReadOnly = true;
            this.col_TrigTimeColumn.Width = 145;
            // 
            // col_RecActivator
            // 
            this.col_RecActivator.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.col_RecActivator.HeaderText = "Причина пуска";
            this.col_RecActivator.Name = "col_RecActivator";
            this.col_RecActivator.ReadOnly = true;
            this.col_RecActivator.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.col_RecActivator.Width = 77;
            // 
            // RecReaderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(818, 368);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonReadRec);
            this.Controls.Add(this.m_dataGridView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecReaderForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Чтение сохраненных осциллограмм";
            ((System.ComponentModel.ISupportInitialize)(this.m_dataGridView)).EndInit();
            this.ResumeLayout(false);

        }
    }

    /// <summary>
    /// Value type, so every assignment or pass copies all fields.
    /// </summary>
    public struct AnalogChannel
    {
        public int Index;
        public string ID_ASCII;
        public string Phase_ASCII;
        public string Component_ASCII;
        public string Unit_ASCII;
        public int    ByteIndex;
        public float  AFacktor;
        public ushort KkkkFactorAddr;
        public ushort BFacktor;
        public ushort KCFactorAddr;
        public string skew;
        public string min;
        public string max;
        public string ID_Unicode;
        public string Unit_Unicode;
        public string IDSlope_Unicode;
    }

    /// <summary>
    /// Value type, so every assignment or pass copies all fields.
    /// </summary>
    public struct BinarChannel
    {
        public int Index;
        public string ID_ASCII;
        public string NormalState;
        public int ByteIndex;
        public int BitIndex;
        public string ID_Unicode;
    }
}
