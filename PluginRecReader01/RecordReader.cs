using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using DDBInterface;
using System.Globalization;
using System.Text;
using System.IO;

using ModbusCoreNS;

namespace PluginRecReader01
{
    public class RecordReader : DDBInterface.IRecordReader, DDBInterface.IPlugInUserActivator
    {
        #region Private Members

        private bool m_ReadingComplete = false;
        private bool m_ReadingCancelled = false;
        private int m_DataReadProgress = 0;
        private BackgroundWorker m_BackGroundWorker;
        private RecReaderForm m_ReaderForm;

        private XmlNode m_RecordPropertiesXMLData;     
        private XmlNode m_RecordChannelsXMLData;       
        private int m_PageCount = 0;                    
        private int m_ParagraphCount = 0;               
        private int m_ResponceDataLength = 0;           
        private int m_SamplesDataLength = 0;            
        private ushort m_PageSetRegAddr = 0;            
        private ushort m_ParagraphSetRegAddr = 0;       
        private ushort m_DataRequestRegAddr = 0;        
        private ushort m_RecordIndexSetRegAddr = 0;     
        private ushort m_DateAndTimeRequestRegAddr = 0;  
        private List<BinarChannel> m_BinarChnlList;    
        private List<AnalogChannel> m_AnalogChnlList;   
        private byte[] m_RecordData;                    
        private ModbusCore m_ModbusCore;                
        private byte m_SlaveAddress = 0;               
        private int m_RecordCount = 0;                  
        private string m_DocID;                         
        private float[] m_CaliberFactrors;              
        private byte[] m_DateAndTimeData;              
        private string m_DateAndTimeValue;             
        private string m_DateAndTimeFinishRecValue;     
        private string m_RecordActivator;               
        private SortedList<ushort, string> m_EventActivatorCollection;
        private DateTime m_DateTimeStart;
        private DateTime m_DateTimeFinish;
        #endregion
        /// <summary>
        /// Свойство для доступа к инфомации об осциллограмме из модуля конфигурации
        /// </summary>
        XmlNode DDBInterface.IRecordReader.RecordPropertiesXMLData
        {
            set
            {
                m_RecordPropertiesXMLData = value;
                // Parsing runs right away, so InitInstance must already have created the activator
                // collection.
                RetrieveRecordProperties();
            }

        }
        /// <summary>
        /// Свойство для доступа к инфомации о каналах форматной записи из модуля конфигурации
        /// </summary>
        XmlNode DDBInterface.IRecordReader.RecordChannelsXMLData
        {
            set
            {
                m_RecordChannelsXMLData = value;
                // Fills lists created in InitRecReader. Setting this before InitInstance throws.
                RetrieveChannelsProperties();
            }
        }
        /// <summary>
        /// Свойство для доступа к ModBus ядру, созданному в модуле конфигурации
        /// </summary>
        ModbusCore DDBInterface.IRecordReader.ModBusCore
        {
            set
            {
                m_ModbusCore = value;
            }
        }
        /// <summary>
        /// Модбас адрес регистратора
        /// </summary>
        byte DDBInterface.IRecordReader.SlaveAddress
        {
            set
            {
                m_SlaveAddress = value;
            }
        }
        /// <summary>
        /// Инфомация о регистраторе(наименование, производитель)
        /// </summary>
        string DDBInterface.IRecordReader.DocumentID
        {
            set
            {
                m_DocID = value;
            }
        }

        #region Интерфейсные методы
        float[] DDBInterface.IRecordReader.GetAnalogChannelData(string ID)
        {
            return new float[0];
        }

