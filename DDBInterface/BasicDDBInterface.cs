/*
 * Turns named items from a page DataTable into Modbus register reads and writes on a single slave.
 * ReadInfo and SendInfo find the item's row by name, dispatch on its Type column to the private
 * converters, and otherwise use a registered ISpecDataFromatHandler whose FormatType equals that
 * type. The ModbusCore and slave address are shared state: setting PCPort, MODBUSCore or
 * SlaveAddress pushes them to every handler, and AddSpecFormatHandler passes them to a new one. A
 * core must be set before PortOpen or any device access. Device failures surface as
 * DeviceCommunicationException, which both entry points rethrow with the item name added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using ModbusCoreNS;

namespace DDBInterface
{
   public class BasicDDBInterface
   {

      PortTransfer.PortTransfer m_PCPort;

      ModbusCore m_ModbusCore;

      /// <summary>
      /// Slave address passed to every register read and write below; it stays 0 until SlaveAddress
      /// is set.
      /// </summary>
      private byte m_SlaveAddress = 0;

      DataTable m_SpecFormats;
      /// <summary>
      /// Searched with Rows.Find, so it needs a primary key whose values are the item names; every
      /// column read below is cast to string, so those cells must hold strings.
      /// </summary>
      DataTable m_PageDataTable;

      /// <summary>
      /// Searched in insertion order by GetSpecFromatHandler, so when two handlers share a
      /// FormatType the one added first wins.
      /// </summary>
      List<ISpecDataFromatHandler> m_SpecFormatHandlerList;

      public BasicDDBInterface()
      {
         m_SpecFormatHandlerList = new List<ISpecDataFromatHandler>();
      }
                  
      public PortTransfer.PortTransfer PCPort
      {
         set
         {
            m_PCPort = value;


            // Setting the port replaces the Modbus core, and the handlers already added get it.
            m_ModbusCore = new ModbusCore(m_PCPort);
            AcceptSpecHandlersCommPropChange();
         }
      }

      public ModbusCore MODBUSCore
      {
         get
         {
            return m_ModbusCore;
         }
         // Replaces the core without touching m_PCPort, then pushes the new core to every
         // registered handler.
         set
         {
            m_ModbusCore = value;


            AcceptSpecHandlersCommPropChange();
         }
      }
            
      public DataTable PageDataTable
      {
         set
         {
            m_PageDataTable = value;
         }
      }

      public DataTable SpecFormatsTable
      {
         set
         {
            m_SpecFormats = value;
         }
      }

      public byte SlaveAddress
      {
         set
         {
            m_SlaveAddress = value;

            // Handlers receive the address only through their setter, so each change has to be
            // pushed to them here.
            AcceptSpecHandlersCommPropChange();
         }
      }

      /// <summary>
      /// The handler gets the current core and address at once; if no core has been set yet it
      /// receives null and is updated when PCPort or MODBUSCore is set later.
      /// </summary>
      public void AddSpecFormatHandler(ISpecDataFromatHandler SpecFormatHandler)
      {
         SpecFormatHandler.ModBusCore = m_ModbusCore;
         SpecFormatHandler.SlaveAddress = m_SlaveAddress;

         m_SpecFormatHandlerList.Add(SpecFormatHandler);
      }

      private void AcceptSpecHandlersCommPropChange()
      {
         for (int i = 0; i < m_SpecFormatHandlerList.Count; i++)
         {
            m_SpecFormatHandlerList[i].ModBusCore = m_ModbusCore;
            m_SpecFormatHandlerList[i].SlaveAddress = m_SlaveAddress;
         }
      }

      /// <summary>
      /// Returns the first handler whose FormatType equals Format by ordinal, case-sensitive
      /// comparison, or null when none matches.
      /// </summary>
      private ISpecDataFromatHandler GetSpecFromatHandler(string Format)
      {
         for (int i = 0; i < m_SpecFormatHandlerList.Count; i++)
         {
            if (Format == m_SpecFormatHandlerList[i].FormatType)
               return m_SpecFormatHandlerList[i];
         }

         return null;
      }

      /// <summary>
      /// Writes Value to item Name. meas and measVect have no write branch here, so unless a
      /// handler claims their type they end at the unknown-type exception.
      /// </summary>
      public void SendInfo(string Name, string Value)
      {
         // Name must be a key in the page table; the found row is used without a null check.
         DataRow cRow = m_PageDataTable.Rows.Find(Name);

         // Only the exact string "true" marks a read-only item, and for it the call returns
         // silently without touching the device.
         if ((string)cRow["ROnly"] == "true")
            return;

         string Type = (string)cRow["Type"];

         try
         {
            if (Type == "numeric")
            {
               NumericDown(Value,
                           (string)cRow["Addr"],
                           (string)cRow["Frmt"],
                           (string)cRow["WFnc"],
                           (string)cRow["Fpar1"]);
               return;
            }

            if (Type == "LogicSig")
            {
               // LogicSig items are written as a plain uint16 with no scale factor, whatever the
               // row's Frmt and Fpar1 hold.
               NumericDown(Value, (string)cRow["Addr"], "uint16", (string)cRow["WFnc"], "");
               return;
            }

            if (Type == "logic")
            {
               LogicDown(Value, (string)cRow["Addr"], (string)cRow["Frmt"], (string)cRow["RFnc"], (string)cRow["WFnc"], (string)cRow["ValRng"], (string)cRow["FPar2"]);
               return;
            }

            if (Type == "enum")
            {
               EnumDown(Value,               
                        (string)cRow["Addr"],            
                        (string)cRow["ValRng"],
                        (string)cRow["WFnc"],
                        (string)cRow["Fpar1"],
                        (string)cRow["Frmt"]);
               return;
            }

            ISpecDataFromatHandler Handler = GetSpecFromatHandler(Type);
            if (Handler != null)
            {
               // As in ReadInfo, the row is handed to the handler first, so it writes at this row's
               // address.
               Handler.ItemPropertiesData = cRow;
               Handler.SendItemValue(Value);
               return;
            }
         }
         catch (DeviceCommunicationException e)
         {
            // Only DeviceCommunicationException gets the item name added; other exceptions, such
            // as parse errors or the plain Exception from NumericDown, pass through unchanged.
            throw new DeviceCommunicationException("ошибка в узле " + Name + "\n" + e.Message);
         }

         // Reached only when no built-in branch matched and no handler has this Type.
         throw new DeviceCommunicationException("неизвестный тип данных, имя: " + Name + ", тип данных: " + Type);
      }

      /// <summary>
      /// Reads item Name and returns its display text; the dispatch mirrors SendInfo, with meas and
      /// measVect added as types that only have a read path.
      /// </summary>
      public string ReadInfo(string Name)
      {
         DataRow cRow = m_PageDataTable.Rows.Find(Name);

         string Type = (string)cRow["Type"];
         try
         {
            if (Type == "meas")
               return MeasuringsUP((string)cRow["ValRng"],
                                   (string)cRow["Addr"],
                                   (string)cRow["Frmt"],
                                   (string)cRow["RFnc"],
                                   (string)cRow["Fpar1"],
                                   (string)cRow["Fpar2"],
                                   (string)cRow["Fpar3"]);

            if (Type == "measVect")
               return MeasuringVectUP((string)cRow["ValRng"],
                                      (string)cRow["Addr"],
                                      (string)cRow["Frmt"],
                                      (string)cRow["RFnc"],
                                      (string)cRow["Fpar1"],
                                      (string)cRow["Fpar2"],
                                      (string)cRow["Fpar3"]);

            if (Type == "numeric")
               return NumericUP((string)cRow["Addr"],
                                (string)cRow["Frmt"],
                                (string)cRow["RFnc"],
                                (string)cRow["Fpar1"],
                                (string)cRow["Fpar2"],
                                (string)cRow["Fpar3"],
                                (string)cRow["StpOfChg"]);

            if (Type == "logic")
               return LogicUp((string)cRow["Addr"],
                              (string)cRow["Frmt"],
                              (string)cRow["RFnc"],
                              (string)cRow["ValRng"],
                              (string)cRow["FPar2"]);

            if (Type == "enum")
               return EnumUp((string)cRow["Addr"],                                   
                             (string)cRow["ValRng"], 
                             (string)cRow["RFnc"],
                             (string)cRow["Fpar1"],
                             (string)cRow["Frmt"]);

            if (Type == "LogicSig")
            {
               // Example: a register holding 5 comes back from NumericUP as "5.00" (F2, "."
               // separator, no factors), and the text before the '.' gives "5".
               string val = NumericUP((string)cRow["Addr"], "uint16", (string)cRow["RFnc"], "", "", "", "");
               return val.Substring(0, val.IndexOf('.'));
            }

            ISpecDataFromatHandler Handler = GetSpecFromatHandler(Type);
            if (Handler != null)
            {
               Handler.ItemPropertiesData = cRow;
               return Handler.ReadItemValue();
            }
         }
         catch (DeviceCommunicationException e)
         {
            throw new DeviceCommunicationException("ошибка в узле " + Name + "\n" + e.Message);
         }

         throw new DeviceCommunicationException("неизвестный тип данных, имя: " + Name + ", тип данных: " + Type);
      }

      /// <summary>
      /// An already open port is closed first, so calling this again reopens it; a failed open
      /// throws.
      /// </summary>
      public void PortOpen()
      {
         if (m_ModbusCore.IsOpen)
            m_ModbusCore.PortClose();

         if (!m_ModbusCore.PortOpen())
            throw new DeviceCommunicationException("невозможно инициализировать связь");
      }

      /// <summary>
      /// Any exception from closing is swallowed, including one raised because no core was ever
      /// set.
      /// </summary>
      public void PortClose()
      {
         try
         {
            m_ModbusCore.PortClose();
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Reads 10 holding registers from address 0, decodes the bytes with code page 1251 and
      /// compares the text with wareVer as it is, so any padding bytes in that block must match
      /// too. A failed read closes the port before throwing.
      /// </summary>
      public bool CheckWareVersion(string wareVer)
      {
         byte[] res = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, 0x00, 10, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
         if (res != null)
         {
            string str = System.Text.Encoding.GetEncoding(1251).GetString(res);
            return (wareVer == str);
         }
         PortClose();
         throw new DeviceCommunicationException("невозможно инициализировать связь");
      }

      /// <summary>
      /// Same read and decoding as CheckWareVersion, returning the text; a failed read also closes
      /// the port before throwing.
      /// </summary>
      public string ReadWareVersion()
      {
         byte[] res = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, 0x00, 10, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
         if (res != null)
         {
            string str = System.Text.Encoding.GetEncoding(1251).GetString(res);
            return str;
         }
         PortClose();
         throw new DeviceCommunicationException("невозможно инициализировать связь");
      }

      /// <summary>
      /// Reads a 32-bit measurement and scales it. Fpar1 is a literal factor, while Fpar2 and Fpar3
      /// are register addresses whose device values supply a further factor and a multiplier.
      /// ValRng is a threshold tested before the multiplier is applied.
      /// </summary>
      private string MeasuringsUP(string ValRng, 
                                  string Addr, 
                                  string Frmt, 
                                  string RFnc, 
                                  string Fpar1, 
                                  string Fpar2, 
                                  string Fpar3)
      {
         float Value = 0;
         bool OK = false;

         System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
         provider.NumberDecimalSeparator = ".";

         // Only uint32 is accepted; RFnc chooses the read path inside PickUpUInt32.
         if (Frmt == "uint32")
         {
            OK = true;
            Value = PickUpUInt32(Addr, RFnc);
         }

         if (!OK)
            throw new DeviceCommunicationException("недопустимый формат данных, адрес: " + Addr + ", формат:" + Frmt);


         float Imid_K;
         if (Fpar1 != "")
         {
            try
            {
               Imid_K = float.Parse(Fpar1, provider);
            }
            catch (Exception)
            {
               throw new DeviceCommunicationException("ошибка базы данных устройства, узел: " + m_PageDataTable.TableName + "параметр Fpar1: " + Fpar1);
            }
         }
         else
            Imid_K = 1;

         float Range;
         if (ValRng != "")
         {
            try
            {
               Range = float.Parse(ValRng, provider);
            }
            catch (Exception)
            {               
               throw new DeviceCommunicationException("ошибка базы данных устройства, узел: " + m_PageDataTable.TableName + "параметр ValRng: " + ValRng);
            }
         }
         else
            Range = 0;

         float Mash_K;
         if (Fpar2 != "")
         {
            // Mash_K is read from the device on each call, as a hi.0lo register at address Fpar2.
            Mash_K = PickUpHi_0Lo(Fpar2);
         }
         else
            Mash_K = 1;

         UInt16 Knum;
         if (Fpar3 != "")
         {
            Knum = PickUpUInt16(Fpar3);
         }
         else
            Knum = 1;


         // Example: raw 1500, Fpar1 "0.01" and a Fpar2 register giving 2 yield 30; with ValRng "5"
         // it passes the threshold, and a Fpar3 register of 10 gives "300.000". A scaled value of
         // 4 would give "0.000" instead.
         Value = Value * Imid_K * Mash_K;

         // Values below the threshold are reported as zero, and Knum applies only to values at or
         // above it; an empty ValRng makes the threshold 0.
         if (Value < Range)
            Value = 0;
         else
            Value *= Knum;
         
         return Value.ToString("F3", provider);
      }

      /// <summary>
      /// Like MeasuringsUP, but without the Mash_K factor, with the multiplier address in Fpar3 and
      /// with a phase read from the address in Fpar2; magnitude and phase are returned in one
      /// string.
      /// </summary>
      private string MeasuringVectUP(string ValRng, 
                                     string Addr, 
                                     string Frmt, 
                                     string RFnc, 
                                     string Fpar1_ImidK, 
                                     string Fpar2_PhAddr, 
                                     string Fpar3_KtrAddr)
      {
         float Value = 0;
         bool OK = false;

         System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
         provider.NumberDecimalSeparator = ".";

         if (Frmt == "uint32")
         {
            OK = true;
            Value = PickUpUInt32(Addr, RFnc);
         }

         if (!OK)
            throw new DeviceCommunicationException("недопустимый формат данных, адрес: " + Addr + ", формат:" + Frmt);


         float Imid_K;
         if (Fpar1_ImidK != "")
         {
            try
            {
               Imid_K = float.Parse(Fpar1_ImidK, provider);
            }
            catch (Exception)
            {               
               throw new DeviceCommunicationException("ошибка базы данных устройства, узел: " + m_PageDataTable.TableName + "параметр Fpar1_ImidK: " + Fpar1_ImidK);
            }
         }
         else
            Imid_K = 1;

         float Range;
         if (ValRng != "")
         {
            try
            {
               Range = float.Parse(ValRng, provider);
            }
            catch (Exception)
            {               
               throw new DeviceCommunicationException("ошибка базы данных устройства, узел: " + m_PageDataTable.TableName + "параметр ValRng: " + ValRng);
            }
         }
         else
            Range = 0;

         

         UInt16 Knum;
         if (Fpar3_KtrAddr != "")
         {
            // Fpar3 goes through ParseInt32_Allow0x and back to a decimal string, and PickUpUInt16
            // then parses it again.
            Knum = PickUpUInt16(DataConversionUtils.ParseInt32_Allow0x(Fpar3_KtrAddr).ToString());
         }
         else
            Knum = 1;

        
         string Phase;
         Value *= Imid_K;

         // The phase is fetched only when the value reaches the threshold; the test uses the value
         // after Imid_K but before Knum, the same value the zero test below uses.
         if (Fpar2_PhAddr != "" && Value >= Range)
         {
            double ph = PickUpUInt32(DataConversionUtils.ParseInt32_Allow0x(Fpar2_PhAddr).ToString(), RFnc);
            // The raw value is scaled by 0.01: a register value of 12034 becomes "120.34".
            Phase = (ph * 0.01).ToString("F2", provider);
         }
         else
            Phase = "-";

         Phase += " ˚";
         

         if (Value < Range)
            Value = 0;
         else
            Value *= Knum;

         // Example: raw 250, Fpar1_ImidK "0.1", ValRng "1", phase raw 12034 and a multiplier of 2
         // give "50.000", ten spaces, then "120.34 ˚".
         return Value.ToString("F3", provider) + "          " + Phase;
      }

      /// <summary>
      /// Reads a register in one of four formats and returns Value * K1 * K2 + C, where K1 and C
      /// are literal numbers from Fpar1 and Fpar3 and K2 is a hi.0lo register read from the address
      /// in Fpar2.
      /// </summary>
      private string NumericUP(string Addr,
                               string Frmt,
                               string RFnc,
                               string Fpar1,
                               string Fpar2,
                               string Fpar3,
                               string StpOfCh)
      {
         float Value = 0;

         // Only read function "3" is accepted here, while PickUpUInt32's two-argument form also
         // takes "4".
         if (RFnc != "3")
            throw new DeviceCommunicationException("недопустимая команда обращения, адрес: " + Addr + ", команда: " + RFnc);

         System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
         provider.NumberDecimalSeparator = ".";


         bool OK = false;
         if (Frmt == "uint16")
         {
            OK = true;
            Value = PickUpUInt16(Addr);
         }


         // uint32 reads two registers starting at Addr.
         if (Frmt == "uint32")
         {
            OK = true;
            Value = PickUpUInt32(Addr);
         }


         if (Frmt == "hi.lo")
         {
            OK = true;
            Value = PickUpHi_Lo(Addr);
         }


         if (Frmt == "hi.0lo")
         {
            OK = true;
            Value = PickUpHi_0Lo(Addr);
         }


         if (!OK)
            throw new DeviceCommunicationException("неизвестный формат данных, адрес: " + Addr + ", формат:" + Frmt);


         float K1;
         if (Fpar1 != "")
         {
            try
            {
               K1 = float.Parse(Fpar1, provider);
            }
            catch (Exception)
            {
               throw new DeviceCommunicationException("ошибка базы данных устройства, узел: " + m_PageDataTable.TableName + "параметр Fpar1: " + Fpar1);
            }
         }
         else
            K1 = 1;


         float K2;
         if (Fpar2 != "")
         {
            K2 = PickUpHi_0Lo(Fpar2);
         }
         else
            K2 = 1;


         float C;
         if (Fpar3 != "")
         {
            try
            {
               C = float.Parse(Fpar3, provider);
            }
            catch (Exception)
            {
               throw new DeviceCommunicationException("ошибка базы данных устройства, узел: " + m_PageDataTable.TableName + "параметр Fpar3: " + Fpar3);
            }
         }
         else
            C = 0;

         // Example: raw 1234, Fpar1 "0.1", no Fpar2 and Fpar3 "-10" give 1234 * 0.1 * 1 - 10 =
         // 113.4.
         Value = Value * K1 * K2 + C;

         // Decimal places follow the digits after '.' in StpOfCh: "0.05" gives F2, "0.1" gives F1,
         // "1" gives F0, and an empty step gives F2.
         string strFormat;
         if (StpOfCh == "")
            strFormat = "F2";
         else
         {
            int prec = 0;
            if (StpOfCh.Contains("."))
               prec = StpOfCh.Length - (StpOfCh.IndexOf(".") + 1);

            strFormat = "F" + prec.ToString();
         }
         return Value.ToString(strFormat, provider);
      }

      /// <summary>
      /// Reads one holding register at Addr, and a null buffer from the core counts as a failed
      /// read; the two one-register readers below follow the same pattern and differ only in the
      /// core's conversion.
      /// </summary>
      private UInt16 PickUpUInt16(string Addr)
      {
         byte[] res = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);

         if (res == null)
            throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + Addr);

         return ModbusCore.BufferToUInt16(res);
      }

      private float PickUpHi_Lo(string Addr)
      {
         byte[] res = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);

         if (res == null)
            throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + Addr);

         return m_ModbusCore.BufferToHi_Lo(res);
      }


      private float PickUpHi_0Lo(string Addr)
      {
         byte[] res = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);

         if (res == null)
            throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + Addr);

         return m_ModbusCore.BufferToHi_0Lo(res);
      }

      /// <summary>
      /// Reads a bit flag: ValRng holds two names split at its first comma, and Fpar2 holds the
      /// mask. If any masked bit is set the first name is returned, otherwise the second.
      /// </summary>
      private string LogicUp(string Addr, 
                             string Frmt, 
                             string RFnc, 
                             string ValRng, 
                             string Fpar2)
      {
         if (RFnc != "3")
            throw new DeviceCommunicationException("недопустимая команда обращения, адрес: " + Addr + ", команда: " + RFnc);

         if (Frmt != "mask")
            throw new DeviceCommunicationException("неизвестный формат данных, адрес: " + Addr);

         // ValRng must contain a comma; otherwise Substring throws ArgumentOutOfRangeException,
         // which ReadInfo does not wrap with the item name.
         int sep_index = ValRng.IndexOf(",");
         string str1 = ValRng.Substring(0, sep_index);
         string str2 = ValRng.Substring(sep_index + 1);

         byte[] buff = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);

         if (buff == null)
            throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + Addr);

         UInt16 regVal = ModbusCore.BufferToUInt16(buff);
         UInt16 mask = (UInt16)DataConversionUtils.ParseInt32_Allow0x(Fpar2);

         // Example: register 0x0014 with mask 0x0004 gives 0x0004, so the first name is returned;
         // with mask 0x0002 it gives 0 and the second name.
         if ((regVal & mask) == 0)
            return str2;

         if ((regVal & mask) > 0)
            return str1;

         throw new DeviceCommunicationException("неизвесная ошибка базы данных устройства, адрес: " + Addr + ", формат: " + Frmt + ", команда: " + RFnc);
      }

      /// <summary>
      /// Reads two holding registers at Addr and combines them with the core's BufferToUInt32.
      /// </summary>
      private UInt32 PickUpUInt32(string Addr)
      {
         byte[] res = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), 2, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);

         if (res == null)
            throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + Addr);

         return ModbusCore.BufferToUInt32(res);
      }

      /// <summary>
      /// RFnc "3" reads two holding registers; "4" fills a 4-byte buffer through
      /// ReadPointedInformation with 0x03 as its last argument; any other code throws.
      /// </summary>
      private UInt32 PickUpUInt32(string Addr, string RFnc)
      {
         byte[] res;
         if (RFnc == "3")
         {
            res = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), 2, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);

            if (res == null)
               throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + Addr);

            return ModbusCore.BufferToUInt32(res);
         }

         if (RFnc == "4")
         {
            res = new byte[4];
            bool rr = m_ModbusCore.ReadPointedInformation(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), ref res, 0x03);

            if (!rr)
               throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + Addr);

            return ModbusCore.BufferToUInt32(res);
         }

         throw new DeviceCommunicationException("недопустимая команда модбас для чтения данных, комманда: " + RFnc);
      }

      /// <summary>
      /// Without a value list in Frmt the name index is register minus Fpar1 (EnumDown writes index
      /// plus Fpar1); with a list it is the
      /// position of the register value in that list.
      /// </summary>
      private string EnumUp(string Addr, 
                            string ValRng_Names, 
                            string RFnc, 
                            string Fpar1, 
                            string Frmt_DevRng)
      {
         // This read passes 04 as the last argument, unlike the holding-register code of the other reads.
         byte[] buf = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), 1, 04);

         if (buf == null)
            throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + Addr);

         UInt16 reg_Value = ModbusCore.BufferToUInt16(buf);

         int index = 0;

         List<int> vals = DataConversionUtils.GetEnumIntValuesList(Frmt_DevRng);

         if (vals == null)
         {
            UInt16 F1;
            try
            {
               // Fpar1 is parsed as a plain decimal UInt16, not through ParseInt32_Allow0x like
               // the addresses.
               F1 = UInt16.Parse(Fpar1);
            }
            catch (Exception)
            {
               throw new DeviceCommunicationException("ошибка базы данных устройства, Fpar1: " + Fpar1);
            }

            // Example: Fpar1 1 and register 3 give index 2, the third name; a register below Fpar1
            // gives a negative index.
            index = reg_Value - F1;

         }
         else
         {            
            // Example: with a list of 0, 2 and 5, register 5 gives index 2; a value not in the
            // list leaves index equal to vals.Count.
            for (index = 0; index < vals.Count; index++)
            {
               if (vals[index] == reg_Value)
                  break;
            }
         }

         try
         {
            return DataConversionUtils.GetStrValueFromEnumStr(ValRng_Names, index);
         }
         catch (Exception)
         {            
            // Whatever the name lookup throws is replaced by this exception, and the original
            // message is not kept.
            throw new DeviceCommunicationException("ошибка базы данных устройства");
         }
         
      }

      /// <summary>
      /// Writes a number to Addr after dividing it by the literal factor in Fpar1_ImidK, the
      /// inverse of the K1 factor in NumericUP. WFnc must be "6" or "16", but Frmt, not WFnc,
      /// chooses the write call.
      /// </summary>
      private void NumericDown(string Val, 
                               string Addr, 
                               string Frmt, 
                               string WFnc, 
                               string Fpar1_ImidK)
      {
         if (WFnc != "6" & WFnc != "16")
            throw new DeviceCommunicationException("недопустимая команда обращения, адрес: " + Addr + ", команда: " + WFnc);

         if (Fpar1_ImidK != "")
         {
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";

            decimal k = decimal.Parse(Fpar1_ImidK, provider);

            if (Frmt == "uint16" || Frmt == "uint32")
            {
               // Example: Val "12.5" with factor "0.1" becomes 125; a factor of 0 raises
               // DivideByZeroException.
               decimal value = decimal.Parse(Val, provider);

               value /= k;

               // Written with the "." separator that PutDown parses with.
               Val = value.ToString(provider);
            }
            else
            {
               // A factor combined with any format other than uint16 or uint32 raises a plain
               // Exception, which SendInfo does not wrap.
               throw new Exception("недопустимый параметр при данном формате - " + Frmt);
            }
         }

         if (Frmt == "uint16")
         {
            PutDownUInt16(Val, Addr);
         }
         else
         {
            if (Frmt == "uint32")
            {
               PutDownUInt32(Val, Addr);
            }
            else
            {
               if (Frmt == "hi.lo")
               {
                  PutDownHi_Lo(Val, Addr);
                  return;
               }

               if (Frmt == "hi.0lo")
               {
                  PutDownHi_0Lo(Val, Addr);
                  return;
               }

               throw new DeviceCommunicationException("неизвестный формат данных, адрес: " + Addr + ", формат:" + Frmt);
            }
         }
      }

      /// <summary>
      /// Parses through float and casts to ushort, which drops the fraction, so "125.7" is written
      /// as 125; the value must lie in 0..65535.
      /// </summary>
      private void PutDownUInt16(string Val, string Addr)
      {

         UInt16 D;

         System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
         provider.NumberDecimalSeparator = ".";

         try
         {
            D = (ushort)float.Parse(Val, provider);
         }
         catch (Exception)
         {            
            throw new DeviceCommunicationException("некорректное значение: " + Val);
         }

         byte[] buf = m_ModbusCore.BufferConverter(D);

         if (!m_ModbusCore.PresetSingleRegister(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), buf))
            throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + Addr);
      }

      /// <summary>
      /// Works like PutDownUInt16 but writes two registers in one multiple-register request of 4
      /// bytes; because values pass through float, integers above 2^24 may be written rounded.
      /// </summary>
      private void PutDownUInt32(string Val, string Addr)
      {
         UInt32 D;

         System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
         provider.NumberDecimalSeparator = ".";

         try
         {
            D = (uint)float.Parse(Val, provider);
         }
         catch (Exception)
         {
            throw new DeviceCommunicationException("некорректное значение: " + Val);
         }

         byte[] buf = m_ModbusCore.BufferConverter(D);

         if (!m_ModbusCore.PresetMultipleRegisters(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), 0x0002, 0x04, buf))
            throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + Addr);
      }

      /// <summary>
      /// float.Parse errors here are not caught, so they reach the caller as FormatException rather
      /// than DeviceCommunicationException; a null buffer from BufferConverter is reported as a bad
      /// number format.
      /// </summary>
      private void PutDownHi_Lo(string Val, string Addr)
      {
         System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
         provider.NumberDecimalSeparator = ".";

         float value = float.Parse(Val, provider);

         byte[] buf = m_ModbusCore.BufferConverter(value, "hi.lo");

         if (buf == null)
            throw new DeviceCommunicationException("некорректный формат числа: " + Val);

         bool res = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), buf);

         if(!res)
            throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + Addr);
      }

      /// <summary>
      /// Same steps as PutDownHi_Lo, using the hi.0lo encoding.
      /// </summary>
      private void PutDownHi_0Lo(string Val, string Addr)
      {
         System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
         provider.NumberDecimalSeparator = ".";

         float value = float.Parse(Val, provider);

         byte[] buf = m_ModbusCore.BufferConverter(value, "hi.0lo");

         if (buf == null)
            throw new DeviceCommunicationException("некорректный формат числа: " + Val);

         bool res = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), buf);

         if (!res)
            throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + Addr);
      }

      /// <summary>
      /// Sets or clears the Fpar2 mask bits in one register and keeps its other bits, by reading
      /// the register and writing it back. Val must exactly equal one of the two names in ValRng,
      /// split at the first comma.
      /// </summary>
      private void LogicDown(string Val, 
                             string Addr, 
                             string Frmt, 
                             string RFnc, 
                             string WFnc, 
                             string ValRng, 
                             string Fpar2)
      {
         if (WFnc != "6")
            throw new DeviceCommunicationException("недопустимая команда обращения, адрес: " + Addr + ", команда: " + WFnc);

         if (RFnc != "3")
            throw new DeviceCommunicationException("недопустимая команда обращения, адрес: " + Addr + ", команда: " + RFnc);

         if (Frmt != "mask")
            throw new DeviceCommunicationException("неизвестный формат данных, адрес: " + Addr);

         int sep_index = ValRng.IndexOf(",");
         string str1 = ValRng.Substring(0, sep_index);
         string str2 = ValRng.Substring(sep_index + 1);

         UInt16 addr = (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr);
         byte[] buff = m_ModbusCore.ReadHoldingRegisters(m_SlaveAddress, addr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);

         if (buff == null)
            throw new DeviceCommunicationException("ошибка чтения значения из регистра, адрес: " + Addr);

         UInt16 regVal = ModbusCore.BufferToUInt16(buff);
         UInt16 mask = (UInt16)DataConversionUtils.ParseInt32_Allow0x(Fpar2);

         bool ok;
         // Example: with register 0x0011 and mask 0x0004, the first name writes 0x0015 and the
         // second writes 0x0011 & 0xFFFB = 0x0011. If both names are equal, the first name wins.
         if (Val == str1)
         {
            UInt16 datatoset = (UInt16)(mask | regVal);

            ok = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, addr, datatoset);

            if (!ok)
               throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + Addr);
         }
         else
         {
            if (Val == str2)
            {
               mask = (UInt16)~mask;
               UInt16 datatoset = (UInt16)(mask & regVal);

               ok = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, addr, datatoset);

               if (!ok)
                  throw new DeviceCommunicationException("ошибка записи в адрес: " + Addr);
            }
            else
            {
               throw new DeviceCommunicationException("попытка записать некорректное значение, адрес: " + Addr + ", значение: " + Val);
            }
         }

      }

      /// <summary>
      /// Writes an enum item: ValRng_Names is split on every comma, and Val's position among the
      /// names becomes the register value, either offset by Fpar1 or mapped through the value list
      /// in Frmt, the inverse of EnumUp.
      /// </summary>
      private void EnumDown(string Val, 
                            string Addr, 
                            string ValRng_Names, 
                            string WFnc, 
                            string Fpar1, 
                            string Frmt_DevRng)
      {
         if (WFnc != "6")
            throw new DeviceCommunicationException("недопустимая команда обращения, адрес: " + Addr + ", команда: " + WFnc);

         List<string> str_vals = new List<string>();

         // A trailing comma leaves an empty last name, and a repeated name maps to its first
         // position.
         while (ValRng_Names.Contains(","))
         {
            int in_index = ValRng_Names.IndexOf(",");
            string str_i = ValRng_Names.Substring(0, in_index);

            str_vals.Add(str_i);

            ValRng_Names = ValRng_Names.Remove(0, in_index + 1);
         }

         str_vals.Add(ValRng_Names);

         UInt16 F1;
         try
         {
            // Fpar1 is parsed even when a value list is used, so every enum write needs it to be a
            // valid number.
            F1 = UInt16.Parse(Fpar1);
         }
         catch (Exception)
         {            
            throw new DeviceCommunicationException("ошибка базы данных устройства, Fpar1: " + Fpar1);
         }

         if (!str_vals.Contains(Val))
            throw new DeviceCommunicationException("попытка записать некорректное значение, адрес: " + Addr + ", значение: " + Val);
         UInt16 reg_Value = (UInt16)str_vals.IndexOf(Val);

         List<int> enum_int_values = DataConversionUtils.GetEnumIntValuesList(Frmt_DevRng);

         if (enum_int_values == null)
         {
            // Example: names "Off,On,Auto", Fpar1 1 and Val "Auto" give position 2, written as
            // register value 3.
            reg_Value += F1;
         }
         else
         {
            // The value list needs at least as many entries as there are names; otherwise indexing
            // throws ArgumentOutOfRangeException, which SendInfo does not wrap.
            reg_Value = (UInt16)enum_int_values[reg_Value];
         }


         bool ok = m_ModbusCore.PresetSingleRegister(m_SlaveAddress, (UInt16)DataConversionUtils.ParseInt32_Allow0x(Addr), reg_Value);

         if (!ok)
            throw new DeviceCommunicationException("ошибка записи в регистр, адрес: " + Addr);
      }

     
   }
}
