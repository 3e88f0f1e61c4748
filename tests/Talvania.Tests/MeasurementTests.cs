using System.IO;
using System.Linq;
using Xunit;

namespace Talvania.Tests
{
    public class MeasurementTests
    {
        [Fact]
        public void MeasurementTabRefreshesFromTheDeviceAndShowsUnknownWhenItStopsAnswering()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                App.DoubleClickNode(form, "Измерения");
                DataPageView page = App.Tabs(form).CurrentDataPage;
                string[] live = { "123.400", "0.000", "1000.000          120.00 ˚" };
                Assert.True(App.WaitFor(() => App.Column(page, 2).SequenceEqual(live), 5000), string.Join(" | ", App.Column(page, 2)));
                Assert.False(App.MenuItem(form, "Уставки устройства", "Скачать текущую вкладку").Enabled);
                Assert.False(App.MenuItem(form, "Уставки устройства", "Загрузить текущую вкладку").Enabled);

                device.Stop();
                Assert.True(App.WaitFor(() => App.Column(page, 2).All(v => v == "????"), 10000), string.Join(" | ", App.Column(page, 2)));
                // Closing the tabs leaves the program's poll running; the test ends it with the window.
                App.Private<System.Timers.Timer>(form, "m_autoUpdateTimer").Dispose();
            }
        }

        [Fact]
        public void ValuesUnderTheirThresholdShowZeroAndNoPhase()
        {
            string image = Path.GetTempFileName();
            File.WriteAllText(image, File.ReadAllText(Device.ShippedImage).Replace(
                "<regs addr=\"0x0200\">0 1234 0 20 0 1000 0 12000</regs>", "<regs addr=\"0x0200\">0 2 0 50 0 5 0 12000</regs>"));
            try
            {
                using (new Device(image))
                using (TalvaniaMainForm form = App.Start())
                {
                    App.NewDocument(form, "РЗ-100 версия 1.20");
                    App.DoubleClickNode(form, "Измерения");
                    DataPageView page = App.Tabs(form).CurrentDataPage;
                    string[] live = { "0.000", "0.500", "0.000          - ˚" };
                    Assert.True(App.WaitFor(() => App.Column(page, 2).SequenceEqual(live), 5000), string.Join(" | ", App.Column(page, 2)));
                    App.Private<System.Timers.Timer>(form, "m_autoUpdateTimer").Dispose();
                }
            }
            finally
            {
                File.Delete(image);
            }
        }
    }
}
