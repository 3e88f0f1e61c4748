using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Xml;
using System.Globalization;
using System.Windows.Forms;
using System.IO.Ports;
using ModbusCoreNS;
using DDBInterface;

namespace PluginEventHandler01
{
    public partial class EventHandleForm : Form, IPlugInUserActivator
    {
        private XmlNode m_HandlerXMLPropertyTable;
        private byte m_SlaveAddress;
        private ModbusCore m_ModbusCore;
        private float m_CaliberFactor;
        private EventDataSet m_EventDataSet;
        private BackgroundWorker m_backGroundWorker;
        private bool m_ProcessCanceled;
        private int m_ProgressValue;
        private int m_EventCount;
        private SortedList<byte, string> m_KeyEventLinker;
        private int m_EventRequestDataLength;
        private UInt16 m_EventRegAddr;
        private UInt16 m_LastEventRegAddr;
        private UInt16 m_EventSetReadRegAddr;
        private UInt16 m_KCTAddr;
        private int m_Weight;

        // конструктор формы 
        public EventHandleForm() 
        {
            InitializeComponent();
            // инициализируем переменные 
            m_KeyEventLinker = new SortedList<byte, string>();
            m_EventDataSet = new EventDataSet();
            // инициализируем вторую нить
            m_backGroundWorker = new BackgroundWorker();
            m_backGroundWorker.WorkerReportsProgress = true;
            m_backGroundWorker.WorkerSupportsCancellation = true;
            // подписываемся на события
            m_backGroundWorker.ProgressChanged += 
                new ProgressChangedEventHandler(this.ProgressChanged);
            m_backGroundWorker.DoWork += new DoWorkEventHandler(this.DoWork);
            m_backGroundWorker.RunWorkerCompleted += 
                new RunWorkerCompletedEventHandler(this.WorkerCompleted);
            this.Disposed += new EventHandler(this.Form_Disposed);
        }

        #region IPlugInUserActivator Members

        /// <summary>
        /// Stub function.  For use with modbus plugin dll files.
        /// </summary>
        void IPlugInUserActivator.StartPlugin()
        {

        }

        /// <summary>
        /// Reads the plugin settings and shows the event window.
        /// </summary>
        /// <param name="parameters">Array of objects with parameters for the plugin dll file. [0] ModbusCore, [1] Slave Id, [2] XmlNode with the plugin settings</param>
        void IPlugInUserActivator.StartPlugin(object[] parameters)
        {
            m_ModbusCore = (ModbusCore)parameters[0];
            m_SlaveAddress = (Byte)parameters[1];
            m_HandlerXMLPropertyTable = (XmlNode)parameters[2];
            // парсим данные из свойств плагина
            ParceXMLPropData(m_HandlerXMLPropertyTable);
            // показываем диалоговое окно 
            ShowDialog();
        }

        #endregion
        // разбирает данные из свойств плагина
        private void ParceXMLPropData(XmlNode xmlNode)
        {
            XmlNode parentNode = xmlNode.FirstChild;
            try
            {
                // Every attribute must be present and parse, and the values must fit their types.
                // Ports and addresses must fit in UInt16. A missing or bad value turns into the
                // single settings error below.
                m_EventCount = Int32.Parse(parentNode.Attributes["EventCount"].Value);
                m_EventRequestDataLength = Int32.Parse(parentNode.Attributes["DataLength"].Value);
                m_EventRegAddr = UInt16.Parse(parentNode.Attributes["EventRegAddr"].Value);
                m_LastEventRegAddr = UInt16.Parse(parentNode.Attributes["LastEventRegAddr"].Value);
                m_EventSetReadRegAddr = UInt16.Parse(parentNode.Attributes["EventSetAddr"].Value);
                m_Weight = Int32.Parse(parentNode.Attributes["Weight"].Value);
                m_KCTAddr = UInt16.Parse(parentNode.Attributes["KCTAddr"].Value);
                // The second child node holds the cause table. The first child holds the
                // attributes read above.
                MakeEventLinker(xmlNode.ChildNodes[1]);
            }
            catch (Exception) 
            { 
                throw new DeviceCommunicationException("ошибка настройки свойств плагина: " +
                                                    "Чтение событий. Обратитесь к разработчикам ПО");
            }

            // прописываем максимальные и минимальные значения ProgressBar'а
            m_progressBar.Minimum = 0;
            // The bar counts one step per slot, so its maximum is the total number of event slots.
            m_progressBar.Maximum = m_EventCount;
                
        }

