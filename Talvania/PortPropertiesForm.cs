/*
 * Dialog for a serial link's port name, baud rate and slave address (1 to 255), whose controls and
 * OK button are public fields; InitValues loads the current values.
 */
using System;
using System.Windows.Forms;

namespace Talvania
{
	public partial class PortPropertiesForm : Form
	{
		public PortPropertiesForm()
		{
			InitializeComponent();
			m_comboBoxBaudRate.Items.AddRange(new object[] { "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
		}
		public void InitValues(string PortName, int BaudRate, byte SlaveAddr)
		{
			m_comboBoxPortName.Text = PortName;
			// Port "none" leaves only Cancel usable.
			if (PortName == "none")
			{
				m_comboBoxBaudRate.Enabled = false;
				m_numericUpDownSlaveAddr.Enabled = false;
				m_buttorOk.Enabled = false;
			}
			m_comboBoxBaudRate.Text = BaudRate.ToString();
			m_numericUpDownSlaveAddr.Value = SlaveAddr;
		}
		private void m_buttonCancel_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