        bool[] DDBInterface.IRecordReader.GetBinarChannelData(string ID)
        {
            return new bool[0];
        }
        /// <summary>
        /// Инициализация плагина считывания из осциллограмм
        /// </summary>
        void DDBInterface.IRecordReader.InitInstance()
        {
            InitRecReader();
        }
        /// <summary>
        /// Считывание данных выбранной осциллограммы
        /// </summary>
        /// <param name="RecIndex">индекс осциллограммы</param>
        void DDBInterface.IRecordReader.ReadRecordData(ushort RecIndex)
        {
            // The response buffer is filled in place by ReadPointedInformation for each paragraph.
            byte[] Response = new byte[m_ResponceDataLength];
            string DateAndTimeBeforevalue;

            bool Success;

           //открываем связь(если она уже открыта функция вернет значение true)
            Success = m_ModbusCore.PortOpen();
            if (Success == false)
                    throw new DeviceCommunicationException("невозможно инициализировать связь");
            
            //в ожидании считывания данных данные сначала дата и время регистрации
            ReadRecordDateAndTime(RecIndex);
            //считанная дата и время считанной осциллограммы
            DateAndTimeBeforevalue = m_DateAndTimeValue;
            Success = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_RecordIndexSetRegAddr, RecIndex);
            if (Success == false)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_RecordIndexSetRegAddr.ToString());
            }
            //в процессе считывания данных
            for (int PageIndex = 0; PageIndex < m_PageCount; PageIndex++)
            {
                //запись в регистр номер страницы
                Success = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_PageSetRegAddr, (ushort)(PageIndex));
                if (Success == false)
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_PageSetRegAddr.ToString());
                }

                for (int ParIndex = 0; ParIndex < m_ParagraphCount; ParIndex++)
                {
                    //запись в регистр номера считываемого параграфа
                    Success = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_ParagraphSetRegAddr, (ushort)(ParIndex));
                    if (Success == false)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_ParagraphSetRegAddr.ToString());
                    }
                    //Запрос записи из областина 124 байта
                    Success = m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_DataRequestRegAddr, ref Response, 3);
                    if (Success == false)
                    {
                        //закрытие связи
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения данных осциллограммы");
                    }
                    //Копироание считаных данных в массив данных осциллограммы
                    Response.CopyTo(m_RecordData, (PageIndex * m_ParagraphCount + ParIndex) * m_ResponceDataLength);
                }
            }
            //после считывания записи данные даты и времени
            ReadRecordDateAndTime(RecIndex);
            //сравнение дата и время перед считыванием и после считывания
            if (m_DateAndTimeValue != DateAndTimeBeforevalue)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("во время считывания данных произошла перезапись данных регистратора\nпроизведите повторное считывание данных");
            }
            //вычисление кэффициентов пересчета
            GetCaliberFactors();
            //закрытие связи
            m_ModbusCore.PortClose();
        }
        /// <summary>
        /// Вычисление калибровочных коэффициентов
        /// </summary>
        private void GetCaliberFactors()
        {
            // One factor per analog channel, in list order. CreateCFGFile indexes this array by
            // the same position, so it must be filled after the channels are loaded.
            m_CaliberFactrors = new float[m_AnalogChnlList.Count];

            float Kkkk;
            float KC;
            byte[] Buf;
            //проход по всем аналоговым каналам
            for (int i = 0; i < m_CaliberFactrors.Length; i++)
            {
                Kkkk = 1;
                KC = 1;
                //проверка если указан адрес Kkkk
                if (m_AnalogChnlList[i].KkkkFactorAddr != 0)
                {
                    //чтение калибровочного коэффициента Kkkk
                    Buf = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_AnalogChnlList[i].KkkkFactorAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
                    //проверка на наличие ошибок чтения
                    if (Buf == null)
                    {
                        //закрытие связи
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + m_AnalogChnlList[i].KkkkFactorAddr.ToString());
                    }
                    //записываем коэффициент Kkkk
                    Kkkk = m_ModbusCore.BufferToHi_0Lo(Buf);
                }
                //коэффициент КС
                if (m_AnalogChnlList[i].KCFactorAddr != 0)
                {
                    //чтение калибровочного коэффициента KC
                    Buf = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_AnalogChnlList[i].KCFactorAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
                    //проверка на наличие ошибок чтения
                    if (Buf == null)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + m_AnalogChnlList[i].KCFactorAddr.ToString());
                    }
                    //записываем коэффициент KC
                    KC = m_ModbusCore.BufferToHi_0Lo(Buf);
                }
                //коеффициент пересчета
                m_CaliberFactrors[i] = m_AnalogChnlList[i].AFacktor * Kkkk*KC;
                
            }
        }
        /// <summary>
        /// чтение даты и времени записи осциллограммы
        /// </summary>
        /// <param name="RecordIndex">индекс осциллограммы</param>
        private void ReadRecordDateAndTime(ushort RecordIndex)
        {
            //установка адреса осциллограммы на чтение
            bool Success;
            byte[] Buf;
            ushort IndexNumber;
            Success = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_DateAndTimeRequestRegAddr, RecordIndex);
            if (Success == false)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка записи в регистр, адрес: "+m_DateAndTimeRequestRegAddr.ToString());
            }
            //чтение даты времени и индекса 
            m_DateAndTimeData = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, m_DateAndTimeRequestRegAddr, 6, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
            //проверка на наличие ошибки
            if (m_DateAndTimeData == null)
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения из регистра, адрес: " + m_DateAndTimeRequestRegAddr.ToString());
                }
            //проверка на правильность считавания даты и временирепетное считывание при необходимости
            Buf = new byte[2];
            Buf[0] = m_DateAndTimeData[0];
            Buf[1] = m_DateAndTimeData[1];
            IndexNumber = ModbusCore.BufferToUInt16(Buf);
            // The device echoes the record index in the first two bytes. On a mismatch the whole
            // request is repeated by recursion with no retry limit, so a device that keeps
            // answering with another index never returns here.
            if (IndexNumber != RecordIndex)
            {
                //повторное считывание даты и времени в случае ошибки
                ReadRecordDateAndTime(RecordIndex);
            }
            else
            {
                //пересчет данных из массива полученых из регистраиора 
                int Year = m_DateAndTimeData[5];
                int Month = m_DateAndTimeData[6];
                int Day = m_DateAndTimeData[7];
                int Hours = m_DateAndTimeData[4];
                int Minutes = m_DateAndTimeData[2];
                int Seconds = m_DateAndTimeData[3];
                //миллисекунды
                Buf = new byte[2];
                Buf[0] = m_DateAndTimeData[10];
                Buf[1] = m_DateAndTimeData[11];
                ushort Miliseconds = ModbusCore.BufferToUInt16(Buf);
                try
                {
                    IFormatProvider provider = CultureInfo.InvariantCulture;
                    // The year byte counts from 2000. A field out of range makes the constructor
                    // throw, and the catch below then leaves both time strings empty.
                    DateTime dt = new DateTime(Year + 2000, Month, Day, Hours, Minutes, Seconds,Miliseconds);
                    //дата и время регистрации последнего параграфа
                    m_DateAndTimeFinishRecValue = (dt.ToString("dd/MM/yy,HH:mm:ss", provider) + "." + dt.Millisecond.ToString("000"));
                    m_DateTimeFinish = dt;
                    //корректировка времени  в соответствии с расположением параграфа возникновения события
                    dt = dt.AddMilliseconds(-(m_PageCount * m_ParagraphCount)*3.33);
                    m_DateTimeStart = dt;
                    m_DateAndTimeValue = (dt.ToString("dd/MM/yy,HH:mm:ss", provider) + "." + dt.Millisecond.ToString("000"));
                //дата и время соответствующее возникновениюпервой точки осциллограммы
                    m_DateTimeStart = dt;
                }
                catch
                {
                    m_DateAndTimeValue = "";
                    m_DateAndTimeFinishRecValue = "";
                }
                
                //формирование индекса активатора записи
                Buf = new byte[2];
                Buf[0] = m_DateAndTimeData[8];
                Buf[1] = m_DateAndTimeData[9];
                ushort ActorKey = ModbusCore.BufferToUInt16(Buf);

                // Codes not listed in the configuration show the same text that the grid click
                // handler uses to disable the read button.
                if (m_EventActivatorCollection.ContainsKey(ActorKey))
                    m_RecordActivator = m_EventActivatorCollection[ActorKey];
                else
                    m_RecordActivator = "запись отсутствует";
            }

        }

        #region Создание файлов COMTRADE
        /// <summary>
        /// Формирование файла заголовка
        /// </summary>
        /// <param name="FilePath"></param>
        void DDBInterface.IRecordReader.CreateFileEntry(string FilePath)
        {
           
        }
        /// <summary>
        /// Создание файла настроек
        /// </summary>
        /// <param name="FilePath">Путь к файлу</param>
        private void CreateCFGFile(string FilePath)
        {
            NumberFormatInfo NFormat = new NumberFormatInfo();
            NFormat.NumberDecimalSeparator = ".";
            
            // The file is written in ASCII, so non-ASCII characters in channel IDs or units become
            // '?'.
            StreamWriter writer = new StreamWriter(FilePath, false, Encoding.ASCII);
            //запись наименовани и типа файла настроек
            writer.WriteLine(m_DocID + ",COMTRADE");
            //Запись количества каналов
            writer.WriteLine((m_BinarChnlList.Count + m_AnalogChnlList.Count).ToString() + "," + m_AnalogChnlList.Count.ToString() + "A," + m_BinarChnlList.Count.ToString() + "D");
            //информация об аналоговых каналах
            for (int i = 0; i < m_AnalogChnlList.Count; i++)
            {
                writer.WriteLine((i + 1).ToString() + "," + m_AnalogChnlList[i].ID_ASCII + "," + m_AnalogChnlList[i].Phase_ASCII + "," +
                    m_AnalogChnlList[i].Component_ASCII + "," + m_AnalogChnlList[i].Unit_ASCII + ","
                    + m_CaliberFactrors[i].ToString(NFormat) + "," + m_AnalogChnlList[i].BFacktor.ToString(NFormat) + "," + m_AnalogChnlList[i].skew + ","
                    + m_AnalogChnlList[i].min + "," + m_AnalogChnlList[i].max);
            }
            for (int i = 0; i < m_BinarChnlList.Count; i++)
            {

                writer.WriteLine((i + 1).ToString() + "," + m_BinarChnlList[i].ID_ASCII + "," + m_BinarChnlList[i].NormalState);
            }
            //запись частоты в энергосистеме
            writer.WriteLine("50.000");
            //запись кол-во частей записи
            writer.WriteLine("1");
            //длина осциллограммы
            writer.WriteLine("1200," + ((int)(m_PageCount * m_ParagraphCount * 3.33+0.5)).ToString());
            
            CultureInfo culture = CultureInfo.InvariantCulture;

            // Month comes first here, while the grid shows day first.
            writer.WriteLine(m_DateTimeStart.ToString("MM/dd/yy,HH:mm:ss", culture));
            writer.WriteLine(m_DateTimeFinish.ToString("MM/dd/yy,HH:mm:ss", culture));


            //запись расширения файла данных
            writer.WriteLine("ASCII");
            writer.Close();
        }
        /// <summary>
        /// Создание файла данных
        /// </summary>
        /// <param name="FilePath">Путь к файлу</param>
        private void CreateDATFile(string FilePath)
        {
            NumberFormatInfo NFormat = new NumberFormatInfo();
            NFormat.NumberDecimalSeparator = ".";

            StreamWriter writer = new StreamWriter(FilePath, false, Encoding.ASCII);
            //количество выборок
            int SamplesCount = m_RecordData.Length / m_SamplesDataLength;
            for (int i = 0; i < SamplesCount; i++)
            {
                //номер выборки
                string Sample = (i + 1).ToString() + ",";
                //время
                Sample += (i * 0.833f).ToString(NFormat) + ",";
                byte[] Buf = GetSamplesData(i, m_SamplesDataLength);
                //запись выборки аналоговых данных
                for (int j = 0; j < m_AnalogChnlList.Count; j++)
                {
                    //старший байт
                    byte HighByte = Buf[m_AnalogChnlList[j].ByteIndex];
                    //младший байт
                    byte LowByte = Buf[m_AnalogChnlList[j].ByteIndex + 1];
                    //значение в канале
                    short DigitalVal = (short)(HighByte * 256 + LowByte);

                    Sample += DigitalVal.ToString() + ",";
                }
                for (int j = 0; j < m_BinarChnlList.Count; j++)
                {
                    int mask = 1;
                    // Bit positions above 7 never match a byte, so such a channel always writes 0.
                    mask <<= m_BinarChnlList[j].BitIndex;

                    if ((mask & Buf[m_BinarChnlList[j].ByteIndex]) == 0)
                    {
                        Sample += "0,";
                    }
                    else
                        if ((mask & Buf[m_BinarChnlList[j].ByteIndex]) > 0)
                        {
                            Sample += "1,";
                        }
                        else
                            throw new DeviceCommunicationException("ошибка в коде: RecordReader строки 287 - 292, пожалуйста, сообщите об ошибке службе поддержки");

                }
                // Drops the trailing comma left after the last channel.
                Sample = Sample.Remove(Sample.LastIndexOf(","), 1);
                writer.WriteLine(Sample);
            }          
            writer.Close();
        }
        /// <summary>
        /// Получение массива данных одной выборки данных
        /// </summary>
        /// <param name="SamplesIndex">индекс выборки</param>
        /// <param name="SampleDataLength">длина выборки</param>
        /// <returns>данные одной выборки</returns>
        private byte[] GetSamplesData(int SamplesIndex, int SampleDataLength)
        {
            byte[] ret = new byte[SampleDataLength];
            for (int i = 0; i < SampleDataLength; i++)
            {
                ret[i] = m_RecordData[SamplesIndex * SampleDataLength + i];
            }
            return ret;
        }
        #endregion
        /// <summary>
        /// Чтение из базы данных информации о осциллограмме
        /// </summary>
        private void RetrieveRecordProperties()
        {
            //чтение данных из базы данных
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
                m_DateAndTimeRequestRegAddr = ushort.Parse(m_RecordPropertiesXMLData.Attributes["DtTmReqAddr"].Value);
            }
            catch
            {
                //обработка ошибки
                throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
            }
            //выделение памяти для массива данных осциллограммы
            int RecDataLength = m_ParagraphCount*m_PageCount*m_ResponceDataLength;
            m_RecordData = new byte[RecDataLength];
            //чтение коллекции индексов активаторов записи
            RetrieveEventActivatorCollection(m_RecordPropertiesXMLData.ChildNodes[0]);
        
        }
        /// <summary>
        /// Чтение информации о каналах форматной записи
        /// </summary>
        private void RetrieveChannelsProperties()
        {  
            for (int i = 0; i < m_RecordChannelsXMLData.ChildNodes.Count; i++)
            {
                // Type is read outside the try, so a child without a Type attribute throws a
                // NullReferenceException instead of a device error. Types other than "binar" and
                // "analog" are skipped.
                if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["Type"].Value == "binar")
                {
                    BinarChannel ChnlData;
                    //чтение даннных из базы данных
                    try
                    {
                        ChnlData.Index = int.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["Indx"].Value);
                        ChnlData.ID_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["ID"].Value;
                        ChnlData.ByteIndex = int.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["ByteIndx"].Value);
                        ChnlData.BitIndex = int.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["BitIndx"].Value);
                        ChnlData.ID_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["ID_U"].Value;
                        ChnlData.NormalState = m_RecordChannelsXMLData.ChildNodes[i].Attributes["NormSt"].Value;
                    }
                    catch
                    {
                        //обработка ошибки
                        throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
                    }
                    //сохраение кнала в базе
                    m_BinarChnlList.Add(ChnlData);
                }
                if(m_RecordChannelsXMLData.ChildNodes[i].Attributes["Type"].Value=="analog")
                {
                    AnalogChannel ChnlData;
                    //установка десятичной точки для чисел связанных с плавающей запятой
                    NumberFormatInfo nfi = new NumberFormatInfo();
                    nfi.NumberDecimalSeparator = ".";
                    //чтение данных из базы данных
                    try
                    {
                        ChnlData.Index = int.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["Indx"].Value);
                        ChnlData.ID_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["ID"].Value;
                        ChnlData.Component_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Component"].Value;
                        ChnlData.Phase_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Phase"].Value;
                        ChnlData.Unit_ASCII = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Unit"].Value;

                            if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["AFctr"].Value != "")
                                ChnlData.AFacktor = float.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["AFctr"].Value, nfi);
                            else
                                ChnlData.AFacktor = 1;
                        
                            if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["KkkAddr"].Value != "")
                                ChnlData.KkkkFactorAddr = ushort.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["KkkAddr"].Value);
                            else
                                ChnlData.KkkkFactorAddr = 0;

                            if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["BFctr"].Value != "")
                                ChnlData.BFacktor = ushort.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["BFctr"].Value);
                            else
                                ChnlData.BFacktor = 0;

                            if (m_RecordChannelsXMLData.ChildNodes[i].Attributes["KCAddr"].Value != "")
                                ChnlData.KCFactorAddr = ushort.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["KCAddr"].Value);
                            else
                                ChnlData.KCFactorAddr =0;
                        
                        ChnlData.skew = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Skew"].Value;
                        ChnlData.min = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Min"].Value;
                        ChnlData.max = m_RecordChannelsXMLData.ChildNodes[i].Attributes["Max"].Value;
                        ChnlData.ByteIndex = int.Parse(m_RecordChannelsXMLData.ChildNodes[i].Attributes["ByteIndx"].Value);
                        ChnlData.ID_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["IDU"].Value;
                        ChnlData.IDSlope_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["SlopeU"].Value;
                        ChnlData.Unit_Unicode = m_RecordChannelsXMLData.ChildNodes[i].Attributes["UnitU"].Value;
                    }
                    catch
                    {
                        //обработка ошибки
                        throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
                    }
                    //запись канала в базу
                    m_AnalogChnlList.Add(ChnlData);
                        
                }
            }
        }
        /// <summary>
        /// Инициализация коллекции индексов активаторов записи
        /// </summary>
        /// <param name="EventActivatorNode">узел с индексами активаторов записи</param>
        private void RetrieveEventActivatorCollection(XmlNode EventActivatorNode)
        {
            for (int i = 0; i < EventActivatorNode.ChildNodes.Count; i++)
            {
                ushort tempKey;
                try
                {
                    tempKey = ushort.Parse(EventActivatorNode.ChildNodes[i].Attributes["Key"].Value);
                }
                catch
                {
                    throw new DeviceCommunicationException("ошибка базы данных устройства, обратитесь к разработчику ПО");
                }
                string tempVal = EventActivatorNode.ChildNodes[i].Attributes["Event"].Value;
                // A duplicate Key attribute makes Add throw, and that exception is not wrapped in
                // a device error.
                m_EventActivatorCollection.Add(tempKey, tempVal);
            }
        }
        /// <summary>
        /// Инициализация 
        /// </summary>
        private void InitRecReader()
        {
            m_BinarChnlList = new List<BinarChannel>();
            m_AnalogChnlList = new List<AnalogChannel>();
            m_EventActivatorCollection = new SortedList<ushort, string>();
            

            m_ReaderForm = new RecReaderForm();
            m_ReaderForm.FormClosing += new FormClosingEventHandler(m_ReaderForm_FormClosing);
            m_ReaderForm.m_dataGridView.CellClick += new DataGridViewCellEventHandler(m_dataGridView_CellClick);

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
        /// Событие во время выбора строки осциллограммы методом DataGridView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_dataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;
            
            //если гриду виден нет ни одной записи
            if ((string)m_ReaderForm.m_dataGridView.Rows[e.RowIndex].Cells[3].Value == "запись отсутствует")
                m_ReaderForm.m_buttonReadRec.Enabled = false;
            else
                m_ReaderForm.m_buttonReadRec.Enabled = true;
        }
        /// <summary>
        /// Событие при закрытии формы для выбора записи
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_ReaderForm_FormClosing(object sender, FormClosingEventArgs e)
        {

            // Closing the form asks the worker to stop and closes the port. The worker stops at
            // its next page on CancellationPending.
            if (m_BackGroundWorker.IsBusy)
                m_BackGroundWorker.CancelAsync();
            if (m_ModbusCore.IsOpen)
                m_ModbusCore.PortClose();
            m_ReadingCancelled = true;
        }
        /// <summary>
        /// Событие возникающее после окончания процесса считывания данных из регистратора
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_BackGroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //удаление информации о процессе
            m_ReaderForm.m_progressBar.Value = 0;
            //обработка ошибок связи; после отмены ошибка прерванного обмена не показывается
            if (e.Error != null && !m_ReadingCancelled)
            {
                try
                {
                    #region
                    System.Windows.Forms.MessageBox.Show(e.Error.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    #endregion
                }
                catch
                { }
            }
            // Files are offered only when DoWork reached the end. After an error or cancel the
            // flag stays false.
            if (m_ReadingComplete == true)
            {
                #region Создание файлов COMTRADE
                var SaveDialog = new SaveFileDialog();
                SaveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                SaveDialog.Filter = "cfg Files (*.cfg)|*.cfg";
                if (SaveDialog.ShowDialog() == DialogResult.OK)
                {
                    //полный путь файлаконфигурации
                    string FileConfigPath = SaveDialog.FileName;
                    //запись файла конфигурации
                    CreateCFGFile(FileConfigPath);
                    //полный путь файла данных
                    FileConfigPath = Path.ChangeExtension(FileConfigPath, ".dat");
                    //запись файла данных
                    CreateDATFile(FileConfigPath);
                }
                #endregion
            }
        }
        /// <summary>
        /// Событие возникающее при обновлении состояния процесса считывания из регистратора
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_BackGroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressBar throws if the value is above Maximum. The last page index equals
            // Maximum, which keeps it in range.
            m_ReaderForm.m_progressBar.Value =m_DataReadProgress;
        }
        /// <summary>
        /// Событие запускающее процесс считывания данных из регистратора
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_BackGroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //сброс показателей завршения процесса считывания
            m_ReadingComplete = false;
            m_DataReadProgress = 0;
            m_ReadingCancelled = false;
            //определение индекса выбранной осциллограммы
            ushort RecIndex = (ushort)(m_ReaderForm.m_dataGridView.Rows.IndexOf(m_ReaderForm.m_dataGridView.SelectedRows[0]) + 1);
            
            byte[] Response = new byte[m_ResponceDataLength];
            string DateAndTimeBeforevalue;
            
            bool Success;
            
            //открываем связь(если она уже открыта функция вернет значение true)
            Success = m_ModbusCore.PortOpen();
            if (Success == false)
                throw new DeviceCommunicationException("невозможно инициализировать связь");

            //в ожидании считывания данных данные сначала дата и время регистрации
            ReadRecordDateAndTime(RecIndex);
            //считанная дата и время считанной осциллограммы
            DateAndTimeBeforevalue = m_DateAndTimeValue;
            Success = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_RecordIndexSetRegAddr, RecIndex);
            if (Success == false)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_RecordIndexSetRegAddr.ToString());
            }
            //в процессе считывания данных
            for (int PageIndex = 0; PageIndex < m_PageCount; PageIndex++)
            {
                if (m_BackGroundWorker.CancellationPending) { e.Cancel = true; return; }
                //запись в регистр номер страницы
                Success = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_PageSetRegAddr, (ushort)(PageIndex));
                if (Success == false)
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_PageSetRegAddr.ToString());
                }
                
                for (int ParIndex = 0; ParIndex < m_ParagraphCount; ParIndex++)
                {
                    //запись в регистр номера считываемого параграфа
                    Success = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, m_ParagraphSetRegAddr, (ushort)(ParIndex));
                    if (Success == false)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + m_ParagraphSetRegAddr.ToString());
                    }
                    //Запрос записи из областина 124 байта
                    Success = m_ModbusCore.ReadPointedInformation(m_SlaveAddress, m_DataRequestRegAddr, ref Response, 3);
                    if (Success == false)
                    {
                        //закрытие связи
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения данных осциллограммы");
                    }
                    //Копироание считаных данных в массив данных осциллограммы
                    Response.CopyTo(m_RecordData, (PageIndex * m_ParagraphCount + ParIndex) * m_ResponceDataLength);
                    
                }
                //подача сигнала об обработке процесса
                m_BackGroundWorker.ReportProgress(10);
                m_DataReadProgress = PageIndex;
            }
            //после считывания записи данные даты и времени
            ReadRecordDateAndTime(RecIndex);
            //сравнение дата и время перед считыванием и после считывания
            if (m_DateAndTimeValue != DateAndTimeBeforevalue)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("во время считывания данных произошла перезапись данных регистратора\nпроизведите повторное считывание данных");
            }
            //вычисление кэффициентов пересчета
            GetCaliberFactors();
            //процесс считывания успешно завершен
            m_ReadingComplete = true;
            //закрытие связи
            m_ModbusCore.PortClose();
        }
        #endregion
        #region Методы для вызова из модуля - IPlugInUserActivator
        void DDBInterface.IPlugInUserActivator.StartPlugin()
        {
            // The parameterless start is not supported. Callers must pass the core, address and
            // XML.
            throw new Exception();
        }

        void DDBInterface.IPlugInUserActivator.StartPlugin(object[] parameters)
        {
            // Creates fresh lists, form and worker, so this must come before the XML parsing that
            // fills the lists.
            InitRecReader();
            //привязка ModBus ядра
            m_ModbusCore = (ModbusCore)parameters[0];
            //установка сетевого адреса регистратора
            m_SlaveAddress = (byte)parameters[1];
            XmlNode XMLData = (XmlNode)parameters[2];
            m_RecordPropertiesXMLData = XMLData.ChildNodes[0];
            //информация о осциллограммах из конфигурации
            RetrieveRecordProperties();
            //информаци о информации в каналах форматной записи
            m_RecordChannelsXMLData = XMLData.ChildNodes[1];
            RetrieveChannelsProperties();
            //установка индикатора состояния считывания данных
            m_ReaderForm.m_progressBar.Minimum = 0;
            // The maximum is PageCount − 1 because progress is set to the page index, which runs
            // from 0. PageCount = 0 gives a maximum of −1.
            m_ReaderForm.m_progressBar.Maximum = m_PageCount-1;
            //отображение данных осциллограмм из регистратора
            bool Success;
            Success = m_ModbusCore.PortOpen();
            if (Success == false)
                throw new DeviceCommunicationException("невозможно инициализировать связь");
            //создание записи в таблице
            m_ReaderForm.m_dataGridView.Rows.Add(m_RecordCount);
            try
            {
                // With a ushort counter, a RecCount of 65535 or more would wrap and never end the
                // loop.
                for (ushort i = 1; i <= m_RecordCount; ++i)
                {
                    ReadRecordDateAndTime(i);
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[0].Value = i.ToString();
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[1].Value = m_DateAndTimeValue;
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[2].Value = m_DateAndTimeFinishRecValue;
                    m_ReaderForm.m_dataGridView.Rows[i - 1].Cells[3].Value = m_RecordActivator;
                }
            }
            catch (DeviceCommunicationException ex)
            {
                // On failure the form is disposed before the dialog is shown, and the error is
                // rethrown with only its message.
                m_ModbusCore.PortClose();
                m_ReaderForm.Dispose();
                throw new DeviceCommunicationException(ex.Message);
            }
            m_ModbusCore.PortClose();

            //запуск обработчиков событий для кнопок
            m_ReaderForm.m_buttonReadRec.Click += new EventHandler(m_buttonReadRec_Click);
            m_ReaderForm.m_buttonCancel.Click += new EventHandler(m_buttonCancel_Click);
            //отображение формы ввода данных
            m_ReaderForm.ShowDialog();
        }
        /// <summary>
        /// Событие кнопки отмена
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_buttonCancel_Click(object sender, EventArgs e)
        {
            //отображене состояния кнопок 
            m_ReaderForm.m_buttonCancel.Enabled = false;
            m_ReaderForm.m_buttonReadRec.Enabled = true;
            // Cancelling closes the port; the running DoWork stops at its next page, and the error
            // of the exchange the close broke off is not reported.
            if (m_BackGroundWorker.IsBusy)
                m_BackGroundWorker.CancelAsync();
            if (m_ModbusCore.IsOpen)
                m_ModbusCore.PortClose();
            //Обработка собия процесса
            m_ReadingCancelled = true;
        }
        /// <summary>
        /// Собитие кнопки принятия считывания осцилограммы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_buttonReadRec_Click(object sender, EventArgs e)
        {
            // A read still stopping after Cancel is let end first: RunWorkerAsync throws while the
            // worker is busy.
            if (m_BackGroundWorker.IsBusy) return;
            m_ReaderForm.m_buttonCancel.Enabled = true;
            m_BackGroundWorker.RunWorkerAsync();
            m_ReaderForm.m_buttonReadRec.Enabled = false;
        }
        #endregion
    }
}
