/*
 * Shows the state of a device's discrete signals in a modal tabbed window and sends commands to
 * the device through Modbus. StartPlugin stores the Modbus link, slave address, XML property table
 * and optional caller Document. ProcessXmlData then builds the data controller and fills the
 * signal grids and the command menu from the XML; after that the first poll runs, the 250 ms timer
 * starts and the dialog opens. Each timer tick, tab change, command click and the coil dialog
 * stops the timer and takes the single-slot semaphore SigReadSem before using the link, so only
 * one exchange runs at a time. Without flex logic each poll reads all four tables; with flex logic
 * only the grid on the active tab is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using ModbusCoreNS; 
using Ut = DDBInterface.DataConversionUtils;
using DDBInterface;
using Talvania;

namespace TerminalMonitorTool_v_05
{
    /// <summary>
    /// Modal plug-in form: the constructor only builds controls, and all device-specific setup
    /// happens in StartPlugin(object[]), which is the entry point.
    /// </summary>
    public class TerminalMonitor : Form, IPlugInUserActivator
    {
        /// <summary>
        /// Name of the XML child node whose children become command items in the Действие menu;
        /// every other root child is treated as a signal table.
        /// </summary>
        public const string cs_NodeN_SingleCommands = "SingleComands";
        /// <summary>
        /// Root attribute compared with "+" to decide flex-logic mode.
        /// </summary>
        public const string cs_DevAt_wFlexLogic = "wFlexLogic";
        public const string cs_SigTAt_SignalTableName = "SignalTableName";
        /// <summary>
        /// Index0 and SigNum select the slice of the signal DB name array that a table shows in
        /// flex-logic mode.
        /// </summary>
        public const string cs_SigTAt_Index0 = "Index0";
        public const string cs_SigTAt_SigNum = "SigNum";
        /// <summary>
        /// Command-group node: in flex-logic mode it expands into ComNum submenu commands at
        /// consecutive addresses starting at Addr.
        /// </summary>
        public const string cs_NodeN_CommandGr = "CommandGr";
        public const string cs_ComAtN_ComNum = "ComNum";
        public const string cs_ComAtN_Addr = "Addr";

        /// <summary>
        /// Link and slave address received in StartPlugin and handed to the data controller; the
        /// port of this ModbusCore is closed when the form is disposed.
        /// </summary>
        ModbusCore m_ModbusCore;
        byte m_SlaveAddr;
        /// <summary>
        /// XML description of the device; its first child is the root whose attributes and child
        /// nodes drive ProcessXmlData.
        /// </summary>
        XmlNode m_XmlPropertyTable;
        /// <summary>
        /// Performs the actual exchanges: table reads by name, command execution and closing the
        /// link.
        /// </summary>
        TerminalMonitorDataInterfaceController m_TerminalMonitorInterfaceController;
        /// <summary>
        /// A System.Timers.Timer, so Elapsed arrives on a pool thread; handlers stop it before any
        /// exchange and restart it afterwards so that ticks do not overlap.
        /// </summary>
        System.Timers.Timer m_DataUpdateTimer;
        /// <summary>
        /// Output names handed to PresetCoilForm; rebuilt from the last BO_Table node processed.
        /// </summary>
        string[] m_BO_Table;
        /// <summary>
        /// Caller's document; only its m_LogSigDB is used, and it stays null when StartPlugin gets
        /// three parameters.
        /// </summary>
        Document m_CallerDoc;
 
        /// <summary>
        /// Signal DB from the caller's Document; in flex-logic mode it is filled from the device,
        /// and its m_SigAr supplies every grid row and group command name.
        /// </summary>
        FlexLogicSigDB m_SynchSigDB;
        LogSigDeviceInterface m_LogSigDevI; // из-за условия получения имен команд при создании DB сигналов логики
        /// <summary>
        /// Set once in ProcessXmlData. It decides how grids are filled, whether all tables or only
        /// the active one are polled, and whether the coil menu is enabled.
        /// </summary>
        bool fWithFlexLog;
        /// <summary>
        /// Created with count 1 and maximum 1, so it acts as a lock around each exchange with the
        /// device, including the one inside PresetCoilForm.
        /// </summary>
        Semaphore SigReadSem;
        /// <summary>
        /// Passed as the exitContext argument of every WaitOne here; set once in
        /// InitTerminalMonitor.
        /// </summary>
        bool fExitSynchDomain;

        // отображение
        SignalGrid m_SignalGridLEDs;
        SignalGrid m_SignalGridBIs;
        SignalGrid m_SignalGridBOs;
        SignalGrid m_SignalGridPSs;
        SignalGrid m_SignalGridAll;
        /// <summary>
        /// Grid whose table is polled in flex-logic mode; set by tab selection, and set to the LED
        /// grid before the first poll.
        /// </summary>
        SignalGrid ActiveSignalGrid;
        List<string> m_SignalLEDsList; // нужны для сопоставления отдного сигнала в нескольких гридах -
        List<string> m_SignalBIsList;  // список должен содержать имя сигнала в "степ 0" (при опросе
        List<string> m_SignalBOsList;  // "степ 9" все сигнала идут подряд без "затыков")
        List<string> m_SignalPSsList;  // список состоит из строк "empty_bit" и имен сигналов synchDB
        /// <summary>
        /// Row names of the extra all-signals grid; filled only from an ALL_Table node in
        /// flex-logic mode.
        /// </summary>
        List<string> m_SignalAllList;

        private TabPage m_TabPageAllSig;
        private TabControl m_TabControl;
        private TabPage m_TabPageLEDs;
        private TabPage m_TabPageBinaryInputs;
        private TabPage m_TabPageBinaryOutputs;
        private MenuStrip menuStrip;
        private ToolStripMenuItem ActionToolStripMenuItem;
        private ToolStripMenuItem ActionSetCoilOnOff;
        private TabPage m_TabPageFuncState;

        /// <summary>
        /// Must run after StartPlugin has stored the link, address, XML and signal DB, and before
        /// any poll, because it creates the controller that every later exchange uses. Steps:
        /// decide the mode, build and wire the controller, let it parse the XML, then walk the
        /// root's children into grids and commands.
        /// </summary>
        private void ProcessXmlData()
        {
            List<ushort> CommenAddrList = new List<ushort>();
            List<RemCommand> remCommandList = new List<RemCommand>();

            // первым делом - проверка наличия программной логики
            fWithFlexLog = Ut.CheckIfAttribExistAndCheckIfEqualToValue(
                m_XmlPropertyTable.FirstChild,
                cs_DevAt_wFlexLogic, "+");
            // Created before the flex-logic branch so that the signal DB and device interface can
            // be attached to it.
            m_TerminalMonitorInterfaceController = 
                new TerminalMonitorDataInterfaceController(
                m_ModbusCore, m_SlaveAddr, fWithFlexLog);

            if (fWithFlexLog)
            {
                // Single coil switching is offered only without flex logic.
                ActionSetCoilOnOff.Enabled = false;
                // для флекслогика нужен синхрон и DB сигналов
                m_LogSigDevI = new LogSigDeviceInterface();
                // The four root attributes are required in flex-logic mode; each is parsed with
                // ParseInt32_Allow0x and cast to ushort.
                m_LogSigDevI.IntSigNumAddr = (ushort)Ut.ParseInt32_Allow0x(
                    m_XmlPropertyTable.FirstChild.Attributes["IntSigNumAddr"].Value);
                m_LogSigDevI.IntSigAddr0 = (ushort)Ut.ParseInt32_Allow0x(
                    m_XmlPropertyTable.FirstChild.Attributes["IntSigAddr0"].Value);
                m_LogSigDevI.ExtSigNum = (ushort)Ut.ParseInt32_Allow0x(
                    m_XmlPropertyTable.FirstChild.Attributes["ExtSigNum"].Value);
                m_LogSigDevI.ExtSigAddr0 = (ushort)Ut.ParseInt32_Allow0x(
                    m_XmlPropertyTable.FirstChild.Attributes["ExtSigAddr0"].Value);
                
                // The signal DB is read from the device, so the port has to be open first; the
                // exception leaves StartPlugin before the dialog is shown.
                if (!m_ModbusCore.PortOpen())
                    throw new DeviceCommunicationException("невозможно инициализировать связь");

                // Fills the signal name array that the table slices and group commands index into,
                // so it must finish before the node loop below.
                m_SynchSigDB.FillSynchronousSigDB(true, m_LogSigDevI, m_ModbusCore,
                                                         m_SlaveAddr, (BackgroundWorker)null);
                m_TerminalMonitorInterfaceController.m_LogSigDB = m_SynchSigDB;
                m_TerminalMonitorInterfaceController.m_LogSigDevI = m_LogSigDevI;

            }

            // The controller parses the XML after the signal DB is attached, so in flex-logic mode
            // it already has it.
            m_TerminalMonitorInterfaceController.ProcessXMLTable(m_XmlPropertyTable);

            // распознавание узлов
            for (int j = 0; j < m_XmlPropertyTable.FirstChild.ChildNodes.Count; j++)
            {
                // Every non-comment child of the root is either the command node or a signal
                // table.
                XmlNode node = m_XmlPropertyTable.FirstChild.ChildNodes[j];
                if (Ut.IsCommentNode(node)) continue;

                // Any node not named SingleComands goes to ProcessGridSignals; without flex logic
                // it must also carry a RegisterAddres attribute, parsed as a decimal ushort.
                if (node.Name != cs_NodeN_SingleCommands)
                {
                    ProcessGridSignals(node);
                    if (!fWithFlexLog)
                        CommenAddrList.Add(ushort.Parse(node.Attributes["RegisterAddres"].Value));
                }
                else
                {
                    // обработка команд
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        if (Ut.IsCommentNode((node.ChildNodes[i])))
                        {
                            continue;
                        }
                        // Each command child needs a Name attribute; it becomes both the menu name
                        // and the menu text.
                        ToolStripMenuItem item = new ToolStripMenuItem();
                        item.Name = node.ChildNodes[i].Attributes["Name"].Value;
                        item.Text = node.ChildNodes[i].Attributes["Name"].Value;

                        // Example: with m_SigAr holding 100 names, ComNum 4 and Addr 0x200, the
                        // submenu items take names m_SigAr[96] to m_SigAr[99] and addresses 0x200
                        // to 0x203. The parent item itself gets no Click handler.
                        if (fWithFlexLog && node.ChildNodes[i].Name == cs_NodeN_CommandGr)
                        {
                            int ComNum = int.Parse(node.ChildNodes[i].Attributes[cs_ComAtN_ComNum].Value);
                            ushort Addr = (ushort)Ut.ParseInt32_Allow0x(node.ChildNodes[i].Attributes[cs_ComAtN_Addr].Value);
                            for (ushort j2 = 0; j2 < ComNum; j2++)
                            {
                                ToolStripMenuItem item1 = new ToolStripMenuItem();
                                item1.Text = m_SynchSigDB.m_SigAr[m_SynchSigDB.m_SigAr.Length - ComNum + j2];
                                item1.Name = item1.Text;
                                item1.Click += new EventHandler(_item_Click);
                                item.DropDownItems.Add(item1);
                                RemCommand rmCom = new RemCommand();
                                rmCom.Name = item1.Name;
                                rmCom.Addr = (ushort)(Addr + j2);
                                remCommandList.Add(rmCom);
                            }
                            ActionToolStripMenuItem.DropDownItems.Add(item);
                        }
                        else
                        {
                            // Any other command child, including CommandGr without flex logic,
                            // becomes one clickable item sent to its own Addr.
                            ActionToolStripMenuItem.DropDownItems.Add(item);
                            item.Click += new EventHandler(_item_Click);
                            // _item_Click passes the menu text to ExecuteComand, and the
                            // RemCommand name is set to that same text here and in the group
                            // branch.
                            RemCommand rmCom = new RemCommand();
                            rmCom.Name = item.Name;
                            rmCom.Addr = (ushort)Ut.ParseInt32_Allow0x(node.ChildNodes[i].Attributes[cs_ComAtN_Addr].Value);
                            remCommandList.Add(rmCom);
                         }
                    }
                }
            }

            // The controller's command list is replaced with the list built here.
            m_TerminalMonitorInterfaceController.m_ComList = remCommandList;
        }

        /// <summary>
        /// Fills one grid and its parallel name list from a table node. Nodes not named LED_Table,
        /// BI_Table, BO_Table, PS_Table or, in flex-logic mode, ALL_Table are ignored. Without flex
        /// logic each child's Name attribute becomes a row. With flex logic a slice of the signal
        /// DB names is used, and the table name and length are appended to the controller's two
        /// lists, which stay paired by position.
        /// </summary>
        private void ProcessGridSignals(XmlNode SignalNode)
        {
            if (!fWithFlexLog)
            {
                // Rows and list entries are added in the same order so that one state bit index
                // maps onto both.
                if (SignalNode.Name == "LED_Table")
                {
                    m_SignalGridLEDs.SignalTableName = SignalNode.Attributes[cs_SigTAt_SignalTableName].Value;
                    for (int i = 0; i < SignalNode.ChildNodes.Count; i++)
                    {
                        m_SignalGridLEDs.AddSignalGridRow(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                        m_SignalLEDsList.Add(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                      }
                }
                if (SignalNode.Name == "BI_Table")
                {
                    m_SignalGridBIs.SignalTableName = SignalNode.Attributes[cs_SigTAt_SignalTableName].Value;
                    for (int i = 0; i < SignalNode.ChildNodes.Count; i++)
                    {
                        m_SignalGridBIs.AddSignalGridRow(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                        m_SignalBIsList.Add(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                    }
                }
                if (SignalNode.Name == "BO_Table")
                {
                    m_SignalGridBOs.SignalTableName = SignalNode.Attributes[cs_SigTAt_SignalTableName].Value;
                    // m_BO_Table is sized to the child count, with one output name per child.
                    m_BO_Table = new string[SignalNode.ChildNodes.Count];
                    for (int i = 0; i < SignalNode.ChildNodes.Count; i++)
                    {
                        m_SignalGridBOs.AddSignalGridRow(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                        m_BO_Table[i] = SignalNode.ChildNodes[i].Attributes["Name"].Value;
                        m_SignalBOsList.Add(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                    }
                }
                if (SignalNode.Name == "PS_Table")
                {
                    m_SignalGridPSs.SignalTableName = SignalNode.Attributes[cs_SigTAt_SignalTableName].Value;
                    for (int i = 0; i < SignalNode.ChildNodes.Count; i++)
                    {
                        m_SignalGridPSs.AddSignalGridRow(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                        m_SignalPSsList.Add(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                    }
                }
            }
            else
            {
                if (SignalNode.Name == "LED_Table")
                {
                    // Example: Index0 10 and SigNum 8 give rows m_SigAr[10] to m_SigAr[17]; Index0
                    // plus SigNum must not exceed the array length.
                    int Index0 = Ut.ParseInt32_Allow0x(SignalNode.Attributes[cs_SigTAt_Index0].Value);
                    int SigNum = Ut.ParseInt32_Allow0x(SignalNode.Attributes[cs_SigTAt_SigNum].Value);

                    m_SignalGridLEDs.SignalTableName = SignalNode.Attributes[cs_SigTAt_SignalTableName].Value;
                    m_TerminalMonitorInterfaceController.m_SignalTableLengthList.Add(SigNum);
                    m_TerminalMonitorInterfaceController.m_SignalTableList.Add(
                        SignalNode.Attributes[cs_SigTAt_SignalTableName].Value);

                    for (int i = 0; i < SigNum; i++)
                    {
                        m_SignalGridLEDs.AddSignalGridRow(m_SynchSigDB.m_SigAr[Index0 + i]);
                        m_SignalLEDsList.Add(m_SynchSigDB.m_SigAr[Index0 + i]);
                    }
                }
                if (SignalNode.Name == "BI_Table")
                {
                    int Index0 = Ut.ParseInt32_Allow0x(SignalNode.Attributes[cs_SigTAt_Index0].Value);
                    int SigNum = Ut.ParseInt32_Allow0x(SignalNode.Attributes[cs_SigTAt_SigNum].Value);
                   
               
                    m_SignalGridBIs.SignalTableName = SignalNode.Attributes[cs_SigTAt_SignalTableName].Value;
                    m_TerminalMonitorInterfaceController.m_SignalTableLengthList.Add(SigNum);
                    m_TerminalMonitorInterfaceController.m_SignalTableList.Add(
                        SignalNode.Attributes[cs_SigTAt_SignalTableName].Value);

                    for (int i = 0; i < SigNum; i++)
                    {
                        m_SignalGridBIs.AddSignalGridRow(m_SynchSigDB.m_SigAr[Index0 + i]);
                        m_SignalBIsList.Add(m_SynchSigDB.m_SigAr[Index0 + i]);
                    }
                }
                if (SignalNode.Name == "BO_Table")
                {
                    int Index0 = Ut.ParseInt32_Allow0x(SignalNode.Attributes[cs_SigTAt_Index0].Value);
                    int SigNum = Ut.ParseInt32_Allow0x(SignalNode.Attributes[cs_SigTAt_SigNum].Value);

                    m_SignalGridBOs.SignalTableName = SignalNode.Attributes[cs_SigTAt_SignalTableName].Value;
                    m_TerminalMonitorInterfaceController.m_SignalTableLengthList.Add(SigNum);
                    m_TerminalMonitorInterfaceController.m_SignalTableList.Add(
                        SignalNode.Attributes[cs_SigTAt_SignalTableName].Value);
                    m_BO_Table = new string[SigNum];

                    for (int i = 0; i < SigNum; i++)
                    {
                        m_SignalGridBOs.AddSignalGridRow(m_SynchSigDB.m_SigAr[Index0 + i]);
                        m_BO_Table[i] = m_SynchSigDB.m_SigAr[Index0 + i];
                        m_SignalBOsList.Add(m_SynchSigDB.m_SigAr[Index0 + i]);
                    }
                }
                if (SignalNode.Name == "PS_Table")
                {
                    int Index0 = Ut.ParseInt32_Allow0x(SignalNode.Attributes[cs_SigTAt_Index0].Value);
                    int SigNum = Ut.ParseInt32_Allow0x(SignalNode.Attributes[cs_SigTAt_SigNum].Value);

                    m_SignalGridPSs.SignalTableName = SignalNode.Attributes[cs_SigTAt_SignalTableName].Value;
                    m_TerminalMonitorInterfaceController.m_SignalTableLengthList.Add(SigNum);
                    m_TerminalMonitorInterfaceController.m_SignalTableList.Add(
                        SignalNode.Attributes[cs_SigTAt_SignalTableName].Value);

                    for (int i = 0; i < SigNum; i++)
                    {
                        m_SignalGridPSs.AddSignalGridRow(m_SynchSigDB.m_SigAr[Index0 + i]);
                        m_SignalPSsList.Add(m_SynchSigDB.m_SigAr[Index0 + i]);
                    }
                }
                if (SignalNode.Name == "ALL_Table")
                {
                    int Index0 = Ut.ParseInt32_Allow0x(SignalNode.Attributes[cs_SigTAt_Index0].Value);
                    // The all-signals table runs from Index0 to the end of the array; for example,
                    // 120 names with Index0 20 give 100 rows.
                    int SigNum = m_SynchSigDB.m_SigAr.Length - Index0;


                    m_SignalGridAll.SignalTableName = SignalNode.Attributes[cs_SigTAt_SignalTableName].Value;
                    m_TerminalMonitorInterfaceController.m_SignalTableLengthList.Add(SigNum);
                    m_TerminalMonitorInterfaceController.m_SignalTableList.Add(
                        SignalNode.Attributes[cs_SigTAt_SignalTableName].Value);

                    for (int i = 0; i < SigNum; i++)
                    {
                        m_SignalGridAll.AddSignalGridRow(m_SynchSigDB.m_SigAr[Index0 + i]);
                        m_SignalAllList.Add(m_SynchSigDB.m_SigAr[Index0 + i]);
                    }
                    // The fifth tab is created only here and added after the four designer tabs,
                    // so it gets SelectedIndex 4, which SelectedSignalTabChanged maps to the
                    // all-signals grid.
                    m_TabPageAllSig = new System.Windows.Forms.TabPage();
                    m_TabControl.Controls.Add(m_TabPageAllSig);
                    m_TabPageAllSig.Location = new System.Drawing.Point(4, 22);
                    m_TabPageAllSig.Name = "m_TabPageFuncState";
                    m_TabPageAllSig.Padding = new System.Windows.Forms.Padding(3);
                    m_TabPageAllSig.Size = new System.Drawing.Size(402, 484);
                    m_TabPageAllSig.TabIndex = 4;
                    m_TabPageAllSig.Text = m_SignalGridAll.SignalTableName;
                    m_TabPageAllSig.UseVisualStyleBackColor = true;

                    // Header widths are measured in the tab control font and include the new tab,
                    // plus each page's horizontal margins and 10 extra pixels.
                    int TabPageWidth = 0;
                    System.Drawing.Graphics graph = m_TabControl.CreateGraphics();
                    for (int i = 0; i < m_TabControl.Controls.Count; i++)
                    {
                        TabPage Page = (TabPage)m_TabControl.Controls[i];
                        TabPageWidth += (int)graph.MeasureString(Page.Text, m_TabControl.Font).Width
                                         + Page.Margin.Left + Page.Margin.Right;
                    }
                    graph.Dispose();
                    TabPageWidth += 10;

                    // The window is widened to the total width of the tab headers only when that
                    // width exceeds the tab control width. Otherwise the current size is kept.
                    if (TabPageWidth > m_TabControl.Width)
                        ClientSize = new Size (TabPageWidth, ClientSize.Height);

                    // The grid was already docked to fill in InitTerminalMonitor and is placed
                    // only after the window size is settled.
                    m_TabPageAllSig.Controls.Add(m_SignalGridAll);
                }
            }     

        }

        /// <summary>
        /// Runs from the constructor after InitializeComponent, because it adds grids into the
        /// designer tab pages. The all-signals grid is created here but is placed on a tab only by
        /// ProcessGridSignals, and the timer is created stopped until StartPlugin.
        /// </summary>
        private void InitTerminalMonitor()
        {
            m_SignalLEDsList = new List<string> (32);
            m_SignalBIsList = new List<string> (32);
            m_SignalBOsList = new List<string> (32);
            m_SignalPSsList = new List<string> (32);
            m_SignalAllList = new List<string>(128);

            
            m_SignalGridLEDs = new SignalGrid();
            m_SignalGridBIs = new SignalGrid();
            m_SignalGridBOs = new SignalGrid();
            m_SignalGridPSs = new SignalGrid();
            m_SignalGridAll = new SignalGrid();


            m_SignalGridLEDs.Dock = DockStyle.Fill;
            m_SignalGridBIs.Dock = DockStyle.Fill;
            m_SignalGridBOs.Dock = DockStyle.Fill;
            m_SignalGridPSs.Dock = DockStyle.Fill;
            m_SignalGridAll.Dock = DockStyle.Fill;

            m_TabPageLEDs.Controls.Add(m_SignalGridLEDs);
            m_TabPageBinaryInputs.Controls.Add(m_SignalGridBIs);
            m_TabPageBinaryOutputs.Controls.Add(m_SignalGridBOs);
            m_TabPageFuncState.Controls.Add(m_SignalGridPSs);

            // 250 ms between polls; each handler stops the timer first, so this is the gap after a
            // poll ends rather than a fixed rate.
            m_DataUpdateTimer = new System.Timers.Timer(250.0);
            m_DataUpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_DataUpdateTimer_Elapsed);

            SigReadSem = new Semaphore(1, 1);
            fExitSynchDomain = true;

            // Disposed fires only when the form is disposed; a form shown with ShowDialog is not
            // disposed by closing it.
            Disposed += new EventHandler(TerminalMonitor_Disposed);
        }

        /// <summary>
        /// fComAvailable is true when the caller holds SigReadSem (StartPlugin passes true before
        /// the timer runs); it is passed straight to each GetSignalTable call.
        /// </summary>
        private void SendInquiry(Boolean fComAvailable)
        {
            if (!fWithFlexLog)
            {
                // Without flex logic all four tables are read on every call, whatever tab is
                // shown.
                bool[] LED_Table = m_TerminalMonitorInterfaceController.GetSignalTable(
                    m_SignalGridLEDs.SignalTableName, fComAvailable);
                bool[] BI_Table = m_TerminalMonitorInterfaceController.GetSignalTable(
                    m_SignalGridBIs.SignalTableName, fComAvailable);
                bool[] BO_Table = m_TerminalMonitorInterfaceController.GetSignalTable(
                    m_SignalGridBOs.SignalTableName, fComAvailable);
                bool[] PS_Table = m_TerminalMonitorInterfaceController.GetSignalTable(
                    m_SignalGridPSs.SignalTableName, fComAvailable);    

                SetSignalStates(m_SignalGridLEDs, LED_Table, m_SignalLEDsList);
                SetSignalStates(m_SignalGridBIs, BI_Table, m_SignalBIsList);
                SetSignalStates(m_SignalGridBOs, BO_Table, m_SignalBOsList);
                SetSignalStates(m_SignalGridPSs, PS_Table, m_SignalPSsList);
             }
            else
            {
                // The LED list is the default; the grid comparisons below swap in the list that
                // matches ActiveSignalGrid.
                List<string> p_SignalList = m_SignalLEDsList;

                bool [] SignalTable = m_TerminalMonitorInterfaceController.GetSignalTable(
                    ActiveSignalGrid.SignalTableName, fComAvailable);

                if (ActiveSignalGrid == m_SignalGridBIs) p_SignalList = m_SignalBIsList;
                if (ActiveSignalGrid == m_SignalGridBOs) p_SignalList = m_SignalBOsList;
                if (ActiveSignalGrid == m_SignalGridPSs) p_SignalList = m_SignalPSsList;
                if (ActiveSignalGrid == m_SignalGridAll) p_SignalList = m_SignalAllList;
 
                SetSignalStates(ActiveSignalGrid, SignalTable, p_SignalList);
            }
        }

        /// <summary>
        /// Treats element 0 as a validity flag: when it is true, element i sets row i - 1; when it
        /// is false, every row is set to unknown. SignalStates needs at least one element.
        /// </summary>
        private void SetSignalStates(SignalGrid SignalGrd, bool[] SignalStates)
        {
            if (SignalStates[0]) 
            {    
                for (int i = 1; i < SignalStates.Length; i++)
                {
                    SignalGrd.SetSignalStatus(i - 1, SignalStates[i]);
                }
            }
            else SignalGrd.SetAllSignalsToUnknownState();
        }

        /// <summary>
        /// Same validity rule, but rows are skipped for empty_bit entries: k counts those seen so
        /// far, and the row index is i - 1 - k. Example: states {true, a, b, c} with list {X,
        /// empty_bit, Y} set row 0 to a, skip b and set row 1 to c. SignalList needs at least
        /// SignalStates.Length - 1 entries.
        /// </summary>
        private void SetSignalStates(SignalGrid SignalGrd, bool[] SignalStates, List<string> SignalList)
        {

            if (SignalStates[0])
            {
                int k = 0;
                for (int i = 1; i < SignalStates.Length; i++)
                {
                    if (SignalList[i - 1] != "empty_bit") SignalGrd.SetSignalStatus(i - 1 - k, SignalStates[i]);
                    else k += 1;
                }
            }
            else SignalGrd.SetAllSignalsToUnknownState();
        }

        /// <summary>
        /// InitializeComponent must come first, because InitTerminalMonitor places grids into the
        /// tab pages it creates.
        /// </summary>
        public TerminalMonitor()
        {
            InitializeComponent();
            InitTerminalMonitor();
        }

        #region IPlugInUserActivator Members

        /// <summary>
        /// parameters: [0] ModbusCore, [1] slave address boxed as a byte (a boxed int fails the
        /// unboxing cast), [2] XmlNode property table, and optional [3] Document whose m_LogSigDB
        /// serves as the signal DB, which flex-logic XML needs. Returns only after the modal dialog
        /// closes.
        /// </summary>
        public void StartPlugin(object[] parameters)
        {
            m_ModbusCore = (ModbusCore)parameters[0];
            m_SlaveAddr = (byte)parameters[1];
            m_XmlPropertyTable = (XmlNode)parameters[2];

            if (parameters.Length > 3)
            {
                m_CallerDoc = (Document)parameters[3];
                m_SynchSigDB = m_CallerDoc.m_LogSigDB;
            }
            else
            {
                m_CallerDoc = null;
                m_SynchSigDB = null;
            }

            ProcessXmlData();

            // The flex-logic branch of SendInquiry reads ActiveSignalGrid, so it is set before the
            // first poll, which runs without SigReadSem because no timer is running yet.
            ActiveSignalGrid = m_SignalGridLEDs;
            SendInquiry(true);

            // The timer starts before ShowDialog blocks, so polling begins as soon as the window
            // opens.
            m_DataUpdateTimer.Start();
            ShowDialog();
        }

        public void StartPlugin()
        {
            // The parameterless activation always throws; only the overload taking parameters sets
            // the form up.
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        private void TerminalMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_DataUpdateTimer.Stop();
            // The wait gives an in-progress poll up to a second to finish before the link is
            // closed. The result is not checked, so closing goes ahead regardless. The poll
            // restarts the timer when it ends, so it is stopped again.
            SigReadSem.WaitOne(1000);
            m_DataUpdateTimer.Stop();
            // CommClose shuts the controller's link; the Modbus port itself is closed later by the
            // Disposed handler.
            m_TerminalMonitorInterfaceController.CommClose();
        }

        /// <summary>
        /// Polls once per tick. The timer is stopped first because a System.Timers.Timer keeps
        /// raising Elapsed while a handler runs. If SigReadSem is not free within 500 ms, the poll
        /// still runs with false. An exception skips the restart, so after the message box polling
        /// stays stopped until a tab change, a command or the coil dialog starts the timer again.
        /// </summary>
        private void m_DataUpdateTimer_Elapsed(object sender, EventArgs e)
        {
            bool IsComAvailable = false;

            try
            {
                m_DataUpdateTimer.Stop();
                IsComAvailable = SigReadSem.WaitOne(500, fExitSynchDomain);
                SendInquiry(IsComAvailable);
                m_DataUpdateTimer.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (IsComAvailable) SigReadSem.Release();
        }

        // для в/выкл. сигналов
        void _item_Click(object sender, EventArgs e)
        {

            // fComInitState stays true, meaning failure, unless the semaphore was taken and
            // ExecuteComand returned true, so a busy link and a rejected command give the same
            // message.
            bool IsComAvailable = false;
            bool fComInitState = true;

            // Stopping the timer keeps polls from interleaving with the command; the timer is
            // restarted at the end whatever the outcome.
            m_DataUpdateTimer.Stop();
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            IsComAvailable = SigReadSem.WaitOne(500, fExitSynchDomain);

            if (IsComAvailable)
                if (m_TerminalMonitorInterfaceController.ExecuteComand(item.Text))
                    fComInitState = false;

            if (fComInitState)
                MessageBox.Show("не удалось выполнить команду " + item.Text, "ошибка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

            if (IsComAvailable) SigReadSem.Release();

            m_DataUpdateTimer.Start();   
        }

        private void ActionSetCoilOnOff_Click(object sender, EventArgs e)
        {
            // Polling pauses while the modal coil dialog is open; the dialog gets the same
            // semaphore and exitContext flag, so its writes are serialised with the polls.
            // m_BO_Table supplies the output names.
            m_DataUpdateTimer.Stop();
            PresetCoilForm presetCoilForm = new PresetCoilForm(m_BO_Table,
                m_TerminalMonitorInterfaceController, SigReadSem, fExitSynchDomain);
            presetCoilForm.ShowDialog();
            m_DataUpdateTimer.Start();
        }


        /// <summary>
        /// При закрытии формы отключается последовательный порт
        /// </summary>
        private void TerminalMonitor_Disposed(object sender, EventArgs e)
        {
            // This is the ModbusCore passed in StartPlugin, so the caller's port is closed as
            // well.
            m_ModbusCore.PortClose();
        }


        /// <summary>
        /// Tab indices follow the order the pages were added: 0 LEDs, 1 inputs, 2 outputs, 3 the
        /// m_TabPageFuncState grid, and 4 the tab created for ALL_Table; anything else falls back
        /// to the LED grid. The newly shown tab is polled at once, with the semaphore if it was
        /// free within 500 ms.
        /// </summary>
        private void SelectedSignalTabChanged(object sender, EventArgs e)
        {
            Boolean IsComAvailable = false;
        

            m_DataUpdateTimer.Stop();
            IsComAvailable = SigReadSem.WaitOne(500, fExitSynchDomain);
            int p_SelectedIndex = m_TabControl.SelectedIndex;

            ActiveSignalGrid = m_SignalGridLEDs;
            if (p_SelectedIndex == 1) ActiveSignalGrid = m_SignalGridBIs;
            if (p_SelectedIndex == 2) ActiveSignalGrid = m_SignalGridBOs;
            if (p_SelectedIndex == 3) ActiveSignalGrid = m_SignalGridPSs;
            if (p_SelectedIndex == 4) ActiveSignalGrid = m_SignalGridAll;


            SendInquiry(IsComAvailable);
            if (IsComAvailable) SigReadSem.Release();
           
            m_DataUpdateTimer.Start();
        }

        #region -------------Designer generated stuff-------------

        /// <summary>
        /// Designer layout. The order of the Controls.Add calls on m_TabControl fixes the tab
        /// indices used by SelectedSignalTabChanged, and the FormClosing and SelectedIndexChanged
        /// handlers are hooked here.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_TabControl = new System.Windows.Forms.TabControl();
            this.m_TabPageLEDs = new System.Windows.Forms.TabPage();
            this.m_TabPageBinaryInputs = new System.Windows.Forms.TabPage();
            this.m_TabPageBinaryOutputs = new System.Windows.Forms.TabPage();
            this.m_TabPageFuncState = new System.Windows.Forms.TabPage();

            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.ActionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ActionSetCoilOnOff = new System.Windows.Forms.ToolStripMenuItem();
            this.m_TabControl.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_TabControl
            // 
            this.m_TabControl.Controls.Add(this.m_TabPageLEDs);
            this.m_TabControl.Controls.Add(this.m_TabPageBinaryInputs);
            this.m_TabControl.Controls.Add(this.m_TabPageBinaryOutputs);
            this.m_TabControl.Controls.Add(this.m_TabPageFuncState);

            this.m_TabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_TabControl.Location = new System.Drawing.Point(0, 24);
            this.m_TabControl.Name = "m_TabControl";
            this.m_TabControl.SelectedIndex = 0;
            this.m_TabControl.Size = new System.Drawing.Size(410, 510);
            this.m_TabControl.TabIndex = 0;
            this.m_TabControl.SelectedIndexChanged += new EventHandler(this.SelectedSignalTabChanged);
            // 
            // m_TabPageLEDs
            // 
            this.m_TabPageLEDs.Location = new System.Drawing.Point(4, 22);
            this.m_TabPageLEDs.Name = "m_TabPageLEDs";
            this.m_TabPageLEDs.Padding = new System.Windows.Forms.Padding(3);
            this.m_TabPageLEDs.Size = new System.Drawing.Size(402, 484);
            this.m_TabPageLEDs.TabIndex = 0;
            this.m_TabPageLEDs.Text = "Светодиоды";
            this.m_TabPageLEDs.UseVisualStyleBackColor = true;
            // 
            // m_TabPageBinaryInputs
            // 
            this.m_TabPageBinaryInputs.Location = new System.Drawing.Point(4, 22);
            this.m_TabPageBinaryInputs.Name = "m_TabPageBinaryInputs";
            this.m_TabPageBinaryInputs.Padding = new System.Windows.Forms.Padding(3);
            this.m_TabPageBinaryInputs.Size = new System.Drawing.Size(402, 484);
            this.m_TabPageBinaryInputs.TabIndex = 1;
            this.m_TabPageBinaryInputs.Text = "Дискретные входы";
            this.m_TabPageBinaryInputs.UseVisualStyleBackColor = true;
            // 
            // m_TabPageBinaryOutputs
            // 
            this.m_TabPageBinaryOutputs.Location = new System.Drawing.Point(4, 22);
            this.m_TabPageBinaryOutputs.Name = "m_TabPageBinaryOutputs";
            this.m_TabPageBinaryOutputs.Padding = new System.Windows.Forms.Padding(3);
            this.m_TabPageBinaryOutputs.Size = new System.Drawing.Size(402, 484);
            this.m_TabPageBinaryOutputs.TabIndex = 2;
            this.m_TabPageBinaryOutputs.Text = "Дискретные выходы";
            this.m_TabPageBinaryOutputs.UseVisualStyleBackColor = true;
            // 
            // m_TabPageFuncState
            // 
            this.m_TabPageFuncState.Location = new System.Drawing.Point(4, 22);
            this.m_TabPageFuncState.Name = "m_TabPageFuncState";
            this.m_TabPageFuncState.Padding = new System.Windows.Forms.Padding(3);
            this.m_TabPageFuncState.Size = new System.Drawing.Size(402, 484);
            this.m_TabPageFuncState.TabIndex = 3;
            this.m_TabPageFuncState.Text = "Состояние защит";
            this.m_TabPageFuncState.UseVisualStyleBackColor = true;
            //
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ActionToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(410, 24);
            this.menuStrip.TabIndex = 1;
            this.menuStrip.Text = "menuStrip1";
            // 
            // ActionToolStripMenuItem
            // 
            this.ActionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ActionSetCoilOnOff});
            this.ActionToolStripMenuItem.Name = "ActionToolStripMenuItem";
            this.ActionToolStripMenuItem.Size = new System.Drawing.Size(68, 20);
            this.ActionToolStripMenuItem.Text = "Действие";
            // 
            // ActionSetCoilOnOff
            // 
            this.ActionSetCoilOnOff.Name = "ActionSetCoilOnOff";
            this.ActionSetCoilOnOff.Size = new System.Drawing.Size(214, 22);
            this.ActionSetCoilOnOff.Text = "Выходное реле вкл/выкл";
            this.ActionSetCoilOnOff.Click += new System.EventHandler(this.ActionSetCoilOnOff_Click);
            // 
            // TerminalMonitor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(410, 534);
            this.Controls.Add(this.m_TabControl);
            this.Controls.Add(this.menuStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MainMenuStrip = this.menuStrip;
            this.Name = "TerminalMonitor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Монитор сигналов устройства";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TerminalMonitor_FormClosing);
            this.m_TabControl.ResumeLayout(false);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// base.Dispose raises Disposed, which closes the Modbus port through
        /// TerminalMonitor_Disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }

}
