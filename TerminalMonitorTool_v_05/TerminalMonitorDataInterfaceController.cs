/*
 * Reads signal tables from a Modbus device and sends coil and command writes to it.
 * ProcessXMLTable must run first: it fills three parallel lists (address, table name, length) from
 * an XML description and stores the command key, and every later call finds tables by their
 * position in these lists. Signal reads return a bool array whose slot 0 flags success and whose
 * later slots hold the signals, read either as input status bits or, in flex-logic mode, through
 * m_LogSigDB. CommOpen opens the port lazily, and it stays open until CommClose.
 */
using System;
using System.Collections.Generic;

using DDBInterface;
using ModbusCoreNS;
using Ut = DDBInterface.DataConversionUtils;

namespace TerminalMonitorTool_v_05
{
    public class TerminalMonitorDataInterfaceController
    {
        private ModbusCore m_ModbusCore;
        private byte m_SlaveAddr;
        
        /// <summary>
        /// Parallel to m_RegAddrList and m_SignalTableLengthList: entry i in each describes the
        /// same table, in the order the XML lists them.
        /// </summary>
        public List<String> m_SignalTableList;
        public List<ushort> m_RegAddrList;
        public List<int> m_SignalTableLengthList;
        /// <summary>
        /// Set by CommOpen once the port opens and cleared by CommClose.
        /// </summary>
        private bool m_IsCommInited;

        /// <summary>
        /// Not set in the constructor; in flex-logic mode it has to be assigned before
        /// ProcessXMLTable, which reads its signal array length.
        /// </summary>
        public FlexLogicSigDB m_LogSigDB;
        public LogSigDeviceInterface m_LogSigDevI;
        private bool m_fWithFlexLogic;

