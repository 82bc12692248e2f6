using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;           // For Assembly
using JalreNex;


namespace EasySense_Software
{
    static class Program
    {
        static public bool       m_bDebugMode = false;
        static public string     m_strAppStartupPath;
        static public Icon       m_iconApp16;
        static public Icon       m_iconApp32;
        static public Icon       m_iconESSetup;
        static public Icon       m_iconSSLSetup;
        static public int        m_nExit = 0;      // Need to be aware of Restart from within MainFrame

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Cached once so later file lookups do not depend on the current working directory.
            m_strAppStartupPath = Application.StartupPath;

            // Set the registry location for this software.
            AppDataStore.SetLocation("HKEY_LOCAL_MACHINE\\Software\\MIRORIA\\EasySense Software\\Current Version");

            // Retrieve the language to use.
            LanguageObjects.Init(m_strAppStartupPath);

            // Load the language strings.
            while (true)
            {
                // Any failure loading the message file ends the program, because no translated
                // text exists yet to report anything else.
                try
                {
                    MT.InitialiseMessageStrings(MessageIDs.m_IDs, LanguageObjects.GetObjectLocation("message.txt"));
                }
                catch (Exception)
                {
                    // Something is wrong with the translation file.
                    MessageBox.Show("Cannot find the translation file.\nThe program will exit.");
                    return 0;
                }

                // Language is not defaulted.
                if (LanguageObjects.SetLanguage(LanguageObjects.Show.BeforeLanguageLoad))
                    continue;

                // Leaves only when SetLanguage returns false; a true result reloads the strings in
                // the newly chosen language.
                break;
            }

            // Check whether there is a debug file.
            if (File.Exists(LanguageObjects.GetObjectLocation("debug.txt")))
            {
                m_bDebugMode = true;

                // Set here, before MainFrame exists, so the device layer is in debug mode from its
                // first call.
                CalroVan.InterfaceBase.m_bDebugMode = true;   // The device layer should also display debug messages.
                MessageBox.Show("Warning - You're in debug mode");
            }

            // Display a splash screen.
            if (!Debugger.IsAttached)
            {
                String[] MessagesArray = new String[2];
                Version  Version1 = Assembly.GetExecutingAssembly().GetName().Version;

                MessagesArray[0] = String.Format("{0} {1}.{2}     (Build {3}.{4})", MT.LU("DLG_ABT_S1"), Version1.Major, Version1.Minor, Version1.Build, Version1.Revision);
                MessagesArray[1] = MT.LU("DLG_ABT_S2");
                SplashScreen.ShowSplashScreen(LanguageObjects.GetObjectLocation("splash.jpg"), MessagesArray);
            }

            // The same .ico file is opened twice so each Icon picks its own 16x16 or 32x32 image
            // from a fresh stream.
            using (FileStream fs = File.OpenRead(LanguageObjects.GetObjectLocation("IconApp.ico")))
                m_iconApp16 = new Icon(fs, 16, 16);

            using (FileStream fs = File.OpenRead(LanguageObjects.GetObjectLocation("IconApp.ico")))
                m_iconApp32 = new Icon(fs, 32, 32);

            using (FileStream fs = File.OpenRead(LanguageObjects.GetObjectLocation("IconESSetup.ico")))
                m_iconESSetup = new Icon(fs, 16, 16);

            using (FileStream fs = File.OpenRead(LanguageObjects.GetObjectLocation("IconSSLSetup.ico")))
                m_iconSSLSetup = new Icon(fs, 16, 16);

            //First check if an input parameter has been input
            string engineFile;

            // Only the first command line argument is used; any others are ignored.
            if (args.Length > 0)
                engineFile = args[0];
            else
                engineFile = null;

            string CurrentProcessName;
            Process currentProcess;

            currentProcess = Process.GetCurrentProcess();

            CurrentProcessName = currentProcess.ProcessName;

            Process[] AllProcessesWithThisName;

            AllProcessesWithThisName = Process.GetProcessesByName(CurrentProcessName);

            // Instances are matched by process name only, so a count of 1 means this process is
            // the only one running.
            if (AllProcessesWithThisName.Length == 1)
                Application.Run(new MainFrame(engineFile));         // Single instance
            else
            {
                // We come here if one(or more) application is already running with the same name...
                int n = 0;

                // Picks the first process in the list that is not this one, so the earlier
                // instance is the one brought forward.
                if (currentProcess.Id == AllProcessesWithThisName[0].Id)
                    n = 1;

                // Minimising and then restoring brings the existing window to the front even if it
                // was already showing; this instance then exits without opening a window.
                Win32.ShowWindowAsync(AllProcessesWithThisName[n].MainWindowHandle, (int)Win32.SW.SHOWMINIMIZED);
                Win32.ShowWindowAsync(AllProcessesWithThisName[n].MainWindowHandle, (int)Win32.SW.RESTORE);
            }
            return m_nExit;
        }
    }
}
