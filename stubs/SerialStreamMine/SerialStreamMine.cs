// Stand-in for SerialStreamMine.SerialStreamMine, the copy of the framework's serial stream that
// MySerialPort.MySerialStream derives from. Mono's SerialPort cannot open a pseudo-terminal (it
// fails on the DTR ioctl), so this opens the port's device file itself and reads it without
// blocking into its own buffer. Line settings are not applied: a pseudo-terminal has none.
// It holds only the members that MySerialPort calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace SerialStreamMine
{
    public class SerialStreamMine
    {
        private const int O_RDWR = 0x2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;

        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);

        private int m_Fd;
        private readonly List<byte> m_InBuffer = new List<byte>();

        public SerialStreamMine(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, int readTimeout, int writeTimeout, Handshake handshake, bool dtrEnable, bool rtsEnable, bool discardNull, byte parityReplace)
        {
            m_Fd = open(portName, O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (m_Fd < 0)
                throw new IOException("cannot open " + portName + ", errno " + Marshal.GetLastWin32Error());
        }

        public bool IsOpen
        {
            get { return m_Fd >= 0; }
        }

        public int BytesToRead
        {
            get { Poll(); return m_InBuffer.Count; }
        }

        public int Read(byte[] array, int offset, int count)
        {
            Poll();
            int n = Math.Min(count, m_InBuffer.Count);
            m_InBuffer.CopyTo(0, array, offset, n);
            m_InBuffer.RemoveRange(0, n);
            return n;
        }

        public void Write(byte[] array, int offset, int count)
        {
            byte[] chunk = new byte[count];
            Array.Copy(array, offset, chunk, 0, count);
            while (chunk.Length > 0)
            {
                int n = write(CheckOpen(), chunk, (IntPtr)chunk.Length);
                if (n < 0)
                    throw new IOException("write failed, errno " + Marshal.GetLastWin32Error());
                byte[] rest = new byte[chunk.Length - n];
                Array.Copy(chunk, n, rest, 0, rest.Length);
                chunk = rest;
            }
        }

        public void DiscardInBuffer()
        {
            Poll();
            m_InBuffer.Clear();
        }

        public void DiscardOutBuffer()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_Fd >= 0)
                close(m_Fd);
            m_Fd = -1;
        }

        // Takes whatever the device file holds now; read returns -1 (EAGAIN) when it is empty.
        private void Poll()
        {
            byte[] chunk = new byte[256];
            int n;
            while ((n = read(CheckOpen(), chunk, (IntPtr)chunk.Length)) > 0)
                for (int i = 0; i < n; i++)
                    m_InBuffer.Add(chunk[i]);
        }

        private int CheckOpen()
        {
            if (m_Fd < 0)
                throw new ObjectDisposedException("SerialStreamMine");
            return m_Fd;
        }
    }
}
