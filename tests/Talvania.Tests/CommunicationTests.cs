/*
 * Checks the Инструменты → Связь dialog. SetCommunication fills in and accepts that dialog from
 * inside a Dialogs answer function, and returns the ports the dialog offered. The test reads the
 * baud rate from the open document's port through App.Private. With slave address 2, a download
 * must fail with the communication error. After switching to address 1, the same download must
 * succeed.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Talvania.Tests
{
    public class CommunicationTests
    {
        /// <summary>Инструменты → Связь: picks the baud rate and slave address and accepts; returns the offered ports.</summary>
        private static string[] SetCommunication(TalvaniaMainForm form, string baud, int slave)
        {
            string[] ports = null;
            using (new Dialogs((f, text) =>
            {
                ComboBox[] combos = f.Controls.OfType<ComboBox>().ToArray();
                // The port box is recognised as the one combo box whose items lack "9600". The
                // other combo box is the baud box.
                ComboBox portBox = combos.Single(c => !c.Items.Contains("9600"));
                ports = portBox.Items.Cast<string>().ToArray();
                combos.Single(c => c != portBox).Text = baud;
                f.Controls.OfType<NumericUpDown>().Single().Value = slave;
                f.Controls.OfType<Button>().Single(b => b.Text == "Принять").PerformClick();
                // None means Dialogs sets no result, so the click on "Принять" is what ends the
                // dialog.
                return DialogResult.None;
            }))
                App.MenuItem(form, "Инструменты", "Связь").PerformClick();
            return ports;
        }

        [Fact]
        public void PortsComeFromTheSystem_BaudAndAddressApplyToOpenAndLaterDocuments()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                // The ports offered must be exactly the one that Device.Link.AppPort exposes.
                Assert.Equal(new[] { device.Link.AppPort }, SetCommunication(form, "9600", 2));
                App.NewDocument(form, "РЗ-100 версия 1.20");
                ModbusCoreNS.ModbusCore core = App.Private<DDBInterface.BasicDDBInterface>(App.Document(form), "m_DDBInterface").MODBUSCore;
                // The baud rate chosen before the document existed is in force on its port.
                Assert.Equal(9600, App.Private<PortTransfer.PortTransfer>(core, "portTransfer").BaudRate);
                App.DoubleClickNode(form, "Конфигурация");
                using (Dialogs dialogs = new Dialogs((f, text) => DialogResult.OK))
                {
                    App.MenuItem(form, "Уставки устройства", "Скачать текущую вкладку").PerformClick();
                    // With address 2 there is no answer, so the last window seen must be the
                    // communication error.
                    Assert.Equal("ошибка: невозможно инициализировать связь", dialogs.Seen.Last());
                }

                SetCommunication(form, "115200", 1);
                using (new Dialogs((f, text) => DialogResult.OK))
                    App.MenuItem(form, "Уставки устройства", "Скачать текущую вкладку").PerformClick();
                // With address 1 the configuration page fills with "1" and "500".
                Assert.Equal(new[] { "1", "500" }, App.Column(App.Tabs(form).CurrentDataPage, 2));
            }
        }
    }
}
