using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using TestSupport;
using Xunit;
using Launcher = VisionLaunch.VisionLaunch;

namespace VisionLaunch.Tests
{
    /// <summary>
    /// The launcher runs from its own Main in the test host (MONO_IOMAP=all from the runsettings), on
    /// this machine's /DataFlash and /USB Disk; the tests drive its menu and dialogs from inside its
    /// message loop. They share those folders, so they run one at a time.
    /// </summary>
    public class LauncherTests
    {
        const string AppsList = "/DataFlash/Vision/Apps.txt";
        const string Usb = "/USB Disk";
        static readonly string Folder;
        static readonly string Log;

        static LauncherTests()
        {
            Folder = Run.NewFolder();
            Log = Path.Combine(Folder, "stub.log");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            Environment.SetEnvironmentVariable("STUB_LOG", Log);
            Run.InstallDataFlash();
        }

        // Only this class's folder of the USB disk goes; other tests may use the disk at the same time.
        public LauncherTests()
        {
            if (Directory.Exists(Usb + "/Tools"))
                Directory.Delete(Usb + "/Tools", true);
            SetWifi(0);
        }

        static void SetWifi(int enabled)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\MIRORIA\Wifi Software\Current Version", "WifiEnabled", enabled);
        }

        static string Block(string title, string path, string exec)
        {
            return "Title=English," + title + ";\nPath=" + path + ";\nExec=" + exec + ";\n\n";
        }

