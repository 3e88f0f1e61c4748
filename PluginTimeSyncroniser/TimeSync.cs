/*
 * Writes the PC's current local date and time to a Modbus slave as six single bytes, at byte
 * offsets read from an XML config, in one multi-register write. StartPlugin takes the port, the
 * slave address and the config node, parses the first child into fields and then runs Synronise,
 * which relies on those fields. The port is opened if needed and closed after the write. Failure
 * throws, and success shows a message box.
 */
using System;
using System.Xml;
using DDBInterface;
using ModbusCoreNS;

using System.Windows.Forms;

namespace PluginTimeSyncroniser
{
    public class TimeSync: DDBInterface.IPlugInUserActivator
    {
        private byte m_SlaveAddr;
        private XmlNode m_XmlConf;
        private ModbusCore m_ModbusCore;

        private int m_YearPos, m_MonthPos, m_DayPos;
        private int m_HourPos, m_MinutePos, m_SecondPos;
        private ushort m_RegAddr, m_RegCount;


        #region IPlugInUserActivator Members

        public TimeSync() { }

        /// <summary>
        /// parameters must hold, in order, a ModbusCore, a boxed byte slave address and an XmlNode;
        /// any other type makes the cast throw.
        /// </summary>
        public void StartPlugin(object[] parameters)
        {
            m_ModbusCore = (ModbusCore)parameters[0];
            m_SlaveAddr = (byte)parameters[1];
            m_XmlConf = (XmlNode)parameters[2];


            ParceXmlConfig(m_XmlConf.FirstChild);
            Synronise();
        }

        public void StartPlugin()
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Any missing attribute throws before a field is set, because Value is read on null.
        /// </summary>
        private void ParceXmlConfig(XmlNode XmlConfig)
        {
            m_RegAddr = ushort.Parse(
                XmlConfig.Attributes["RegAddr"].Value);
            // RequestLength is in bytes and is halved into 16-bit registers: 12 gives 6 registers,
            // and an odd 13 also gives 6.
            m_RegCount = (ushort)(int.Parse(
                XmlConfig.Attributes["RequestLength"].Value) / 2);

            // Each position is a byte index into the send buffer and must be below RequestLength
            // rounded down to even, or Synronise throws IndexOutOfRangeException.
            m_YearPos = int.Parse(XmlConfig.Attributes["YearPos"].Value);
            m_MonthPos = int.Parse(XmlConfig.Attributes["MonthPos"].Value);
            m_DayPos = int.Parse(XmlConfig.Attributes["DayPos"].Value);

            m_HourPos = int.Parse(XmlConfig.Attributes["HourPos"].Value);
            m_MinutePos = int.Parse(XmlConfig.Attributes["MinPos"].Value);
            m_SecondPos = int.Parse(XmlConfig.Attributes["SecPos"].Value);
        }

        private void Synronise()
        {
            if (!m_ModbusCore.IsOpen)
            {
                if (!m_ModbusCore.PortOpen())
                    throw new Exception("невозможно инициализировать связь");
            }
            // The array starts zeroed, so bytes that no position names are sent as 0; if two
            // positions coincide, the later assignment wins.
            byte[] buf = new byte[m_RegCount * 2];

            // The clock is read once, so every field comes from the same instant.
            DateTime Now = DateTime.Now;
            // The year is sent as an offset from 2000, so 2024 becomes 24.
            buf[m_YearPos] = (byte)(Now.Year - 2000);
            buf[m_MonthPos] = (byte)Now.Month;
            buf[m_DayPos] = (byte)Now.Day;
            
            buf[m_HourPos] = (byte)Now.Hour;
            buf[m_MinutePos] = (byte)Now.Minute;
            buf[m_SecondPos] = (byte)Now.Second;
            
            bool bRes = m_ModbusCore.PresetMultipleRegisters(
                m_SlaveAddr, 
                m_RegAddr, 
                m_RegCount, 
                (byte)(m_RegCount * 2),
                buf);

            if (!bRes)
            {
                // The port is closed before throwing, so a failed write still releases it.
                m_ModbusCore.PortClose();
                throw new Exception("ошибка синхронизации времени между устройством и ПК");
            }

            m_ModbusCore.PortClose();
            MessageBox.Show("устройство успешно синхронизировано с ПК");
            
        }
    }
}
