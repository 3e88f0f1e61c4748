/*
 * Holds the names of FlexLogic logic signals read from a device over Modbus and reads their
 * current on/off states. The names share one array, with internal signals first and ExtSigNum
 * external (user) signals at the end. The id methods translate array positions to device ids,
 * where user signals start at 10000. FillSynchronousSigDB must run first, since it sizes m_SigAr
 * and creates the buffers that ReadSigFromDev writes through. GetLogSigRangeVals uses the same
 * internal/external split to pick register addresses.
 */
using System;
using System.Text;

using ModbusCoreNS;
using System.ComponentModel;

namespace DDBInterface
{

  // Класс - база данных логических сигналов для FlexLogic схемы
  public class FlexLogicSigDB
  {
    private const UInt16 MAX_SIGS_PER_QUERY = 16; // максимум сигналов в постоянном запросе
    public const int SIG_SYNCH_PROGRESS_MAX = 100; // максимальный прогресс синхронизации

    public int m_UserSigNum;

    public int[] m_SigGrSizeAr, m_SigGrStartAr; // для полноразмерного задизайненного логического сигнала
    public string[] m_SigAr, m_GrAr; // имена девайсных сигналов и групп сигналов
    public EventHandler OneSigNameReadFinishedHandler;

    public const int USER_SIG0_INDEX = 10000;
    /// <summary>
    /// With 120 names and 20 user signals the first 100 are device signals, so index 99 stays 99
    /// and index 105 becomes 10005; GetSigArIndex turns 10005 back into 105.
    /// </summary>
    public UInt16 GetSigUserId(int SigIndex)
    {
      int DevSigNum = m_SigAr.Length - m_UserSigNum;
      if(SigIndex < DevSigNum)
        return (UInt16)SigIndex;
      else
        return (UInt16)(SigIndex - DevSigNum + USER_SIG0_INDEX); // -> 10000, ...
    }

    public UInt16 GetSigArIndex(int SigUserId)
    {
      int DevSigNum = m_SigAr.Length - m_UserSigNum;
      if(SigUserId < USER_SIG0_INDEX)
        return (UInt16)SigUserId;
      else
        return (UInt16)(SigUserId - USER_SIG0_INDEX + DevSigNum); // -> 10000, ...
    }

    public string GetSigName(int SigUserId)
    {
      return m_SigAr[GetSigArIndex(SigUserId)];
    }

    /// <summary>
    /// The signal names are copied, so names changed in the copy leave the original's as they
    /// were; the group arrays are shared.
    /// </summary>
    public FlexLogicSigDB Clone()
    {
      FlexLogicSigDB Copy = new FlexLogicSigDB();
      Copy.m_UserSigNum = this.m_UserSigNum;
      Copy.m_SigGrSizeAr = this.m_SigGrSizeAr;
      Copy.m_SigGrStartAr = this.m_SigGrStartAr;
      Copy.m_SigAr = (string[])this.m_SigAr.Clone();
      Copy.m_GrAr = this.m_GrAr;
      return Copy;
    }

    public const int SIG_CHAR_LEN = 16;
    /// <summary>
    /// Scratch buffers shared by every ReadSigFromDev call; FillSynchronousSigDB creates them
    /// before the first read.
    /// </summary>
    private StringBuilder NameStr;
    private Char[] NameAr;
    /// <summary>
    /// Reads one name block at SigDescrAddr, decodes it and stores it at SigIndex. It then reports
    /// progress and raises OneSigNameReadFinishedHandler once. Progress is the share of the whole
    /// array for a full read, e.g. index 60 of 120 gives 50. For an external-only read it is
    /// measured inside the external block, e.g. index 110 with 20 user signals starting at 100
    /// gives 50.
    /// </summary>
    private void ReadSigFromDev(
      bool fReadExtOnly,
      UInt16 SigIndex, UInt16 SigDescrAddr, System.Text.Decoder dec,
      ModbusCore MbusCore, byte DevAddr, BackgroundWorker BackgrWorker_ForReportingProgress)
    {
      byte[] NameBytes = MbusCore.ReadDataFragment(DevAddr, SigDescrAddr, SIG_CHAR_LEN);

      // A reply longer than the buffers grows both to the reply length before decoding.
      if(NameBytes.Length > NameStr.Capacity)
      {
        NameStr.Capacity = NameBytes.Length;
        NameAr = new Char[NameStr.Capacity];
      }
      dec.GetChars(NameBytes, 0, NameBytes.Length, NameAr, 0);
      for(int i = 0; i < NameBytes.Length; i++)
        NameStr[i] = NameAr[i];

      m_SigAr[SigIndex] = NameStr.ToString(0, NameBytes.Length);
      if(BackgrWorker_ForReportingProgress != null)
      {
        int PercentComplete;
        if(!fReadExtOnly)
          PercentComplete = SIG_SYNCH_PROGRESS_MAX * SigIndex / m_SigAr.Length;

          // если считывание внешних сигналов, считывать начинаем со SigIndex == m_SigAr.Length - m_UserSigNum
        else
        {
          int UserSigFirstInd = m_SigAr.Length - m_UserSigNum;
          PercentComplete = SIG_SYNCH_PROGRESS_MAX * (SigIndex - UserSigFirstInd) / m_UserSigNum;
        }

        BackgrWorker_ForReportingProgress.ReportProgress(PercentComplete);
      }

      if(OneSigNameReadFinishedHandler != null)
        OneSigNameReadFinishedHandler(this, null);
    }

