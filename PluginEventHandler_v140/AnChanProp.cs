/*
 * Plain data holder: three double fields and two ushort fields, with no methods or validation.
 */
using System.Windows.Forms;
using DDBInterface;
using ModbusCoreNS;

namespace PluginEventHandler_v140
{
    internal class AnChanProp
    {
        public double      Mod_K_Imid;
        public double      Ph_K_Imid; 
        public double      MinValToShow;
        public ushort      KtrAddr;
        public ushort      Ktr;
    }
}
