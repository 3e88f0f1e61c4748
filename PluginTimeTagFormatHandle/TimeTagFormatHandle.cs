/*
 * Reads a device time stamp from Modbus holding registers and writes this machine's clock back in
 * the same byte layout. The format XML gives the block length and each field's byte offset, and
 * the item row gives the register address and an optional record number. Both are parsed in their
 * setters, and ModbusCore and the slave address must also be set before reading or writing. A read
 * may first write the record number, then fetches the block, checks the echoed number with
 * retries, checks that the offsets fit and formats the fields as text. Modbus failures close the
 * port and raise DeviceCommunicationException.
 */
using System;
using DDBInterface;
using Microsoft.Win32;
using System.Xml;
using System.Data;
using ModbusCoreNS;

namespace PluginTimeTagFormatHandle
{
    public class TimeTagFormatHandle : DDBInterface.ISpecDataFromatHandler
    {
        #region Private
        /// <summary>
        /// Format XML node; its Fpar1 to Fpar8 attributes are read once, when the setter stores it,
        /// and the node is not consulted again.
        /// </summary>
        private XmlNode m_SpecFormatPropXMLData;
        private DataRow m_ItemPropData;
        private string m_FormatType;
        private string m_ItemName;  // имя элемента данных
        /// <summary>
        /// Record number written before each read when m_MustPresetIndex is set; the device is
        /// expected to echo it in the first two response bytes.
        /// </summary>
        private UInt16 m_RecordIndex;
        /// <summary>
        /// Set both by the RegAddress setter and by parsing the item row's Addr column, so
        /// whichever of those two setters runs last decides the register used.
        /// </summary>
        private UInt16 m_RegAddr;
        /// <summary>
        /// Length in bytes of the time block, not counting the echoed record number; it is halved
        /// to get a register count, so an odd value loses its last byte.
        /// </summary>
        private int m_DataRespLength;
        /// <summary>
        /// Zero-based byte offsets into the time block; the millisecond field spans two bytes
        /// starting at m_MilisecondPos.
        /// </summary>
        private int m_ByteYearPos;
        private int m_ByteMonthPos;
        private int m_ByteDayPos;
        private int m_ByteHourPos;
        private int m_ByteMinutePos;
        private int m_ByteSecondPos;
        private int m_MilisecondPos;
        private bool m_MustPresetIndex;
        /// <summary>
        /// Total number of reads allowed while the echoed record number differs from the requested
        /// one.
        /// </summary>
        private const int MaxRecordIndexAttempts = 10;
        private ModbusCore m_ModbusCore;
        private Byte m_SlaveAddr;
        private struct DateAndTime
        { 
            private byte Year;
            private byte Month;
            private byte Day;
            private byte Hour;
            private byte Minute;
            private byte Secound;
        }

        #endregion

        #region ISpecDataFromatHandler Members




        string DDBInterface.ISpecDataFromatHandler.FormatType
        {
            get
            {
                return m_FormatType;
            }

            set
            {
                m_FormatType = value;
            }
        }


        /// <summary>
        /// Parsing happens at once, so FormatType should be set first if a parse error message is
        /// to name the format.
        /// </summary>
        XmlNode DDBInterface.ISpecDataFromatHandler.SpecFormatPropertiesXMLData
        {
            set
            {
                m_SpecFormatPropXMLData = value;
                ParceFormatPropXMLData();
            }
        }


        /// <summary>
        /// Parsing here overwrites m_RegAddr from the row's Addr column and decides whether reads
        /// preset a record number.
        /// </summary>
        DataRow DDBInterface.ISpecDataFromatHandler.ItemPropertiesData
        {
            set
            {
                m_ItemPropData = value;
                ParceItemPropData();
            }
        }


        ModbusCore DDBInterface.ISpecDataFromatHandler.ModBusCore
        {
            set
            {
                m_ModbusCore = value;
            }
        }
 

        Byte DDBInterface.ISpecDataFromatHandler.SlaveAddress
        {
            set
            {
                 m_SlaveAddr = value;
            }
        }

        UInt16 DDBInterface.ISpecDataFromatHandler.RegAddress
        {
            set
            {
                 m_RegAddr = value;
            }
        }

        void DDBInterface.ISpecDataFromatHandler.InitInstance()
        {
           // данная функция не используется для данного класса обработки формата данных
        }

        void DDBInterface.ISpecDataFromatHandler.SendItemValue(object[] ValueData)
        {
           // данная функция не используется для данного класса обработки формата данных
        }

