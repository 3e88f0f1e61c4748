/*
 * Checks the device clock through the program's window. Each test starts a Device and the main
 * form, then opens a new document for one device model. It then reads the "Часы" page or runs a
 * time-sync tool. ReadClockPage downloads that page and returns its value column. Registers turns
 * the fn-16 lines of the Device's write log into register values. Tests call device.TakeWrites()
 * just before the action under test, so only that action's writes are checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Talvania.Tests
{
    public class ClockTests
    {
        /// <summary>
        /// The value column the clock page should show, row by row, in order. It mixes stamps with
        /// and without milliseconds and includes "нет записи" rows.
        /// </summary>
        private static readonly string[] s_Stamps = {
            "15/03/26,08:05:09.120", "01/04/26,12:00:00.500", "нет записи", "20/05/26,23:59:59",
            "20/05/26,23:59:59.007", "01/06/26,00:00:00.042", "нет записи" };

        private static string[] ReadClockPage(TalvaniaMainForm form)
        {
            // Opening the node first makes the clock page the current tab, which the download and
            // CurrentDataPage below both act on.
            App.DoubleClickNode(form, "Часы");
            // The download can raise a modal message. OK is answered to every window so that
            // PerformClick returns.
            using (new Dialogs((f, text) => DialogResult.OK))
                App.MenuItem(form, "Уставки устройства", "Скачать текущую вкладку").PerformClick();
            // Column 2 is the one holding the displayed values.
            return App.Column(App.Tabs(form).CurrentDataPage, 2);
        }

        /// <summary>The register values the stand-in logged for a fn-16 write, in order.</summary>
        private static int[] Registers(List<string> writes)
        {
            // Only fn-16 lines count, one value per line. Each line is split on spaces: index 3 is
            // the register, as the tests check, and index 5 is the value, parsed as hex, so
            // "0x02D5" gives 725.
            return writes.Where(w => w.StartsWith("fn 16")).Select(w => Convert.ToInt32(w.Split(' ')[5], 16)).ToArray();
        }

        [Fact]
        public void TimeStampRowsShowEachLayoutAndEmptyRecords()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                // Comparing whole arrays also pins the row count and order, including the empty
                // records.
                Assert.Equal(s_Stamps, ReadClockPage(form));
            }
        }

        [Fact]
        public void TimeSyncWritesThePcTimeInBytesAndTheClockRowShowsIt()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                // Drops the writes logged while the document opened, so the next call returns only
                // the sync's writes.
                device.TakeWrites();
                // before and after bracket the tool run, so the written time can be range-checked.
                DateTime before = DateTime.Now;
                Assert.Equal(new[] { ": устройство успешно синхронизировано с ПК" }, App.RunTool(form, "Синхронизация времени", f => { }));
                DateTime after = DateTime.Now;
                List<string> writes = device.TakeWrites();
                // One write per register, to the four consecutive addresses 0x0500 to 0x0503.
                Assert.Equal(new[] { "0x0500", "0x0501", "0x0502", "0x0503" }, writes.Select(w => w.Split(' ')[3]));
                int[] r = Registers(writes);
                // Each register packs two byte fields, high byte first. r0 is year minus 2000 and
                // month, r1 is day and hour, r2 is minute and second. For example, r0 = 0x1A03
                // gives 2026 and March.
                DateTime written = new DateTime(2000 + (r[0] >> 8), r[0] & 0xFF, r[1] >> 8, r[1] & 0xFF, r[2] >> 8, r[2] & 0xFF);
                // The lower bound is one second early because written has no fraction of a second.
                // Truncating, say, 08:05:09.900 to 08:05:09 would otherwise fall before before.
                Assert.InRange(written, before.AddSeconds(-1), after);
                // The fourth register must be 0, and the clock row read back below is expected to
                // end in ".000".
                Assert.Equal(0, r[3]);
                // Row 0 of the re-read page must show the synced time, formatted with the
                // invariant culture.
                Assert.Equal(written.ToString("dd/MM/yy,HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + ".000", ReadClockPage(form)[0]);
            }
        }

        [Fact]
        public void TimeSyncUnixWritesSecondsLowWordFirst_HighLowReversesTheWords()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                device.TakeWrites();
                // Seconds since 1970-01-01 are counted from the local DateTime.Now, with no UTC
                // conversion, to match what the tool writes.
                long before = (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
                Assert.Equal(new[] { ": устройство успешно синхронизировано с ПК" }, App.RunTool(form, "Синхронизация времени (Unix)", f => { }));
                long after = (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
                List<string> writes = device.TakeWrites();
                // The Unix sync writes its own block, 0x0530 to 0x0533.
                Assert.Equal(new[] { "0x0530", "0x0531", "0x0532", "0x0533" }, writes.Select(w => w.Split(' ')[3]));
                int[] r = Registers(writes);
                // Low word first: r0 is bits 0–15, r1 bits 16–31, and so on. r0 = 0x5678 with r1 =
                // 0x1234 gives 0x12345678. The casts to long matter, since an int shifted by 32 or
                // 48 would not move the bits.
                long seconds = r[0] | ((long)r[1] << 16) | ((long)r[2] << 32) | ((long)r[3] << 48);
                Assert.InRange(seconds, before, after);
                // Row 4 of the clock page must show the Unix time, with the ".007" suffix.
                Assert.Equal(new DateTime(1970, 1, 1).AddSeconds(seconds).ToString("dd/MM/yy,HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + ".007",
                    ReadClockPage(form)[4]);

                // Changes the tool's WordOrder attribute in the document's property table. The
                // next run of the tool writes the words in reverse.
                App.Document(form).m_PluginPropetryTablesList["Синхронизация времени (Unix)"].FirstChild.Attributes["WordOrder"].Value = "HighLow";
                App.RunTool(form, "Синхронизация времени (Unix)", f => { });
                r = Registers(device.TakeWrites());
                // With the words reversed, the first register holds the top word, which is 0 for
                // present-day times.
                Assert.Equal(0, r[0]);
                // r3 is now the low word and r2 the next one. The upper bound gets five extra
                // seconds because this second run happens after after was taken.
                Assert.InRange(r[3] | ((long)r[2] << 16), before, after + 5);
            }
        }

        [Fact]
        public void WritingTheClockPageSetsTheClockAtItsRowsAddress()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                // Reads the clock page first so the page has values to write back. The writes
                // logged so far are then dropped.
                ReadClockPage(form);
                device.TakeWrites();
                using (new Dialogs((f, text) => DialogResult.OK))
                    App.MenuItem(form, "Уставки устройства", "Загрузить текущую вкладку").PerformClick();
                // Writing the page must target the same 0x0500–0x0503 block that the time sync
                // uses.
                Assert.Equal(new[] { "0x0500", "0x0501", "0x0502", "0x0503" }, device.TakeWrites().Where(w => w.StartsWith("fn 16")).Select(w => w.Split(' ')[3]));
            }
        }
    }
}
