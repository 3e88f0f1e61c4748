using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Talvania.Tests
{
    /// <summary>
    /// Answers the modal windows that the code under test opens on the test's thread: every
    /// 50 ms each open form other than those present at the start is shown to the answer
    /// function, and closed with the result it returns (None leaves it open).
    /// Seen records each window once as "caption: text".
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        private readonly Func<Form, string, DialogResult> m_Answer;
        private readonly List<Form> m_Known = new List<Form>();
        private readonly Timer m_Timer = new Timer();

        public Dialogs(Func<Form, string, DialogResult> answer)
        {
            m_Answer = answer;
            foreach (Form f in Application.OpenForms) m_Known.Add(f);
            m_Timer.Interval = 50;
            m_Timer.Tick += delegate { Look(); };
            m_Timer.Start();
        }

        private void Look()
        {
            foreach (Form f in new List<Form>(EnumerateForms()))
            {
                if (m_Known.Contains(f) || !f.Visible || !f.Modal) continue;
                string text = TextOf(f);
                if (!Seen.Contains(f.Text + ": " + text)) Seen.Add(f.Text + ": " + text);
                DialogResult result = m_Answer(f, text);
                if (result != DialogResult.None) f.DialogResult = result;
            }
        }

        private static IEnumerable<Form> EnumerateForms()
        {
            foreach (Form f in Application.OpenForms) yield return f;
        }

        /// <summary>Mono's message box draws its text itself; other windows show their controls' texts.</summary>
        public static string TextOf(Control c)
        {
            FieldInfo msg = c.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            if (msg != null) return (string)msg.GetValue(c);
            string text = c is Form ? "" : c.Text;
            foreach (Control child in c.Controls) text += "|" + TextOf(child);
            return text;
        }

        public void Dispose()
        {
            m_Timer.Dispose();
        }
    }

    /// <summary>The test's own Mono registry, where the serial ports of the machine are listed.</summary>
    static class TestMachine
    {
        static TestMachine()
        {
            string dir = Path.Combine(Path.GetTempPath(), "talvania-tests-registry-" + System.Diagnostics.Process.GetCurrentProcess().Id);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
        }

        public static void SetSerialPorts(params string[] ports)
        {
            Registry.LocalMachine.DeleteSubKeyTree("HARDWARE\\DEVICEMAP\\SERIALCOMM", false);
            if (ports.Length == 0) return;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM"))
                for (int i = 0; i < ports.Length; i++)
                    key.SetValue("port" + i, ports[i]);
        }
    }
}
