using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using JalreNex;
using TestSupport;
using Xunit;

namespace EasySenseData.Tests
{
    /// <summary>The files EasySense_Software reads at start and while it runs, as they ship.</summary>
    public class EasySenseDataTests
    {
        static readonly Assembly EasySense = Assembly.Load("EasySense");

        static string Source(string file)
        {
            string dir = Run.Folder;
            while (!Directory.Exists(Path.Combine(dir, "EasySense_Software")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return File.ReadAllText(Path.Combine(dir, "EasySense_Software", "src", file));
        }

        // D1: the language folder beside the exe holds a message.txt with exactly the IDs of the
        // table, read by MT itself (which shows an error box on any difference); every text is a
        // valid format string for the callers that fill placeholders.
        [Fact]
        public void MessageFileHoldsEveryIdOfTheTable()
        {
            LanguageObjects.Init(Run.Folder);
            string file = LanguageObjects.GetObjectLocation("message.txt");
            Assert.Equal(Path.Combine(Run.Folder, "objects", "message.txt"), file);

            // The table Program.Main hands to MT.InitialiseMessageStrings.
            string[] ids = (string[])EasySense.GetType("EasySense_Software.MessageIDs").GetField("m_IDs").GetValue(null);
            List<string> inFile = File.ReadAllLines(file).Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith(";"))
                .Select(l => l.Split(new[] { '\t', ' ' }, 2)[0]).ToList();
            Assert.Empty(ids.Except(inFile));
            Assert.Empty(inFile.Except(ids));
            Assert.Equal(inFile.Count, inFile.Distinct().Count());

            Thread load = new Thread(() => MT.InitialiseMessageStrings((string[])ids.Clone(), file));
            load.IsBackground = true;
            load.SetApartmentState(ApartmentState.STA);
            load.Start();
            Assert.True(load.Join(30000), "MT reported a difference between message.txt and the table");

            foreach (string id in ids)
            {
                string text = MT.LU(id);
                Assert.NotEqual("Message Error", text);
                string.Format(text, "a", "b", "c", "d", "e");
            }
            Assert.Equal("A + B = 7", string.Format(MT.LU("PICT_VAL_S2"), 7));
        }

        // D2: every picture the code loads from the assembly by name is embedded under that name:
        // the toolbar icons MainFrame reads with GetManifestResourceStream (at 32x32 and 16x16),
        // the ones read with new Icon/Bitmap(GetType(), name), whose name is prefixed with the
        // namespace of the type, and the pictures two dialogs read from their .resources.
        [Fact]
        public void EveryEmbeddedPictureTheCodeAsksForIsThere()
        {
            Assembly assembly = EasySense;
            string[] embedded = assembly.GetManifestResourceNames();

            string list = Regex.Match(Source("MainFrame.cs"), @"m_astrIconNames\s*=\s*new String\[\]\s*\{(.*?)\};", RegexOptions.Singleline).Groups[1].Value;
            string[] toolbar = Regex.Matches(list, "\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(35, toolbar.Length);
            foreach (string name in toolbar)
            {
                Assert.Contains(name, embedded);
                foreach (int size in new[] { 32, 16 })
                    using (Stream s = assembly.GetManifestResourceStream(name))
                        Assert.Equal(new Size(size, size), new Icon(s, size, size).Size);
            }

            List<string> byType = new List<string>();
            foreach (string file in new[] { "MainFrame.cs", "Mode_Workroom.cs", "ViewSectionDial.cs" })
            {
                string text = Source(file);
                string ns = Regex.Match(text, @"namespace\s+(\w+)").Groups[1].Value;
                byType.AddRange(Regex.Matches(text, @"GetType\(\)\s*,\s*""([^""]+)""").Cast<Match>().Select(m => ns + "." + m.Groups[1].Value));
            }
            Assert.Equal(6, byType.Count);
            foreach (string name in byType)
            {
                Assert.Contains(name, embedded);
                using (Stream s = assembly.GetManifestResourceStream(name))
                    Assert.True(name.EndsWith(".ico") ? new Icon(s).Width > 0 : new Bitmap(s).Width > 0);
            }

            // The dialogs' pictures, read through ComponentResourceManager(typeof(dialog)).
            foreach (string file in new[] { "DialogPictographWizard.cs", "DialogDisplayOptionsPrimary.cs" })
            {
                string text = Source(file);
                string type = Regex.Match(text, @"namespace\s+(\w+)").Groups[1].Value + "." +
                    Regex.Match(text, @"new (?:System\.ComponentModel\.)?ComponentResourceManager\(typeof\((\w+)\)\)").Groups[1].Value;
                ResourceManager resources = new ResourceManager(type, assembly);
                MatchCollection names = Regex.Matches(text, @"resources\.GetObject\(""([^""]+)""\)");
                Assert.NotEmpty(names);
                foreach (Match m in names)
                    Assert.IsType<Bitmap>(resources.GetObject(m.Groups[1].Value));
            }
        }

        // D3: the other start-up files are in the same folder: the icons Program.Main opens at the
        // sizes it asks for, no debug.txt, and an AppConfig.txt that ApplicationConfigStrings reads
        // with every key MainFrame and Mode_Timing look up by name, the setup folders longer than
        // the "[MyDocuments]" and "[ProgramFiles]" prefixes that the workroom looks for.
        [Fact]
        public void StartUpFilesAreInTheLanguageFolder()
        {
            LanguageObjects.Init(Run.Folder);
            foreach (string ico in new[] { "IconApp.ico", "IconESSetup.ico", "IconSSLSetup.ico" })
                using (FileStream fs = File.OpenRead(LanguageObjects.GetObjectLocation(ico)))
                    Assert.Equal(new Size(16, 16), new Icon(fs, 16, 16).Size);
            using (FileStream fs = File.OpenRead(LanguageObjects.GetObjectLocation("IconApp.ico")))
                Assert.Equal(new Size(32, 32), new Icon(fs, 32, 32).Size);
            Assert.True(Image.FromFile(LanguageObjects.GetObjectLocation("splash.jpg")).Width > 0);
            Assert.False(File.Exists(LanguageObjects.GetObjectLocation("debug.txt")));

            ApplicationConfigStrings.ReadInValues(LanguageObjects.GetObjectLocation("AppConfig.txt"));
            foreach (string file in new[] { "MainFrame.cs", "Mode_Timing.StatesAndGateA.cs" })
                foreach (Match m in Regex.Matches(Source(file), @"ApplicationConfigStrings\.Get\(\s*""(\w+)""\)"))
                    Assert.NotNull(ApplicationConfigStrings.Get(m.Groups[1].Value));
            Assert.True(ApplicationConfigStrings.Get("LocalSetupDirectory").Length >= 13);
            Assert.True(ApplicationConfigStrings.Get("MIRORIASetupDirectory").Length >= 14);
            Assert.True(ApplicationConfigStrings.Get("MIRORIASetupDirectoryV2").Length >= 14);
            Assert.True(File.Exists(Path.Combine(Run.Folder, ApplicationConfigStrings.Get("HelpFile"))));
        }
    }
}
