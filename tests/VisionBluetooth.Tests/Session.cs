using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Stubs.Devices;
using TestSupport;
using Xunit;

namespace VisionBluetooth.Tests
{
    /// <summary>
    /// VisionBluetooth.exe started from the test output folder as its start command starts it, with the
    /// Bluetooth module stand-in on COM6: and the logger stand-in on the PIC's port; the test is the
    /// central. Waits until the module advertises.
    /// </summary>
    sealed class Session : IDisposable
    {
        public readonly BluetoothModule Module = new BluetoothModule();
        public readonly LoggerDevice Logger = new LoggerDevice("VisionCE", 0x21);
        public readonly string Folder = Run.NewFolder();
        readonly Process m_Process;

        public Session() : this(null)
        {
            Assert.True(WaitFor(() => Module.Advertising, 30000), "the module never advertised");
        }

        /// <summary>With another device than the Bluetooth module on COM6: (when not null); no waiting.</summary>
        public Session(SerialDevice com6)
        {
            Module.Start(0);
            Logger.Start(0);
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Run.Folder, "VisionBluetooth.exe") + "\"");
            info.UseShellExecute = false;
            info.WorkingDirectory = Run.Folder;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            info.EnvironmentVariables["STUB_LOG"] = StubLog;
            info.EnvironmentVariables["STUB_COM6"] = com6 != null ? com6.Address : Module.Address;
            info.EnvironmentVariables["STUB_COM4"] = Logger.Address;
            m_Process = Process.Start(info);
        }

        public string StubLog { get { return Path.Combine(Folder, "stub.log"); } }

        public string Registry
        {
            get
            {
                string file = Path.Combine(Folder, "registry/LocalMachine/software/miroria/wifi software/current version/values.xml");
                return File.Exists(file) ? File.ReadAllText(file) : "";
            }
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            int deadline = Environment.TickCount + milliseconds;
            while (!condition())
            {
                if (Environment.TickCount > deadline)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public bool Exited(int milliseconds)
        {
            return m_Process.WaitForExit(milliseconds);
        }

        /// <summary>Runs xdotool with the arguments; its output.</summary>
        public static string XDoTool(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool", arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>
        /// The visible window of that title and size (other programs under test may show windows of the
        /// same title), waiting up to 10 s for it.
        /// </summary>
        public static string Window(string title, int width, int height)
        {
            string found = null;
            WaitFor(() =>
            {
                foreach (string window in XDoTool("search --onlyvisible --name \"^" + title + "$\"").Split('\n'))
                    if (window != "" && XDoTool("getwindowgeometry " + window).Contains("Geometry: " + width + "x" + height))
                        found = window;
                return found != null;
            }, 10000);
            Assert.NotNull(found);
            return found;
        }

        /// <summary>Raises the main window (480x272) above any other and clicks at x, y in it.</summary>
        public void Click(int x, int y)
        {
            string window = Window("Form1", 480, 272);
            XDoTool("windowraise " + window);
            XDoTool("mousemove --window " + window + " " + x + " " + y + " click 1");
        }

        /// <summary>Sends a command as the central and returns the reply packet of the same id.</summary>
        public byte[] Command(byte id, string letters, params byte[] arguments)
        {
            Module.SendPacket(id, Payload(letters, arguments));
            return Reply(id);
        }

        public static byte[] Payload(string letters, params byte[] arguments)
        {
            byte[] payload = new byte[2 + arguments.Length];
            payload[0] = (byte)letters[0];
            payload[1] = (byte)letters[1];
            Array.Copy(arguments, 0, payload, 2, arguments.Length);
            return payload;
        }

        /// <summary>The next packet of that id (others, such as samples, are passed over); throws after 10 s.</summary>
        public byte[] Reply(byte id)
        {
            int deadline = Environment.TickCount + 10000;
            while (Environment.TickCount < deadline)
            {
                byte got;
                byte[] packet = Module.ReceivePacket(deadline - Environment.TickCount, out got);
                if (packet != null && got == id)
                    return packet;
            }
            throw new TimeoutException("no reply " + id);
        }

        public void Dispose()
        {
            if (!m_Process.HasExited)
                m_Process.Kill();
            m_Process.WaitForExit();
            Module.Dispose();
            Logger.Dispose();
        }
    }
}
