/*
 * Plug-in window that polls a device over Modbus once a second and shows four signal tables (LEDs,
 * BI, BO, PS) as SignalGrid tabs, with a menu for commands and output relays. StartPlugin takes
 * the Modbus core, the slave address and the XML description. It builds the grids and menu from
 * the XML, creates the controller, polls once, starts the timer and shows the window modally. Each
 * poll reads the four tables by name through the controller and paints the grids, skipping
 * "empty_bit" entries. Menu actions pause the timer; closing stops it and closes the controller
 * link, and disposing closes the port.
 */
using System;
using System.Collections.Generic;
using DDBInterface;
using ModbusCoreNS;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace TerminalMonitorTool
{
    public class TerminalMonitor : Form, IPlugInUserActivator
    {
        private TabControl m_TabControl;
        private TabPage m_TabPageLEDs;
        private TabPage m_TabPageBinaryInputs;
        private TabPage m_TabPageBinaryOutputs;
        private MenuStrip menuStrip;
        private ToolStripMenuItem ActionToolStripMenuItem;
        private ToolStripMenuItem ActionSetCoilOnOff;
        private TabPage m_TabPageFuncState;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_TabControl = new System.Windows.Forms.TabControl();
            this.m_TabPageLEDs = new System.Windows.Forms.TabPage();
            this.m_TabPageBinaryInputs = new System.Windows.Forms.TabPage();
            this.m_TabPageBinaryOutputs = new System.Windows.Forms.TabPage();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.ActionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ActionSetCoilOnOff = new System.Windows.Forms.ToolStripMenuItem();
            this.m_TabPageFuncState = new System.Windows.Forms.TabPage();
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
            // 
            // m_TabPageLEDs
            // 
            this.m_TabPageLEDs.Location = new System.Drawing.Point(4, 22);
            this.m_TabPageLEDs.Name = "m_TabPageLEDs";
            this.m_TabPageLEDs.Padding = new System.Windows.Forms.Padding(3);
            this.m_TabPageLEDs.Size = new System.Drawing.Size(364, 484);
            this.m_TabPageLEDs.TabIndex = 0;
            this.m_TabPageLEDs.Text = "Светодиоды";
            this.m_TabPageLEDs.UseVisualStyleBackColor = true;
            // 
            // m_TabPageBinaryInputs
            // 
            this.m_TabPageBinaryInputs.Location = new System.Drawing.Point(4, 22);
            this.m_TabPageBinaryInputs.Name = "m_TabPageBinaryInputs";
            this.m_TabPageBinaryInputs.Padding = new System.Windows.Forms.Padding(3);
            this.m_TabPageBinaryInputs.Size = new System.Drawing.Size(364, 484);
            this.m_TabPageBinaryInputs.TabIndex = 1;
            this.m_TabPageBinaryInputs.Text = "Дискретные входы";
            this.m_TabPageBinaryInputs.UseVisualStyleBackColor = true;
            // 
            // m_TabPageBinaryOutputs
            // 
            this.m_TabPageBinaryOutputs.Location = new System.Drawing.Point(4, 22);
            this.m_TabPageBinaryOutputs.Name = "m_TabPageBinaryOutputs";
            this.m_TabPageBinaryOutputs.Padding = new System.Windows.Forms.Padding(3);
            this.m_TabPageBinaryOutputs.Size = new System.Drawing.Size(364, 484);
            this.m_TabPageBinaryOutputs.TabIndex = 2;
            this.m_TabPageBinaryOutputs.Text = "Дискретные выходы";
            this.m_TabPageBinaryOutputs.UseVisualStyleBackColor = true;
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
            this.ActionToolStripMenuItem.Size = new System.Drawing.Size(70, 20);
            this.ActionToolStripMenuItem.Text = "Действие";
            // 
            // ActionSetCoilOnOff
            // 
            this.ActionSetCoilOnOff.Name = "ActionSetCoilOnOff";
            this.ActionSetCoilOnOff.Size = new System.Drawing.Size(212, 22);
            this.ActionSetCoilOnOff.Text = "Выходное реле вкл/выкл";
            this.ActionSetCoilOnOff.Click += new System.EventHandler(this.ActionSetCoilOnOff_Click);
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

        #endregion

        private ModbusCore m_ModbusCore;
        private byte m_SlaveAddr;
        private XmlNode m_XmlPropertyTable;
        private TerminalMonitorDataInterfaceController m_TerminalMonitorInterfaceController;
        private System.Timers.Timer m_DataUpdateTimer;
        /// <summary>
        /// Holds the BO_Table names in XML order, empty_bit entries included, so a coil's position
        /// in PresetCoilForm's list equals its position in the XML table.
        /// </summary>
        private string[] m_BO_Table;
        private SignalGrid m_SignalGridLEDs;
        private SignalGrid m_SignalGridBIs;
        private SignalGrid m_SignalGridBOs;
        private SignalGrid m_SignalGridPSs;
        /// <summary>
        /// Each list holds a table's names with empty_bit entries included, so SetSignalStates can
        /// map bit positions to grid rows.
        /// </summary>
        List<string> m_SignalLEDsList;
        List<string> m_SignalBIsList;
        List<string> m_SignalBOsList;
        List<string> m_SignalPSsList;

        /// <summary>
        /// Walks the children of the XML root's first child. Every child not named SingleComands is
        /// a signal table: it is passed to ProcessGridSignals and must carry SignalTableName and
        /// RegisterAddres attributes, and a missing attribute or a non-numeric address throws. Each
        /// child of SingleComands becomes a menu item whose text is the command name.
        /// </summary>
        private void ProcessXmlData()
        {
            List<string> _SignalTableNamesList= new List<string>();
            List<ushort> _CoilsAddresses = new List<ushort>();
            for (int i = 0; i < m_XmlPropertyTable.FirstChild.ChildNodes.Count; i++)
            {
                if (m_XmlPropertyTable.FirstChild.ChildNodes[i].Name != "SingleComands")
                {
                    ProcessGridSignals(m_XmlPropertyTable.FirstChild.ChildNodes[i]);
                    _SignalTableNamesList.Add(m_XmlPropertyTable.FirstChild.ChildNodes[i].Attributes["SignalTableName"].Value);
                    _CoilsAddresses.Add(UInt16.Parse(m_XmlPropertyTable.FirstChild.ChildNodes[i].Attributes["RegisterAddres"].Value));
                }
                else
                    for (int j = 0; j < m_XmlPropertyTable.FirstChild.ChildNodes[i].ChildNodes.Count; j++)
                    {
                        // Создаем пункт меню
                        ToolStripMenuItem _item = new ToolStripMenuItem();
                        _item.Name = m_XmlPropertyTable.FirstChild.ChildNodes[i].ChildNodes[j].Attributes["Name"].Value;
                        _item.Text = m_XmlPropertyTable.FirstChild.ChildNodes[i].ChildNodes[j].Attributes["Name"].Value;
                        // Помещаем его в меню
                        ActionToolStripMenuItem.DropDownItems.Add(_item);
                        // All command items share one handler, which tells them apart by their
                        // text.
                        _item.Click += new EventHandler(_item_Click);
                    }
            }

            // The controller is built after the loop from the same XML. SendInquiry and the menu
            // handlers depend on it, so this method must run before them.
            m_TerminalMonitorInterfaceController = new TerminalMonitorDataInterfaceController(m_ModbusCore, m_SlaveAddr, m_XmlPropertyTable);
        }



        /// <summary>
        /// The node name picks the target grid, and a table with any other name is ignored. A
        /// second table with the same name would append to the same grid and list. Each child must
        /// have a Name attribute.
        /// </summary>
        private void ProcessGridSignals(XmlNode SignalNode)
        {
            if (SignalNode.Name == "LED_Table")
            {
                m_SignalGridLEDs.SignalTableName = SignalNode.Attributes["SignalTableName"].Value;
                for (int i = 0; i < SignalNode.ChildNodes.Count; i++)
                {
                    m_SignalGridLEDs.AddSignalGridRow(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                    m_SignalLEDsList.Add(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                }
            }
            if (SignalNode.Name == "BI_Table")
            {
                m_SignalGridBIs.SignalTableName = SignalNode.Attributes["SignalTableName"].Value;
                for (int i = 0; i < SignalNode.ChildNodes.Count; i++)
                {
                    m_SignalGridBIs.AddSignalGridRow(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                    m_SignalBIsList.Add(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                }
            }
            if (SignalNode.Name == "BO_Table")
            {
                m_SignalGridBOs.SignalTableName = SignalNode.Attributes["SignalTableName"].Value;
                // The array is sized by child count, so each BO name keeps its XML index.
                m_BO_Table = new string[SignalNode.ChildNodes.Count];
                for (int i = 0; i < SignalNode.ChildNodes.Count; i++)
                {
                    m_SignalGridBOs.AddSignalGridRow(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                    m_BO_Table[i]=SignalNode.ChildNodes[i].Attributes["Name"].Value;
                    m_SignalBOsList.Add(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                }
            }
            if (SignalNode.Name == "PS_Table")
            {
                m_SignalGridPSs.SignalTableName = SignalNode.Attributes["SignalTableName"].Value;
                for (int i = 0; i < SignalNode.ChildNodes.Count; i++)
                {
                    m_SignalGridPSs.AddSignalGridRow(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                    m_SignalPSsList.Add(SignalNode.ChildNodes[i].Attributes["Name"].Value);
                }
            }
        }

        /// <summary>
        /// Runs from the constructor, before any XML is known. It only creates empty lists and
        /// grids, docks the grids into the tabs, and creates the timer without starting it.
        /// </summary>
        private void InitTerminalMonitor()
        {
            m_SignalLEDsList = new List<string>(32);
            m_SignalBIsList = new List<string>(32);
            m_SignalBOsList = new List<string>(32);
            m_SignalPSsList = new List<string>(32);
         
            m_SignalGridLEDs = new SignalGrid();
            m_SignalGridBIs = new SignalGrid();
            m_SignalGridBOs = new SignalGrid();
            m_SignalGridPSs = new SignalGrid();

            m_SignalGridLEDs.Dock = DockStyle.Fill;
            m_SignalGridBIs.Dock = DockStyle.Fill;
            m_SignalGridBOs.Dock = DockStyle.Fill;
            m_SignalGridPSs.Dock = DockStyle.Fill;

            m_TabPageLEDs.Controls.Add(m_SignalGridLEDs);
            m_TabPageBinaryInputs.Controls.Add(m_SignalGridBIs);
            m_TabPageBinaryOutputs.Controls.Add(m_SignalGridBOs);
            m_TabPageFuncState.Controls.Add(m_SignalGridPSs);

            m_DataUpdateTimer = new System.Timers.Timer(1000);
            m_DataUpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_DataUpdateTimer_Elapsed);

            // Disposal, not closing, releases the timer and the port.
            this.Disposed += new EventHandler(TerminalMonitor_Disposed);
        }

        //Опрос устройства
        private void SendInquiry()
        {
            // Each array holds a leading validity flag followed by one value per XML entry, as
            // SetSignalStates reads it.
            bool[] _Leds=m_TerminalMonitorInterfaceController.GetSignalTable(m_SignalGridLEDs.SignalTableName);
            bool[] _BIs=m_TerminalMonitorInterfaceController.GetSignalTable(m_SignalGridBIs.SignalTableName);
            bool[] _BOs = m_TerminalMonitorInterfaceController.GetSignalTable(m_SignalGridBOs.SignalTableName);
            bool[] _PSs = m_TerminalMonitorInterfaceController.GetSignalTable(m_SignalGridPSs.SignalTableName);

            SetSignalStates(m_SignalGridLEDs, _Leds, m_SignalLEDsList);
            SetSignalStates(m_SignalGridBIs, _BIs, m_SignalBIsList);
            SetSignalStates(m_SignalGridBOs, _BOs, m_SignalBOsList);
            SetSignalStates(m_SignalGridPSs, _PSs, m_SignalPSsList);
        }

        /// <summary>
        /// Maps states straight to rows without skipping empty_bit entries: element i goes to row
        /// i-1 when element 0 is true; otherwise every row shows unknown.
        /// </summary>
        private void SetSignalStates(SignalGrid SignalGrd, bool[] SignalStates)
        {
            if (SignalStates[0] == true)
            {
                for (int i = 1; i < SignalStates.Length; i++)
                    SignalGrd.SetSignalStatus(i - 1, SignalStates[i]);
            }
            else
                SignalGrd.SetAllSignalsToUnknownState();
        }

        /// <summary>
        /// Element 0 says whether the table is valid, and element i describes list entry i-1. j
        /// counts the empty_bit entries met so far, so each value lands on row i-1-j. Example: for
        /// list [A, empty_bit, B] and states [true, x, y, z], A gets x on row 0, y is skipped with
        /// j=1, and B gets z on row 3-1-1=1.
        /// </summary>
        private void SetSignalStates(SignalGrid SignalGrd, bool[] SignalStates,List<string> SignalList)
        {
            if (SignalStates[0] == true)
            {
                int j = 0;
                for (int i = 1; i < SignalStates.Length; i++)
                {
                    if (SignalList[i - 1] != "empty_bit") SignalGrd.SetSignalStatus(i - 1 - j, SignalStates[i]);
                    else j++;
                }
            }
            else
                SignalGrd.SetAllSignalsToUnknownState();
        }

        private System.ComponentModel.IContainer components = null;

        #region IPlugInUserActivator Members

        public TerminalMonitor()
        {
            InitializeComponent();
            InitTerminalMonitor();
        }

        /// <summary>
        /// Expects parameters[0] to be a ModbusCore, [1] a byte slave address and [2] the XML node;
        /// wrong types fail the casts. The XML must be processed before the first poll, and the
        /// timer starts before ShowDialog, which blocks until the window closes.
        /// </summary>
        public void StartPlugin(Object[] parameters)
        {
            m_ModbusCore = (ModbusCore)parameters[0];
            m_SlaveAddr = (byte)parameters[1];
            m_XmlPropertyTable = (XmlNode)parameters[2];

            ProcessXmlData();
            SendInquiry();

            m_DataUpdateTimer.Start();
           
            ShowDialog();
        }

        public void StartPlugin()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        /// <summary>
        /// The timer stops first, so no new tick starts a poll while the link is being closed.
        /// </summary>
        private void TerminalMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_DataUpdateTimer.Stop();
            m_TerminalMonitorInterfaceController.CommClose();
        }


        #region обработчики

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, not the UI thread, so the grid
        /// updates in SendInquiry run off the UI thread. A tick that comes while the last poll
        /// still runs is skipped, so polls never share the link.
        /// </summary>
        private void m_DataUpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!System.Threading.Monitor.TryEnter(m_DataUpdateTimer)) return;
            try
            {
                SendInquiry();
            }
            finally
            {
                System.Threading.Monitor.Exit(m_DataUpdateTimer);
            }
        }
        
        /// <summary>
        /// The timer is paused so no poll runs while the command is on the link. A false result
        /// from ExecuteComand shows an error box, and polling resumes in both cases.
        /// </summary>
        private void _item_Click(object sender, EventArgs e)
        {
            m_DataUpdateTimer.Stop();
            ToolStripMenuItem _item = (ToolStripMenuItem)sender;
            if (!m_TerminalMonitorInterfaceController.ExecuteComand(_item.Text)) MessageBox.Show("не удалось выполнить команду "+_item.Text, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            m_DataUpdateTimer.Start();
        }
        /// <summary>
        /// Polling stays paused while the modal relay form is open. The form gets the BO names and
        /// the same controller, and it is disposed before the timer restarts.
        /// </summary>
        private void ActionSetCoilOnOff_Click(object sender, EventArgs e)
        {
            m_DataUpdateTimer.Stop();
            PresetCoilForm frmCoil = new PresetCoilForm(m_BO_Table, m_TerminalMonitorInterfaceController);
            frmCoil.ShowDialog();
            frmCoil.Dispose();
            m_DataUpdateTimer.Start();
        }
        /// <summary>
        /// Frees the timer and closes the Modbus port received in StartPlugin; this relies on
        /// StartPlugin having set m_ModbusCore.
        /// </summary>
        private void TerminalMonitor_Disposed(object sender, System.EventArgs e)
        {
            m_DataUpdateTimer.Dispose();
            m_ModbusCore.PortClose();
        }
        #endregion
    }
}
