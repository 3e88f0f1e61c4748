using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Talvania.Tests
{
    /// <summary>
    /// Answers the modal windows that the code under test opens on the test's thread: every
    /// 50 ms each new modal form is handed, from the message loop, to the answer function, and
    /// closed with the result it returns (None leaves it open, e.g. after clicking a button).
    /// Seen records each window as "caption: text".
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
            List<Form> open = new List<Form>();
            foreach (Form f in Application.OpenForms) open.Add(f);
            foreach (Form f in open)
            {
                if (m_Known.Contains(f) || !f.Visible || !f.Modal) continue;
                m_Known.Add(f);
                Form form = f;
                string text = TextOf(form);
                Seen.Add(form.Text + ": " + text);
                form.BeginInvoke((Action)delegate
                {
                    DialogResult result = m_Answer(form, text);
                    if (result != DialogResult.None) form.DialogResult = result;
                });
            }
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

    /// <summary>
    /// The machine as the program sees it: the test's own Mono registry, where the serial ports
    /// are listed, the program's own folder (bin/app) as its start-up path, where it finds
    /// Lib\DataModels, and a folder that exists for Mono's file dialogs to open in (the one they
    /// remember may be gone, and then they refuse every file while ~/Desktop is missing).
    /// </summary>
    static class TestMachine
    {
        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
        public static readonly string AppFolder = Path.Combine(Repo, "bin", "app");

        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        static TestMachine()
        {
            string dir = Path.Combine(Path.GetTempPath(), "talvania-tests-registry-" + System.Diagnostics.Process.GetCurrentProcess().Id);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
            mono_runtime_set_main_args(1, new[] { Path.Combine(AppFolder, "Talvania.exe") });
            typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig").GetMethod("SetValue", BindingFlags.Static | BindingFlags.Public)
                .Invoke(null, new object[] { "FileDialog", "LastFolder", Path.GetTempPath() });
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
