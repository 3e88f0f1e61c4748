/*
 * Shows a device's event log in a read-only grid. The log is read over Modbus on a background
 * worker, or loaded from an .evt XML file, and it can be saved back to one. The host calls
 * StartPlugin with the bus core, the slave address and an XML setup node. That node gives the
 * register addresses, the log size, the record length and a key table that maps each record's
 * event byte to its text, unit, weight and scale-register address. DoWork selects each log index,
 * reads the record, decodes it and adds a row, while ProgressChanged and WorkerCompleted update
 * the UI on its behalf.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using ModbusCoreNS;
using DDBInterface;
using System.ComponentModel;

namespace PluginEventHandler_v_123_124
{
    public class EventHandleForm : Form, IPlugInUserActivator
    {
        private DataGridView m_dataGridView;
        private GroupBox groupBox1;
        private Button m_buttonFrmFile;
        private Button m_buttonFrmDevice;
        private Button m_buttonCancel;
        private ProgressBar m_progressBar;
        private Button m_buttonSaveFile;
        private BindingSource m_EventDataTableBindingSource;
        private EventDataSet eventDataSet;
        private DataGridViewTextBoxColumn токКзDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn датаИВремяDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn причинаDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn аварПарамDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn маскаДискрВходовDataGridViewTextBoxColumn;
        private XmlNode m_HandlerXMLPropertyTable;
        private byte m_SlaveAddress;
        private ModbusCore m_ModbusCore;
        /// <summary>
        /// Set by GetCaliberFactor for each record just before GetIKZ reads it, so it only holds a
        /// value meaningful for the record being decoded.
        /// </summary>
        private float m_CaliberFactor;
        /// <summary>
        /// The table the worker fills and Save/Open read and write; the grid is bound to it only
        /// after a finished read or a file load, while InitializeComponent binds the grid to the
        /// separate designer eventDataSet.
        /// </summary>
        private EventDataSet m_EventDataSet;
        private BackgroundWorker m_backGroundWorker;
        /// <summary>
        /// Written by Cancel and Form_Closing on the UI thread and reset by DoWork at its start;
        /// WorkerCompleted reads it to decide whether to report errors and rebind the grid.
        /// </summary>
        private bool m_ProcessCanceled;
        /// <summary>
        /// Counts records visited, skipped ones included, and is read directly by ProgressChanged
        /// instead of the value passed to ReportProgress.
        /// </summary>
        private int m_ProgressValue;
        private int m_EventCount;
        /// <summary>
        /// Byte length of one record read; DoWork's decoders index up to byte 16, so it must be at
        /// least 17.
        /// </summary>
        private int m_EventRequestDataLength;
        private UInt16 m_EventRegAddr;
        private UInt16 m_LastEventRegAddr;
        private UInt16 m_EventSetReadRegAddr;
        /// <summary>
        /// Built from the XML setup with Key as primary key, so Rows.Find and Rows.Contains look
        /// rows up by the record's event byte.
        /// </summary>
        private DataTable m_KeyEventDataTable;

        /// <summary>
        /// Disposes the designer container, which owns the binding source.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        /// <summary>
        /// Adds the date, reason, fault-parameter and input-mask columns to the grid and matches
        /// them to table columns by DataPropertyName, with automatic column generation off.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_dataGridView = new System.Windows.Forms.DataGridView();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_buttonFrmFile = new System.Windows.Forms.Button();
            this.m_buttonFrmDevice = new System.Windows.Forms.Button();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_buttonSaveFile = new System.Windows.Forms.Button();
            this.m_EventDataTableBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.eventDataSet = new PluginEventHandler_v_123_124.EventDataSet();
            this.датаИВремяDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.причинаDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.аварПарамDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.маскаДискрВходовDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.m_dataGridView)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_EventDataTableBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eventDataSet)).BeginInit();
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
            this.аварПарамDataGridViewTextBoxColumn,
            this.маскаДискрВходовDataGridViewTextBoxColumn});
            this.m_dataGridView.DataSource = this.m_EventDataTableBindingSource;
            this.m_dataGridView.Location = new System.Drawing.Point(12, 22);
            this.m_dataGridView.MultiSelect = false;
            this.m_dataGridView.Name = "m_dataGridView";
            this.m_dataGridView.ReadOnly = true;
            this.m_dataGridView.RowHeadersVisible = false;
            this.m_dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_dataGridView.Size = new System.Drawing.Size(660, 405);
            this.m_dataGridView.TabIndex = 0;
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
            this.m_buttonCancel.Location = new System.Drawing.Point(579, 452);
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
            this.m_progressBar.Size = new System.Drawing.Size(660, 14);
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
            // датаИВремяDataGridViewTextBoxColumn
            // 
            this.датаИВремяDataGridViewTextBoxColumn.DataPropertyName = "Дата и время";
            this.датаИВремяDataGridViewTextBoxColumn.HeaderText = "Дата и время";
            this.датаИВремяDataGridViewTextBoxColumn.Name = "датаИВремяDataGridViewTextBoxColumn";
            this.датаИВремяDataGridViewTextBoxColumn.ReadOnly = true;
            this.датаИВремяDataGridViewTextBoxColumn.Width = 200;
            // 
            // причинаDataGridViewTextBoxColumn
            // 
            this.причинаDataGridViewTextBoxColumn.DataPropertyName = "Причина";
            this.причинаDataGridViewTextBoxColumn.HeaderText = "Причина";
            this.причинаDataGridViewTextBoxColumn.Name = "причинаDataGridViewTextBoxColumn";
            this.причинаDataGridViewTextBoxColumn.ReadOnly = true;
            this.причинаDataGridViewTextBoxColumn.Width = 175;
            // 
            // аварПарамDataGridViewTextBoxColumn
            // 
            this.аварПарамDataGridViewTextBoxColumn.DataPropertyName = "Авар. парам.";
            this.аварПарамDataGridViewTextBoxColumn.HeaderText = "Авар. парам.";
            this.аварПарамDataGridViewTextBoxColumn.Name = "аварПарамDataGridViewTextBoxColumn";
            this.аварПарамDataGridViewTextBoxColumn.ReadOnly = true;
            this.аварПарамDataGridViewTextBoxColumn.Width = 125;
            // 
            // маскаДискрВходовDataGridViewTextBoxColumn
            // 
            this.маскаДискрВходовDataGridViewTextBoxColumn.DataPropertyName = "Маска дискр. входов";
            this.маскаДискрВходовDataGridViewTextBoxColumn.HeaderText = "Маска дискр. входов";
            this.маскаДискрВходовDataGridViewTextBoxColumn.Name = "маскаДискрВходовDataGridViewTextBoxColumn";
            this.маскаДискрВходовDataGridViewTextBoxColumn.ReadOnly = true;
            this.маскаДискрВходовDataGridViewTextBoxColumn.Width = 140;
            // 
            // EventHandleForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(684, 519);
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
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.m_dataGridView)).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_EventDataTableBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eventDataSet)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components = null;

        #region IPlugInUserActivator members
        public EventHandleForm()
        {
        }
        //Активатор плагина
        void IPlugInUserActivator.StartPlugin()
        {
        }
        /// <summary>
        /// Setup must happen in this order: InitEventHandler creates the controls that
        /// ParceXMLPropData sets limits on, and the parameters are cast by position: [0] the bus
        /// core, [1] the slave address as a byte, [2] the setup node. A wrong type or a short array
        /// throws before the form is shown.
        /// </summary>
        void IPlugInUserActivator.StartPlugin(object[] parameters)
        {
            InitEventHandler();
            m_ModbusCore = (ModbusCore)parameters[0];
            m_SlaveAddress = (byte)parameters[1];
            m_HandlerXMLPropertyTable = (XmlNode)parameters[2];
            ParceXMLPropData(m_HandlerXMLPropertyTable);
            // Modal, so StartPlugin returns only after the form closes.
            this.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Builds the controls first, then a fresh result data set and a worker wired for progress
        /// and cancellation; it is called once for each StartPlugin.
        /// </summary>
        private void InitEventHandler()
        {
            InitializeComponent();

            m_EventDataSet = new EventDataSet();

            m_backGroundWorker = new BackgroundWorker();
            m_backGroundWorker.WorkerReportsProgress = true;
            m_backGroundWorker.WorkerSupportsCancellation = true;
            m_backGroundWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            m_backGroundWorker.DoWork += new DoWorkEventHandler(DoWork);
            m_backGroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
        }

        /// <summary>
        /// Creates a new, empty key table each time it runs, so a new setup replaces the old
        /// mapping.
        /// </summary>
        private void DefinteEventKeyDataTable()
        {
            m_KeyEventDataTable = new DataTable();
            DataColumn keyColumn = new DataColumn("Key", System.Type.GetType("System.Byte"));
            DataColumn eventColumn = new DataColumn("Event", System.Type.GetType("System.String"));
            DataColumn faultUnitColumn = new DataColumn("FaultUnit", System.Type.GetType("System.String"));
            DataColumn weightColumn = new DataColumn("Weight", System.Type.GetType("System.UInt32"));
            DataColumn MTFctrAddrColumn = new DataColumn("MTFctrAddr", System.Type.GetType("System.UInt16"));
            DataColumn[] dcArr;
            DataColumn[] pkeyDataColumn;

            dcArr = new DataColumn[] { keyColumn, eventColumn, faultUnitColumn, weightColumn, MTFctrAddrColumn };
            m_KeyEventDataTable.Columns.AddRange(dcArr);
            pkeyDataColumn = new DataColumn[] { keyColumn };
            m_KeyEventDataTable.PrimaryKey = pkeyDataColumn;
        }

        /// <summary>
        /// The setup node's first child carries the scalar settings as attributes, and its second
        /// child holds the key entries.
        /// </summary>
        private void ParceXMLPropData(XmlNode xmlNode)
        {
            XmlNode localNode = xmlNode.FirstChild;
            XmlNode linkerNode;
            try
            {
                m_EventCount = int.Parse(localNode.Attributes["EventCount"].Value);
                m_EventRequestDataLength = int.Parse(localNode.Attributes["DataLength"].Value);
                m_EventRegAddr = UInt16.Parse(localNode.Attributes["EventRegAddr"].Value);
                m_LastEventRegAddr = UInt16.Parse(localNode.Attributes["LastEventRegAddr"].Value);
                m_EventSetReadRegAddr = UInt16.Parse(localNode.Attributes["EventSetAddr"].Value);
                // Any missing attribute, bad number, missing second child or duplicate key lands
                // in the catch below and is reported with one generic message, so the original
                // cause is not kept.
                linkerNode = xmlNode.ChildNodes[1];
                MakeEventLinker(linkerNode);
            }
            catch (System.Exception)
            {
                throw new DeviceCommunicationException("ошибка настройки свойств плагина: Чтение событий. Обратитесь к разработчикам ПО");
            }
            //мерительный индикатор
            m_progressBar.Minimum = 0;   
            // One step per log slot: with EventCount 100, a full read of 100 records fills the
            // bar.
            m_progressBar.Maximum = m_EventCount;            
        }

        /// <summary>
        /// Adds one key row per child node; a repeated Key value breaks the primary key, and the
        /// resulting exception becomes ParceXMLPropData's setup error.
        /// </summary>
        private void MakeEventLinker(XmlNode xmlNode)
        {
            DefinteEventKeyDataTable();
            for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
            {
                DataRow newRow = m_KeyEventDataTable.NewRow();
                newRow["Key"] = byte.Parse(xmlNode.ChildNodes[i].Attributes["Key"].Value);
                newRow["Event"] = xmlNode.ChildNodes[i].Attributes["Event"].Value;
                newRow["FaultUnit"] = xmlNode.ChildNodes[i].Attributes["FaultUnit"].Value;
                newRow["Weight"] = uint.Parse(xmlNode.ChildNodes[i].Attributes["Weight"].Value);
                newRow["MTFctrAddr"] = UInt16.Parse(xmlNode.ChildNodes[i].Attributes["MTFctrAddr"].Value);
                m_KeyEventDataTable.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Takes year, month and day from bytes 1–3, the time from bytes 5–7 and milliseconds from
        /// bytes 8–9, high byte first, and returns them as one formatted text. The year is the raw
        /// byte, so 23 is year 23 and prints as "23" through the two-digit pattern.
        /// </summary>
        private String GetDateAndTime(byte[] Data)
        {
            int Year = Data[1];
            int Month = Data[2];
            int Day = Data[3];
            int Hours = Data[5];
            int Minutes = Data[6];
            int Seconds = Data[7];
            // For example, byte 8 = 1 and byte 9 = 44 give 1*256 + 44 = 300, shown as ".300".
            int MSeconds = Data[9] + Data[8] * 256;
            DateTime dataTimePm;

            try
            {
                dataTimePm = new DateTime(Year, Month, Day, Hours, Minutes, Seconds);
            }
            catch (System.Exception)
            {
                // An impossible date, such as month 0, day 31 in April or a year byte of 0,
                // returns this marker, which DoWork compares against to skip the record.
                return "????????";
            }
            CultureInfo myCInfo = CultureInfo.InvariantCulture;
            return dataTimePm.ToString("dd/MM/yy,HH:mm:ss", myCInfo) + "." + MSeconds.ToString("000");
        }

        /// <summary>
        /// Reads the one register named by the key's MTFctrAddr and divides it by the key's Weight.
        /// For example, a register value of 500 with Weight 1000 gives 0.5. The division is done in
        /// float, so Weight 0 gives Infinity, or NaN when the register is also 0, instead of
        /// throwing.
        /// </summary>
        private float GetCaliberFactor(byte Key)
        {
            DataRow foundRow = m_KeyEventDataTable.Rows.Find(Key);
            byte[] Data = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, (UInt16)foundRow["MTFctrAddr"], 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);

            if (Data == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения из данных из устройства");
            }
            UInt16 ReadCalibComponent = ModbusCore.BufferToUInt16(Data);
            // Rows.Find returns null for an unknown key; DoWork only calls this after
            // GetEventActivator has confirmed the key exists.
            return (float)ReadCalibComponent / (uint)foundRow["Weight"];
        }

        /// <summary>
        /// Joins bytes 11–14 into one unsigned value through ModbusCore, then scales it by the
        /// factor read for this record.
        /// </summary>
        private string GetIKZ(byte[] EventDataBuffer)
        {
            byte[] IKZ = new byte[4];
            IKZ[0] = EventDataBuffer[11];
            IKZ[1] = EventDataBuffer[12];
            IKZ[2] = EventDataBuffer[13];
            IKZ[3] = EventDataBuffer[14];

            uint NumIKZ = ModbusCore.BufferToUInt32(IKZ);
            // For example, a raw value of 1234 with a factor of 0.5 gives 617, formatted as
            // "617.00" with a fixed '.' separator whatever the current culture.
            float RealIKZ = NumIKZ * m_CaliberFactor;
            NumberFormatInfo numberForm = new NumberFormatInfo();
            numberForm.NumberDecimalSeparator = ".";
            return RealIKZ.ToString("F2", numberForm);
        }

        /// <summary>
        /// Writes the eight bits of byte 16 from bit 0 up, with a space after the fourth. For
        /// example, 0x05 becomes "1010 0000".
        /// </summary>
        private string GetBIMask(byte[] EventDataBuffer)
        {
            byte BIMask = EventDataBuffer[16];
            byte Masking = 1;
            string BIMaskString = "";
            int Count = 0;
            while (Count < 8)
            {
                byte MaskedBit = (byte)(BIMask & Masking);
                if (MaskedBit == 0)
                    BIMaskString += "0";
                else
                    BIMaskString += "1";
                Masking = (byte)(Masking << 1);
                if (Count==3)
                BIMaskString += ' ';
                Count++;
            }

            return BIMaskString;
        }

        /// <summary>
        /// Byte 10 is the event key. A known key returns its event text, and an unknown key returns
        /// the "XXXX" marker that DoWork uses to skip the record.
        /// </summary>
        private string GetEventActivator(byte[] Data)
        {
            if (m_KeyEventDataTable.Rows.Contains(Data[10]))
            {
                DataRow row = m_KeyEventDataTable.Rows.Find(Data[10]);
                return (string)row["Event"];
            }
            else return "XXXX";
        }

        /// <summary>
        /// The binding is detached before the worker thread starts adding rows, so the grid does
        /// not watch the table while it is filled off the UI thread; WorkerCompleted rebinds it.
        /// </summary>
        private void m_buttonFrmDevice_Click(object sender, EventArgs e)
        {
            m_EventDataTableBindingSource.DataSource = null;
            // Rows are cleared before the worker starts adding them.
            m_EventDataSet.EventDataTable.Rows.Clear();
            m_backGroundWorker.RunWorkerAsync();
            // Read, load and save stay disabled until WorkerCompleted, so a second read cannot
            // start while the worker is busy.
            m_buttonFrmDevice.Enabled = false;
            m_buttonFrmFile.Enabled = false;
            m_buttonSaveFile.Enabled = false;
        }

        /// <summary>
        /// A load fails with its own generic error message if ReadXml cannot parse the file, and it
        /// is meant for files written by the Save button.
        /// </summary>
        private void m_buttonFrmFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openFileDialog.Filter = "evt Files (*.evt)|*.evt";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                String BrowsedFile = openFileDialog.FileName;
                try
                {
                    // The file's rows replace the rows shown.
                    m_EventDataSet.Clear();
                    m_EventDataSet.ReadXml(BrowsedFile);
                    m_EventDataTableBindingSource.DataSource = m_EventDataSet;
                    m_EventDataTableBindingSource.DataMember = "EventDataTable";
                }
                catch (System.Exception)
                {
                    throw new DeviceCommunicationException("невозможно прочитать данные из файла, файл поврежден");
                }
            }

        }

        /// <summary>
        /// A click while no read is running still sets the flag, but DoWork clears it when the next
        /// read starts. After a cancel, WorkerCompleted leaves the grid unbound, so the rows read
        /// so far are not shown.
        /// </summary>
        private void m_buttonCancel_Click(object sender, EventArgs e)
        {
            if (m_backGroundWorker.IsBusy)
                m_backGroundWorker.CancelAsync();
            try
            {
                // Closing the port makes any bus call in progress fail; DoWork stops at its next
                // record on CancellationPending.
                m_ModbusCore.PortClose();
            }
            catch (System.Exception)
            { }
            m_ProcessCanceled = true;
        }


        /// <summary>
        /// Writes m_EventDataSet, including its schema, as XML, whichever source filled it.
        /// </summary>
        private void m_buttonSaveFile_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.Filter = "evt Files (*.evt)|*.evt";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                String SaveFile = saveFileDialog.FileName;
                m_EventDataSet.WriteXml(SaveFile);
            }
        }

        /// <summary>
        /// Does the same as Cancel, so a read running when the form closes is stopped and the port
        /// is released.
        /// </summary>
        private void Form_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (m_backGroundWorker.IsBusy)
                m_backGroundWorker.CancelAsync();
            try
            {
                m_ModbusCore.PortClose();
            }
            catch (System.Exception)
            { }
            m_ProcessCanceled = true;
        }

        //при окончании выполнения работы
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork ends for any reason, whether it finished, threw
            // or was cancelled.
            m_progressBar.Value = 0;
            m_buttonFrmDevice.Enabled = true;
            m_buttonFrmFile.Enabled = true;
            m_buttonSaveFile.Enabled = true;
            // After Cancel or closing, the error of the read that the port close broke off is not shown.
            if (e.Error != null && !m_ProcessCanceled)
            {
                try
                {
                    // Every error that ended the read is shown with its message.
                    MessageBox.Show(e.Error.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (System.Exception)
                { }
            }

            // The grid is rebound after a completed read and also after a failed one, so rows read
            // before the failure still show.
            if (!m_ProcessCanceled)
            {
                m_EventDataTableBindingSource.DataSource = m_EventDataSet;
                m_EventDataTableBindingSource.DataMember = "EventDataTable";
            }
        }
        //вычисения в потоке
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on the worker thread, and any exception thrown here reaches
            // WorkerCompleted through e.Error. Every bus failure closes the port before it throws.
            m_ProgressValue = 0;
            m_ProcessCanceled = false;
            if (!m_ModbusCore.PortOpen())
                throw new DeviceCommunicationException("невозможно инициализировать связь");
            byte[] Data = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_LastEventRegAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            if (Data == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения данных из устройства");
            }
            UInt16 LastEventRegValue = ModbusCore.BufferToUInt16(Data);
            int m;
            // The log is read as a ring in descending index order, starting at the value of the
            // last-event register. With EventCount 100 and a pointer of 5, it reads 5, 4, … 0
            // here, then 99 down to 6 in the second loop, which is 100 reads in all.
            for (m = LastEventRegValue; m >= 0; m--)
            {
                m_ProgressValue++;
                if (m_backGroundWorker.CancellationPending) { e.Cancel = true; return; }
                // Each read takes two bus steps: the index is written to the select register, then
                // one record of m_EventRequestDataLength bytes is read from the event register.
                if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_EventSetReadRegAddr, (UInt16)m))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения данных из устройства");
                }

                byte[] EventDataBuffer = new byte[m_EventRequestDataLength];
                if (!m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_EventRegAddr, ref EventDataBuffer, 0x03))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения данных из устройства");
                }
                DataRow NewRow = m_EventDataSet.EventDataTable.NewRow();
                DataRow KeyRow = m_KeyEventDataTable.Rows.Find(EventDataBuffer[10]);
                string DateTime = GetDateAndTime(EventDataBuffer);
                // A record with an impossible date or an unknown key is skipped but still moves
                // the bar forward.
                if ((DateTime == "????????") || (GetEventActivator(EventDataBuffer) == "XXXX"))
                {
                    m_backGroundWorker.ReportProgress(m_ProgressValue);
                    continue;
                }
                // The scale factor is read per record because each key can point to a different
                // scale register; a failure here also ends the read.
                m_CaliberFactor = GetCaliberFactor(EventDataBuffer[10]);
                NewRow["дата и время"] = DateTime;
                NewRow["причина"] = GetEventActivator(EventDataBuffer);
                // An empty unit gives "------", the unit "RL" shows byte 14 plus one (byte 14 = 2
                // gives "RL3"), and any other unit shows the scaled value followed by the unit.
                if ((string)KeyRow["FaultUnit"] != "")
                {
                    if ((string)KeyRow["FaultUnit"] != "RL")
                        NewRow["авар. парам."] = GetIKZ(EventDataBuffer) + " " + (string)KeyRow["FaultUnit"];
                    else
                        NewRow["авар. парам."] = "RL" + (EventDataBuffer[14] + 1).ToString();
                }
                else NewRow["авар. парам."] = "------";
                NewRow["Маска дискр. входов"] = GetBIMask(EventDataBuffer);
                m_EventDataSet.EventDataTable.Rows.Add(NewRow);
                m_backGroundWorker.ReportProgress(m_ProgressValue);

            }
            // Covers the indices above the pointer, from EventCount−1 down to pointer+1; when the
            // pointer is EventCount−1 or higher, this loop does not run.
            for (m = (m_EventCount - 1); m > LastEventRegValue; m--)
            {
                m_ProgressValue++;
                if (m_backGroundWorker.CancellationPending) { e.Cancel = true; return; }
                if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_EventSetReadRegAddr, (UInt16)m))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка записи в устройство, адрес: " + m_EventSetReadRegAddr.ToString());
                }

                byte[] EventDataBuffer = new byte[m_EventRequestDataLength];
                if (!m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_EventRegAddr, ref EventDataBuffer, 0x03))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения записи о событии");
                }
                DataRow NewRow = m_EventDataSet.EventDataTable.NewRow();
                DataRow KeyRow = m_KeyEventDataTable.Rows.Find(EventDataBuffer[10]);
                string DateTime = GetDateAndTime(EventDataBuffer);
                if ((DateTime == "????????") || (GetEventActivator(EventDataBuffer) == "XXXX"))
                {
                    m_backGroundWorker.ReportProgress(m_ProgressValue);
                    continue;
                }
                m_CaliberFactor = GetCaliberFactor(EventDataBuffer[10]);
                NewRow["дата и время"] = DateTime;
                NewRow["причина"] = GetEventActivator(EventDataBuffer);
                if ((string)KeyRow["FaultUnit"] != "")
                {
                    if ((string)KeyRow["FaultUnit"] != "RL")
                        NewRow["авар. парам."] = GetIKZ(EventDataBuffer) + " " + (string)KeyRow["FaultUnit"];
                    else
                        NewRow["авар. парам."] = "RL" + (EventDataBuffer[14] + 1).ToString();
                }
                else NewRow["авар. парам."] = "------";
                NewRow["Маска дискр. входов"] = GetBIMask(EventDataBuffer);
                m_EventDataSet.EventDataTable.Rows.Add(NewRow);
                m_backGroundWorker.ReportProgress(m_ProgressValue);
            }
            // A read that ends well closes the port too, as each failure above does.
            m_ModbusCore.PortClose();
        }

        //прогресс сообщения
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // This reads the shared counter rather than e.ProgressPercentage. It passes EventCount,
            // the bar's Maximum, when the pointer is at or above EventCount, so the bar stops there.
            m_progressBar.Value = Math.Min(m_ProgressValue, m_progressBar.Maximum);
        }
    }
}
