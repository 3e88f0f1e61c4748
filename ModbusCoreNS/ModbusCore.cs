using System;
using System.Collections.Generic;


using PortTransfer;
using CRC;

using System.Threading;

namespace ModbusCoreNS
{
    #region "      -------------   структуры для статусов   -------------          "

    public enum EOperStatus
    {
        OpSt_DEFAULT,
        OpSt_TIMEOUT,
        OpSt_CRC,
        OpSt_ERR_CODE
            
    }

    /// <summary>
    /// This holds the last operation registered by RegisterOperation. Only one PresetSingleRegister
    /// overload calls it, so after other commands it still holds older data.
    /// </summary>
    public class ModbusStatus{
        public EOperStatus LastOperStatus;
        public Byte LastErrCode;

        public Byte LastCmd;
        public UInt16 LastAddr;
        public UInt16 LastFrameLen;

    
        public void RegisterOperation(UInt16 Addr, Byte Cmd, UInt16 FrameLen)
        {
            // Registering a new operation resets the status to DEFAULT. Nothing in this file later
            // sets TIMEOUT, CRC or ERR_CODE.
            LastOperStatus = EOperStatus.OpSt_DEFAULT;
            LastCmd=Cmd;
            LastAddr=Addr;
            LastFrameLen=FrameLen;
        }

    }

    #endregion
    
    //Максимальная длина фрагмента данных.
    public class ComConst 
    {
       public const UInt16  MAX_DATA_FRAGMENT_LEN=128;

    }

    //класс реализует обмен с slave-устройством по протоколу Modbus
    public class ModbusCore
    {
        #region "      -------------   Константы   -------------          "
        private const Byte PresetSingleRegisterCommand = 0x06;            
        private const Byte PresetMultipleRegistersCommand = 0x10;
        private const Byte ReadHoldingRegistersCommand = 0x03;
        private const Byte ReadPointedInformationCommand = 0x04;
        private const Byte PresetCoilStatusCommand = 0x05;
        private const Byte ReadInputStatusCommand = 0x02;

        private const Byte CmdReadDataFragment   = 0x41;
        private const Byte CmdWriteDataFragment  = 0x42;

        private const UInt16 SetCoilOn = 0xFF00;
        private const UInt16 SetCoilOff = 0x0000;

        /// <summary>
        /// Коды функций для аргумента cmdToUse команды чтения регистров
        /// </summary>
        public static class ModbusFuncCode
        {
            public const Byte ReadHoldingRegisters = ReadHoldingRegistersCommand;
        }
        #endregion

        private PortTransfer.PortTransfer portTransfer;
        private CRC.CRC_Modbus crcInstance;
        public ModbusStatus m_Status;
        
        /// <summary>
        /// конструктор, обязательно принимает на вход класс обмена
        /// </summary>
        /// <param name="_portTransfer">класс обмена данными через порт</param>
        public ModbusCore(PortTransfer.PortTransfer _portTransfer)
        {
            portTransfer = _portTransfer;
            crcInstance = new CRC_Modbus();
            m_Status=new ModbusStatus();
        }

        /// <summary>
        /// проверка открыт ли порт
        /// </summary>
        public bool IsOpen
        {
            get
            {
               return portTransfer.IsOpen;
            }
        }

        #region "      -------------   Конвертеры   -------------          "
        
        /// <summary>
        /// возвращает значение старшего разряда переданного числа
        /// </summary>
        /// <param name="_param">число на входе</param>
        /// <returns>старщий разряд переданного числа</returns>
        private byte GetHighByte(UInt16 _param)
        {
            // Division by 256 takes bits 8–15. For example, 0x1234 gives 0x12.
            return (byte)(_param / 256);
        }

        /// <summary>
        /// возвращает значение старшего разряда переданного числа
        /// </summary>
        /// <param name="_param">число на входе</param>
        /// <returns>старщий разряд переданного числа</returns>
        private byte GetHighByte(int _param)
        {
            // The int overload is used for CRC values. Any bits above 16 are dropped by the byte
            // cast.
            return (byte)(_param / 256);
        }
        

        /// <summary>
        /// возвращает значение младшего разряда переданного числа
        /// </summary>
        /// <param name="_param">число на входе</param>
        /// <returns>младший разряд переданного числа</returns>
        private byte GetlowByte(UInt16 _param)
        {
            return (byte)_param;
        }

        /// <summary>
        /// возвращает значение младшего разряда переданного числа
        /// </summary>
        /// <param name="_param">число на входе</param>
        /// <returns>младший разряд переданного числа</returns>
        private byte GetlowByte(int _param)
        {
            return (byte)_param;
        }

        /// <summary>
        /// приводит буфер входящих регистров к массиву байт
        /// </summary>
        /// <param name="buffer">буфер регистров входящих</param>
        /// <returns>размерностью в два раза большей длины входящего массива</returns>
        public byte[] BufferConverter(UInt16[] buffer)
        {
            // Each register becomes two bytes, high byte first. For example, {0x1234} becomes
            // {0x12, 0x34}. An empty array gives an empty result.
            byte[] returnbuffer = new byte[buffer.Length*2];
            for (int i = 0; i < buffer.Length; i++)
            {
                returnbuffer[i*2] = (byte)(buffer[i] / 256);
                returnbuffer[i*2 + 1] = (byte)(buffer[i]);
            }
            return returnbuffer;
        }
            
