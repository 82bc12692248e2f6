using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TestSupport;

namespace VisionUpdate.Tests
{
    /// <summary>
    /// VisionUpdate.exe started from the test output folder as its start command starts it, with
    /// the updates of \USB Disk\Updates it is given; its windows are driven with xdotool.
    /// </summary>
    public sealed class Updater : IDisposable
    {
        public const string Updates = "/USB Disk/Updates";
        public readonly string Folder = Run.NewFolder();
        Process m_Process;

        public string Log { get { return Path.Combine(Folder, "stub.log"); } }
        public string[] LogLines { get { return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0]; } }

        /// <summary>Puts the shipped updates of these kinds (PIC, OS, App) on the USB disk, and nothing else.</summary>
        public static void InstallUpdates(params string[] kinds)
        {
            if (Directory.Exists(Updates))
                Directory.Delete(Updates, true);
            Directory.CreateDirectory(Updates);
            foreach (string kind in kinds)
                Copy(Path.Combine(Run.Folder, "USB Disk/Updates", kind), Path.Combine(Updates, kind));
            if (Array.IndexOf(kinds, "OS") >= 0)
            {
                string exe = Path.Combine(Updates, "Recovery/lpupgradeA02.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(exe));
                File.Copy(Path.Combine(Run.Folder, "lpupgradeA02.sh"), exe);
                Tool("chmod", "+x \"" + exe + "\"");
            }
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>Sets HKEY_LOCAL_MACHINE\Ident Desc, the running OS, in the run's registry.</summary>
        public void SetOsIdent(string desc)
        {
            string key = Path.Combine(Folder, "registry/LocalMachine/ident");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values>\n<value name=\"Desc\"\ntype=\"string\">" + desc + "</value>\n</values>\n");
        }

        public void Start(params string[] environment)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Run.Folder, "VisionUpdate.exe") + "\"");
            info.UseShellExecute = false;
            info.WorkingDirectory = Run.Folder;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["STUB_LOG"] = Log;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            for (int i = 0; i + 1 < environment.Length; i += 2)
                info.EnvironmentVariables[environment[i]] = environment[i + 1];
            m_Process = Process.Start(info);
        }

        /// <summary>The id of this program's visible window with this title, waiting up to 60 s.</summary>
        public string Window(string title)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < end)
            {
                string id = Tool("xdotool", "search --onlyvisible --pid " + m_Process.Id + " --name \"^" + title + "$\"").Trim();
                if (id.Length > 0)
                    return id.Split('\n')[0];
                if (m_Process.HasExited)
                    throw new InvalidOperationException("VisionUpdate ended (" + m_Process.ExitCode + ") before the window " + title);
                Thread.Sleep(200);
            }
            throw new TimeoutException(title);
        }

        /// <summary>Presses a key in a window: space on the main window is the Start Update button, Return closes a message.</summary>
        public void Press(string window, string key)
        {
            Thread.Sleep(300);
            Tool("xdotool", "windowfocus --sync " + window);
            Tool("xdotool", "key " + key);
        }

        public int WaitForExit()
        {
            if (!m_Process.WaitForExit(60000))
                throw new TimeoutException("VisionUpdate.exe");
            return m_Process.ExitCode;
        }

        static string Tool(string name, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(name, args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            if (m_Process != null && !m_Process.HasExited)
                m_Process.Kill();
        }
    }
}