        // An app folder of the run holding its program (the launcher only needs the file there).
        static string App(string name, string exe)
        {
            string dir = Path.Combine(Folder, name);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(Run.Folder, "VisionSplash.exe"), Path.Combine(dir, exe));
            return dir;
        }

        // Runs the launcher's Main; 'drive' runs once its window is up.
        static int RunLauncher(Action<Launcher> drive)
        {
            WhenShown(drive);
            return (int)typeof(Launcher).Assembly.EntryPoint.Invoke(null, null);
        }

        static void WhenShown<T>(Action<T> answer) where T : Form
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form == null || !form.Visible)
                    return;
                timer.Stop();
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }

        // Closes the next message box; the returned function gives its text.
        static Func<string> WhenMessageBox()
        {
            string text = null;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null || !box.Visible)
                    return;
                timer.Stop();
                timer.Dispose();
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.DialogResult = DialogResult.OK;
            };
            timer.Start();
            return () => text;
        }

        static ListView Grid(Launcher form)
        {
            return form.Controls.OfType<ListView>().Single();
        }

        static string[] Titles(Launcher form)
        {
            return Grid(form).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        static void Select(Launcher form, string title)
        {
            Grid(form).Items.Cast<ListViewItem>().Single(i => i.Text == title).Selected = true;
        }

        static MenuItem Menu(Launcher form, int top, int item)
        {
            return form.Menu.MenuItems[top].MenuItems[item];
        }

        static void Close(Launcher form)
        {
            Menu(form, 0, 0).PerformClick();
        }

        static void Click(Form dialog, string text)
        {
            dialog.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        // V1: the grid shows the apps of Apps.txt sorted by title; the WiFi app only with WifiEnabled=1.
        [Fact]
        public void GridShowsTheAppsAndTheWifiAppOnlyWhenEnabled()
        {
            File.WriteAllText(AppsList, Block("Wifi Setup", App("VisionWifi", "VisionWifi.exe"), "VisionWifi.exe") +
                                        Block("Splash", App("VisionSplash", "VisionSplash.exe"), "VisionSplash.exe"));
            string[] hidden = null, shown = null;
            Assert.Equal(0, RunLauncher(form => { hidden = Titles(form); Close(form); }));
            SetWifi(1);
            Assert.Equal(0, RunLauncher(form => { shown = Titles(form); Close(form); }));
            Assert.Equal(new[] { "Splash" }, hidden);
            Assert.Equal(new[] { "Splash", "Wifi Setup" }, shown);
        }

        // V2: activating an app starts its program; once it ends the launcher exits with 0.
        [Fact]
        public void LaunchStartsTheAppAndExitsWhenItEnds()
        {
            // The splash program with the native stand-ins it calls, as built beside the tests.
            File.WriteAllText(AppsList, Block("Splash", Run.Folder.TrimEnd('/'), "VisionSplash.exe"));
            File.Delete(Log);
            int code = RunLauncher(form =>
            {
                Select(form, "Splash");
                typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Grid(form), new object[] { EventArgs.Empty });
            });
            Assert.Equal(0, code);
            // The splash program itself ran: it drew its splash through the stand-in.
            Assert.Contains(@"SHLoadDIBitmap \DataFlash\Vision\splash.bmp", File.ReadAllLines(Log));
        }

        // V2: an app whose program is gone since the grid was shown is not started; the launcher
        // says so and stays usable.
        [Fact]
        public void LaunchOfAMissingProgramTellsSo()
        {
            string dir = App("Gone", "Gone.exe");
            File.WriteAllText(AppsList, Block("Splash", dir, "Gone.exe"));
            string said = null;
            int menus = 0;
            Assert.Equal(0, RunLauncher(form =>
            {
                File.Delete(Path.Combine(dir, "Gone.exe"));
                Func<string> box = WhenMessageBox();
                Select(form, "Splash");
                typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Grid(form), new object[] { EventArgs.Empty });
                said = box();
                menus = form.Menu.MenuItems.Count;
                Close(form);
            }));
            Assert.Equal("The application could not be started.", said);
            Assert.Equal(2, menus);
        }

        // V3: Exit > Close ends the launcher with 0.
        [Fact]
        public void ExitCloses()
        {
            File.WriteAllText(AppsList, Block("Splash", App("VisionSplash", "VisionSplash.exe"), "VisionSplash.exe"));
            Launcher shown = null;
            Assert.Equal(0, RunLauncher(form => { shown = form; Close(form); }));
            Assert.True(shown.IsDisposed);
        }

        // Where the app of the USB disk installs to.
        static string ToolsDir { get { return Path.Combine(Folder, "Tools"); } }

        // The USB disk of V4: an app folder with its install.txt, program and a sub folder.
        static void UsbApp()
        {
            Directory.CreateDirectory(Usb + "/Tools/data");
            File.WriteAllText(Usb + "/Tools/install.txt", Block("Tools", ToolsDir, "VisionSplash.exe"));
            File.Copy(Path.Combine(Run.Folder, "VisionSplash.exe"), Usb + "/Tools/VisionSplash.exe");
            File.WriteAllText(Usb + "/Tools/data/values.txt", "1,2,3");
        }

        // V4: Settings > Install application copies the app from the USB disk, adds its block and shows
        // it; the refreshed grid still hides the WiFi app while WifiEnabled is 0.
        [Fact]
        public void InstallCopiesTheAppFromTheUsbDisk()
        {
            File.WriteAllText(AppsList, Block("Splash", App("VisionSplash", "VisionSplash.exe"), "VisionSplash.exe") +
                                        Block("Wifi Setup", App("VisionWifi", "VisionWifi.exe"), "VisionWifi.exe"));
            if (Directory.Exists(ToolsDir))
                Directory.Delete(ToolsDir, true);
            UsbApp();
            string[] offered = null, titles = null;
            Assert.Equal(0, RunLauncher(form =>
            {
                WhenShown<InstallApp>(dlg => { offered = dlg.AppsListBox.Items.Cast<string>().ToArray(); dlg.AppsListBox.SelectedItem = "Tools"; Click(dlg, "OK"); });
                Menu(form, 1, 1).PerformClick();
                titles = Titles(form);
                Close(form);
            }));
            Assert.Contains("Tools", offered);
            Assert.Equal(new[] { "Splash", "Tools" }, titles);
            Assert.Equal("1,2,3", File.ReadAllText(Path.Combine(ToolsDir, "data/values.txt")));
            Assert.True(File.Exists(Path.Combine(ToolsDir, "VisionSplash.exe")));
            Assert.EndsWith("\nTitle=English,Tools;\nPath=" + ToolsDir + ";\nExec=VisionSplash.exe;\n", File.ReadAllText(AppsList));
        }

        // V4 error paths: no USB disk, and a USB disk without any install.txt, each say so. The
        // machine's disk is put aside meanwhile and back afterwards.
        [Fact]
        public void InstallWithoutUsbDiskOrAppTellsSo()
        {
            File.WriteAllText(AppsList, Block("Splash", App("VisionSplash", "VisionSplash.exe"), "VisionSplash.exe"));
            string noDisk = null, noApp = null;
            string aside = Usb + " (aside)";
            bool present = Directory.Exists(Usb);
            if (present)
                Directory.Move(Usb, aside);
            try
            {
                Assert.Equal(0, RunLauncher(form =>
                {
                    Func<string> box = WhenMessageBox();
                    Menu(form, 1, 1).PerformClick();
                    noDisk = box();
                    Directory.CreateDirectory(Usb + "/Empty");
                    box = WhenMessageBox();
                    Menu(form, 1, 1).PerformClick();
                    noApp = box();
                    Close(form);
                }));
            }
            finally
            {
                if (Directory.Exists(Usb))
                    Directory.Delete(Usb, true);
                if (present)
                    Directory.Move(aside, Usb);
            }
            Assert.Equal("No USB disk found. Insert a USB disk and try again.", noDisk);
            Assert.Equal("No applications to install were found on the USB disk.", noApp);
        }

        // An app that is installed already is updated in place: its files are replaced, Apps.txt stays.
        [Fact]
        public void InstallOfAnInstalledAppReplacesItsFiles()
        {
            UsbApp();
            File.WriteAllText(AppsList, Block("Tools", App("Tools", "VisionSplash.exe"), "VisionSplash.exe"));
            File.WriteAllText(Path.Combine(ToolsDir, "old.txt"), "old");
            string before = File.ReadAllText(AppsList);
            Assert.Equal(0, RunLauncher(form =>
            {
                WhenShown<InstallApp>(dlg => { dlg.AppsListBox.SelectedItem = "Tools"; Click(dlg, "OK"); });
                Menu(form, 1, 1).PerformClick();
                Close(form);
            }));
            Assert.False(File.Exists(Path.Combine(ToolsDir, "old.txt")));
            Assert.Equal("1,2,3", File.ReadAllText(Path.Combine(ToolsDir, "data/values.txt")));
            Assert.Equal(before, File.ReadAllText(AppsList));
        }

        static string Password()
        {
            return (string)typeof(Launcher).GetField("PASSWORD", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        // V5: Settings > Remove application refuses a wrong password; the right one removes the
        // app's block and folder and leaves the other apps.
        [Fact]
        public void RemoveNeedsThePasswordAndRemovesBlockAndFolder()
        {
            string splash = App("VisionSplash", "VisionSplash.exe");
            File.WriteAllText(AppsList, Block("Splash", splash, "VisionSplash.exe") + Block("Tools", App("Tools", "VisionSplash.exe"), "VisionSplash.exe"));
            string refused = null, afterWrong = null;
            string[] titles = null;
            Assert.Equal(0, RunLauncher(form =>
            {
                Select(form, "Tools");
                Func<string> box = WhenMessageBox();
                WhenShown<RemoveApp>(dlg => { dlg.Controls.OfType<TextBox>().Single().Text = "wrong"; Click(dlg, "OK"); });
                Menu(form, 1, 0).PerformClick();
                refused = box();
                afterWrong = File.ReadAllText(AppsList);
                Select(form, "Tools");
                WhenShown<RemoveApp>(dlg => { dlg.Controls.OfType<TextBox>().Single().Text = Password(); Click(dlg, "OK"); });
                Menu(form, 1, 0).PerformClick();
                titles = Titles(form);
                Close(form);
            }));
            Assert.Equal("Incorrect password", refused);
            Assert.Contains("Title=English,Tools;", afterWrong);
            Assert.Equal(new[] { "Splash" }, titles);
            Assert.False(Directory.Exists(ToolsDir));
            Assert.Equal("Title=English,Splash;\nPath=" + splash + ";\nExec=VisionSplash.exe;\n", File.ReadAllText(AppsList));
        }

        // ParseFile: a block is complete once Title, Path and Exec are read, with its titles per
        // language; a block without Exec is no app.
        [Fact]
        public void ParseFileReadsCompleteBlocksWithTheirLanguages()
        {
            string dir = App("Tools", "VisionSplash.exe");
            string[] lines = {
                "Title=English,Tools;", "Title=Deutsch,Werkzeuge;", "Path=" + dir + ";", "Exec=VisionSplash.exe;",
                "Title=English,Broken;", "Path=" + dir + ";" };
            Launcher form = new Launcher();
            MethodInfo parse = typeof(Launcher).GetMethod("ParseFile", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string[]) }, null);
            Assert.True((bool)parse.Invoke(form, new object[] { lines }));
            Array apps = (Array)typeof(Launcher).GetField("_Applications", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            object app = Assert.Single(apps.Cast<object>());
            Func<string, object> get = name => app.GetType().GetProperty(name).GetValue(app);
            Assert.Equal(new[] { "English", "Deutsch" }, get("Languages"));
            Assert.Equal(new[] { "Tools", "Werkzeuge" }, get("Titles"));
            Assert.Equal(dir, get("TargetDirectory"));
            Assert.Equal("VisionSplash.exe", get("Executable"));
            Assert.NotNull(get("Icon"));
            form.Dispose();
        }
    }
}