        // сопоставляет байт возникновения события с его словесным описанием
        private void MakeEventLinker(XmlNode xmlNode)
        {
            m_KeyEventLinker.Clear();
            for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
            {
                string strEvent = xmlNode.ChildNodes[i].Attributes["Event"].Value;
                byte   keyEvent = Byte.Parse(xmlNode.ChildNodes[i].Attributes["Key"].Value);
                // SortedList.Add throws when a key repeats, so a duplicate Key in the settings
                // fails the whole setup.
                m_KeyEventLinker.Add(keyEvent, strEvent);
            }
        }

        // функция вычисляет дату и время события
        private string GetDateAndTime(byte[] Data)
        {
            // Record layout as read here: byte 1 is the year offset from 2000, then month and day,
            // byte 4 is not used, then hour, minute and second in bytes 5 to 7. Byte 10 holds the
            // cause key and bytes 11 to 14 the current.
            int Year   = Data[1];
            int Month  = Data[2];
            int Day    = Data[3];
            int Hour   = Data[5];
            int Minute = Data[6];
            int Second = Data[7];
            DateTime dayAndtime;
            try
            {
                // An all-zero or blank record gives month 0, so the DateTime constructor throws.
                // That throw is what marks the slot as empty.
                dayAndtime = new DateTime(Year + 2000, Month, Day, Hour, Minute, Second);
            }
            catch (Exception) { return "????????"; }
            CultureInfo curCultureInfo = CultureInfo.InvariantCulture;
            // The invariant culture fixes the "/" and ":" separators, so files written on machines
            // with different regional settings match each other.
            return dayAndtime.ToString("MM/dd/yyyy,HH:mm:ss", curCultureInfo);
        }

        // вычисляет калибровочный коэффициент
        private void CalcCaliberFactor()
        {
            byte[] data;
            // читаем данные из устройства
            data = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_KCTAddr,
                                                        1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            if (data == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения из данных из устройства");
            }
            // получаем данные
            UInt16 stage = ModbusCore.BufferToUInt16(data);
            // вычисляем калибровочный коэффициент
            m_CaliberFactor = (float)stage / m_Weight;
        }

        // вычисляен IK3
        private string GetIKZ(byte[] Data)
        {
            byte[] RawBytes = new byte[4];
            RawBytes[0] = Data[11];
            RawBytes[1] = Data[12];
            RawBytes[2] = Data[13];
            RawBytes[3] = Data[14];
            UInt32 RawValue = ModbusCore.BufferToUInt32(RawBytes);
            float IK3 = RawValue;
            IK3 = IK3 * m_CaliberFactor;
            NumberFormatInfo Format = new NumberFormatInfo();
            // A fresh NumberFormatInfo forces "." as the decimal point whatever the current
            // culture is. Example: 1234.5 is shown as "1234.50".
            Format.NumberDecimalSeparator = ".";
            return IK3.ToString("F2", Format);
        }

        // вычисляет событие, которое приводит к повреждению ТТ
        private string GetEventActivator(byte[] Data)
        {
            if (m_KeyEventLinker.ContainsKey(Data[10]))
                return m_KeyEventLinker[Data[10]];
            else
                return "XXXX";
        }

