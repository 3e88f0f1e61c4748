/*
 * Sends the PC's local time to a Modbus slave as a 64-bit count of seconds since 1970-01-01,
 * written to four consecutive registers. StartPlugin takes the port, slave address and config
 * node, reads the register address and optional word order from the first child, then runs
 * Synronise. The bytes are rearranged by the DataConversionUtils helpers before the write.
 */
using System;
using System.Xml;
using System.Text;
using DDBInterface;
using ModbusCoreNS;
using Ut = DDBInterface.DataConversionUtils;

using System.Windows.Forms;

namespace PluginTimeSyncroniser
{
    public class TimeSyncUnixTime: DDBInterface.IPlugInUserActivator
    {
        private byte m_SlaveAddr;
        private XmlNode m_XmlConf;
        private ModbusCore m_ModbusCore;

        private ushort m_RegAddr;
        private bool fHighLowWordOrder;

        public string cs_WordOrderAtN = "WordOrder";
        public string cs_WoVal_HighLow = "HighLow";
        public string cs_WoVal_LowHigh = "LowHigh";
        
        #region IPlugInUserActivator Members

        public TimeSyncUnixTime() { }

        public void StartPlugin(object[] parameters)
        {
            m_ModbusCore = (ModbusCore)parameters[0];
            m_SlaveAddr = (byte)parameters[1];
            m_XmlConf = (XmlNode)parameters[2];

            // The flag is reset before parsing so that a config without WordOrder gets the
            // low-high default.
            fHighLowWordOrder = false;
            ParceXmlConfig(m_XmlConf.FirstChild);
            Synronise();
        }

        public void StartPlugin()
        {
            throw new NotSupportedException();
        }

        #endregion

        private void ParceXmlConfig(XmlNode XmlConfig)
        {
            m_RegAddr = (ushort)Ut.ParseInt32_Allow0x(
                XmlConfig.Attributes["RegAddr"].Value);

            if( XmlConfig.Attributes[cs_WordOrderAtN] != null )
            {
                // Only the exact value "HighLow" enables the swap; "LowHigh", any other text or a
                // missing attribute leaves the default.
                if (XmlConfig.Attributes[cs_WordOrderAtN].Value == cs_WoVal_HighLow)
                    fHighLowWordOrder = true;
            }
        }

        private void Synronise()
        {
            if (!m_ModbusCore.IsOpen)
            {
                if (!m_ModbusCore.PortOpen())
                    throw new Exception("невозможно инициализировать связь");
            }
            DateTime dtUnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);
            // The epoch is subtracted from local time, not UTC, so the count follows the PC's wall
            // clock.
            TimeSpan ts = DateTime.Now.Subtract(dtUnixEpoch);

            // The cast drops fractional seconds, so 1700000000.9 becomes 1700000000, and the ulong
            // gives eight bytes.
            byte[] buf = System.BitConverter.GetBytes((ulong)ts.TotalSeconds);

            Ut.SwapLowHighBytes(ref buf);
            if( fHighLowWordOrder )
                Ut.SwapWordOrder(ref buf);

            // Four registers and eight bytes match the eight-byte buffer.
            bool bRes = m_ModbusCore.PresetMultipleRegisters(
                m_SlaveAddr,
                m_RegAddr,
                4,
                8,
                buf);

            if (!bRes)
            {
                m_ModbusCore.PortClose();
                throw new Exception("ошибка синхронизации времени между устройством и ПК");
            }

            MessageBox.Show("устройство успешно синхронизировано с ПК");

        }
    }
}
