using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Talvania.Tests
{
    public class UserLogicTests
    {
        /// <summary>
        /// The eight signal names the device model provides; user names are appended after them in
        /// the document's signal array.
        /// </summary>
        private static readonly string[] s_DeviceNames = { "Нет", "Пуск МТЗ", "Срабатывание МТЗ", "Срабатывание ЗМН", "Вход 1", "Вход 2", "Вход 3", "Неисправность" };

        /// <summary>A program image as CompileCore reads it: header (little-endian words), modules, 64 public names of 16 bytes, extra bytes.</summary>
        private static byte[] Image(int modules, byte[] moduleBytes, string[] names, int extra, int settings, int publicNames = 64)
        {
            // Body layout: module bytes, then the public names, then the extra bytes. The settings
            // area is not part of the body.
            List<byte> body = new List<byte>(moduleBytes);
            for (int i = 0; i < publicNames; i++)
                body.AddRange(Encoding.GetEncoding(1251).GetBytes((i < names.Length ? names[i] : "Сигнал " + i).PadRight(16)));
            body.AddRange(new byte[extra]);
            // The length counts the 8-byte header and the body but not the settings area. With no
            // modules, 64 names and no extra bytes it is 8 + 1024 = 1032, and only its low 16 bits
            // go into the header.
            int length = 8 + body.Count;
            List<byte> image = new List<byte> { (byte)length, (byte)(length >> 8), 0, 0, (byte)modules, 0, (byte)settings, 0 };
            image.AddRange(body);
            // Each setting takes 4 bytes after the body.
            image.AddRange(new byte[settings * 4]);
            return image.ToArray();
        }

        private static string Pcl(byte deviceId, params string[] names)
        {
            string file = Path.Combine(Path.GetTempPath(), "talvania-" + Guid.NewGuid().ToString("N") + ".pcl");
            // A .pcl file is the ASCII text "premkopcl", then four bytes starting with deviceId,
            // then an image with no modules whose names are the ones given.
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes("premkopcl").Concat(new byte[] { deviceId, 0, 1, 0 }).Concat(Image(0, new byte[0], names, 0, 0)).ToArray());
            return file;
        }

        /// <summary>The files that the next file dialogs choose, in order.</summary>
        private readonly Queue<string> m_Files = new Queue<string>();

        /// <summary>Инструменты → Пользовательская логика; the action works the form; returns the names it listed last.</summary>
        private string[] UserLogic(TalvaniaMainForm form, Action<Form> action, List<string> messages)
        {
            // This stays null if the signals form never appears.
            string[] listed = null;
            using (Dialogs dialogs = new Dialogs((f, text) =>
            {
                // File dialogs are answered by choosing the next queued file; an empty queue
                // throws.
                if (f.GetType().Name == "DialogForm") { App.ChooseFile(f, m_Files.Dequeue()); return DialogResult.None; }
                if (!(f is UserLogicSignalsForm)) return DialogResult.OK;
                action(f);
                // The list is captured after the action, so it holds the names shown at the moment
                // the action ended.
                listed = f.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray();
                return DialogResult.None;
            }))
            {
                App.MenuItem(form, "Инструменты", "Пользовательская логика").PerformClick();
                // Only the texts starting with ": " or "ошибка" are kept, which leaves out plain
                // confirmations.
                messages.AddRange(dialogs.Seen.Where(s => s.StartsWith(": ") || s.StartsWith("ошибка")));
            }
            return listed;
        }

        private static void Click(Form f, string button)
        {
            f.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
        }

        private void FromFile(Form f, string file)
        {
            // The file must be queued before the click, because the click opens the dialog that
            // takes it.
            m_Files.Enqueue(file);
            Click(f, "Из файла логики");
        }

        [Fact]
        public void FromLogicFileTheUserSignalsTakeItsPublicNames_OtherFilesAreRefused()
        {
            string good = Pcl(0, "Моя 1", "Моя 2", "Моя 3", "Моя 4");
            string other = Pcl(1, "Чужая 1");
            string text = Path.GetTempFileName();
            // The text is close to the .pcl magic but not equal to it, so it is refused as a file
            // of an unsupported type.
            File.WriteAllText(text, "premkopc? not a logic file");
            try
            {
                using (new Device())
                using (TalvaniaMainForm form = App.Start())
                {
                    App.NewDocument(form, "РЗ-100 версия 1.20");
                    List<string> messages = new List<string>();
                    string[] listed = UserLogic(form, f =>
                    {
                        FromFile(f, text);
                        FromFile(f, other);
                        Assert.Equal(new[] { "Пользовательский 1", "Пользовательский 2", "Пользовательский 3", "Пользовательский 4" },
                            f.Controls.OfType<ListBox>().Single().Items.Cast<string>());
                        FromFile(f, good);
                        Click(f, "Применить");
                    }, messages);
                    Assert.Equal(new[] { ": Ошибка при открытии файла. файл неподдерживаемого типа",
                                         ": Ошибка при открытии файла. файл для неподдерживаемого устройства или его версии" }, messages);
                    // Names come back padded to 16 characters, the width they take in the image.
                    string[] names = { "Моя 1           ", "Моя 2           ", "Моя 3           ", "Моя 4           " };
                    Assert.Equal(names, listed);
                    Document document = App.Document(form);
                    // The applied names follow the eight device signals, and they are also stored
                    // in the user-name table of the document's XDocument.
                    Assert.Equal(s_DeviceNames.Concat(names), document.m_LogSigDB.m_SigAr);
                    Assert.Equal(names, document.XDocument.Tables[Document.cs_TN_UserLogSigNames].Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
                    // The row is given "10001" before its tab opens; the tab then shows that row
                    // as the second user name.
                    document.GetDataPageTable("Логика гр1").Rows[4]["Value"] = "10001";
                    App.DoubleClickNode(form, "Логика гр1");
                    Assert.Equal("Моя 2           ", App.Column(App.Tabs(form).CurrentDataPage, 2)[4]);
                }
            }
            finally
            {
                File.Delete(good);
                File.Delete(other);
                File.Delete(text);
            }
        }

        [Fact]
        public void FromDeviceTheUserSignalNamesAreReadAndApplied()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                string[] names = { "Логика пуска    ", "Логика отключ.  ", "Логика сигн.    ", "Логика блок.    " };
                Assert.Equal(names, UserLogic(form, f => { Click(f, "Из устройства"); Click(f, "Применить"); }, new List<string>()));
                Assert.Equal(s_DeviceNames.Concat(names), App.Document(form).m_LogSigDB.m_SigAr);
            }
        }

        [Fact]
        public void CancelLeavesTheDocumentsNamesAlsoAfterAReadFromTheDevice()
        {
            using (new Device())
            using (TalvaniaMainForm form = App.Start())
            {
                App.NewDocument(form, "РЗ-100 версия 1.20");
                string[] before = App.Document(form).m_LogSigDB.m_SigAr.ToArray();
                string[] listed = UserLogic(form, f =>
                {
                    Click(f, "Из устройства");
                    // The list already shows the names read from the device when Отмена is
                    // clicked, and the document keeps its earlier array.
                    Assert.Equal("Логика пуска    ", f.Controls.OfType<ListBox>().Single().Items[0]);
                    Click(f, "Отмена");
                }, new List<string>());
                Assert.Equal(before, App.Document(form).m_LogSigDB.m_SigAr);
            }
        }

        [Fact]
        public void DeCompileRefusesImagesWhoseLengthsOrIndexesDoNotFit()
        {
            // With 4 settings, link 3 is in range and the decoded module's first link is 5.
            byte[] module = { 1, 0, 2, 0, 0, 0, 1, 0, 5, 0, 6, 0, 3, 0 };   // id 1, one input and the output, one setting with link 3
            Assert.Equal(5, new CompileCore().DeCompile(Image(1, module, new string[0], 0, 4))[0].LogLinksAr[0]);
            foreach (byte[] bad in new[] {
                Image(0, new byte[0], new string[0], 0, 0).Take(1031).ToArray(),   // shorter than its length
                Image(1, module, new string[0], 0, 3),                               // setting link past the settings
                Image(0, new byte[0], new string[0], 0, 0, 63),                      // names past the program
                Image(0, new byte[0], new string[0], 17, 0) })                       // extra records not of 18 bytes
                Assert.Equal("Ошибка в открываемой логической схеме", Assert.ThrowsAny<Exception>(() => new CompileCore().DeCompile(bad)).Message);
        }
    }
}
