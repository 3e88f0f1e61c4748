/*
 * Drives the signal monitor tools against the simulated device. Monitor makes a document, clears
 * the device's write log and runs a tool with the test body. Afterwards it reads the configuration
 * page to show that the main window can still use the device. Lamps turns each tab's grid into
 * text by sampling each status image's colour, and Action walks the monitor's Действие menu by
 * item texts. TakeWrites returns and clears the device's write log, which shows the Modbus writes
 * each command sent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Talvania.Tests
{
    public class MonitorTests
    {
        /// <summary>Each tab's lamps as "name +" (on), "name -" (off) or "name ?" (unknown), by the lamp's colour.</summary>
        private static string[] Lamps(Form monitor)
        {
            return App.All<TabPage>(monitor).Select(tab => tab.Text + ": " + string.Join(", ",
                App.All<DataGridView>(tab).Single().Rows.Cast<DataGridViewRow>().Select(r =>
                {
                    // Pixel (8, 8) of the status bitmap is sampled: green 192 with red 0 reads as
                    // on, red 128 as off, and any other colour as unknown.
                    Color c = ((Bitmap)r.Cells["SignalStatus"].Value).GetPixel(8, 8);
                    return r.Cells["SignalDefinition"].Value + (c.G == 192 && c.R == 0 ? " +" : c.R == 128 ? " -" : " ?");
                }))).ToArray();
        }

        private static readonly string[] s_Lamps = {
            "Светодиоды: Авария +, Пуск -, Срабатывание +", "Дискретные входы: Вход 1 +, Вход 2 -, Вход 3 +",
            "Дискретные выходы: Реле 1 -, Реле 2 +, Реле 3 -", "Состояние защит: МТЗ +, ЗМН -" };

        private static ToolStripMenuItem Action(Form monitor, params string[] path)
        {
            // Paths start under the top-level Действие item, and each text must match exactly one
            // item at its level or Single throws.
            ToolStripItemCollection items = monitor.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == "Действие").DropDownItems;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            return item;
        }

        /// <summary>"Выходное реле вкл/выкл": the relay is chosen and switched on, then off.</summary>
        private static void SwitchRelay(Form monitor, string relay)
        {
            // The relay dialog is driven while it is shown: the relay is picked through its combo
            // box text, both buttons are pressed, and Cancel closes it.
            using (new Dialogs((f, text) =>
            {
                f.Controls.OfType<ComboBox>().Single().Text = relay;
                App.Click(f, "Включить");
                App.Click(f, "Отключить");
                return DialogResult.Cancel;
            }))
                Action(monitor, "Выходное реле вкл/выкл").PerformClick();
        }

        /// <summary>Opens the monitor, lets the work use it and checks the main window reads the device after it is closed.</summary>
        private static void Monitor(string tool, Action<Form, Device> work)
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                // Writes made while the document was being created are discarded, so each test
                // sees only the monitor's own writes.
                device.TakeWrites();
                Assert.Empty(App.RunTool(form, tool, f => work(f, device)));
                // Reading these values after the monitor closed shows that the tool gave the link
                // back to the main window.
                Assert.Equal(new[] { "1", "500" }, App.ReadConfigurationPage(form));
            }
        }

        [Fact]
        public void MonitorShowsRegisterMasks_SwitchesRelays_SendsCommands_RefreshesByTimer()
        {
            Monitor("Монитор сигналов", (f, device) =>
            {
                Assert.Equal(s_Lamps, Lamps(f));
                SwitchRelay(f, "Реле 2");
                Action(f, "Квитирование").PerformClick();
                Action(f, "Сброс сигнализации").PerformClick();
                // The relay switch writes coil 0x0001 on and then off with function 5. Both
                // commands write 0xAAAA with function 6, acknowledgement to 0x0611 and alarm reset
                // to 0x0610.
                Assert.Equal(new[] { "fn 5, coil 0x0001 = ON", "fn 5, coil 0x0001 = OFF",
                                     "fn 6, reg 0x0611 = 0xAAAA (43690)", "fn 6, reg 0x0610 = 0xAAAA (43690)" }, device.TakeWrites());
                // The timer refresh must then show every lamp on the first tab as off within five
                // seconds.
                Assert.True(App.WaitFor(() => Lamps(f)[0] == "Светодиоды: Авария -, Пуск -, Срабатывание -", 5000));
            });
        }

        [Fact]
        public void Monitor05ShowsDiscreteInputs_SwitchesRelaysAtTheOutputTable_SendsCommands()
        {
            Monitor("Монитор сигналов v05", (f, device) =>
            {
                Assert.Equal(s_Lamps, Lamps(f));
                SwitchRelay(f, "Реле 3");
                Action(f, "Квитирование").PerformClick();
                // This variant switches the relay through coil 0x0604 and writes 0x5555 to 0x0611
                // for acknowledgement.
                Assert.Equal(new[] { "fn 5, coil 0x0604 = ON", "fn 5, coil 0x0604 = OFF", "fn 6, reg 0x0611 = 0x5555 (21845)" },
                    device.TakeWrites());
            });
        }

        [Fact]
        public void Monitor05ReadsTheSignalsOfATableBeyondSixteen()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                // The second child of the tool's first table node is taken as the inputs list, and
                // signals 4 to 18 are appended so it holds eighteen.
                System.Xml.XmlNode inputs = App.Document(form).m_PluginPropetryTablesList["Монитор сигналов v05"].FirstChild.ChildNodes[1];
                for (int i = 4; i <= 18; i++)
                {
                    System.Xml.XmlElement signal = inputs.OwnerDocument.CreateElement("Signal");
                    signal.SetAttribute("Name", "Вход " + i);
                    inputs.AppendChild(signal);
                }
                string[] lamps = null;
                // The lamps are captured inside the callback, while the monitor window is still
                // open.
                Assert.Empty(App.RunTool(form, "Монитор сигналов v05", f => lamps = Lamps(f)));
                // Inputs 17 and 18 are bits 0 and 1 of the next register, the relays' (Реле 1 -, Реле 2 +).
                Assert.EndsWith("Вход 16 -, Вход 17 -, Вход 18 +", lamps[1]);
            }
        }

        [Fact]
        public void Monitor05WithFlexLogicShowsSignalRegistersWithDeviceNamesAndSendsCommandGroups()
        {
            Monitor("Монитор сигналов логики", (f, device) =>
            {
                TabControl tabs = App.All<TabControl>(f).Single();
                Assert.Equal("Светодиоды: Нет -, Пуск МТЗ +, Срабатывание МТЗ -, Срабатывание ЗМН +", Lamps(f)[0]);
                // The fifth tab is selected, and the wait allows five seconds for it to list all
                // signals, padded logic names included.
                tabs.SelectedIndex = 4;
                Assert.True(App.WaitFor(() => Lamps(f)[4] == "Все сигналы: Нет -, Пуск МТЗ +, Срабатывание МТЗ -, Срабатывание ЗМН +, Вход 1 +, Вход 2 -, Вход 3 +, Неисправность -, " +
                    "Логика пуска     +, Логика отключ.   -, Логика сигн.     -, Логика блок.     +", 5000), Lamps(f)[4]);
                // With flex logic the relay switch item is disabled, and the user commands form a
                // submenu of padded names.
                Assert.False(Action(f, "Выходное реле вкл/выкл").Enabled);
                Assert.Equal(new[] { "Логика сигн.    ", "Логика блок.    " },
                    Action(f, "Пользовательские команды").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                device.TakeWrites();
                Action(f, "Пользовательские команды", "Логика блок.    ").PerformClick();
                Action(f, "Сброс сигнализации").PerformClick();
                // The user command writes 1 to 0x0615 and alarm reset writes 1 to 0x0612, both
                // with function 6.
                Assert.Equal(new[] { "fn 6, reg 0x0615 = 0x0001 (1)", "fn 6, reg 0x0612 = 0x0001 (1)" }, device.TakeWrites());
            });
        }
    }
}
