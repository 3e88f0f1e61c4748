/*
 * Checks the event-journal tools of a document: reading records from the device and decoding them
 * into grid rows, saving to and loading from .evt files, cancelling a read, and the errors for a
 * damaged file or a silent device. ReadFromDevice clicks the read button and waits until that
 * button is enabled again, which marks the end of the read. Read wraps one whole run with its own
 * Device and form, for tests that only compare rows. Temporary files get GUID names and are
 * deleted in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Talvania.Tests
{
    public class EventLogTests
    {
        /// <summary>"из устройства", waiting until the read ends; returns each grid's rows.</summary>
        private static List<string[]> ReadFromDevice(Form tool, List<int> progressMaximum = null)
        {
            // The read button stays disabled while a read runs. Waiting up to 20 s for it to be
            // enabled again is how the end of the read is detected.
            App.Click(tool, "из устройства");
            Button read = App.All<Button>(tool).Single(b => b.Text == "из устройства");
            Assert.True(App.WaitFor(() => read.Enabled, 20000));
            // The progress bar's maximum is sampled only after the read has ended.
            if (progressMaximum != null) progressMaximum.Add(App.All<ProgressBar>(tool).Single().Maximum);
            // One array per grid, with each row flattened by App.Rows.
            return App.All<DataGridView>(tool).Select(App.Rows).ToList();
        }

        private static List<string[]> Read(string tool, List<string> messages = null)
        {
            List<string[]> grids = null;
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                // RunTool returns the windows shown while the tool ran; the rows come back through
                // the callback.
                List<string> shown = App.RunTool(form, tool, f => grids = ReadFromDevice(f));
                if (messages != null) messages.AddRange(shown);
            }
            return grids;
        }

        [Fact]
        public void JournalDecodesBytesTimeKeyedCausesAndScaledCurrent_SavesAndLoadsItsFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "talvania-" + Guid.NewGuid().ToString("N") + ".evt");
            // This tool shows dates as MM/dd/yyyy, unlike the dd/MM/yy of the v1.23 journals
            // below.
            string[] expected = {
                "05/20/2026,23:59:59 | Внешнее отключение | 0.00",
                "04/01/2026,12:00:00 | ЗМН | 1500.00",
                "03/15/2026,08:05:09 | МТЗ | 300.00" };
            try
            {
                using (new Device())
                using (TalvaniaMainForm form = App.Start())
                {
                    App.NewDocument(form, "РЗ-100 версия 1.20");
                    string[] loaded = null;
                    List<int> maximum = new List<int>();
                    // The file path is passed to RunTool for the file dialog that "Сохранить"
                    // opens. The second run loads the same file through "из файла".
                    App.RunTool(form, "Журнал событий", f =>
                    {
                        Assert.Equal(expected, ReadFromDevice(f, maximum).Single());
                        App.Click(f, "Сохранить");
                    }, file);
                    // Reading these three records leaves the progress bar's maximum at 5.
                    Assert.Equal(new[] { 5 }, maximum);
                    App.RunTool(form, "Журнал событий", f =>
                    {
                        App.Click(f, "из файла");
                        loaded = App.Rows(App.All<DataGridView>(f).Single());
                    }, file);
                    Assert.Equal(expected, loaded);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DamagedFileShowsItsErrorAndTheProgramGoesOn()
        {
            string file = Path.Combine(Path.GetTempPath(), "talvania-" + Guid.NewGuid().ToString("N") + ".evt");
            // An unclosed root element, so reading the file must fail.
            File.WriteAllText(file, "<EventDataSet>");
            List<string> messages = null;
            try
            {
                using (new Device())
                using (Timer start = new Timer { Interval = 100 })
                {
                    start.Tick += delegate
                    {
                        // Stopped at once so the body runs a single time.
                        start.Stop();
                        // The form that Main created is found through Application.OpenForms.
                        TalvaniaMainForm form = Application.OpenForms.OfType<TalvaniaMainForm>().Single();
                        App.NewDocument(form, "РЗ-100 версия 1.20");
                        messages = App.RunTool(form, "Журнал событий", f => App.MouseClick(f, "из файла"), file);
                        // A program that has ended waits in its loop for nothing more: the failure leaves it from here.
                        Assert.True(form.Visible);
                        // Closing may raise a window; it is answered with OK so that Main's loop
                        // can end.
                        using (new Dialogs((f, text) => DialogResult.OK))
                            form.Close();
                    };
                    start.Start();
                    // Main is static, non-public and takes no arguments. Invoke returns only after
                    // its message loop ends.
                    typeof(TalvaniaMainForm).Assembly.GetType("Talvania.Program").GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);
                }
            }
            finally
            {
                File.Delete(file);
            }
            // Checked after Main has returned, because messages is only assigned inside the
            // timer's tick.
            Assert.Equal(new[] { "ошибка: невозможно прочитать данные из файла, файл поврежден" }, messages);
        }

        [Fact]
        public void JournalWithUnixTimeDecodesTheSameEvents()
        {
            // The Unix-time journal must decode to the same three rows as the plain journal.
            Assert.Equal(new[] {
                "05/20/2026,23:59:59 | Внешнее отключение | 0.00",
                "04/01/2026,12:00:00 | ЗМН | 1500.00",
                "03/15/2026,08:05:09 | МТЗ | 300.00" }, Read("Журнал событий (Unix)").Single());
        }

        [Fact]
        public void Journal123DecodesMillisecondsFaultUnitsRelaysAndInputMask()
        {
            string[] expected = {
                "20/05/26,23:59:59.007 | Срабатывание реле | RL3 | 0000 0001",
                "01/04/26,12:00:00.500 | Пуск АПВ | ------ | 0000 0000",
                "15/03/26,08:05:09.120 | МТЗ | 300.00 А | 1010 0000" };
            // Both time layouts of the v1.23 journal must produce identical rows.
            Assert.Equal(expected, Read("Журнал событий v1.23").Single());
            Assert.Equal(expected, Read("Журнал событий v1.23 (Unix)").Single());
        }

        // The channels Ia, Ib, Ic, 3I0, Ua, Ub, Uc, 3U0 of the two kinds of records in the image:
        // magnitude × factor × ratio, angle against Ua (BaseChanIndex 4); 3I0 and 3U0 are under their
        // thresholds.
        private const string s_Fault = "500.000          20.00 ˚ | 480.000          260.00 ˚ | 490.000          140.00 ˚ | 0.000          - ˚ | 577.000          0.00 ˚ | 570.000          240.00 ˚ | 575.000          120.00 ˚ | 0.000          - ˚";
        /// <summary>
        /// Every channel at 1000 with angles 0, 120 and 240, and the 3I0 and 3U0 channels below
        /// their thresholds.
        /// </summary>
        private const string s_Even = "1000.000          0.00 ˚ | 1000.000          120.00 ˚ | 1000.000          240.00 ˚ | 0.000          - ˚ | 1000.000          0.00 ˚ | 1000.000          120.00 ˚ | 1000.000          240.00 ˚ | 0.000          - ˚";

        [Fact]
        public void EventsAndFailsTabsShowValuesRelativeAnglesMasksAndCauseSignals()
        {
            // This tool fills two grids; grids[0] has three records and grids[1] has two.
            List<string[]> grids = Read("События и аварии");
            Assert.Equal(new[] {
                "20/05/26,23:59:59.007 | Срабатывание ЗМН | " + s_Even + " | 11111111 | 1111 | ----",
                "01/04/26,12:00:00.500 | Логика пуска     | " + s_Even + " | 00000000 | 0000 | ΔT=250 мс",
                "15/03/26,08:05:09.120 | Срабатывание МТЗ | " + s_Fault + " | 10100000 | 0100 | ΔT=00:00:01.500" }, grids[0]);
            Assert.Equal(new[] {
                "01/04/26,12:00:00.500 | Срабатывание ЗМН | " + s_Even + " | 01000000 | 0100",
                "15/03/26,08:05:09.120 | Срабатывание МТЗ | " + s_Fault + " | 10000000 | 1000" }, grids[1]);
        }

        [Fact]
        public void WithoutRelativePhasesTheAnglesStayAsRead()
        {
            List<string[]> grids = null;
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                // Setting RelativePhases to "-" shows the angles as read. Each one is 10° higher
                // than in s_Fault because the read Ua is at 10°: Ia reads 30°, which was shown as
                // 30 − 10 = 20°.
                App.Document(form).m_PluginPropetryTablesList["События и аварии"].ChildNodes[1].Attributes["RelativePhases"].Value = "-";
                App.RunTool(form, "События и аварии", f => grids = ReadFromDevice(f));
            }
            Assert.Equal("15/03/26,08:05:09.120 | Срабатывание МТЗ | 500.000          30.00 ˚ | 480.000          270.00 ˚ | 490.000          150.00 ˚ | 0.000          - ˚ | " +
                "577.000          10.00 ˚ | 570.000          250.00 ˚ | 575.000          130.00 ˚ | 0.000          - ˚ | 10000000 | 1000", grids[1][1]);
        }

        /// <summary>
        /// The four journal tools that the next tests loop over.
        /// </summary>
        private static readonly string[] s_Journals = { "Журнал событий", "Журнал событий (Unix)", "Журнал событий v1.23", "Журнал событий v1.23 (Unix)" };

        [Fact]
        public void CancelStopsTheReadWithNoErrorAndFreesThePortForTheMainWindow()
        {
            string image = Path.GetTempFileName();
            // Uses a copy of the shipped device image with a size="800" attribute added to three
            // banks, and passes that copy to this test's Device.
            File.WriteAllText(image, File.ReadAllText(Device.ShippedImage)
                .Replace("<bank name=\"ev005\">", "<bank name=\"ev005\" size=\"800\">").Replace("<bank name=\"ev007\">", "<bank name=\"ev007\" size=\"800\">")
                .Replace("<bank name=\"ev007u\">", "<bank name=\"ev007u\" size=\"800\">"));
            try
            {
                using (new Device(image))
                using (TalvaniaMainForm form = App.Start())
                {
                    App.NewDocument(form, "РЗ-100 версия 1.20");
                    foreach (string tool in s_Journals)
                    {
                        // Each tool is asked for 40 events before it runs.
                        App.Document(form).m_PluginPropetryTablesList[tool].FirstChild.Attributes["EventCount"].Value = "40";
                        int rows = -1;
                        Assert.Empty(App.RunTool(form, tool, f =>
                        {
                            App.Click(f, "из устройства");
                            ProgressBar progress = App.All<ProgressBar>(f).Single();
                            // Waits until the progress bar shows that the read has started, then
                            // cancels it mid-way.
                            Assert.True(App.WaitFor(() => progress.Value > 0, 10000));
                            App.Click(f, "Отмена");
                            Button read = App.All<Button>(f).Single(b => b.Text == "из устройства");
                            Assert.True(App.WaitFor(() => read.Enabled, 20000));
                            // An extra 300 ms lets any late rows arrive before the rows are
                            // counted.
                            App.WaitFor(() => false, 300);
                            rows = App.All<DataGridView>(f).Single().Rows.Count;
                        }));
                        // A cancelled read must leave the grid empty, and Assert.Empty above
                        // requires that no window was shown.
                        Assert.Equal(0, rows);
                    }

                    // After all four cancelled reads, the main window's configuration read must
                    // still work.
                    Assert.Equal(new[] { "1", "500" }, App.ReadConfigurationPage(form));
                }
            }
            finally
            {
                File.Delete(image);
            }
        }

        [Fact]
        public void AFileLoadedAfterADeviceReadTakesThePlaceOfItsRows()
        {
            string file = Path.Combine(Path.GetTempPath(), "talvania-" + Guid.NewGuid().ToString("N") + ".evt");
            try
            {
                using (new Device())
                using (TalvaniaMainForm form = App.Start())
                {
                    App.NewDocument(form, "РЗ-100 версия 1.20");
                    foreach (string tool in s_Journals.Concat(new[] { "События и аварии" }))
                    {
                        List<string[]> read = null, loaded = null;
                        App.RunTool(form, tool, f =>
                        {
                            read = ReadFromDevice(f);
                            App.Click(f, "Сохранить");
                            // Loading twice must give the same rows as one read, so a load
                            // replaces the grid's rows rather than appending to them.
                            App.Click(f, "из файла");
                            App.Click(f, "из файла");
                            loaded = App.All<DataGridView>(f).Select(App.Rows).ToList();
                        }, file, file, file);
                        Assert.Equal(read, loaded);
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void WithNoDeviceAnsweringTheToolsShowTheCommunicationError()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                // From here on the device gives no answers.
                device.Stop();
                // The journal shows the communication error and then the read error.
                Assert.Equal(new[] { "ошибка: невозможно инициализировать связь", "ошибка: ошибка чтения из данных из устройства" },
                    App.RunTool(form, "Журнал событий", f => ReadFromDevice(f)));
                bool enabled = true;
                // The events tool shows the communication error twice, and its read button must
                // end up disabled.
                Assert.Equal(new[] { "ошибка: невозможно инициализировать связь", "ошибка: невозможно инициализировать связь" },
                    App.RunTool(form, "События и аварии", f => enabled = App.All<Button>(f).Single(b => b.Text == "из устройства").Enabled));
                Assert.False(enabled);
            }
        }
    }
}