        /// <summary>
        /// Value is not read: the device is set to this machine's local clock as it is at the
        /// moment of the call.
        /// </summary>
        void DDBInterface.ISpecDataFromatHandler.SendItemValue(object Value)
        {
            DateTime TimeSetup = DateTime.Now;

            // The year travels as a one-byte offset from 2000, so only years 2000 to 2255 are
            // represented.
            Byte TimeSetupYearByte      = (Byte)(TimeSetup.Year - 2000);
            Byte TimeSetupMonthByte     = (Byte)TimeSetup.Month;
            Byte TimeSetupDayByte       = (Byte)TimeSetup.Day;
            Byte TimeSetupHourByte      = (Byte)TimeSetup.Hour;
            Byte TimeSetupMinuteByte    = (Byte)TimeSetup.Minute;
            Byte TimeSetupSecondByte    = (Byte)TimeSetup.Second;
            // массив записываемых данных
            Byte[] TimeSetupValue = new Byte[m_DataRespLength];

            // A new array is zero-filled, so bytes not mapped to a field, including the
            // millisecond bytes, are sent as zero; every offset must be below m_DataRespLength.
            TimeSetupValue[m_ByteYearPos] = TimeSetupYearByte;
            TimeSetupValue[m_ByteMonthPos] = TimeSetupMonthByte;
            TimeSetupValue[m_ByteDayPos] = TimeSetupDayByte;
            TimeSetupValue[m_ByteHourPos] = TimeSetupHourByte;
            TimeSetupValue[m_ByteMinutePos] = TimeSetupMinuteByte;
            TimeSetupValue[m_ByteSecondPos] = TimeSetupSecondByte;
            // Register count is half the byte count, e.g. an 8-byte block is written as 4
            // registers, and the byte count itself is passed as one byte.
            UInt16 RegCount = (UInt16)(m_DataRespLength/2);
            if (m_ModbusCore.PresetMultipleRegisters(m_SlaveAddr, m_RegAddr, RegCount, (byte)m_DataRespLength, TimeSetupValue) == false)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("невозможно установить время устройства, ошибка записи значения в регистр, адрес: " + m_RegAddr.ToString());
            }
        }

