/*
 * Checks the measurement page of a new document against a simulated device image. Measure starts
 * the device and the window, opens the page and waits for the third column to hold the expected
 * live values. It then hands form, page and device to the test body. Test images are made by
 * rewriting one register line of the shipped image.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Talvania.Tests
{
    public class MeasurementTests
    {
        /// <summary>
        /// Opens the measurement tab with the device on the image, waits until the page shows the
        /// live values, and runs the rest of the test on it.
        /// </summary>
        private static void Measure(string image, string[] live, Action<TalvaniaMainForm, DataPageView, Device> then)
        {
            using (Device device = new Device(image))
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                App.DoubleClickNode(form, "Измерения");
                DataPageView page = App.Tabs(form).CurrentDataPage;
                // The third grid column holds the values, and the failure message shows what it
                // held when the five seconds ran out.
                Assert.True(App.WaitFor(() => App.Column(page, 2).SequenceEqual(live), 5000), string.Join(" | ", App.Column(page, 2)));
                then(form, page, device);
                // Closing the tabs leaves the program's poll running; the test ends it with the window.
                App.Private<System.Timers.Timer>(form, "m_autoUpdateTimer").Dispose();
            }
        }

        [Fact]
        public void MeasurementTabRefreshesFromTheDeviceAndShowsUnknownWhenItStopsAnswering()
        {
            Measure(Device.ShippedImage, new[] { "123.400", "0.000", "1000.000          120.00 ˚" }, (form, page, device) =>
            {
                // Both per-tab transfer menu items must stay disabled while the measurement page
                // is current.
                Assert.False(App.MenuItem(form, "Уставки устройства", "Скачать текущую вкладку").Enabled);
                Assert.False(App.MenuItem(form, "Уставки устройства", "Загрузить текущую вкладку").Enabled);

                device.Stop();
                // Once the device stops answering, every value in the column must turn to ????
                // within ten seconds.
                Assert.True(App.WaitFor(() => App.Column(page, 2).All(v => v == "????"), 10000), string.Join(" | ", App.Column(page, 2)));
            });
        }

        [Fact]
        public void ValuesUnderTheirThresholdShowZeroAndNoPhase()
        {
            string image = Path.GetTempFileName();
            // Only the registers from 0x0200 change: 1234 becomes 2, 20 becomes 50 and 1000
            // becomes 5, while 12000 stays. The expected column changes from 123.400, 0.000 and
            // 1000.000 at 120.00 degrees to 0.000, 0.500 and 0.000 with a dash for the phase.
            File.WriteAllText(image, File.ReadAllText(Device.ShippedImage).Replace(
                "<regs addr=\"0x0200\">0 1234 0 20 0 1000 0 12000</regs>", "<regs addr=\"0x0200\">0 2 0 50 0 5 0 12000</regs>"));
            try
            {
                Measure(image, new[] { "0.000", "0.500", "0.000          - ˚" }, (form, page, device) => { });
            }
            finally
            {
                // The temporary image is removed even when the assertions fail.
                File.Delete(image);
            }
        }
    }
}
