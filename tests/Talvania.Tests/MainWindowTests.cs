/*
 * Drives the main window through the shared test helpers. Each test lists serial ports or starts a
 * simulated device, starts the program and answers its message boxes through a Dialogs scope. The
 * Dialogs callback picks each box's result, and Seen keeps the box texts in order, so assertions
 * compare whole message sequences. The last test shows that a lost link only produces an error box
 * per tool.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Talvania.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartsWithMenusToolbarAndToolbox_WarningWhenNoSerialPort()
        {
            // With no ports listed, startup must raise exactly one warning, and the Dialogs scope
            // answers it with OK.
            TestMachine.SetSerialPorts();
            using (Dialogs dialogs = new Dialogs((f, text) => DialogResult.OK))
            using (TalvaniaMainForm form = App.Start())
            {
                Assert.Equal(new[] { "предупреждение: программе не удалось обнаружить установленный последовательный порт, проверьте настройки связи" }, dialogs.Seen);
                Assert.Equal(new[] { "Файл уставок", "Уставки устройства", "Инструменты", "О программе" },
                    form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
                // The main menu is itself a ToolStrip, so it is left out to find the single
                // toolbar.
                ToolStrip toolbar = form.Controls.OfType<ToolStrip>().Single(s => !(s is MenuStrip));
                Assert.Contains("Открыть", toolbar.Items.Cast<ToolStripItem>().Select(i => i.Text));
                MainFrameClientArea clientArea = form.Controls.OfType<MainFrameClientArea>().Single();
                Assert.True(clientArea.m_ToolBoxPanel.Visible);
            }
        }

        [Fact]
        public void AboutBoxShowsNameVersionCompanyAndEmail()
        {
            // A port is listed, so the startup warning does not appear and the About box is the
            // only message seen.
            TestMachine.SetSerialPorts("/dev/null");
            using (Dialogs dialogs = new Dialogs((f, text) => DialogResult.OK))
            using (TalvaniaMainForm form = App.Start())
            {
                // Exactly one box is expected, and its text must contain the program's name,
                // version, company and contact address.
                App.MenuItem(form, "О программе").PerformClick();
                string about = Assert.Single(dialogs.Seen);
                foreach (string part in new[] { "Vector Config", "1.01.9072015", "ООО «Вектор Системы»", "support@vector-systems.example" })
                    Assert.Contains(part, about);
            }
        }

        [Fact]
        public void ExitAndClosingAskFirst_CancelKeepsTheWindow_OkCloses()
        {
            TestMachine.SetSerialPorts("/dev/null");
            // The lambda captures this local, so changing it below changes the answer to the next
            // confirmation without a new Dialogs scope.
            DialogResult answer = DialogResult.Cancel;
            using (Dialogs dialogs = new Dialogs((f, text) => answer))
            using (TalvaniaMainForm form = App.Start())
            {
                App.MenuItem(form, "Файл уставок", "Выйти").PerformClick();
                Assert.Equal(new[] { ": Вы хотите выйти?" }, dialogs.Seen);
                // Cancel in the confirmation keeps the window open and shown.
                Assert.False(form.IsDisposed);
                Assert.True(form.Visible);

                answer = DialogResult.OK;
                // Now confirmed, Close disposes the shown window, which the next assertion checks.
                form.Close();
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void ToolsThatNeedTheDeviceShowTheCommunicationErrorWithoutItAndTheProgramGoesOn()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                // Stopping the simulated device after the document is made leaves each tool
                // without a link, and the empty callback gives the tool windows nothing to do.
                device.Stop();
                foreach (string tool in new[] { "Осциллограммы", "Синхронизация времени", "Монитор сигналов" })
                    Assert.Equal(new[] { "ошибка: невозможно инициализировать связь" }, App.RunTool(form, tool, f => { }));
                Assert.False(form.IsDisposed);
            }
        }
    }
}
