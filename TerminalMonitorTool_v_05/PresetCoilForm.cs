/*
 * Lets the user switch a chosen output coil on or off through the shared controller. The coil
 * names given to the constructor fill the combo box, and the chosen item's position in that list
 * becomes the coil index passed to CommSetCoilState. Access to the communication link goes through
 * a semaphore supplied by the caller. Each click waits up to 500 ms for it and releases it after
 * the call. The button handlers rely on the four-argument constructor, which alone sets the
 * controller and the semaphore.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TerminalMonitorTool_v_05
{
    public partial class PresetCoilForm : Form
    {
        private string[] m_CoilNames;
        private TerminalMonitorDataInterfaceController m_TerminalMonitorDataInterfaceController;

        /// <summary>
        /// Semaphore shared with the caller that guards the communication link; it is held for the
        /// length of each coil command.
        /// </summary>
        private System.Threading.Semaphore ComUseSem;
        /// <summary>
        /// Passed as the exitContext argument of WaitOne, which decides whether the synchronization
        /// domain is left during the wait.
        /// </summary>
        private bool fExitSynchDomain;

        public PresetCoilForm()
        {
            InitializeComponent();
        }

        public PresetCoilForm(string[] CoilNames)
        {
            InitializeComponent();
            m_CoilNames = CoilNames;
            comboBox_Coils.Items.AddRange(CoilNames);
        }

        public PresetCoilForm(string[] CoilNames, TerminalMonitorDataInterfaceController _TMDIController, System.Threading.Semaphore ComAccessSem, bool _fExitSyncDomain)
        {
            InitializeComponent();
            ComUseSem = ComAccessSem;
            fExitSynchDomain = _fExitSyncDomain;
            m_CoilNames = CoilNames;
            comboBox_Coils.Items.AddRange(CoilNames);
            m_TerminalMonitorDataInterfaceController = _TMDIController;
        }

        private void button_Activate_Click(object sender, EventArgs e)
        {
            // The combo box is a drop-down list, so its text is either empty when nothing is
            // chosen or one of the coil names.
            if (comboBox_Coils.Text != "")
            {
                // Waits at most 500 ms; on timeout no command is sent and an error box is shown
                // instead.
                if (ComUseSem.WaitOne(500, fExitSynchDomain))
                {
                    // Zero-based position in the list, e.g. the third name gives 2; the controller
                    // adds its own base address to it.
                    ushort CoilIndex = (ushort)comboBox_Coils.Items.IndexOf(comboBox_Coils.Text);
                    // The semaphore is released even when this call throws.
                    try
                    {
                        m_TerminalMonitorDataInterfaceController.CommSetCoilState(CoilIndex, true);
                    }
                    finally
                    {
                        ComUseSem.Release();
                    }
                }
                else
                    MessageBox.Show("не удалось выполнить команду ", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void buttonDeactivate_Click(object sender, EventArgs e)
        {
            if (comboBox_Coils.Text != "")
            {
                if (ComUseSem.WaitOne(500, fExitSynchDomain))
                {
                    ushort CoilIndex = (ushort)comboBox_Coils.Items.IndexOf(comboBox_Coils.Text);
                    try
                    {
                        m_TerminalMonitorDataInterfaceController.CommSetCoilState(CoilIndex, false);
                    }
                    finally
                    {
                        ComUseSem.Release();
                    }
                }
                else
                    MessageBox.Show("не удалось выполнить команду ", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
                MessageBox.Show("не удалось выполнить команду ", "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        
    }
}
