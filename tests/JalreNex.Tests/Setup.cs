using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TestSupport;
using Xunit;

namespace JalreNex.Tests
{
    // JalreNex keeps its state in static classes (MT, LanguageObjects, ...), so its tests run one at a time.
    [CollectionDefinition("JalreNex")]
    public class JalreNexCollection : ICollectionFixture<Setup> { }

    public class Setup
    {
        public static readonly string Folder;
        public static readonly string Log;

        // The registry of the run and the call log of the native stand-ins, set before either is used.
        static Setup()
        {
            Folder = Run.NewFolder();
            Log = Path.Combine(Folder, "stub.log");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            Environment.SetEnvironmentVariable("STUB_LOG", Log);
        }

        public static string[] LogLines()
        {
            return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
        }

        /// <summary>Answers the first form of type T that opens, from inside its modal loop.</summary>
        public static void WhenShown<T>(Action<T> answer) where T : Form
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

        /// <summary>Closes the next message box and gives back its text.</summary>
        public static Func<string> WhenMessageBox()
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
    }
}
