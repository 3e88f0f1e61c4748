namespace CRC
{
    /// <summary>
    /// Контрольная сумма Modbus CRC-16 (полином 0xA001, начальное значение 0xFFFF).
    /// Байты результата переставлены: ModbusCore пишет старший байт первым,
    /// а в линию младший байт CRC идёт первым.
    /// </summary>
    public class CRC_Modbus
    {
        public int crc16(byte[] buffer, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = ((crc & 1) != 0) ? ((crc >> 1) ^ 0xA001) : (crc >> 1);
            }
            return ((crc & 0xFF) << 8) | (crc >> 8);
        }
    }
}