        /// <summary>
        /// приводит буфер входящих регистров к массиву байт
        /// </summary>
        /// <param name="buffer">буфер регистров входящих</param>
        /// <returns>размерностью в два байта</returns>
        public byte[] BufferConverter(UInt16 buffer)
        {
            byte[] returnbuffer = new byte[2];
            
                returnbuffer[0] = (byte)(buffer / 256);
                returnbuffer[1] = (byte)(buffer);
            
            return returnbuffer;
        }
        
        /// <summary>
        /// приводит четырехбайтовое значение к массиву байт
        /// </summary>
        /// <param name="buffer">значение на входе</param>
        /// <returns>размерностью в четыре байта</returns>
        public byte[] BufferConverter(UInt32 buffer)
        {
            byte[] returnbuffer = new byte[4];

            // The bytes are written big-endian. The byte cast keeps only the low 8 bits of each
            // quotient. For example, 0x01020304 gives {1,2,3,4}.
            returnbuffer[0] = (byte)(buffer / 16777216);
            returnbuffer[1] = (byte)(buffer / 65536);
            returnbuffer[2] = (byte)(buffer / 256);
            returnbuffer[3] = (byte)(buffer);

            return returnbuffer;
        }

        /// <summary>
        /// Двухбайтовая величина, представленная как целое и дробная часть
        /// </summary>
        /// <returns>Возвращает массив из двух байт</returns>
        public byte[] BufferConverter(float Buffer, string Format)
        {
            byte[] ReturnBuffer = new byte[2];
            // In "hi.lo" the integer part goes in the first byte and the tenths in the second. For
            // example, 12.3 gives {12, 3}.
            if (Format == "hi.lo")
            {
                ReturnBuffer[0] = (byte)(int)Buffer;
                // The fraction is truncated to tenths by the byte cast after rounding to 1 decimal
                // place. Values over 255, or negative values, wrap around in the byte.
                ReturnBuffer[1] = (byte)Math.Round(((Buffer - (int)Buffer) * 10), 1);
                return ReturnBuffer;
            }
            else 
                if (Format == "hi.0lo")
                {
                    ReturnBuffer[0] = (byte)(int)Buffer;
                    // In "hi.0lo" the second byte holds hundredths. For example, 12.05 gives {12,
                    // 5}.
                    ReturnBuffer[1] = (byte)Math.Round(((Buffer - (int)Buffer) * 100), 2);
                    return ReturnBuffer;
                }
        
            // Any other format string returns null, not an empty array.
            return null; 
        }
        #endregion

        //считает crc и проверяет ответ ведомого
        private bool cyclicRedundansyCheck(byte[] _response)
        {
            int calculatedcrc;
            int incomingcrc;

            // The last two bytes are the received CRC, and only the bytes before them go into the
            // calculation.
            calculatedcrc = crcInstance.crc16(_response, _response.Length - 2);
            // The received CRC is read as if the high byte comes first. This matches how every
            // frame here writes its CRC: GetHighByte first, then GetlowByte.
            incomingcrc = ((_response[_response.Length - 1]) + ((_response[_response.Length - 2]) * 256));

            if (calculatedcrc == incomingcrc)
                return true;
            else
                return false;
        }

        /// <summary>
        /// открывает порт(вызов ведет к обращ. методу класса об обмене данными)
        /// </summary>
        public bool PortOpen()
        {
            return portTransfer.PortOpen();
        }

        /// <summary>
        /// закрывает порт(вызов ведет к обращ. методу класса об обмене данными)
        /// </summary>
        public bool PortClose()
        {
            return portTransfer.PortClose();
        }

         /// <summary>
        /// преобразует байты (младший первым) в восьмибайтовое значение
        /// </summary>
        /// <param name="Buffer">массив байт на входе</param>
        /// <returns>восьмибайтовый результат</returns>
        public static UInt64 BufferLittleEndianToUint64(byte[] Buffer)
        {
            // The input is copied into an 8-byte array, so shorter inputs are padded with zeros in
            // the high bytes. An input longer than 8 bytes throws.
            byte[] ReturnBuffer = new byte[8];
            Buffer.CopyTo(ReturnBuffer, 0);
            // Byte 0 is the least significant. For example, {1,0,0,0,0,0,0,0} gives 1.
            return ReturnBuffer[0] + ReturnBuffer[1] * 256UL + ReturnBuffer[2] * 65536UL + ReturnBuffer[3] * 16777216UL + ReturnBuffer[4] 
                * 4294967296UL + ReturnBuffer[5] * 1099511627776UL + ReturnBuffer[6] * 281474976710656UL + ReturnBuffer[7] * 72057594037927936UL;
        }

