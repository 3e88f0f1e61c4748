/*
 * Wraps a serial port object for frame transfer, passing reads, writes and input-buffer discards
 * straight through to it. The baud rate is chosen at construction (115200 when none is given) and
 * is applied only when PortOpen hands it to the port's initialization. Closing turns any exception
 * into a false result.
 */
using System;

namespace PortTransfer
{
    public class PortTransfer
    {
        public MySerialPort.MySerialPort m_SerialPort;               //与传输相关的串口  
        /// <summary>
        /// Set only in the constructors and exposed read-only through BaudRate, so using a
        /// different rate means building a new instance.
        /// </summary>
        private int m_BaudRate;
        /// <summary>
        /// 获取端口状态
        /// </summary>
        /// <returns> PortState状态（端口 打开返回true，端口关闭返回false）</returns>
        public bool IsOpen
        {
            get
            {
                // Asks the wrapped port each time instead of keeping a separate flag.
                return m_SerialPort.IsOpen;
            }
        }

       /// <summary>
       /// 构造函数
       /// </summary>
       /// <param name="_PortName">串口名称</param>
        public PortTransfer(string _PortName)
        {
            m_SerialPort = new MySerialPort.MySerialPort(_PortName);
            // Default rate used when the caller gives only a port name.
            m_BaudRate = 115200;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="PortName">串口名称</param>
        /// <param name="BaudRate">波特率</param>
        public PortTransfer(string PortName,int BaudRate)
        {
            m_SerialPort = new MySerialPort.MySerialPort(PortName);
            m_BaudRate = BaudRate;
        }

        /// <summary>
        /// 封装MySerialPort的PortWrite
        /// </summary>
        public bool PortWrite(byte[] FrameBuffer)
        {
             return m_SerialPort.PortWrite(FrameBuffer);
        }

        /// <summary>
        /// 封装MySerialPort的PortRead
        /// </summary>
        public bool PortRead(byte[] FrameBuffer,int Count)
        {
           return m_SerialPort.PortRead(FrameBuffer,Count);
        }

        /// <summary>
        /// 封装MySerialPort的DiscardInBuffer
        /// </summary>
        public void DiscardInBuffer()
        {
            m_SerialPort.DiscardInBuffer();
        }

        /// <summary>
        /// 打开串口函数
        /// </summary>
        /// <returns>打开成功返回true</returns>
        public bool PortOpen()
        {
            // The stored rate takes effect here; the result of the port's initialization is
            // returned unchanged.
            return m_SerialPort.InitializePort(m_BaudRate);
        }

        /// <summary>
        /// 关闭串口函数
        /// </summary>
        /// <returns>关闭成功返回true</returns>
        public bool PortClose()
        {
            // Any exception from ClosePort is caught and reported only as false, so callers learn
            // of a failed close only through the return value.
            try
            {
                m_SerialPort.ClosePort();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取串口波特率
        /// </summary>
        public int BaudRate
        {
            get { return m_BaudRate; }
            
        }

    }
}
