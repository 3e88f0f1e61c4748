/*
 * Pairs a ushort address with a name as a plain value.
 */
using ModbusCoreNS;
using DDBInterface;

namespace TerminalMonitorTool_v_05
{
    public struct RemCommand
    {
        public ushort Addr;
        public string Name;
    }    
}
