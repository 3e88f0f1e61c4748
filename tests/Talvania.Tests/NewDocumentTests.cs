/*
 * Checks how a new settings document is made: by picking a model from the list, by cancelling that
 * list, by automatic detection of the connected device's version, and directly through Document
 * from an edited model file. The resulting tree is compared as text. The main window's menus and
 * enabled state are checked afterwards.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Talvania.Tests
{
    public class NewDocumentTests
    {
        [Fact]
        public void ManualChoiceListsBothModelsAndOpensEachWithItsTree()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                // The offered models are sorted before comparison, so the list's own order is not
                // tested.
                Assert.Equal(new[] { "РЗ-100 версия 1.20", "РЗ-50 версия 1.00" },
                    App.NewDocument(form, "РЗ-100 версия 1.20").OrderBy(s => s));
                // Children nest in brackets: two set groups, each with a protection page and a
                // logic page, then the measurement, clock and configuration pages.
                Assert.Equal("РЗ-100[гр1[МТЗ, Логика], гр2[МТЗ, Логика], Измерения, Часы, Конфигурация]", App.TreeText(App.Tree(form).Nodes));

                // A second document replaces the first and leaves only the smaller model's single
                // settings page.
                App.NewDocument(form, "РЗ-50 версия 1.00");
                Assert.Equal("РЗ-50[Уставки]", App.TreeText(App.Tree(form).Nodes));
            }
        }

        [Fact]
        public void CancelInTheModelListMakesNoDocumentAndTheWindowWorksOn()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                using (new Dialogs((f, text) =>
                {
                    // Any other box gets No, and the model chooser is closed with its Отмена
                    // button.
                    if (!(f is DataModelChooseDialog)) return DialogResult.No;
                    App.Click(f, "Отмена");
                    return DialogResult.None;
                }))
                    App.MenuItem(form, "Файл уставок", "Новый").PerformClick();
                Assert.Empty(App.Tree(form).Nodes);
                // The windowing layer's internal IsEnabled is reached by reflection to show that
                // the main window is enabled again after the modal list closed.
                System.Reflection.MethodInfo isEnabled = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("IsEnabled", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                Assert.True((bool)isEnabled.Invoke(null, new object[] { form.Handle }));
            }
        }

        [Fact]
        public void AutoDetectionShowsTheDeviceVersionAndOpensItsModel()
        {
            using (Device device = new Device())
            using (TalvaniaMainForm form = App.Start())
            using (Dialogs dialogs = new Dialogs((f, text) => DialogResult.Yes))
            {
                App.MenuItem(form, "Файл уставок", "Новый").PerformClick();
                // Both boxes are answered Yes: first the question, then the detected version
                // string with its padding and a line break, which leads to that model's document.
                Assert.Equal(new[] {
                    ": Произвести автоматическое определение версии подключенного устройства?",
                    ": Версия подключенного устройства - РЗ-100 v1.20        \nпродолжить работу с этой версией устройства" }, dialogs.Seen);
                Assert.Equal("РЗ-100", App.Tree(form).Nodes[0].Text);
                // The detected model enables user logic, so the Tools menu offers that item.
                Assert.Contains("Пользовательская логика", App.MenuItem(form, "Инструменты").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void EachOfThreeSetGroupsHasItsOwnPagesAtItsOwnAddresses()
        {
            string model = Path.GetTempFileName();
            // The model file is copied with flex logic turned off and three set groups instead of
            // two.
            File.WriteAllText(model, File.ReadAllText(Path.Combine(TestMachine.Repo, "Talvania", "Lib", "DataModels", "RZ-100_v1.20.xml"))
                .Replace("wFlexLogic=\"+\" SetGrNum=\"2\"", "wFlexLogic=\"-\" SetGrNum=\"3\""));
            try
            {
                // Document is built straight from the file without the window, and only its page
                // tables are checked.
                Document document = new Document(model, "none", 9600, null);
                document.MakeDocument();
                // The group pages start 256 apart: 4096, 4352 and 4608.
                Assert.Equal(new[] { "4096", "4352", "4608" }, new[] { "МТЗ гр1", "МТЗ гр2", "МТЗ гр3" }.Select(page => (string)document.GetDataPageTable(page).Rows[0]["Addr"]));
                // With logic off, the third group's logic page still exists and starts 16 past
                // that group's protection page, at 4624.
                Assert.Equal("4624", (string)document.GetDataPageTable("Логика гр3").Rows[0]["Addr"]);
            }
            finally
            {
                File.Delete(model);
            }
        }

        [Fact]
        public void AutoDetectionReportsAnUnknownVersionAndASilentDevice()
        {
            string image = Path.GetTempFileName();
            File.WriteAllText(image, "<device><text addr=\"0\">РЗ-999 v9.99        </text></device>");
            try
            {
                // The first pass serves a device whose version text matches no model, and the
                // second a device created with a null image. Each pass must end with an error as
                // the second message and no document.
                foreach (string answer in new[] { image, null })
                    using (new Device(answer))
                    using (TalvaniaMainForm form = App.Start())
                    using (Dialogs dialogs = new Dialogs((f, text) => DialogResult.Yes))
                    {
                        App.MenuItem(form, "Файл уставок", "Новый").PerformClick();
                        Assert.Equal("ошибка: " + (answer != null ? "Модель данных для версии подключенного устройства отсутствует" : "невозможно инициализировать связь"),
                            dialogs.Seen[1]);
                        Assert.Empty(App.Tree(form).Nodes);
                    }
            }
            finally
            {
                File.Delete(image);
            }
        }
    }
}
