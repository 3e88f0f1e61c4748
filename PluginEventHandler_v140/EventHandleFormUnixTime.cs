/*
 * Reads event and fault records from a device over Modbus and shows them in two read-only grids on
 * a modal dialog; it can also save the rows to an XML ".evt" file and load them back. StartPlugin
 * receives the Modbus link, slave address, XML settings node and calling document, builds the
 * controls and worker, parses the settings and then blocks in ShowDialog. The device button clears
 * both tables and starts the background worker. DoWork opens the port, loads signal names and
 * channel transformation ratios, then walks the event ring buffer and the fault ring buffer,
 * decoding each 72-byte record into a table row. WorkerCompleted, back on the UI thread,
 * re-enables the buttons and rebinds the grids unless Cancel or closing set m_ProcessCanceled. The
 * settings parse must run before any read, because it creates the buffer descriptions and channel
 * properties the worker uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using DDBInterface;
using ModbusCoreNS;
using Talvania;
using Ut = DDBInterface.DataConversionUtils;

namespace PluginEventHandler_v140
{
    public class EventHandleFormUnixTime : Form, IPlugInUserActivator
    {
        /// <summary>
        /// GetEventActivator returns this text when a signal id has no name, and ReadEventData
        /// drops any record whose cause maps to it.
        /// </summary>
        public const string cs_BadSigID_Indic = "----";
        public const string cs_UndefVal = "----";
        /// <summary>
        /// These strings are used as column names when rows are filled by indexer and as the grids'
        /// DataPropertyName, so each must match a column name in EventDataSet's tables.
        /// </summary>
        public const string cs_EvAt_DateTime = "Дата и время";
        public const string cs_EvAt_Cause = "Причина";
        public const string cs_EvAt_Ia = "Ток Ia";
        public const string cs_EvAt_Ib = "Ток Ib";
        public const string cs_EvAt_Ic = "Ток Ic";
        public const string cs_EvAt_3I0 = "Ток 3I0";
        public const string cs_EvAt_Ua = "Напряжение Ua/Uab";
        public const string cs_EvAt_Ub = "Напряжение Ub/Ubc";
        public const string cs_EvAt_Uc = "Напряжение Uc/Uca";
        public const string cs_EvAt_3U0 = "Напряжение 3U0";
        public const string cs_EvAt_DiBF = "Маска дискр. входов";
        public const string cs_EvAt_DoBF = "Маска дискр. выходов";
        public const string cs_EvAt_Dur = "Длительность";



        /// <summary>
        /// Attribute names read from the second child of the settings node and from each of its
        /// per-channel children.
        /// </summary>
        public const string cs_AnTAt_RelativePhases = "RelativePhases";
        public const string cs_AnTAt_BaseChanIndex = "BaseChanIndex";
        public const string cs_AnPrAt_KtrAddr = "KtrAddr";
        public const string cs_AnPrAt_Mod_K_Imid = "Mod_K_Imid";
        public const string cs_AnPrAt_MinModToShow = "MinModToShow";
        public const string cs_AnPrAt_Ph_K_Imid = "Ph_K_Imid";

        XmlNode m_HandlerXMLPropertyTable;
        byte m_SlaveAddress;
        ModbusCore m_ModbusCore;
        EventDataSet m_EventDataSet;
        BackgroundWorker m_backGroundWorker;
        /// <summary>
        /// Set by Cancel and by closing, and reset at the start of DoWork; while true,
        /// WorkerCompleted neither shows the worker's error nor rebinds the grids.
        /// </summary>
        bool m_ProcessCanceled;
        /// <summary>
        /// Running count passed to ReportProgress: 0 during the configuration phase, then 100, then
        /// one more per record read, whether the record is kept or dropped.
        /// </summary>
        int m_ProgressValue;
        int m_EventRequestDataLength;
        /// <summary>
        /// Number of bits printed for the discrete input and output masks, taken from the DiNum and
        /// DoNum settings.
        /// </summary>
        int m_DiNum;
        int m_DoNum;

        /// <summary>
        /// One entry per child of the constants node; ReadEventData reads entries 0 to 7, one per
        /// analog channel in record order.
        /// </summary>
        AnChanProp[] AnChPropAr;
        /// <summary>
        /// Index into a record's phase array whose angle becomes the zero reference when relative
        /// phases are on; defaults to 0.
        /// </summary>
        int BaseAnChanIndex;
        bool fRelPhase; // Задание угла  0 Абсолютное; 1 Относительное


        /// <summary>
        /// One descriptor per ring buffer; fHas_dT is true only for events, and it picks the
        /// destination table and whether a duration column is written.
        /// </summary>
        EvRecCollectionStatistics m_EvRStat;
        EvRecCollectionStatistics m_FlRStat;

        private DataTable m_KeyEventDataTable;

        /// <summary>
        /// Register addresses for the signal-name tables, parsed from the settings and passed to
        /// FillSynchronousSigDB in DoWork.
        /// </summary>
        LogSigDeviceInterface m_LogSigDevI;
        FlexLogicSigDB m_SynchSigDB;
        Document m_CallerDoc; //  Вызывающий документ

        private DataGridView m_EvDataGridView;
        private GroupBox groupBox1;
        private Button m_buttonFrmFile;
        private Button m_buttonFrmDevice;
        private Button m_buttonCancel;
        private ProgressBar m_progressBar;
        private Button m_buttonSaveFile;
        private BindingSource m_EventDataTableBindingSource;
        private DataGridViewTextBoxColumn токКзDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn датаИВремяDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn причинаDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn Tok_Ia_DataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn Tok_Ib_DataGridViewTextBoxColumn;
        private TabControl m_EvFailTabControl;
        private TabPage EvTabPage;
        private TabPage FailTabPage;
        private DataGridView m_FailDataGridView;
        private BindingSource m_FailDataTableBindingSource;
        private DataGridViewTextBoxColumn датаИВремяDataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn причинаDataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn токIaDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn токIbDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn токIcDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn ток3I0DataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn напряжениеUaUabDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn напряжениеUbUbcDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn напряжениеUcUcaDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn напряжение3U0DataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn маскаДискрВходовDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn маскаДискрВыходовDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn длительностьDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn датаИВремяDataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn причинаDataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn токIaDataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn токIbDataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn токIcDataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn ток3I0DataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn напряжениеUaUabDataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn напряжениеUbUbcDataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn напряжениеUcUcaDataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn напряжение3U0DataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn маскаДискрВходовDataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn маскаДискрВыходовDataGridViewTextBoxColumn1;
        private IContainer components = null;

        /// <summary>
        /// Builds nothing; the controls, data set and worker are created only by
        /// StartPlugin(object[]) through InitEventHandler.
        /// </summary>
        public EventHandleFormUnixTime()
        {
        }

        #region Override default event handle methodes

        /// <summary>
        /// This overload does nothing and shows no dialog.
        /// </summary>
        void IPlugInUserActivator.StartPlugin()
        {
        }
        /// <summary>
        /// Expects, in order, a ModbusCore, a boxed byte slave address, the XmlNode settings table
        /// and the calling Document; a boxed int in slot 1 fails the cast. InitEventHandler must
        /// come first because it creates the buttons that are used below.
        /// </summary>
        void IPlugInUserActivator.StartPlugin(object[] parameters)
        {
            InitEventHandler();
            m_ModbusCore = (ModbusCore)parameters[0];
            m_SlaveAddress = (byte)parameters[1];
            m_HandlerXMLPropertyTable = (XmlNode)parameters[2];
            m_CallerDoc = (Document)parameters[3];
            m_SynchSigDB = m_CallerDoc.m_LogSigDB;

            // The device button stays disabled unless CheckWareVersion returns true; an exception
            // from that check is shown and also leaves the button disabled.
            m_buttonFrmDevice.Enabled = false;
            try
            {
                if (m_CallerDoc.CheckWareVersion()) m_buttonFrmDevice.Enabled = true;
            }
            catch (Exception MsgE)
            {
                MessageBox.Show(MsgE.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // A bad settings node makes this throw DeviceCommunicationException, so the dialog is
            // never shown.
            ParceXMLPropData(m_HandlerXMLPropertyTable);
            this.ShowDialog();
        }

        #endregion

        /// <summary>
        /// InitializeComponent already creates one EventDataSet and binds both binding sources to
        /// it. The line after it replaces the field with a new set, so the grids keep the first set
        /// until a file load or a finished device read rebinds them to this one.
        /// </summary>
        private void InitEventHandler()
        {
            this.InitializeComponent();
            m_EventDataSet = new EventDataSet();
            // Progress and completion events are raised on the UI thread that calls
            // RunWorkerAsync, so the handlers may touch controls directly; DoWork runs on a pool
            // thread.
            m_backGroundWorker = new BackgroundWorker();
            m_backGroundWorker.WorkerReportsProgress = true;
            m_backGroundWorker.WorkerSupportsCancellation = true;
            m_backGroundWorker.ProgressChanged += ProgressChanged;
            m_backGroundWorker.DoWork += DoWork;
            m_backGroundWorker.RunWorkerCompleted += WorkerCompleted;
        }

        // Создать экземпляр дата-таблицы содержащей ключи событий
        // Необходима для упрощенного взаимодействия  (постоянного) со специнициализированными событиями
        // Например с событиями цифрового однопозиционного  регистратора DFL                
        private void DefinteEventKeyDataTable()
        {
            // Key is the primary key so that Rows.Find in GetCaliberFactor can look rows up;
            // adding a duplicate key throws a constraint exception.
            this.m_KeyEventDataTable = new DataTable();
            DataColumn KeyDataColumn = new DataColumn("Key", System.Type.GetType("System.Byte"));
            DataColumn EventDataColumn = new DataColumn("Event", System.Type.GetType("System.String"));
            DataColumn FaultUnitColumn = new DataColumn("FaultUnit", System.Type.GetType("System.String"));
            DataColumn WeightColumn = new DataColumn("Weight", System.Type.GetType("System.UInt32"));
            DataColumn MTFctrAddrColumn = new DataColumn("MTFctrAddr", System.Type.GetType("System.UInt16"));
            DataColumn[] ColumnAr = new DataColumn[] { KeyDataColumn, EventDataColumn, FaultUnitColumn, WeightColumn, MTFctrAddrColumn };
            this.m_KeyEventDataTable.Columns.AddRange(ColumnAr);
            DataColumn[] PrimaryKeyColumnAr = new DataColumn[] { KeyDataColumn };
            this.m_KeyEventDataTable.PrimaryKey = PrimaryKeyColumnAr;
        }

        /// <summary>
        /// Expects the first child to hold the general attributes and the second child to hold the
        /// phase options, with one child per analog channel. Counts go through int.Parse, and
        /// addresses and bit counts go through Ut.ParseInt32_Allow0x. A missing attribute or a bad
        /// number anywhere is replaced by one DeviceCommunicationException, and the original error
        /// is lost.
        /// </summary>
        private void ParceXMLPropData(XmlNode xmlNode)
        {
            // A fixed "." separator makes values such as "0.01" parse the same way under a culture
            // whose decimal separator is a comma.
            NumberFormatInfo NmbrFmtInfo = new NumberFormatInfo();
            NmbrFmtInfo.NumberDecimalSeparator = ".";
            XmlNode GenChild = xmlNode.FirstChild;
            try
            {
                m_EvRStat = new EvRecCollectionStatistics();
                m_FlRStat = new EvRecCollectionStatistics();
                m_LogSigDevI = new LogSigDeviceInterface();

                m_EvRStat.fHas_dT = true;
                m_EvRStat.RecNum = int.Parse(GenChild.Attributes["EventCount"].Value);
                m_EventRequestDataLength = int.Parse(GenChild.Attributes["DataLength"].Value);
                m_DiNum = Ut.ParseInt32_Allow0x(GenChild.Attributes["DiNum"].Value);
                m_DoNum = Ut.ParseInt32_Allow0x(GenChild.Attributes["DoNum"].Value);

                // The casts to ushort silently keep only the low 16 bits of larger numbers.
                m_EvRStat.Addr0 = (ushort)Ut.ParseInt32_Allow0x(GenChild.Attributes["EventRegAddr"].Value);
                m_EvRStat.LastRecAddr = (ushort)Ut.ParseInt32_Allow0x(GenChild.Attributes["LastEventRegAddr"].Value);

                m_FlRStat.fHas_dT = false;
                m_FlRStat.RecNum = int.Parse(GenChild.Attributes["FailCount"].Value);
                m_FlRStat.Addr0 = (ushort)Ut.ParseInt32_Allow0x(GenChild.Attributes["FailRegAddr"].Value);
                m_FlRStat.LastRecAddr = (ushort)Ut.ParseInt32_Allow0x(GenChild.Attributes["LastFailRegAddr"].Value);

                m_LogSigDevI.IntSigNumAddr = (ushort)Ut.ParseInt32_Allow0x(GenChild.Attributes["IntSigNumAddr"].Value);
                m_LogSigDevI.IntSigAddr0 = (ushort)Ut.ParseInt32_Allow0x(GenChild.Attributes["IntSigAddr0"].Value);
                m_LogSigDevI.ExtSigNum = (ushort)Ut.ParseInt32_Allow0x(GenChild.Attributes["ExtSigNum"].Value);
                m_LogSigDevI.ExtSigAddr0 = (ushort)Ut.ParseInt32_Allow0x(GenChild.Attributes["ExtSigAddr0"].Value);

                XmlNode ConstantChild = xmlNode.ChildNodes[1];

                // Only the two phase options on the constants node may be absent; every
                // per-channel attribute is required.
                fRelPhase = false; // Абсолютные углы
                if (ConstantChild.Attributes[cs_AnTAt_RelativePhases] != null)
                {
                    // Only the exact value "+" turns relative angles on; any other value keeps
                    // them absolute.
                    if (ConstantChild.Attributes[cs_AnTAt_RelativePhases].Value == "+") fRelPhase = true;
                }

                BaseAnChanIndex = 0; // Канал UA по умолчанию
                if (ConstantChild.Attributes[cs_AnTAt_BaseChanIndex] != null)
                    BaseAnChanIndex = Ut.ParseInt32_Allow0x(ConstantChild.Attributes[cs_AnTAt_BaseChanIndex].Value);


                AnChPropAr = new AnChanProp[ConstantChild.ChildNodes.Count];

                for (int i = 0; i < ConstantChild.ChildNodes.Count; i++)
                {
                    XmlNode AnChPropNode = ConstantChild.ChildNodes[i];

                    this.AnChPropAr[i] = new AnChanProp();
                    this.AnChPropAr[i].KtrAddr = (ushort)Ut.ParseInt32_Allow0x(AnChPropNode.Attributes[cs_AnPrAt_KtrAddr].Value);
                    this.AnChPropAr[i].Mod_K_Imid = double.Parse(AnChPropNode.Attributes[cs_AnPrAt_Mod_K_Imid].Value, NmbrFmtInfo);
                    this.AnChPropAr[i].MinValToShow = double.Parse(AnChPropNode.Attributes[cs_AnPrAt_MinModToShow].Value, NmbrFmtInfo);
                    this.AnChPropAr[i].Ph_K_Imid = double.Parse(AnChPropNode.Attributes[cs_AnPrAt_Ph_K_Imid].Value, NmbrFmtInfo);
                }
            }
            catch (Exception)
            {
                throw new DeviceCommunicationException("ошибка настройки свойств плагина: Чтение событий. Обратитесь к разработчикам ПО");
            }

            // The first 100 steps cover the configuration phase, and each record read adds one
            // step; for example, EventCount 200 and FailCount 50 give a maximum of 350.
            m_progressBar.Minimum = 0;
            m_progressBar.Maximum = 100 + m_FlRStat.RecNum + m_EvRStat.RecNum;
        }

        /// <summary>
        /// Uses a DateTime at the epoch only as a clock face, so the hour field covers a single
        /// day. For example, 3723045 ms gives 3723 s and 45 ms, which prints as "01:02:03.045".
        /// </summary>
        private string PrintWithinDayDuration(int MsWithinDay)
        {
            DateTime EpochDT = new DateTime(1970, 1, 1, 0, 0, 0);
            CultureInfo InvC = CultureInfo.InvariantCulture;
            int Sec = MsWithinDay / 1000;
            int Ms = MsWithinDay % 1000;
            EpochDT = EpochDT.AddSeconds(Sec);
            return EpochDT.ToString("HH:mm:ss", InvC) + "." + Ms.ToString("000");
        }

        /// <summary>
        /// Picks one of three formats. Below one second it prints "ΔT=999 мс". Below one day it
        /// prints a clock time. Otherwise it prints whole days plus a clock time; for example,
        /// 90061001 ms gives 1 day and a remainder of 3661001 ms, which prints as "ΔT=1 дней
        /// 01:01:01.001".
        /// </summary>
        private string PrintDuration(uint Dur)
        {
            const int SecInDay = 24 * 60 * 60; // 24 hour * 60 min * 60 sec
            StringBuilder StrBld = new StringBuilder(100);
            string StrDur = "ΔT=";

            if (Dur < 1000)
            {
                return StrDur + Dur.ToString() + " мс";
            }

            // 86,400,000 ms per day fits in uint, so there is no overflow here or in CycleTime *
            // CycleNum, which never exceeds Dur.
            uint CycleTime = (uint)SecInDay * 1000;
            if (Dur < CycleTime)
            {
                return StrDur + PrintWithinDayDuration((int)Dur);
            }

            uint CycleNum = Dur / CycleTime;
            uint WPartDurMs = Dur - CycleTime * CycleNum;
            return StrDur + CycleNum.ToString() + " дней " + PrintWithinDayDuration((int)WPartDurMs);
        }

        /// <summary>
        /// Swaps the two bytes of each 16-bit word in place; the last byte of an odd-length buffer
        /// is left unchanged.
        /// </summary>
        private void SwapLowHighBytes(ref byte[] Buffer)
        {
            for (int i = 0; i < Buffer.Length / 2; i++)
            {
                byte B = Buffer[2 * i];
                byte HB = Buffer[2 * i + 1];

                Buffer[2 * i] = HB;
                Buffer[2 * i + 1] = B;
            }
        }

        //  Безопасная функция,
        //  на выходе байты @UnixSec @UnixMs - банарные данные как один 64битный беззнаковый целочисленный тип - UInt64
        private string GetDateAndTime_Lx12x(byte[] UnixSecPlusMsBytes)
        {
            // Works on a copy so the caller's buffer keeps its order. At least 10 bytes are
            // needed: bytes 0 to 7 become the 64-bit seconds and bytes 8 to 9 become the
            // milliseconds, read in the machine's byte order after the swap.
            byte[] CL_UnixSecPlusMsBytes = new byte[UnixSecPlusMsBytes.Length];
            UnixSecPlusMsBytes.CopyTo(CL_UnixSecPlusMsBytes, 0);
            SwapLowHighBytes(ref CL_UnixSecPlusMsBytes);
            UInt64 UnixSecPlusMs = BitConverter.ToUInt64(CL_UnixSecPlusMsBytes, 0);
            UInt16 Ms = BitConverter.ToUInt16(CL_UnixSecPlusMsBytes, 8);
            return Ut.GetDateAndTime(UnixSecPlusMs, Ms);
        }


        //  Для записи в таблицу доступен только числовой калибровочный коэффициент причины.
        private float GetCaliberFactor(byte Key)
        {
            // The key must be in m_KeyEventDataTable; Find returns null for an absent key, and the
            // indexing below then fails. The result is the register value divided by Weight; for
            // example, 1500 with Weight 1000 gives 1.5.
            DataRow FoundRow = m_KeyEventDataTable.Rows.Find(Key);
            byte[] RData = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, (ushort)FoundRow["MTFctrAddr"], 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            if (RData == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения из данных из устройства");
            }
            ushort intCaliber = ModbusCore.BufferToUInt16(RData);
            return intCaliber / (float)(uint)FoundRow["Weight"];
        }


        // Безопасная функия
        // Выдает двоичное изображение поля битов для записи в таблицу
        private string BitFieldToString(uint Di, int BitsNum)
        {
            // Character i shows bit i, so the lowest bit comes first; for example, Di = 5 with
            // BitsNum 4 gives "1010". Setting Length to Capacity creates the slots the indexer
            // writes into.
            StringBuilder StrBldr = new StringBuilder(BitsNum);
            StrBldr.Length = StrBldr.Capacity;
            for (int i = 0; i < BitsNum; i++)
            {
                if ((Di & (1 << i)) == 0) StrBldr[i] = '0';
                else StrBldr[i] = '1';
            }
            return StrBldr.ToString();
        }

        // Безопасная функия
        // Выдает двоичное изображение поля битов для записи в таблицу когда данные битового поля представлены набором байт
        private string GetBIMask(byte[] EventDataBuffer)
        {
            const int BitsNum = 8;
            const int FirstBitsInd = 16;

            // Looks only at byte 16 of the buffer, so the buffer needs at least 17 bytes. Bits
            // print lowest first with a space after the fourth; for example, 0x21 gives "1000
            // 0100".
            byte Mask = EventDataBuffer[FirstBitsInd];
            byte BitVal = 0x01;
            string MaskStr = "";

            for (int i = 0; i < BitsNum; i++)
            {
                byte resB = (byte)(Mask & BitVal);
                if (resB == 0) MaskStr += "0";
                else MaskStr += "1";
                BitVal <<= 1;
                if (i == 3) MaskStr += " ";
            }
            return MaskStr;
        }

        private string GetEventActivator(ushort SigUserId)
        {
            // Any exception from the name lookup becomes cs_BadSigID_Indic, so an unknown id makes
            // the caller skip the record instead of failing the read.
            try
            {
                return m_SynchSigDB.GetSigName(SigUserId);
            }
            catch
            {
                return cs_BadSigID_Indic;
            }
        }

        private void m_buttonFrmDevice_Click(object sender, EventArgs e)
        {
            // The binding sources are detached before the worker adds rows from its own thread;
            // disabling the buttons prevents a second RunWorkerAsync while the worker is busy,
            // which would throw. WorkerCompleted re-enables them.
            m_EventDataTableBindingSource.DataSource = null;
            m_FailDataTableBindingSource.DataSource = null;
            m_buttonFrmDevice.Enabled = false;
            m_buttonFrmFile.Enabled = false;
            m_buttonSaveFile.Enabled = false;
            m_EventDataSet.EventDataTable.Rows.Clear();
            m_EventDataSet.FailDataTable.Rows.Clear();
            m_backGroundWorker.RunWorkerAsync();
        }

        private void m_buttonFrmFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog OpnDlg = new OpenFileDialog();
            OpnDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            OpnDlg.Filter = "evt Files (*.evt)|*.evt";
            if (OpnDlg.ShowDialog() == DialogResult.OK)
            {
                string FName = OpnDlg.FileName;
                try
                {
                    // DTDs are prohibited and no resolver is set, so the file is read without DTD
                    // processing or external lookups. Any failure, including a file of the wrong
                    // shape, is rethrown as DeviceCommunicationException from this click handler.
                    XmlReaderSettings RdSettings = new XmlReaderSettings();
                    RdSettings.DtdProcessing = DtdProcessing.Prohibit;
                    RdSettings.XmlResolver = null;
                    using (XmlReader XmlRd = XmlReader.Create(FName, RdSettings))
                    {
                        // The file's rows replace the rows shown.
                        m_EventDataSet.Clear();
                        m_EventDataSet.ReadXml(XmlRd);
                    }
                    // Rebinding is needed because a device read, especially a cancelled one, may
                    // have left both binding sources detached.
                    m_EventDataTableBindingSource.DataSource = m_EventDataSet;
                    m_EventDataTableBindingSource.DataMember = "EventDataTable";
                    m_FailDataTableBindingSource.DataSource = m_EventDataSet;
                    m_FailDataTableBindingSource.DataMember = "FailDataTable";
                }
                catch (Exception)
                {
                    throw new DeviceCommunicationException("невозможно прочитать данные из файла, файл поврежден");
                }
            }
        }

        private void m_buttonCancel_Click(object sender, EventArgs e)
        {
            // DoWork never checks CancellationPending, so it is closing the port that makes the
            // pending Modbus call fail and end the worker. WorkerCompleted is queued to this UI
            // thread and runs only after this handler returns, so it sees the flag already set.
            // After a cancel the grids stay detached until the next load.
            if (m_backGroundWorker.IsBusy) m_backGroundWorker.CancelAsync();
            try
            {
                m_ModbusCore.PortClose();
            }
            catch (Exception) { };
            m_ProcessCanceled = true;
        }

        private void m_buttonSaveFile_Click(object sender, EventArgs e)
        {

            SaveFileDialog SaveDlg = new SaveFileDialog();
            SaveDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SaveDlg.Filter = "evt Files (*.evt)|*.evt";
            if (SaveDlg.ShowDialog() == DialogResult.OK)
            {
                string FName = SaveDlg.FileName;
                // WriteXml(string) writes the rows of both tables without a schema, and the file
                // button reads such a file back into EventDataSet's own schema.
                m_EventDataSet.WriteXml(FName);
            }
        }

        private void Form_Closing(object sender, FormClosingEventArgs e)
        {
            // Does the same as Cancel and does not wait for the worker to finish before the form
            // closes.
            if (m_backGroundWorker.IsBusy) m_backGroundWorker.CancelAsync();
            try
            {
                m_ModbusCore.PortClose();
            }
            catch (Exception) { };
            m_ProcessCanceled = true;
        }

        //  Событие завершения чтения данных из устройства или из файла
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs only after a device read, since a file load does not use the worker.
            m_progressBar.Value = 0;
            m_buttonFrmDevice.Enabled = true;
            m_buttonFrmFile.Enabled = true;
            m_buttonSaveFile.Enabled = true;
            // Проверка завершения ошибками
            // After Cancel or closing, the error of the read that the port close broke off is not shown.
            if (e.Error != null && !m_ProcessCanceled)
            {
                try
                {
                    // Any other exception type fails this cast, and the catch below then shows the
                    // exception's full text instead.
                    DeviceCommunicationException DevCE = (DeviceCommunicationException)e.Error;
                    MessageBox.Show(DevCE.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception)
                {
                    MessageBox.Show("При чтении произошла ошибка. " + e.Error.ToString(), "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error); ;
                }
            }

            // After a cancel, the rows read so far stay in the data set but are not shown.
            if (!m_ProcessCanceled)
            {
                m_EventDataTableBindingSource.DataSource = m_EventDataSet;
                m_EventDataTableBindingSource.DataMember = "EventDataTable";
                m_FailDataTableBindingSource.DataSource = m_EventDataSet;
                m_FailDataTableBindingSource.DataMember = "FailDataTable";
            }
        }


        private void FillKtrInPropArray()
        {
            // Reads one register per distinct KtrAddr and copies the value to every channel
            // sharing that address. For example, four channels at one address and four at another
            // cost two reads. Any exception closes the port and is rethrown with the original
            // text.
            bool[] IsKtrReadAr = new bool[AnChPropAr.Length];
            try
            {
                for (int i = 0; i < IsKtrReadAr.Length; i++) IsKtrReadAr[i] = false;


                for (int i = 0; i < IsKtrReadAr.Length; i++)
                {
                    if (IsKtrReadAr[i] == false)
                    {
                        byte[] Ktr_Bc = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, this.AnChPropAr[i].KtrAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
                        this.AnChPropAr[i].Ktr = ModbusCore.BufferToUInt16(Ktr_Bc);

                        //  Прогон метода по остальным каналам и заполнение всех
                        // Ток и напряжение могут быть зашиты в одном модуле и разными Ктр
                        for (int j = 0; j < this.AnChPropAr.Length; j++)
                        {
                            if (AnChPropAr[j].KtrAddr == AnChPropAr[i].KtrAddr)
                            {
                                AnChPropAr[j].Ktr = AnChPropAr[i].Ktr;
                                IsKtrReadAr[j] = true;
                            }
                        }
                    }
                }
            }
            catch (Exception Excep)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("Не удалось прочитать Kтр аналоговых каналов. " + Excep.ToString());
            }
        }

        private UInt16 GetRelativePhase(int Ph, int RefPh, double Ph_K_Imid)
        {
            // Ph_K_Imid is degrees per raw unit, so its inverse, rounded, is units per degree. For
            // example, 0.1 gives 10 units and a full turn of 3600; Ph 100 with RefPh 3500 gives
            // -3400, and adding 3600 gives 200. Only one turn is added or removed, and a
            // difference still negative after that wraps when cast to UInt16.
            int K1DegPh = (int)Math.Round(1.0 / Ph_K_Imid);
            int RelPh;
            int FullRev = 360 * K1DegPh;

            RelPh = Ph - RefPh;
            if (RelPh >= FullRev) RelPh -= FullRev;
            else if (RelPh < 0) RelPh += FullRev;

            return (UInt16)RelPh;
        }

        // Норммализация углов  В ВЫПИСКАХ УГЛЫ НЕ ПРИВЕДЕНЫ К ДИАПАЗОНУ 0-360 или 0-(360*k-1)
        private void NormalizeRelativePhases(UInt16[] PhAr, double Ph_K_Imid)
        {
            // The reference is taken before the loop, because the base channel itself becomes 0
            // in it; every channel is measured against the base channel's phase as read.
            UInt16 RefPh = PhAr[BaseAnChanIndex];
            // A BaseAnChanIndex outside the 8 phase entries throws before any entry changes;
            // afterwards the base channel's own entry is 0.
            for (int i = 0; i < PhAr.Length; i++)
                PhAr[i] = GetRelativePhase(PhAr[i], RefPh, Ph_K_Imid);
        }


        private void ReadEventData(int EvIndex, EvRecCollectionStatistics RecCol)
        {
            const byte EventDataLength = EvStruct.DEV_BIN_STREAM_LEN;
            // The counter rises before the read, so dropped records still move the progress bar.
            m_ProgressValue++;
            // Each record is addressed as Addr0 plus its index, one register address per record.
            byte[] RawData = m_ModbusCore.ReadDataFragment(m_SlaveAddress, (ushort)(RecCol.Addr0 + EvIndex), EventDataLength);
            // A failed read closes the port and throws, which ends DoWork with this message; the
            // EvStruct constructor below also throws, outside the try, for a buffer shorter than
            // 72 bytes.
            if (RawData == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения данных из устройства");
            }

            EvStruct StrEvD = new EvStruct(RawData, m_ModbusCore);
            // With RelativePhases "+" the angles are made relative to BaseChanIndex, otherwise they
            // stay absolute as read. All channels are normalized with the phase factor of channel
            // 0, so this assumes every channel shares the same angle scale.
            if (fRelPhase)
                NormalizeRelativePhases(StrEvD.PhAr, AnChPropAr[0].Ph_K_Imid); // Нормализация углов

            // Время и дата получаются как число UnixSecund - может содержать ошибки
            string DateTimeStr = Ut.GetDateAndTime(StrEvD.UnixSec, StrEvD.Ms);

            // Если дата не в порядке - не выводится
            if (DateTimeStr == "????????" || GetEventActivator(StrEvD.CauseSigId) == cs_BadSigID_Indic)
            {
                m_backGroundWorker.ReportProgress(m_ProgressValue);
                return;
            }

            // Any exception while the row is built, such as fewer than 8 channel entries or a
            // failed name lookup, silently drops the row without reporting progress; the next
            // record's report carries the higher count anyway.
            try
            {
                DataTable DestTable;
                // Events go to EventDataTable and faults to FailDataTable, because fHas_dT is true
                // only for the event descriptor.
                if (RecCol.fHas_dT) DestTable = m_EventDataSet.EventDataTable;
                else DestTable = m_EventDataSet.FailDataTable;
                DataRow DestRow = DestTable.NewRow();
                DestRow[cs_EvAt_DateTime] = DateTimeStr;
                // The name is looked up here through GetSigArIndex, while the filter above passes
                // the id straight to GetSigName.
                DestRow[cs_EvAt_Cause] = m_SynchSigDB.GetSigName(m_SynchSigDB.GetSigArIndex(StrEvD.CauseSigId)); // Причина
                int AnInd = 0;
                // Channels are stored in record order Ia, Ib, Ic, 3I0, Ua, Ub, Uc, 3U0, and the
                // same index selects the record's modulus and phase and the channel's scale
                // factor, Ktr, display threshold and phase factor.
                DestRow[cs_EvAt_Ia] = Ut.PrintMeasVect(StrEvD.ModAr[AnInd], StrEvD.PhAr[AnInd], AnChPropAr[AnInd].Mod_K_Imid, AnChPropAr[AnInd].Ktr, AnChPropAr[AnInd].MinValToShow, AnChPropAr[AnInd].Ph_K_Imid); // Iа
                AnInd++;
                DestRow[cs_EvAt_Ib] = Ut.PrintMeasVect(StrEvD.ModAr[AnInd], StrEvD.PhAr[AnInd], AnChPropAr[AnInd].Mod_K_Imid, AnChPropAr[AnInd].Ktr, AnChPropAr[AnInd].MinValToShow, AnChPropAr[AnInd].Ph_K_Imid); // Iб
                AnInd++;
                DestRow[cs_EvAt_Ic] = Ut.PrintMeasVect(StrEvD.ModAr[AnInd], StrEvD.PhAr[AnInd], AnChPropAr[AnInd].Mod_K_Imid, AnChPropAr[AnInd].Ktr, AnChPropAr[AnInd].MinValToShow, AnChPropAr[AnInd].Ph_K_Imid); // Iс
                AnInd++;
                DestRow[cs_EvAt_3I0] = Ut.PrintMeasVect(StrEvD.ModAr[AnInd], StrEvD.PhAr[AnInd], AnChPropAr[AnInd].Mod_K_Imid, AnChPropAr[AnInd].Ktr, AnChPropAr[AnInd].MinValToShow, AnChPropAr[AnInd].Ph_K_Imid); // 3I0
                AnInd++;
                DestRow[cs_EvAt_Ua] = Ut.PrintMeasVect(StrEvD.ModAr[AnInd], StrEvD.PhAr[AnInd], AnChPropAr[AnInd].Mod_K_Imid, AnChPropAr[AnInd].Ktr, AnChPropAr[AnInd].MinValToShow, AnChPropAr[AnInd].Ph_K_Imid); // Uаb
                AnInd++;
                DestRow[cs_EvAt_Ub] = Ut.PrintMeasVect(StrEvD.ModAr[AnInd], StrEvD.PhAr[AnInd], AnChPropAr[AnInd].Mod_K_Imid, AnChPropAr[AnInd].Ktr, AnChPropAr[AnInd].MinValToShow, AnChPropAr[AnInd].Ph_K_Imid); // Uбc
                AnInd++;
                DestRow[cs_EvAt_Uc] = Ut.PrintMeasVect(StrEvD.ModAr[AnInd], StrEvD.PhAr[AnInd], AnChPropAr[AnInd].Mod_K_Imid, AnChPropAr[AnInd].Ktr, AnChPropAr[AnInd].MinValToShow, AnChPropAr[AnInd].Ph_K_Imid); // Uсa
                AnInd++;
                DestRow[cs_EvAt_3U0] = Ut.PrintMeasVect(StrEvD.ModAr[AnInd], StrEvD.PhAr[AnInd], AnChPropAr[AnInd].Mod_K_Imid, AnChPropAr[AnInd].Ktr, AnChPropAr[AnInd].MinValToShow, AnChPropAr[AnInd].Ph_K_Imid); // 3U0
                AnInd++;
                // Only DiBF and DoBF's lowest m_DiNum and m_DoNum bits are printed; the record
                // holds 16 bits of each.
                DestRow[cs_EvAt_DiBF] = BitFieldToString(StrEvD.DiBF, m_DiNum);
                DestRow[cs_EvAt_DoBF] = BitFieldToString(StrEvD.DoBF, m_DoNum);
                if (RecCol.fHas_dT)
                { // Если содержится длительность
                    // Durations at or above the marker constant print as "----" instead of a time.
                    if (StrEvD.DurMs >= EvStruct.DURATION_UNDIFINED_VAL) DestRow[cs_EvAt_Dur] = cs_UndefVal;
                    else DestRow[cs_EvAt_Dur] = PrintDuration(StrEvD.DurMs);
                }
                DestTable.Rows.Add(DestRow);
                // The value passed is the running record count, not a percentage; it stays within
                // the bar because Maximum is 100 plus both record counts.
                m_backGroundWorker.ReportProgress(m_ProgressValue);
            }
            catch (Exception)
            {
            }
        }

        private void InsertRecordsTypeSeparator()
        {
            // Adds a marker row to the event table with "АВАРИИ" as the cause and "====" in every
            // other column, including the duration.
            DataRow DestRow = this.m_EventDataSet.EventDataTable.NewRow();
            string StrVal = "====";
            DestRow[cs_EvAt_DateTime] = StrVal;
            DestRow[cs_EvAt_Cause] = "АВАРИИ";
            DestRow[cs_EvAt_Ia] = StrVal;
            DestRow[cs_EvAt_Ib] = StrVal;
            DestRow[cs_EvAt_Ic] = StrVal;
            DestRow[cs_EvAt_3I0] = StrVal;
            DestRow[cs_EvAt_Ua] = StrVal;
            DestRow[cs_EvAt_Ub] = StrVal;
            DestRow[cs_EvAt_Uc] = StrVal;
            DestRow[cs_EvAt_3U0] = StrVal;
            DestRow[cs_EvAt_DiBF] = StrVal;
            DestRow[cs_EvAt_DoBF] = StrVal;
            DestRow[cs_EvAt_Dur] = StrVal;
            this.m_EventDataSet.EventDataTable.Rows.Add(DestRow);
        }

        // LastRecAddr - адрес регистра индекса последней записи
        private void ReadRecords(EvRecCollectionStatistics RecCol)
        {
            // Reads the index of the newest record and then walks the ring buffer newest first:
            // from that index down to 0, then from RecNum-1 down to just above it. For example,
            // RecNum 5 and LastRecInd 2 read 2, 1, 0, 4, 3. An index at or above RecNum makes the
            // first loop read past RecNum-1 and skip the second loop.
            byte[] RawData = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, RecCol.LastRecAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            if (RawData == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения данных из устройства");
            }

            ushort LastRecInd = ModbusCore.BufferToUInt16(RawData);
            // ПРОБЕГ ОТ ПОСЛЕДНЕЙ ЗАПИСИ к НАЧАЛУ БУФЕРА
            for (int i = LastRecInd; i >= 0; i--)
            {
                ReadEventData(i, RecCol);
            }
            // ПРОБЕГ ОТ КОНЦА БУФЕРА к ПОСЛЕДНЕЙ ЗАПИСИ
            for (int i = RecCol.RecNum - 1; i > LastRecInd; i--)
            {
                ReadEventData(i, RecCol);
            }
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Resetting the flag lets a read started after a cancel show its errors and rebind the
            // grids again. Exceptions from any step end the worker and reach WorkerCompleted as
            // e.Error.
            m_ProgressValue = 0;
            m_ProcessCanceled = false;
            // A failed open throws without closing the port, while the helpers below close it
            // before they throw.
            if (!m_ModbusCore.PortOpen()) throw new DeviceCommunicationException("невозможно инициализировать связь");
            // Заполнение объекта ключей событий и аварий
            this.m_SynchSigDB.FillSynchronousSigDB(true, m_LogSigDevI, m_ModbusCore, m_SlaveAddress, m_backGroundWorker);

            // Состояние, отображающее окончание фазы загрузки данных связанных с конфигурацией
            // а также с сигналами синхронизации
            m_ProgressValue = 100;

            //  Чтение таблицы коэффициентов трансформации - таблицу составляют коэффициенты по всем каналам
            // Но считываются только уникальные

            FillKtrInPropArray();
            // Инициализация считывания и запись в таблицу событий
            ReadRecords(m_EvRStat);
            // Инициализация считывания и запись в таблицу аварий
            ReadRecords(m_FlRStat);

            // Signal names must be loaded before the records, because records with unnamed causes
            // are dropped, and Ktr values must be read before the rows are formatted. The port is
            // closed here only after both buffers are read.
            m_ModbusCore.PortClose();
        }

        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // While the counter is 0 (the configuration phase) every report is shown; after that,
            // reports are applied only while the counter is below the bar's Maximum. The counter
            // is written by the worker thread and read here on the UI thread.
            if (m_ProgressValue == 0) m_progressBar.Value = e.ProgressPercentage;
            else if (m_ProgressValue < m_progressBar.Maximum)
            {
                m_progressBar.Value = e.ProgressPercentage;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the two tabbed grids with fixed, read-only columns bound by DataPropertyName to
        /// the cs_EvAt names. The event grid has 13 columns, including duration, and the fault grid
        /// has 12, without it. Cancel, Save and the two read buttons are wired to their handlers
        /// here, and FormClosing is wired to Form_Closing.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.m_EvDataGridView = new DataGridView();
            this.m_EventDataTableBindingSource = new BindingSource(this.components);
            this.m_EventDataSet = new EventDataSet();
            this.groupBox1 = new GroupBox();
            this.m_buttonFrmFile = new Button();
            this.m_buttonFrmDevice = new Button();
            this.m_buttonCancel = new Button();
            this.m_progressBar = new ProgressBar();
            this.m_buttonSaveFile = new Button();
            this.датаИВремяDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.причинаDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.Tok_Ia_DataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.Tok_Ib_DataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.m_EvFailTabControl = new TabControl();
            this.EvTabPage = new TabPage();
            this.FailTabPage = new TabPage();
            this.m_FailDataGridView = new DataGridView();
            this.m_FailDataTableBindingSource = new BindingSource(this.components);
            this.датаИВремяDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.причинаDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.токIaDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.токIbDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.токIcDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.ток3I0DataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.напряжениеUaUabDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.напряжениеUbUbcDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.напряжениеUcUcaDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.напряжение3U0DataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.маскаДискрВходовDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.маскаДискрВыходовDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.длительностьDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.датаИВремяDataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.причинаDataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.токIaDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.токIbDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.токIcDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.ток3I0DataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.напряжениеUaUabDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.напряжениеUbUbcDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.напряжениеUcUcaDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.напряжение3U0DataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.маскаДискрВходовDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.маскаДискрВыходовDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)(this.m_EvDataGridView)).BeginInit();
            ((ISupportInitialize)(this.m_EventDataTableBindingSource)).BeginInit();
            ((ISupportInitialize)(this.m_EventDataSet)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.m_EvFailTabControl.SuspendLayout();
            this.EvTabPage.SuspendLayout();
            this.FailTabPage.SuspendLayout();
            ((ISupportInitialize)(this.m_FailDataGridView)).BeginInit();
            ((ISupportInitialize)(this.m_FailDataTableBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // m_EvDataGridView
            // 
            this.m_EvDataGridView.AllowUserToAddRows = false;
            this.m_EvDataGridView.AllowUserToDeleteRows = false;
            this.m_EvDataGridView.AllowUserToResizeRows = false;
            this.m_EvDataGridView.AutoGenerateColumns = false;
            this.m_EvDataGridView.BorderStyle = BorderStyle.None;
            this.m_EvDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_EvDataGridView.Columns.AddRange(new DataGridViewColumn[] {
                this.датаИВремяDataGridViewTextBoxColumn1,
                this.причинаDataGridViewTextBoxColumn1,
                this.токIaDataGridViewTextBoxColumn,
                this.токIbDataGridViewTextBoxColumn,
                this.токIcDataGridViewTextBoxColumn,
                this.ток3I0DataGridViewTextBoxColumn,
                this.напряжениеUaUabDataGridViewTextBoxColumn,
                this.напряжениеUbUbcDataGridViewTextBoxColumn,
                this.напряжениеUcUcaDataGridViewTextBoxColumn,
                this.напряжение3U0DataGridViewTextBoxColumn,
                this.маскаДискрВходовDataGridViewTextBoxColumn,
                this.маскаДискрВыходовDataGridViewTextBoxColumn,
                this.длительностьDataGridViewTextBoxColumn});
            this.m_EvDataGridView.DataSource = this.m_EventDataTableBindingSource;
            this.m_EvDataGridView.Dock = DockStyle.Fill;
            this.m_EvDataGridView.Location = new Point(3, 3);
            this.m_EvDataGridView.MultiSelect = false;
            this.m_EvDataGridView.Name = "m_EvDataGridView";
            this.m_EvDataGridView.ReadOnly = true;
            this.m_EvDataGridView.RowHeadersVisible = false;
            this.m_EvDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.m_EvDataGridView.Size = new Size(1059, 383);
            this.m_EvDataGridView.TabIndex = 0;
            // 
            // m_EventDataTableBindingSource
            // 
            this.m_EventDataTableBindingSource.DataMember = "EventDataTable";
            this.m_EventDataTableBindingSource.DataSource = this.m_EventDataSet;
            // 
            // m_EventDataSet
            // 
            this.m_EventDataSet.DataSetName = "EventDataSet";
            this.m_EventDataSet.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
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
            this.m_buttonCancel.Location = new Point(271, 452);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new Size(119, 23);
            this.m_buttonCancel.TabIndex = 4;
            this.m_buttonCancel.Text = "Прервать чтение";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            this.m_buttonCancel.Click += new EventHandler(this.m_buttonCancel_Click);
            // 
            // m_progressBar
            // 
            this.m_progressBar.Location = new Point(12, 497);
            this.m_progressBar.MarqueeAnimationSpeed = 500;
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new Size(660, 14);
            this.m_progressBar.TabIndex = 5;
            // 
            // m_buttonSaveFile
            // 
            this.m_buttonSaveFile.Location = new Point(437, 452);
            this.m_buttonSaveFile.Name = "m_buttonSaveFile";
            this.m_buttonSaveFile.Size = new Size(93, 23);
            this.m_buttonSaveFile.TabIndex = 6;
            this.m_buttonSaveFile.Text = "Сохранить";
            this.m_buttonSaveFile.UseVisualStyleBackColor = true;
            this.m_buttonSaveFile.Click += new EventHandler(this.m_buttonSaveFile_Click);
            // 
            // датаИВремяDataGridViewTextBoxColumn
            // 
            this.датаИВремяDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_DateTime;
            this.датаИВремяDataGridViewTextBoxColumn.HeaderText = cs_EvAt_DateTime;
            this.датаИВремяDataGridViewTextBoxColumn.Name = "датаИВремяDataGridViewTextBoxColumn";
            this.датаИВремяDataGridViewTextBoxColumn.Width = 200;
            // 
            // причинаDataGridViewTextBoxColumn
            // 
            this.причинаDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_Cause;
            this.причинаDataGridViewTextBoxColumn.HeaderText = cs_EvAt_Cause;
            this.причинаDataGridViewTextBoxColumn.Name = "причинаDataGridViewTextBoxColumn";
            this.причинаDataGridViewTextBoxColumn.Width = 175;
            // 
            // Tok_Ia_DataGridViewTextBoxColumn
            // 
            this.Tok_Ia_DataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_Ia;
            this.Tok_Ia_DataGridViewTextBoxColumn.HeaderText = cs_EvAt_Ia;
            this.Tok_Ia_DataGridViewTextBoxColumn.Name = "Tok_Ia_DataGridViewTextBoxColumn";
            this.Tok_Ia_DataGridViewTextBoxColumn.Width = 125;
            // 
            // Tok_Ib_DataGridViewTextBoxColumn
            // 
            this.Tok_Ib_DataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_Ib;
            this.Tok_Ib_DataGridViewTextBoxColumn.HeaderText = cs_EvAt_Ib;
            this.Tok_Ib_DataGridViewTextBoxColumn.Name = "Tok_Ib_DataGridViewTextBoxColumn";
            this.Tok_Ib_DataGridViewTextBoxColumn.Width = 140;
            // 
            // m_EvFailTabControl
            // 
            this.m_EvFailTabControl.Controls.Add(this.EvTabPage);
            this.m_EvFailTabControl.Controls.Add(this.FailTabPage);
            this.m_EvFailTabControl.Dock = DockStyle.Top;
            this.m_EvFailTabControl.Location = new Point(0, 0);
            this.m_EvFailTabControl.Name = "m_EvFailTabControl";
            this.m_EvFailTabControl.SelectedIndex = 0;
            this.m_EvFailTabControl.Size = new Size(1073, 415);
            this.m_EvFailTabControl.TabIndex = 7;
            // 
            // EvTabPage
            // 
            this.EvTabPage.Controls.Add(this.m_EvDataGridView);
            this.EvTabPage.Location = new Point(4, 22);
            this.EvTabPage.Name = "EvTabPage";
            this.EvTabPage.Padding = new Padding(3);
            this.EvTabPage.Size = new Size(1065, 389);
            this.EvTabPage.TabIndex = 0;
            this.EvTabPage.Text = "События";
            this.EvTabPage.UseVisualStyleBackColor = true;
            // 
            // FailTabPage
            // 
            this.FailTabPage.Controls.Add(this.m_FailDataGridView);
            this.FailTabPage.Location = new Point(4, 22);
            this.FailTabPage.Name = "FailTabPage";
            this.FailTabPage.Padding = new Padding(3);
            this.FailTabPage.Size = new Size(1065, 389);
            this.FailTabPage.TabIndex = 1;
            this.FailTabPage.Text = "Аварии";
            this.FailTabPage.UseVisualStyleBackColor = true;
            // 
            // m_FailDataGridView
            // 
            this.m_FailDataGridView.AllowUserToAddRows = false;
            this.m_FailDataGridView.AllowUserToDeleteRows = false;
            this.m_FailDataGridView.AllowUserToResizeRows = false;
            this.m_FailDataGridView.AutoGenerateColumns = false;
            this.m_FailDataGridView.BorderStyle = BorderStyle.None;
            this.m_FailDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_FailDataGridView.Columns.AddRange(new DataGridViewColumn[] {
                this.датаИВремяDataGridViewTextBoxColumn2,
                this.причинаDataGridViewTextBoxColumn2,
                this.токIaDataGridViewTextBoxColumn1,
                this.токIbDataGridViewTextBoxColumn1,
                this.токIcDataGridViewTextBoxColumn1,
                this.ток3I0DataGridViewTextBoxColumn1,
                this.напряжениеUaUabDataGridViewTextBoxColumn1,
                this.напряжениеUbUbcDataGridViewTextBoxColumn1,
                this.напряжениеUcUcaDataGridViewTextBoxColumn1,
                this.напряжение3U0DataGridViewTextBoxColumn1,
                this.маскаДискрВходовDataGridViewTextBoxColumn1,
                this.маскаДискрВыходовDataGridViewTextBoxColumn1});
            this.m_FailDataGridView.DataSource = this.m_FailDataTableBindingSource;
            this.m_FailDataGridView.Dock = DockStyle.Fill;
            this.m_FailDataGridView.Location = new Point(3, 3);
            this.m_FailDataGridView.MultiSelect = false;
            this.m_FailDataGridView.Name = "m_FailDataGridView";
            this.m_FailDataGridView.ReadOnly = true;
            this.m_FailDataGridView.RowHeadersVisible = false;
            this.m_FailDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.m_FailDataGridView.Size = new Size(1059, 383);
            this.m_FailDataGridView.TabIndex = 1;
            // 
            // m_FailDataTableBindingSource
            // 
            this.m_FailDataTableBindingSource.DataMember = "FailDataTable";
            this.m_FailDataTableBindingSource.DataSource = this.m_EventDataSet;
            // 
            // датаИВремяDataGridViewTextBoxColumn1
            // 
            this.датаИВремяDataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.датаИВремяDataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_DateTime;
            this.датаИВремяDataGridViewTextBoxColumn1.HeaderText = cs_EvAt_DateTime;
            this.датаИВремяDataGridViewTextBoxColumn1.Name = "датаИВремяDataGridViewTextBoxColumn1";
            this.датаИВремяDataGridViewTextBoxColumn1.ReadOnly = true;
            this.датаИВремяDataGridViewTextBoxColumn1.Width = 102;
            // 
            // причинаDataGridViewTextBoxColumn1
            // 
            this.причинаDataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.причинаDataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_Cause;
            this.причинаDataGridViewTextBoxColumn1.HeaderText = cs_EvAt_Cause;
            this.причинаDataGridViewTextBoxColumn1.Name = "причинаDataGridViewTextBoxColumn1";
            this.причинаDataGridViewTextBoxColumn1.ReadOnly = true;
            this.причинаDataGridViewTextBoxColumn1.Width = 75;
            // 
            // токIaDataGridViewTextBoxColumn
            // 
            this.токIaDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.токIaDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_Ia;
            this.токIaDataGridViewTextBoxColumn.HeaderText = cs_EvAt_Ia;
            this.токIaDataGridViewTextBoxColumn.Name = "токIaDataGridViewTextBoxColumn";
            this.токIaDataGridViewTextBoxColumn.ReadOnly = true;
            this.токIaDataGridViewTextBoxColumn.Width = 63;
            // 
            // токIbDataGridViewTextBoxColumn
            // 
            this.токIbDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.токIbDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_Ib;
            this.токIbDataGridViewTextBoxColumn.HeaderText = cs_EvAt_Ib;
            this.токIbDataGridViewTextBoxColumn.Name = "токIbDataGridViewTextBoxColumn";
            this.токIbDataGridViewTextBoxColumn.ReadOnly = true;
            this.токIbDataGridViewTextBoxColumn.Width = 63;
            // 
            // токIcDataGridViewTextBoxColumn
            // 
            this.токIcDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.токIcDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_Ic;
            this.токIcDataGridViewTextBoxColumn.HeaderText = cs_EvAt_Ic;
            this.токIcDataGridViewTextBoxColumn.Name = "токIcDataGridViewTextBoxColumn";
            this.токIcDataGridViewTextBoxColumn.ReadOnly = true;
            this.токIcDataGridViewTextBoxColumn.Width = 63;
            // 
            // ток3I0DataGridViewTextBoxColumn
            // 
            this.ток3I0DataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.ток3I0DataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_3I0;
            this.ток3I0DataGridViewTextBoxColumn.HeaderText = cs_EvAt_3I0;
            this.ток3I0DataGridViewTextBoxColumn.Name = "ток3I0DataGridViewTextBoxColumn";
            this.ток3I0DataGridViewTextBoxColumn.ReadOnly = true;
            this.ток3I0DataGridViewTextBoxColumn.Width = 69;
            // 
            // напряжениеUaUabDataGridViewTextBoxColumn
            // 
            this.напряжениеUaUabDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.напряжениеUaUabDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_Ua;
            this.напряжениеUaUabDataGridViewTextBoxColumn.HeaderText = cs_EvAt_Ua;
            this.напряжениеUaUabDataGridViewTextBoxColumn.Name = "напряжениеUaUabDataGridViewTextBoxColumn";
            this.напряжениеUaUabDataGridViewTextBoxColumn.ReadOnly = true;
            this.напряжениеUaUabDataGridViewTextBoxColumn.Width = 126;
            // 
            // напряжениеUbUbcDataGridViewTextBoxColumn
            // 
            this.напряжениеUbUbcDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.напряжениеUbUbcDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_Ub;
            this.напряжениеUbUbcDataGridViewTextBoxColumn.HeaderText = cs_EvAt_Ub;
            this.напряжениеUbUbcDataGridViewTextBoxColumn.Name = "напряжениеUbUbcDataGridViewTextBoxColumn";
            this.напряжениеUbUbcDataGridViewTextBoxColumn.ReadOnly = true;
            this.напряжениеUbUbcDataGridViewTextBoxColumn.Width = 126;
            // 
            // напряжениеUcUcaDataGridViewTextBoxColumn
            // 
            this.напряжениеUcUcaDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.напряжениеUcUcaDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_Uc;
            this.напряжениеUcUcaDataGridViewTextBoxColumn.HeaderText = cs_EvAt_Uc;
            this.напряжениеUcUcaDataGridViewTextBoxColumn.Name = "напряжениеUcUcaDataGridViewTextBoxColumn";
            this.напряжениеUcUcaDataGridViewTextBoxColumn.ReadOnly = true;
            this.напряжениеUcUcaDataGridViewTextBoxColumn.Width = 126;
            // 
            // напряжение3U0DataGridViewTextBoxColumn
            // 
            this.напряжение3U0DataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.напряжение3U0DataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_3U0;
            this.напряжение3U0DataGridViewTextBoxColumn.HeaderText = cs_EvAt_3U0;
            this.напряжение3U0DataGridViewTextBoxColumn.Name = "напряжение3U0DataGridViewTextBoxColumn";
            this.напряжение3U0DataGridViewTextBoxColumn.ReadOnly = true;
            this.напряжение3U0DataGridViewTextBoxColumn.Width = 109;
            // 
            // маскаДискрВходовDataGridViewTextBoxColumn
            // 
            this.маскаДискрВходовDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.маскаДискрВходовDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_DiBF;
            this.маскаДискрВходовDataGridViewTextBoxColumn.HeaderText = cs_EvAt_DiBF;
            this.маскаДискрВходовDataGridViewTextBoxColumn.Name = "маскаДискрВходовDataGridViewTextBoxColumn";
            this.маскаДискрВходовDataGridViewTextBoxColumn.ReadOnly = true;
            this.маскаДискрВходовDataGridViewTextBoxColumn.Width = 127;
            // 
            // маскаДискрВыходовDataGridViewTextBoxColumn
            // 
            this.маскаДискрВыходовDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.маскаДискрВыходовDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_DoBF;
            this.маскаДискрВыходовDataGridViewTextBoxColumn.HeaderText = cs_EvAt_DoBF;
            this.маскаДискрВыходовDataGridViewTextBoxColumn.Name = "маскаДискрВыходовDataGridViewTextBoxColumn";
            this.маскаДискрВыходовDataGridViewTextBoxColumn.ReadOnly = true;
            this.маскаДискрВыходовDataGridViewTextBoxColumn.Width = 134;
            // 
            // длительностьDataGridViewTextBoxColumn
            // 
            this.длительностьDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.длительностьDataGridViewTextBoxColumn.DataPropertyName = cs_EvAt_Dur;
            this.длительностьDataGridViewTextBoxColumn.HeaderText = cs_EvAt_Dur;
            this.длительностьDataGridViewTextBoxColumn.Name = "длительностьDataGridViewTextBoxColumn";
            this.длительностьDataGridViewTextBoxColumn.ReadOnly = true;
            this.длительностьDataGridViewTextBoxColumn.Width = 105;
            // 
            // датаИВремяDataGridViewTextBoxColumn2
            // 
            this.датаИВремяDataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.датаИВремяDataGridViewTextBoxColumn2.DataPropertyName = cs_EvAt_DateTime;
            this.датаИВремяDataGridViewTextBoxColumn2.HeaderText = cs_EvAt_DateTime;
            this.датаИВремяDataGridViewTextBoxColumn2.Name = "датаИВремяDataGridViewTextBoxColumn2";
            this.датаИВремяDataGridViewTextBoxColumn2.ReadOnly = true;
            this.датаИВремяDataGridViewTextBoxColumn2.Width = 102;
            // 
            // причинаDataGridViewTextBoxColumn2
            // 
            this.причинаDataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.причинаDataGridViewTextBoxColumn2.DataPropertyName = cs_EvAt_Cause;
            this.причинаDataGridViewTextBoxColumn2.HeaderText = cs_EvAt_Cause;
            this.причинаDataGridViewTextBoxColumn2.Name = "причинаDataGridViewTextBoxColumn2";
            this.причинаDataGridViewTextBoxColumn2.ReadOnly = true;
            this.причинаDataGridViewTextBoxColumn2.Width = 75;
            // 
            // токIaDataGridViewTextBoxColumn1
            // 
            this.токIaDataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.токIaDataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_Ia;
            this.токIaDataGridViewTextBoxColumn1.HeaderText = cs_EvAt_Ia;
            this.токIaDataGridViewTextBoxColumn1.Name = "токIaDataGridViewTextBoxColumn1";
            this.токIaDataGridViewTextBoxColumn1.ReadOnly = true;
            this.токIaDataGridViewTextBoxColumn1.Width = 63;
            // 
            // токIbDataGridViewTextBoxColumn1
            // 
            this.токIbDataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.токIbDataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_Ib;
            this.токIbDataGridViewTextBoxColumn1.HeaderText = cs_EvAt_Ib;
            this.токIbDataGridViewTextBoxColumn1.Name = "токIbDataGridViewTextBoxColumn1";
            this.токIbDataGridViewTextBoxColumn1.ReadOnly = true;
            this.токIbDataGridViewTextBoxColumn1.Width = 63;
            // 
            // токIcDataGridViewTextBoxColumn1
            // 
            this.токIcDataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.токIcDataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_Ic;
            this.токIcDataGridViewTextBoxColumn1.HeaderText = cs_EvAt_Ic;
            this.токIcDataGridViewTextBoxColumn1.Name = "токIcDataGridViewTextBoxColumn1";
            this.токIcDataGridViewTextBoxColumn1.ReadOnly = true;
            this.токIcDataGridViewTextBoxColumn1.Width = 63;
            // 
            // ток3I0DataGridViewTextBoxColumn1
            // 
            this.ток3I0DataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.ток3I0DataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_3I0;
            this.ток3I0DataGridViewTextBoxColumn1.HeaderText = cs_EvAt_3I0;
            this.ток3I0DataGridViewTextBoxColumn1.Name = "ток3I0DataGridViewTextBoxColumn1";
            this.ток3I0DataGridViewTextBoxColumn1.ReadOnly = true;
            this.ток3I0DataGridViewTextBoxColumn1.Width = 69;
            // 
            // напряжениеUaUabDataGridViewTextBoxColumn1
            // 
            this.напряжениеUaUabDataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.напряжениеUaUabDataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_Ua;
            this.напряжениеUaUabDataGridViewTextBoxColumn1.HeaderText = cs_EvAt_Ua;
            this.напряжениеUaUabDataGridViewTextBoxColumn1.Name = "напряжениеUaUabDataGridViewTextBoxColumn1";
            this.напряжениеUaUabDataGridViewTextBoxColumn1.ReadOnly = true;
            this.напряжениеUaUabDataGridViewTextBoxColumn1.Width = 126;
            // 
            // напряжениеUbUbcDataGridViewTextBoxColumn1
            // 
            this.напряжениеUbUbcDataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.напряжениеUbUbcDataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_Ub;
            this.напряжениеUbUbcDataGridViewTextBoxColumn1.HeaderText = cs_EvAt_Ub;
            this.напряжениеUbUbcDataGridViewTextBoxColumn1.Name = "напряжениеUbUbcDataGridViewTextBoxColumn1";
            this.напряжениеUbUbcDataGridViewTextBoxColumn1.ReadOnly = true;
            this.напряжениеUbUbcDataGridViewTextBoxColumn1.Width = 126;
            // 
            // напряжениеUcUcaDataGridViewTextBoxColumn1
            // 
            this.напряжениеUcUcaDataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.напряжениеUcUcaDataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_Uc;
            this.напряжениеUcUcaDataGridViewTextBoxColumn1.HeaderText = cs_EvAt_Uc;
            this.напряжениеUcUcaDataGridViewTextBoxColumn1.Name = "напряжениеUcUcaDataGridViewTextBoxColumn1";
            this.напряжениеUcUcaDataGridViewTextBoxColumn1.ReadOnly = true;
            this.напряжениеUcUcaDataGridViewTextBoxColumn1.Width = 126;
            // 
            // напряжение3U0DataGridViewTextBoxColumn1
            // 
            this.напряжение3U0DataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.напряжение3U0DataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_3U0;
            this.напряжение3U0DataGridViewTextBoxColumn1.HeaderText = cs_EvAt_3U0;
            this.напряжение3U0DataGridViewTextBoxColumn1.Name = "напряжение3U0DataGridViewTextBoxColumn1";
            this.напряжение3U0DataGridViewTextBoxColumn1.ReadOnly = true;
            this.напряжение3U0DataGridViewTextBoxColumn1.Width = 109;
            // 
            // маскаДискрВходовDataGridViewTextBoxColumn1
            // 
            this.маскаДискрВходовDataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.маскаДискрВходовDataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_DiBF;
            this.маскаДискрВходовDataGridViewTextBoxColumn1.HeaderText = cs_EvAt_DiBF;
            this.маскаДискрВходовDataGridViewTextBoxColumn1.Name = "маскаДискрВходовDataGridViewTextBoxColumn1";
            this.маскаДискрВходовDataGridViewTextBoxColumn1.ReadOnly = true;
            this.маскаДискрВходовDataGridViewTextBoxColumn1.Width = 127;
            // 
            // маскаДискрВыходовDataGridViewTextBoxColumn1
            // 
            this.маскаДискрВыходовDataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.маскаДискрВыходовDataGridViewTextBoxColumn1.DataPropertyName = cs_EvAt_DoBF;
            this.маскаДискрВыходовDataGridViewTextBoxColumn1.HeaderText = cs_EvAt_DoBF;
            this.маскаДискрВыходовDataGridViewTextBoxColumn1.Name = "маскаДискрВыходовDataGridViewTextBoxColumn1";
            this.маскаДискрВыходовDataGridViewTextBoxColumn1.ReadOnly = true;
            this.маскаДискрВыходовDataGridViewTextBoxColumn1.Width = 134;
            // 
            // EventHandleFormUnixTime
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1073, 539);
            this.Controls.Add(this.m_EvFailTabControl);
            this.Controls.Add(this.m_buttonSaveFile);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventHandleFormUnixTime";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Окно событий";
            this.FormClosing += new FormClosingEventHandler(this.Form_Closing);
            ((ISupportInitialize)(this.m_EvDataGridView)).EndInit();
            ((ISupportInitialize)(this.m_EventDataTableBindingSource)).EndInit();
            ((ISupportInitialize)(this.m_EventDataSet)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.m_EvFailTabControl.ResumeLayout(false);
            this.EvTabPage.ResumeLayout(false);
            this.FailTabPage.ResumeLayout(false);
            ((ISupportInitialize)(this.m_FailDataGridView)).EndInit();
            ((ISupportInitialize)(this.m_FailDataTableBindingSource)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Decodes one 72-byte record. It holds 8 moduli of 4 bytes each, 8 phases of 2 bytes, the
        /// input mask, output mask, cause id and milliseconds at 2 bytes each, then the seconds as
        /// two 4-byte halves and the duration in 4 bytes. That layout reaches byte 68, and the last
        /// 4 bytes are not read.
        /// </summary>
        private struct EvStruct
        {
            public const int DEV_BIN_STREAM_LEN = 72;
            /// <summary>
            /// Durations equal to or above this value are shown as undefined rather than formatted.
            /// </summary>
            public const uint DURATION_UNDIFINED_VAL = 4289712669;

            public const int ANAL_CHAN_NUM = 8;
            public uint[] ModAr;
            public UInt16[] PhAr;
            public UInt32 DiBF;
            public UInt32 DoBF;
            public UInt16 CauseSigId;
            public UInt16 Ms;
            /// <summary>
            /// Holds 64 bits built from two 32-bit halves, with the low half first in the stream.
            /// </summary>
            public UInt64 UnixSec;
            public UInt32 DurMs;

            public EvStruct(byte[] DevBinStream, ModbusCore MbC)
            {
                // A plain Exception, not DeviceCommunicationException, so WorkerCompleted shows it
                // through its fallback message.
                if (DevBinStream.Length < DEV_BIN_STREAM_LEN) throw new Exception("Из данного бинарного потока событие не может быть восcтановлено");
                int ByteInd = 0;
                ModAr = new uint[ANAL_CHAN_NUM];
                PhAr = new ushort[ANAL_CHAN_NUM];
                for (int i = 0; i < ANAL_CHAN_NUM; i++)
                {
                    // Each 32-bit value is made from two 16-bit words, with the word at the higher
                    // offset passed first to UInt16ToUInt32; ByteInd moves 4 bytes per value.
                    ModAr[i] = ModbusCore.UInt16ToUInt32(ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 3], DevBinStream[ByteInd + 2]), ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 1], DevBinStream[ByteInd]));
                    ByteInd += sizeof(uint);
                }

                for (int i = 0; i < ANAL_CHAN_NUM; i++)
                {
                    PhAr[i] = ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 1], DevBinStream[ByteInd]);
                    ByteInd += sizeof(ushort);
                }
                DiBF = ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 1], DevBinStream[ByteInd]);
                ByteInd += sizeof(ushort);
                DoBF = ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 1], DevBinStream[ByteInd]);
                ByteInd += sizeof(ushort);
                CauseSigId = ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 1], DevBinStream[ByteInd]);
                ByteInd += sizeof(ushort);
                Ms = ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 1], DevBinStream[ByteInd]);
                ByteInd += sizeof(ushort);

                UInt32 U32_Low = ModbusCore.UInt16ToUInt32(ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 3], DevBinStream[ByteInd + 2]), ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 1], DevBinStream[ByteInd]));
                ByteInd += sizeof(UInt32);
                UInt32 U32_Hight = ModbusCore.UInt16ToUInt32(ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 3], DevBinStream[ByteInd + 2]), ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 1], DevBinStream[ByteInd]));
                ByteInd += sizeof(UInt32);
                UnixSec = U32_Hight;
                // The high half is shifted into the top 32 bits and ORed with the low half; for
                // example, high 1 and low 5 give 4294967301.
                UnixSec = (UnixSec << 32) | U32_Low;

                DurMs = ModbusCore.UInt16ToUInt32(ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 3], DevBinStream[ByteInd + 2]), ModbusCore.BytesToUInt16(DevBinStream[ByteInd + 1], DevBinStream[ByteInd]));
                ByteInd += sizeof(UInt32);
            }

            public string GetAllFieldsString()
            {
                string OutStr = "Date - ";

                return OutStr;
            }


        }
    }
}