        /// <summary>
        /// преобразует битовую маску в восьмибайтовое значение
        /// </summary>
        /// <param name="Buffer">массив байт на входе</param>
        /// <returns>восьмибайтовый результат</returns>
        public static UInt64 BufferBitMaskToUint64(byte[] Buffer)
        {
            return BufferLittleEndianToUint64(Buffer);
        }
        
        /// <summary>
        /// конвертер 
        /// </summary>
        /// <param name="Buffer">массив байт для конвертации</param>
        /// <returns>16-битное число из двух первых байт буфера</returns>
        public static UInt16 BufferToUInt16(byte[] Buffer)
        {
            // Only the first two bytes are used, high byte first. The array must have at least 2
            // bytes.
            return (UInt16)(Buffer[0] * 256 + Buffer[1]);
        }

        /// <summary>
        /// преобразует два байта формата hi.lo в число
        /// </summary>
        /// <param name="Buffer">два байта HiLo</param>
        /// <returns>целая часть плюс десятые доли</returns>
        public float BufferToHi_Lo(byte[] Buffer)
        {
            return Buffer[0] + Buffer[1] / 10f;
        }

        /// <summary>
        /// преобразует два байта формата hi.0lo в число
        /// </summary>
        /// <param name="Buffer"> две байты HiLo  </param>
        /// <returns>целая часть плюс сотые доли</returns>
        public float BufferToHi_0Lo(byte[] Buffer)
        {
            return Buffer[0] + Buffer[1] / 100f;
        }
        
        /// <summary>
        /// коневертер, ожидает 4 байта, из них два первых ст, два последних млд и соотв. возвращает число
        /// </summary>
        /// <param name="Buffer">Должен быть массив из четырех байт</param>
        /// <returns>32-битное число</returns>
        public static UInt32 BufferToUInt32(byte[] Buffer)
        {
            // Buffer must have at least 4 bytes: the high word comes first, then the low word. For
            // example, {0,1,0,2} gives 65538.
            byte[] tempbuffer1 = new byte[2] { Buffer[0], Buffer[1] };
            byte[] tempbuffer2 = new byte[2] { Buffer[2], Buffer[3] };
            return BufferToUInt16(tempbuffer1) * 65536u + BufferToUInt16(tempbuffer2);
        }
               
        /// <summary>
        ///  преобразует два байта к х16
        /// </summary>
        /// <param name="HByte">старший байт</param>
        /// <param name="LByte">младший байт</param>
        /// <returns>16-битное число</returns>
        public static UInt16 BytesToUInt16(byte HByte, byte LByte)
        {
            return (UInt16)(HByte * 256 + LByte);
        }

        /// <summary>
        /// преобразует х16 в х32
        /// </summary>
        /// <param name="HSh">старшее слово</param>
        /// <param name="LSh">младшее слово</param>
        /// <returns>возвращает х32 собранных х16</returns>
        public static UInt32 UInt16ToUInt32(UInt16 HSh, UInt16 LSh)
        {
            UInt32 returnValue = HSh;
            returnValue = returnValue << 16;
            returnValue = returnValue | LSh;
            return returnValue;
        }

        
        

        #region "      Функции для работы с ModBus   "

        /// <summary>
        /// метод расчитывает задержку ожидания ответа, по ожидаемой длине ответа
        /// </summary>
        /// <param name="ExpectedRespLen">Ожидаемая длина ответа в байтах</param>
        /// <returns>Длительность задержки в миллисекундах</returns>
        private int CalcSpeedRelatedReadDelay(int ExpectedRespLen)
        {
            int comSpeed = portTransfer.BaudRate;
            // 10200/baud is the time for one byte in milliseconds: 10 bits per byte at 1000 ms per
            // second, plus 2% margin.
            double BitReadingTime = 10200.0 / comSpeed;
            // Two extra byte-times are added to the expected reply length as slack.
            double ByteReadingTime = BitReadingTime * (ExpectedRespLen + 2);
            // The value is rounded up, so any nonzero delay is at least 1 ms.
            return (int)Math.Ceiling(ByteReadingTime);
        }

        /// <summary>
        /// отправка запроса и прием ответа без дополнительной задержки перед чтением
        /// </summary>
        /// <param name="_frameBuffer">буфер с сообщением на отправку</param>
        /// <param name="_response">буфер для ответа</param>
        /// <param name="ExpectedRespLen">Ожидаемая длина ответа в байтах</param>
        /// <returns>признак успешного обмена</returns>
        private bool MakeQuery_IsCrcOk(byte[] _frameBuffer, ref byte[] _response, int ExpectedRespLen)
        {
            return MakeQuery_IsCrcOk(_frameBuffer, ref _response, ExpectedRespLen, 0);
        }

