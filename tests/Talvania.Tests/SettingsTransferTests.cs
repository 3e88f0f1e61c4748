using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Talvania.Tests
{
    public class SettingsTransferTests
    {
        /// <summary>
        /// The four values a new МТЗ page holds before any read, in row order, as shown in column 2
        /// of its grid.
        /// </summary>
        private static readonly string[] s_Defaults = { "5.00", "1.000", "2.0", "60.00" };

        [Fact]
        public void PageTabsOpenSwitchAndClose_ToolboxHidesAndShows()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                // A new document is built on the model named here; the tree node texts used below
                // come from that model.
                App.NewDocument(form, "РЗ-100 версия 1.20");
                App.DoubleClickNode(form, "Конфигурация");
                App.DoubleClickNode(form, "МТЗ гр1");
                TabbedWorkArea tabs = App.Tabs(form);
                Assert.Equal(new[] { "Конфигурация", "МТЗ гр1" }, tabs.OpenDataList.Select(p => p.TabLabel.Text));
                Assert.Equal("МТЗ гр1", tabs.CurrentDataPage.DataPageName);
                Assert.Equal(new[] { "Ток срабатывания", "Выдержка времени", "Кратность пуска", "Напряжение пуска" }, App.Column(tabs.CurrentDataPage, 1));
                Assert.Equal(s_Defaults, App.Column(tabs.CurrentDataPage, 2));
                Assert.Equal(new[] { "А", "с", "о.е.", "В" }, App.Column(tabs.CurrentDataPage, 3));
                Assert.Equal("uint16, шкала 0.01", App.Column(tabs.CurrentDataPage, 4)[0]);
                // Column 0 of each row holds an image and no text, so it is checked by type only.
                Assert.IsAssignableFrom<System.Drawing.Image>(App.Grid(tabs.CurrentDataPage).Rows[0].Cells[0].Value);

                // The close-tab button acts on the current tab, so Конфигурация is made current
                // first and only МТЗ гр1 remains.
                tabs.SetDataPageActive(tabs.OpenDataList[0]);
                Assert.Equal("Конфигурация", tabs.CurrentDataPage.DataPageName);
                // The close-tab button is looked up on the form's one ToolStrip that is not its
                // MenuStrip.
                form.Controls.OfType<ToolStrip>().Single(s => !(s is MenuStrip)).Items.Cast<ToolStripItem>().Single(i => i.Text == "Закрыть вкладку").PerformClick();
                Assert.Equal(new[] { "МТЗ гр1" }, tabs.OpenDataList.Select(p => p.DataPageName));

                ToolBoxPanel toolbox = App.ClientArea(form).m_ToolBoxPanel;
                // The toolbox's hide button is the only Button inside its panels.
                toolbox.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single().PerformClick();
                Assert.False(toolbox.Visible);
                Label icon = App.Private<Label>(App.ClientArea(form), "m_ToolBoxIconLabel");
                // OnClick is protected on Control, so it is invoked by reflection to click the
                // label that brings the toolbox back.
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(icon, new object[] { System.EventArgs.Empty });
                Assert.True(toolbox.Visible);

                // At a width of 800 the seven open tabs do not fit, so the tab strip has to show
                // its scroll bar.
                form.Width = 800;
                foreach (string page in new[] { "Конфигурация", "МТЗ гр2", "Логика гр1", "Логика гр2", "Измерения", "Часы" })
                    App.DoubleClickNode(form, page);
                HScrollBar scrollBar = App.Private<HScrollBar>(tabs, "m_TabScrollBar");
                Assert.True(scrollBar.Visible);
                // With the prompt answered Cancel, opening user logic still closes every tab, and
                // the scroll bar hides once no tab is left.
                using (new Dialogs((f, text) => DialogResult.Cancel))
                    App.MenuItem(form, "Инструменты", "Пользовательская логика").PerformClick();
                Assert.Empty(tabs.OpenDataList);
                Assert.False(scrollBar.Visible);
            }
        }

        /// <summary>
        /// Answers OK to every prompt the form shows while the returned scope is alive.
        /// </summary>
        private static Dialogs Confirm()
        {
            return new Dialogs((f, text) => DialogResult.OK);
        }

        [Fact]
        public void ReadsCurrentOpenedAndAllTabsFromTheDevice()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                App.DoubleClickNode(form, "МТЗ гр1");
                App.DoubleClickNode(form, "Логика гр1");
                TabbedWorkArea tabs = App.Tabs(form);
                using (Confirm())
                    App.MenuItem(form, "Уставки устройства", "Скачать текущую вкладку").PerformClick();
                // Only the current tab, Логика гр1, is read here; the МТЗ гр1 tab still holds its
                // defaults, as the next line checks.
                Assert.Equal(new[] { "введено", "выведено", "по напряжению", "крутая", "Срабатывание ЗМН" }, App.Column(tabs.CurrentDataPage, 2));
                Assert.Equal(s_Defaults, App.Column(tabs.OpenDataList[0], 2));

                using (Confirm())
                    App.MenuItem(form, "Уставки устройства", "Скачать открытые вкладки").PerformClick();
                // Reading the open tabs also refreshes МТЗ гр1, which the previous command left
                // alone.
                Assert.Equal(new[] { "5.00", "1.200", "2.5", "57.35" }, App.Column(tabs.OpenDataList[0], 2));

                App.DoubleClickNode(form, "МТЗ гр2");
                using (Confirm())
                    App.MenuItem(form, "Уставки устройства", "Скачать все уставки из устройства").PerformClick();
                // Reading all settings fills МТЗ гр2's open page, and also the tables of pages
                // that have no tab open, such as Логика гр2 and Конфигурация below.
                Assert.Equal(new[] { "7.50", "2.500", "3.0", "70.00" }, App.Column(tabs.CurrentDataPage, 2));
                Document document = App.Document(form);
                Assert.Equal(new[] { "7.50", "2.500", "3.0", "70.00" }, App.Values(document.GetDataPageTable("МТЗ гр2")));
                Assert.Equal(new[] { "выведено", "введено", "комбинированный", "инверсная", "10001" }, App.Values(document.GetDataPageTable("Логика гр2")));
                Assert.Equal(new[] { "1", "500" }, App.Values(document.GetDataPageTable("Конфигурация")));
            }
        }

        [Fact]
        public void WritesCurrentOpenedAndAllTabsToTheDevice()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                App.DoubleClickNode(form, "МТЗ гр1");
                TabbedWorkArea tabs = App.Tabs(form);
                using (Confirm())
                    App.MenuItem(form, "Уставки устройства", "Скачать текущую вкладку").PerformClick();
                App.Document(form).GetDataPageTable("МТЗ гр1").Rows[1]["Value"] = "65.537";
                using (Confirm())
                    App.MenuItem(form, "Уставки устройства", "Загрузить текущую вкладку").PerformClick();
                // The first entry matches row 0's "uint16, шкала 0.01" type: 5.00 / 0.01 = 500 =
                // 0x01F4.
                Assert.Equal(new[] {
                    "fn 6, reg 0x1000 = 0x01F4 (500)",
                    "fn 16, reg 0x1001 = 0x0001 (1)", "fn 16, reg 0x1002 = 0x0001 (1)",
                    "fn 6, reg 0x1003 = 0x0205 (517)",
                    "fn 6, reg 0x1004 = 0x3923 (14627)" }, device.TakeWrites());
                Assert.Equal(new[] { "5.00", "65.537", "2.5", "57.35" }, App.Column(tabs.CurrentDataPage, 2));

                App.DoubleClickNode(form, "Конфигурация");
                App.DoubleClickNode(form, "Логика гр2");
                using (Confirm())
                    App.MenuItem(form, "Уставки устройства", "Загрузить открытые вкладки").PerformClick();
                // Writing the open tabs repeats МТЗ гр1's five writes, then adds Конфигурация at
                // 0x0100 and Логика гр2 from 0x1110. Register 0x1110 appears twice, with 4 and
                // then 0.
                Assert.Equal(new[] {
                    "fn 6, reg 0x1000 = 0x01F4 (500)",
                    "fn 16, reg 0x1001 = 0x0001 (1)", "fn 16, reg 0x1002 = 0x0001 (1)",
                    "fn 6, reg 0x1003 = 0x0205 (517)",
                    "fn 6, reg 0x1004 = 0x3923 (14627)",
                    "fn 6, reg 0x0100 = 0x0001 (1)",
                    "fn 6, reg 0x1110 = 0x0004 (4)", "fn 6, reg 0x1110 = 0x0000 (0)",
                    "fn 6, reg 0x1111 = 0x0001 (1)", "fn 6, reg 0x1112 = 0x0000 (0)", "fn 6, reg 0x1113 = 0x0000 (0)" }, device.TakeWrites());

                using (Confirm())
                    App.MenuItem(form, "Уставки устройства", "Загрузить все уставки в устройство").PerformClick();
                // Only the register field, the fourth space-separated word of each write, is
                // compared. The order shows all settings are written page by page, with 0x0100
                // last.
                Assert.Equal(new[] { "0x1000", "0x1001", "0x1002", "0x1003", "0x1004", "0x1010", "0x1010", "0x1011", "0x1012", "0x1013",
                                     "0x1100", "0x1101", "0x1102", "0x1103", "0x1104", "0x1110", "0x1110", "0x1111", "0x1112", "0x1113",
                                     "0x0500", "0x0501", "0x0502", "0x0503", "0x0100" },
                    device.TakeWrites().Select(w => w.Split(' ')[3]));
                using (Confirm())
                    App.MenuItem(form, "Уставки устройства", "Скачать все уставки из устройства").PerformClick();
                Assert.Equal(new[] { "выведено", "выведено", "по току", "независимая", "0" }, App.Values(App.Document(form).GetDataPageTable("Логика гр1")));
            }
        }

        [Fact]
        public void ModelOfAnotherVersionIsRefusedAndANewDocumentOffered()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-50 версия 1.00");
                App.DoubleClickNode(form, "Уставки");
                // The prompt to close the document is answered Cancel and every other prompt OK,
                // so the mismatch is reported but the document is kept.
                using (Dialogs dialogs = new Dialogs((f, text) => text.Contains("закрыть текущий документ") ? DialogResult.Cancel : DialogResult.OK))
                {
                    App.MenuItem(form, "Уставки устройства", "Загрузить текущую вкладку").PerformClick();
                    // Seen holds the prompt texts in the order shown; the second is the mismatch
                    // error and the third the close prompt.
                    Assert.StartsWith("ошибка: Версия ПО подключенного устройства не совпадает с выбранной моделью данных.", dialogs.Seen[1]);
                    Assert.Equal(": закрыть текущий документ?", dialogs.Seen[2]);
                }
                // The refused write sends nothing, and the tree still shows the РЗ-50 model.
                Assert.Empty(device.TakeWrites());
                Assert.Equal("РЗ-50", App.Tree(form).Nodes[0].Text);
            }
        }

        [Fact]
        public void AfterAVersionMismatchAutoDetectionOpensTheDevicesModel()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
                foreach (string command in new[] { "Скачать текущую вкладку", "Загрузить текущую вкладку", "Сравнить уставки" })
                {
                    App.NewDocument(form, "РЗ-50 версия 1.00");
                    App.DoubleClickNode(form, "Уставки");
                    // Yes is given to the prompts about automatic detection and about continuing,
                    // so the form switches to the device's own model. Every other prompt gets OK.
                    using (Dialogs dialogs = new Dialogs((f, text) => text.Contains("автоматическое") || text.Contains("продолжить") ? DialogResult.Yes : DialogResult.OK))
                    {
                        App.MenuItem(form, "Уставки устройства", command).PerformClick();
                        Assert.StartsWith(": Версия подключенного устройства - РЗ-100 v1.20", dialogs.Seen.Last());
                    }
                    Assert.Equal("РЗ-100", App.Tree(form).Nodes[0].Text);
                    // WaitOne(0) returns true only if the ComInUse semaphore was released after
                    // the command. Release puts the count back so the next command in the loop
                    // starts with the port free.
                    Assert.True(App.Private<System.Threading.Semaphore>(form, "ComInUse").WaitOne(0));
                    App.Private<System.Threading.Semaphore>(form, "ComInUse").Release();
                }
        }

        [Fact]
        public void ValueOutsideTheListIsNotWrittenAndNamesItsRow()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                App.DoubleClickNode(form, "Логика гр1");
                // "вкл" is not one of the values the list row accepts.
                App.Document(form).GetDataPageTable("Логика гр1").Rows[0]["Value"] = "вкл";
                using (Dialogs dialogs = Confirm())
                {
                    App.MenuItem(form, "Уставки устройства", "Загрузить текущую вкладку").PerformClick();
                    Assert.Equal("ошибка: ошибка в узле АПВ\nпопытка записать некорректное значение, адрес: 4112, значение: вкл", dialogs.Seen[1]);
                }
                App.Document(form).GetDataPageTable("Логика гр1").Rows[0]["Value"] = "выведено";
                // Row 0 is set back to a listed value, so the error now comes from row 2. Its
                // address, 4113, is 0x1011.
                App.Document(form).GetDataPageTable("Логика гр1").Rows[2]["Value"] = "вкл";
                using (Dialogs dialogs = Confirm())
                {
                    App.MenuItem(form, "Уставки устройства", "Загрузить текущую вкладку").PerformClick();
                    Assert.Equal("ошибка: ошибка в узле Режим пуска\nпопытка записать некорректное значение, адрес: 4113, значение: вкл", dialogs.Seen[1]);
                }
                // Neither attempt may reach register 0x1011 with the rejected value.
                Assert.DoesNotContain(device.TakeWrites(), w => w.Contains("0x1011"));
            }
        }

        [Fact]
        public void ScaledValueIsWrittenAlikeUnderACommaDecimalCulture()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                App.DoubleClickNode(form, "МТЗ гр1");
                // The value is set before the culture change, so only the write runs under ru-RU,
                // where a comma is the decimal separator.
                App.Document(form).GetDataPageTable("МТЗ гр1").Rows[1]["Value"] = "1.0005";
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
                try
                {
                    using (Confirm())
                        App.MenuItem(form, "Уставки устройства", "Загрузить текущую вкладку").PerformClick();
                }
                finally
                {
                    // The culture is restored in finally so that a failed write does not leave
                    // ru-RU on the test thread.
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                }
                // The expected low word 1000 is what "1.0005" gives when read with a point as the
                // decimal separator, the same as under the default culture.
                Assert.Contains("fn 16, reg 0x1002 = 0x03E8 (1000)", device.TakeWrites());
            }
        }
    }
}
