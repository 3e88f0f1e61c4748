/*
 * Downloads oscillograph records from a Modbus device and saves a chosen one as a COMTRADE-style
 * .cfg/.dat pair of text files. The parameterized StartPlugin parses register addresses and
 * channel settings from XML, reads the record count and each record's attributes into a grid, then
 * opens a modal form. The Read button starts a BackgroundWorker. It rereads the record's
 * attributes, pulls samples fragment by fragment with page switching, checks the trigger time
 * again to catch an overwrite, and reads calibration factors. The completion handler asks for a
 * file name and writes the DAT before the CFG, because the CFG uses the valid-sample range the DAT
 * writer computes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Globalization;
using System.IO;

using DDBInterface;
using ModbusCoreNS;
using Talvania;
using Ut = DDBInterface.DataConversionUtils;

namespace PluginRecReader14x
{
    /// <summary>
    /// The download workflow and the form are started only from the parameterized StartPlugin. The
    /// IRecordReader members parse settings, but ReadRecordData, CreateFileEntry and the
    /// channel-data getters do no device work.
    /// </summary>
    public class RecordReader14x : IRecordReader, DDBInterface.IPlugInUserActivator
    {

        /// <summary>
        /// Names of the XML attributes on the record-properties node that RetrieveRecordProperties
        /// looks up. They are public instance fields, so changing one before the properties are
        /// assigned changes which attribute is read.
        /// </summary>
        public string cs_At_RecAttrSetAddr = "RecAttrSetAddr";
        public string cs_At_PtPerRecAddr = "PtPerRecAddr";
        public string cs_At_RecCountAddr = "RecCountAddr";
        public string cs_At_TrigSigAddr = "TrigSigAddr";
        public string cs_At_PtBeforeEv = "PtBeforeEv";
        public string cs_At_DecimAddr = "DecimAddr";
        public string cs_At_DtTmReqAddr = "DtTmReqAddr";
        public string cs_At_RecDSig0Addr = "RecDescrSig0Addr";
        public string cs_At_RecDSigNum = "RecDescrSigNum";
        public string cs_At_RespSmpNum = "RespSmpNum";
        public string cs_At_SmpLength = "SmpLength";
        public string cs_At_DataAddr0 = "DataAddr0";
        public string cs_At_PageSetAddr = "PageSetAddr";
        public string cs_At_RecDataSetAddr = "RecDataSetAddr";
        public string cs_At_DataRegsNum = "DataRegsNum";
        public string cs_At_EndMarkAn = "EndMarkAn";
        public string cs_At_StartMarkAn = "StartMarkAn";
        public string cs_At_CorrupMarkAn = "CorrupMarkAn";
        public string cs_At_MaxAnVal = "MaxAnVal";
        public string cs_At_MinAnVal = "MinAnVal";

        /// <summary>
        /// Shown in the trigger-signal column for an empty slot; the grid click handler compares
        /// cells against this exact text to decide whether reading is allowed.
        /// </summary>
        public string cs_NoRecMessage = "запись отсутствует";
        //-------------------------------------------------------------
        private bool m_ReadingComplete, m_ReadingCancelled;
        /// <summary>
        /// The two flags are set by the worker and by the Cancel and closing handlers, and
        /// RunWorkerCompleted reads them to decide whether to show an error and whether to offer
        /// saving. m_DataReadProgress is written on the worker thread and read by the progress
        /// handler on the UI thread. m_ReadRecordIndex is the 1-based record of the last download,
        /// and it is the record the file writers use.
        /// </summary>
        Int32 m_DataReadProgress, m_ReadRecordIndex;
        private BackgroundWorker m_BackGroundWorker;
        private RecReaderForm m_ReaderForm;
        /// <summary>
        /// The record-properties node holds register addresses, the sample layout and marker
        /// values; the channels node has one child per analog channel.
        /// </summary>
        XmlNode m_RecordPropertiesXMLData, m_RecordChannelsXMLData;
        List<AnalogChannel> m_AnalogChnlList;
        ModbusCore m_ModbusCore;
        Byte m_SlaveAddress;
        OscStatistics m_OscStat;
        /// <summary>
        /// Register addresses parsed from the record-properties XML. ReadFromDevRecordAttr requires
        /// the attribute-block addresses to equal fixed values and derives buffer offsets from
        /// their differences.
        /// </summary>
        UInt16 m_PtPerRecAddr, m_RecCountAddr, m_RecAttrSetAddr, m_TrigSigAddr, m_PtBeforeEvAddr, m_DecimAddr;
        UInt16 m_DateAndTimeRequestRegAddr, m_RecDSig0Addr, m_RecordIndexSetRegAddr, m_PageSetRegAddr, m_DataAddr0, m_DataRegsNum;
        Document m_CallerDoc;
        LogSigDeviceInterface m_LogSigDevI;
        FlexLogicSigDB m_SynchSigDB;
        /// <summary>
        /// One entry per device record, sized from the record count read from the device. Record N
        /// (1-based) lives at index N-1, and every attribute read replaces that entry with a fresh
        /// OscRecord.
        /// </summary>
        OscRecord[] m_RecAr;
        DownloadProgressForm m_ProgrForm;
        String m_DocID;
        /// <summary>
        /// One multiplier per analog channel, in the same order as m_AnalogChnlList;
        /// GetCaliberFactors fills it at the end of a download and the CFG analog lines use it.
        /// </summary>
        float[] m_CaliberFactrors;
        Byte[] m_DateAndTimeData;
        /// <summary>
        /// Display strings and times from the latest ReadFromDevRecordAttr call, so they describe
        /// whichever record was read last; the list fill copies them into the row right after each
        /// call.
        /// </summary>
        String m_TimeStartStr, m_TimeTrigStr, m_TimeFinishStr, m_RecordActivatorStr;
        SortedList<UInt16, String> m_EventActivatorCollection;
        DateTime m_DateTimeStart, m_DateTimeFinish, m_DateTimeTrig;
        //--------------------------------------------------------------

        public RecordReader14x()
        {
        }

        //on set RecordPropertiesXMLNode
        XmlNode IRecordReader.RecordPropertiesXMLData
        {
            // Assigning the node parses it at once, so a missing or malformed attribute surfaces
            // here as a DeviceCommunicationException.
            set
            {
                m_RecordPropertiesXMLData = value;
                this.RetrieveRecordProperties();
            }
        }

        //on set RecordChannelsXMLNode
        XmlNode IRecordReader.RecordChannelsXMLData
        {
            // Parsing appends to m_AnalogChnlList and sets the analog count in m_OscStat, so
            // InitInstance and the record-properties setter must run first; otherwise the
            // null-reference failure comes back wrapped as a DeviceCommunicationException.
            set
            {
                m_RecordChannelsXMLData = value;
                this.RetrieveChannelsProperties();
            }
        }

        //on set ModBusCore
        ModbusCore IRecordReader.ModBusCore
        {
            // Only stored here; the methods that talk to the device open and close the port
            // themselves.
            set
            {
                m_ModbusCore = value;
            }
        }

        //on set slave address
        byte IRecordReader.SlaveAddress
        {
            set
            {
                m_SlaveAddress = value;
            }
        }

        //on set document ID
        string IRecordReader.DocumentID
        {
            set
            {
                m_DocID = value;
            }
        }

        /// <summary>
        /// Returns an empty array whatever ID is passed; the downloaded samples go only to the DAT
        /// file and are not exposed here.
        /// </summary>
        float[] IRecordReader.GetAnalogChannelData(string ID)
        {
            return new float[0];
        }

        bool[] IRecordReader.GetBinarChannelData(string ID)
        {
            return new bool[0];
        }


        /// <summary>
        /// Creates the channel list, event map, form and worker; this has to happen before the
        /// channel-properties setter, which appends to the list.
        /// </summary>
        void IRecordReader.InitInstance()
        {
            this.InitRecReader();
        }

        void IRecordReader.ReadRecordData(ushort RecIndex)
        {
        }


        /// <summary>
        /// Builds one calibration multiplier per analog channel as AFacktor times kk times kc. A
        /// zero register address leaves that part at 1, so a channel with neither address uses
        /// AFacktor alone. kk is the holding register divided by 1000: AFacktor 0.5 with a register
        /// value of 2000 and no KC address gives 0.5 * 2 * 1 = 1.0. A failed read closes the port
        /// and throws, leaving the array partly filled.
        /// </summary>
        private void GetCaliberFactors()
        {
            this.m_CaliberFactrors = new float[this.m_AnalogChnlList.Count];
            for (Int32 I = 0; I < this.m_CaliberFactrors.Length; I++)
            {
                float kk = 1, kc = 1;
                Byte[] buffer;
                if (this.m_AnalogChnlList[I].KkkkFactorAddr != 0)
                {
                    buffer = this.m_ModbusCore.ReadHoldingRegisters(this.m_SlaveAddress, this.m_AnalogChnlList[I].KkkkFactorAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
                    if (buffer == null)
                    {
                        this.m_ModbusCore.PortClose();
                        throw new ModbusCoreNS.DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + this.m_AnalogChnlList[I].KkkkFactorAddr);
                    }
                    kk = ModbusCore.BufferToUInt16(buffer) / 1000.0f;
                }
                if (this.m_AnalogChnlList[I].KCFactorAddr != 0)
                {
                    buffer = this.m_ModbusCore.ReadHoldingRegisters(this.m_SlaveAddress, this.m_AnalogChnlList[I].KCFactorAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
                    if (buffer == null)
                    {
                        this.m_ModbusCore.PortClose();
                        throw new ModbusCoreNS.DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + this.m_AnalogChnlList[I].KCFactorAddr);
                    }
                    // The KC register goes through the Modbus helper's conversion instead of being
                    // divided by 1000 like the kk register.
                    kc = this.m_ModbusCore.BufferToHi_0Lo(buffer);
                }
                this.m_CaliberFactrors[I] = this.m_AnalogChnlList[I].AFacktor * kk * kc;
            }
        }

        /// <summary>
        /// Selects record RecordIndex by writing it to the attribute-set register, then reads the
        /// attribute block back into a fresh OscRecord stored at RecordIndex-1. Its Unix time,
        /// milliseconds, decimation and pre-trigger count become the start, trigger and finish
        /// strings and DateTimes kept in fields. The port must already be open, and any samples the
        /// slot held before are dropped with the old object.
        /// </summary>
        private void ReadFromDevRecordAttr(UInt16 RecordIndex)
        {
            Byte[] buffer;
            // Refuses to run unless the six attribute addresses equal these fixed values, since
            // the buffer offsets below are derived from them.
            if (!((this.m_RecAttrSetAddr == 0x30FF) && (this.m_TrigSigAddr == 0x3100) && (this.m_PtBeforeEvAddr == 0x3101) && (this.m_DecimAddr == 0x3102) &&
                (this.m_DateAndTimeRequestRegAddr == 0x3103) && (this.m_RecDSig0Addr == 0x3110)))
                throw new System.Exception("ошибка в парметрах настройки чтения осциллограмм.");
            RecordAttrFieldIndices recAttrFI = new RecordAttrFieldIndices();
            ushort attributesSize = 0x31;
            recAttrFI.RecIndex = 0;
            // Byte offsets into the read buffer, at two bytes per register counted from the
            // attribute-set register. With the required addresses: TrigSig (0x3100-0x30FF)*2 = 2,
            // PtBeforeEv 4, Decim 6, UnixT 8, Ms (4+4)*2 = 16, and Sig0 (0x3110-0x30FF)*2 = 34.
            recAttrFI.TrigSig = (this.m_TrigSigAddr - this.m_RecAttrSetAddr) * 2;
            recAttrFI.PtBeforeEv = (this.m_PtBeforeEvAddr - this.m_RecAttrSetAddr) * 2;
            recAttrFI.Decim = (this.m_DecimAddr - this.m_RecAttrSetAddr) * 2;
            recAttrFI.UnixT = (this.m_DateAndTimeRequestRegAddr - this.m_RecAttrSetAddr) * 2;
            recAttrFI.Ms = (this.m_DateAndTimeRequestRegAddr - this.m_RecAttrSetAddr + 4) * 2;
            recAttrFI.Sig0 = (this.m_RecDSig0Addr - this.m_RecAttrSetAddr) * 2;
            // Number of discrete signal fields to take, starting at Sig0.
            recAttrFI.SigNum = this.m_OscStat.RecDSigNum;
            if (!this.m_ModbusCore.PresetSingleRegister(this.m_SlaveAddress, this.m_RecAttrSetAddr, RecordIndex))
            {
                this.m_ModbusCore.PortClose();
                throw new ModbusCoreNS.DeviceCommunicationException("ошибка записи в регистр, адрес:" + this.m_RecAttrSetAddr.ToString() + " val = " + RecordIndex);
            }
            this.m_RecAr[RecordIndex - 1] = new OscRecord();
            OscRecord tempRec = this.m_RecAr[RecordIndex - 1];
            // Retries until FillOscRecordAttr accepts the buffer. Attempts 0 to 4 are offered to
            // it, and the sixth read throws instead, so at most five buffers are tried.
            for (int i = 0; ; i++)
            {
                buffer = this.m_ModbusCore.ReadHoldingRegisters(this.m_SlaveAddress, this.m_RecAttrSetAddr, attributesSize, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
                if (buffer == null)
                {
                    this.m_ModbusCore.PortClose();
                    throw new ModbusCoreNS.DeviceCommunicationException("ошибка чтения из регистра, адрес: " + this.m_DateAndTimeRequestRegAddr);
                }
                if (i > 4)
                {
                    throw new DeviceCommunicationException("не удается прочитать атрибуты осциллограммы № " + RecordIndex);
                }
                if (tempRec.FillOscRecordAttr(buffer, recAttrFI, RecordIndex))
                {
                    break;
                }

            }
            // When the helper returns the question-mark placeholder, the slot is treated as empty.
            this.m_TimeTrigStr = Ut.GetDateAndTime(tempRec.UnixT, tempRec.Ms);
            if (this.m_TimeTrigStr != "????????")
            {
                // Milliseconds per stored sample, since it feeds AddMilliseconds. Start is the
                // trigger time moved back PtBeforeEv steps, and finish is start plus PtPerRec
                // steps. With a 0.5 ms step, PtBeforeEv 200 and PtPerRec 1000, start is 100 ms
                // before the trigger and finish is 500 ms after start.
                double TimeFromStartOfRecord = 20 * ((double)tempRec.Decim / OscStatistics.BASE_SAMPLES_PER_PERIOD);
                CultureInfo ci = CultureInfo.InvariantCulture;
                // Unix seconds plus milliseconds give the trigger time; no time-zone conversion is
                // applied.
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
                dt = dt.AddSeconds(tempRec.UnixT);
                dt = dt.AddMilliseconds(tempRec.Ms);
                this.m_DateTimeTrig = dt;
                dt = dt.AddMilliseconds(-TimeFromStartOfRecord * tempRec.PtBeforeEv);
                this.m_DateTimeStart = dt;
                // The invariant culture keeps the slashes literal; the text is day/month/year, a
                // comma, the time, then a dot and three millisecond digits.
                this.m_TimeStartStr = dt.ToString("dd/MM/yy,HH:mm:ss", ci) + "." + dt.Millisecond.ToString("000");
                dt = dt.AddMilliseconds(TimeFromStartOfRecord * this.m_OscStat.PtPerRec);
                this.m_TimeFinishStr = dt.ToString("dd/MM/yy,HH:mm:ss", ci) + "." + dt.Millisecond.ToString("000");
                this.m_DateTimeFinish = dt;
                // The trigger signal code is turned into a name through the signal database filled
                // in StartPlugin.
                this.m_RecordActivatorStr = this.m_SynchSigDB.GetSigName(tempRec.TrigSig);
            }
            else
            {
                // For an empty slot only the strings are reset; the start, trigger and finish
                // DateTime fields keep the values of the previous record read.
                this.m_TimeStartStr = "????????";
                this.m_TimeFinishStr = "????????";
                this.m_RecordActivatorStr = cs_NoRecMessage;
            }
        }//ReadFromDevRecordAttr


        void  IRecordReader.CreateFileEntry(String FilePath)
        {

        }

        /// <summary>
        /// Writes the text transliterated to one writer and unchanged to the other, keeping the two
        /// CFG files line for line in step.
        /// </summary>
        void WriteIntoTranslitAndDirectStreams(StreamWriter TranslitStreamWriter, StreamWriter DirStreamWriter, string StrToAdd)
        {
            string s = Ut.GetCyrillicInTranslitaration(StrToAdd);
            TranslitStreamWriter.WriteLine(s);
            DirStreamWriter.WriteLine(StrToAdd);
        }

        /// <summary>
        /// Writes the COMTRADE configuration for the downloaded record twice: unchanged in code
        /// page 1251 at FilePath, and transliterated to ASCII beside it. It must run after
        /// CreateDATFile with the same marker flag, since in marker mode the sample count and the
        /// first and last valid indices it writes are the ones CreateDATFile computed.
        /// </summary>
        void CreateCFGFile(String FilePath, bool fWithMarkersProc)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            // The record is the one the download read, whatever row is selected now.
            Int32 RecordIndex = this.m_ReadRecordIndex;
            OscRecord rectemp = this.m_RecAr[RecordIndex - 1];

            // FilePath must end with .cfg; rec.cfg gives rec_WithTranslit.cfg.
            string FilePathWithTranslit = FilePath.Insert(FilePath.Length - ".cfg".Length, "_WithTranslit");
            StreamWriter swTranslit = new StreamWriter(FilePathWithTranslit, false, Encoding.ASCII);
            StreamWriter swDir = new StreamWriter(FilePath, false, Encoding.GetEncoding(1251));

            WriteIntoTranslitAndDirectStreams(swTranslit, swDir, this.m_DocID + ",COMTRADE");


            // Channel count line: with 8 analog and 16 discrete signals it reads 24,8A,16D.
            WriteIntoTranslitAndDirectStreams(swTranslit, swDir, (this.m_OscStat.RecAnSigNum + this.m_OscStat.RecDSigNum) + "," + this.m_OscStat.RecAnSigNum + "A," + this.m_OscStat.RecDSigNum + "D");

            // Analog line: channel number, identity fields, the multiplier from GetCaliberFactors,
            // BFacktor, then skew, min and max as given in the XML.
            for (int i = 0; i < this.m_AnalogChnlList.Count; i++)
            {
                WriteIntoTranslitAndDirectStreams(swTranslit, swDir, (i + 1) + "," + this.m_AnalogChnlList[i].ID_ASCII + ","
                    + this.m_AnalogChnlList[i].Phase_ASCII + "," + this.m_AnalogChnlList[i].Component_ASCII + "," +
                    this.m_AnalogChnlList[i].Unit_ASCII + "," + this.m_CaliberFactrors[i].ToString(nfi) + "," +
                    this.m_AnalogChnlList[i].BFacktor.ToString(nfi) + "," + this.m_AnalogChnlList[i].skew + "," +
                    this.m_AnalogChnlList[i].min + "," + this.m_AnalogChnlList[i].max);
            }

            // Discrete channel names come from the signal codes that the attribute read stored in
            // RecSigAr, looked up in the signal database; the last field is 0.
            for (int i = 0; i < this.m_OscStat.RecDSigNum; i++)

            {
                WriteIntoTranslitAndDirectStreams(swTranslit, swDir, (i + 1) + "," + this.m_SynchSigDB.GetSigName(rectemp.RecSigAr[i]) + "," +
                    "0");

            }
            WriteIntoTranslitAndDirectStreams(swTranslit, swDir, "50.000");
            WriteIntoTranslitAndDirectStreams(swTranslit, swDir, "1");
            // Integer division: a Decim of 3 gives 533, and a Decim of 0 throws
            // DivideByZeroException.
            int SampleFrequency = 1600 / rectemp.Decim;
            if (fWithMarkersProc)
            {
                // The sample count is the valid-sample total from CreateDATFile rather than
                // PtPerRec, so it matches the number of DAT lines.
                WriteIntoTranslitAndDirectStreams(swTranslit, swDir, SampleFrequency + "," + rectemp.ValidSamplesNum);
                CultureInfo ci = CultureInfo.InvariantCulture;
                double TimeFromStartOfRecord = 20 * ((double)rectemp.Decim / OscStatistics.BASE_SAMPLES_PER_PERIOD);
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
                dt = dt.AddSeconds(rectemp.UnixT);
                dt = dt.AddMilliseconds(rectemp.Ms);
                // The first sample time is the trigger moved by (FirstValidIndex - PtBeforeEv)
                // steps. With a 0.5 ms step, FirstValidIndex 3 and PtBeforeEv 200, that is 98.5 ms
                // before the trigger. The end time adds (LastValidIndex - FirstValidIndex) steps.
                DateTime StartDateTime = dt.AddMilliseconds(TimeFromStartOfRecord * rectemp.FirstValidIndex - TimeFromStartOfRecord * rectemp.PtBeforeEv);
                DateTime StopDateTime = StartDateTime.AddMilliseconds(TimeFromStartOfRecord * (rectemp.LastValidIndex - rectemp.FirstValidIndex));
                WriteIntoTranslitAndDirectStreams(swTranslit, swDir, StartDateTime.ToString("MM/dd/yy,HH:mm:ss.ffffff", ci));
                WriteIntoTranslitAndDirectStreams(swTranslit, swDir, StopDateTime.ToString("MM/dd/yy,HH:mm:ss.ffffff", ci));
            }
            else
            {
                // Without markers every sample is counted, and the start and finish times come
                // from the last attribute read.
                WriteIntoTranslitAndDirectStreams(swTranslit, swDir, SampleFrequency + "," + this.m_OscStat.PtPerRec);
                CultureInfo ci = CultureInfo.InvariantCulture;
                WriteIntoTranslitAndDirectStreams(swTranslit, swDir, this.m_DateTimeStart.ToString("MM/dd/yy,HH:mm:ss.ffffff", ci));
                WriteIntoTranslitAndDirectStreams(swTranslit, swDir, this.m_DateTimeFinish.ToString("MM/dd/yy,HH:mm:ss.ffffff", ci));
            }
            WriteIntoTranslitAndDirectStreams(swTranslit, swDir, "ASCII");
            // Closing flushes the buffered text to both files.
            swTranslit.Close();
            swDir.Close();
            
            
        }//CreateCFGFile

        /// <summary>
        /// Writes one ASCII line per valid sample between the start and end markers. Each line
        /// holds a counter, the time offset from the first written sample, the raw analog values,
        /// then a 0 or 1 for each discrete signal. It sets ValidSamplesNum, FirstValidIndex and
        /// LastValidIndex on the record, which CreateCFGFile reads later.
        /// </summary>
        void CreateDATFile(String FilePath, bool fWithMarkersProc)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            StreamWriter sw = new StreamWriter(FilePath, false, Encoding.ASCII);
            Int32 RecordIndex = this.m_ReadRecordIndex;
            OscRecord rectemp = this.m_RecAr[RecordIndex - 1];
            Int32 PtPerRec = this.m_OscStat.PtPerRec;
            double TimeFromStartOfRecord = 20 * ((double)rectemp.Decim / OscStatistics.BASE_SAMPLES_PER_PERIOD);
            int StartIndex = 0;
            int FinishIndex = PtPerRec - 1;

            // The counter restarts here, so saving the same record again counts from scratch.
            rectemp.ValidSamplesNum = 0;
            Boolean[] fValidSampleTimesArr = new Boolean[PtPerRec];
            if (fWithMarkersProc)
            {
                // A sample is valid unless some analog value lies outside [AnMinVal, AnMaxVal] and
                // is not the corrupt marker. A value equal to the corrupt marker is skipped and
                // does not invalidate the sample. Only the first such out-of-range value is
                // checked for start and end markers before the channel loop breaks.
                for (int i = 0; i < PtPerRec; i++)
                {
                    fValidSampleTimesArr[i] = true;
                    for (int j = 0; j < this.m_OscStat.RecAnSigNum; j++)
                    {
                        Int16 AnValue = rectemp.SampleAr[i].AnValAr[j];
                        if ((AnValue < this.m_OscStat.AnMinVal) || (AnValue > this.m_OscStat.AnMaxVal))
                        {
                            if (AnValue == this.m_OscStat.AnCorruptMarkVal)
                            {
                                continue;
                            }
                            fValidSampleTimesArr[i] = false;
                            // A start marker counts only up to the pre-trigger point and an end
                            // marker only after it; a marker value on the wrong side just makes
                            // the sample invalid.
                            if ((AnValue == this.m_OscStat.AnStartMarkVal) && (i <= rectemp.PtBeforeEv))
                            {
                                StartIndex = i;
                            }
                            if ((AnValue == this.m_OscStat.AnEndMarkVal) && (i > rectemp.PtBeforeEv))
                            {
                                FinishIndex = i;
                            }
                            break;
                        }
                    }
                    if (fValidSampleTimesArr[i])
                    {
                        rectemp.ValidSamplesNum = rectemp.ValidSamplesNum + 1;
                    }
                    else
                    {
                        // Reaching the start marker discards the samples counted before it.
                        // Reaching the end marker, or an invalid sample at the last index, stops
                        // the scan.
                        if (StartIndex == i)
                        {
                            rectemp.ValidSamplesNum = 0;
                        }
                        if (FinishIndex == i)
                        {
                            break;
                        }
                    }
                }//for (int i = 0; i < PtPerRec; i++)
                // Marker samples themselves are left out of the range. Take PtPerRec 10,
                // PtBeforeEv 4, a start marker at 2, an end marker at 8 and all other samples
                // valid: counting restarts at 2, samples 3 to 7 give ValidSamplesNum 5, and the
                // range becomes 3..7.
                if (StartIndex > 0)
                {
                    StartIndex++;
                }
                if (FinishIndex != (PtPerRec - 1))
                {
                    FinishIndex--;
                }

            }//if (fWithMarkersProc)
            else
            {
                // Without markers all PtPerRec samples are valid and the range is the whole
                // record.
                rectemp.ValidSamplesNum = PtPerRec;
                for (int i = 0; i < PtPerRec; i++)
                {
                    fValidSampleTimesArr[i] = true;
                }//for (int i = 0; i < PtPerRec; i++)
            }

            rectemp.FirstValidIndex = StartIndex;
            rectemp.LastValidIndex = FinishIndex;
            Int32 ValidSamplesCount = 0;

            // Invalid samples inside the range are skipped but keep their time slot, because the
            // time is (i - StartIndex) steps and not the counter.
            for (int i = StartIndex; i <= FinishIndex; i++)
            {
                if (fValidSampleTimesArr[i])
                {
                    ValidSamplesCount++;
                    Sample samp = rectemp.SampleAr[i];

                    String strToWrite = ValidSamplesCount + ",";
                    double StartTime = (i - StartIndex) * TimeFromStartOfRecord;
                    strToWrite += StartTime.ToString(nfi) + ",";
                    for (int j = 0; j < this.m_OscStat.RecAnSigNum; j++)
                    {
                        strToWrite += samp.AnValAr[j] + ",";
                    }
                    for (int j = 0; j < this.m_OscStat.RecDSigNum; j++)
                    {
                        // Discrete signal j is bit j of the sample's DescrBf. With analog values
                        // 10 and -5, three signals and DescrBf 5, the first written line reads
                        // 1,0,10,-5,1,0,1.
                        UInt32 mask = (UInt32)1 << j;
                        if ((samp.DescrBf & mask) != 0)
                        {
                            strToWrite += "1,";
                        }
                        else
                        {
                            strToWrite += "0,";
                        }
                    }
                    // Drops the trailing comma left after the last field.
                    strToWrite = strToWrite.Remove(strToWrite.LastIndexOf(","), 1);
                    sw.WriteLine(strToWrite);
                }
            }//for (int i = StartIndex; i <= FinishIndex; i++)
            // The count from the marker scan must equal the number of lines written.
            if (ValidSamplesCount != rectemp.ValidSamplesNum)
            {
                throw new Exception("Несоответствие счетчиков точек в осциллограмме");
            }
            sw.Close();

        }//CreateDATFile



        /// <summary>
        /// Reads the record count and the points per record from their registers on the open port.
        /// The record array is sized to the count, so a count of 0 gives an empty list.
        /// </summary>
        void ReadValsFromAddrAndInit()
        {

            this.m_OscStat.RecordCount = this.m_ModbusCore.ReadSingleReg(this.m_SlaveAddress, this.m_RecCountAddr);
            this.m_RecAr = new OscRecord[this.m_OscStat.RecordCount];

            this.m_OscStat.PtPerRec = this.m_ModbusCore.ReadSingleReg(this.m_SlaveAddress, this.m_PtPerRecAddr);
        }

        /// <summary>
        /// Parses every register address and sample-layout value from the record-properties node,
        /// creating a fresh OscStatistics and LogSigDeviceInterface on each call. Any failure,
        /// including a missing attribute or the marker check below, is rethrown as a
        /// DeviceCommunicationException carrying the original exception text.
        /// </summary>
        void RetrieveRecordProperties()
        {
            try
            {
                this.m_LogSigDevI = new LogSigDeviceInterface();
                this.m_OscStat = new OscStatistics();

                // Parsed through ParseInt32_Allow0x and cast to ushort, so only the low 16 bits
                // are kept.
                this.m_RecCountAddr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_RecCountAddr].Value);
                this.m_PtPerRecAddr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_PtPerRecAddr].Value);
                this.m_RecAttrSetAddr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_RecAttrSetAddr].Value);
                this.m_TrigSigAddr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_TrigSigAddr].Value);
                this.m_PtBeforeEvAddr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_PtBeforeEv].Value);
                this.m_DecimAddr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_DecimAddr].Value);
                this.m_DateAndTimeRequestRegAddr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_DtTmReqAddr].Value);
                this.m_RecDSig0Addr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_RecDSig0Addr].Value);
                this.m_OscStat.RecDSigNum = Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_RecDSigNum].Value);

                this.m_OscStat.RespSmpNum = Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_RespSmpNum].Value);
                this.m_OscStat.SmpLength = Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_SmpLength].Value);

                // Range and marker values use plain Int32.Parse.
                this.m_OscStat.AnMinVal = Int32.Parse(this.m_RecordPropertiesXMLData.Attributes[cs_At_MinAnVal].Value);
                this.m_OscStat.AnMaxVal = Int32.Parse(this.m_RecordPropertiesXMLData.Attributes[cs_At_MaxAnVal].Value);
                this.m_OscStat.AnStartMarkVal = Int32.Parse(this.m_RecordPropertiesXMLData.Attributes[cs_At_StartMarkAn].Value);
                this.m_OscStat.AnEndMarkVal = Int32.Parse(this.m_RecordPropertiesXMLData.Attributes[cs_At_EndMarkAn].Value);
                this.m_OscStat.AnCorruptMarkVal = Int32.Parse(this.m_RecordPropertiesXMLData.Attributes[cs_At_CorrupMarkAn].Value);

                // Each marker must lie outside [AnMinVal, AnMaxVal], because CreateDATFile looks
                // for markers only among out-of-range values. With a range of -100..100, a start
                // marker of 120 passes and one of 50 throws.
                Boolean fInterferenceExistance = false;
                if ((this.m_OscStat.AnMinVal <= this.m_OscStat.AnStartMarkVal) && (this.m_OscStat.AnStartMarkVal <= this.m_OscStat.AnMaxVal))
                {
                    fInterferenceExistance = true;
                }
                if ((this.m_OscStat.AnMinVal <= this.m_OscStat.AnEndMarkVal) && (this.m_OscStat.AnEndMarkVal <= this.m_OscStat.AnMaxVal))
                {
                    fInterferenceExistance = true;
                }
                if ((this.m_OscStat.AnMinVal <= this.m_OscStat.AnCorruptMarkVal) && (this.m_OscStat.AnCorruptMarkVal <= this.m_OscStat.AnMaxVal))
                {
                    fInterferenceExistance = true;
                }
                if (fInterferenceExistance)
                {
                    throw new Exception("Ошибка в конфигурационных значениях маркеров в осциллограмме");
                }


                this.m_PageSetRegAddr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_PageSetAddr].Value);
                this.m_RecordIndexSetRegAddr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_RecDataSetAddr].Value);
                this.m_DataAddr0 = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_DataAddr0].Value);
                this.m_DataRegsNum = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes[cs_At_DataRegsNum].Value);

                // Logical-signal register layout, passed to the signal database when StartPlugin
                // reads the signal names.
                this.m_LogSigDevI.IntSigNumAddr = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes["IntSigNumAddr"].Value);
                this.m_LogSigDevI.IntSigAddr0 = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes["IntSigAddr0"].Value);
                this.m_LogSigDevI.ExtSigNum = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes["ExtSigNum"].Value);
                this.m_LogSigDevI.ExtSigAddr0 = (ushort)Ut.ParseInt32_Allow0x(this.m_RecordPropertiesXMLData.Attributes["ExtSigAddr0"].Value);
            }
            catch (Exception e)
            {
                throw new ModbusCoreNS.DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО_" + e);
            }
        }

        /// <summary>
        /// Adds one AnalogChannel per child of the channels node, in document order, and sets the
        /// analog count to the number of children. AnalogChannel is a value type, so each Add
        /// stores its own copy. A second call appends again. Any failure becomes a
        /// DeviceCommunicationException without the original detail.
        /// </summary>
        void RetrieveChannelsProperties()
        {
            try
            {
                this.m_OscStat.RecAnSigNum = this.m_RecordChannelsXMLData.ChildNodes.Count;
                for (Int32 I = 0; I < this.m_OscStat.RecAnSigNum; I++)
                {
                    XmlNode cn = this.m_RecordChannelsXMLData.ChildNodes[I];
                    AnalogChannel AnChnl;
                    AnChnl.Index = Int32.Parse(cn.Attributes["Indx"].Value);
                    AnChnl.ID_ASCII = cn.Attributes["ID"].Value;
                    AnChnl.Component_ASCII = cn.Attributes["Component"].Value;
                    AnChnl.Phase_ASCII = cn.Attributes["Phase"].Value;
                    AnChnl.Unit_ASCII = cn.Attributes["Unit"].Value;
                    // The decimal separator is fixed to a dot whatever the current culture.
                    NumberFormatInfo nfi = new NumberFormatInfo();
                    nfi.NumberDecimalSeparator = ".";
                    // Empty optional attributes get defaults: AFctr 1, BFctr 0, and 0 for KkkAddr
                    // and KCAddr, which GetCaliberFactors treats as no register.
                    if (cn.Attributes["AFctr"].Value != "")
                        AnChnl.AFacktor = Single.Parse(cn.Attributes["AFctr"].Value, nfi);
                    else
                        AnChnl.AFacktor = 1;
                    if (cn.Attributes["KkkAddr"].Value != "")
                        AnChnl.KkkkFactorAddr = (ushort)Ut.ParseInt32_Allow0x(cn.Attributes["KkkAddr"].Value);
                    else
                        AnChnl.KkkkFactorAddr = 0;
                    if (cn.Attributes["BFctr"].Value != "")
                        AnChnl.BFacktor = UInt16.Parse(cn.Attributes["BFctr"].Value);
                    else
                        AnChnl.BFacktor = 0;
                    if (cn.Attributes["KCAddr"].Value != "")
                        AnChnl.KCFactorAddr = (ushort)Ut.ParseInt32_Allow0x(cn.Attributes["KCAddr"].Value);
                    else
                        AnChnl.KCFactorAddr = 0;
                    AnChnl.skew = cn.Attributes["Skew"].Value;
                    AnChnl.min = cn.Attributes["Min"].Value;
                    AnChnl.max = cn.Attributes["Max"].Value;
                    AnChnl.ByteIndex = Int32.Parse(cn.Attributes["ByteIndx"].Value);

                    AnChnl.ID_Unicode = cn.Attributes["IDU"].Value;
                    AnChnl.IDSlope_Unicode = cn.Attributes["SlopeU"].Value;
                    AnChnl.Unit_Unicode = cn.Attributes["UnitU"].Value;
                    this.m_AnalogChnlList.Add(AnChnl);
                }
            }
            catch (Exception)
            {
                throw new ModbusCoreNS.DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
            }
        }

        /// <summary>
        /// Adds one key/event pair per child node. An unparsable Key becomes a
        /// DeviceCommunicationException, while a duplicate key makes SortedList.Add throw
        /// ArgumentException.
        /// </summary>
        void RetrieveEventActivatorCollection(XmlNode EventActivatorNode)
        {
            for (int i = 0; i < EventActivatorNode.ChildNodes.Count; i++)
            {
                UInt16 tkey;
                try
                {
                    tkey = UInt16.Parse(EventActivatorNode.ChildNodes[i].Attributes["Key"].Value);
                }
                catch (Exception)
                {
                    throw new ModbusCoreNS.DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
                }
                String tEvent = EventActivatorNode.ChildNodes[i].Attributes["Event"].Value;

                this.m_EventActivatorCollection.Add(tkey, tEvent);
            }
        }

        /// <summary>
        /// Creates the per-session collections, the reader form and the worker, and wires their
        /// events. InitInstance and StartPlugin both call it, and each call makes new instances.
        /// </summary>
        void InitRecReader()
        {
            this.m_AnalogChnlList = new List<AnalogChannel>();
            this.m_EventActivatorCollection = new SortedList<UInt16, String>();

            this.m_ReaderForm = new RecReaderForm();
            this.m_ReaderForm.FormClosing += new FormClosingEventHandler(this.m_ReaderForm_FormClosing);
            this.m_ReaderForm.m_dataGridView.CellClick += new DataGridViewCellEventHandler(this.m_dataGridView_CellClick);

            this.m_BackGroundWorker = new BackgroundWorker();
            // Both must be enabled, otherwise ReportProgress and CancelAsync throw
            // InvalidOperationException.
            this.m_BackGroundWorker.WorkerReportsProgress = true;
            this.m_BackGroundWorker.WorkerSupportsCancellation = true;
            this.m_BackGroundWorker.DoWork += new DoWorkEventHandler(this.m_BackGroundWorker_DoWork);
            this.m_BackGroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.m_BackGroundWorker_ProgressChanged);
            this.m_BackGroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.m_BackGroundWorker_RunWorkerCompleted);

            this.m_DateTimeStart = new DateTime();
            this.m_DateTimeFinish = new DateTime();
        }//InitRecReader

        private void m_dataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks give a row index of -1.
            if (e.RowIndex < 0)
                return;
            // Column 4 holds the trigger signal, which is the no-record message for empty slots;
            // reading is allowed only for slots holding a record.
            if ((string)this.m_ReaderForm.m_dataGridView.Rows[e.RowIndex].Cells[4].Value != this.cs_NoRecMessage)
                this.m_ReaderForm.m_buttonReadRec.Enabled = true;
            else this.m_ReaderForm.m_buttonReadRec.Enabled = false;
        }


        /// <summary>
        /// Closing the form stops a running download, closes the port and sets the cancel flag, so
        /// the completion handler shows no error for the broken-off read.
        /// </summary>
        void m_ReaderForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.m_BackGroundWorker.IsBusy)
                this.m_BackGroundWorker.CancelAsync();
            if (this.m_ModbusCore.IsOpen)
                this.m_ModbusCore.PortClose();
            this.m_ReadingCancelled = true;
        }//m_ReaderForm_FormClosing
        /// <summary>
        /// Runs on the UI thread after DoWork ends. It shows the error of a failed read that was
        /// not cancelled. When DoWork reached its end, it asks for a .cfg path and writes the .dat
        /// beside it, then the .cfg.
        /// </summary>
        void m_BackGroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.m_ReaderForm.m_progressBar.Value = 0;
            // Any error that is not a device communication error is shown without detail, and the
            // save step is skipped. The error of the exchange that Cancel or closing broke off is
            // not shown.
            if (e.Error != null && !this.m_ReadingCancelled)
            {
                try
                {
                    DeviceCommunicationException ed = (DeviceCommunicationException)e.Error;
                    MessageBox.Show("не удалось прочитать запись. " + ed.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception)
                {
                    MessageBox.Show("не удалось прочитать запись", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            if (this.m_ReadingComplete)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                sfd.Filter = "cfg Files (*.cfg)|*.cfg";
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    String cfgExt = ".cfg";
                    String datExt = ".dat";
                    String FilePath = sfd.FileName;
                    Boolean estCfgExt = false;
                    // Appends .cfg when the name does not end with it, and the check is
                    // case-sensitive: rec gives rec.cfg and rec.dat, rec.cfg is kept, and REC.CFG
                    // becomes REC.CFG.cfg.
                    if (FilePath.Length > cfgExt.Length)
                    {
                        if (FilePath.LastIndexOf(cfgExt) != (FilePath.Length - cfgExt.Length))
                            estCfgExt = true;
                    }
                    else
                        estCfgExt = true;
                    if (estCfgExt)
                        FilePath = FilePath + cfgExt;

                    String fpDat = FilePath.Substring(0, FilePath.Length - cfgExt.Length) + datExt;
                    // The DAT file goes first because it sets the valid-sample count and range
                    // that the CFG timing lines use.
                    CreateDATFile(fpDat, true);
                    CreateCFGFile(FilePath, true);
                }
            }//if (this.m_ReadingComplete)
        }//m_BackGroundWorker_RunWorkerCompleted


        /// <summary>
        /// Shows the sample index stored by the worker instead of the reported percentage; the
        /// bar's maximum is PtPerRec.
        /// </summary>
        void m_BackGroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.m_ReaderForm.m_progressBar.Value = this.m_DataReadProgress;
        }//m_BackGroundWorker_ProgressChanged

        void AddLogMessage(String Str)
        {
        }

        /// <summary>
        /// Downloads the record selected in the grid on the worker thread. It reads the record's
        /// attributes and compares the trigger time with the one from the list to catch an
        /// overwrite, then selects the record for data reading. Samples are fetched in fragments of
        /// RespSmpNum with page switching, and the attributes are read again to confirm the record
        /// did not change meanwhile. Calibration factors are read last, before the port is closed
        /// and the completion flag is set.
        /// </summary>
        void m_BackGroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.m_ReadingComplete = false;
            this.m_DataReadProgress = 0;
            this.m_ReadingCancelled = false;

            // Grid rows map one to one to device records, so row 0 is record 1; a row must be
            // selected.
            int RecordIndex = this.m_ReaderForm.m_dataGridView.Rows.IndexOf(this.m_ReaderForm.m_dataGridView.SelectedRows[0]) + 1;
            this.m_ReadRecordIndex = RecordIndex;
            Byte[] dataBuff = new Byte[this.m_OscStat.SmpLength * this.m_OscStat.RespSmpNum];

            if (!this.m_ModbusCore.PortOpen())
            {
                this.AddLogMessage("Can't open port");
                throw new ModbusCoreNS.DeviceCommunicationException("невозможно инициализировать связь");
            }
            OscRecord rectemp = this.m_RecAr[RecordIndex - 1];

            // The trigger time as shown in the list; ReadFromDevRecordAttr replaces the record
            // object, so the value is kept before the call.
            UInt64 StoredUnixT = rectemp.UnixT;
            ReadFromDevRecordAttr((UInt16)RecordIndex);
            rectemp = this.m_RecAr[RecordIndex - 1];
            if (rectemp.UnixT != StoredUnixT)
            {
                this.AddLogMessage("TimeMismatch on start");
                // The list refresh runs on the UI thread through Invoke while the port is still
                // open, so the grid shows the new contents before the error appears.
                this.m_ReaderForm.Invoke(new MethodInvoker(this.ReadRecordsList));
                this.m_ModbusCore.PortClose();
                throw new ModbusCoreNS.DeviceCommunicationException("На устройство произошла перезапись данных регистратора. Повторите выбор записи для загрузки");
            }

            rectemp.SampleAr = new Sample[this.m_OscStat.PtPerRec];


            if (!this.m_ModbusCore.PresetSingleRegister(this.m_SlaveAddress, this.m_RecordIndexSetRegAddr, (UInt16)RecordIndex))
            {
                this.m_ModbusCore.PortClose();
                throw new ModbusCoreNS.DeviceCommunicationException("ошибка записи в регистр, адрес: " + this.m_RecordIndexSetRegAddr);
            }
            Int32 cDataReadFiledIndx = 0;
            Int32 j = 0, Page = 0;
            Int32 registerPageSize;
            // Fragment loop: i advances by the number of samples decoded from each read. With
            // PtPerRec 100 and RespSmpNum 32, the reads hold 32, 32, 32 and 4 samples.
            for (int i = 0; i < this.m_OscStat.PtPerRec; )
            {
                // Cancellation is seen only between fragments. With e.Cancel set,
                // m_ReadingComplete stays false, so the completion handler offers no save.
                if (this.m_BackGroundWorker.CancellationPending) { e.Cancel = true; return; }
                j = 0;
                registerPageSize = this.m_OscStat.RespSmpNum;
                if (i + registerPageSize > this.m_OscStat.PtPerRec)
                {
                    registerPageSize = this.m_OscStat.PtPerRec - i;
                }
                // The address moves up by one per fragment from m_DataAddr0. After m_DataRegsNum
                // fragments the page register is advanced and the address restarts: with
                // m_DataRegsNum 2 the sequence is addr0, addr0+1, page 1, addr0, addr0+1, page 2.
                dataBuff = this.m_ModbusCore.ReadDataFragment(this.m_SlaveAddress, (UInt16)(this.m_DataAddr0 + cDataReadFiledIndx), (UInt16)(registerPageSize * this.m_OscStat.SmpLength));
                while (j < registerPageSize)
                {
                    // Each sample is decoded from an SmpLength-sized slice of the fragment
                    // starting at j*SmpLength.
                    rectemp.SampleAr[i] = new Sample(dataBuff, j * this.m_OscStat.SmpLength, this.m_OscStat.RecAnSigNum);
                    j++;
                    i++;
                }
                cDataReadFiledIndx++;
                if (cDataReadFiledIndx >= this.m_DataRegsNum)
                {
                    Page++;
                    if (!this.m_ModbusCore.PresetSingleRegister(this.m_SlaveAddress, this.m_PageSetRegAddr, (UInt16)Page))
                    {
                        this.m_ModbusCore.PortClose();
                        throw new ModbusCoreNS.DeviceCommunicationException("ошибка записи в регистр, адрес: " + this.m_PageSetRegAddr);
                    }
                    cDataReadFiledIndx = 0;
                }
                this.m_BackGroundWorker.ReportProgress(1);
                // Progress is counted in samples, matching the bar maximum of PtPerRec.
                this.m_DataReadProgress = i;

                this.AddLogMessage("Reg: " + cDataReadFiledIndx);
            }
            
            // The second attribute read replaces the stored record with one that has no samples;
            // the trigger times are compared to detect an overwrite during the download.
            this.ReadFromDevRecordAttr((UInt16)RecordIndex);
            if (rectemp.UnixT != this.m_RecAr[RecordIndex - 1].UnixT)
            {
                this.m_ReaderForm.Invoke(new MethodInvoker(this.ReadRecordsList));
                this.m_ModbusCore.PortClose();
                throw new ModbusCoreNS.DeviceCommunicationException("Во время чтения на устройство произошла перезапись данных регистратора. Пожалуйста, повторите считывание");
            }

            // Puts back the record that holds the downloaded samples in place of the fresh one the
            // reread created.
            this.m_RecAr[RecordIndex - 1] = rectemp;

            // Reading the calibration multipliers needs the port still open.
            this.GetCaliberFactors();
            this.m_ModbusCore.PortClose();

            this.m_ReadingComplete = true;
        }//m_BackGroundWorker_DoWork

        /// <summary>
        /// The parameterless entry always throws; the plugin needs the overload that takes
        /// parameters.
        /// </summary>
        void IPlugInUserActivator.StartPlugin()
        {
            throw new Exception();
        }//StartPlugin


        //modbus core, slave address, device properties, caller document
        void IPlugInUserActivator.StartPlugin(object[] parameters)
        {
            // Parameters, in order: the ModbusCore, the slave address as a Byte, an XmlNode whose
            // first child is the record properties and second the channels, and the calling
            // Document whose signal database names the signals. A wrong type throws
            // InvalidCastException.
            this.InitRecReader();
            this.m_ModbusCore = (ModbusCore)parameters[0];
            m_SlaveAddress = (Byte)parameters[1];
            XmlNode XMLData = (XmlNode)parameters[2];
            m_CallerDoc = (Document)parameters[3];
            m_SynchSigDB = m_CallerDoc.m_LogSigDB;
            // Record properties are parsed before channels, because channel parsing writes into
            // the OscStatistics that record parsing creates.
            this.m_RecordPropertiesXMLData = XMLData.ChildNodes[0];
            RetrieveRecordProperties();
            this.m_RecordChannelsXMLData = XMLData.ChildNodes[1];
            RetrieveChannelsProperties();
            this.m_ReaderForm.m_progressBar.Minimum = 0;
            // The port stays open for the count read, the signal-name fill and the list read, and
            // is closed either in the catch or after the block.
            if (!this.m_ModbusCore.PortOpen())
                throw new ModbusCoreNS.DeviceCommunicationException("невозможно инициализировать связь");

            try
            {
                this.ReadValsFromAddrAndInit();
                this.m_ProgrForm = new DownloadProgressForm();
                this.m_ProgrForm.Text = "Чтение списка записей";
                // Progress steps: one per user signal name read, plus one per record row.
                this.m_ProgrForm.m_ProgressBar.Maximum = m_SynchSigDB.m_UserSigNum + this.m_OscStat.RecordCount;
                this.m_ProgrForm.Show();
                // The progress form's increment is attached only for the name fill. Removing a new
                // delegate to the same method and target detaches the one added.
                m_SynchSigDB.OneSigNameReadFinishedHandler += new EventHandler(this.m_ProgrForm.IncrementProgress);
                m_SynchSigDB.FillSynchronousSigDB(true, this.m_LogSigDevI, this.m_ModbusCore, this.m_SlaveAddress, null);
                m_SynchSigDB.OneSigNameReadFinishedHandler -= new EventHandler(this.m_ProgrForm.IncrementProgress);

                this.m_ReaderForm.m_progressBar.Maximum = this.m_OscStat.PtPerRec;
                // Rows are added before the list read, which writes into row i-1 for record i.
                this.m_ReaderForm.m_dataGridView.Rows.Add(this.m_OscStat.RecordCount);
                this.ReadRecordsList();
                this.m_ProgrForm.Close();
            }
            catch (ModbusCoreNS.DeviceCommunicationException g)
            {
                // On a communication error the form is disposed and the error is rethrown with its
                // message only.
                this.m_ModbusCore.PortClose();
                this.m_ReaderForm.Dispose();
                throw new ModbusCoreNS.DeviceCommunicationException(g.Message);
            }
            this.m_ModbusCore.PortClose();

            // The button handlers are attached only after a successful list read; ShowDialog then
            // blocks until the form closes.
            this.m_ReaderForm.m_buttonReadRec.Click += new EventHandler(m_buttonReadRec_Click);
            this.m_ReaderForm.m_buttonCancel.Click += new EventHandler(this.m_buttonCancel_Click);
            this.m_ReaderForm.ShowDialog();
        }//StartPlugin

        /// <summary>
        /// Reads each record's attributes in turn and fills its row with the number, start, finish
        /// and trigger times, and the trigger signal name or the no-record message. It builds the
        /// first list and, through Invoke, refreshes the list after an overwrite is detected.
        /// </summary>
        private void ReadRecordsList()
        {
            for (int i = 1; i <= this.m_OscStat.RecordCount; i++)
            {
                this.ReadFromDevRecordAttr((UInt16)i);
                this.m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[0].Value = i.ToString();
                this.m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[1].Value = this.m_TimeStartStr;
                this.m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[2].Value = this.m_TimeFinishStr;
                this.m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[3].Value = this.m_TimeTrigStr;
                this.m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[4].Value = this.m_RecordActivatorStr;
                // After the list is read the progress form is closed; a refresh during a download
                // leaves it alone.
                if (!this.m_ProgrForm.IsDisposed)
                    this.m_ProgrForm.IncrementProgress(null, null);
            }
        }

        void m_buttonCancel_Click(object sender, EventArgs e)
        {
            // Cancel is disabled and Read re-enabled at once, before the worker has stopped; the
            // busy check in the Read handler covers that gap.
            this.m_ReaderForm.m_buttonCancel.Enabled = false;
            this.m_ReaderForm.m_buttonReadRec.Enabled = true;
            if (this.m_BackGroundWorker.IsBusy)
                this.m_BackGroundWorker.CancelAsync();
            if (this.m_ModbusCore.IsOpen)
                this.m_ModbusCore.PortClose();
            // This flag is set last, after the port is already closed; the worker stops at its next
            // request.
            this.m_ReadingCancelled = true;
        }//m_buttonCancel_Click

        void m_buttonReadRec_Click(object sender, EventArgs e)
        {
            // RunWorkerAsync throws while the worker is busy: a read still stopping after Cancel
            // ends first.
            if (this.m_BackGroundWorker.IsBusy) return;
            // Cancel is enabled for the running download. Read stays disabled until a row click or
            // Cancel enables it again.
            this.m_ReaderForm.m_buttonCancel.Enabled = true;
            this.m_BackGroundWorker.RunWorkerAsync();
            this.m_ReaderForm.m_buttonReadRec.Enabled = false;
        }//m_buttonReadRec_Click

        /// <summary>
        /// Byte offsets of the attribute fields in the buffer that ReadFromDevRecordAttr reads,
        /// plus the discrete signal count; filled there and passed to OscRecord.FillOscRecordAttr.
        /// </summary>
        public class RecordAttrFieldIndices
        {
            public Int32 RecIndex, TrigSig, PtBeforeEv, Decim, UnixT, Ms, Sig0, SigNum;
        }

    }//public class RecordReader14x
}//namespace PluginRecReader14x
