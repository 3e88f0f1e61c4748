/*
 * Reads a device's stored event records over Modbus into a typed data set, shows them in a grid,
 * and saves or loads them as XML .evt files. The host calls StartPlugin with a ModbusCore, a slave
 * address and an XML settings node. Those settings give register addresses, a record count, a
 * calibration divisor and a key-to-text table, and then the form is shown modally. The device
 * button runs DoWork on a BackgroundWorker, which selects each record by writing its index, reads
 * it, decodes time, cause and current, and adds a row; ProgressChanged and WorkerCompleted update
 * the UI. Cancel, closing and disposal share one stop path that cancels the worker, closes the
 * port and sets m_ProcessCanceled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DDBInterface;
using System.Xml;
using ModbusCoreNS;
using System.ComponentModel;
using System.Data;

namespace PluginEventHandler01
{
    public partial class EventHandleFormUnixTime : Form, IPlugInUserActivator
    {
        #region Constructor+IPlugInUserActivatoer
        /// <summary>
        /// Builds the worker with progress and cancellation enabled and wires its three handlers,
        /// which together carry the whole device read.
        /// </summary>
        public EventHandleFormUnixTime()
        {
            InitializeComponent();
            m_KeyEventLinker = new SortedList<byte, String>();
            m_EventDataSet = new EventDataSet();
            m_backGroundWorker = new System.ComponentModel.BackgroundWorker();
            m_backGroundWorker.WorkerReportsProgress = true;
            m_backGroundWorker.WorkerSupportsCancellation = true;
            m_backGroundWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            m_backGroundWorker.DoWork += new DoWorkEventHandler(DoWork);
            m_backGroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
            // Disposal runs the same stop path as Cancel, so a read still running when the form
            // goes away is cancelled and its port closed.
            this.Disposed += new EventHandler(Form_Disposed);
        }
        #region IPlugInUserActivator Members
        /// <summary>
        /// The parameterless start does nothing and does not show the form; only the overload with
        /// parameters opens it.
        /// </summary>
        void IPlugInUserActivator.StartPlugin()
        { 
        }
        void IPlugInUserActivator.StartPlugin(object[] parameters)
        {
            #region Настройка параметров плагина
            // The array must hold, in this order, a ModbusCore, a boxed Byte and an XmlNode; a
            // slave address boxed as another type, such as Int32, makes the unboxing cast throw
            // InvalidCastException.
            m_ModbusCore = (ModbusCore)parameters[0];                         
            m_SlaveAddress = (byte)parameters[1];
            m_HandlerXMLPropertyTable = (XmlNode)parameters[2];
            ParceXMLPropData(m_HandlerXMLPropertyTable);
            #endregion
            // ShowDialog blocks until the form closes, so StartPlugin returns only after the user
            // is done with it.
            this.ShowDialog();
        }
        #endregion
        #endregion
        #region Парсинг XML Параметров плагина
        /// <summary>
        /// The first child of the node must carry all seven attributes, and the second child lists
        /// the key entries. Any missing attribute, bad number or bad key entry ends up as the one
        /// settings exception below, so the original cause is not kept.
        /// </summary>
        private void ParceXMLPropData(XmlNode xmlNode)
        {
            XmlNode deviceReadParamsNode = xmlNode.FirstChild;
            try
            {
                m_EventCount = Int32.Parse(deviceReadParamsNode.Attributes["EventCount"].Value);
                m_EventRequestDataLength = Int32.Parse(deviceReadParamsNode.Attributes["DataLength"].Value);
                m_EventRegAddr = UInt16.Parse(deviceReadParamsNode.Attributes["EventRegAddr"].Value);
                m_LastEventRegAddr = UInt16.Parse(deviceReadParamsNode.Attributes["LastEventRegAddr"].Value);
                m_EventSetReadRegAddr = UInt16.Parse(deviceReadParamsNode.Attributes["EventSetAddr"].Value);
                m_Weight = Int32.Parse(deviceReadParamsNode.Attributes["Weight"].Value);
                m_KCTAddr = UInt16.Parse(deviceReadParamsNode.Attributes["KCTAddr"].Value);
                MakeEventLinker(xmlNode.ChildNodes[1]);
            }
            catch (Exception)
            {
                throw new DeviceCommunicationException("ошибка настройки свойств плагина: Чтение событий. Обратитесь к разработчикам ПО");
            }
            // Reached only when parsing succeeded; the bar's maximum is the record count, the same
            // bound the second read loop runs up to.
            m_progressBar.Minimum = 0;
            m_progressBar.Maximum = m_EventCount;
        }
        /// <summary>
        /// Clearing first lets StartPlugin run again on the same form without Add throwing for keys
        /// already present. Each child must have Event and Key attributes; a Key above 255 or a key
        /// listed twice throws, and the caller turns that into its settings exception.
        /// </summary>
        private void MakeEventLinker(XmlNode xmlNode)
        {
            m_KeyEventLinker.Clear(); // Удаляет все пары ключ-значение из объекта IDictionary, который реализует этот метод.
            for (Int32 CycleVar = 0; CycleVar < xmlNode.ChildNodes.Count; CycleVar++)
            {
                String Event = xmlNode.ChildNodes[CycleVar].Attributes["Event"].Value;
                Byte Key = Byte.Parse(xmlNode.ChildNodes[CycleVar].Attributes["Key"].Value);
                m_KeyEventLinker.Add(Key, Event); // Добавляет в список SortedList указанные элементы ключа и значения. Эквивалентно методу Item (если ключ отсутствует).
            }
        }
        #endregion
        #region Вспомогательные функции
        /// <summary>
        /// Swaps each adjacent pair of bytes in place, so the caller's array changes; an odd last
        /// byte stays put. Example: {1, 2, 3, 4, 5} becomes {2, 1, 4, 3, 5}.
        /// </summary>
        private void SwapLowHighBytes(ref Byte[] Buffer)
        {
            for (Int32 CycleVar = 0; CycleVar < Buffer.Length / 2; CycleVar++)
            {
                Byte temp1 = Buffer[2 * CycleVar];
                Byte temp2 = Buffer[2 * CycleVar + 1];
                Buffer[2 * CycleVar] = temp2;
                Buffer[2 * CycleVar + 1] = temp1;
            }
        }
        #region Функции парсинга байтов данных события
        /// <summary>
        /// Swaps the whole record array in place before reading its first eight bytes as seconds
        /// since 1970-01-01. Because the array is shared, GetEventActivator and GetIKZ, called
        /// afterwards in DoWork, see the swapped bytes, so this call must come first.
        /// </summary>
        private String GetDateAndTime(Byte[] Data)
        {
            this.SwapLowHighBytes(ref Data);
            // BitConverter uses the machine's byte order; on a little-endian machine byte 0 after
            // the swap is the lowest byte of the count.
            ulong UnixTimeStemp = BitConverter.ToUInt64(Data, 0);
            System.DateTime Ti = new DateTime(1970, 1, 1, 0, 0, 0);
            try
            {
                // A count that would pass DateTime.MaxValue throws, and the sentinel returned then
                // makes DoWork skip the record. Example: 86400 gives 01/02/1970,00:00:00.
                Ti = Ti.AddSeconds(UnixTimeStemp);
            }
            catch (Exception)
            {
                return "????????";
            }
            System.Globalization.CultureInfo MyCultureInfo = System.Globalization.CultureInfo.InvariantCulture;
            // Invariant culture fixes the '/' and ':' separators whatever the user's locale; a
            // count of 0 gives 01/01/1970,00:00:00.
            return Ti.ToString("MM/dd/yyyy,HH:mm:ss", MyCultureInfo);
        }
        /// <summary>
        /// Reads one register at m_KCTAddr and divides it by the Weight setting to get the factor
        /// GetIKZ applies. Example: register 500 and Weight 1000 give 0.5. The division is in
        /// Single, so a Weight of 0 yields Infinity, or NaN when the register is also 0, rather
        /// than an exception.
        /// </summary>
        private void CalcCaliberFactor()
        {
            Byte[] Buffer = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_KCTAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            // A null buffer means the read failed; the port is closed here because the exception
            // ends DoWork before its own close.
            if (Buffer == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения из данных из устройства");
            }
            UInt16 CaliberValue = ModbusCore.BufferToUInt16(Buffer);
            m_CaliberFactor = (Single)CaliberValue / m_Weight;
        }
        /// <summary>
        /// Takes bytes 11 to 14 of the already swapped record as the raw current, scales it by
        /// m_CaliberFactor and formats it with two decimals and a point separator. Example: raw
        /// 1234 with factor 0.5 gives "617.00". The raw value is converted to Single, so above
        /// 16777216 it is rounded to a representable value.
        /// </summary>
        private String GetIKZ(Byte[] Data)
        {
            Byte[] CopyDataArray = new Byte[4];
            CopyDataArray[0] = Data[11];
            CopyDataArray[1] = Data[12];
            CopyDataArray[2] = Data[13];
            CopyDataArray[3] = Data[14];
            UInt32 IKZUInt32 = ModbusCore.BufferToUInt32(CopyDataArray);
            Single IKZSinge = IKZUInt32 * m_CaliberFactor;
            System.Globalization.NumberFormatInfo DecimalPoint = new System.Globalization.NumberFormatInfo();
            DecimalPoint.NumberDecimalSeparator = ".";
            return IKZSinge.ToString("F2", DecimalPoint);
        }
        /// <summary>
        /// Byte 10 of the swapped record is the cause key; a key absent from the settings table
        /// returns the sentinel that DoWork uses to skip the record.
        /// </summary>
        private String GetEventActivator(Byte[] Data)
        {
            if (m_KeyEventLinker.ContainsKey(Data[10]))
                return m_KeyEventLinker[Data[10]];
            else
                return "XXXX";
        }
        #endregion
        #endregion
        #region ButtonEvents
        /// <summary>
        /// Unbinds the grid before the worker adds rows on another thread; WorkerCompleted binds it
        /// again. The three buttons stay off until the worker finishes, so RunWorkerAsync is not
        /// called again while the worker is busy, which would throw.
        /// </summary>
        private void m_buttonFrmDevice_Click(object sender, EventArgs e)
        {
            this.m_EventDataTableBindingSource.DataSource = null;
            m_EventDataSet.EventDataTable.Rows.Clear();
            this.m_backGroundWorker.RunWorkerAsync();
            m_buttonFrmDevice.Enabled = false;
            m_buttonFrmFile.Enabled = false;
            m_buttonSaveFile.Enabled = false;
        }
        /// <summary>
        /// The set is cleared before ReadXml, so after a failed read the old rows are already gone;
        /// every failure is replaced by one DeviceCommunicationException.
        /// </summary>
        private void m_buttonFrmFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openFileDialog.Filter = "evt Files (*.evt)|*.evt";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                String FIleName = openFileDialog.FileName;
                try
                {
                    m_EventDataSet.Clear();
                    m_EventDataSet.ReadXml(FIleName);
                    m_EventDataTableBindingSource.DataSource = m_EventDataSet;
                    m_EventDataTableBindingSource.DataMember = "EventDataTable";
                }
                catch (Exception)
                {
                    throw new DeviceCommunicationException("невозможно прочитать данные из файла, файл поврежден");
                }
            }
        }
        private void m_buttonCancel_Click(object sender, EventArgs e)
        {
            // DoWork stops at its next record on CancellationPending; closing the port breaks off
            // the bus call in progress.
            if (m_backGroundWorker.IsBusy)
                m_backGroundWorker.CancelAsync();
            // Exceptions from PortClose are ignored so the flag below is set in every case.
            try
            {
                m_ModbusCore.PortClose();
            }
            catch (Exception)
            { }
            // This handler and WorkerCompleted both run on the UI thread, so setting the flag
            // after PortClose still happens before WorkerCompleted reads it.
            m_ProcessCanceled = true;
        }
        /// <summary>
        /// WriteXml with only a path writes the rows without an inline schema; the typed set
        /// supplies the schema when the load button reads the file back.
        /// </summary>
        private void m_buttonSaveFile_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.SaveFileDialog FileNameDialog = new SaveFileDialog();
            FileNameDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            FileNameDialog.Filter = "evt Files (*.evt)|*.evt";
            if (FileNameDialog.ShowDialog() == DialogResult.OK)
            {
                String fileName = FileNameDialog.FileName;
                m_EventDataSet.WriteXml(fileName);
            }
        }
        /// <summary>
        /// FormClosing calls this too, so it can run twice on one close; exceptions from PortClose
        /// are swallowed each time.
        /// </summary>
        private void Form_Disposed(object sender, EventArgs e)
        {
            if (m_backGroundWorker.IsBusy)
                m_backGroundWorker.CancelAsync();
            try
            {
                m_ModbusCore.PortClose();
            }
            catch (Exception)
            { }
            m_ProcessCanceled = true;
        }
        /// <summary>
        /// Runs on the UI thread after DoWork returns, throws or is cancelled; it resets the bar
        /// and re-enables the buttons the device button disabled.
        /// </summary>
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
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
            // The grid is rebound after a finished read and also after a failed one, showing the
            // rows read before the failure; after Cancel or closing it stays unbound.
            if (!m_ProcessCanceled)
            {
                m_EventDataTableBindingSource.DataSource = m_EventDataSet;
                m_EventDataTableBindingSource.DataMember = "EventDataTable";
            }
        }
        #endregion
        #region Функциональные делегаты фонового рабочего
        /// <summary>
        /// Runs on the worker thread. Opens the port, computes the calibration factor, reads the
        /// index of the newest record, then reads records from that index down to 0 and afterwards
        /// from index+1 up to EventCount-1. Example: EventCount 5 and index 2 read slots 2, 1, 0,
        /// 3, 4; with an index of EventCount or more the second loop does not run.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            m_ProgressValue = 0;
            // Resetting the flag clears a Cancel from an earlier run, so this run's result can be
            // shown.
            m_ProcessCanceled = false;
            Boolean Flag = m_ModbusCore.PortOpen();
            // The exception reaches WorkerCompleted as e.Error; the port did not open, so nothing
            // is closed.
            if (!Flag)
                throw new DeviceCommunicationException("невозможно открыть порт");
            Byte[] Buffer;
            // Done before the loops because GetIKZ uses the factor for every record.
            CalcCaliberFactor();
            Buffer = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_LastEventRegAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            if (Buffer == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения из устройства, адрес: " + m_LastEventRegAddr.ToString());
            }
                UInt16 LastEventDataIndex = ModbusCore.BufferToUInt16(Buffer); //последнее записанное событие в устройстве

                // For each index, the index is written to m_EventSetReadRegAddr and then 19 bytes
                // are read from m_EventRegAddr; a failed write or read closes the port and throws,
                // ending the run with e.Error.
                for (Int32 CycleVar = LastEventDataIndex; CycleVar >= 0; CycleVar--) //целью этого цикла является запись событий с устройства в новом порядке
                {
                    m_ProgressValue++;
                    // Checked before any bus call, so a cancelled run stops with e.Cancel set and
                    // the rows read so far remain in the table.
                    if (m_backGroundWorker.CancellationPending) { e.Cancel = true; return; }
                    Flag = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_EventSetReadRegAddr, (UInt16)CycleVar);
                    if (!Flag)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка записи в устройство, адрес: " + m_EventSetReadRegAddr.ToString());
                    }
                    Byte[] EventDataBuffer = new Byte[19];
                    Flag = m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_EventRegAddr, ref EventDataBuffer, 3);
                    if (!Flag)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения записи о событии");
                    }
                    DataRow dataRow = m_EventDataSet.EventDataTable.NewRow();
                    String strDataTime = GetDateAndTime(EventDataBuffer);
                    // GetDateAndTime has already swapped the buffer; GetEventActivator does not
                    // change it, so calling it again below gives the same text. Skipped records
                    // still advance the progress count.
                    if ((strDataTime == "????????") || ((GetEventActivator(EventDataBuffer) == "XXXX")))
                    {
                        this.m_backGroundWorker.ReportProgress(m_ProgressValue);
                        continue;
                    }
                    dataRow["дата и время"] = strDataTime;
                    dataRow["причина"] = GetEventActivator(EventDataBuffer);
                    dataRow["ток к.з."] = GetIKZ(EventDataBuffer);
                    m_EventDataSet.EventDataTable.Rows.Add(dataRow);
                    this.m_backGroundWorker.ReportProgress(m_ProgressValue);
                }
                // Same steps as the first loop, for the slots above the newest index.
                for (Int32 CycleVar = LastEventDataIndex + 1; CycleVar < m_EventCount; CycleVar++) //целью этого цикла является запись событий с устройства в новом порядке
                {
                    m_ProgressValue++;
                    if (m_backGroundWorker.CancellationPending) { e.Cancel = true; return; }
                    Flag = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_EventSetReadRegAddr, (UInt16)CycleVar);
                    if (!Flag)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка записи в устройство, адрес: " + m_EventSetReadRegAddr.ToString());
                    }
                    Byte[] EventDataBuffer = new Byte[19];
                    Flag = m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_EventRegAddr, ref EventDataBuffer, 3);
                    if (!Flag)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения записи о событии");
                    }
                    DataRow dataRow = m_EventDataSet.EventDataTable.NewRow();
                    String strDataTime = GetDateAndTime(EventDataBuffer);
                    if ((strDataTime == "????????") || ((GetEventActivator(EventDataBuffer) == "XXXX")))
                    {
                        this.m_backGroundWorker.ReportProgress(m_ProgressValue);
                        continue;
                    }
                    dataRow["дата и время"] = strDataTime;
                    dataRow["причина"] = GetEventActivator(EventDataBuffer);
                    dataRow["ток к.з."] = GetIKZ(EventDataBuffer);
                    m_EventDataSet.EventDataTable.Rows.Add(dataRow);
                    this.m_backGroundWorker.ReportProgress(m_ProgressValue);
                }
            // A read that ends well closes the port too, as each failure above does.
            m_ModbusCore.PortClose();
        }
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // This uses the shared counter, not e.ProgressPercentage. It passes m_EventCount when
            // the pointer is at or above EventCount, so the bar stops at its Maximum.
            m_progressBar.Value = Math.Min(m_ProgressValue, m_progressBar.Maximum);
        }
        #endregion
        #region FormEvents
        /// <summary>
        /// Stops the worker and closes the port as soon as closing starts, before the form is
        /// disposed.
        /// </summary>
        private void EventHandleForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Form_Disposed(sender, e);
        }
        #endregion
        #region Параметры формы и плагина
        private XmlNode m_HandlerXMLPropertyTable;
        private Byte m_SlaveAddress;
        private ModbusCore m_ModbusCore;
        #region Параметры плагина
        /// <summary>
        /// Set by CalcCaliberFactor at the start of each device read and used by GetIKZ.
        /// </summary>
        private Single m_CaliberFactor;
        private EventDataSet m_EventDataSet;
        private BackgroundWorker m_backGroundWorker;
        /// <summary>
        /// Written by DoWork on the worker thread and by Cancel and closing on the UI thread;
        /// WorkerCompleted reads it to decide on the error box and rebinding.
        /// </summary>
        private Boolean m_ProcessCanceled;
        /// <summary>
        /// Counts records visited, skipped ones included; written by the worker and read by
        /// ProgressChanged.
        /// </summary>
        private Int32 m_ProgressValue;
        #region параметры устройства
        /// <summary>
        /// Number of record slots; bounds the second loop and is the progress bar maximum.
        /// </summary>
        private Int32 m_EventCount;
        /// <summary>
        /// Maps the cause key byte of a record to the text shown in the grid.
        /// </summary>
        private SortedList<Byte, String> m_KeyEventLinker;
        private Int32 m_EventRequestDataLength;
        private UInt16 m_EventRegAddr;
        private UInt16 m_LastEventRegAddr;
        private UInt16 m_EventSetReadRegAddr;
        private UInt16 m_KCTAddr;
        /// <summary>
        /// Divisor for the calibration register, parsed from the Weight attribute.
        /// </summary>
        private Int32 m_Weight;
        #endregion
        #endregion
        #endregion
    }
}
