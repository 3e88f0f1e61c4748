using System;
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
}
