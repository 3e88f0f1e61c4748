/*
 * Collects general helpers for device data and the exchange protocol: parsing decimal or
 * 0x-prefixed integers, reading device enumerations stored as comma-separated strings, reordering
 * bytes and 16-bit words in register buffers, packing integers into byte arrays in either byte
 * order, formatting current measurements and Unix times for display, and transliterating text for
 * printing. Enumeration lookup chains three helpers. The position of an integer in the DevRng list
 * selects the name at the same position in a parallel comma-separated name string. The
 * transliteration table is a static field filled on first use and reused by every later call.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using ModbusCoreNS;

namespace DDBInterface
{

  // вспомогательные функции общего назначения, связанные с устройствами или
  // протоколом обмена с ними
  public class DataConversionUtils
  {
    public const int DDB_WITH_FLEXLOGIC_FORMAT_ID = 1; // признак того, что используется новый DDB - формат поддержки FlexLogic

    public const string cs_Comment_NameIndic = "comment";
    public const string cs_BaseNodeTypeAttr = "nodeType";

    public const string cs_NdT_root = "root";
    public const string cs_NdT_page = "page";

    // тег заголовка таблицы перечисления в базе значений уставок устройства,
    // соответствующей XSD-схеме:
    public const string cs_DicEn_Indic = "DicEnum_";
    // тег заголовка перечисления допустимых целочисленных значений описателя поля в base_8000.xml XSD-схеме
    public const string cs_Enum_DevIntValue_Indic = "DevRng:"; // base_8000.xml
    public const string cs_ItA_Type = "Type";  // атрибут типа узла устройства
    public const string cs_ItT_LogicSig = "LogicSig"; // логический сигнал
    public const string cs_ItT_Numeric = "numeric"; // базисный типовой численный элемент
    public const string cs_ItT_Logic = "logic"; // базисный типовой логический элемент
    public const string cs_ItT_Enum = "enum";  // базисный тип - перечисление
    public const string cs_ItA_Name = "Name"; // атрибут имени узла устройства
    public const string cs_ItA_ValRng = "ValRng"; // атрибут допустимых значений элемента устройства
    public const string cs_ItA_StpOfChg = "StpOfChg";  // атрибут шаг изменения численного значения элемента устройства
    public const string cs_ItA_Fpar1 = "Fpar1"; // атрибут скрытый атрибут численного элемента

    public const string cs_TC_Value = "Value"; // столбец значения элемента

    public const string cs_ItCN_Status = "Status"; // столбец признака состояния ветви для элементов деревьев дискретизации
    public const string cs_ItStatus_None = "None"; // признак ветви, не поддающейся дискретизации (нужна прокрутка)
    public const string cs_ItStatus_Checked = "Checked"; // признак ветви, которая считана из устройства
    public const string cs_ItStatus_Closed = "Closed"; // признак ветви, которая затенена комментарием в  файле


    public const string cs_RootPageA_nodeID = "nodeID"; // уникальный иденитификатор страницы, соответствующий коду протокола обмена
    public const string cs_RootA_fCopyPerSetGr = "fCopyPerSetGr"; // Нужно ли при записи значений устройству производить адресацию сетсоответственно соседней группе

    public const string cs_SetGrIndicTemplate = " гр1"; // тег наименования, соответствующего текущей группе уставок

    /// <summary>
    /// Parses a decimal string, or a hexadecimal one when it starts with 0x or 0X, so "0x1F" and
    /// "31" both give 31. The hex style accepts eight digits as a signed bit pattern, so
    /// "0xFFFFFFFF" gives -1. Every failure becomes a plain Exception whose message carries the
    /// input, and the original exception is dropped. That includes a null string, a bare "0x", or a
    /// decimal value outside the int range.
    /// </summary>
    public static int ParseInt32_Allow0x(string Str)
    {
      try
      {
        // допускается указывать адреса как в десятиричном, так и шестнадцатиричном виде
        if(Str.Length >= 2)
          if(Str[0] == '0' && (Str[1] == 'x' || Str[1] == 'X'))
          {
            string s_substr = Str.Substring(2);
            return int.Parse(s_substr, NumberStyles.HexNumber);
          }

        // The default integer style is used here, so surrounding whitespace and a leading sign are
        // accepted.
        return int.Parse(Str);
      }
      catch
      {
        throw new Exception("Не удалось проебразовать в целое строку: " + Str);
      }
    }

    public const string cs_PluginAtN_AllowNoConnection = "AllowNoConnection";

    /// <summary>
    /// A missing attribute and one with a different value both give false; the comparison is exact
    /// and case-sensitive.
    /// </summary>
    public static bool CheckIfAttribExistAndCheckIfEqualToValue(
      XmlNode Node, string AttribName, string ValueToCheck)
    {
      if(Node.Attributes[AttribName] != null)
        return Node.Attributes[AttribName].Value == ValueToCheck;
      else return false;
    }

    /// <summary>
    /// The name is matched anywhere and case-sensitively, so XmlComment nodes (named "#comment")
    /// count, and so does any element whose name contains the text.
    /// </summary>
    public static bool IsCommentNode(XmlNode Node)
    {
      if(Node.Name.Contains(DataConversionUtils.cs_Comment_NameIndic)) return true;
      else return false;
    }

    /// <summary>
    /// Swaps the two bytes inside each 16-bit word in place, e.g. {1,2,3,4} becomes {2,1,4,3}; an
    /// odd trailing byte stays where it is.
    /// </summary>
    public static void SwapLowHighBytes(ref byte[] Buffer)
    {
      for(int i = 0; i < Buffer.Length / 2; i++)
      {
        byte tmp = Buffer[2 * i];
        byte tmp2 = Buffer[2 * i + 1];
        Buffer[2 * i] = tmp2; Buffer[2 * i + 1] = tmp;
      }
    }
    public static void SwapVals(ref byte v1, ref byte v2)
    {
      byte t = v1;
      v1 = v2;
      v2 = t;
    }
    /// <summary>
    /// Reverses the order of 16-bit words but keeps the byte order inside each word, e.g.
    /// {1,2,3,4,5,6} becomes {5,6,3,4,1,2}. i walks forward and j walks back, and the loop stops
    /// once i reaches half the length. A middle word in an odd word count is swapped with itself.
    /// Buffers under four bytes are left unchanged.
    /// </summary>
    public static void SwapWordOrder(ref byte[] Buffer)
    {
      // Length / 2 * 2 drops an odd trailing byte, so j starts at the last complete word; for 7
      // bytes j is 4 and the seventh byte never moves.
      int i = 0, j = Buffer.Length / 2 * 2 - 2;
      if(j >= 2)
        for(; i < Buffer.Length / 2;)
        {
          // перемена слов местами
          SwapVals(ref Buffer[i], ref Buffer[j]);
          SwapVals(ref Buffer[i + 1], ref Buffer[j + 1]);
          i += 2; j -= 2;
        }
    }

    // вернуть список целочисленных значений из перечисления или null, если перечисление не определено
    public static List<int> GetEnumIntValuesList(string DevValsRng)
    {
      // These three inputs mean no enumeration and give null rather than an empty list.
      if(DevValsRng == null || DevValsRng == "" || DevValsRng == "hi.lo") return null;

      if(!DevValsRng.Contains(cs_Enum_DevIntValue_Indic))
        throw new Exception("ошибка в формате DevRng  для перечисления: " + DevValsRng);
      // Parsing starts at the first digit, so the DevRng: prefix and anything else before it is
      // skipped; a string with no digit yields an empty list.
      int i = 0;
      for(; i < DevValsRng.Length; i++)
        if(Char.IsDigit(DevValsRng[i])) break;

      List<int> ValsAr = new List<int>();

      int i1 = i;
      int i2 = 0;
      // Each pass parses the text up to the next comma or the end, so "DevRng:1,0x10,7" gives [1,
      // 16, 7]. i1++ steps over the comma. A trailing comma therefore ends the loop without adding
      // a value, but an empty field between two commas makes the parse throw.
      for(; i1 < DevValsRng.Length;)
      {
        i2 = i1;
        i1 = DevValsRng.IndexOf(',', i2);
        if(i1 == -1) i1 = DevValsRng.Length;

        ValsAr.Add(
          ParseInt32_Allow0x(DevValsRng.Substring(i2, i1 - i2)));
        i1++;
      }

      return ValsAr;
    }

    /// <summary>
    /// Maps a device integer to its display name by position, e.g. DevRng "DevRng:0,2,5" with names
    /// "Off,Low,High" turns 5 into index 2 and then "High". An integer not in the list leaves index
    /// equal to the list's count. A name lookup that runs past the end of strValues is reported as
    /// DeviceCommunicationException.
    /// </summary>
    public static string getEnumStringValueFromIntValue(string strValues, string DevRng_intValues, int valueToConvertToName)
    {
      List<int> intValuesList = GetEnumIntValuesList(DevRng_intValues);

      int index;
      for(index = 0; index < intValuesList.Count; index++)
        if(intValuesList[index] == valueToConvertToName)
          break;
      try
      {
        return GetStrValueFromEnumStr(strValues, index);
      }
      catch(Exception)
      {
        throw new DeviceCommunicationException("ошибка базы данных устройства");
      }
    }

    // конвертировать численное значение в массив байтов
    public static void ConvertToAr(ref byte[] dstAr, int startInd, UInt16 val, bool littleEndian)
    {
      // Writes exactly two bytes from startInd, taking the low byte first. For big-endian the
      // write index starts at the second byte and moves back, so 0x1234 gives 34 12 little-endian
      // and 12 34 big-endian.
      int n = 2;
      int i = startInd;
      int j = 0;
      if(!littleEndian)
        // big-endian
      {
        i = startInd + n - 1;
      }
      for(; j < n; ++j)
      {
        dstAr[i] = (byte)val;
        val >>= 8;
        if(littleEndian) i++; else i--;
      }
    }

    /// <summary>
    /// Splits the value into 16-bit halves and writes each with the 16-bit overload, low half first
    /// for little-endian and high half first for big-endian. So 0x11223344 becomes 44 33 22 11 or
    /// 11 22 33 44 across four bytes.
    /// </summary>
    public static void ConvertToAr(ref byte[] dstAr, int startInd, UInt32 val, bool littleEndian)
    {
      if(littleEndian)
      {
        DataConversionUtils.ConvertToAr(ref dstAr, startInd, (UInt16)val, littleEndian);
        DataConversionUtils.ConvertToAr(ref dstAr, startInd + 2, (UInt16)(val >> 16), littleEndian);
      }
      else
      {
        DataConversionUtils.ConvertToAr(ref dstAr, startInd, (UInt16)(val >> 16), littleEndian);
        DataConversionUtils.ConvertToAr(ref dstAr, startInd + 2, (UInt16)val, littleEndian);
      }
    }

    // выделить строку из перечисления
    public static string GetStrValueFromEnumStr(string EnumStr, int Index)
    {
      // k marks where the current entry starts and j counts entries passed. An entry ends at a
      // comma or at the last character, e.g. for "a,b,c" and Index 1 the comma at 3 closes entry
      // 1, giving Substring(2, 1) = "b". Entries are not trimmed. An empty string, or an Index
      // past the last entry, falls out of the loop and throws.
      int i = 0;
      int j = 0;
      int k = 0;
      while(i < EnumStr.Length)
      {
        if(EnumStr[i] == ',' || i + 1 == EnumStr.Length)
        {
          if(j == Index)
          {
            // At the last character the entry must include it, so i moves one past it: "a,b,c"
            // with Index 2 gives Substring(4, 1) = "c".
            if(i + 1 == EnumStr.Length) ++i;
            return EnumStr.Substring(k, i - k);
          }
          j++;
          k = i + 1;
        }
        i++;
      }
      throw new Exception("Enumeration Index Out Of Range");
    }

    // преобразует два целочисленных значение измерений тока в строку информации на экран
    public static string PrintMeasVect(
      UInt32 ModVal, UInt16 PhVal, double Mod_K_Imid, double Ktr, double MinModToShow, double Ph_K_Imid)
    {
      // Builds "magnitude, ten spaces, phase ˚" with '.' as separator in any culture. The
      // magnitude is scaled by Mod_K_Imid and compared with MinModToShow before Ktr is applied.
      // Below the threshold it prints 0.000 and the phase prints "-". Example: ModVal 1500,
      // Mod_K_Imid 0.001, MinModToShow 0.05, Ktr 100, PhVal 900, Ph_K_Imid 0.1 gives "150.000
      // 90.00 ˚".
      NumberFormatInfo numberFormat = new System.Globalization.NumberFormatInfo();
      numberFormat.NumberDecimalSeparator = ".";
      string sPh;
      double fPh = PhVal;
      double fMod = ModVal * Mod_K_Imid;
      if(fMod >= MinModToShow)
        sPh = (fPh * Ph_K_Imid).ToString("F2", numberFormat);
      else sPh = "-";
      sPh += " ˚";

      if(fMod < MinModToShow) fMod = 0; else fMod *= Ktr;
      return fMod.ToString("F3", numberFormat) + "          " + sPh;
    }

    // получить строку с датой и временем
    //--------------------------------------------------------------------------
    public static string GetDateAndTime(UInt64 UnixSec, UInt16 Ms)
    {
      // Seconds are added to the Unix epoch with no time-zone conversion. Only years 2000 through
      // 2099 are accepted. Anything else, including a value so large that AddSeconds throws, gives
      // cs_BadTimeIndic.
      DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
      try
      {
        // добавим секунды к значению
        dt = dt.AddSeconds(UnixSec);

        // проверим не слишком ли высокое или низкое значение даты и времени для устройств
        DateTime dtMinLimit = new DateTime(2000, 1, 1, 0, 0, 0);
        DateTime dtMaxLimit = new DateTime(2100, 1, 1, 0, 0, 0);

        int dtMinCompareResult = DateTime.Compare(dt, dtMinLimit);
        int dtMaxCompareResult = DateTime.Compare(dt, dtMaxLimit);
        if(dtMinCompareResult >= 0 && dtMaxCompareResult < 0)
        {
          CultureInfo invariantCulture = CultureInfo.InvariantCulture;
          // Invariant culture keeps the '/' separators literal; Ms 5 is appended as ".005", while
          // a value above 999 prints all its digits.
          return dt.ToString("dd/MM/yy,HH:mm:ss", invariantCulture) + "." + Ms.ToString("000");
        }
        else
        {
          return DataConversionUtils.cs_BadTimeIndic;
        }
      }
      catch(Exception)
      {
        return DataConversionUtils.cs_BadTimeIndic;
      }
    }

    public const string cs_CompareCN_FileValue = "Значение из файла";
    public const string cs_CompareCN_DeviceValue = "Значение из устройства";

    public const string cs_BadTimeIndic = "????????";

    //===========================================================
    // Подпрограммы подготовки кириллицы к печати на принтере hp1020
    //===========================================================
    static private SortedList<Char, string> CharConvTable;

    // заполнить таблицу перевода символов в транслит один раз
    static private void FillCharConversionTable()
    {
      // Decodes bytes 128 to 255 of code page 1251 and keys each resulting character to an ASCII
      // replacement of zero to three characters. The count check requires one character per byte,
      // so entry b - startInd is the character for byte b. SortedList.Add throws on a repeated
      // key, so the table also relies on all 128 characters being distinct.
      Encoding enc = System.Text.Encoding.GetEncoding(1251);
      System.Text.Decoder dec = enc.GetDecoder();

      int n = 128;
      int startInd = 128;
      byte[] codePageBytes = new byte[n];
      Char[] codePageChars = new Char[n];
      for(int i = 0; i < n; i++)
      {
        codePageBytes[i] = (byte)(startInd + i);
      }

      if(dec.GetCharCount(codePageBytes, 0, codePageBytes.Length) != codePageBytes.Length)
        throw new Exception("не удалось создать таблицу перевода символов в транслит");

      dec.GetChars(codePageBytes, 0, codePageBytes.Length, codePageChars, 0);

      CharConvTable = new SortedList<Char, string>(n);
      CharConvTable.Add(codePageChars[128 - startInd], "?");
      CharConvTable.Add(codePageChars[129 - startInd], "?");
      CharConvTable.Add(codePageChars[130 - startInd], ",");
      CharConvTable.Add(codePageChars[131 - startInd], "?");
      CharConvTable.Add(codePageChars[132 - startInd], "\"");
      CharConvTable.Add(codePageChars[133 - startInd], "...");
      CharConvTable.Add(codePageChars[134 - startInd], "?");
      CharConvTable.Add(codePageChars[135 - startInd], "?");
      CharConvTable.Add(codePageChars[136 - startInd], "?");
      CharConvTable.Add(codePageChars[137 - startInd], "?");
      CharConvTable.Add(codePageChars[138 - startInd], "?");
      CharConvTable.Add(codePageChars[139 - startInd], "<");
      CharConvTable.Add(codePageChars[140 - startInd], "?");
      CharConvTable.Add(codePageChars[141 - startInd], "?");
      CharConvTable.Add(codePageChars[142 - startInd], "?");
      CharConvTable.Add(codePageChars[143 - startInd], "?");
      CharConvTable.Add(codePageChars[144 - startInd], "?");
      CharConvTable.Add(codePageChars[145 - startInd], "`");
      CharConvTable.Add(codePageChars[146 - startInd], "'");
      CharConvTable.Add(codePageChars[147 - startInd], "\"");
      CharConvTable.Add(codePageChars[148 - startInd], "\"");
      CharConvTable.Add(codePageChars[149 - startInd], "*");
      CharConvTable.Add(codePageChars[150 - startInd], "-");
      CharConvTable.Add(codePageChars[151 - startInd], "-");
      CharConvTable.Add(codePageChars[152 - startInd], "?");
      CharConvTable.Add(codePageChars[153 - startInd], "?");
      CharConvTable.Add(codePageChars[154 - startInd], "?");
      CharConvTable.Add(codePageChars[155 - startInd], ">");
      CharConvTable.Add(codePageChars[156 - startInd], "?");
      CharConvTable.Add(codePageChars[157 - startInd], "?");
      CharConvTable.Add(codePageChars[158 - startInd], "?");
      CharConvTable.Add(codePageChars[159 - startInd], "?");
      CharConvTable.Add(codePageChars[160 - startInd], " ");
      CharConvTable.Add(codePageChars[161 - startInd], "?");
      CharConvTable.Add(codePageChars[162 - startInd], "?");
      CharConvTable.Add(codePageChars[163 - startInd], "J");
      CharConvTable.Add(codePageChars[164 - startInd], "?");
      CharConvTable.Add(codePageChars[165 - startInd], "G");
      CharConvTable.Add(codePageChars[166 - startInd], "?");
      CharConvTable.Add(codePageChars[167 - startInd], "?");
      CharConvTable.Add(codePageChars[168 - startInd], "Yo");
      CharConvTable.Add(codePageChars[169 - startInd], "?");
      CharConvTable.Add(codePageChars[170 - startInd], "Ye");
      CharConvTable.Add(codePageChars[171 - startInd], "<<");
      CharConvTable.Add(codePageChars[172 - startInd], "?");
      CharConvTable.Add(codePageChars[173 - startInd], "-");
      CharConvTable.Add(codePageChars[174 - startInd], "?");
      CharConvTable.Add(codePageChars[175 - startInd], "Yi");
      CharConvTable.Add(codePageChars[176 - startInd], "?");
      CharConvTable.Add(codePageChars[177 - startInd], "+-");
      CharConvTable.Add(codePageChars[178 - startInd], "I");
      CharConvTable.Add(codePageChars[179 - startInd], "i");
      CharConvTable.Add(codePageChars[180 - startInd], "g");
      CharConvTable.Add(codePageChars[181 - startInd], "?");
      CharConvTable.Add(codePageChars[182 - startInd], "?");
      CharConvTable.Add(codePageChars[183 - startInd], "*");
      CharConvTable.Add(codePageChars[184 - startInd], "yo");
      CharConvTable.Add(codePageChars[185 - startInd], "#");
      CharConvTable.Add(codePageChars[186 - startInd], "ye");
      CharConvTable.Add(codePageChars[187 - startInd], ">>");
      CharConvTable.Add(codePageChars[188 - startInd], "j");
      CharConvTable.Add(codePageChars[189 - startInd], "S");
      CharConvTable.Add(codePageChars[190 - startInd], "s");
      CharConvTable.Add(codePageChars[191 - startInd], "yi");
      CharConvTable.Add(codePageChars[192 - startInd], "A");
      CharConvTable.Add(codePageChars[193 - startInd], "B");
      CharConvTable.Add(codePageChars[194 - startInd], "V");
      CharConvTable.Add(codePageChars[195 - startInd], "G");
      CharConvTable.Add(codePageChars[196 - startInd], "D");
      CharConvTable.Add(codePageChars[197 - startInd], "E");
      CharConvTable.Add(codePageChars[198 - startInd], "J");
      CharConvTable.Add(codePageChars[199 - startInd], "Z");
      CharConvTable.Add(codePageChars[200 - startInd], "I");
      CharConvTable.Add(codePageChars[201 - startInd], "Y");
      CharConvTable.Add(codePageChars[202 - startInd], "K");
      CharConvTable.Add(codePageChars[203 - startInd], "L");
      CharConvTable.Add(codePageChars[204 - startInd], "M");
      CharConvTable.Add(codePageChars[205 - startInd], "N");
      CharConvTable.Add(codePageChars[206 - startInd], "O");
      CharConvTable.Add(codePageChars[207 - startInd], "P");
      CharConvTable.Add(codePageChars[208 - startInd], "R");
      CharConvTable.Add(codePageChars[209 - startInd], "S");
      CharConvTable.Add(codePageChars[210 - startInd], "T");
      CharConvTable.Add(codePageChars[211 - startInd], "U");
      CharConvTable.Add(codePageChars[212 - startInd], "F");
      CharConvTable.Add(codePageChars[213 - startInd], "H");
      CharConvTable.Add(codePageChars[214 - startInd], "Ts");
      CharConvTable.Add(codePageChars[215 - startInd], "Ch");
      CharConvTable.Add(codePageChars[216 - startInd], "Sh");
      CharConvTable.Add(codePageChars[217 - startInd], "Sch");
      CharConvTable.Add(codePageChars[218 - startInd], "");
      CharConvTable.Add(codePageChars[219 - startInd], "I");
      CharConvTable.Add(codePageChars[220 - startInd], "");
      CharConvTable.Add(codePageChars[221 - startInd], "E");
      CharConvTable.Add(codePageChars[222 - startInd], "Yu");
      CharConvTable.Add(codePageChars[223 - startInd], "Ya");
      CharConvTable.Add(codePageChars[224 - startInd], "a");
      CharConvTable.Add(codePageChars[225 - startInd], "b");
      CharConvTable.Add(codePageChars[226 - startInd], "v");
      CharConvTable.Add(codePageChars[227 - startInd], "g");
      CharConvTable.Add(codePageChars[228 - startInd], "d");
      CharConvTable.Add(codePageChars[229 - startInd], "e");
      CharConvTable.Add(codePageChars[230 - startInd], "j");
      CharConvTable.Add(codePageChars[231 - startInd], "z");
      CharConvTable.Add(codePageChars[232 - startInd], "i");
      CharConvTable.Add(codePageChars[233 - startInd], "y");
      CharConvTable.Add(codePageChars[234 - startInd], "k");
      CharConvTable.Add(codePageChars[235 - startInd], "l");
      CharConvTable.Add(codePageChars[236 - startInd], "m");
      CharConvTable.Add(codePageChars[237 - startInd], "n");
      CharConvTable.Add(codePageChars[238 - startInd], "o");
      CharConvTable.Add(codePageChars[239 - startInd], "p");
      CharConvTable.Add(codePageChars[240 - startInd], "r");
      CharConvTable.Add(codePageChars[241 - startInd], "s");
      CharConvTable.Add(codePageChars[242 - startInd], "t");
      CharConvTable.Add(codePageChars[243 - startInd], "u");
      CharConvTable.Add(codePageChars[244 - startInd], "f");
      CharConvTable.Add(codePageChars[245 - startInd], "h");
      CharConvTable.Add(codePageChars[246 - startInd], "ts");
      CharConvTable.Add(codePageChars[247 - startInd], "ch");
      CharConvTable.Add(codePageChars[248 - startInd], "sh");
      CharConvTable.Add(codePageChars[249 - startInd], "sch");
      CharConvTable.Add(codePageChars[250 - startInd], "");
      CharConvTable.Add(codePageChars[251 - startInd], "i");
      CharConvTable.Add(codePageChars[252 - startInd], "");
      CharConvTable.Add(codePageChars[253 - startInd], "e");
      CharConvTable.Add(codePageChars[254 - startInd], "yu");
      CharConvTable.Add(codePageChars[255 - startInd], "ya");
    }

    /// <summary>
    /// Replaces each character found in the table and copies any other character unchanged, so
    /// plain ASCII passes through and characters mapped to "" are dropped. The buffer holds three
    /// characters per input character, the longest replacement. Its Length is set to its capacity
    /// so indexed writes are allowed. i counts what was written, and only that prefix is returned.
    /// </summary>
    static public string GetCyrillicInTranslitaration(string Str)
    {
      StringBuilder Ret = new StringBuilder(Str.Length * 3);

      Ret.Length = Ret.Capacity;
      if(CharConvTable == null)
        FillCharConversionTable();
      int i = 0, j = 0;
      for(; j < Str.Length; j++)
      {
        if(CharConvTable.ContainsKey(Str[j]))
        {
          string ReplStr = CharConvTable[Str[j]];
          for(int k = 0; k < ReplStr.Length; k++)
            Ret[i++] = ReplStr[k];
        }
        else Ret[i++] = Str[j];
      }
      return Ret.ToString(0, i);
    }

  };
}
