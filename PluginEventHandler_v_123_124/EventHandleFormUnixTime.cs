/*
 * Shows a device's event log in a modal grid window. The plugin host passes a ModbusCore link, a
 * slave address and an XML properties node to StartPlugin. StartPlugin builds the form and parses
 * register addresses, the ring size and a key table that gives each event key a text, a fault
 * unit, a weight and a calibration register. A BackgroundWorker reads the ring newest first,
 * decodes each 19-byte record into date, cause, fault value and input mask, and fills
 * m_EventDataSet; WorkerCompleted then rebinds the grid. The same data set can be loaded from or
 * saved to an .evt XML file, and Cancel or closing shares a flag with the worker so a canceled
 * read shows neither rows nor errors.
 */
namespace PluginEventHandler_v_123_124
{
    using System.Windows.Forms;
    using System;
    using DDBInterface;
    using System.Data;
    using System.Xml;
    using ModbusCoreNS;
    using System.ComponentModel;
    using System.Globalization;
    using System.Drawing;

    /// <summary>
    /// Форма маркером, отображения событий из ВУ-ЭП и их обработки
    /// </summary>
    public class EventHandleFormUnixTime : Form, IPlugInUserActivator
    {
        #region Поля класса
        private DataGridView m_dataGridView;
        private GroupBox groupBox1;
        private Button m_buttonFrmFile;
        private Button m_buttonFrmDevice;
        private Button m_buttonCancel;
        private ProgressBar m_progressBar;
        private Button m_buttonSaveFile;
        private BindingSource m_EventDataTableBindingSource;
        /// <summary>
        /// Designer-created data set that the grid is bound to first; the rows shown after a read
        /// or a file load come from m_EventDataSet, which is bound in its place.
        /// </summary>
        private EventDataSet eventDataSet;
        private DataGridViewTextBoxColumn токКзDataGridViewTextBoxColumn;
        /// <summary>
        /// Properties node passed by the host as the third start parameter; its first child carries
        /// the register attributes and its second child the key entries.
        /// </summary>
        private XmlNode m_HandlerXMLPropertyTable;
        private byte m_SlaveAddress;
        private ModbusCore m_ModbusCore;
        /// <summary>
        /// Scale for the current record's fault value, set by GetCaliberFactor just before GetIKZ
        /// reads it, so the two calls must stay in that order for each record.
        /// </summary>
        private float m_CaliberFactor;
        private EventDataSet m_EventDataSet;
        private BackgroundWorker m_backGroundWorker;
        /// <summary>
        /// Set by Cancel and by closing, reset at the start of DoWork; WorkerCompleted checks it to
        /// skip both the error box and the rebinding of the grid.
        /// </summary>
        private bool m_ProcessCanceled;
        /// <summary>
        /// Count of ring slots visited in the current read, including skipped records;
        /// ProgressChanged reads this field rather than the event argument.
        /// </summary>
        private int m_ProgressValue;
        /// <summary>
        /// Number of slots in the device's event ring; also the progress bar maximum.
        /// </summary>
        private int m_EventCount;
        private int m_EventRequestDataLength;
        /// <summary>
        /// Register from which ReadPointedInformation reads the record selected through
        /// m_EventSetReadRegAddr.
        /// </summary>
        private ushort m_EventRegAddr;
        /// <summary>
        /// Register holding the index of the newest record; DoWork starts its walk there.
        /// </summary>
        private ushort m_LastEventRegAddr;
        /// <summary>
        /// Register that DoWork writes a record index into before each record read.
        /// </summary>
        private ushort m_EventSetReadRegAddr;
        /// <summary>
        /// Event link table keyed by the record's key byte; built by MakeEventLinker and searched
        /// with Rows.Find and Rows.Contains.
        /// </summary>
        private DataTable m_KeyEventDataTable;
        private DataGridViewTextBoxColumn датаИВремяDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn причинаDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn аварПарамDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn маскаДискрВходовDataGridViewTextBoxColumn;
        private IContainer components = null;
        #endregion
        
        #region Конструкторы класса
        /// <summary>
        /// Конструктор класса EventHandleFormUnixTime.
        /// </summary>
        public EventHandleFormUnixTime()
        {
        }
        #endregion

