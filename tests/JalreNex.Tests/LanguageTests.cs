/*
 * Checks language start-up, message tables and key=value config reading against language folders
 * written into a fresh temp folder. WriteLanguage builds each folder with its Language.txt,
 * message.txt and AppConfig.txt. LanguageObjects picks the folder, MT and ApplicationConfigStrings
 * read their files through GetObjectLocation, and the remembered choice goes into AppDataStore.
 * The order matters: Init comes before any GetObjectLocation, and SetLanguage comes before the
 * messages are read again, because the same lookup gives a different folder once a language is
 * chosen.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TestSupport;
using Xunit;

namespace JalreNex.Tests
{
    [Collection("JalreNex")]
    public class LanguageTests
    {
        /// <summary>
        /// These are the IDs each message file must hold. A fresh copy is passed on each call so
        /// that nothing the callee does to its array can reach a later call.
        /// </summary>
        static readonly string[] Ids = { "HELLO", "MNU_S_SETLAN" };

        /// <summary>
        /// Writes one language folder under app. The Default line takes bool's own text, so true is
        /// written as "True".
        /// </summary>
        static void WriteLanguage(string app, string folder, string language, int locale, bool bDefault, string messages, string config)
        {
            string dir = Path.Combine(app, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Language.txt"), "Language=" + language + "\nLocale=" + locale + "\nDefault=" + bDefault + "\n");
            File.WriteAllText(Path.Combine(dir, "message.txt"), messages);
            File.WriteAllText(Path.Combine(dir, "AppConfig.txt"), config);
        }

        // L1: start-up as the programs do it. Two language folders and none chosen yet: the default
        // folder's strings load, the user is asked once with DialogAskLanguage, and the chosen folder's messages and
        // settings are used from then on and remembered.
        [Fact]
        public void AsksForTheLanguageAndUsesItsFolder()
        {
            string app = Run.NewFolder();
            WriteLanguage(app, "objects", "English", 1033, true, "; English\nHELLO\tHello\nMNU_S_SETLAN\tSet language\n", "Units=Metric\n");
            // The German files put spaces instead of tabs between ID and text and pad the config
            // value. The asserts below show that both separators are accepted and that values are
            // trimmed.
            WriteLanguage(app, "objectsDE", "Deutsch", 1031, false, "HELLO  Hallo\nMNU_S_SETLAN Sprache\n", "Units= Metrisch \nDecimals=2\n");
            // This folder has no Language.txt, and the offered list holds only the two real
            // languages, so it is not taken as a language.
            Directory.CreateDirectory(Path.Combine(app, "other"));
            // The chosen language is remembered under this registry key and read back below with
            // AppDataStore.Get.
            AppDataStore.SetLocation(@"HKEY_LOCAL_MACHINE\Software\MIRORIA\JalreNex Tests\Current Version");

            // Before any choice, GetObjectLocation points into the default folder, "objects",
            // whose Default is True.
            LanguageObjects.Init(app);
            MT.InitialiseMessageStrings((string[])Ids.Clone(), LanguageObjects.GetObjectLocation("message.txt"));
            Assert.Equal("Hello", MT.LU("HELLO"));
            Assert.True(LanguageObjects.ShowLanguageMenu);

            string[] offered = null;
            string title = null;
            // Registered before SetLanguage because the dialog is modal, so the timer answers it
            // from inside its loop. Deutsch is chosen by its index because the list order is not
            // fixed; it is sorted before comparing.
            Setup.WhenShown<DialogAskLanguage>(d =>
            {
                title = d.Text;
                offered = d.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray();
                d.Current = Array.IndexOf(offered, "Deutsch");
                d.DialogResult = DialogResult.OK;
            });
            // True here means the dialog was shown; its title is the MNU_S_SETLAN text from the
            // English folder loaded so far.
            Assert.True(LanguageObjects.SetLanguage(LanguageObjects.Show.BeforeLanguageLoad));
            Assert.Equal("Set language", title);
            Assert.Equal(new[] { "Deutsch", "English" }, offered.OrderBy(s => s));

            // Asked once only: the next start-up check goes on without the dialog.
            Assert.False(LanguageObjects.SetLanguage(LanguageObjects.Show.BeforeLanguageLoad));

            // Read again after the choice, the same file name now resolves into objectsDE.
            MT.InitialiseMessageStrings((string[])Ids.Clone(), LanguageObjects.GetObjectLocation("message.txt"));
            Assert.Equal("Hallo", MT.LU("HELLO"));
            Assert.Equal("Deutsch", AppDataStore.Get("Language"));
            // The chosen folder's Locale value, 1031, is what reaches SetUserDefaultLCID in the
            // call log.
            Assert.Contains("SetUserDefaultLCID 1031", Setup.LogLines());

            ApplicationConfigStrings.ReadInValues(LanguageObjects.GetObjectLocation("AppConfig.txt"));
            Assert.Equal("Metrisch", ApplicationConfigStrings.Get("Units"));
            Assert.Equal("2", ApplicationConfigStrings.Get("Decimals"));
            // Keys match case-sensitively: "units" finds nothing even though "Units" exists.
            Assert.Null(ApplicationConfigStrings.Get("units"));
        }

        // MT reports what the file lacks and what it holds that nobody asked for, and still answers
        // the IDs it found.
        [Fact]
        public void MessageFileReportsMissingAndUnusedIds()
        {
            string file = Path.Combine(Run.NewFolder(), "message.txt");
            // The file holds a blank line, an indented comment, FIRST with two tabs and a trailing
            // space, EXTRA which is not required, and EMPTY with no text.
            File.WriteAllText(file, "\n  ; comment\nFIRST\t\tFirst text \nEXTRA not used\nEMPTY\n");

            // Set up before the call because the report box is modal; report() returns its text
            // once the timer has closed it.
            Func<string> report = Setup.WhenMessageBox();
            MT.InitialiseMessageStrings(new[] { "SECOND", "FIRST", "EMPTY" }, file);

            Assert.Equal("First text", MT.LU("FIRST"));
            // An ID present with no text maps to the empty string and counts as found, so the
            // report leaves it out.
            Assert.Equal("", MT.LU("EMPTY"));
            // A required ID missing from the file and an ID never required both come back as
            // "Message Error".
            Assert.Equal("Message Error", MT.LU("SECOND"));
            Assert.Equal("Message Error", MT.LU("UNKNOWN"));
            string text = report();
            Assert.Contains("in the file but not required\n\nEXTRA not used\n", text);
            Assert.Contains("not in the file but are required:-\n\nSECOND\n", text);
            Assert.DoesNotContain("EMPTY", text);
        }

        // A missing message file reaches the caller, which ends the program.
        [Fact]
        public void MissingMessageFileThrows()
        {
            // The folder is new, so message.txt cannot exist there; the expected type is
            // ArgumentException, not FileNotFoundException.
            Assert.Throws<ArgumentException>(() =>
                MT.InitialiseMessageStrings(new[] { "A" }, Path.Combine(Run.NewFolder(), "message.txt")));
        }
    }
}
