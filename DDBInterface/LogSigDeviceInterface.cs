/*
 * Holds register addresses and counts that locate a device's internal and external logic signals,
 * with attribute-name constants matching each field.
 */
using System;

namespace DDBInterface
{
  public class LogSigDeviceInterface
  {
    public const string cs_AtN_IntSigAddr0 = "IntSigAddr0";
    public const string cs_AtN_IntSigNumAddr = "IntSigNumAddr";
    public const string cs_AtN_ExtSigAddr0 = "ExtSigAddr0";
    public const string cs_AtN_ExtSigNum = "ExtSigNum";

    public UInt16 IntSigAddr0;
    public UInt16 IntSigNumAddr;
    public UInt16 ExtSigAddr0;
    public UInt16 ExtSigNum;
  };
}
