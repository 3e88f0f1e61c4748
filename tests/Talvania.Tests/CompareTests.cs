/*
 * Checks "Сравнить уставки", which lists, page by page, the settings whose document value differs
 * from the device's. Compare reads the comparison window from inside the Dialogs answer function
 * and also copies every window's "caption: text" into the caller's list. The test compares a fresh
 * document first. It then downloads all settings, edits two values slightly and compares again, to
 * see which small differences still count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Talvania.Tests
{
    public class CompareTests
    {
        /// <summary>Runs "Сравнить уставки" and returns each page's header and rows as the comparison window shows them.</summary>
        private static List<string> Compare(TalvaniaMainForm form, List<string> messages)
        {
            List<string> shown = new List<string>();
            using (Dialogs dialogs = new Dialogs((f, text) =>
            {
                // Only the comparison window is read; every other window just gets OK.
                if (f is ComparedDataViewForm)
                    foreach (ComparedDataViewControl page in f.Controls[0].Controls.OfType<ComparedDataViewControl>().Reverse())
                    {
                        // Each page's single button carries the header, for example "МТЗ гр1,
                        // отличных параметров - 3".
                        shown.Add(page.Controls.OfType<Button>().Single().Text);
                        foreach (DataGridViewRow row in page.Controls.OfType<DataGridView>().Single().Rows)
                            shown.Add(string.Join(" | ", row.Cells.Cast<DataGridViewCell>().Select(c => c.Value)));
                    }
                return DialogResult.OK;
            }))
            {
                App.MenuItem(form, "Уставки устройства", "Сравнить уставки").PerformClick();
                // Seen includes the comparison window itself as well as any message boxes.
                messages.AddRange(dialogs.Seen);
            }
            return shown;
        }

        [Fact]
        public void ListsEachDifferingSettingPerPage_ToleranceAndIdenticalSets()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                List<string> messages = new List<string>();
                List<string> shown = Compare(form, messages);
                // The first nine lines are the two group-1 pages, each header followed by its
                // rows.
                Assert.Equal(new[] {
                    "МТЗ гр1, отличных параметров - 3",
                    "Выдержка времени | 1.000 | 1.200 | с | uint32, шкала 0.001",
                    "Кратность пуска | 2.0 | 2.5 | о.е. | hi.lo",
                    "Напряжение пуска | 60.00 | 57.35 | В | hi.0lo",
                    "Логика гр1, отличных параметров - 4",
                    "АПВ | выведено | введено |  | бит 0",
                    "Режим пуска | по току | по напряжению |  | значения с 1",
                    "Характеристика | независимая | крутая |  | из словаря",
                    "Выходное реле | Нет | Срабатывание ЗМН |  | сигнал на реле" }, shown.Take(9));
                // Skip(2) passes over the two headers already checked above. The remaining pages
                // are then checked by header only.
                Assert.Equal(new[] { "МТЗ гр2, отличных параметров - 4", "Логика гр2, отличных параметров - 4", "Часы, отличных параметров - 1" }, shown.Where(s => s.Contains("отличных")).Skip(2));

                using (new Dialogs((f, text) => DialogResult.OK))
                    App.MenuItem(form, "Уставки устройства", "Скачать все уставки из устройства").PerformClick();
                Document document = App.Document(form);
                // The download makes the document equal to the device. Changing 1.2004 must still
                // count as equal, while 2.5006 must not, so exactly one difference is listed.
                document.GetDataPageTable("МТЗ гр1").Rows[1]["Value"] = "1.2004";
                document.GetDataPageTable("МТЗ гр1").Rows[2]["Value"] = "2.5006";
                Assert.Equal(new[] { "МТЗ гр1, отличных параметров - 1", "Кратность пуска | 2.5006 | 2.5 | о.е. | hi.lo" }, Compare(form, messages));

                // Restoring 2.5 makes the sets identical again. messages is cleared so that Last()
                // comes from this run.
                document.GetDataPageTable("МТЗ гр1").Rows[2]["Value"] = "2.5";
                messages.Clear();
                // When nothing differs, no comparison page is captured, and the program reports
                // identical sets instead.
                Assert.Empty(Compare(form, messages));
                Assert.Equal(": наборы уставок из файла и устройства идентичны", messages.Last());
            }
        }
    }
}
