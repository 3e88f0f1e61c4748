/*
 * Reads one stored oscillogram record from a Modbus device and writes it out as a COMTRADE-style
 * ASCII pair of .cfg and .dat files. The device layout comes from two XML nodes: the record
 * properties node gives the page and paragraph counts, response sizes and register addresses, and
 * the channel nodes fill the analog and binary channel lists. A read selects the record, then each
 * page and each paragraph in turn through preset registers, and copies every paragraph reply into
 * one flat buffer. It then rereads the record's timestamp to detect an overwrite. StartPlugin
 * fills a grid with each record's times and shows a modal form, where a BackgroundWorker runs the
 * read and the completion handler saves both files.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DDBInterface;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ModbusCoreNS;

namespace PluginRecReader
{
    /// <summary>
    /// Holds all reader state in instance fields, so one instance serves one device and one form at
    /// a time. InitRecReader must run before the channel XML is parsed, because it creates the
    /// lists that parsing appends to.
    /// </summary>
    public class RecordReader02 : IRecordReader, IPlugInUserActivator
    {
        #region Свойства

        /// <summary>
        /// Setting this parses the node at once and reallocates the record buffer, so it must be
        /// set before any read, and set again whenever the counts or response length change.
        /// </summary>
        XmlNode IRecordReader.RecordPropertiesXMLData
        {
            set
            {
                this.m_RecordPropertiesXMLData = value;
                this.RetrieveRecordProperties();
            }
        }

        /// <summary>
        /// Parsing happens immediately and appends to the existing lists, so InitInstance has to
        /// come first, and setting this twice leaves every channel in the lists twice.
        /// </summary>
        XmlNode IRecordReader.RecordChannelsXMLData
        {
            set
            {
                this.m_RecordChannelsXMLData = value;
                this.RetrieveChannelsProperties();
            }
        }

        ModbusCore IRecordReader.ModBusCore
        {
            set
            {
                this.m_ModbusCore = value;
            }
        }

        byte IRecordReader.SlaveAddress
        {
            set
            {
                this.m_SlaveAddress = value;
            }
        }

        string IRecordReader.DocumentID
        {
            set
            {
                this.m_DocID = value;
            }
        }

        #endregion

        #region Методы и функции библиотеки

        float[] IRecordReader.GetAnalogChannelData(string ID)
        {
            return new float[0];
        }

        bool[] IRecordReader.GetBinarChannelData(string ID)
        {
            return new bool[0];
        }

        /// <summary>
        /// Calling this again replaces the lists, form and worker with new ones, dropping any
        /// channels parsed so far.
        /// </summary>
        void IRecordReader.InitInstance()
        {
            this.InitRecReader();
        }

        /// <summary>
        /// Synchronous form of the worker's read, with the same register sequence and overwrite
        /// check but no progress or cancellation. Once the port is open, every failure closes it
        /// before throwing DeviceCommunicationException, and on success the port is closed last,
        /// after the calibration factors are refreshed.
        /// </summary>
        void IRecordReader.ReadRecordData(ushort RecIndex)
        {
            //чтение данных о записи
            byte[] ResponceBuffer = new byte[this.m_ResponceDataLength];
            string dateAndTime;

            if (!m_ModbusCore.PortOpen()) throw new DeviceCommunicationException("невозможно инициализировать связь");

            // The start-time string read before the transfer is kept in dateAndTime and compared
            // with a second read afterwards, and a difference means the device rewrote the record
            // during the read.
            ReadRecordDateAndTime(RecIndex);
            dateAndTime = this.m_DateAndTimeValue;

            //выбор записи для чтения
            if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_RecordIndexSetRegAddr, RecIndex))
            { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_RecordIndexSetRegAddr.ToString()); }
            
            // чтение данных
            for (int PageIndex = 0; PageIndex < m_PageCount; PageIndex++)
            {
                //Запись страницы, которую необходимо прочесть
                if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_PageSetRegAddr, (ushort)PageIndex))
                { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_PageSetRegAddr.ToString()); }

                // Each paragraph lands at PageIndex*ParCount*RespLen + ParagraphIndex*RespLen, so
                // the buffer fills in page-major order; with 4 paragraphs of 64 bytes, page 2
                // paragraph 1 starts at 512 + 64 = 576.
                for (int ParagraphIndex = 0; ParagraphIndex < m_ParagraphCount; ParagraphIndex++)
                {
                    //Запись номера абзаца, который необходимо прочесть
                    if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_ParagraphSetRegAddr, (ushort)ParagraphIndex))
                    { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_ParagraphSetRegAddr.ToString()); }

                    //Чтение абзаца
                    if (!m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_DataRequestRegAddr, ref ResponceBuffer, 3))
                    { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка чтения данных осциллограммы"); }

                    //копирование ответа в основной буфер данных
                    ResponceBuffer.CopyTo(m_RecordData, PageIndex * m_ParagraphCount * m_ResponceDataLength + ParagraphIndex * m_ResponceDataLength);
                }
            }

            //проверка даты и времени
            ReadRecordDateAndTime(RecIndex);
            if (m_DateAndTimeValue != dateAndTime)
            { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("во время считывания данных произошла перезапись данных регистратора\nпроизведите повторное считывание данных"); }

            // Factors are read only after the data passed the overwrite check, and while the port
            // is still open, since GetCaliberFactors talks to the device.
            this.GetCaliberFactors();

            m_ModbusCore.PortClose();
        }

        /// <summary>
        /// Builds one factor per analog channel, in list order, as AFacktor × Kkkk × KC. Each of
        /// the last two is read from one holding register only when its address is non-zero, and is
        /// 1 otherwise; AFacktor 0.5 with Kkkk 4 and no KC register gives 2. The port must already
        /// be open, and a failed read closes it and throws.
        /// </summary>
        private void GetCaliberFactors()
        {
            m_CaliberFactrors = new float[m_AnalogChnlList.Count];

            for (int i = 0; i < m_CaliberFactrors.Length; i++)
            {
                float KkkkFactor = 1;
                float KCFactor = 1;
                byte[] SetBuffer;

                // Address 0 is the marker RetrieveChannelsProperties stores for an empty KkkAddr
                // attribute, so register 0 itself is never read as a factor source.
                if (m_AnalogChnlList[i].KkkkFactorAddr != 0)
                {
                    SetBuffer = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_AnalogChnlList[i].KkkkFactorAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters); //чтение Kkkk
                    if (SetBuffer == null)
                    { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + m_AnalogChnlList[i].KkkkFactorAddr.ToString()); }

                    // A register that converts to 0 here makes the channel's whole factor 0.
                    KkkkFactor = m_ModbusCore.BufferToHi_0Lo(SetBuffer); //присвоение полученный величины
                }

                if (m_AnalogChnlList[i].KCFactorAddr != 0)
                {
                    SetBuffer = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_AnalogChnlList[i].KCFactorAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters); //чтение KС
                    if (SetBuffer == null)
                    { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + m_AnalogChnlList[i].KCFactorAddr.ToString()); }

                    KCFactor = m_ModbusCore.BufferToHi_0Lo(SetBuffer); //присвоение полученный величины
                }

                m_CaliberFactrors[i] = m_AnalogChnlList[i].AFacktor * KkkkFactor * KCFactor;
            }
        }
        
        /// <summary>
        /// Reads a record's three timestamp registers at base + 3 × index, so with base 100, record
        /// 2 reads from 106, and sets both the finish time and the computed start time. Results go
        /// into fields rather than a return value, so callers read m_DateAndTimeValue right after
        /// the call. A failed read closes the port and throws.
        /// </summary>
        private void ReadRecordDateAndTime(ushort RecordIndex)
        {
            //чтение даты и времени записи
            ushort RecDataAddress = (ushort)(m_DateAndTimeRequestRegAddr + RecordIndex * 3);
            byte[] ResponceBuffer = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, RecDataAddress, 3, ModbusCore.ModbusFuncCode.ReadHoldingRegisters); //прочитать три регистра
            if (ResponceBuffer == null)
            { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка чтения из регистра, адрес: " + RecDataAddress.ToString()); }

            m_DateAndTimeData = ResponceBuffer;
            // The six reply bytes are not in calendar order: bytes 3, 4 and 5 are year, month and
            // day, byte 2 is the hour, byte 0 the minute and byte 1 the second.
            int Year = m_DateAndTimeData[3];
            int Month = m_DateAndTimeData[4];
            int Day = m_DateAndTimeData[5];
            int Hour = m_DateAndTimeData[2];
            int Min = m_DateAndTimeData[0];
            int Sec = m_DateAndTimeData[1];

            try
            {
                System.Globalization.CultureInfo CI = System.Globalization.CultureInfo.InvariantCulture;

                // The year byte is added to 2000. An out-of-range field makes the DateTime
                // constructor throw, and the catch below turns that into empty strings.
                DateTime GetedDateTime = new DateTime(Year + 2000, Month, Day, Hour, Min, Sec);
                this.m_DateAndTimeFinishRecValue = GetedDateTime.ToString("dd/MM/yy,HH:mm:ss",CI);

                this.m_DateTimeFinish = GetedDateTime;
                // The start is the finish minus PageCount × ParCount × 1.66 ms; 10 pages of 4
                // paragraphs put it 66.4 ms earlier. Both strings keep whole seconds only, so the
                // shift shows only when it crosses a second boundary.
                GetedDateTime = GetedDateTime.AddMilliseconds(-m_PageCount * m_ParagraphCount * 1.66);
                this.m_DateTimeStart = GetedDateTime;

                // m_DateAndTimeValue holds the start, not the finish, and it is this string that
                // the reads compare and the grid's second column shows.
                this.m_DateAndTimeValue = GetedDateTime.ToString("dd/MM/yy,HH:mm:ss",CI);
                this.m_DateTimeStart = GetedDateTime;
            }
            catch (Exception)
            {
                // On a bad date the row can still be filled, but m_DateTimeStart and
                // m_DateTimeFinish keep whatever an earlier record left in them.
                this.m_DateAndTimeValue = "";
                this.m_DateAndTimeFinishRecValue = "";
            }
        }

        void IRecordReader.CreateFileEntry(string FilePath)
        {
        }

        /// <summary>
        /// Writes the configuration half of the pair in ASCII, overwriting any existing file, with
        /// channel lines in list order. It indexes m_CaliberFactrors by analog position, so a
        /// successful read must come first.
        /// </summary>
        private void CreateCFGFile (string FilePath)
        {
            NumberFormatInfo NF = new NumberFormatInfo();
            NF.NumberDecimalSeparator = ".";

            StreamWriter sw = new StreamWriter(FilePath, false, Encoding.ASCII);

            sw.WriteLine (m_DocID + ",COMTRADE");
            // Totals line; 3 analog and 2 binary channels give "5,3A,2D".
            sw.WriteLine((m_BinarChnlList.Count + m_AnalogChnlList.Count) + "," + m_AnalogChnlList.Count + "A," + m_BinarChnlList.Count + "D");

            for (int i = 0; i < m_AnalogChnlList.Count; i++)
            {
                // Analog lines carry the multiplier from the read and the BFacktor value, both
                // with a point decimal separator, while skew, min and max are copied as the XML
                // strings.
                sw.WriteLine((i + 1) + "," + m_AnalogChnlList[i].ID_ASCII + "," + m_AnalogChnlList[i].Phase_ASCII + "," + 
                    m_AnalogChnlList[i].Component_ASCII + "," + m_AnalogChnlList[i].Unit_ASCII + "," + m_CaliberFactrors[i].ToString(NF) + "," +
                    m_AnalogChnlList[i].BFacktor.ToString(NF) + "," + m_AnalogChnlList[i].skew + "," + m_AnalogChnlList[i].min + "," + m_AnalogChnlList[i].max);
            }
            for (int i = 0; i < m_BinarChnlList.Count; i++)
            {
                sw.WriteLine((i + 1) + "," + m_BinarChnlList[i].ID_ASCII + "," + m_BinarChnlList[i].NormalState);
            }

            sw.WriteLine("50.000");
            sw.WriteLine("1");
            // The sample count written after the rate is PageCount × ParCount × 4, so 10 pages of
            // 4 paragraphs give 160.
            sw.WriteLine((m_RecordSampleRate) + "," + (m_PageCount * m_ParagraphCount * 4));

            System.Globalization.CultureInfo CI = System.Globalization.CultureInfo.InvariantCulture;
            // Times are written month-first here, unlike the day-first strings shown in the grid.
            sw.WriteLine(m_DateTimeStart.ToString("MM/dd/yy,HH:mm:ss", CI));
            sw.WriteLine(m_DateTimeFinish.ToString ("MM/dd/yy,HH:mm:ss", CI));
            sw.WriteLine("ASCII");
            sw.Close();
        }

        /// <summary>
        /// Writes one ASCII line per sample: the 1-based sample number, the time in milliseconds
        /// from the first sample, each analog value as a raw signed 16-bit integer, then each
        /// binary state as 0 or 1.
        /// </summary>
        private void CreateDATFile(string FilePath)
        {
            NumberFormatInfo NF = new NumberFormatInfo();
            NF.NumberDecimalSeparator = ".";

            StreamWriter sw = new StreamWriter(FilePath, false, Encoding.ASCII);
            // Integer division drops bytes past the last whole sample; a 640-byte buffer with
            // 12-byte samples gives 53 samples and leaves 4 bytes unused.
            int SamplesCount = m_RecordData.Length / m_SamplesDataLength;
            
            for (int i = 0; i < SamplesCount; i++)
            {
                string StrOut = (i + 1) + ",";
                // Time is i × 1000 / rate in float, so at 600 samples per second, index 3 is at 5
                // ms.
                StrOut += (i * 1000f / m_RecordSampleRate).ToString(NF) + ",";
                byte[] SampledData = GetSamplesData(i, m_SamplesDataLength);

                for (int j = 0; j < m_AnalogChnlList.Count; j++)
                {
                    byte HiByte = SampledData[m_AnalogChnlList[j].ByteIndex];
                    byte LoByte = SampledData[m_AnalogChnlList[j].ByteIndex + 1];
                    // Values are big-endian, with the high byte at ByteIndex and the low byte
                    // after it, and the cast to short reads 0xFF, 0xFE as -2 instead of 65534.
                    short DigitalVal = (short)(HiByte * 256 + LoByte);
                    StrOut += DigitalVal.ToString() + ",";
                }

                for (int j = 0; j < m_BinarChnlList.Count; j++)
                {
                    // BitIndex counts from the least significant bit, so BitIndex 3 tests mask
                    // 0x08 in the byte at ByteIndex.
                    int mask = 1 << m_BinarChnlList[j].BitIndex;
                    if ((mask & SampledData[m_BinarChnlList[j].ByteIndex]) == 0)
                    {
                        StrOut += "0,";
                    }
                    else
                    {
                        if ((mask & SampledData[m_BinarChnlList[j].ByteIndex]) > 0)
                        {
                            StrOut += "1,";
                        }
                        else throw new DeviceCommunicationException("ошибка в коде: RecordReader строки 287 - 292, пожалуйста, сообщите об ошибке службе поддержки");
                    }
                }

                // Drops the last comma the loops left; with no channels at all, that is the comma
                // after the time field.
                StrOut = StrOut.Remove(StrOut.LastIndexOf(","),1);
                sw.WriteLine(StrOut);
            }

            sw.Close();
        }

        /// <summary>
        /// Copies one sample's bytes out of the flat buffer, starting at SamplesIndex ×
        /// SampleDataLength; index 2 with 12-byte samples copies bytes 24 to 35.
        /// </summary>
        private byte[] GetSamplesData (int SamplesIndex, int SampleDataLength)
        {
            byte[] outByte = new byte[SampleDataLength];
            for (int i = 0; i < SampleDataLength; i++)
            {
                outByte[i] = m_RecordData[SamplesIndex * SampleDataLength + i];
            }
 
            return outByte;
        }

        /// <summary>
        /// Any missing attribute or unparsable value is reported as one
        /// DeviceCommunicationException about the device database, without saying which attribute
        /// failed. A missing attribute shows up here as a null lookup.
        /// </summary>
        private void RetrieveRecordProperties()
        {
            //Извлечение из XML-узла основных свойств прибора
            try
            {
                m_RecordCount = int.Parse(m_RecordPropertiesXMLData.Attributes["RecCount"].Value);
                m_PageCount = int.Parse(m_RecordPropertiesXMLData.Attributes["PageCount"].Value);
                m_ParagraphCount = int.Parse(m_RecordPropertiesXMLData.Attributes["ParCount"].Value);
                m_ResponceDataLength = int.Parse(m_RecordPropertiesXMLData.Attributes["RespLength"].Value);
                m_SamplesDataLength = int.Parse(m_RecordPropertiesXMLData.Attributes["SmpLength"].Value);
                m_PageSetRegAddr = ushort.Parse(m_RecordPropertiesXMLData.Attributes["PageSetAddr"].Value);
                m_ParagraphSetRegAddr = ushort.Parse(m_RecordPropertiesXMLData.Attributes["ParSetAddr"].Value);
                m_DataRequestRegAddr = ushort.Parse(m_RecordPropertiesXMLData.Attributes["DataReqAddr"].Value);
                m_RecordIndexSetRegAddr = ushort.Parse(m_RecordPropertiesXMLData.Attributes["RecSetAddr"].Value);
                m_RecordSampleRate = int.Parse(m_RecordPropertiesXMLData.Attributes["SamleRate"].Value);
                m_DateAndTimeRequestRegAddr = ushort.Parse(m_RecordPropertiesXMLData.Attributes["DtTmReqAddr"].Value);
            }
            catch (Exception)
            {
                throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
            }

            //Создание буфера данных, который будет хранить в себе данные сигналов, полученные от устройства
            int DataBuffSize = m_ParagraphCount * m_PageCount * m_ResponceDataLength;
            // Size is ParCount × PageCount × RespLen, so 4 paragraphs, 10 pages and 64 bytes give
            // 2560 bytes. It is reallocated on every call, discarding data read earlier.
            m_RecordData = new byte[DataBuffSize];
        }

        /// <summary>
        /// Appends one channel for each child whose Type is "binar" or "analog" and skips other
        /// types. List order follows the XML, and that order fixes the column order in both output
        /// files and the index into m_CaliberFactrors.
        /// </summary>
        private void RetrieveChannelsProperties()
        {
            for(int i = 0; i < m_RecordChannelsXMLData.ChildNodes.Count; i++)
            {
                if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["Type"].Value == "binar")
                {
                        //Извлечение из XML-узла свойств бинарных каналов
                        BinarChannel BC;
                        try
                        {
                            // Every binary attribute must be present; one missing value fails the
                            // whole parse.
                            BC.Index = int.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["Indx"].Value);
                            BC.ID_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["ID"].Value;
                            BC.ByteIndex = int.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["ByteIndx"].Value);
                            BC.BitIndex = int.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["BitIndx"].Value);
                            BC.ID_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["ID_U"].Value;
                            BC.NormalState = m_RecordChannelsXMLData.ChildNodes[i].Attributes["NormSt"].Value;
                        }
                        catch (Exception)
                        {
                            throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
                        }

                        m_BinarChnlList.Add(BC);

                }
                
                if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["Type"].Value == "analog")
                {

                        //Извлечение из XML-узла свойств аналоговых каналов
                        AnalogChannel AC;
                        // AFctr is parsed with a point decimal separator, so a value such as 0.5
                        // reads the same under any current culture.
                        NumberFormatInfo NF = new NumberFormatInfo();
                        NF.NumberDecimalSeparator = ".";
                        try
                        {
                            AC.Index = int.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["Indx"].Value);
                            AC.ID_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["ID"].Value;
                            AC.Component_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Component"].Value;
                            AC.Phase_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Phase"].Value;
                            AC.Unit_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Unit"].Value;

                            // An empty AFctr means a multiplier of 1, while empty KkkAddr, BFctr
                            // and KCAddr become 0, and for the two addresses 0 later means no
                            // register is read.
                            if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["AFctr"].Value != "") 
                                AC.AFacktor = float.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["AFctr"].Value, NF); 
                            else 
                                AC.AFacktor = 1;

                            if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["KkkAddr"].Value != "")
                                AC.KkkkFactorAddr = ushort.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["KkkAddr"].Value);
                            else 
                                AC.KkkkFactorAddr = 0;

                            if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["BFctr"].Value != "") 
                                AC.BFacktor = ushort.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["BFctr"].Value); 
                            else 
                                AC.BFacktor = 0;

                            if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["KCAddr"].Value != "") 
                                AC.KCFactorAddr = ushort.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["KCAddr"].Value); 
                            else 
                                AC.KCFactorAddr = 0;

                            AC.skew = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Skew"].Value;
                            AC.min = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Min"].Value;
                            AC.max = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Max"].Value;
                            AC.ByteIndex = int.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["ByteIndx"].Value);
                            AC.ID_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["IDU"].Value;
                            AC.IDSlope_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["SlopeU"].Value;
                            AC.Unit_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["UnitU"].Value;
                        }
                        catch (Exception)
                        {
                            throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
                        }

                        m_AnalogChnlList.Add(AC);
                }
            }
        }

        #endregion

        #region Интерфейс формы ридера

        /// <summary>
        /// Creates fresh channel lists, a new form and a new worker, and wires their events. The
        /// worker is set to report progress and accept cancellation, which DoWork and the Cancel
        /// button rely on.
        /// </summary>
        private void InitRecReader()
        {
            //Инициализация списков-хранилищ каналов
            m_BinarChnlList = new List<BinarChannel>();
            m_AnalogChnlList = new List<AnalogChannel>();

            //Инициализация окна ридера
            m_ReaderForm = new RecReaderForm();

            m_ReaderForm.FormClosing += new FormClosingEventHandler(m_ReaderForm_FormClosing);
            m_ReaderForm.m_dataGridView.CellClick += new DataGridViewCellEventHandler(m_dataGridView_CellClick);

            //Инициализация фонового потока
            m_BackGroundWorker = new BackgroundWorker();
            m_BackGroundWorker.WorkerReportsProgress = true;
            m_BackGroundWorker.WorkerSupportsCancellation = true;

            m_BackGroundWorker.DoWork += new DoWorkEventHandler(m_BackGroundWorker_DoWork);
            m_BackGroundWorker.ProgressChanged += new ProgressChangedEventHandler(m_BackGroundWorker_ProgressChanged);
            m_BackGroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_BackGroundWorker_RunWorkerCompleted);

            m_DateTimeStart = new DateTime();
            m_DateTimeFinish = new DateTime();
        }

        /// <summary>
        /// Row index -1 is the header row. The read button is enabled unless the clicked row's
        /// fourth column says the record is missing.
        /// </summary>
        void m_dataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            m_ReaderForm.m_buttonReadRec.Enabled = (string)m_ReaderForm.m_dataGridView.Rows[e.RowIndex].Cells[3].Value != "запись отсутствует";
        }

        /// <summary>
        /// Closing the form stops a running read the same way the Cancel button does, including the
        /// flag that keeps the completion handler quiet.
        /// </summary>
        void m_ReaderForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_BackGroundWorker.IsBusy) m_BackGroundWorker.CancelAsync();
            if (m_ModbusCore.IsOpen) m_ModbusCore.PortClose();
            m_ReadingCancelled = true;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends by return, cancellation or exception, and it
        /// always resets the bar first.
        /// </summary>
        private void m_BackGroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_ReaderForm.m_progressBar.Value = 0;

            // Every error is shown, except the one of the exchange that Cancel or closing broke off.
            if (e.Error != null && !m_ReadingCancelled)
            {
                try
                {                
                    // The empty catch keeps a failure of the message box itself from escaping the
                    // event handler.
                    MessageBox.Show(e.Error.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                catch (Exception) {;}
            }
            if (this.m_ReadingComplete)
            {
                SaveFileDialog SFD = new SaveFileDialog();
                SFD.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                SFD.Filter = "cfg Files (*.cfg)|*.cfg";
                if (SFD.ShowDialog() == DialogResult.OK)
                {
                    string Path = SFD.FileName;
                    this.CreateCFGFile(Path);
                    // The .dat file takes the chosen .cfg path with its extension swapped, so both
                    // files share one base name.
                    Path = System.IO.Path.ChangeExtension(Path, ".dat");
                    this.CreateDATFile(Path);
                }
            }
        }

        /// <summary>
        /// Shows m_DataReadProgress rather than e.ProgressPercentage. The worker reports before
        /// updating that field, and this handler runs later on the UI thread, so it may show either
        /// the previous page index or the current one.
        /// </summary>
        private void m_BackGroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
                this.m_ReaderForm.m_progressBar.Value = this.m_DataReadProgress;
        }

        /// <summary>
        /// Runs on the worker thread and repeats ReadRecordData's sequence, adding a cancellation
        /// check and a progress report per page. The record is the index of the first selected grid
        /// row, so a row must be selected. An exception thrown here reaches RunWorkerCompleted as
        /// e.Error.
        /// </summary>
        private void m_BackGroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Flags are reset at the start of each run, so a previous run's success or
            // cancellation does not carry over.
            m_ReadingComplete = false;
            m_DataReadProgress = 0;
            m_ReadingCancelled = false;

            //чтение данных о записи
            ushort RecIndex = (ushort)m_ReaderForm.m_dataGridView.Rows.IndexOf(m_ReaderForm.m_dataGridView.SelectedRows[0]);
            byte[] ResponceBuffer = new byte[this.m_ResponceDataLength];
            string dateAndTime;

            if (!m_ModbusCore.PortOpen()) throw new DeviceCommunicationException("невозможно инициализировать связь");

            ReadRecordDateAndTime(RecIndex);
            dateAndTime = this.m_DateAndTimeValue;

            //выбор записи для чтения
            if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_RecordIndexSetRegAddr, RecIndex))
            { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_RecordIndexSetRegAddr.ToString()); }

            // чтение данных
            for (int PageIndex = 0; PageIndex < m_PageCount; PageIndex++)
            {
                // Cancellation is checked only between pages, before the next page is selected.
                // This path returns without closing the port, since the Cancel and closing
                // handlers close it.
                if (m_BackGroundWorker.CancellationPending) { e.Cancel = true; return; }
                //Запись страницы, которую необходимо прочесть
                if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_PageSetRegAddr, (ushort)PageIndex))
                { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_PageSetRegAddr.ToString()); }

                for (int ParagraphIndex = 0; ParagraphIndex < m_ParagraphCount; ParagraphIndex++)
                {
                    //Запись номера абзаца, который необходимо прочесть
                    if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_ParagraphSetRegAddr, (ushort)ParagraphIndex))
                    { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_ParagraphSetRegAddr.ToString()); }

                    //Чтение абзаца
                    if (!m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_DataRequestRegAddr, ref ResponceBuffer, 3))
                    { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("ошибка чтения данных осциллограммы"); }

                    //копирование ответа в основной буфер данных
                    ResponceBuffer.CopyTo(m_RecordData, PageIndex * m_ParagraphCount * m_ResponceDataLength + ParagraphIndex * m_ResponceDataLength);
                }

                m_BackGroundWorker.ReportProgress (10);
                m_DataReadProgress = PageIndex;
            }

            //проверка даты и времени
            ReadRecordDateAndTime(RecIndex);
            if (m_DateAndTimeValue != dateAndTime)
            { m_ModbusCore.PortClose(); throw new DeviceCommunicationException("во время считывания данных произошла перезапись данных регистратора\nпроизведите повторное считывание данных"); }

            this.GetCaliberFactors();
            
            // Set only after the overwrite check and calibration succeed, and it is what makes
            // RunWorkerCompleted offer to save.
            m_ReadingComplete = true;

            m_ModbusCore.PortClose();
        }

        #endregion

        #region Методы и свойства IPlugInUserActivator

        void IPlugInUserActivator.StartPlugin()
        {
            throw new Exception();
        }

        /// <summary>
        /// Expects parameters[0] as the ModbusCore, [1] as the slave address byte, and [2] as an
        /// XmlNode whose first child holds the record properties and whose second child holds the
        /// channel list. It parses both, fills the grid with every record's times, closes the port
        /// and shows the form modally, so this call returns only when the form closes.
        /// </summary>
        void IPlugInUserActivator.StartPlugin(object[] parameters)
        {
            // Lists must exist before RetrieveChannelsProperties appends to them.
            this.InitRecReader();

            this.m_ModbusCore = (ModbusCore)parameters[0];
            this.m_SlaveAddress = (byte)parameters[1];

            XmlNode m_DeviceBaseXMLData = (XmlNode)parameters[2];
            this.m_RecordPropertiesXMLData = m_DeviceBaseXMLData.ChildNodes[0];
            this.RetrieveRecordProperties();
            this.m_RecordChannelsXMLData = m_DeviceBaseXMLData.ChildNodes[1];
            this.RetrieveChannelsProperties();

            this.m_ReaderForm.m_progressBar.Minimum = 0;
            // The range matches the page index that the progress handler shows, so the last page
            // fills the bar.
            this.m_ReaderForm.m_progressBar.Maximum = m_PageCount - 1;

            if (!m_ModbusCore.PortOpen()) throw new DeviceCommunicationException("невозможно инициализировать связь");

            // One grid row per stored record; row i-1 shows record number i with the times from
            // ReadRecordDateAndTime(i-1).
            m_ReaderForm.m_dataGridView.Rows.Add(m_RecordCount);
            try
            {
                for (int i = 1; i <= m_RecordCount; i++)
                {
                    this.ReadRecordDateAndTime((ushort)(i - 1));
                    m_ReaderForm.m_dataGridView.Rows[i-1].Cells[0].Value = i.ToString();
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[1].Value = m_DateAndTimeValue;
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[2].Value = m_DateAndTimeFinishRecValue;
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[3].Value = "причина запуска не определяется";
                }
            }
            catch (DeviceCommunicationException e)
            {
                // On a failed timestamp read, the form is disposed before it is ever shown, and
                // the error is rethrown with the same message.
                m_ModbusCore.PortClose();
                m_ReaderForm.Dispose();
                throw new DeviceCommunicationException(e.Message);
            }

            this.m_ModbusCore.PortClose();

            // Button handlers are attached only after the grid is filled, just before the modal
            // ShowDialog.
            this.m_ReaderForm.m_buttonReadRec.Click += new EventHandler(m_buttonReadRec_Click);
            this.m_ReaderForm.m_buttonCancel.Click += new EventHandler(m_buttonCancel_Click);
            m_ReaderForm.ShowDialog();
        }

        private void m_buttonCancel_Click(object sender, EventArgs e)
        {
            // Swaps which button is enabled so the user can start a new read, and
            // m_buttonReadRec_Click still returns while the stopping worker is busy.
            this.m_ReaderForm.m_buttonCancel.Enabled = false;
            this.m_ReaderForm.m_buttonReadRec.Enabled = true;
            // Closes the port at once as well as asking the worker to stop; it stops at its next
            // page.
            if (this.m_BackGroundWorker.IsBusy) m_BackGroundWorker.CancelAsync();
            if (this.m_ModbusCore.IsOpen) m_ModbusCore.PortClose();
            m_ReadingCancelled = true;
        }

        private void m_buttonReadRec_Click(object sender, EventArgs e)
        {
            // RunWorkerAsync throws if the worker is already busy, so the read button is disabled
            // while a read is running, and a read still stopping after Cancel ends first.
            if (this.m_BackGroundWorker.IsBusy) return;
            // Cancel is enabled before the worker starts, so the read can be stopped as soon as it
            // runs.
            this.m_ReaderForm.m_buttonCancel.Enabled = true;
            this.m_BackGroundWorker.RunWorkerAsync();
            this.m_ReaderForm.m_buttonReadRec.Enabled = false;
        }
        #endregion


        #region Служебные поля

        //Служебные переменные для потока и формы
        bool m_ReadingComplete;
        /// <summary>
        /// Set by Cancel or by closing the form, and cleared when DoWork starts; RunWorkerCompleted
        /// reads it to decide whether to show an error.
        /// </summary>
        bool m_ReadingCancelled;
        /// <summary>
        /// Last page index DoWork finished, and the value the progress bar shows.
        /// </summary>
        int m_DataReadProgress;
        BackgroundWorker m_BackGroundWorker;
        
        RecReaderForm m_ReaderForm;

        //Переменные конфигурации
        XmlNode m_RecordPropertiesXMLData;
        XmlNode m_RecordChannelsXMLData;

        //Кол-во страниц и абзацев
        int m_PageCount;
        /// <summary>
        /// A record is PageCount pages of ParagraphCount paragraphs, and each paragraph is read as
        /// one reply of m_ResponceDataLength bytes.
        /// </summary>
        int m_ParagraphCount;

        //Размер данных, которые получаем по запросу одного абзаца
        int m_ResponceDataLength;
        //Размер данных которые получаются за одну выборку
        int m_SamplesDataLength;

        //Адреса регистров для записи и чтения
        ushort m_PageSetRegAddr;
        ushort m_ParagraphSetRegAddr;
        ushort m_DataRequestRegAddr;
        ushort m_RecordIndexSetRegAddr;
        ushort m_DateAndTimeRequestRegAddr;

        //Каналы
        List<BinarChannel> m_BinarChnlList;
        List<AnalogChannel> m_AnalogChnlList;

        //Буфер для хранения данных сигналов
        byte[] m_RecordData;

        //Координаты интерфейса АСК
        ModbusCore m_ModbusCore;
        byte m_SlaveAddress;
        int m_RecordCount;

        //ID документа записи
        string m_DocID;

        //Коэффициенты пересчета аналоговых каналов
        float[] m_CaliberFactrors;

        //Дата и время записи
        byte[] m_DateAndTimeData;
        /// <summary>
        /// Start time of the record whose timestamp was read last, as dd/MM/yy,HH:mm:ss, or empty
        /// when its date was invalid.
        /// </summary>
        string m_DateAndTimeValue;
        /// <summary>
        /// Finish time of that record, in the same format.
        /// </summary>
        string m_DateAndTimeFinishRecValue;
        /// <summary>
        /// Start and finish as DateTime values, which the .cfg file writes month-first.
        /// </summary>
        DateTime m_DateTimeStart;
        DateTime m_DateTimeFinish;

        //Частота дискретизации данных
        int m_RecordSampleRate;
        #endregion
    }

    /// <summary>
    /// One analog channel as parsed from XML. ByteIndex is the offset of the high byte of its
    /// big-endian value in each sample. AFacktor and the values at KkkkFactorAddr and KCFactorAddr
    /// multiply into the .cfg factor, and an address of 0 means no register is read.
    /// </summary>
    public struct AnalogChannel
    {
        public int Index;
        public string ID_ASCII;
        public string Phase_ASCII;
        public string Component_ASCII;
        public string Unit_ASCII;
        public int ByteIndex;
        public float AFacktor;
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
    /// One binary channel. Its state is bit BitIndex, counted from the least significant bit, of
    /// the byte at ByteIndex in each sample, and NormalState goes to the .cfg file as it stands.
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