        // обработчик нажатия кнопки "Считать из устройства"
        private void m_buttonFrmDevice_Click(object sender, EventArgs e)
        {
            m_EventDataTableBindingSource.DataSource = null;
            // The table is cleared before the worker starts. Its rows are then filled on the
            // worker thread, while the binding source is detached so the grid does not watch the
            // table during the read.
            m_EventDataSet.EventDataTable.Rows.Clear();
            m_backGroundWorker.RunWorkerAsync();
            // The buttons stay disabled until WorkerCompleted, so a second read or a file load
            // cannot start while the worker is running.
            m_buttonFrmDevice.Enabled = false;
            m_buttonFrmFile.Enabled = false;
            m_buttonSaveFile.Enabled = false;
        }

        // обработчик нажатия кнопки "Считать из файла"
        private void m_buttonFrmFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog OpenFileDlg = new OpenFileDialog();
            OpenFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            OpenFileDlg.Filter = "evt Files (*.evt)|*.evt";
            
            if(OpenFileDlg.ShowDialog() == DialogResult.OK)
            {
                string FileName = OpenFileDlg.FileName;
                try
                {
                    // The file's rows replace the rows shown.
                    m_EventDataSet.Clear();
                    m_EventDataSet.ReadXml(FileName);
                    // инициализируем событиями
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
            if (m_backGroundWorker.IsBusy)
                m_backGroundWorker.CancelAsync();
            try
            {
                // Closing the port makes the pending Modbus call fail; DoWork stops at its next
                // record on CancellationPending.
                m_ModbusCore.PortClose();
            }
            catch (Exception) { }
            // This flag stops WorkerCompleted from rebinding the grid. DoWork resets it at the
            // start of each run, so it only affects the current read.
            m_ProcessCanceled = true;
        }

        private void m_buttonSaveFile_Click(object sender, EventArgs e)
        {
            SaveFileDialog SaveFileDlg = new SaveFileDialog();
            SaveFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SaveFileDlg.Filter = "evt Files (*.evt)|*.evt";
            if (SaveFileDlg.ShowDialog() == DialogResult.OK)
            {
                string FileName = SaveFileDlg.FileName;
                m_EventDataSet.WriteXml(FileName);
            }
        }

        private void Form_Disposed(object sender, EventArgs e)
        {
            if (m_backGroundWorker.IsBusy)
                m_backGroundWorker.CancelAsync();
            try
            {
                m_ModbusCore.PortClose();
            }
            catch (Exception) { }
            m_ProcessCanceled = true;
        }

        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_progressBar.Value = 0;
            m_buttonFrmDevice.Enabled = true;
            m_buttonFrmFile.Enabled = true;
            m_buttonSaveFile.Enabled = true;
            // проверка на ошибки
            // After Cancel or closing, the error of the read that the port close broke off is not shown.
            if (e.Error != null && !m_ProcessCanceled)
            {
                try
                {
                    // Every error that ended the read is shown with its message.
                    MessageBox.Show(e.Error.Message, "ошибка", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception) { }
            }

            // The grid is rebound only after a run that was not cancelled. A run that ended in an
            // error still rebinds and shows the rows read so far.
            if (!m_ProcessCanceled)
            {
                // инициализируем событиями
                m_EventDataTableBindingSource.DataSource = m_EventDataSet;
                m_EventDataTableBindingSource.DataMember = "EventDataTable";
            }
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            m_ProgressValue = 0;
            m_ProcessCanceled = false;
            
            // открываем порт
            if (!m_ModbusCore.PortOpen())
                throw new DeviceCommunicationException("невозможно открыть порт");

            // вычисляем калибровочный коэффициент
            CalcCaliberFactor();
            
            // определяем указатель на событие
            byte[] data = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_LastEventRegAddr,
                                                            1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            if (data == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения из устройства, адрес: " +
                                                        m_LastEventRegAddr.ToString());
            }

            UInt16 LastEventIndex = ModbusCore.BufferToUInt16(data);
            
            int i;
            // Walks back from the device's last-event pointer down to slot 0, so the newest record
            // is read first. The second loop then reads LastEventIndex+1 up to m_EventCount-1, which
            // wraps through the ring from oldest to newest. Example: pointer 3 with EventCount 10
            // gives the slot order 3,2,1,0,4,5,...,9.
            for (i = LastEventIndex; i >= 0; i-- )
            {
                // увеличиваем значение Progress Bar'а на 1
                m_ProgressValue = m_ProgressValue + 1;
                if (m_backGroundWorker.CancellationPending) { e.Cancel = true; return; }

                // записываем в устройство
                if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_EventSetReadRegAddr, (UInt16)i))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка записи в устройство, адрес: " +
                                                           m_EventSetReadRegAddr.ToString());
                }

                byte[] Data = new byte[19];
                // читаем данные из устройства
                if (!m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_EventRegAddr, ref Data, 3))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения записи о событии");
                }
                // проверка на пустую запись
                DataRow Event = m_EventDataSet.EventDataTable.NewRow();
                string EventTime = GetDateAndTime(Data);
                // A row is skipped when the date bytes give no valid DateTime or the cause byte
                // has no entry in the key table. Both checks compare against the exact marker
                // strings that GetDateAndTime and GetEventActivator return, so those literals must
                // stay in step.
                if (EventTime == "????????" | GetEventActivator(Data) == "XXXX")
                {
                    // если запись пустая, то продолжаем заполнять таблицу
                    m_backGroundWorker.ReportProgress(m_ProgressValue);
                    continue;
                }
                // прибавляем к записи новые данные
                Event["дата и время"] = EventTime;
                Event["причина"] = GetEventActivator(Data);
                Event["ток к.з."] = GetIKZ(Data);
                m_EventDataSet.EventDataTable.Rows.Add(Event);
                // сообщаем форме, что есть изменения данных
                m_backGroundWorker.ReportProgress(m_ProgressValue);
            }

            // читаем из устройства данные начиная с LastEventIndex + 1 
            for (i = LastEventIndex + 1; i < m_EventCount; i++)
            {
                m_ProgressValue = m_ProgressValue + 1;
                if (m_backGroundWorker.CancellationPending) { e.Cancel = true; return; }

                // записываем в устройство
                if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_EventSetReadRegAddr, (UInt16)i))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка записи в устройство, адрес: " +
                                                           m_EventSetReadRegAddr.ToString());
                }

                byte[] Data = new byte[19];
                // читаем данные из устройства
                if (!m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_EventRegAddr, ref Data, 3))
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения записи о событии");
                }
                // проверка на пустую запись
                DataRow Event = m_EventDataSet.EventDataTable.NewRow();
                string EventTime = GetDateAndTime(Data);
                if (EventTime == "????????" | GetEventActivator(Data) == "XXXX")
                {
                    // если запись пустая, то продолжаем заполнять таблицу
                    m_backGroundWorker.ReportProgress(m_ProgressValue);
                    continue;
                }
                // прибавляем к записи новые данные
                Event["дата и время"] = EventTime;
                Event["причина"] = GetEventActivator(Data);
                Event["ток к.з."] = GetIKZ(Data);
                m_EventDataSet.EventDataTable.Rows.Add(Event);
                m_backGroundWorker.ReportProgress(m_ProgressValue);
            }
            // A read that ends well closes the port too, as each failure above does.
            m_ModbusCore.PortClose();
        }

        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // This reads the shared counter and not e.ProgressPercentage. Progress can pass
            // m_EventCount when the pointer is at or above EventCount, so the bar stops at its
            // Maximum.
            m_progressBar.Value = Math.Min(m_ProgressValue, m_progressBar.Maximum);
        }

        // обработчик нажатия на крестик для закрытия формы
        private void EventHandleForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window also cancels the worker and closes the port. The same cleanup
            // then runs again on Dispose, and it is written so that running it twice does no harm.
            Form_Disposed(sender, e);
        }
    }
}