        #region Код конструктора форм
        /// <summary>
        /// Освобождение используемых ресурсов
        /// </summary>
        /// <param name="disposing">
        /// true, если управляемые ресурсы должны быть освобождены
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // components owns the BindingSource; the controls are released by base.Dispose through
            // the form's control collection.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Создание и размещение элементов формы
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.m_dataGridView = new DataGridView();
            this.groupBox1 = new GroupBox();
            this.m_buttonFrmFile = new Button();
            this.m_buttonFrmDevice = new Button();
            this.m_buttonCancel = new Button();
            this.m_progressBar = new ProgressBar();
            this.m_buttonSaveFile = new Button();
            this.m_EventDataTableBindingSource = new BindingSource(this.components);
            this.eventDataSet = new EventDataSet();
            this.датаИВремяDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.причинаDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.аварПарамDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.маскаДискрВходовDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)(this.m_dataGridView)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)(this.m_EventDataTableBindingSource)).BeginInit();
            ((ISupportInitialize)(this.eventDataSet)).BeginInit();
            this.SuspendLayout();
            // 
            // m_dataGridView
            // 
            this.m_dataGridView.AllowUserToAddRows = false;
            this.m_dataGridView.AllowUserToDeleteRows = false;
            this.m_dataGridView.AllowUserToResizeColumns = false;
            this.m_dataGridView.AllowUserToResizeRows = false;
            this.m_dataGridView.AutoGenerateColumns = false;
            this.m_dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_dataGridView.Columns.AddRange(new DataGridViewColumn[] {
                this.датаИВремяDataGridViewTextBoxColumn,
                this.причинаDataGridViewTextBoxColumn,
                this.аварПарамDataGridViewTextBoxColumn,
                this.маскаДискрВходовDataGridViewTextBoxColumn});
            this.m_dataGridView.DataSource = this.m_EventDataTableBindingSource;
            this.m_dataGridView.Location = new Point(12, 22);
            this.m_dataGridView.MultiSelect = false;
            this.m_dataGridView.Name = "m_dataGridView";
            this.m_dataGridView.ReadOnly = true;
            this.m_dataGridView.RowHeadersVisible = false;
            this.m_dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.m_dataGridView.Size = new Size(660, 405);
            this.m_dataGridView.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_buttonFrmFile);
            this.groupBox1.Controls.Add(this.m_buttonFrmDevice);
            this.groupBox1.FlatStyle = FlatStyle.System;
            this.groupBox1.ImeMode = ImeMode.NoControl;
            this.groupBox1.Location = new Point(12, 433);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(235, 58);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Прочитать";
            // 
            // m_buttonFrmFile
            // 
            this.m_buttonFrmFile.Location = new Point(123, 19);
            this.m_buttonFrmFile.Name = "m_buttonFrmFile";
            this.m_buttonFrmFile.Size = new Size(93, 23);
            this.m_buttonFrmFile.TabIndex = 3;
            this.m_buttonFrmFile.Text = "из файла";
            this.m_buttonFrmFile.UseVisualStyleBackColor = true;
            this.m_buttonFrmFile.Click += new EventHandler(this.m_buttonFrmFile_Click);
            // 
            // m_buttonFrmDevice
            // 
            this.m_buttonFrmDevice.Location = new Point(6, 19);
            this.m_buttonFrmDevice.Name = "m_buttonFrmDevice";
            this.m_buttonFrmDevice.Size = new Size(93, 23);
            this.m_buttonFrmDevice.TabIndex = 2;
            this.m_buttonFrmDevice.Text = "из устройства";
            this.m_buttonFrmDevice.UseVisualStyleBackColor = true;
            this.m_buttonFrmDevice.Click += new EventHandler(this.m_buttonFrmDevice_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Location = new Point(579, 452);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new Size(93, 23);
            this.m_buttonCancel.TabIndex = 4;
            this.m_buttonCancel.Text = "Отмена";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            this.m_buttonCancel.Click += new EventHandler(this.m_buttonCancel_Click);
            // 
            // m_progressBar
            // 
            this.m_progressBar.Location = new Point(12, 497);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new Size(660, 14);
            this.m_progressBar.TabIndex = 5;
            // 
            // m_buttonSaveFile
            // 
            this.m_buttonSaveFile.Location = new Point(265, 452);
            this.m_buttonSaveFile.Name = "m_buttonSaveFile";
            this.m_buttonSaveFile.Size = new Size(93, 23);
            this.m_buttonSaveFile.TabIndex = 6;
            this.m_buttonSaveFile.Text = "Сохранить";
            this.m_buttonSaveFile.UseVisualStyleBackColor = true;
            this.m_buttonSaveFile.Click += new EventHandler(this.m_buttonSaveFile_Click);
            // 
            // m_EventDataTableBindingSource
            // 
            this.m_EventDataTableBindingSource.DataMember = "EventDataTable";
            this.m_EventDataTableBindingSource.DataSource = this.eventDataSet;
            // 
            // eventDataSet
            // 
            this.eventDataSet.DataSetName = "EventDataSet";
            this.eventDataSet.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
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
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(684, 519);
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
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Окно событий";
            this.TopMost = true;
            this.FormClosing += new FormClosingEventHandler(this.Form_Closing);
            ((ISupportInitialize)(this.m_dataGridView)).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((ISupportInitialize)(this.m_EventDataTableBindingSource)).EndInit();
            ((ISupportInitialize)(this.eventDataSet)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Методы класса (методы доступа)
        /// <summary>
        /// Does nothing: this overload never builds the form, so only the parameter overload makes
        /// the plugin usable.
        /// </summary>
        void IPlugInUserActivator.StartPlugin()
        {
        }

        /// <summary>
        /// InitializeComponent runs here rather than in the constructor, so no control exists until
        /// this call. InitEventHandler must come before ParceXMLPropData, because the parser sets
        /// the progress bar limits. ShowDialog blocks until the window closes.
        /// </summary>
        void IPlugInUserActivator.StartPlugin(Object[] parameters)
        {
            // Создаем необходимые потоку данных
            InitEventHandler();
            // Читаем параметры
            m_ModbusCore = (ModbusCore)parameters[0];
            // Unboxing cast: the host must pass a boxed byte exactly, since a boxed int would
            // throw InvalidCastException here.
            m_SlaveAddress = (byte)parameters[1];
            m_HandlerXMLPropertyTable = (XmlNode)parameters[2];
            // Парсим их
            ParceXMLPropData(m_HandlerXMLPropertyTable);
            // вызываем форму
            this.ShowDialog();
        }
        #endregion

        #region Методы класса
        /// <summary>
        /// Инициализация необходимых элементов
        /// </summary>
        private void InitEventHandler()
        {
            // Инициализируем форму
            InitializeComponent();
            // Создаем экземпляр DataSet;
            m_EventDataSet = new EventDataSet();
            // Создаем экземпляр класса BackGroundWorker
            m_backGroundWorker = new BackgroundWorker();
            m_backGroundWorker.WorkerReportsProgress = true;
            m_backGroundWorker.WorkerSupportsCancellation = true;
            m_backGroundWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            m_backGroundWorker.DoWork += new DoWorkEventHandler(DoWork);
            m_backGroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
        }

        /// <summary>
        /// Описание DataTable в котором будут храниться данные о привязке "событие-СПЛ-конвертор"
        /// </summary>
        private void DefinteEventKeyDataTable()
        {
            // Each call replaces the table, so reparsing drops earlier keys instead of merging
            // them.
            m_KeyEventDataTable = new DataTable();
            DataColumn KeyDataColumn = new DataColumn("Key", System.Type.GetType("System.Byte"));
            DataColumn EventDataColumn = new DataColumn("Event", System.Type.GetType("System.String"));
            DataColumn FaultUnitDataColumn = new DataColumn("FaultUnit", System.Type.GetType("System.String"));
            DataColumn WeightDataColumn = new DataColumn("Weight", System.Type.GetType("System.UInt32"));
            DataColumn MTFctrAddrDataColumn = new DataColumn("MTFctrAddr", System.Type.GetType("System.UInt16"));
            DataColumn[] NewDataColumnArray;
            NewDataColumnArray = new DataColumn[] { KeyDataColumn, EventDataColumn, FaultUnitDataColumn, WeightDataColumn, MTFctrAddrDataColumn };
            m_KeyEventDataTable.Columns.AddRange(NewDataColumnArray);

            // Установка первинного ключа
            DataColumn[] PrimaryKeyDataColumn = new DataColumn[] { KeyDataColumn };
            // The primary key on Key is what lets Rows.Find and Rows.Contains look rows up by the
            // record's key byte.
            m_KeyEventDataTable.PrimaryKey = PrimaryKeyDataColumn;
        }

        /// <summary>
        /// Разбор полей параметров плагина
        /// </summary>
        /// <param name="xmlNode">
        /// Таблица свойств
        /// </param>
        private void ParceXMLPropData(XmlNode xmlNode)
        {
            // Any missing attribute, unparsable number or duplicate key below ends in one generic
            // DeviceCommunicationException; the inner exception is not kept.
            XmlNode tmpXmlNode = xmlNode.FirstChild;
            try
            {
                m_EventCount = int.Parse(tmpXmlNode.Attributes["EventCount"].Value);
                m_EventRequestDataLength = int.Parse(tmpXmlNode.Attributes["DataLength"].Value);
                m_EventRegAddr = UInt16.Parse(tmpXmlNode.Attributes["EventRegAddr"].Value);
                m_LastEventRegAddr = UInt16.Parse(tmpXmlNode.Attributes["LastEventRegAddr"].Value);
                m_EventSetReadRegAddr = UInt16.Parse(tmpXmlNode.Attributes["EventSetAddr"].Value);
                // Создаеn DataTable в соответствии с данным XML, данные в котором описывают привязки
                MakeEventLinker(xmlNode.ChildNodes[1]);
            }
            catch (Exception)
            {
                throw new DeviceCommunicationException("ошибка настройки свойств плагина: Чтение событий. Обратитесь к разработчикам ПО");
            }
            m_progressBar.Minimum = 0;
            // With EventCount 10 the bar runs 0 to 10, one step per ring slot visited.
            m_progressBar.Maximum = m_EventCount;
        }

        /// <summary>
        /// Создание таблицы свойств связи конвертор - СПЛ и описание события по полученным данным из XML поля handler
        /// </summary>
        /// <param name="xmlNode"></param>
        private void MakeEventLinker(XmlNode xmlNode)
        {
            // Описание поля с ключами
            DefinteEventKeyDataTable();
            // One row per child node; a repeated Key value breaks the primary key and throws, and
            // a Key outside 0–255 fails Byte.Parse, both caught by ParceXMLPropData.
            for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
            {
                DataRow tmpDataRow = m_KeyEventDataTable.NewRow();
                tmpDataRow["Key"] = Byte.Parse(xmlNode.ChildNodes[i].Attributes["Key"].Value);
                tmpDataRow["Event"] = xmlNode.ChildNodes[i].Attributes["Event"].Value;
                tmpDataRow["FaultUnit"] = xmlNode.ChildNodes[i].Attributes["FaultUnit"].Value;
                tmpDataRow["Weight"] = UInt32.Parse(xmlNode.ChildNodes[i].Attributes["Weight"].Value);
                tmpDataRow["MTFctrAddr"] = UInt16.Parse(xmlNode.ChildNodes[i].Attributes["MTFctrAddr"].Value);
                m_KeyEventDataTable.Rows.Add(tmpDataRow);
            }
        }

        /// <summary>
        /// Обмен старший байт-младший
        /// </summary>
        /// <param name="Buffer">
        /// Буфер 
        /// </param>
        private void SwapLowHighBytes(ref byte[] Buffer)
        {
            // Swaps each byte pair in place: {A,B,C,D} becomes {B,A,D,C}. With an odd length the
            // last byte stays put, so for a 19-byte record byte 18 is untouched.
            for (int i = 0; i < Buffer.Length / 2; i++)
            {
                byte tmpByte = Buffer[2 * i];
                byte tmpByte2 = Buffer[2 * i + 1];
                Buffer[2 * i] = tmpByte2;
                Buffer[2 * i + 1] = tmpByte;
            }
        }

        /// <summary>
        /// Получение даты и времени из сведений о событии
        /// </summary>
        /// <param name="Data">
        /// Буфер 
        /// </param>
        /// <returns>
        /// Дата и время в формате dd/mm/yy, hh:mm:ss.mls
        /// </returns>
        private string GetDateAndTime(byte[] Data)
        {
            // Works on a copy so the swap does not disturb the caller's buffer, which GetIKZ and
            // GetBIMask later read in its device order.
            byte[] LocalBuf = new byte[Data.Length];
            Data.CopyTo(LocalBuf, 0);
            SwapLowHighBytes(ref LocalBuf);
            // Bytes 0–7 after the swap give whole seconds since 1970-01-01, and bytes 8–9 give
            // milliseconds; BitConverter reads them in the machine's byte order.
            ulong Sec = BitConverter.ToUInt64(LocalBuf, 0);
            DateTime Time= new DateTime(1970, 1, 1, 0, 0, 0);
            ushort msec = BitConverter.ToUInt16(LocalBuf, 8);
            try
            {
                // AddSeconds throws when the result falls outside the DateTime range, for example
                // with an erased record of all 0xFF bytes; DoWork treats the returned marker as a
                // record to skip.
                Time = Time.AddSeconds(Sec);
            }
            catch (Exception)
            {
                return "????????";
            }
            CultureInfo provider = CultureInfo.InvariantCulture;
            // Sec 86400 and msec 5 give "02/01/70,00:00:00.005"; the invariant culture keeps "/"
            // as the separator on any system locale.
            return Time.ToString("dd/MM/yy,HH:mm:ss", provider) + "." + msec.ToString("000");
        }

        /// <summary>
        /// Получение калибровочной константы
        /// </summary>
        /// <param name="Key">
        /// Ключ по которому происходит нахождение калибровочной константы (из таблицы связности событий)
        /// </param>
        /// <returns>
        /// Калибровочная константа
        /// </returns>
        private float GetCaliberFactor(byte Key)
        {
            // Callers check the key with GetEventActivator first, so Find here is expected to
            // return a row.
            DataRow TmpDataRow = m_KeyEventDataTable.Rows.Find(Key);
            // One extra Modbus read per accepted record; a null buffer counts as a failed read and
            // closes the port before throwing.
            byte[] Buffer = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, (ushort)TmpDataRow["MTFctrAddr"], 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            if (Buffer == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения из данных из устройства");
            }
            UInt16 CFct = ModbusCore.BufferToUInt16(Buffer);
            // Register 1000 with Weight 100 gives a factor of 10.0; with Weight 0 the float
            // division yields Infinity, or NaN when the register is also 0.
            return CFct / ((float)((UInt32)TmpDataRow["Weight"]));
        }

        /// <summary>
        /// Получение данных об аварийных параметрах в соответствии с типом привязанного СПЛ
        /// </summary>
        /// <param name="EventDataBuffer">
        /// Буфер с данными о событии
        /// </param>
        /// <returns>
        /// Строку соответствующую авар. параметрам
        /// </returns>
        private string GetIKZ(byte[] EventDataBuffer)
        {
            // Bytes 11–14 of the unswapped record hold the fault value and are converted by
            // ModbusCore.BufferToUInt32.
            byte[] Buff = { EventDataBuffer[11], EventDataBuffer[12], EventDataBuffer[13], EventDataBuffer[14] }; 
            UInt32 Value = ModbusCore.BufferToUInt32(Buff);
            float f_value = Value * m_CaliberFactor;
            NumberFormatInfo provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            // Raw value 250 with factor 0.5 gives "125.00": always two decimals with a dot,
            // whatever the system locale.
            return f_value.ToString("F2", provider);
        }

        /// <summary>
        /// Метод получения маски дискретных входов
        /// </summary>
        /// <param name="EventDataBuffer">
        /// Буфер с данными о событии
        /// </param>
        /// <returns>
        /// Строку соответствующую маске дискретных входов
        /// </returns>
        private string GetBIMask(byte[] EventDataBuffer)
        {
            // Byte 16 holds the discrete inputs; bit 0 is written first.
            byte bBIMask = EventDataBuffer[16];
            byte mask = 0x01;
            string strBI = "";
            for (int i = 0; i < 8; i++)
            {
                byte bBIVal = (byte)(bBIMask & mask);
                if (bBIVal == 0) strBI += "0"; else strBI += "1";
                mask <<= 1;
                if (i == 3) strBI += " "; // Пробел между 4 и 5 бит маски
            }
            // Mask 0x05 gives "1010 0000": bits 0 and 2 set, with a space after the fourth
            // character.
            return strBI;
        }

        /// <summary>
        /// Метод получения причины запуска 
        /// </summary>
        /// <param name="Data">
        /// Буфер с данными
        /// </param>
        /// <returns>
        /// Строка соответствующая причине запуска
        /// </returns>
        private string GetEventActivator(byte[] Data)
        {
            // Byte 10 is the event key; "XXXX" marks an unknown key, and DoWork skips such records
            // by comparing against that marker.
            if (m_KeyEventDataTable.Rows.Contains(Data[10]))
                return (string)m_KeyEventDataTable.Rows.Find(Data[10])["Event"]; else
                return "XXXX";
        }
        #endregion

        #region Обработчики событий
        /// <summary>
        /// Реакция системы на нажатие кнопки "из устройства" во вкладке "Прочитать"
        /// </summary>
        /// <param name="sender">
        /// Отправитель
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void m_buttonFrmDevice_Click(object sender, EventArgs e)
        {
            // Очищаем таблицу
            m_EventDataTableBindingSource.DataSource = null;
            // Очищаем DataTable
            m_EventDataSet.EventDataTable.Rows.Clear();
            // Запускаем поток
            m_backGroundWorker.RunWorkerAsync();
            // Сделаем кнопки некликабельными
            m_buttonFrmDevice.Enabled = false;
            // The buttons stay disabled until WorkerCompleted, so a second read, a file load or a
            // save cannot overlap the running read.
            m_buttonFrmFile.Enabled = false;
            m_buttonSaveFile.Enabled = false;
        }

        /// <summary>
        /// Реакция системы на нажатие клавиши "из файла" вкладки "Прочитать"
        /// </summary>
        /// <param name="sender">
        /// Отправитель
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void m_buttonFrmFile_Click(object sender, EventArgs e)
        {
            // Создаем dialog-и требующиеся для работы с файлами
            OpenFileDialog FileDialog = new OpenFileDialog();
            // The dialog opens in the user's documents folder and lists only .evt files.
            FileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            FileDialog.Filter = "evt Files (*.evt)|*.evt";
            if (FileDialog.ShowDialog() == DialogResult.OK)
            {
                // Читаем файл
                string FileName;
                FileName = FileDialog.FileName;
                try
                {
                    XmlReaderSettings ReaderSettings = new XmlReaderSettings();
                    // DTD processing is off and no resolver is set, so the file cannot pull in
                    // external entities.
                    ReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
                    ReaderSettings.XmlResolver = null;
                    using (XmlReader Reader = XmlReader.Create(FileName, ReaderSettings))
                    {
                        // The old rows are cleared only after the reader opens, but a ReadXml
                        // failure still leaves the data set cleared or partly filled.
                        m_EventDataSet.Clear();
                        m_EventDataSet.ReadXml(Reader);
                    }
                    m_EventDataTableBindingSource.DataSource = m_EventDataSet;
                    m_EventDataTableBindingSource.DataMember = m_EventDataSet.EventDataTable.TableName;
                }
                catch (Exception)
                {
                    // Every read or parse failure ends in this one message; the inner exception is
                    // not kept.
                    throw new DeviceCommunicationException("невозможно прочитать данные из файла, файл поврежден");
                }
            }
        }

        /// <summary>
        /// Реакция системы на нажатие кнопки "Отмена"
        /// </summary>
        /// <param name="sender">
        /// Отправитель
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void m_buttonCancel_Click(object sender, EventArgs e)
        {
            // Если поток занят, отменяем все работы и закрываем порт
            if (m_backGroundWorker.IsBusy) m_backGroundWorker.CancelAsync();
            // Closing the port makes a pending Modbus call in DoWork fail, which ends the worker
            // sooner than the cancel check between records. A failure of the close itself is
            // ignored.
            try { m_ModbusCore.PortClose(); }
            catch (Exception)
            {}
            // Set even when no read is running; DoWork resets it at the start of the next read.
            m_ProcessCanceled = true;
        }

        /// <summary>
        /// Реакция системы на нажатие кнопки "Сохранить"
        /// </summary>
        /// <param name="sender">
        /// Отправитель
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void m_buttonSaveFile_Click(object sender, EventArgs e)
        {
            SaveFileDialog FileDialog = new SaveFileDialog();
            FileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            FileDialog.Filter = "evt Files (*.evt)|*.evt";
            if (FileDialog.ShowDialog() == DialogResult.OK)
            {
                string FileName = FileDialog.FileName;
                // Writes whatever m_EventDataSet holds, including rows added before a read was
                // canceled or failed.
                m_EventDataSet.WriteXml(FileName);
            }
        }

        /// <summary>
        /// Реакция системы на закрытие формы
        /// </summary>
        /// <param name="sender">
        /// Отправитель
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void Form_Closing(object sender, FormClosingEventArgs e)
        {
            // Если поток занят, отменяем все работы и закрываем порт
            if (m_backGroundWorker.IsBusy) m_backGroundWorker.CancelAsync();
            // Same steps as Cancel; closing is never blocked, and the worker may finish after the
            // window is gone.
            try { m_ModbusCore.PortClose(); }
            catch (Exception)
            {}
            m_ProcessCanceled = true;
        }

        /// <summary>
        /// Завершение работы прогрессбара
        /// </summary>
        /// <param name="sender">
        /// Отправитель
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after success, failure or cancel alike, so the buttons are always enabled again
            // here.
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
                catch (Exception)
                { }
            }
            // Если процесс был отменен то не выводим данные
            if (!m_ProcessCanceled)
            {
                // Also runs after an error that was not caused by Cancel, so the rows read before
                // the failure are shown.
                m_EventDataTableBindingSource.DataSource = m_EventDataSet;
                m_EventDataTableBindingSource.DataMember = m_EventDataSet.EventDataTable.TableName;
            }
        }

        /// <summary>
        /// Чтение журнала событий из устройства в фоновом потоке
        /// </summary>
        /// <param name="sender">
        /// Отправитель
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Установка начального значения 0
            m_ProgressValue = 0;
            // Written on the worker thread, while Cancel and closing set it on the UI thread.
            m_ProcessCanceled = false;
            // Открываем порт
            if (!m_ModbusCore.PortOpen()) throw new DeviceCommunicationException("невозможно инициализировать связь");
            // Получение количества изменнений в регистре событий
            byte[] Buffer = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_LastEventRegAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            // A null buffer counts as a failed read; the port is closed before throwing, and the
            // exception reaches WorkerCompleted as e.Error.
            if (Buffer == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения данных из устройства");
            }
            ushort LastAddr = ModbusCore.BufferToUInt16(Buffer);
            // The ring is walked newest first: from LastAddr down to 0, then from the top slot
            // down to LastAddr+1. With EventCount 10 and LastAddr 3 the order is
            // 3,2,1,0,9,8,7,6,5,4, so each slot is read once.
            for (int i = LastAddr; i >= 0; i--)
            {
                m_ProgressValue++;
                // Cancellation is checked only between records; this return leaves the port open,
                // and Cancel or closing closes it.
                if (m_backGroundWorker.CancellationPending) { e.Cancel = true; return; }
                // Указатель на i-ую запись
                if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_EventSetReadRegAddr, (ushort)i))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения данных из устройства");
                }
                // Чтение i-ой записи
                byte[] Data = new byte[19];         // Дата и время + Тип СПЛ + Значение + Дискр входы
                // The record is read from m_EventRegAddr into the 19-byte buffer: bytes 0–9 time,
                // 10 key, 11–14 value, 16 input mask.
                if (!m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_EventRegAddr, ref Data,3))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения данных из устройства");
                }
                // Формирование строки таблицы
                DataRow TmpRow = m_EventDataSet.EventDataTable.NewRow();
                // Запоминаем запись с таким ключом
                DataRow TmpRowDataTypeSPL = m_KeyEventDataTable.Rows.Find(Data[10]);
                string dateAndTime;
                dateAndTime = GetDateAndTime(Data);
                // A record with an out-of-range time or an unknown key adds no row but still
                // advances the progress bar.
                if ((dateAndTime != "????????") & (GetEventActivator(Data) != "XXXX"))
                {
                    // Must come before GetIKZ, which reads m_CaliberFactor set here.
                    m_CaliberFactor = GetCaliberFactor(Data[10]);
                    TmpRow["дата и время"] = dateAndTime;
                    TmpRow["причина"] = GetEventActivator(Data);
                    if ((string)TmpRowDataTypeSPL["FaultUnit"] != "")
                    {
                        // The unit "RL" shows a 1-based number from byte 14 instead of a scaled
                        // value: byte 14 = 2 gives "RL3". Any other non-empty unit gives, for
                        // example, "125.00 A".
                        if ((string)TmpRowDataTypeSPL["FaultUnit"] != "RL")
                            TmpRow["авар. парам."] = GetIKZ(Data) + " " + (string)TmpRowDataTypeSPL["FaultUnit"];
                        else
                            TmpRow["авар. парам."] = "RL" + (Data[14] + 1).ToString();
                    }
                    else
                    {
                        // An empty unit in the key table means the event has no fault parameter.
                        TmpRow["авар. парам."] = "------";
                    }
                    TmpRow["Маска дискр. входов"] = GetBIMask(Data);
                    m_EventDataSet.EventDataTable.Rows.Add(TmpRow);
                    m_backGroundWorker.ReportProgress(m_ProgressValue);
                }
                else
                {
                    m_backGroundWorker.ReportProgress(m_ProgressValue);
                }
            }
            // Second leg of the ring walk; it does not run when LastAddr is at or above EventCount
            // - 1. In that case the first loop alone may visit more than EventCount slots, which
            // is why ProgressChanged clamps the bar.
            for (int i = m_EventCount - 1; i > LastAddr; i--)
            {
                m_ProgressValue++;
                if (m_backGroundWorker.CancellationPending) { e.Cancel = true; return; }
                // Указатель на i-ую запись
                if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_EventSetReadRegAddr, (ushort)i))
                {
                    m_ModbusCore.PortClose();
                    // The error text includes the index register address, so a failed write can be
                    // told apart from a failed record read.
                    throw new DeviceCommunicationException("ошибка записи в устройство, адрес: " + m_EventSetReadRegAddr.ToString());
                }
                // Чтение i-ой записи
                byte[] Data = new byte[19];         // Дата и время + Тип СПЛ + Значение + Дискр входы
                if (!m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_EventRegAddr, ref Data,3))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения записи о событии");
                }
                // Формирование строки таблицы
                DataRow TmpRow = m_EventDataSet.EventDataTable.NewRow();
                // Запоминаем запись с таким ключом
                DataRow TmpRowDataTypeSPL = m_KeyEventDataTable.Rows.Find(Data[10]);
                string dateAndTime;
                dateAndTime = GetDateAndTime(Data);
                // The same skip rule as in the first loop: a row is added only when both the time
                // and the key are valid.
                if ((dateAndTime != "????????") & (GetEventActivator(Data) != "XXXX"))
                {
                    m_CaliberFactor = GetCaliberFactor(Data[10]);
                    TmpRow["дата и время"] = dateAndTime;
                    TmpRow["причина"] = GetEventActivator(Data);
                    if ((string)TmpRowDataTypeSPL["FaultUnit"] != "")
                    {
                        if ((string)TmpRowDataTypeSPL["FaultUnit"] != "RL")
                            TmpRow["авар. парам."] = GetIKZ(Data) + " " + (string)TmpRowDataTypeSPL["FaultUnit"];
                        else
                            TmpRow["авар. парам."] = "RL" + (Data[14] + 1).ToString();
                    }
                    else
                    {
                        TmpRow["авар. парам."] = "------";
                    }
                    TmpRow["Маска дискр. входов"] = GetBIMask(Data);
                    m_EventDataSet.EventDataTable.Rows.Add(TmpRow);
                    m_backGroundWorker.ReportProgress(m_ProgressValue);
                }
                else
                {
                    m_backGroundWorker.ReportProgress(m_ProgressValue);
                }
            }
            // A read that ends well closes the port too, as each failure above does.
            m_ModbusCore.PortClose();
        }

        /// <summary>
        /// Реакция системы на изменение прогресса
        /// </summary>
        /// <param name="sender">
        /// Отправитель
        /// </param>
        /// <param name="e">
        /// Параметры события
        /// </param>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reads the shared field, clamped to Maximum, so a count past EventCount cannot make
            // the bar's Value setter throw.
            m_progressBar.Value = Math.Min(m_ProgressValue, m_progressBar.Maximum);
        }
        #endregion
    }
}
