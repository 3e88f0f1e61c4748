/*
 * Reads a device time stamp held as seconds and milliseconds since the Unix epoch from six Modbus
 * holding registers and returns it as text; the write and init members do nothing. Only the item
 * row is parsed, giving the register address and an optional record number, while the format XML
 * is ignored. A read may first write the record number and repeat until the device echoes it. It
 * then swaps the two bytes of every register, decodes the seconds and milliseconds and formats the
 * result, reporting times not after the year 2000 as no record.
 */
using System;
using DDBInterface;
using Microsoft.Win32;
using System.Xml;
using System.Data;
using ModbusCoreNS;

namespace PluginTimeTagFormatHandle
{
    class TimeTagUnixFormat : DDBInterface.ISpecDataFromatHandler
    {
        #region Private
        private XmlNode m_SpecFormatPropXMLData;
        private DataRow m_ItemPropData;
        private string m_FormatType;
        private string m_ItemName;
        /// <summary>
        /// Record number preset before each read when m_MustPresetIndex is true, and expected back
        /// in the first two reply bytes.
        /// </summary>
        private UInt16 m_RecordIndex;
        /// <summary>
        /// Set both by the RegAddress setter and by parsing the item row; whichever runs last
        /// decides the register.
        /// </summary>
        private UInt16 m_RegAddr;
        private ModbusCore m_ModbusCore;
        private Byte m_SlaveAddr;
        private bool m_MustPresetIndex;
        /// <summary>
        /// Total number of reads allowed while the echoed record number does not match.
        /// </summary>
        private const int MaxRecordIndexAttempts = 10;
        #endregion

        #region Interface Properties
        UInt16 DDBInterface.ISpecDataFromatHandler.RegAddress
        {
            set
            {
                m_RegAddr = value;
            }
        }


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
        /// The layout is fixed in ReadItemValue, so the format node is not stored.
        /// </summary>
        XmlNode DDBInterface.ISpecDataFromatHandler.SpecFormatPropertiesXMLData
        {
            set
            {
                // data isn't used by this type handler
            }
        }


        /// <summary>
        /// Parsing sets the register address, replacing any RegAddress value, and decides whether a
        /// record number is preset.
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


        #endregion

        #region ISpecDataFromatHandler Members

        string DDBInterface.ISpecDataFromatHandler.ReadItemValue()
        {
            // Always six registers, twelve bytes at two per register; unlike the configurable
            // handlers, the count does not grow when a record number is preset, so the echoed
            // number takes two of those bytes.
            UInt16 RespLength = 6;
            byte[] RespData;                   // ответ запроса
            byte[] RespByte;
            byte[] TempData;
            int Attempt = 0;
            while (true)
            {
                // Each pass, including retries, writes the record number again before reading.
                if (m_MustPresetIndex)                   // если формат записи предварительно установки номера записи
                {
                    if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddr, m_RegAddr, m_RecordIndex))
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка записи в регистр, адрес:");
                    }
                }
            
                // непосредственно считывание массива данных
                RespData = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddr, m_RegAddr, RespLength, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
                if (RespData == null)
                {
                    m_ModbusCore.PortClose();
                    throw new DeviceCommunicationException("ошибка чтения из регистра, адрес: " + m_RegAddr.ToString());
                }
            
                // проверка соответствия вернувшегося номера записи
                if (m_MustPresetIndex)
                {
                    // Two bytes are needed for the echoed record number before the rest can be
                    // taken as time data.
                    if (RespData.Length < 2)
                    {
                        m_ModbusCore.PortClose();
                        throw new DeviceCommunicationException("ошибка чтения из регистра, адрес: " + m_RegAddr.ToString());
                    }
                    RespByte = new byte[2];
                    RespByte[0] = RespData[0];
                    RespByte[1] = RespData[1];
                    // What follows the two record-number bytes is the time data, e.g. 12 reply
                    // bytes leave 10.
                    TempData = new byte[RespData.Length - 2];
                    for (int i = 0; i < TempData.Length; i++)
                    {
                        TempData[i] = RespData[i + 2];
                    }
                    UInt16 RecordIndex = ModbusCore.BufferToUInt16(RespByte);
                    if (RecordIndex != m_RecordIndex)
                    {
                        // Up to ten reads in total; the tenth mismatch ends the loop with an
                        // exception.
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

            // Eight bytes of seconds and two of milliseconds are needed, so ten bytes is the
            // minimum.
            if (TempData.Length < 10)
            {
                m_ModbusCore.PortClose();
                throw new DeviceCommunicationException("ошибка чтения из регистра, адрес: " + m_RegAddr.ToString());
            }

            // перестановка соседних байт
            // преобразование массива данных

            SwapLowHighBytes(ref TempData);

            // After the pair swap, on a little-endian machine bytes 0 to 7 give the seconds with
            // the first register as the lowest 16 bits, and bytes 8 and 9 give the milliseconds.
            UInt64 Sec = System.BitConverter.ToUInt64(TempData, 0);
            UInt16 msec = System.BitConverter.ToUInt16(TempData, 8);

            try
            {
                // задать маску для отображения часов и минут
                System.Globalization.CultureInfo myCulture = System.Globalization.CultureInfo.InvariantCulture;
                // Seconds and milliseconds are added to the Unix epoch with no local-time
                // conversion.
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
                dt = dt.AddSeconds(Sec);
                dt = dt.AddMilliseconds(msec);
                // Times in or before the year 2000, such as an all-zero reply that lands on the
                // epoch itself, are reported as no record; a seconds value too large for DateTime
                // throws and is caught below.
                if (dt.Year > 2000)
                {

                    return dt.ToString("dd/MM/yy,HH:mm:ss", myCulture) + "." + dt.Millisecond.ToString("000");
                }
                else
                {
                    return "нет записи";
                }
            }
            catch (Exception)
            {
                return "нет записи";
            }
           
        }

        void DDBInterface.ISpecDataFromatHandler.SendItemValue(object[] ValueData)
        {
           
        }

        void DDBInterface.ISpecDataFromatHandler.SendItemValue(object Value)
        {
           
        }


        void DDBInterface.ISpecDataFromatHandler.InitInstance()
        {
           
        }
        

        #endregion

        #region Private Method
        /// <summary>
        /// парсинг данных базы элемента данных
        /// </summary>
        private void ParceItemPropData()
        {

            try
            {
                m_ItemName = (string)m_ItemPropData["Name"];
                m_RegAddr = UInt16.Parse((string)m_ItemPropData["Addr"]);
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
                throw new DeviceCommunicationException("ошибка базы данных устройства в узле: " + m_ItemName);
            }
        }

        /// <summary>
        /// Reverses the two bytes of each 16-bit register in place, so bytes A B C D become B A D
        /// C.
        /// </summary>
        private void SwapLowHighBytes(ref Byte[] Buffer)
        {
            // An odd length cannot be split into byte pairs, so it is rejected before swapping.
            if (Buffer.Length != ((Buffer.Length / 2) * 2))
                throw new DeviceCommunicationException("сбой вектора преобразования даты и времени");

            // Visits each pair once: with 10 bytes, i runs from 0 to 4, swapping bytes 0 and 1
            // through 8 and 9.
            for (int i = 0; i < (Buffer.Length / 2); i++)
            {
                byte TempByte = Buffer[2*i];

                Buffer[2 * i] = Buffer[2 * i + 1];

                Buffer[2 * i + 1] = TempByte;

            }
        }

        #endregion
    }


}