        string DDBInterface.ISpecDataFromatHandler.ReadItemValue()
        {
            byte[] RespByte;
            byte[] TempData;
            // Counts reads whose echoed record number did not match; each retry repeats both the
            // preset write and the read.
            int Attempt = 0;
            while (true)
            {
                // установка длины ответа
                UInt16 RespLength = (UInt16)(m_DataRespLength / 2);
                // если формат записи предварительно установки номера записи
                if (m_MustPresetIndex)
                {
                    // The record number is written to the same register address the block is then
                    // read from.
                    if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddr, m_RegAddr, m_RecordIndex))
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка записи в регистр, адрес:");
                    }
                    // One extra register carries the echoed record number, e.g. an 8-byte block
                    // with preset reads 5 registers instead of 4.
                    RespLength++;
                }
                // непосредственно считывание массива данных

                byte[] RespData = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddr, m_RegAddr, RespLength, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
                if (RespData == null)
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения из регистра, адрес: " + m_RegAddr.ToString());
                }
                // проверка соответствия вернувшегося номера записи
                if (m_MustPresetIndex)
                {
                    // At least the two record-number bytes must be present before they can be
                    // split off.
                    if (RespData.Length < 2)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения из регистра, адрес: " + m_RegAddr.ToString());
                    }
                    // The first two bytes are the echoed record number; the rest, copied into
                    // TempData, is the time block to which the configured offsets refer.
                    RespByte = new byte[2];
                    RespByte[0] = RespData[0];
                    RespByte[1] = RespData[1];
                    TempData = new byte[RespData.Length - 2];
                    for (int i = 0; i < TempData.Length; i++)
                    {
                        TempData[i] = RespData[i + 2];
                    }
                    UInt16 RecordIndex = ModbusCore.BufferToUInt16(RespByte);
                    if (RecordIndex != m_RecordIndex)
                    {
                        // Counting the first read, up to ten reads are made; on the tenth mismatch
                        // Attempt reaches 10 and the loop ends with an exception.
                        if (++Attempt < MaxRecordIndexAttempts)
                            continue;
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("несоответствие номера записи, адрес: " + m_RegAddr.ToString());
                    }
                }
                else
                {
                    TempData = RespData;
                }
                break;
            }
            // Checking here turns a short reply into a device communication error rather than an
            // index exception from the field reads below.
            if (!ResponseHoldsFields(TempData))
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения из регистра, адрес: " + m_RegAddr.ToString());
            }
            // преобразование массива данных
            int TimeLabelYear = TempData[m_ByteYearPos];
            int TimeLabelMonth = TempData[m_ByteMonthPos];
            int TimeLabelDay = TempData[m_ByteDayPos];
            int TimeLabelHour = TempData[m_ByteHourPos];
            int TimeLabelMinute = TempData[m_ByteMinutePos];
            int TimeLabelSecond = TempData[m_ByteSecondPos];
            // The two millisecond bytes are combined by ModbusCore.BufferToUInt16, the same helper
            // used for the echoed record number.
            byte[] TempMsecArray = { TempData[m_MilisecondPos], TempData[m_MilisecondPos + 1] };
            UInt16 TimeLabelMSec = ModbusCore.BufferToUInt16(TempMsecArray);
            try
            {
                // задать маску для отображения часов и минут
                System.Globalization.CultureInfo myCulture = System.Globalization.CultureInfo.InvariantCulture;
                // An invalid field, such as a zero month or day or a millisecond value above 999,
                // makes the constructor throw, and the catch returns the no-record text instead.
                DateTime dt = new DateTime(TimeLabelYear + 2000, TimeLabelMonth, TimeLabelDay, TimeLabelHour, TimeLabelMinute, TimeLabelSecond, TimeLabelMSec);
                // Invariant culture keeps the slashes and colons literal; the result is
                // day/month/two-digit year, a comma, 24-hour time, then a dot and milliseconds
                // padded to three digits, so 7 ms becomes .007.
                return dt.ToString("dd/MM/yy,HH:mm:ss", myCulture) + "." + dt.Millisecond.ToString("000");
            }
            catch (Exception)
            {
                return "нет записи";
            }
        }

        #endregion

        #region Private Method
        /// <summary>
        /// парсинг данных базы формата данных
        /// </summary>
        private void ParceFormatPropXMLData()
        {
            try
            {
                // Each Fpar attribute must exist and parse as an integer; a missing attribute or a
                // bad number is caught and rethrown with the format type in the message.
                m_DataRespLength = Int32.Parse(m_SpecFormatPropXMLData.Attributes["Fpar1"].Value);
                m_ByteYearPos = Int32.Parse(m_SpecFormatPropXMLData.Attributes["Fpar2"].Value);
                m_ByteMonthPos = Int32.Parse(m_SpecFormatPropXMLData.Attributes["Fpar3"].Value);
                m_ByteDayPos = Int32.Parse(m_SpecFormatPropXMLData.Attributes["Fpar4"].Value);
                m_ByteHourPos = Int32.Parse(m_SpecFormatPropXMLData.Attributes["Fpar5"].Value);
                m_ByteMinutePos = Int32.Parse(m_SpecFormatPropXMLData.Attributes["Fpar6"].Value);
                m_ByteSecondPos = Int32.Parse(m_SpecFormatPropXMLData.Attributes["Fpar7"].Value);
                m_MilisecondPos = Int32.Parse(m_SpecFormatPropXMLData.Attributes["Fpar8"].Value);
            }
            catch (Exception)
            {
                throw new DeviceCommunicationException("ошибка базы данных устройства в узле SpecFormatSheet, формат: " + m_FormatType);
            }
        }
        /// <summary>
        /// парсинг данных базы элемента данных
        /// </summary>
        private void ParceItemPropData()
        {

            try
            {
                m_ItemName = (string)m_ItemPropData["Name"];
                m_RegAddr = UInt16.Parse((string)m_ItemPropData["Addr"]);
                // A non-string column value or an unparsable number lands in the catch; an empty
                // Fpar1 means no record number is written before reads.
                if ((string)m_ItemPropData["Fpar1"] != "")
                {
                    m_RecordIndex = UInt16.Parse((string)m_ItemPropData["Fpar1"]);
                    m_MustPresetIndex = true;
                }
                else
                {
                    m_MustPresetIndex = false;
                }
            }
            catch (Exception)
            {
                // If the failure happened before the Name column was read, the message carries
                // whatever m_ItemName held before.
                throw new DeviceCommunicationException("ошибка базы данных устройства в узле: " + m_ItemName);
            }
        }

        private bool ResponseHoldsFields(byte[] Data)
        {
            // The millisecond field needs two bytes, so its start must be at least two below the
            // length, e.g. offset 6 needs a block of 8 bytes.
            return m_ByteYearPos < Data.Length && m_ByteMonthPos < Data.Length && m_ByteDayPos < Data.Length
                && m_ByteHourPos < Data.Length && m_ByteMinutePos < Data.Length && m_ByteSecondPos < Data.Length
                && m_MilisecondPos + 1 < Data.Length;
        }

        #endregion
    }


}
