/*
 * Checks the value editors opened by double-clicking a row: the numeric editor with its limits and
 * step, the list editor, and the signal picker with its group list. Each editor is driven from a
 * Dialogs answer function that presses "Применить" and returns None. An accepted edit must show in
 * the grid and mark the row "Checked" in the document table. Writing the open tabs must then send
 * the edited values as fn-6 writes. The second test checks that applying an unchanged signal
 * leaves the row's Status at "None".
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Talvania.Tests
{
    public class EditingTests
    {
        private static void Apply(Form editor)
        {
            // Exactly one "Применить" button must exist, or Single throws.
            editor.Controls.OfType<Button>().Single(b => b.Text == "Применить").PerformClick();
        }

        [Fact]
        public void EditorOfEachTypeSetsTheRowCheckedAndAWriteSendsIt()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                App.DoubleClickNode(form, "МТЗ гр1");
                DataPageView page = App.Tabs(form).CurrentDataPage;
                string limits = null;
                using (Dialogs dialogs = new Dialogs((f, text) =>
                {
                    // Other windows, such as the error raised by Apply, are closed with OK.
                    if (!(f is SetNumericForm)) return DialogResult.OK;
                    NumericUpDown number = f.Controls.OfType<NumericUpDown>().Single();
                    // Records the editor's bounds and increment as decimals, giving "0.50..150.00
                    // step 0.01" here.
                    limits = number.Minimum + ".." + number.Maximum + " step " + number.Increment;
                    // 7.255 is not a multiple of the 0.01 step, so this Apply must raise the step
                    // error. The following 7.25 is accepted.
                    number.Value = 7.255m;
                    Apply(f);
                    number.Value = 7.25m;
                    Apply(f);
                    return DialogResult.None;
                }))
                {
                    App.DoubleClickRow(page, 0);
                    Assert.Equal("0.50..150.00 step 0.01", limits);
                    // Seen[0] is the editor window itself, so the step error is the second window
                    // seen.
                    Assert.Equal("ошибка: недопустимое значение при заданном шаге изменения", dialogs.Seen[1]);
                }
                Assert.Equal("7.25", App.Column(page, 2)[0]);
                // Only an accepted edit sets the row's Status to "Checked".
                Assert.Equal("Checked", App.Document(form).GetDataPageTable("МТЗ гр1").Rows[0]["Status"]);

                App.DoubleClickNode(form, "Логика гр1");
                page = App.Tabs(form).CurrentDataPage;
                string[] items = null;
                using (new Dialogs((f, text) =>
                {
                    ComboBox list = f.Controls.OfType<ComboBox>().Single();
                    items = list.Items.Cast<string>().ToArray();
                    // Chooses the third item, "комбинированный".
                    list.Text = items[2];
                    Apply(f);
                    return DialogResult.None;
                }))
                    App.DoubleClickRow(page, 2);
                Assert.Equal(new[] { "по току", "по напряжению", "комбинированный" }, items);
                using (new Dialogs((f, text) =>
                {
                    ListBox[] lists = f.Controls.OfType<ListBox>().ToArray();
                    // The group list is the ListBox with three items; the other ListBox holds the
                    // signals.
                    ListBox groups = lists.Single(l => l.Items.Count == 3);
                    items = groups.Items.Cast<string>().ToArray();
                    // Choosing "Пользовательские" and applying puts "Пользовательский 1" in the
                    // row, stored as the number 10000.
                    groups.SelectedIndex = 2;
                    Apply(f);
                    return DialogResult.None;
                }))
                    App.DoubleClickRow(page, 4);
                Assert.Equal(new[] { "Защиты", "Входы", "Пользовательские" }, items);
                Assert.Equal(new[] { "выведено", "выведено", "комбинированный", "независимая", "Пользовательский 1" }, App.Column(page, 2));
                // The table keeps the raw number, not the text shown in the grid.
                Assert.Equal("10000", App.Document(form).GetDataPageTable("Логика гр1").Rows[4]["Value"]);

                device.TakeWrites();
                using (new Dialogs((f, text) => DialogResult.OK))
                    App.MenuItem(form, "Уставки устройства", "Загрузить открытые вкладки").PerformClick();
                string[] writes = device.TakeWrites().ToArray();
                // 7.25 is sent as 725 (0x02D5). The third list item (index 2) is sent as 3, and
                // the signal as 10000 (0x2710).
                Assert.Contains("fn 6, reg 0x1000 = 0x02D5 (725)", writes);
                Assert.Contains("fn 6, reg 0x1011 = 0x0003 (3)", writes);
                Assert.Contains("fn 6, reg 0x1013 = 0x2710 (10000)", writes);

                App.DoubleClickNode(form, "Конфигурация");
                // A Cancel answer would close any window the double-click opened. The 200 ms wait
                // gives such a window time to appear, and Seen must still be empty.
                using (Dialogs dialogs = new Dialogs((f, text) => DialogResult.Cancel))
                {
                    App.DoubleClickRow(App.Tabs(form).CurrentDataPage, 1);
                    App.WaitFor(() => false, 200);
                    Assert.Empty(dialogs.Seen);
                }
            }
        }

        [Fact]
        public void SignalPickerOpensOnTheRowsSignalAndApplyWithoutAChangeLeavesTheRowUnmarked()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                App.DoubleClickNode(form, "Логика гр1");
                // Downloads first so that row 4 holds the device's signal before the picker opens.
                using (new Dialogs((f, text) => DialogResult.OK))
                    App.MenuItem(form, "Уставки устройства", "Скачать текущую вкладку").PerformClick();
                object selected = null;
                using (new Dialogs((f, text) =>
                {
                    // The picker must open with the row's current signal already selected in the
                    // signal list.
                    selected = f.Controls.OfType<ListBox>().Single(l => l.Items.Count != 3).SelectedItem;
                    Apply(f);
                    return DialogResult.None;
                }))
                    App.DoubleClickRow(App.Tabs(form).CurrentDataPage, 4);
                Assert.Equal("Срабатывание ЗМН", selected);
                Assert.Equal("Срабатывание ЗМН", App.Column(App.Tabs(form).CurrentDataPage, 2)[4]);
                // Applying without a change leaves Status at "None", even though the grid shows
                // the signal.
                Assert.Equal("None", App.Document(form).GetDataPageTable("Логика гр1").Rows[4]["Status"]);
            }
        }
    }
}
