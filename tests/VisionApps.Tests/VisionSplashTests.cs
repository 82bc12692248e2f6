/*
 * Runs VisionSplash.exe against a Wi-Fi module device answering as the given kind. It checks which
 * splash bitmap the program loads and which WifiEnabled value it stores. The device address goes
 * in STUB_COM5 and the call log in STUB_LOG. MONO_REGISTRY_PATH puts the registry into the test
 * folder, where values.xml is read afterwards.
 */
using System.IO;
using Stubs.Devices;
using TestSupport;
using Xunit;

namespace VisionApps.Tests
{
    public class VisionSplashTests
    {
        // S1: the module that answers picks the splash and WifiEnabled.
        [Theory]
        [InlineData("N", "splashwn.bmp", 1)]
        [InlineData("B", "splashw.bmp", 1)]
        [InlineData("none", "splash.bmp", 0)]
        public void DetectsTheModuleAndDrawsItsSplash(string module, string splash, int enabled)
        {
            // Puts the shipped splash bitmaps under /DataFlash before the program looks for them.
            Run.InstallDataFlash();
            string folder = Run.NewFolder();
            string log = Path.Combine(folder, "stub.log");
            using (WifiModule device = new WifiModule(module))
            {
                device.Start(0);
                // The device stays started until the program has exited, because Program waits for
                // the process.
                Assert.Equal(0, Run.Program("VisionSplash.exe", "",
                    "STUB_COM5", device.Address, "STUB_LOG", log, "MONO_REGISTRY_PATH", Path.Combine(folder, "registry")));
            }
            Assert.Contains(@"SHLoadDIBitmap \DataFlash\Vision\" + splash, File.ReadAllLines(log));
            string values = File.ReadAllText(Path.Combine(folder, "registry/LocalMachine/software/miroria/wifi software/current version/values.xml"));
            Assert.Contains("name=\"WifiEnabled\"", values);
            Assert.Contains(">" + enabled + "<", values);
        }
    }
}
