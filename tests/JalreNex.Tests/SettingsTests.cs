using System.IO;
using TestSupport;
using Xunit;

namespace JalreNex.Tests
{
    [Collection("JalreNex")]
    public class SettingsTests
    {
        static CommaFileReader Reader(CommaFileReader.FileType type, string text)
        {
            string file = Path.Combine(Run.NewFolder(), "file.txt");
            File.WriteAllText(file, text);
            return new CommaFileReader(type, file);
        }

        // The key=value files (settings, old timing files, sensor overrides) split at the first '='
        // and then at each comma; a line without '=' gives no key.
        [Fact]
        public void EqualsFilesGiveKeyAndParameters()
        {
            string id, full;
            string[] p;
            using (CommaFileReader cfr = Reader(CommaFileReader.FileType.LOGGERDAT, "Decimals=1\nCaltable=a,b=c,,d,e\nno key here\n"))
            {
                cfr.ReadStringParameters(out id, out p, out full);
                Assert.Equal("Decimals", id);
                Assert.Equal(new[] { "1", null, null, null }, p);

                cfr.ReadStringParameters(out id, out p, out full);
                Assert.Equal("Caltable", id);
                Assert.Equal("a,b=c,,d,e", full);
                Assert.Equal(new[] { "a", "b=c", "", "d", "e", null, null, null }, p);

                cfr.ReadStringParameters(out id, out p, out full);
                Assert.Null(id);
                Assert.Null(p[0]);
            }
        }

        // The data export files are plain comma lines: the first field is a parameter, not a key.
        [Fact]
        public void CommaFilesGiveParametersOnly()
        {
            string id, full;
            string[] p;
            using (CommaFileReader cfr = Reader(CommaFileReader.FileType.DataExport, "%%datasize,10,2\n"))
            {
                cfr.ReadStringParameters(out id, out p, out full);
                Assert.Null(id);
                Assert.Equal(new[] { "%%datasize", "10", "2", null }, p);
            }
        }

        [Fact]
        public void MissingFileThrows()
        {
            Assert.Throws<FileNotFoundException>(() => new CommaFileReader(CommaFileReader.FileType.MissingFileThrowsException,
                Path.Combine(Run.NewFolder(), "EasySenseOverride.txt")));
        }

        // Settings live in the registry under the program's key; a DWORD keeps its bits, and what
        // is missing reads as null or 0.
        [Fact]
        public void AppDataStoreKeepsSettings()
        {
            string key = @"HKEY_LOCAL_MACHINE\Software\MIRORIA\Store Test";
            AppDataStore.SetLocation(key);
            Assert.Null(AppDataStore.Get("Folder"));
            AppDataStore.Set("Folder", @"\DataFlash\User Files");
            Assert.Equal(@"\DataFlash\User Files", AppDataStore.Get("Folder"));

            Microsoft.Win32.Registry.SetValue(key, "Flags", -1, Microsoft.Win32.RegistryValueKind.DWord);
            Assert.Equal(uint.MaxValue, AppDataStore.Get(key, "Flags"));
            Assert.Equal(0u, AppDataStore.Get(key, "Missing"));
        }
    }
}
