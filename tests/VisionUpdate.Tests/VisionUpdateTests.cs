using System;
using System.IO;
using System.Linq;
using Stubs.Devices;
using TestSupport;
using Xunit;

namespace VisionUpdate.Tests
{
    // The tests share \USB Disk\Updates, so they run one after another (one class).
    public class VisionUpdateTests
    {
        static readonly string Qug = Path.Combine(Run.Folder, "USB Disk/Updates/PIC/Vision.qug");
        static readonly string[] QugLines = File.ReadAllLines(Qug).Where(l => l.StartsWith("L")).ToArray();

        static LoggerDevice Pic(byte firmware)
        {
            LoggerDevice device = new LoggerDevice("VisionCE", firmware);
            device.Start(0);
            return device;
        }

        // U1: title.txt, the USB disk, the PIC version and DC power are checked at load; without DC
        // power the window says so, and Start Update does not start.
        [Fact]
        public void LoadChecksDcPowerAndThePicVersion()
        {
            Updater.InstallUpdates("PIC");
            using (LoggerDevice pic = Pic(0x17))
            using (Updater updater = new Updater())
            {
                updater.Start("STUB_COM4", pic.Address, "STUB_AC_LINE", "0");
                updater.Press(updater.Window("Error"), "Return");
                string main = updater.Window("Vision Update");
                updater.Press(main, "space");
                updater.Press(updater.Window("Error"), "Return");
                updater.Window("Vision Update");
                Assert.Equal(2, updater.LogLines.Count(l => l == "GetSystemPowerStatusEx2 ACLineStatus=0"));
                Assert.Contains("SetCommState COM4: 38400", updater.LogLines); // the PIC answered AA at load
                Assert.Empty(pic.ProgramLines);
                Assert.DoesNotContain("visionPicReset", updater.LogLines);
            }
        }

        // U2, step 1: a PIC older than title.txt's PicVersion takes every line of Vision.qug through
        // its bootloader, the checksums agree, and the handheld restarts.
        [Fact]
        public void StartUpdateProgramsThePic()
        {
            Updater.InstallUpdates("PIC");
            using (LoggerDevice pic = Pic(0x17))
            using (Updater updater = new Updater())
            {
                updater.Start("STUB_COM4", pic.Address);
                updater.Press(updater.Window("Vision Update"), "space");
                updater.Press(updater.Window("Update Complete"), "Return");
                Assert.Equal(0, updater.WaitForExit());
                Assert.Equal(QugLines, pic.ProgramLines);
                Assert.True(pic.ProgramStarted);
                Assert.Equal("lpReset", updater.LogLines.Last());
            }
        }

        // A checksum that differs from the PIC's ends the PIC step as a failure: the message says
        // so and the handheld restarts (the form used to stay at "Step 1 of 3" for ever).
        [Fact]
        public void AWrongChecksumFailsTheUpdate()
        {
            Updater.InstallUpdates("PIC", "App");
            string qug = Path.Combine(Updater.Updates, "PIC/Vision.qug");
            File.WriteAllLines(qug, new[] { "C 0x00000001" }.Concat(QugLines));
            using (LoggerDevice pic = Pic(0x17))
            using (Updater updater = new Updater())
            {
                updater.Start("STUB_COM4", pic.Address);
                updater.Press(updater.Window("Vision Update"), "space");
                updater.Press(updater.Window("Update Failed"), "Return");
                Assert.Equal(0, updater.WaitForExit());
                Assert.False(pic.ProgramStarted);
                Assert.Equal("lpReset", updater.LogLines.Last());
                Assert.False(Directory.Exists("/DataFlash/StopwatchNew")); // no later step ran
            }
        }

        // A PIC that already runs PicVersion is left alone; with nothing to restart for, the
        // updater just closes.
        [Fact]
        public void ThePicOfTheSameVersionIsNotUpdated()
        {
            Updater.InstallUpdates("PIC");
            using (LoggerDevice pic = Pic(0x18))
            using (Updater updater = new Updater())
            {
                updater.Start("STUB_COM4", pic.Address);
                updater.Press(updater.Window("Vision Update"), "space");
                updater.Press(updater.Window("Update Complete"), "Return");
                Assert.Equal(0, updater.WaitForExit());
                Assert.Empty(pic.ProgramLines);
                Assert.DoesNotContain("lpReset", updater.LogLines);
            }
        }

