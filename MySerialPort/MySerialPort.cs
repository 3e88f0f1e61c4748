using System;
using System.IO.Ports;


namespace MySerialPort
{
    public class MySerialPort
    {
        /// <summary>
        /// Wraps the base stream and turns every write or read failure into a false result instead
        /// of an exception.
        /// </summary>
        internal class MySerialStream : SerialStreamMine.SerialStreamMine
        {
            private double readTimeLimit;

            public MySerialStream(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, int readTimeout, int writeTimeout, Handshake handshake, bool dtrEnable, bool rtsEnable, bool discardNull, byte parityReplace)
                : base(portName, baudRate, parity, dataBits, stopBits, readTimeout, writeTimeout, handshake, dtrEnable, rtsEnable, discardNull, parityReplace)
            {
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
            }

            /// <summary>
            /// Public shortcut so the owner can release the port with a single call.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// Вывод массива в порт
            /// </summary>
            /// <param name="_buffer">Записываемый массив</param>
            /// <returns>Верно - запись произведена, Не верно - запись не произведена</returns>
            public bool StreamOutByteArray(byte[] _buffer)
            {
                // Any exception during the write is reported as false, so callers never see why it
                // failed.
                try
                {
                    Write(_buffer, 0, _buffer.Length);
                }
                catch (System.Exception)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Чтение массива из порта
            /// </summary>
            /// <param name="incomBuffer">Ссылка на считаемый массив</param>
            /// <param name="count">Количество считываемых байт</param>
            /// <returns>Верно - чтение произведено, Не верно - чтение не произведено</returns>
            public bool StreamInByteArray(ref byte[] incomBuffer, int count)
            {
                // Polls the input buffer up to 21 times and stops as soon as count bytes have
                // arrived.
                try
                {
                    int counter = 0;//Счетчик слепков буфера порта
                    int inCounter, bytesRead = 0;
                    while (bytesRead < count)
                    {
                        // After 21 polls the call returns false, even if part of the data is
                        // already in the buffer.
                        if (counter > 20) return false;

                        // Polls 16 to 20 wait an extra 10 ms each, so the total wait is at least
                        // about 21 + 5 × 10 = 71 ms.
                        if (counter > (20 - 5)) System.Threading.Thread.Sleep(10); // задержка на последних попытках

                        System.Threading.Thread.Sleep(1);
                        if (BytesToRead > 0)
                        {
                            inCounter = BytesToRead;
                            // Takes only as many bytes as are still missing, so the buffer never
                            // receives more than count bytes and later data stays queued in the
                            // port.
                            if (inCounter + bytesRead > count) inCounter = count - bytesRead;
                            // Data is written at offset bytesRead, so incomBuffer must hold at
                            // least count bytes.
                            Read(incomBuffer, bytesRead, inCounter);
                            bytesRead += inCounter;
                        }
                        counter++;
                    }
                }
                catch (System.Exception)
                {
                    return false;
                }
                return true;
            }

            public bool IsOpen
            {
                get { return base.IsOpen; }
            }

            public double ReadTimeLimit
            {
                get { return readTimeLimit; }
                set { readTimeLimit = value; }
            }
        }

        MySerialStream mySerialStream;//переменная для класса SerialStreamMine

        string portName;

        /// <summary>
        /// Null means InitializePort has not been called yet or the stream could not be created.
        /// </summary>
        public bool IsOpen { get { if (mySerialStream == null) return false; else return mySerialStream.IsOpen; } }

        public MySerialPort(string _portName)
        {
            portName = _portName;
        }

        /// <summary>
        /// Инициализация порта
        /// </summary>
        /// <param name="_baudRate">Скорость обмена с портом</param>
        /// <returns>Верно - порт уже инициализирован или инициализация прошла успешно,
        /// не верно - неверное имя порта</returns>
        public bool InitializePort(int _baudRate)
        {
            //Если порт уже инициализирован, то выдать Верно
            if (mySerialStream != null)
                if(mySerialStream.IsOpen) return true;


            try
            {
                // Read and write timeouts are 20 ms. Any failure to open, such as a bad port name,
                // is caught here and reported as false.
                mySerialStream = new MySerialStream(portName, _baudRate, Parity.None, 8, StopBits.None, 20, 20, Handshake.None, false, false, false, 0x3f); 
            }
            catch (System.Exception)
            {
                return false;
            }

            // A stream object can exist while the port is not open, so the open state is checked
            // rather than simply returning true.
            return mySerialStream.IsOpen;
        }

        public event EventHandler DataReceived;

        /// <summary>
        /// Закрытие порта
        /// </summary>
        public void ClosePort()
        {
            if (mySerialStream != null)
                mySerialStream.Dispose();
        }

        /// <summary>
        /// Сброс входного буфера порта
        /// </summary>
        public void DiscardInBuffer()
        {
            mySerialStream.DiscardInBuffer();
        }

        /// <summary>
        /// Сброс выходного буфера порта
        /// </summary>
        public void DiscardOutBuffer()
        {
            mySerialStream.DiscardOutBuffer();
        }

        /// <summary>
        /// Запись в порт
        /// </summary>
        /// <param name="_buffer">Записываемый буфер</param>
        /// <returns>Верно - запись произведена, Не верно - запись не произведена</returns>
        public bool PortWrite(byte[] _buffer)
        {
            return mySerialStream.StreamOutByteArray(_buffer);
        }

        /// <summary>
        /// Чтение из порта
        /// </summary>
        /// <param name="_buffer">Ссылка на чтение буфера</param>
        /// <param name="_count">Количество читаемых байт</param>
        /// <returns>Верно - чтение произведено, Не верно - чтение не произведено</returns>
        public bool PortRead(byte[] _buffer, int _count)
        {
            // The array is filled in place, so the caller's array receives the data even though it
            // is passed by value here.
            return mySerialStream.StreamInByteArray(ref _buffer, _count);
        }
    }
}