    /// <summary>
    /// Reads the internal signal count first, then the names. With fReadExtOnly set, m_SigAr is not
    /// reallocated, and only external names are reread into the existing array at InternalSigNum +
    /// i. The device count must therefore match the array from an earlier full read. Any failure
    /// closes the port and is rethrown as DeviceCommunicationException carrying the original text.
    /// </summary>
    public void FillSynchronousSigDB(
      bool fReadExtOnly, // флаг считывания только имен внешних сигналов
      LogSigDeviceInterface LogSigDevI, ModbusCore MbusCore, byte DevAddr, BackgroundWorker BackgrWorker_ForReportingProgress)
    {
      // 1. узнать сколько Flex-сигналов внутри устройства
      UInt16 InternalSigNum;
      byte[] r_Data = MbusCore.ReadHoldingRegisters(DevAddr, LogSigDevI.IntSigNumAddr, 1, ModbusCore.ModbusFuncCode.ReadHoldingRegisters);
      if(r_Data == null)
      {
        MbusCore.PortClose();
        throw new DeviceCommunicationException("ошибка чтения данных из устройства");
      }
      InternalSigNum = ModbusCore.BufferToUInt16(r_Data);

      // 2. Последовательная адресация имен сигналов для всех сигналов внутри и извне, а имена наружных сигналов переместить в конец ?
      Encoding enc;
      System.Text.Decoder dec;
      try
      {
        enc = System.Text.Encoding.GetEncoding(1251);
        dec = enc.GetDecoder();

        NameStr = new StringBuilder(64); // реальное имя 16, надо 8
        // Setting Length lets ReadSigFromDev write characters by index.
        NameStr.Length = NameStr.Capacity - 1;
        NameAr = new Char[NameStr.Capacity];

        // 2.1 определить общие габариты массива имен
        m_UserSigNum = LogSigDevI.ExtSigNum;

        // При чтении только имен внешних (пользовательских) логических сигналов с ЦПУ IED-устройства
        if(fReadExtOnly == false)
        {
          m_SigAr = new string[InternalSigNum + m_UserSigNum];

          // 3. загрузить списки имен сигналов
          for(int i = 0; i < InternalSigNum; i++)
            ReadSigFromDev(
              fReadExtOnly, (UInt16)i, (UInt16)(LogSigDevI.IntSigAddr0 + i),
              dec, MbusCore, DevAddr, BackgrWorker_ForReportingProgress);
        }

        // 3.2 ... и внешних с максимальными адресами
        for(int i = 0; i < LogSigDevI.ExtSigNum; i++)
          ReadSigFromDev(
            fReadExtOnly, (UInt16)(InternalSigNum + i), (UInt16)(LogSigDevI.ExtSigAddr0 + i),
            dec, MbusCore, DevAddr, BackgrWorker_ForReportingProgress);
      }
      catch(Exception ex)
      {
        MbusCore.PortClose();
        throw new DeviceCommunicationException("Не удалось прочитать список логических сигналов. " + ex.ToString());
      }
    }

    /// <summary>
    /// Opens the port, then reads SigNum values from array index Index0 in batches of at most
    /// MAX_SIGS_PER_QUERY registers; any nonzero register gives true. A batch never crosses from
    /// internal to external signals, since they have separate base addresses. With the boundary at
    /// 100, Index0 95 and SigNum 10, one read takes 5 registers at IntSigAddr0 + 95 and the next
    /// takes 5 at ExtSigAddr0.
    /// </summary>
    public bool[] GetLogSigRangeVals(
      LogSigDeviceInterface LogSigDevI,
      ModbusCore MbusCore, byte DevAddr,
      int Index0,
      int SigNum)
    {
      if(!MbusCore.PortOpen())
        throw new DeviceCommunicationException("невозможно инициализировать связь");

      bool[] SigVal = new bool[SigNum];

      int SigRdCount = 0, ExtSigOffsetInArray;
      int i0 = Index0;
      int RdSigNum = MAX_SIGS_PER_QUERY;

      ExtSigOffsetInArray = m_SigAr.Length - m_UserSigNum;
      while(SigRdCount < SigNum)
      {
        if(SigNum - SigRdCount < MAX_SIGS_PER_QUERY)
          RdSigNum = SigNum - SigRdCount;
        // сигналы разбиты на внутренний и внешний участок адресов:
        if((i0 < ExtSigOffsetInArray) && (i0 + RdSigNum > ExtSigOffsetInArray))
          RdSigNum = ExtSigOffsetInArray - i0;

        UInt16[] ur_Data;
        UInt16 SigAddr;
        if(i0 < ExtSigOffsetInArray)
          SigAddr = (UInt16)(LogSigDevI.IntSigAddr0 + i0);
        else
          SigAddr = (UInt16)(LogSigDevI.ExtSigAddr0 + i0 - ExtSigOffsetInArray);

        ur_Data = MbusCore.ReadRegistersRange(DevAddr, SigAddr, (UInt16)RdSigNum);
        if(ur_Data == null)
          throw new DeviceCommunicationException("не удалось прочитать значения сигналов по адресу 0x" + SigAddr.ToString("x"));
        for(int i = 0; i < RdSigNum; i++)
          if(ur_Data[i] > 0)
            SigVal[SigRdCount + i] = true;
          else
            SigVal[SigRdCount + i] = false;

        SigRdCount += RdSigNum;
        i0 += RdSigNum;
        RdSigNum = MAX_SIGS_PER_QUERY;
      }

      return SigVal;
    }
  }
}