        /// <summary>
        /// Not created here; ExecuteComand reads it, so it has to be assigned first.
        /// </summary>
        public List<RemCommand> m_ComList;
        /// <summary>
        /// Value written to a command's register by ExecuteComand, taken from the SingleComands
        /// element.
        /// </summary>
        private ushort ComKey;
        //---------------------------------------------------------------------------------------
        public TerminalMonitorDataInterfaceController(ModbusCore ModbusCore, byte SlaveAddr, bool fWithFlexLogic)
        {
            m_ModbusCore = ModbusCore;
            m_SlaveAddr = SlaveAddr;
            m_SignalTableList = new List<string>();
            m_SignalTableLengthList = new List<int>();
            m_RegAddrList = new List<ushort>();
            m_fWithFlexLogic = fWithFlexLogic;
            m_IsCommInited = false;
        }
        //-------------------------------------------------------------------------------------
        public void ProcessXMLTable(System.Xml.XmlNode XMLTable)
        {
            // Only the children of the table node's first child are scanned, and elements whose
            // names contain "comment" are skipped.
            for (int i = 0; i < XMLTable.FirstChild.ChildNodes.Count; ++i)
            {
                System.Xml.XmlNode child = XMLTable.FirstChild.ChildNodes[i];
                if (child.Name.Contains("comment")) continue;
                if (child.Name != "SingleComands")
                {
                    if (!m_fWithFlexLogic)
                    {
                        // Without flex logic, the length is the entry's child element count, and
                        // RegisterAddres is parsed as a plain decimal ushort.
                        m_RegAddrList.Add(ushort.Parse(child.Attributes["RegisterAddres"].Value));
                        m_SignalTableList.Add(child.Attributes["SignalTableName"].Value);
                        m_SignalTableLengthList.Add(child.ChildNodes.Count);
                    }
                    else
                    {
                        // SigNum defaults to the rest of the signal array from Index0; e.g. 200
                        // signals and Index0 = 50 give 150 unless a SigNum attribute is present.
                        // Index0 is stored in the address list.
                        int Index0 = Ut.ParseInt32_Allow0x(child.Attributes["Index0"].Value), SigNum = m_LogSigDB.m_SigAr.Length - Index0;
                        if (child.Attributes["SigNum"] != null)
                            SigNum = Ut.ParseInt32_Allow0x(child.Attributes["SigNum"].Value);
                        m_RegAddrList.Add((ushort)Index0);
                        m_SignalTableList.Add(child.Attributes["SignalTableName"].Value);
                        m_SignalTableLengthList.Add(SigNum);
                    }
                }
                else
                {
                    // If several SingleComands elements appear, the last one sets the key.
                    ComKey = (ushort)Ut.ParseInt32_Allow0x(child.Attributes["ComandKey"].Value);
                }
            }
        }
        //-------------------------------------------------------------------------------------
        private bool[] GetSignalTable(ushort RegisterAddr, int SignalCount, bool fComAvailable)
        {
            // One extra slot: index 0 is the success flag, and signal n sits at index n.
            bool[] Table = new bool[SignalCount + 1];
            Table[0] = false;


            // When communication is unavailable, the all-false table comes back without touching
            // the port.
            if (fComAvailable)
            {                
                if (!CommOpen())
                    throw new DeviceCommunicationException("невозможно инициализировать связь");

                // Reads SignalCount input status bits starting at RegisterAddr.
                byte[] InpStatusAr = m_ModbusCore.ReadInputStatus(m_SlaveAddr, RegisterAddr, (ushort)SignalCount);

                if (InpStatusAr != null)
                {
                    // The returned bit buffer is folded into one 64-bit word, so up to 64 signals
                    // can be read this way.
                    ulong InpStatusWord = ModbusCore.BufferBitMaskToUint64(InpStatusAr);

                    // Bit 0 of the word maps to Table[1], bit 1 to Table[2], and so on; e.g. word
                    // 0b101 with three signals gives true, false, true.
                    ulong BitMask = 0x0001;
                    Table[0] = true;

                    for (int i = 1; i <= SignalCount; ++i)
                    {
                        ulong InpStatusState = InpStatusWord & BitMask;

                        if (InpStatusState == 0)
                            Table[i] = false;
                        else
                            Table[i] = true;

                        BitMask <<= 1;
                    }
                }
                else Table[0] = false;
            }

            return Table;
        }
        //-------------------------------------------------------------------------------------
        public bool[] GetSignalTable(string SignalStateTable, bool fComAvailable)
        {
            // The table name's position selects its address and length from the parallel lists.
            int index = m_SignalTableList.IndexOf(SignalStateTable);

            if (m_fWithFlexLogic)
            {
                bool[] Table = new bool[m_SignalTableLengthList[index] + 1];
                Table[0] = false;

                if (fComAvailable)
                {
                    // Any exception from the flex-logic read is caught and reported only as
                    // Table[0] = false, while the plain path lets a failed port open throw.
                    try
                    {
                        bool[] LogSigVals = m_LogSigDB.GetLogSigRangeVals(m_LogSigDevI, m_ModbusCore, m_SlaveAddr, m_RegAddrList[index], m_SignalTableLengthList[index]);
                        // Copied from slot 1 onward so that slot 0 stays the success flag.
                        LogSigVals.CopyTo(Table, 1);
                        Table[0] = true;
                    }
                    catch (Exception)
                    {
                        Table[0] = false;
                    }
                }
                return Table;
            }
            else
                return GetSignalTable(m_RegAddrList[index], m_SignalTableLengthList[index], fComAvailable);
        }
        //-------------------------------------------------------------------------------------
        public bool CommOpen()
        {
            // Opens only when not already open; a failed open leaves the flag false, so the next
            // call tries again.
            if (!m_IsCommInited)
            {
                m_IsCommInited = m_ModbusCore.PortOpen();
            }
            return m_IsCommInited;
        }
        //-------------------------------------------------------------------------------------
        public void CommClose()
        {
            m_ModbusCore.PortClose();
            m_IsCommInited = false;
        }
        //-------------------------------------------------------------------------------------
        public bool CommSetCoilState(ushort CoilIndex, bool State)
        {
            if (!CommOpen())
                throw new DeviceCommunicationException("невозможно инициализировать связь");

            // The coil address is the index offset by the third table's address; e.g. address 100
            // and index 3 give coil 103, so the XML order sets this base.
            return m_ModbusCore.ForceSingleCoil(m_SlaveAddr, (ushort)(CoilIndex + m_RegAddrList[2]), State);
        }
        //-------------------------------------------------------------------------------------
        public bool ExecuteComand(string Comand)
        {
            // Linear search by name; the first match is used.
            for (int i = 0; i < m_ComList.Count; ++i)
                if (m_ComList[i].Name == Comand)
                {
                    if (!CommOpen())
                        throw new DeviceCommunicationException("невозможно инициализировать связь");
                    // Writes ComKey into the command's register; when no command has that name,
                    // the method returns false.
                    return m_ModbusCore.PresetSingleRegister(m_SlaveAddr, m_ComList[i].Addr, ComKey);
                }
            return false;
        }
    }
}