        // U2, step 2: an OS other than OsVersion is flashed by Updates\Recovery\lpupgradeA02.exe,
        // which restarts the handheld.
        [Fact]
        public void StartUpdateRunsTheOsUpgrade()
        {
            Updater.InstallUpdates("OS");
            using (Updater updater = new Updater())
            {
                updater.SetOsIdent("mxs28x-1.19");
                updater.Start();
                updater.Press(updater.Window("Vision Update"), "space");
                updater.WaitForExit();
                Assert.Contains("lpupgradeA02 flash NK.bin 27", updater.LogLines);
                Assert.Equal("lpupgradeA02 reboot", updater.LogLines.Last());
            }
        }

        // An OS upgrade program that ends without a restart lets the update go on to the
        // applications and its end.
        [Fact]
        public void AnOsUpgradeThatReturnsGoesOnToTheApplications()
        {
            Updater.InstallUpdates("OS", "App");
            string exe = Path.Combine(Updater.Updates, "Recovery/lpupgradeA02.exe");
            File.WriteAllLines(exe, File.ReadAllLines(exe).Where(l => !l.StartsWith("kill")));
            if (Directory.Exists("/DataFlash/Stopwatch"))
                Directory.Delete("/DataFlash/Stopwatch", true);
            using (Updater updater = new Updater())
            {
                updater.SetOsIdent("mxs28x-1.19");
                updater.Start();
                updater.Press(updater.Window("Vision Update"), "space");
                updater.Press(updater.Window("Update Complete"), "Return");
                Assert.Equal(0, updater.WaitForExit());
                Assert.Contains("lpupgradeA02 flash NK.bin 27", updater.LogLines);
            }
            Assert.True(File.Exists("/DataFlash/Stopwatch/Version.txt"));
        }

        // An OS whose Ident names OsVersion already is not upgraded; the update goes on to the
        // applications.
        [Fact]
        public void TheSameOsIsNotUpgraded()
        {
            Updater.InstallUpdates("OS", "App");
            using (Updater updater = new Updater())
            {
                updater.SetOsIdent("Vision mxs28x-1.20");
                updater.Start();
                updater.Press(updater.Window("Vision Update"), "space");
                updater.Press(updater.Window("Update Complete"), "Return");
                Assert.Equal(0, updater.WaitForExit());
                Assert.DoesNotContain(updater.LogLines, l => l.StartsWith("lpupgradeA02"));
            }
        }

        // U2, step 3: \DataFlash\<X> is replaced by Updates\App\<X>.
        [Fact]
        public void StartUpdateReplacesTheApplicationFolder()
        {
            Updater.InstallUpdates("App");
            if (Directory.Exists("/DataFlash/Stopwatch"))
                Directory.Delete("/DataFlash/Stopwatch", true);
            Directory.CreateDirectory("/DataFlash/Stopwatch");
            File.WriteAllText("/DataFlash/Stopwatch/old.txt", "old");
            using (Updater updater = new Updater())
            {
                updater.Start();
                updater.Press(updater.Window("Vision Update"), "space");
                updater.Press(updater.Window("Update Complete"), "Return");
                Assert.Equal(0, updater.WaitForExit());
            }
            Assert.Equal(new[] { "/DataFlash/Stopwatch/Version.txt" }, Directory.GetFiles("/DataFlash/Stopwatch"));
            Assert.Equal(File.ReadAllText(Path.Combine(Run.Folder, "USB Disk/Updates/App/Stopwatch/Version.txt")),
                File.ReadAllText("/DataFlash/Stopwatch/Version.txt"));
            Assert.False(Directory.Exists("/DataFlash/StopwatchBackup"));
        }
    }
}
