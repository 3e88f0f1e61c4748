/*
 * Exception type whose text lives only in the public message field; the base Exception Message is
 * not set.
 */
using System;

namespace MySerialPort
{
    public class MySerialPortException: Exception
    {
        public string message;

        public MySerialPortException() { }

        public MySerialPortException(string _message)
        {
            message = _message;
        }
    }
}