        /// <summary>
        /// метод для отправки данных на устройство и приема ответа от него
        /// после отправки выдерживается задержка, зависящая от скорости порта и ожидаемой длины ответа,
        /// затем ответ читается и проверяется его контрольная сумма.
        /// при ошибке CRC или таймауте чтение повторяется (не более 5 неудачных попыток),
        /// при ответе с кодом ошибки запрос повторяется один раз
        /// </summary>
        /// <param name="_frameBuffer">буфер с сообщением для отправки ведомому</param>
        /// <param name="_response">буфер для ответа, переданный по ссылке</param>
        /// <param name="ExpectedRespLen">Ожидаемая длина ответа в байтах</param>
        /// <param name="DelayBeforeRead">Дополнительная задержка перед чтением в миллисекундах</param>
        /// <returns>признак успешного обмена</returns>
        private bool MakeQuery_IsCrcOk(byte[] _frameBuffer, ref byte[] _response, int ExpectedRespLen, int DelayBeforeRead)
        {
            
            int failtryread = 0;////количество попыток чтения;
            int tries = 0;          //////хранит значение числа повторов при ответе с ошибкой
            // Each loop pass writes the whole request again, so a timeout or CRC failure resends
            // the frame. The loop ends after 5 failed reads. An error reply does not count toward
            // that limit, because it is counted by tries instead.
            while ((failtryread < 5))//количество неуспешных попыток чтения
            {
                int GeneralReadDelay;
                try 
                {
                    // The wait is computed before the write. For example, at 9600 baud with an
                    // 8-byte reply, 10200/9600 ≈ 1.0625 ms per byte-time, times (8+2) gives about
                    // 10.6 ms, so the code sleeps 11 ms before reading.
                    GeneralReadDelay = DelayBeforeRead + CalcSpeedRelatedReadDelay(ExpectedRespLen); 
                    portTransfer.PortWrite(_frameBuffer);

                    if (GeneralReadDelay > 0)
                        Thread.Sleep(GeneralReadDelay);

                    // The response buffer is filled up to ExpectedRespLen bytes. A
                    // TimeoutException from this read is caught below and counted as a failed
                    // attempt.
                    portTransfer.PortRead(_response, ExpectedRespLen); 
                }
                catch (TimeoutException)//таймаут чтения
                {
                    failtryread++;
                    // The input buffer is discarded so that late bytes from this exchange are not
                    // read as the start of the next reply.
                    portTransfer.DiscardInBuffer();
                    continue;
                }

                // The CRC check always covers the whole _response array. So _response.Length must
                // equal the real reply length, or the checksum is taken from the wrong bytes.
                if (cyclicRedundansyCheck(_response))
                {
                    // A function byte with the high bit set (128 or more) marks an error reply.
                    // Such a reply still passed the CRC check.
                    if (_response[1] < 128)
                        return true;
                    else
                    {
                        // An error reply is retried only once. A second error reply ends the call
                        // with false, even if fewer than 5 reads have failed.
                        if (tries > 0)       //////смотрим на количетво попыток будет больше одной - уходим
                            return false;
                        tries++;
                        // This pause gives the slave time before the request is sent again.
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    // After a CRC mismatch the code waits for any remaining bytes to arrive, then
                    // discards them before resending.
                    Thread.Sleep(50);
                    portTransfer.DiscardInBuffer();
                    failtryread++;
                }
               
            }
        // Every failure path returns false. m_Status is never updated here, so it does not show
        // why the call failed.
        return false;
        }

        /// <summary>
        /// Установка значения для одного регистра (до 2-х байтовый буфер)
        /// </summary>
        /// <param name="slaveAddr">Адрес ведомого устройства</param>
        /// <param name="registerAddr">Адрес регистра, значение которого будет изменено</param>
        /// <param name="buffer">Значение высылаемое ведомому устройству</param>
        /// <returns>возвращает удачно ли все прошло</returns>
        public bool PresetSingleRegister(byte slaveAddr, UInt16 registerAddr, UInt16 buffer)
        {
            return PresetSingleRegister(slaveAddr, registerAddr, buffer, 0);
        }
     
        /// <summary>
        /// Установка значения для регистра с задержкой перед чтением (до 2-х байтовый буфер)
        /// </summary>
        /// <param name="slaveAddr">Адрес ведомого устройства</param>
        /// <param name="registerAddr">Адрес регистра, значение которого подлежит изменению</param>
        /// <param name="buffer">Значение устанавливаемое для регистра</param>
        /// <param name="DelayBeforeRead">Задержка перед чтением ответа в миллисекундах</param>
        /// <returns>Возвращает признак удачного выполнения операции</returns>
        public bool PresetSingleRegister(byte slaveAddr, UInt16 registerAddr, UInt16 buffer, UInt16 DelayBeforeRead)
        {
            // The frame is 8 bytes: address, function, register address (2 bytes), value (2 bytes)
            // and CRC (2 bytes). A normal reply echoes the same 8 bytes.
            byte[] frame = new byte[8];
            byte[] response = new byte[8];

            frame[0] = slaveAddr;
            frame[1] = PresetSingleRegisterCommand;
            frame[2] = GetHighByte(registerAddr);
            frame[3] = GetlowByte(registerAddr);
            frame[4] = GetHighByte(buffer);
            frame[5] = GetlowByte(buffer);
            int crc = crcInstance.crc16(frame, frame.Length - 2);
            // The CRC is placed high byte first, in the same order that cyclicRedundansyCheck
            // reads it back.
            frame[frame.Length - 2] = GetHighByte(crc);
            frame[frame.Length - 1] = GetlowByte(crc);
            m_Status.RegisterOperation(registerAddr, PresetSingleRegisterCommand, (UInt16)frame.Length);
           
            // Up to 2 full exchanges are made, and each one can try up to 5 reads. The worst case
            // is 10 transmissions of the frame.
            for (int i = 0; (i < 2); i++)
            {
                 if (MakeQuery_IsCrcOk(frame, ref response, 8, DelayBeforeRead))
                return true;
            }

            return false;
        }

        #region PresetSingleRegister для буфера 2 байта
        /// <summary>
        /// Установка значения для одного регистра (2-х байтовый буфер)
        /// </summary>
        /// <param name="slaveAddr">Адрес ведомого устройства</param>
        /// <param name="registerAddr">Адрес регистра, значение которого будет изменено</param>
        /// <param name="buffer">Значение высылаемое ведомому устройству</param>
        /// <returns>возвращает удачно ли все прошло</returns>
        public bool PresetSingleRegister(byte slaveAddr, UInt16 registerAddr, byte[] buffer)
        {
            return PresetSingleRegister(slaveAddr, registerAddr, buffer, 0);
        }
        
        /// <summary>
        /// Установка значения для регистра с задержкой перед чтением (2-х байтовый буфер)
        /// </summary>
        /// <param name="slaveAddr">Адрес ведомого устройства</param>
        /// <param name="registerAddr">Адрес регистра, значение которого подлежит изменению</param>
        /// <param name="buffer">Значение устанавливаемое для регистра</param>
        /// <param name="DelayBeforeRead">Задержка перед чтением ответа в миллисекундах</param>
        /// <returns>Возвращает признак удачного выполнения операции</returns>
        public bool PresetSingleRegister(byte slaveAddr, UInt16 registerAddr, byte[] buffer, UInt16 DelayBeforeRead)
        {
            byte[] frame = new byte[8];
            byte[] response = new byte[8];

            frame[0] = slaveAddr;
            frame[1] = PresetSingleRegisterCommand;
            frame[2] = GetHighByte(registerAddr);
            frame[3] = GetlowByte(registerAddr);
            // buffer must hold at least 2 bytes. Only buffer[0] and buffer[1] are sent, with
            // buffer[0] as the high byte.
            frame[4] = buffer[0];
            frame[5] = buffer[1];
            int crc = crcInstance.crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = GetHighByte(crc);
            frame[frame.Length - 1] = GetlowByte(crc);

            for (int i = 0; (i < 2); i++)
            {
                if (MakeQuery_IsCrcOk(frame, ref response, 8, DelayBeforeRead))
                return true;
            }
        
            return false;
        }
        #endregion
        #region PresetMultipleRegisters
        /// <summary>
        /// Установка значения для серии регистров (БУФЕР ИЗ 2-х БАЙТОВЫХ ЭЛЕМЕНТОВ)
        /// </summary>
        /// <param name="_slaveAddr">Адрес ведомого устройства</param>
        /// <param name="_registerAddress">Адрес регистра, с которого начинается установка</param>
        /// <param name="_numberOfRegisters">Количество регистров для установки</param>
        /// <param name="_bufferByteLength">Длина буфера в байтах</param>
        /// <param name="_buffer">Буфер значений для установки в регистры</param>
        /// <returns>возвращает истину если получилось установить нужные значения</returns>
        public bool PresetMultipleRegisters(byte _slaveAddr, UInt16 _registerAddress, UInt16 _numberOfRegisters, byte _bufferByteLength, UInt16[] _buffer)
        {
            // Nine bytes are added for the header and CRC: address, function, start (2), count
            // (2), byte count (1) and CRC (2). Both the count and the byte count are taken from
            // the caller as given, and are not derived from _buffer.
            byte[] frame = new byte[_buffer.Length * 2 + 9];
            // The reply to a multiple-register write is the fixed 8-byte echo of address,
            // function, start and count.
            byte[] response = new byte[8];

            frame[0] = _slaveAddr;
            frame[1] = PresetMultipleRegistersCommand;
            frame[2] = GetHighByte(_registerAddress);
            frame[3] = GetlowByte(_registerAddress);
            frame[4] = GetHighByte(_numberOfRegisters);
            frame[5] = GetlowByte(_numberOfRegisters);
            frame[6] = _bufferByteLength;
            BufferConverter(_buffer).CopyTo(frame, 7);
            int crc = crcInstance.crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = GetHighByte(crc);
            frame[frame.Length - 1] = GetlowByte(crc);


            for (int i = 0; (i < 2); i++)
            {
                if (MakeQuery_IsCrcOk(frame, ref response, 8))
                return true;
           }
            return false;
        }
        
        /// <summary>
        /// Установка значения для серии регистров (Любой буфер)
        /// </summary>
        /// <param name="_slaveAddr">Адрес ведомого устройства</param>
        /// <param name="_registerAddress">Адрес регистра, с которого начинается установка</param>
        /// <param name="_numberOfRegisters">Количество регистров для установки</param>
        /// <param name="_bufferByteLength">Длина буфера в байтах</param>
        /// <param name="_buffer">Буфер значений для установки в регистры</param>
        /// <returns>возвращает истину если получилось установить нужные значения</returns>
        public bool PresetMultipleRegisters(byte _slaveAddr, UInt16 _registerAddress, UInt16 _numberOfRegisters, byte _bufferByteLength, byte[] _buffer)
        {
            // The frame length follows _buffer.Length, whatever value is passed in
            // _bufferByteLength.
            byte[] frame = new byte[_buffer.Length + 9];
            byte[] response = new byte[8];

            frame[0] = _slaveAddr;
            frame[1] = PresetMultipleRegistersCommand;
            frame[2] = GetHighByte(_registerAddress);
            frame[3] = GetlowByte(_registerAddress);
            frame[4] = GetHighByte(_numberOfRegisters);
            frame[5] = GetlowByte(_numberOfRegisters);
            frame[6] = _bufferByteLength;
            _buffer.CopyTo(frame, 7);
            int crc = crcInstance.crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = GetHighByte(crc);
            frame[frame.Length - 1] = GetlowByte(crc);

            for (int i = 0; (i < 2); i++)
            {
                if (MakeQuery_IsCrcOk(frame, ref response, 8))
                return true;
           }
            return false;
        }
        #endregion PresetMultipleRegisters
        #region "                    --==  РАБОТА С ФРАГМЕНТАМИ ДАННЫХ  ==--       "

        /// <summary>
        /// запись блока данных
        /// </summary>
        public bool WriteDataFragment(byte slaveAddr, UInt16 registerAddress, byte[] buffer)
        {
            // There are 8 bytes of overhead: address, function, register (2), 0x00, length (1) and
            // CRC (2). Since frame[5] stores the length in one byte, buffer must be 255 bytes or
            // fewer.
            byte[] frame = new byte[buffer.Length + 8];
            frame[0] = slaveAddr;
            frame[1] = CmdWriteDataFragment;
            frame[2] = GetHighByte(registerAddress);
            frame[3] = GetlowByte(registerAddress);
            frame[4] = 0x00;
            frame[5] = (byte)buffer.Length;
            buffer.CopyTo(frame, 6);
            int crc = crcInstance.crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = GetHighByte(crc);
            frame[frame.Length - 1] = GetlowByte(crc);

            // The expected 5-byte reply is address, function, accepted length and CRC.
            byte[] response = new byte[5];

            for (int i = 0; (i < 2); i++)
            {
                if (MakeQuery_IsCrcOk(frame, ref response, 5))
                    
                    if ((response[1] == CmdWriteDataFragment) && (response[2] == (byte)buffer.Length)) /* слитная проверка номера фукции и колличества принятых байт*/
                        return true;
                        
                    else
                        return false;
                
           }

            return false;
        }

        /// <summary>
        /// чтение блока данных
        /// </summary>
        /// <param name="BytesNum_Or0">количество байт для чтения, 0 - максимально возможное</param>
        public byte[] ReadDataFragment(byte slaveAddr, UInt16 RegAddr, UInt16 BytesNum_Or0)
        {   
            UInt16 length;
            
            byte[] frame = new byte[8];
            frame[0] = slaveAddr;
            frame[1] = CmdReadDataFragment;
            frame[2] = GetHighByte(RegAddr);
            frame[3] = GetlowByte(RegAddr);
            frame[4] = 0x00;
            frame[5] = (byte)BytesNum_Or0;
            int crc = crcInstance.crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = GetHighByte(crc);
            frame[frame.Length - 1] = GetlowByte(crc);

            // A reply has 5 bytes of overhead: address, function, count and CRC (2). Passing 0
            // requests the maximum of MAX_DATA_FRAGMENT_LEN data bytes.
            if (BytesNum_Or0 > 0)
                length = (UInt16)(BytesNum_Or0 + 5);
            else
                length = ComConst.MAX_DATA_FRAGMENT_LEN + 5;
            //!< определили длину ожидаемого ответа.... если указан 0, ожидается максимальная длина(133)
            // The buffer has the length of the reply, because the CRC check reads its last two bytes.
            byte[] response = new byte[length];
            for (int i = 0; (i < 2); i++)
            {

                if (MakeQuery_IsCrcOk(frame, ref response, length))
                    if (response[1] == CmdReadDataFragment)
                    {
                        int DataLength = response[2];
                        // A count in the reply larger than the data it can hold is rejected, so
                        // the copy below stays within the received bytes.
                        if (DataLength > length - 5)
                            return null;
                        byte[] buffer = new byte[DataLength];
                        for (int _i = 0; _i < DataLength; _i++)
                            buffer[_i] = response[3 + _i];
                        return buffer;
                    }
                    else
                        return null;

            }
            
            return null;

        }
        #endregion "                    --==  РАБОТА С ФРАГМЕНТАМИ ДАННЫХ  ==--       "

        #region ReadHoldingRegisters
        /// <summary>
        /// Чтение значений из регистров для единственного регистра
        /// </summary>
        /// <param name="slaveAddr">Адрес ведомого устройства</param>
        /// <param name="regstrAddr">Адрес считываемого регистра</param>
        /// <returns>Значение, считанное из регистра</returns>
        public UInt16 ReadSingleReg(byte slaveAddr, UInt16 regstrAddr)
        {
            byte[] buffer = ReadHoldingRegisters(slaveAddr, regstrAddr,1);
            if (buffer == null)
                throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + regstrAddr);
            return BufferToUInt16(buffer);
        }

