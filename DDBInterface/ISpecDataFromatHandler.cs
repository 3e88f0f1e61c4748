/*
 * Declares the handler contract BasicDDBInterface uses for other types: it is matched by
 * FormatType, given the core, slave address and item row, then reads or sends the value.
 */
using ModbusCoreNS;
using System.Xml;
using System.Data;

namespace DDBInterface
{
	public interface ISpecDataFromatHandler
	{
      ushort RegAddress { set; }

      string FormatType { set; get; }

      XmlNode SpecFormatPropertiesXMLData { set; }

      DataRow ItemPropertiesData { set; }


      ModbusCore ModBusCore { set; }

      byte SlaveAddress { set; }


      string ReadItemValue();

      void SendItemValue(object[] ValueData);

      void SendItemValue(object Value);
      
      void InitInstance();

	}
}
