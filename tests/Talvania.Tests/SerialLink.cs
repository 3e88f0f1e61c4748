using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Talvania.Tests
{
    /// <summary>A socat pseudo-terminal pair in a folder of the test's own: AppPort for the program, DevicePort for its peer.</summary>
    sealed class SerialLink : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "talvania-link-" + Guid.NewGuid().ToString("N"));
        private readonly Process m_Socat;

        public string AppPort { get { return Path.Combine(Folder, "ttyApp"); } }
        public string DevicePort { get { return Path.Combine(Folder, "ttyDevice"); } }

        public SerialLink()
        {
            Directory.CreateDirectory(Folder);
            m_Socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + AppPort + " pty,raw,echo=0,link=" + DevicePort) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(AppPort) && File.Exists(DevicePort)); i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            if (!m_Socat.HasExited) m_Socat.Kill();
            m_Socat.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The device stand-in on a link of its own, with the program's end registered as the
    /// machine's serial port. Without an image only the link is there, and nothing answers.
    /// Writes holds the stand-in's log lines of the writes it received.
    /// </summary>
    sealed class Device : IDisposable
    {
        public static readonly string ShippedImage = Path.Combine(TestMachine.Repo, "stubs", "DeviceStandIn", "device.xml");
        public readonly SerialLink Link = new SerialLink();
        private readonly List<string> m_Log = new List<string>();
        private readonly Process m_StandIn;

        public Device() : this(ShippedImage) { }

        public Device(string image)
        {
            TestMachine.SetSerialPorts(Link.AppPort);
            if (image == null) return;
            m_StandIn = Process.Start(new ProcessStartInfo("mono",
                Path.Combine(TestMachine.Repo, "bin", "DeviceStandIn", "DeviceStandIn.exe") + " " + Link.DevicePort + " " + image)
                { UseShellExecute = false, RedirectStandardOutput = true });
            m_StandIn.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_Log) m_Log.Add(e.Data); };
            m_StandIn.BeginOutputReadLine();
            for (int i = 0; i < 200 && Log.Count == 0; i++)
                Thread.Sleep(50);
        }

        public List<string> Log
        {
            get { lock (m_Log) return new List<string>(m_Log); }
        }

        /// <summary>The writes logged since the last call, without their time stamps.</summary>
        public List<string> TakeWrites()
        {
            Thread.Sleep(300);
            List<string> writes = new List<string>();
            lock (m_Log)
            {
                foreach (string line in m_Log)
                    if (line.Contains(" write ")) writes.Add(line.Substring(line.IndexOf(" write ") + 7));
                m_Log.RemoveAll(line => line.Contains(" write "));
            }
            return writes;
        }

        /// <summary>The device stops answering; the link stays.</summary>
        public void Stop()
        {
            if (m_StandIn != null && !m_StandIn.HasExited) m_StandIn.Kill();
        }

        public void Dispose()
        {
            Stop();
            Link.Dispose();
        }
    }
}
