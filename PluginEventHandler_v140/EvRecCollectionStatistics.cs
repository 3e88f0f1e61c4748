/*
 * Plain data holder: one flag, one record count and two ushort addresses, with no behaviour.
 */
using System.Windows.Forms;
using DDBInterface;
using ModbusCoreNS;


namespace PluginEventHandler_v140
{
    internal class EvRecCollectionStatistics
    {
        public bool fHas_dT;
        public int RecNum;

        public ushort Addr0;
        public ushort LastRecAddr;
    }
}
