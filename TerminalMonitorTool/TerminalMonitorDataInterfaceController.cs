using System;
using System.Collections.Generic;
using ModbusCoreNS;
using System.Xml;

namespace TerminalMonitorTool
{
    /// <summary>
    /// Класс для работы с устройством, осуществляет запросы по протоколу
    /// </summary>
    public class TerminalMonitorDataInterfaceController
    {
        private ModbusCoreNS.ModbusCore m_ModbusCore;
        private Byte m_SlaveAddr;       // Адрес устройства

        private List<string> m_SignalTableList;     // Список имен таблиц сигналов
        private List<ushort> m_RegAddrList;         // Список адресов регистров таблиц сигналов
        private List<int> m_SignalTableLengthList;  // Список длин таблиц сигналов 
        
        private bool m_IsCommInited;                // Инициализирован ли COM порт
        private XmlNode m_SingleComandsXMLTable;    // Таблица одиночных комманд

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="ModbusCore">Класс для работы по модбас</param>
        /// <param name="SlaveAddr">Адрес устройства</param>
        /// <param name="XMLPropertyTable">XML дерево с описанием свойств устройства</param>
        public TerminalMonitorDataInterfaceController(ModbusCore ModbusCore, byte SlaveAddr, XmlNode XMLPropertyTable)
        {
            m_ModbusCore = ModbusCore;
            m_SlaveAddr = SlaveAddr;

            m_SignalTableList = new List<string>();
            m_SignalTableLengthList = new List<int>();
            m_RegAddrList = new List<ushort>();

            ProcessXMLTable(XMLPropertyTable);

            m_IsCommInited = false;
        }

        private void ProcessXMLTable(XmlNode XMLTable)
        {
            // Only children of the first child node are scanned. Every child other than
            // SingleComands must carry SignalTableName and RegisterAddres attributes, or the
            // lookup throws.
            for(int i = 0; i < XMLTable.FirstChild.ChildNodes.Count;i++)
            {
                if (XMLTable.FirstChild.ChildNodes[i].Name != "SingleComands")
                {
                    // Поиск других таблиц и добавление их в список таблиц
                    m_SignalTableList.Add(XMLTable.FirstChild.ChildNodes[i].Attributes["SignalTableName"].Value);
                    m_RegAddrList.Add(ushort.Parse(XMLTable.FirstChild.ChildNodes[i].Attributes["RegisterAddres"].Value));
                    // A table's signal count is the number of its child nodes in the profile.
                    m_SignalTableLengthList.Add(XMLTable.FirstChild.ChildNodes[i].ChildNodes.Count);
                }
                else m_SingleComandsXMLTable = XMLTable.FirstChild.ChildNodes[i];
            }
        }

        /// <summary>
        /// Возвращает таблицу сигналов по ее адресу и количеству сигналов
        /// </summary>
        /// <param name="RegisterAddr">Адрес таблицы сигналов</param>
        /// <param name="SignalCount">Количество сигналов</param>
        private bool[] GetSignalTable(ushort RegisterAddr, int SignalCount)
        {
            if (!CommOpen()) throw new DeviceCommunicationException("невозможно инициализировать связь");
            // Slot 0 is a validity flag, not a signal: true when the register read returned data,
            // false otherwise. Signals occupy slots 1..SignalCount, so the array is one longer
            // than the count.
            bool[] BolStateTable = new bool[SignalCount + 1];
            byte[] BufSignalStateTable = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddr, RegisterAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);

            if (BufSignalStateTable != null)
            {
                // All signals of a table are packed into one 16-bit holding register, so only the
                // first 16 signals can be represented; for a higher count the mask shifts out to
                // zero and later slots read false.
                ushort IntSignalStateTable = ModbusCore.BufferToUInt16(BufSignalStateTable);
                ushort Mask = 1;
                ushort Bit;

                BolStateTable[0] = true;
                for (int i = 1; i <= SignalCount; i++)
                {
                    Bit = (ushort)(IntSignalStateTable & Mask);
                    if (Bit == 0)
                        BolStateTable[i] = false;
                    else BolStateTable[i] = true;
                    // Signal i maps to bit i-1: with a register value of 5 (binary 101) and three
                    // signals, slots 1..3 become true, false, true.
                    Mask = (ushort)(Mask << 1);
                }
            }
            else BolStateTable[0] = false;

            return BolStateTable;
        }

        /// <summary>
        /// Возвращает таблицу сигналов по ее имени
        /// </summary>
        /// <param name="SignalStateTable">Имя таблицы сигналов</param>
        public bool[] GetSignalTable(string SignalStateTable)
        {
            // An unknown name gives index -1, and the list access below then throws.
            int RegIndex = m_SignalTableList.IndexOf(SignalStateTable);
            return (GetSignalTable(m_RegAddrList[RegIndex], m_SignalTableLengthList[RegIndex]));
        }

        /// <summary>
        /// Инициализация COM пордта
        /// </summary>
        /// <returns>True - если успешно</returns>
        public bool CommOpen()
        {
            if (!m_IsCommInited)
            {
                // The port is opened once and reused; a failed open leaves the flag false so the
                // next call retries.
                m_IsCommInited = m_ModbusCore.PortOpen();
            }
            return m_IsCommInited;
        }

        public void CommClose()
        {
            m_ModbusCore.PortClose();
            // Resetting the flag lets the next request reopen the port on demand.
            m_IsCommInited = false;
        }

        /// <summary>
        /// Устанавливает состояние дискретного сигнала
        /// </summary>
        /// <param name="CoilIndex">Адрес дискретного сигнала</param>
        /// <param name="State">состояние</param>
        /// <returns>True - если успешно</returns>
        public bool CommSetCoilState(ushort CoilIndex, bool State)
        {
            if (!CommOpen()) throw new DeviceCommunicationException("невозможно инициализировать связь");
            return (m_ModbusCore.PresetCoilStatus(m_SlaveAddr, CoilIndex, State));
        }

        public bool ExecuteComand(string Comand)
        {
            // Throws if the profile had no SingleComands node. Only the first command with a
            // matching Name is sent.
            for (int i = 0; i < m_SingleComandsXMLTable.ChildNodes.Count; i++)
                if (m_SingleComandsXMLTable.ChildNodes[i].Attributes["Name"].Value == Comand)
                {
                    if (!CommOpen()) throw new DeviceCommunicationException("невозможно инициализировать связь");
                    ushort ComandAddr = ushort.Parse(m_SingleComandsXMLTable.ChildNodes[i].Attributes["Addr"].Value);
                    // Every command writes the same table-wide ComandKey value; only the target
                    // register address differs per command.
                    ushort ComandKey = ushort.Parse(m_SingleComandsXMLTable.Attributes["ComandKey"].Value);
                    return (m_ModbusCore.PresetSingleRegister(m_SlaveAddr, ComandAddr, ComandKey));
                }
            // No command with that name exists in the profile.
            return false;
        }
    }
}
