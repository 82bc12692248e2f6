/*
 * Helpers that run the built programs under Mono from the test output folder, put their shipped
 * DataFlash tree where the programs look for it, and make fresh temp folders. Program passes
 * MONO_IOMAP=all plus any name/value pairs it is given and returns the exit code.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace TestSupport
{
    /// <summary>Runs a program of the build from the test's output folder under Mono, as its start command does.</summary>
    public static class Run
    {
        public static string Folder { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        /// <summary>Copies the program's shipped \DataFlash tree to this machine's /DataFlash (MONO_IOMAP=all).</summary>
        public static void InstallDataFlash()
        {
            string from = Path.Combine(Folder, "DataFlash");
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // Keeps the path below DataFlash with its leading separator, so
                // <Folder>/DataFlash/Vision/splash.bmp goes to /DataFlash/Vision/splash.bmp;
                // existing files are overwritten.
                string to = "/DataFlash" + file.Substring(from.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to, true);
            }
        }

        public static int Program(string exe, string args, params string[] environment)
        {
            // The path is quoted so that a Folder containing spaces stays one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, exe) + "\" " + args);
            info.UseShellExecute = false;
            info.WorkingDirectory = Folder;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // environment is read as name, value pairs; a trailing name without a value is
            // ignored.
            for (int i = 0; i + 1 < environment.Length; i += 2)
                info.EnvironmentVariables[environment[i]] = environment[i + 1];
            using (Process process = Process.Start(info))
            {
                // Waits up to 60 seconds, then kills the process and throws, so a hung program
                // fails the test instead of stalling it.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException(exe);
                }
                return process.ExitCode;
            }
        }

        public static string NewFolder()
        {
            // The GUID in "N" form, 32 hex digits with no hyphens, keeps each folder unique;
            // nothing here removes it afterwards.
            string path = Path.Combine(Path.GetTempPath(), "vision-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
