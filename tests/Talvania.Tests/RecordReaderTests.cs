/*
 * Runs the oscillogram tools against the simulated device and checks the lists they show and the
 * COMTRADE files they write. Each test gets its own temporary folder, created in the constructor
 * and deleted with its contents in Dispose, so record.cfg and record.dat never carry over.
 * ListAndDownload opens a tool, captures its grid, checks an empty slot, downloads one row and
 * waits for both files. The other tests drive the same tools for a wrong record number, a
 * selection change during a read, an overwritten record and an interrupted read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Talvania.Tests
{
    public class RecordReaderTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the name keeps separate test instances from sharing a folder.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "talvania-rec-" + Guid.NewGuid().ToString("N"));

        public RecordReaderTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// Opens the tool, keeps its list, checks that an empty slot's "Загрузить" stays disabled,
        /// downloads the record of the given row into records.cfg/.dat and returns the list.
        /// </summary>
        private string[] ListAndDownload(string tool, int emptyRow, int row, List<string> messages = null)
        {
            string cfg = Path.Combine(m_Folder, "record.cfg");
            string[] listed = null;
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                List<string> shown = App.RunTool(form, tool, f =>
                {
                    DataGridView grid = App.All<DataGridView>(f).Single();
                    Button load = App.All<Button>(f).Single(b => b.Text == "Загрузить");
                    listed = App.Rows(grid);
                    // A negative index skips the empty-slot check, for a tool whose list has no
                    // empty row.
                    if (emptyRow >= 0)
                    {
                        App.ClickRow(grid, emptyRow);
                        Assert.False(load.Enabled);
                    }
                    App.ClickRow(grid, row);
                    Assert.True(load.Enabled);
                    load.PerformClick();
                    // Both files must exist within twenty seconds, the .dat named by swapping the
                    // extension of the .cfg.
                    Assert.True(App.WaitFor(() => System.IO.File.Exists(cfg) && System.IO.File.Exists(Path.ChangeExtension(cfg, ".dat")), 20000));
                    // A condition that never holds turns the wait into a fixed 300 ms pause before
                    // the tool window closes.
                    App.WaitFor(() => false, 300);
                }, cfg);
                // Messages are copied only when the caller passed a list for them.
                if (messages != null) messages.AddRange(shown);
            }
            return listed;
        }

        private string[] Written(string extension)
        {
            // The files are read as code page 1251, so Cyrillic channel names compare as text.
            return System.IO.File.ReadAllLines(Path.Combine(m_Folder, "record" + extension), System.Text.Encoding.GetEncoding(1251));
        }

        // The samples of record 1 (PluginRecReader01 and PluginRecReader layout): Ia = 100k - 300, Ua = 1000 + k, inputs bit 0 and bit 3 of k.
        private static readonly string[] s_Samples1 = Enumerable.Range(0, 8).Select(k =>
            (k + 1) + "," + (k * 0.833f).ToString(new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "." }) + "," + (100 * k - 300) + "," + (1000 + k) + "," + (k & 1) + "," + ((k >> 3) & 1)).ToArray();

        [Fact]
        public void RecordReaderListsRecordsAndWritesComtrade()
        {
            // The third slot has no record: it shows empty times and the absent-record text, and
            // its Загрузить stays disabled.
            Assert.Equal(new[] {
                "1 | 15/03/26,08:05:09.107 | 15/03/26,08:05:09.120 | Пуск по току",
                "2 | 01/04/26,12:00:00.487 | 01/04/26,12:00:00.500 | Внешний пуск",
                "3 |  |  | запись отсутствует" }, ListAndDownload("Осциллограммы", 2, 0));
            Assert.Equal(new[] {
                ",COMTRADE", "4,2A,2D",
                "1,Ia,A,,A,0.03,0,0,-32767,32767", "2,Ua,A,,V,0.1,0,0,-32767,32767",
                "1,Pusk,0", "2,Otkl,0",
                "50.000", "1", "1200,13",
                "03/15/26,08:05:09", "03/15/26,08:05:09", "ASCII" }, Written(".cfg"));
            Assert.Equal(s_Samples1, Written(".dat"));
        }

        [Fact]
        public void RecordReaderUnixTimeListsRecordsAndWritesComtrade()
        {
            // The Unix-time variant lists the same two records, and its empty slot shows that no
            // time is given.
            Assert.Equal(new[] {
                "1 | 15/03/26,08:05:09.107 | 15/03/26,08:05:09.120 | Пуск по току",
                "2 | 01/04/26,12:00:00.487 | 01/04/26,12:00:00.500 | Внешний пуск",
                "3 | время не указано | время не указано | запись отсутствует" }, ListAndDownload("Осциллограммы (Unix)", 2, 0));
            Assert.Equal(new[] { "03/15/26,08:05:09", "03/15/26,08:05:09" }, Written(".cfg").Skip(9).Take(2));
            Assert.Equal(s_Samples1, Written(".dat"));
        }

        [Fact]
        public void RecordReaderUnixTimeRefusesAnAnswerForAnotherRecord()
        {
            // The record window at 0x2301 loses its base offset and a clear rule on 0x2300 is
            // added. The tool must then reject the answer with the record-number error, whose
            // address 8960 is 0x2300.
            string image = Path.Combine(m_Folder, "device.xml");
            System.IO.File.WriteAllText(image, System.IO.File.ReadAllText(Device.ShippedImage).Replace(
                "<window addr=\"0x2301\" size=\"7\" bank=\"rt008u\" base=\"-14\" select=\"0x2300*14\"/>",
                "<window addr=\"0x2301\" size=\"7\" bank=\"rt008u\" select=\"0x2300*14\"/><clear on=\"0x2300\" reg=\"0x2300\"/>"));
            using (new Device(image))
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                Assert.Equal(new[] { "ошибка: несоответствие номера записи, адрес: 8960" }, App.RunTool(form, "Осциллограммы (Unix)", f => { }));
            }
        }

        [Fact]
        public void RecordReader02ListsRecordsAndWritesComtradeAtItsRate()
        {
            Assert.Equal(new[] {
                "1 | 15/03/26,08:05:08 | 15/03/26,08:05:09 | причина запуска не определяется",
                "2 | 01/04/26,11:59:59 | 01/04/26,12:00:00 | причина запуска не определяется",
                "3 |  |  | причина запуска не определяется" }, ListAndDownload("Осциллограммы 02", -1, 0));
            Assert.Equal(new[] { "600,16", "03/15/26,08:05:08", "03/15/26,08:05:09" }, Written(".cfg").Skip(8).Take(3));
            // Only the first two sample lines are compared, and the file must hold eight lines.
            Assert.Equal(new[] { "1,0,-300,1000,0,0", "2,1.666667,-200,1001,1,0" }, Written(".dat").Take(2));
            Assert.Equal(8, Written(".dat").Length);
        }

        [Fact]
        public void RecordReader14xListsTriggersAndWritesTheRecordBetweenItsMarkers()
        {
            // The 14x list adds a third time column, and an empty slot shows question marks.
            Assert.Equal(new[] {
                "1 | 15/03/26,08:05:09.115 | 15/03/26,08:05:09.130 | 15/03/26,08:05:09.120 | Срабатывание МТЗ",
                "2 | 01/04/26,12:00:00.495 | 01/04/26,12:00:00.525 | 01/04/26,12:00:00.500 | Логика отключ.  ",
                "3 | ???????? | ???????? | ???????? | запись отсутствует" }, ListAndDownload("Осциллограммы 14x", 2, 0));
            // The file's times carry microseconds, .117 and .125, and lie between the listed start
            // .115 and end .130.
            Assert.Equal(new[] {
                ",COMTRADE", "4,2A,2D",
                "1,Ia,A,,A,0.03,0,0,-32767,32767", "2,Ua,A,,V,0.1,0,0,-32767,32767",
                "1,Пуск МТЗ,0", "2,Вход 1,0",
                "50.000", "1", "800,7",
                "03/15/26,08:05:09.117000", "03/15/26,08:05:09.125000", "ASCII" }, Written(".cfg"));
            // A second configuration with transliterated channel names is written beside the
            // first.
            Assert.Equal(new[] { "1,Pusk MTZ,0", "2,Vhod 1,0" }, Written("_WithTranslit.cfg").Skip(4).Take(2));
            // Seven samples are written, their times 1.25 apart.
            Assert.Equal(new[] {
                "1,0,200,-100,0,1", "2,1.25,300,-150,1,1", "3,2.5,400,-200,0,0", "4,3.75,500,32766,1,0",
                "5,5,600,-300,0,1", "6,6.25,700,-350,1,1", "7,7.5,800,-400,0,0" }, Written(".dat"));
        }

        [Fact]
        public void RecordReader14xSavesTheRecordItReadWhenAnotherRowIsSelectedMeanwhile()
        {
            string cfg = Path.Combine(m_Folder, "record.cfg");
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                Assert.Empty(App.RunTool(form, "Осциллограммы 14x", f =>
                {
                    DataGridView grid = App.All<DataGridView>(f).Single();
                    App.ClickRow(grid, 0);
                    App.Click(f, "Загрузить");
                    // The second row is selected 300 ms into the download of the first.
                    System.Threading.Thread.Sleep(300);
                    App.ClickRow(grid, 1);
                    Assert.True(App.WaitFor(() => System.IO.File.Exists(Path.ChangeExtension(cfg, ".dat")), 20000));
                    App.WaitFor(() => false, 300);
                }, cfg));
            }
            // The saved file still starts at the first record's time, so the read finished the
            // record it began.
            Assert.Equal("03/15/26,08:05:09.117000", Written(".cfg")[9]);
        }

        [Fact]
        public void RecordReader14xRefreshesItsListWhenTheDeviceOverwroteTheRecord()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                string[] listed = null;
                List<string> messages = App.RunTool(form, "Осциллограммы 14x", f =>
                {
                    // The document's own Modbus core is taken from a private field, so two
                    // registers can be written while the tool is open, as the device does when it
                    // overwrites its recorder.
                    ModbusCoreNS.ModbusCore core = App.Private<DDBInterface.BasicDDBInterface>(App.Document(form), "m_DDBInterface").MODBUSCore;
                    core.PortOpen();
                    core.PresetSingleRegister(1, 0x30FF, 1);
                    core.PresetSingleRegister(1, 0x3106, 0x6A00);
                    core.PortClose();
                    DataGridView grid = App.All<DataGridView>(f).Single();
                    App.ClickRow(grid, 0);
                    App.Click(f, "Загрузить");
                    // There is no file to wait for, so the wait is a fixed 1.5 s pause for the
                    // error and the list refresh.
                    App.WaitFor(() => false, 1500);
                    listed = App.Rows(grid);
                });
                Assert.Equal(new[] { "ошибка: не удалось прочитать запись. На устройство произошла перезапись данных регистратора. Повторите выбор записи для загрузки" }, messages);
                // The first row's fourth field, its third time, must no longer be the .120 listed
                // before, which shows the list was read again.
                Assert.NotEqual("15/03/26,08:05:09.120", listed[0].Split(new[] { " | " }, StringSplitOptions.None)[3]);
            }
        }

        [Fact]
        public void InterruptAndClosingFreeThePortForTheMainWindow()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                Assert.Empty(App.RunTool(form, "Осциллограммы 14x", f =>
                {
                    App.ClickRow(App.All<DataGridView>(f).Single(), 0);
                    App.Click(f, "Загрузить");
                    // Interrupting must enable Загрузить again at once.
                    App.Click(f, "Прервать");
                    Assert.True(App.All<Button>(f).Single(b => b.Text == "Загрузить").Enabled);
                    App.WaitFor(() => false, 500);
                }, Path.Combine(m_Folder, "record.cfg")));
                // Reading the configuration page after the tool closed shows that the port was
                // freed.
                Assert.Equal(new[] { "1", "500" }, App.ReadConfigurationPage(form));
            }
        }
    }
}