        /// <summary>
        /// Чтение значений из регистров для диапазона регистров
        /// </summary>
        /// <param name="slaveAddr">Адрес ведомого устройства</param>
        /// <param name="Addr0">Адрес регистра, с которого начинается считывание значений</param>
        /// <param name="RegsNum">Количество регистров для считавания</param>
        /// <returns>Массив значений из регистров</returns>
        public UInt16[] ReadRegistersRange(byte slaveAddr, UInt16 Addr0,  UInt16 RegsNum)
        {
           byte [] byteBuffer=ReadHoldingRegisters(slaveAddr, Addr0, RegsNum);
           // Anything other than exactly 2 bytes per register is treated as a failure.
           if ((byteBuffer == null) || (byteBuffer.Length!=(RegsNum*2)))
               return null; 
            int CurrPos=0;
            UInt16[] valBuffer = new UInt16[RegsNum];
            for (int _i = 0; _i < RegsNum;_i++)
            {
                valBuffer[_i] = BytesToUInt16(byteBuffer[CurrPos], byteBuffer[CurrPos + 1]);
                CurrPos += 2;
            }
            return valBuffer;
        }
       
        /// <summary>
        /// Чтение значений из регистров для диапазона регистров
        /// </summary>
        /// <param name="slaveAddr">Адрес ведомого устройства</param>
        /// <param name="regstrAddr">Адрес регистра, с которого начинается считывание значений</param>
        /// <param name="regstrNum">Количество регистров для считывания</param>
        /// <returns>Буфер байтов со значениями из регистров</returns>
        public byte[] ReadHoldingRegisters(byte slaveAddr, UInt16 regstrAddr, UInt16 regstrNum, byte cmdToUse=ReadHoldingRegistersCommand)
        {
            byte[] frame = new byte[8];
            // The response is sized exactly to the expected reply: address, function, byte count,
            // data and CRC (2). The CRC check depends on this exact size. For example, 3 registers
            // give a 11-byte reply.
            byte[] response = new byte[regstrNum * 2 + 5];
            byte[] buffer = new byte[regstrNum * 2];

            frame[0] = slaveAddr;
            frame[1] = cmdToUse;
            frame[2] = GetHighByte(regstrAddr);
            frame[3] = GetlowByte(regstrAddr);
            frame[4] = GetHighByte(regstrNum);
            frame[5] = GetlowByte(regstrNum);
            int crc = crcInstance.crc16(frame, frame.Length - 2);
            frame[6] = GetHighByte(crc);
            frame[7] = GetlowByte(crc);

            for (int i = 0; (i < 2); i++)
            {
            if (MakeQuery_IsCrcOk(frame, ref response, response.Length))
            {
                for (int _i = 0; _i < buffer.Length; _i++)
                {
                    // The data starts after the address, function and byte-count bytes. The byte
                    // count in the reply is not checked.
                    buffer[_i] = response[_i + 3];
                }
                return buffer;
            }
            }
            return null;
        }
        #endregion
        #region ReadPointedInformation
        /// <summary>
        /// Чтение области памяти устройства по адресу указателя
        /// </summary>
        /// <param name="_slaveAddr">адрес ведомого устройства</param>
        /// <param name="_pointerAddres">адрес запрашиваемой области памяти</param>
        /// <param name="_response">хранит запрашиваемую область памяти по окончанию исполнения операции</param>
        /// <param name="responceOffset">смещение данных в ответе</param>
        public bool ReadPointedInformation(byte _slaveAddr, UInt16 _pointerAddres, ref byte[] _response,int responceOffset)
        {
            byte[] frame = new byte[8];
            // The register count sent is _response.Length / 2, so an odd length drops the last
            // byte from the request.
            byte[] response = new byte[_response.Length + 5];

            frame[0] = _slaveAddr;
            frame[1] = ReadPointedInformationCommand;
            frame[2] = GetHighByte(_pointerAddres);
            frame[3] = GetlowByte(_pointerAddres);
            frame[4] = GetHighByte(_response.Length / 2);
            frame[5] = GetlowByte(_response.Length / 2);
            int crc = crcInstance.crc16(frame, frame.Length - 2);
            frame[6] = GetHighByte(crc);
            frame[7] = GetlowByte(crc);

            for (int i = 0; (i < 2); i++)
            {
                if (MakeQuery_IsCrcOk(frame, ref response, response.Length))
                {
                     for (int _i = 0; _i < _response.Length; _i++)
                        {
                        // responceOffset + _response.Length must not exceed _response.Length + 5,
                        // or this copy goes out of range.
                        _response[_i] = response[_i+ responceOffset];
                        }
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        ///  Установка статуса катушки (команда 5)
        /// </summary>
        /// <param name="SlaveAddr">Адрес ведомого устройства катушка которого устанавливается </param>
        /// <param name="CoilIndex">Индекс адреса катушки, значение которой устанавливается </param>
        /// <param name="CoilState">статус устанавливаемый для катушки </param>
        /// <returns>в случае любой ошибки возвращает ложь        </returns> 
        public bool PresetCoilStatus(byte SlaveAddr, UInt16 CoilIndex, bool CoilState)
        {
            byte[] frame = new byte[8];
            byte[] response = new byte[8];                                    
                
                frame[0] = SlaveAddr;
                frame[1] = PresetCoilStatusCommand;
                frame[2] = GetHighByte(CoilIndex);
                frame[3] = GetlowByte(CoilIndex);
                if (CoilState)
                    {
                        frame[4] = GetHighByte(SetCoilOn);
                        frame[5] = GetlowByte(SetCoilOn);
                    }
                else
                    {
                        frame[4] = GetHighByte(SetCoilOff);
                        frame[5] = GetlowByte(SetCoilOff);
                    }
                int crc = crcInstance.crc16(frame, frame.Length - 2);
                frame[frame.Length - 2] = GetHighByte(crc);
                frame[frame.Length - 1] = GetlowByte(crc);
            for (int i = 0; (i < 2); i++)
            {
                
                if (MakeQuery_IsCrcOk(frame, ref response, 8))
                    {
                        return true;
                }
            }
                return false;
        }

        /// <summary>
        ///  Чтение входных сигналов     
        /// </summary>
        /// <param name="SlaveAddr">Адрес ведомого устройства, входной сигнал которого необходимо считать</param>
        /// <param name="FirstInputAddr">Адрес первого входного сигнала</param>
        /// <param name="NumberOfInputsRequested">Количество считываемых входных сигналов</param>
        /// <returns>в случае неудачи возвращает пустое значение, в противном случае буфер состояний входов</returns>
        public byte[] ReadInputStatus(byte SlaveAddr, UInt16 FirstInputAddr, UInt16 NumberOfInputsRequested)
        {
            byte[] frame = new byte[8];
            // This rounds up to whole bytes, one bit per input. For example, 10 inputs need 2
            // bytes.
            int ByteBufferLen = NumberOfInputsRequested / 8;
            if (ByteBufferLen*8 < NumberOfInputsRequested)
                ByteBufferLen++;
            byte[] Response = new byte[ByteBufferLen + 5];
            byte[] ReturnBuffer = new byte[ByteBufferLen];                      
                
                frame[0] = SlaveAddr;
                frame[1] = ReadInputStatusCommand;
                frame[2] = GetHighByte(FirstInputAddr);
                frame[3] = GetlowByte(FirstInputAddr);
                frame[4] = GetHighByte(NumberOfInputsRequested);
                frame[5] = GetlowByte(NumberOfInputsRequested);
                int crc = crcInstance.crc16(frame, frame.Length - 2);
                frame[6] = GetHighByte(crc);
                frame[7] = GetlowByte(crc);
            for (int i = 0; (i < 2); i++)
            {
                

                if (MakeQuery_IsCrcOk(frame, ref Response, Response.Length))
                {
                    for (int _i = 0; _i < ReturnBuffer.Length; _i++)
                        {
                            ReturnBuffer[_i] = Response[_i + 3];
                        }

                        return ReturnBuffer;
                }
            }
                return null;
        }

        /// <summary>
        /// Установка единичной катушки
        /// </summary>
        public bool ForceSingleCoil(byte SlaveAddr, UInt16 CoilAddr, bool CoilState)
        {
            // This builds the same function-5 frame as PresetCoilStatus.
            byte[] frame = new byte[8];
            byte[] response = new byte[8];
            
                
                frame[0] = SlaveAddr;
                frame[1] = PresetCoilStatusCommand;
                frame[2] = GetHighByte(CoilAddr);
                frame[3] = GetlowByte(CoilAddr);
                if (CoilState)
                {
                    frame[4] = GetHighByte(SetCoilOn);
                    frame[5] = GetlowByte(SetCoilOn);
                }
                else
                {
                    frame[4] = GetHighByte(SetCoilOff);
                    frame[5] = GetlowByte(SetCoilOff);
                }
                int crc = crcInstance.crc16(frame, frame.Length - 2);
                frame[frame.Length - 2] = GetHighByte(crc);
                frame[frame.Length - 1] = GetlowByte(crc);
            for (int i = 0; (i < 2); i++)
            {

                if (MakeQuery_IsCrcOk(frame, ref response, 8))
                {
                    return true;
                }
            }
                return false;
         }

        #endregion 
     
    }
}
