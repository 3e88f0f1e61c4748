/*
 * Reads oscillogram records from a Modbus device and saves a chosen one as a COMTRADE pair: a CFG
 * file and an ASCII DAT file. An XML device description is parsed first into record geometry,
 * register addresses, channel lists and an event-key table. StartPlugin then reads every record's
 * timestamp into a grid and shows the dialog. The read button starts a BackgroundWorker that
 * selects the record, reads every page and paragraph into m_RecordData, rereads the timestamp to
 * detect overwriting, and fetches calibration factors. On success, the completion handler asks for
 * a path and writes both files. The cancel and closing handlers close the port and set a flag so
 * that the exchange error this causes is not shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;

using DDBInterface;
using ModbusCoreNS;

namespace PluginRecReader01
{
    /// <summary>
    /// Can be driven in two ways. Through IRecordReader, a caller sets the XML, port and address
    /// properties and calls ReadRecordData synchronously. Through
    /// IPlugInUserActivator.StartPlugin(object[]), the class configures itself from the parameters
    /// and runs its own dialog.
    /// </summary>
    public class RecordReaderUnixTime : IRecordReader , IPlugInUserActivator
    {
        #region private Fields
        /// <summary>
        /// Set to true only at the end of a successful worker run; RunWorkerCompleted offers to
        /// save files only when it is true.
        /// </summary>
        private bool m_ReadingComplete;
        /// <summary>
        /// Set by Cancel or form closing and cleared when a worker run starts; while it is true,
        /// RunWorkerCompleted does not show the worker's error.
        /// </summary>
        private bool m_ReadingCancelled;
        /// <summary>
        /// Last finished page index, written by the worker and copied into the progress bar by
        /// ProgressChanged, which ignores the percentage passed to ReportProgress.
        /// </summary>
        private int m_DataReadProgress;

        private BackgroundWorker m_BackGroundWorker;
        private RecReaderForm m_ReaderForm;
        private XmlNode m_RecordPropertiesXMLData;
        private XmlNode m_RecordChannelsXMLData;

        /// <summary>
        /// Page and paragraph counts from the XML; every page is read as m_ParagraphCount paragraph
        /// responses, so one record is PageCount × ParCount responses.
        /// </summary>
        private int m_PageCount;
        private int m_ParagraphCount;
        /// <summary>
        /// Bytes per paragraph response, and bytes per sample in m_RecordData; the sample length
        /// slices the downloaded record into DAT rows.
        /// </summary>
        private int m_ResponceDataLength;
        private int m_SamplesDataLength;
        

        private ushort m_PageSetRegAddr;
        private ushort m_ParagraphSetRegAddr;
        private ushort m_DataRequestRegAddr;
        private ushort m_RecordIndexSetRegAddr;
        private ushort m_DateAndTimeRequestRegAddr;
        
        private List<BinarChannel> m_BinarChnlList;
        private List<AnalogChannel> m_AnalogChnlList;


        /// <summary>
        /// Whole record laid out response after response, sized PageCount × ParCount × RespLength
        /// in RetrieveRecordProperties; for example, 10 pages × 30 paragraphs × 64 bytes gives
        /// 19200 bytes.
        /// </summary>
        private byte[] m_RecordData;
        private ModbusCore m_ModbusCore;
        private byte m_SlaveAddress;
        private int m_RecordCount;
        private string m_DocID;
        /// <summary>
        /// One scale factor per analog channel, in the same order as m_AnalogChnlList; filled by
        /// GetCaliberFactors and written to the CFG file.
        /// </summary>
        private float[] m_CaliberFactrors;
        private byte[] m_DateAndTimeData;
        /// <summary>
        /// Formatted start time of the last record whose timestamp was read; ReadRecordData and
        /// DoWork compare the value before and after a download to detect that the device overwrote
        /// the record.
        /// </summary>
        private string m_DateAndTimeValue;
        private string m_DateAndTimeFinishRecValue;
        private string m_RecordActivator;
        /// <summary>
        /// Maps the 16-bit trigger key from the timestamp reply to the event text shown in the
        /// grid's fourth column.
        /// </summary>
        private SortedList<ushort, string> m_EventActivatorCollection;

        /// <summary>
        /// Start and finish times of the last record with a valid timestamp; CreateCFGFile writes
        /// them as the CFG start and trigger times.
        /// </summary>
        private DateTime m_DateTimeStart;
        private DateTime m_DateTimeFinish;
        #endregion



       #region IRecordReader Members

        /// <summary>
        /// Setting this property parses the node at once, so InitInstance must have run first to
        /// create the event table that RetrieveRecordProperties fills.
        /// </summary>
        XmlNode IRecordReader.RecordPropertiesXMLData 
        {
            set 
            {
                m_RecordPropertiesXMLData = value;
                RetrieveRecordProperties();
            }
        }

        /// <summary>
        /// Parsing appends to the channel lists, so setting this property twice adds every channel
        /// twice.
        /// </summary>
        XmlNode IRecordReader.RecordChannelsXMLData 
        {
            set 
            {
                m_RecordChannelsXMLData = value;
                RetrieveChannelsProperties();
            }
        }

        ModbusCore IRecordReader.ModBusCore 
        {
            set 
            {
                m_ModbusCore = value;
            }
        }
        
        byte IRecordReader.SlaveAddress 
        {
            set 
            {
                m_SlaveAddress = value;
            }
        }

        string IRecordReader.DocumentID
        {
            set
            {
                m_DocID = value;
            }
        }
      
        float[] IRecordReader.GetAnalogChannelData(string ID)
        {
            return new float[0];
        }

        bool[] IRecordReader.GetBinarChannelData(string ID)
        {
            return new bool[0];
        }
        
        void IRecordReader.InitInstance()
        {
            InitRecReader();
        }

        /// <summary>
        /// Same download sequence as m_BackGroundWorker_DoWork, but on the caller's thread, with no
        /// progress reports and no cancellation. Each failure closes the port before throwing
        /// DeviceCommunicationException.
        /// </summary>
        void IRecordReader.ReadRecordData(ushort RecIndex)
        {
            byte[] Responce = new byte[m_ResponceDataLength];
            string RecordDateBeforeRead;          
            int i;
            int j;

            bool IsGood = m_ModbusCore.PortOpen();
            if( !IsGood ) throw new DeviceCommunicationException("невозможно инициализировать связь");

            // Reads the record's timestamp before the download so the same text can be compared
            // after it.
            ReadRecordDateAndTime(RecIndex);
            RecordDateBeforeRead = m_DateAndTimeValue;


            // Selects the record on the device. Page and paragraph writes after this address data
            // inside that record.
            IsGood = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_RecordIndexSetRegAddr, RecIndex);
            if (!IsGood)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_RecordIndexSetRegAddr.ToString());
            }

                        
            for( i=0; i < m_PageCount; i++)
            {
                IsGood = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_PageSetRegAddr, (ushort)i);
                if (!IsGood)
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_PageSetRegAddr.ToString());
                }

                for( j=0; j < m_ParagraphCount; j++)
                {
                    IsGood = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_ParagraphSetRegAddr, (ushort)j);
                    if (!IsGood)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_ParagraphSetRegAddr.ToString());
                    }


                    // The fixed argument 3 is passed through to ModbusCore.ReadPointedInformation
                    // unchanged, and Responce is sized to RespLength.
                    IsGood = m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_DataRequestRegAddr, ref  Responce, 3);
                    if( !IsGood )  
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения данных осциллограммы");
                    }

                    // The response lands at offset (page × ParCount + paragraph) × RespLength; for
                    // example, page 2, paragraph 5, 30 paragraphs and 64 bytes give (60 + 5) × 64
                    // = 4160.
                    Responce.CopyTo(m_RecordData, ((i * m_ParagraphCount + j) * m_ResponceDataLength));
                }
            }


            // A changed start time means the device wrote a new recording into this slot during
            // the download. The buffer then mixes two records, so the read is rejected.
            ReadRecordDateAndTime(RecIndex);  
            if(m_DateAndTimeValue != RecordDateBeforeRead)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("во время считывания данных произошла перезапись данных регистратора\nпроизведите повторное считывание данных");
            }


            // Must run before the port closes, because it reads the factor registers over the same
            // connection.
            GetCaliberFactors();
            m_ModbusCore.PortClose();
        }

        void IRecordReader.CreateFileEntry(string FilePath)
        {
        }
        #endregion

        
        #region private methods

        /// <summary>
        /// Computes each analog factor as AFacktor × Kkkk × KC. A register address of 0 means no
        /// device read, so that factor stays 1; for example, AFacktor 0.01 with Kkkk read as 2 and
        /// no KC address gives 0.02. A failed read closes the port and throws.
        /// </summary>
        void GetCaliberFactors()
        {
            int i;
            byte[] RegContent;
            float KkkkFactor;
            float KCFacor;


            m_CaliberFactrors = new float[m_AnalogChnlList.Count];

            for (i = 0; i < m_CaliberFactrors.Length; i++)
            {
                KkkkFactor = 1.0f;
                KCFacor = 1.0f;


                if (m_AnalogChnlList[i].KkkkFactorAddr != 0)
                {
                    RegContent = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_AnalogChnlList[i].KkkkFactorAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
                    if (RegContent == null)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + m_AnalogChnlList[i].KkkkFactorAddr.ToString());
                    }

                    KkkkFactor = m_ModbusCore.BufferToHi_0Lo(RegContent);
                }

                if (m_AnalogChnlList[i].KCFactorAddr != 0)
                {
                    RegContent = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_AnalogChnlList[i].KCFactorAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
                    if (RegContent == null)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + m_AnalogChnlList[i].KCFactorAddr.ToString());
                    }

                    KCFacor = m_ModbusCore.BufferToHi_0Lo(RegContent);
                }

                m_CaliberFactrors[i] = m_AnalogChnlList[i].AFacktor * KkkkFactor * KCFacor;
            }
        }

        /// <summary>
        /// Exchanges the two bytes of every 16-bit word in place, so bytes 0,1,2,3 become 1,0,3,2.
        /// An odd length is rejected before any swap.
        /// </summary>
        void SwapLowHighBytes(ref byte[] Buffer)
        {
            if (Buffer.Length != Buffer.Length / 2 * 2)
            {
                throw new DeviceCommunicationException("сбой вектора преобразования даты и времени");
            }


            for (int i = 0; i < Buffer.Length / 2; i++)
            {
                byte Temp = Buffer[2 * i];
                Buffer[2 * i] = Buffer[2 * i + 1];
                Buffer[(2 * i) + 1] = Temp;
            }

        }

        /// <summary>
        /// Writes the record number to the time-request register and then reads 8 registers back
        /// from the same address. This sets m_DateAndTimeValue, m_DateAndTimeFinishRecValue,
        /// m_RecordActivator and, for a valid time, m_DateTimeStart and m_DateTimeFinish. Callers
        /// must have opened the port; on any exchange failure it closes the port itself.
        /// </summary>
        void ReadRecordDateAndTime(ushort RecordIndex)
        {
            ushort Count = 8;


            bool IsOk = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_DateAndTimeRequestRegAddr, RecordIndex);
            if (!IsOk)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка записи в регистр, адрес:" + m_DateAndTimeRequestRegAddr.ToString());
            }


            byte[] TimeStampReply = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_DateAndTimeRequestRegAddr, Count, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            if (TimeStampReply == null)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения из регистра, адрес: " + m_DateAndTimeRequestRegAddr.ToString());
            }



            // The reply starts with the record number echoed by the device, which is checked
            // against the requested one below.
            byte[] RecordIndexBytes = new byte[2];    
            RecordIndexBytes[0] = TimeStampReply[0];
            RecordIndexBytes[1] = TimeStampReply[1];

            // Drops the two echo bytes at the front and two bytes at the end, keeping the words
            // that hold the seconds and milliseconds.
            byte[] DateTimeStamp = new byte[TimeStampReply.Length - 4];
            for (int i = 0; i < DateTimeStamp.Length; i++)
            {
                DateTimeStamp[i] = TimeStampReply[i + 2];
            }

            ushort EchoedIndex = ModbusCore.BufferToUInt16(RecordIndexBytes);
            if (EchoedIndex != RecordIndex)
            {
                // The device answered for a different record than the one requested.
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("несоответствие номера записи, адрес: " + m_DateAndTimeRequestRegAddr.ToString());
            }


            // Word-level byte swap before BitConverter reads the 64-bit seconds at offset 0 and
            // the 16-bit milliseconds at offset 8 of the trimmed stamp.
            SwapLowHighBytes(ref DateTimeStamp);          
            ulong TimeInSec = BitConverter.ToUInt64(DateTimeStamp, 0 );
            ushort TimeInMiliseconds = BitConverter.ToUInt16(DateTimeStamp, 8 ); 
            
            try
            {
                CultureInfo ci = CultureInfo.InvariantCulture;
                // The timestamp counts seconds from the Unix epoch, with a separate milliseconds
                // part added afterwards.
                DateTime RecStart = new DateTime(1970, 1, 1, 0, 0, 0);
                RecStart = RecStart.AddSeconds(TimeInSec);
                RecStart = RecStart.AddMilliseconds(TimeInMiliseconds);

                // Only years after 2000 count as a real time. Otherwise both texts get the
                // placeholder, and m_DateTimeStart and m_DateTimeFinish keep whatever they held
                // before.
                if (RecStart.Year > 2000)
                {
                    m_DateAndTimeFinishRecValue = RecStart.ToString("dd/MM/yy,HH:mm:ss", ci) + "." + RecStart.Millisecond.ToString("000");

                    m_DateTimeFinish = RecStart;
                    // The stored time marks the record's end, and the start lies 3.33 ms per
                    // response earlier; for example, 10 pages × 30 paragraphs gives 999 ms before
                    // the finish time.
                    RecStart = RecStart.AddMilliseconds(-(m_PageCount * m_ParagraphCount * 3.33));
                    m_DateTimeStart = RecStart;                                        

                    m_DateAndTimeValue = RecStart.ToString("dd/MM/yy,HH:mm:ss", ci) + "." + RecStart.Millisecond.ToString("000");
                }
                else
                {
                    m_DateAndTimeFinishRecValue = "время не указано";
                    m_DateAndTimeValue = "время не указано";
                }
            }
            catch (System.Exception)
            {
                m_DateAndTimeValue = "";
                m_DateAndTimeFinishRecValue = "";
            }
            

            byte[] ActivatorKeyBytes = new byte[2];
            // Bytes 12 and 13 of the raw reply, after the time's seconds and milliseconds, carry
            // the trigger key, looked up in the event table loaded from the device description; an
            // unknown key shows as "no record", which the grid then uses to disable reading that row.
            ActivatorKeyBytes[0] = TimeStampReply[12];
            ActivatorKeyBytes[1] = TimeStampReply[13];


            ushort ActivatorKey = ModbusCore.BufferToUInt16(ActivatorKeyBytes);
            if (m_EventActivatorCollection.ContainsKey(ActivatorKey))
                m_RecordActivator = m_EventActivatorCollection[ActivatorKey];
            else
                m_RecordActivator = "запись отсутствует";
           
        }
        
        
        
        /// <summary>
        /// Writes the COMTRADE configuration. Order matters here: the calibration factors and start
        /// and finish times come from the last download, so this must follow a successful read.
        /// Numbers use a '.' decimal separator and fixed ASCII encoding so that the file does not
        /// depend on the user's culture.
        /// </summary>
        private void CreateCFGFile(string FilePath)
        {
            var numberFormatInfo = new NumberFormatInfo();
            numberFormatInfo.NumberDecimalSeparator = ".";

            StreamWriter CfgFileWriter = new StreamWriter(FilePath, false, Encoding.ASCII);
            CfgFileWriter.WriteLine(m_DocID + ",COMTRADE");
            // Channel count line, for example "10,6A,4D" for six analog and four binary channels.
            CfgFileWriter.WriteLine((m_BinarChnlList.Count + m_AnalogChnlList.Count).ToString() + "," + m_AnalogChnlList.Count.ToString() + "A," + m_BinarChnlList.Count.ToString() + "D");

            for (int i = 0; i < m_AnalogChnlList.Count; i++)
            {
                // Analog channels are numbered from 1 in list order, which must match their column
                // order in CreateDATFile. The multiplier is the device-derived factor; the offset
                // is BFacktor from the XML.
                CfgFileWriter.WriteLine((i+1).ToString() +
                                         "," + m_AnalogChnlList[i].ID_ASCII +
                                         "," + m_AnalogChnlList[i].Phase_ASCII +
                                         "," + m_AnalogChnlList[i].Component_ASCII + 
                                         "," + m_AnalogChnlList[i].Unit_ASCII + 
                                         "," + m_CaliberFactrors[i].ToString(numberFormatInfo) + 
                                         "," + m_AnalogChnlList[i].BFacktor.ToString( numberFormatInfo) +
                                         "," + m_AnalogChnlList[i].skew + 
                                         "," + m_AnalogChnlList[i].min + 
                                         "," + m_AnalogChnlList[i].max);                                         
                                       
            }

            for (int i = 0; i < m_BinarChnlList.Count; i++)
            {
                CfgFileWriter.WriteLine((i+1).ToString() + 
                                        "," + m_BinarChnlList[i].ID_ASCII + 
                                        "," + m_BinarChnlList[i].NormalState );                          
            }

            // Line frequency, then one sampling-rate entry: 1200 samples per second, ending at a
            // sample number derived from the record size. For 10 × 30 responses this is (int)(999
            // + 0.5) = 999.
            CfgFileWriter.WriteLine("50.000");
            CfgFileWriter.WriteLine("1");
            CfgFileWriter.WriteLine("1200," + ((int)((m_PageCount * m_ParagraphCount * 3.33)+0.5)).ToString());

            

            CultureInfo ci = CultureInfo.InvariantCulture;
            CfgFileWriter.WriteLine(m_DateTimeStart.ToString("MM/dd/yy,HH:mm:ss", ci));
            CfgFileWriter.WriteLine(m_DateTimeFinish.ToString("MM/dd/yy,HH:mm:ss", ci));
            CfgFileWriter.WriteLine("ASCII");
            CfgFileWriter.Close();
        }

        /// <summary>
        /// Writes one line per sample in the form: number, time, analog values, then binary values.
        /// The analog and binary columns follow the same list order as the CFG channel lines. The
        /// trailing comma is removed before each line is written.
        /// </summary>
        private void CreateDATFile(string FilePath)
        {
            int i, j;

            var numberFormatInfo = new NumberFormatInfo();
            numberFormatInfo.NumberDecimalSeparator = ".";


            StreamWriter DATFileWriter = new StreamWriter(FilePath, false, Encoding.ASCII);
            // Integer division drops any trailing bytes that do not fill a whole sample; for
            // example, 19200 bytes in 32-byte samples gives 600 rows.
            int SampleCount = m_RecordData.Length / m_SamplesDataLength;

            byte[] SampleData;
            for (i = 0; i < SampleCount; i++)
            {
                string tempStr = (i + 1).ToString() + ",";
                // Sample time grows by 0.833 per sample, so sample index 3 gets about 2.499.
                tempStr = tempStr + (i * 0.833f).ToString(numberFormatInfo) + ",";

                SampleData = GetSamplesData(i, m_SamplesDataLength);

                for (j = 0; j < m_AnalogChnlList.Count; j++)
                {
                    // Each analog value is two bytes at ByteIndex, high byte first. Casting to
                    // short turns values above 32767 negative: 0xFF, 0x38 gives 65336, which
                    // becomes -200.
                    byte HighByte = SampleData[m_AnalogChnlList[j].ByteIndex];
                    byte LowByte = SampleData[m_AnalogChnlList[j].ByteIndex + 1];
                    short DigitalVal = (short)(HighByte * 256 + LowByte);

                    tempStr += DigitalVal.ToString() + ",";
                }

                for (j = 0; j < m_BinarChnlList.Count; j++)
                {
                    // Tests bit BitIndex of the byte at ByteIndex; for example, BitIndex 3 uses
                    // mask 0x08.
                    int mask = 0x0001;
                    mask <<= m_BinarChnlList[j].BitIndex;

                    if ((mask & SampleData[m_BinarChnlList[j].ByteIndex]) == 0)
                    {
                        tempStr += "0,";
                    }
                    else if ((mask & SampleData[m_BinarChnlList[j].ByteIndex]) > 0)
                    {
                        tempStr += "1,";
                    }
                    else
                        throw new DeviceCommunicationException("ошибка в коде: RecordReader строки 287 - 292, пожалуйста, сообщите об ошибке службе поддержки");

                }

                tempStr = tempStr.Remove(tempStr.LastIndexOf(","), 1);
                DATFileWriter.WriteLine(tempStr);
            }

            DATFileWriter.Close();
        }

        /// <summary>
        /// Returns a copy of sample SamplesIndex; with a 32-byte sample length, index 2 copies
        /// bytes 64 to 95 of m_RecordData.
        /// </summary>
        private byte[] GetSamplesData(int SamplesIndex, int SampleDataLength)
        {
            byte[] SampleData = new byte[SampleDataLength];

            for (int i = 0; i < SampleDataLength; i++)
            {
                SampleData[i] = m_RecordData[SamplesIndex * SampleDataLength + i];
            }

            return SampleData;
        }

        /// <summary>
        /// Every listed attribute must exist and parse, or the failure becomes a single
        /// DeviceCommunicationException. The record buffer is then reallocated to the new geometry,
        /// and the first child node is taken as the event-key table.
        /// </summary>
        private void RetrieveRecordProperties()
        {            
            try
            {
                m_RecordCount       = Int32.Parse(m_RecordPropertiesXMLData.Attributes["RecCount"].Value);
                m_PageCount         = Int32.Parse(m_RecordPropertiesXMLData.Attributes["PageCount"].Value);
                m_ParagraphCount    = Int32.Parse(m_RecordPropertiesXMLData.Attributes["ParCount"].Value);
                m_ResponceDataLength= Int32.Parse(m_RecordPropertiesXMLData.Attributes["RespLength"].Value);
                m_SamplesDataLength = Int32.Parse(m_RecordPropertiesXMLData.Attributes["SmpLength"].Value);

                m_PageSetRegAddr        = UInt16.Parse(m_RecordPropertiesXMLData.Attributes["PageSetAddr"].Value);
                m_ParagraphSetRegAddr   = UInt16.Parse(m_RecordPropertiesXMLData.Attributes["ParSetAddr"].Value);
                m_DataRequestRegAddr    = UInt16.Parse(m_RecordPropertiesXMLData.Attributes["DataReqAddr"].Value);
                m_RecordIndexSetRegAddr = UInt16.Parse(m_RecordPropertiesXMLData.Attributes["RecSetAddr"].Value);
                m_DateAndTimeRequestRegAddr = UInt16.Parse(m_RecordPropertiesXMLData.Attributes["DtTmReqAddr"].Value);
            }
            catch (System.Exception)
            {
                throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
            }

            int RecLength = m_ParagraphCount * m_PageCount * m_ResponceDataLength;
            m_RecordData = new byte[RecLength];


            // The event table is added to m_EventActivatorCollection, which InitRecReader must
            // have created. SortedList.Add throws on a key already present.
            XmlNode EventActivatorNode = m_RecordPropertiesXMLData.ChildNodes[0];
            RetrieveEventActivatorCollection(EventActivatorNode);
            
        }

        /// <summary>
        /// Child nodes whose Type is neither "binar" nor "analog" are skipped. A missing or
        /// unparsable attribute in a channel of either type becomes a DeviceCommunicationException.
        /// </summary>
        private void RetrieveChannelsProperties()
        {
            for (int i = 0; i < m_RecordChannelsXMLData.ChildNodes.Count; i++)
            {
                if( m_RecordChannelsXMLData.ChildNodes[i].Attributes["Type"].Value == "binar" )
                {
                    BinarChannel ChnlData;
                    try
                    {
                        ChnlData.Index = Int32.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["Indx"].Value);
                        ChnlData.ID_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["ID"].Value;
                        ChnlData.ByteIndex = Int32.Parse( m_RecordChannelsXMLData.ChildNodes[i].Attributes["ByteIndx"].Value);
                        ChnlData.BitIndex = Int32.Parse( m_RecordChannelsXMLData.ChildNodes[i].Attributes["BitIndx"].Value);
                        ChnlData.ID_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["ID_U"].Value;
                        ChnlData.NormalState = m_RecordChannelsXMLData.ChildNodes[i].Attributes["NormSt"].Value;
                    }                    
                    catch (System.Exception)
                    {
                       throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");                      
                    }

                    m_BinarChnlList.Add(ChnlData);

                }
                else if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["Type"].Value == "analog" )
                {
                    NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
                    numberFormatInfo.NumberDecimalSeparator = ".";

                    AnalogChannel ChnlData;
                    try
                    {
                        ChnlData.Index = Int32.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["Indx"].Value);
                        ChnlData.ID_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["ID"].Value;
                        ChnlData.Component_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Component"].Value;
                        ChnlData.Phase_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Phase"].Value;
                        ChnlData.Unit_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Unit"].Value;


                        // Empty attributes fall back to neutral values: AFctr to 1, and the two
                        // register addresses to 0, which GetCaliberFactors treats as no device
                        // read; BFctr falls back to 0.
                        if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["AFctr"].Value != "")
                            ChnlData.AFacktor = float.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["AFctr"].Value, numberFormatInfo);
                        else
                            ChnlData.AFacktor = 1.0f;

                        if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["KkkAddr"].Value != "")
                            ChnlData.KkkkFactorAddr = UInt16.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["KkkAddr"].Value);
                        else
                            ChnlData.KkkkFactorAddr = 0;

                        if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["BFctr"].Value != "")
                            ChnlData.BFacktor = UInt16.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["BFctr"].Value);
                        else
                            ChnlData.BFacktor = 0;


                        if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["KCAddr"].Value != "")
                            ChnlData.KCFactorAddr = UInt16.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["KCAddr"].Value);
                        else
                            ChnlData.KCFactorAddr = 0;

                        ChnlData.skew = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Skew"].Value;
                        ChnlData.min = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Min"].Value;
                        ChnlData.max = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Max"].Value;
                        ChnlData.ByteIndex = Int32.Parse( m_RecordChannelsXMLData.ChildNodes[i].Attributes["ByteIndx"].Value);

                        ChnlData.ID_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["IDU"].Value;
                        ChnlData.IDSlope_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["SlopeU"].Value;
                        ChnlData.Unit_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["UnitU"].Value;
                    }
                    catch (System.Exception)
                    {
                        throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
                    }

                    m_AnalogChnlList.Add(ChnlData);
                }
            }
        }

        /// <summary>
        /// Each child gives a numeric Key and its Event text. An unparsable key is reported as a
        /// device-database error.
        /// </summary>
        private void RetrieveEventActivatorCollection( XmlNode EventActivatorNode)
        {
            for (int i = 0; i < EventActivatorNode.ChildNodes.Count; i++)
            {
                ushort EventKey;
                try
                {
                    EventKey = UInt16.Parse(EventActivatorNode.ChildNodes[i].Attributes["Key"].Value);
                }
                catch (System.Exception)
                {
                    throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
                }
                string EventValue = EventActivatorNode.ChildNodes[i].Attributes["Event"].Value;

                m_EventActivatorCollection.Add(EventKey, EventValue);
            }
        }

        /// <summary>
        /// Creates the containers, the dialog and the worker, and wires their handlers. It has to
        /// run before any XML is parsed, because the parsers add to the lists and the event table
        /// built here.
        /// </summary>
        private void InitRecReader()
        {
            m_BinarChnlList = new List<BinarChannel>();
            m_AnalogChnlList = new List<AnalogChannel>();

            m_EventActivatorCollection = new SortedList<ushort, string>();

            m_ReaderForm = new RecReaderForm();

            m_ReaderForm.FormClosing += new  FormClosingEventHandler(m_ReaderForm_FormClosing);
            m_ReaderForm.m_dataGridView.CellClick += new DataGridViewCellEventHandler(m_dataGridView_CellClick);


            // Progress and cancellation support must be enabled for ReportProgress and CancelAsync
            // in DoWork and in the cancel handlers.
            m_BackGroundWorker = new BackgroundWorker(); 
            m_BackGroundWorker.WorkerReportsProgress = true;
            m_BackGroundWorker.WorkerSupportsCancellation = true;

            m_BackGroundWorker.DoWork += new DoWorkEventHandler(m_BackGroundWorker_DoWork);
            m_BackGroundWorker.ProgressChanged += new ProgressChangedEventHandler(m_BackGroundWorker_ProgressChanged);
            m_BackGroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_BackGroundWorker_RunWorkerCompleted);

            m_DateTimeStart = new DateTime();
            m_DateTimeFinish = new DateTime();
        }

        #endregion
        
        #region event handlers
        
        void m_dataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A RowIndex of -1 is the header row, which has no record.
            if (e.RowIndex < 0)
                return;

            // The fourth column holds the event text set in StartPlugin, and the placeholder for
            // an unknown key blocks reading that row.
            m_ReaderForm.m_buttonReadRec.Enabled =
                (string)m_ReaderForm.m_dataGridView.Rows[e.RowIndex].Cells[3].Value !=
                "запись отсутствует";
        }

        private void m_ReaderForm_FormClosing(object sender, FormClosingEventArgs e)

        {
            // Stops a running download and closes the port, so closing the dialog never leaves the
            // connection open. The flag hides the error the broken exchange then raises.
            if (m_BackGroundWorker.IsBusy) m_BackGroundWorker.CancelAsync();
            if (m_ModbusCore.IsOpen) m_ModbusCore.PortClose();
            m_ReadingCancelled = true;
        }

        private void m_BackGroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after every worker run, whether it succeeded, failed or was cancelled, so the
            // bar is reset in all cases.
            m_ReaderForm.m_progressBar.Value = 0;

            // Every error is shown, except the one of the exchange that Cancel or closing broke off.
            if (e.Error != null && !m_ReadingCancelled)
            {
                try
                {
                    // An exception from showing the message box is swallowed so that the
                    // completion handler still reaches the save step.
                    MessageBox.Show(e.Error.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (System.Exception)
                {

                }
            }


            // Only a finished, verified download is offered for saving; failed and cancelled runs
            // leave m_ReadingComplete false.
            if (m_ReadingComplete)
            {
                SaveFileDialog SaveRecDlg = new SaveFileDialog();
                SaveRecDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                SaveRecDlg.Filter = "cfg Files (*.cfg)|*.cfg";

                if (SaveRecDlg.ShowDialog() == DialogResult.OK)
                {
                    string RecordFilePath = SaveRecDlg.FileName;
                    CreateCFGFile(RecordFilePath);
                    // The DAT file takes the CFG name with its extension changed to ".dat".
                    RecordFilePath = Path.ChangeExtension(RecordFilePath, ".dat");
                    CreateDATFile(RecordFilePath);
                }
            }
             

        }

        private void m_BackGroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar's range is 0 to PageCount - 1, matching the page index stored in
            // m_DataReadProgress.
            m_ReaderForm.m_progressBar.Value = m_DataReadProgress;
        }

        /// <summary>
        /// Any exception thrown here reaches RunWorkerCompleted as e.Error. Cancellation is checked
        /// once per page and returns without closing the port, since the Cancel and closing
        /// handlers close it themselves.
        /// </summary>
        void m_BackGroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            m_ReadingComplete = false;
            m_DataReadProgress = 0;

            m_ReadingCancelled = false;

            // Grid row n - 1 shows record n, so the selected row's index plus one gives the device
            // record number.
            ushort RecIndex = (ushort)(m_ReaderForm.m_dataGridView.Rows.IndexOf(
                                       m_ReaderForm.m_dataGridView.SelectedRows[0]) + 1);

            byte[] Responce = new byte[m_ResponceDataLength];
            int i;
            int j;
            string RecordDateBeforeRead;

            bool IsGood = m_ModbusCore.PortOpen();
            if (!IsGood) throw new DeviceCommunicationException("невозможно инициализировать связь");

            ReadRecordDateAndTime(RecIndex);
            RecordDateBeforeRead = m_DateAndTimeValue;


            IsGood = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_RecordIndexSetRegAddr, RecIndex);
            if( !IsGood )
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_RecordIndexSetRegAddr.ToString());
            }

            
            
            for( i=0; i < m_PageCount; i++)
            {
                if (m_BackGroundWorker.CancellationPending) { e.Cancel = true; return; }
                IsGood = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_PageSetRegAddr, (ushort)i);
                if (!IsGood)
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_PageSetRegAddr.ToString());
                }
                
                for( j=0; j < m_ParagraphCount; j++)
                {
                    IsGood = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_ParagraphSetRegAddr, (ushort)j);
                    if (!IsGood)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_ParagraphSetRegAddr.ToString());
                    }


                    IsGood = m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_DataRequestRegAddr, ref  Responce, 3);
                    if( !IsGood )
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения данных осциллограммы");
                    }
                    
                    

                    Responce.CopyTo(m_RecordData, ((i * m_ParagraphCount + j) * m_ResponceDataLength));
                    
                }

                // Progress is reported once per finished page; the handler reads
                // m_DataReadProgress rather than the value 10 passed here.
                m_BackGroundWorker.ReportProgress(10);
                m_DataReadProgress = i;

            }


            
            ReadRecordDateAndTime(RecIndex);


            if (m_DateAndTimeValue != RecordDateBeforeRead)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("во время считывания данных произошла перезапись данных регистратора\nпроизведите повторное считывание данных");
            }


            // The calibration factors must be read before m_ReadingComplete is set, because the
            // CFG writer uses them.
            GetCaliberFactors();
            m_ReadingComplete = true;
            m_ModbusCore.PortClose();
        }

        #endregion
        
        #region IRecordReader control buttons actions
        
        void IPlugInUserActivator.StartPlugin()
        {
            throw new System.Exception();
        }

        /// <summary>
        /// Expects parameters in this order: the ModbusCore, the slave address as a byte, and a
        /// device XML node whose first child holds the record properties and whose second child
        /// holds the channels. The method lists every record's time and blocks in ShowDialog until
        /// the form closes.
        /// </summary>
        void IPlugInUserActivator.StartPlugin(object[] parameters)
        {
            InitRecReader();

            m_ModbusCore = (ModbusCore)parameters[0];
            m_SlaveAddress = (byte)parameters[1];
            XmlNode DeviceData = (XmlNode)parameters[2];


            m_RecordPropertiesXMLData = DeviceData.ChildNodes[0];
            RetrieveRecordProperties();

            m_RecordChannelsXMLData = DeviceData.ChildNodes[1];
            RetrieveChannelsProperties();


            m_ReaderForm.m_progressBar.Minimum = 0;
            // Pages are counted from 0, so the last page index is the bar's maximum.
            m_ReaderForm.m_progressBar.Maximum = m_PageCount - 1;
            
            int i;


            bool IsGood = m_ModbusCore.PortOpen();
            if (!IsGood)
                throw new DeviceCommunicationException("невозможно инициализировать связь");

            // One grid row is created per record, and the device's records are read as 1 to
            // RecCount.
            m_ReaderForm.m_dataGridView.Rows.Add(m_RecordCount);
                
            try
            {
                for (i = 1; i <= m_RecordCount; i++)
                {
                    ReadRecordDateAndTime((ushort)i);                    
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[0].Value = i.ToString();
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[1].Value = m_DateAndTimeValue;
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[2].Value = m_DateAndTimeFinishRecValue;
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[3].Value = m_RecordActivator;
                }
            }
            
            catch (DeviceCommunicationException DCEx)
            {
                // On a listing failure the port is closed and the form disposed before the message
                // is thrown again, so no dialog is shown.
                m_ModbusCore.PortClose();
                m_ReaderForm.Dispose();
                throw new DeviceCommunicationException(DCEx.Message);
            }

            m_ModbusCore.PortClose();

            // The buttons are wired only after the listing succeeds, just before the modal dialog
            // opens.
            m_ReaderForm.m_buttonReadRec.Click += new EventHandler(m_buttonReadRec_Click);
            m_ReaderForm.m_buttonCancel.Click += new EventHandler(m_buttonCancel_Click);

            m_ReaderForm.ShowDialog();
        }

        private void m_buttonCancel_Click(object sender, EventArgs e)
        {
            m_ReaderForm.m_buttonCancel.Enabled = false;
            m_ReaderForm.m_buttonReadRec.Enabled = true;

            if (m_BackGroundWorker.IsBusy) m_BackGroundWorker.CancelAsync();

            if (m_ModbusCore.IsOpen)
                m_ModbusCore.PortClose();
            
            // The port is closed right after the cancel request; a running download stops at its
            // next page, and the error of the exchange the close broke off is not shown.
            m_ReadingCancelled = true;


        }

        private void m_buttonReadRec_Click(object sender, EventArgs e)
        {
            // RunWorkerAsync throws if the worker is still busy, which is why the read button is
            // disabled until the user cancels, and a read still stopping after Cancel ends first.
            if (m_BackGroundWorker.IsBusy) return;
            m_ReaderForm.m_buttonCancel.Enabled = true;

            m_BackGroundWorker.RunWorkerAsync();
            m_ReaderForm.m_buttonReadRec.Enabled = false;
        }

        #endregion
    }
}
