/*
 * Exception whose Message returns the text given to its constructor; it is thrown when reading a
 * device register returns no data.
 */
using System;

namespace ModbusCoreNS
{
    /// <summary>
    /// Исключительная ситуация при коммуникации с устройством
    /// </summary>
    public class DeviceCommunicationException : Exception
    {
        private string m_Message;
        public DeviceCommunicationException(string message)
        {
            m_Message = message;
        }

        /// <summary>
        /// Overrides Message, because the constructor does not pass the text to the base exception.
        /// </summary>
        public override string Message
        {
            get
            {
                return m_Message;
            }
        }
    }
}
