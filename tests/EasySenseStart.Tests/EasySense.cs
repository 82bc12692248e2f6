using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EasySense_Software;
using JalreNex;
using Stubs.Devices;
using TestSupport;

namespace EasySenseStart.Tests
{
    /// <summary>
    /// Starts EasySense's main window in the test host as Program.Main does (registry location,
    /// language folder, message table, icons), with the registry and the documents folder of the
    /// run in a folder of their own, the level already chosen and the logger stand-in on COM4:
    /// (the live modes that a setup opens read its sensors).
    /// </summary>
    static class EasySense
    {
        public static readonly string Folder = Run.NewFolder();
        static bool s_bReady;
        public static LoggerDevice Logger;

        public static void Ready()
        {
            if (s_bReady)
                return;
            s_bReady = true;
            Logger = new LoggerDevice("Q5p", 0x21);
            Logger.Start(0);
            Environment.SetEnvironmentVariable("STUB_COM4", Logger.Address);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            Directory.SetCurrentDirectory(Run.Folder);            // the relative setup folders
            AppDataStore.SetLocation("HKEY_LOCAL_MACHINE\\Software\\MIRORIA\\EasySense Software\\Current Version");
            AppDataStore.Set("Level", "2");
            LanguageObjects.Init(Run.Folder);
            Assembly exe = typeof(MainFrame).Assembly;
            string[] astrIDs = (string[])exe.GetType("EasySense_Software.MessageIDs").GetField("m_IDs").GetValue(null);
            MT.InitialiseMessageStrings(astrIDs, LanguageObjects.GetObjectLocation("message.txt"));
            Type program = exe.GetType("EasySense_Software.Program");
            program.GetField("m_strAppStartupPath").SetValue(null, Run.Folder);
            foreach (string[] icon in new[] { new[] { "m_iconApp16", "IconApp.ico" }, new[] { "m_iconApp32", "IconApp.ico" },
                                              new[] { "m_iconESSetup", "IconESSetup.ico" }, new[] { "m_iconSSLSetup", "IconSSLSetup.ico" } })
                program.GetField(icon[0]).SetValue(null, new System.Drawing.Icon(LanguageObjects.GetObjectLocation(icon[1])));
        }

        static MainFrame s_mf;

        /// <summary>
        /// The main window after its start-up (OnLoad, PostLoad) has run, at its home screen. A
        /// process starts it once: its constructor reads AppConfig.txt into a table that has room
        /// for one reading only.
        /// </summary>
        public static MainFrame Home()
        {
            if (s_mf == null)
            {
                Ready();
                s_mf = new MainFrame(null);
                s_mf.Show();
                Pump(() => s_mf.m_if != null);
                Pump(() => false, 500);
            }
            DS.bDirty = false;
            DS.bRunning = false;
            s_mf.menuHome_Click(null, EventArgs.Empty);
            DS.strComment = null;
            return s_mf;
        }

        public static void Pump(Func<bool> done, int ms = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers the next dialog the program shows (any window but the main one) from a timer
        /// of the modal loop: act may fill it in, then its button of that result is pressed (or,
        /// without one, it closes with the result). The type and title of each dialog answered go
        /// into the list.
        /// </summary>
        public static List<string> Answer(DialogResult result, Action<Form> act = null)
        {
            List<string> seen = new List<string>();
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 200;
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f is MainFrame || !f.Visible || !f.TopLevel)
                        continue;
                    t.Stop();
                    seen.Add(f.GetType().Name + ":" + f.Text);
                    if (act != null)
                        act(f);
                    if (!f.Visible)
                        return;                 // act has answered it
                    Button button = null;
                    foreach (Control c in f.Controls)
                        if (c is Button && (((Button)c).DialogResult == result || c.Text.Replace("&", "") == result.ToString()))
                            button = (Button)c;
                    if (button != null)
                        button.PerformClick();
                    else
                    {
                        f.DialogResult = result;
                        f.Close();
                    }
                    return;
                }
            };
            t.Start();
            return seen;
        }

        /// <summary>Types the file name into Mono's file dialog and presses its Save (or Open) button.</summary>
        public static void ChooseFile(Form dialog, string strFile)
        {
            List<Control> controls = new List<Control>(Descendants(dialog));
            controls.Find(c => c.GetType() == typeof(ComboBox) && !c.Text.Contains("(*.")).Text = strFile;
            ((Button)controls.Find(c => c is Button && (c.Text == "Save" || c.Text == "Open"))).PerformClick();
        }

        /// <summary>The controls inside c, at every depth.</summary>
        public static IEnumerable<Control> Descendants(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control grandchild in Descendants(child))
                    yield return grandchild;
            }
        }

        /// <summary>Answers the next dialog of type T (others stay open) from a timer of the modal loop; act closes it.</summary>
        public static void AnswerDialog<T>(Action<T> act) where T : Form
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 200;
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f is T && f.Visible)
                    {
                        t.Stop();
                        act((T)f);
                        return;
                    }
                }
            };
            t.Start();
        }

        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>A field of the object, declared in its class or a base class.</summary>
        public static object Field(object o, string strName)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(strName, Any);
                if (fi != null)
                    return fi.GetValue(o);
            }
            throw new MissingFieldException(strName);
        }

        /// <summary>Calls a method of the current mode, declared in its class or a base class.</summary>
        public static object CallMode(MainFrame mf, string strMethod, params object[] args)
        {
            object mode = Mode(mf);
            for (Type t = mode.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo mi = t.GetMethod(strMethod, Any | BindingFlags.DeclaredOnly);
                if (mi != null)
                    return mi.Invoke(mode, args);
            }
            throw new MissingMethodException(strMethod);
        }

        public static ModeBase Mode(MainFrame mf)
        {
            return (ModeBase)typeof(MainFrame).GetField("m_CurrentMode", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mf);
        }

        public static object Call(MainFrame mf, string strMethod, params object[] args)
        {
            return typeof(MainFrame).GetMethod(strMethod, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(mf, args);
        }

        public static string Write(string strName, params string[] astrLines)
        {
            string strFile = Path.Combine(Run.NewFolder(), strName);
            File.WriteAllLines(strFile, astrLines);
            return strFile;
        }

        public static readonly string[] Sid =
        {
            "%%identifier,SID",
            "%%datasize,3,2",
            "%%fieldname,1,Time",
            "%%fieldunits,1,Seconds",
            "%%maxmin,1,2,0",
            "%%fieldname,2,Temp",
            "%%fieldunits,2,C",
            "%%maxmin,2,30,20",
            "%%starttime,101500",
            "%%startdate,240115",
            "0,20.5",
            "1,21.0",
            "2,21.5",
        };

        /// <summary>Each channel as "name units: v0 v1 ..." from the data store.</summary>
        public static string[] Channels()
        {
            List<string> channels = new List<string>();
            foreach (ChannelInfo ci in DS.alChannelInfo)
            {
                string str = ci.strName + " " + ci.strUnits + ":";
                for (int i = 0; i < ci.nDataSize; i++)
                    str += " " + ci.fData[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                channels.Add(str);
            }
            return channels.ToArray();
        }
    }
}
