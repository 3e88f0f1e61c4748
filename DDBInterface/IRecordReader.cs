/*
 * Declares a record reader configured through write-only XML, ModbusCore, slave address and
 * document ID properties, which reads a record by index, returns analog or binary channel data by
 * ID and creates a file entry.
 */
using System.Xml;
using ModbusCoreNS;

namespace DDBInterface
{
	public interface IRecordReader
	{
        XmlNode RecordPropertiesXMLData { set; }
        XmlNode RecordChannelsXMLData { set; }

        ModbusCore ModBusCore { set; }

        byte SlaveAddress { set; }

        string DocumentID { set; }

        float[] GetAnalogChannelData(string ID);

        bool[] GetBinarChannelData(string ID);

        void ReadRecordData(ushort RecIndex);

        void CreateFileEntry(string FilePath);

        void InitInstance();

        
    }
}
