/*
 * Runs the main window of a program that reads sensor channels from an attached instrument. The
 * window builds the toolbars and status strips, reads configuration, picks an instrument
 * interface, and hosts one active mode object (m_CurrentMode) plus a worksheet that take turns
 * drawing in the centre panel. Startup runs in order: the constructor sets defaults and shows the
 * home mode, OnLoad resolves folders and builds the interface handler, and PostLoad runs from the
 * message queue to connect and open any command-line file. Each mode switch calls Exit on the old
 * mode, builds the new one, calls Redisplay, runs optional read and wizard steps, and tells any
 * sharing-server clients. File open, save and export go through fields of DS and the mode's
 * LoadData and SaveData, and toolbar state is recomputed after each change from the mode, the
 * worksheet state and the user level.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using CalroVan;
using MIRORIA_ProxyServer;
using JalreNex;

namespace EasySense_Software
{
    /// <summary>
    /// Form that routes toolbar clicks, menu commands, resizes, print pages and sharing-link
    /// messages. They go to the worksheet when m_WorksheetState is ReadyToLaunch or
    /// Launched_Visible, and to the current mode otherwise. The form also swaps the current mode
    /// object when the user picks a new activity.
    /// </summary>
    public class MainFrame : Form
    {
        public ImageList m_ilToolBarLevel;  // three level icons
        /// <summary>
        /// Both block image arrays are created with eight empty slots in InitialiseProgramedParts,
        /// one slot for each name in _HorzBlockNames and _VertBlockNames.
        /// </summary>
        public Image[] _HorzBlockImages;
        public Image[] _VertBlockImages;
        /// <summary>
        /// Manifest resource names of eight horizontal block pictures, matched by index to the
        /// eight slots of _HorzBlockImages.
        /// </summary>
        readonly string[] _HorzBlockNames = { "EasySense_Software.Pictogram_Pics.HorzBlock0.png",
                                              "EasySense_Software.Pictogram_Pics.HorzBlock1.png",
                                              "EasySense_Software.Pictogram_Pics.HorzBlock2.png",
                                              "EasySense_Software.Pictogram_Pics.HorzBlock3.png",
                                              "EasySense_Software.Pictogram_Pics.HorzBlock4.png",
                                              "EasySense_Software.Pictogram_Pics.HorzBlock5.png",
                                              "EasySense_Software.Pictogram_Pics.HorzBlock6.png",
                                              "EasySense_Software.Pictogram_Pics.HorzBlock7.png" };
        /// <summary>
        /// Manifest resource names of eight vertical block pictures, matched by index to the eight
        /// slots of _VertBlockImages.
        /// </summary>
        readonly string[] _VertBlockNames = { "EasySense_Software.Pictogram_Pics.VertBlock0.png",
                                              "EasySense_Software.Pictogram_Pics.VertBlock1.png",
                                              "EasySense_Software.Pictogram_Pics.VertBlock2.png",
                                              "EasySense_Software.Pictogram_Pics.VertBlock3.png",
                                              "EasySense_Software.Pictogram_Pics.VertBlock4.png",
                                              "EasySense_Software.Pictogram_Pics.VertBlock5.png",
                                              "EasySense_Software.Pictogram_Pics.VertBlock6.png",
                                              "EasySense_Software.Pictogram_Pics.VertBlock7.png" };
        /// <summary>
        /// Two image lists hold the same icons in the same order, at 32 and 16 pixels. Because of
        /// this, a button's ImageIndex stays valid when ToolBar_ChangeIconSize swaps which list
        /// m_tsMain uses.
        /// </summary>
        private ImageList m_ilToolBar32, m_ilToolBar16;
        #region ToolBar variables
        /// <summary>
        /// Manifest resource names of the toolbar icons. An icon's position in this array is the
        /// ImageIndex given to AssignButton. For example, index 5 is the ToWorksheet icon and index
        /// 6 the ToExperiment icon, which SetToolbarAndMenuState swaps onto the worksheet button.
        /// </summary>
        private readonly String[] m_astrIconNames = new String[]{
                        "EasySense_Software.Tool_Bar_Icons.IconTBHome.ico", "EasySense_Software.Tool_Bar_Icons.IconTBNew.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBStart.ico", "EasySense_Software.Tool_Bar_Icons.IconTBStop.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBLaunch.ico", "EasySense_Software.Tool_Bar_Icons.IconTBToWorksheet.ico",
						"EasySense_Software.Tool_Bar_Icons.IconTBToExperiment.ico", "EasySense_Software.Tool_Bar_Icons.IconTBChanges.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBGauge.ico", "EasySense_Software.Tool_Bar_Icons.IconTBDial.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBNumeric.ico", "EasySense_Software.Tool_Bar_Icons.IconTBBack.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBForward.ico", "EasySense_Software.Tool_Bar_Icons.IconTBCancel.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBGraphOptions.ico", "EasySense_Software.Tool_Bar_Icons.IconTBOverlay.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBValues.ico", "EasySense_Software.Tool_Bar_Icons.IconTBInterval.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBDifference.ico", "EasySense_Software.Tool_Bar_Icons.IconTBGradient.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBArea.ico", "EasySense_Software.Tool_Bar_Icons.IconTBNotes.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBTransfer.ico", "EasySense_Software.Tool_Bar_Icons.IconTBResetMinMax.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBDelete.ico", "EasySense_Software.Tool_Bar_Icons.IconTBBackToMeters.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBNotesText.ico", "EasySense_Software.Tool_Bar_Icons.IconTBPictogram.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBBlockGraph.ico", "EasySense_Software.Tool_Bar_Icons.IconTBBarGraph.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBHorizontal.ico", "EasySense_Software.Tool_Bar_Icons.IconTBVertical.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBOpenSetup.ico",  "EasySense_Software.Tool_Bar_Icons.IconTBSort.ico",
                        "EasySense_Software.Tool_Bar_Icons.IconTBStore.ico"
                    };

        /// <summary>
        /// One button per toolbar command, all built in InitialiseProgramedParts. tsb_Click and
        /// SetIndividualToolbarState compare a sender or item against these fields by reference to
        /// decide what applies to it.
        /// </summary>
        public ToolStripButton m_tsbHome;
        public ToolStripButton m_tsbNew;
        public ToolStripButton m_tsbStart;
        public ToolStripButton m_tsbStop;
        public ToolStripButton m_tsbLaunch;
        public ToolStripButton m_tsbWorksheet;
        public ToolStripButton m_tsbChanges;
        public ToolStripButton m_tsbGauge;
        public ToolStripButton m_tsbDial;
        public ToolStripButton m_tsbNumeric;
        public ToolStripButton m_tsbBack;
        public ToolStripButton m_tsbForward;
        public ToolStripButton m_tsbCancel;
        public ToolStripButton m_tsbGraphOptions;
        public ToolStripButton m_tsbOverlay;
        public ToolStripButton m_tsbValues;
        public ToolStripButton m_tsbInterval;
        public ToolStripButton m_tsbDifference;
        public ToolStripButton m_tsbGradient;
        public ToolStripButton m_tsbArea;
        public ToolStripButton m_tsbNotes;
        public ToolStripButton m_tsbNotesText;
        public ToolStripButton m_tsbTransferToGraph;
        public ToolStripButton m_tsbBackToMeters;
        public ToolStripButton m_tsbDelete;
        public ToolStripButton m_tsbPictogram;
        public ToolStripButton m_tsbBlockGraph;
        public ToolStripButton m_tsbBarGraph;
        public ToolStripButton m_tsbHorizontal;
        public ToolStripButton m_tsbVertical;
        public ToolStripButton m_tsbOpenSetup;
        public ToolStripButton m_tsbSort;
        public ToolStripButton m_tsbStore;
        public ToolStripButton m_tsbCountSums;
        public ToolStripMenuItem m_tsmiConnection;

        /// <summary>
        /// Fills the form. Its top panel holds the main strip on row 0 and the status strip on row
        /// 1, its bottom panel holds the status bar, and its content panel, exposed as CentrePanel,
        /// is where the mode and worksheet draw.
        /// </summary>
        private ToolStripContainer m_tsContainer;
        public ToolStrip m_tsMain;
        public ToolStrip m_tsStatus;
        /// <summary>
        /// Read-only text box on the status strip. SetToolbarStatusText writes to it, and
        /// EnlargeStatusBar gives it a larger font for a while.
        /// </summary>
        public ToolStripTextBox m_tstbStatus;
        public StatusStrip m_ssStatus;
        public ToolStripStatusLabel m_tsStatusLabel;
        /// <summary>
        /// Set from a sharer's busy-state message in DoSSClient_Event. While it is true,
        /// SetIndividualToolbarState disables every button whatever the mode asks for.
        /// </summary>
        private bool m_bGlobalToolbarDisable;
        #endregion
        /// <summary>
        /// Set when AppConfig.txt cannot be read. OnLoad then closes the form after the splash step
        /// instead of carrying on with startup.
        /// </summary>
        bool m_bQuitApp;
        /// <summary>
        /// File opened by the Launch button and by LaunchSetupFile. When m_strHTMLToOpen is not
        /// null, LaunchSetupFile shows that page in the worksheet instead.
        /// </summary>
        public string m_strSSLFileToLaunch;
        public string m_strHTMLToOpen;
        /// <summary>
        /// Created in OnLoad from the InterfaceN configuration entries. It selects an interface and
        /// hands out the InterfaceBase objects that become m_if.
        /// </summary>
        public InterfaceHandler m_ih;
        /// <summary>
        /// Current instrument interface, null until PostLoad. Most commands open it, use it and
        /// close it again within one call.
        /// </summary>
        public InterfaceBase m_if;
        /// <summary>
        /// One print document shared by the page setup, preview and print dialogs, so settings
        /// picked in one dialog are used by the others.
        /// </summary>
        private PrintDocument m_prndoc;
        private PageSetupDialog m_setdlg;
        private PrintPreviewDialog m_predlg;
        private PrintDialog m_prndlg;
        /// <summary>
        /// Page range for the current print or preview. m_prndoc_PrintPage counts m_nPageNumber up
        /// from m_nStartPage and ends the job once it reaches m_nEndPage.
        /// </summary>
        private int m_nStartPage, m_nEndPage, m_nPageNumber;
        /// <summary>
        /// Directory settings as read from configuration, which may begin with [MyDocuments] or
        /// [ProgramFiles]. The two pictogram entries are resolved into real folders in
        /// SetupPictogramImages.
        /// </summary>
        public string m_strMIRORIASetupDirectory;
        public string m_strLocalSetupDirectory;
        public string m_strMIRORIASetupDirectoryV2;
        public string m_strLocalPictogramDirectory;
        public string m_strMIRORIAPictogramDirectory;
        /// <summary>
        /// Starting folders for the setup and data file dialogs. They move to the folder of each
        /// file the user picks. The _Root copies keep the folders as resolved in OnLoad.
        /// </summary>
        public string m_strSaveSetupLocation;
        public string m_strSaveDataLocation;
        public string m_strSaveSetupLocation_Root;
        public string m_strSaveDataLocation_Root;

        /// <summary>
        /// The one active mode. Every switch calls Exit on the old object before replacing it.
        /// ChangeToHomeScreen, called from the constructor, sets the first one, and most handlers
        /// use it without a null check.
        /// </summary>
        private ModeBase m_CurrentMode;
        /// <summary>
        /// The worksheet is a second display kept alongside the mode. m_WorksheetState decides
        /// which of the two receives resize, toolbar and display calls.
        /// </summary>
        public Mode_Worksheet m_Worksheet;
        public WorksheetState m_WorksheetState;
        /// <summary>
        /// File named on the command line, opened at the end of PostLoad. It is null when no file
        /// was given.
        /// </summary>
        private string m_strParameterFile;
        /// <summary>
        /// Remote-logging trigger settings kept between runs of menuSetupRemote_Click. They are
        /// loaded into the wizard before it shows and copied back only when it returns OK.
        /// </summary>
        private float m_fTriggerLevel;
        private DateTime m_dtTriggerTime;
        private InterfaceBase.TriggerOnType m_nTriggerOn;
        private InterfaceBase.TriggerComparisonType m_nTriggerComparisonAnalogue;
        private InterfaceBase.TriggerComparisonType m_nTriggerComparisonDigital;
        private int m_nTriggerAnalogueChannel;
        private InterfaceBase.TriggerDigitalChannelType m_nTriggerDigitalChannel;
        private InterfaceBase.TriggerPrePositionType m_nTriggerPrePosition;
        /// <summary>
        /// Defaults are 1001 samples taken 50 ms apart. A first remote run therefore spans (1001 -
        /// 1) x 0.05 = 50 seconds.
        /// </summary>
        private int m_nNumSamples;
        private TimeSpan m_tsIntersample;
        /// <summary>
        /// True only when the stored level text could not be parsed as a number. PostLoad then asks
        /// the user to choose a level.
        /// </summary>
        private bool m_bAskLevel;
        /// <summary>
        /// Toolbar options, stored as True/False strings under the ToolBarSmallIcons and
        /// ToolbarDisplayText keys.
        /// </summary>
        private bool m_bToolbarSmallIcons;
        private bool m_bToolbarDisplayText;
        /// <summary>
        /// Set to Meters or IpCounting just before a Mode_Pictogram is created. It chooses between
        /// the pictogram and counting activities, which share that class.
        /// </summary>
        public Mode_Pictogram.PictogramMode _PictogramMode;
        /// <summary>
        /// The most recent open or remote choice dialog. Its button handlers close it through
        /// _DlgOpenRemoteClose before they act.
        /// </summary>
        private DialogOpenAndRemote DlgOpenRemote;
        /// <summary>
        /// Delegates made in OnLoad for calls that arrive later through BeginInvoke or Invoke.
        /// Examples are closing the program after a language change, and sharing-link events.
        /// </summary>
        public VoidVoidAction m_DoClose;
        public VoidVoidAction m_DoHome;
        public VoidVoidAction m_DoSSClient_Close;
        public VoidByteArrayAction m_DoSSClient_Event;
        public VoidVoidAction m_DoSSServer_NewClient;
        private CloseDlgOpenRemote _DlgOpenRemoteClose;
        /// <summary>
        /// Topmost window shown while a remote sharer reports itself busy. DoSSClient_Event shows
        /// and hides it.
        /// </summary>
        private DialogViewerMessage m_dlgViewerMessage;
        /// <summary>
        /// Started when the chosen interface reports a local connection. It is stopped when the
        /// form closes or when a non-local interface is chosen.
        /// </summary>
        private ProxyServer _Proxy;
        /// <summary>
        /// True until OnLoad has built m_ih, so tsb_Click drops any toolbar click that comes before
        /// then.
        /// </summary>
        private bool m_bIgnoreToolbar = true;

        /// <summary>
        /// Builds everything that does not need an instrument: configuration, right-to-left layout,
        /// worksheet defaults, level, printing objects, toolbars, worksheet and home mode.
        /// InitialiseProgramedParts runs before the worksheet and home mode are created, so the
        /// strips and centre panel already exist when those objects are given this form.
        /// </summary>
        public MainFrame(string strParameterFile)
        {
            // Starts seven timers. ChangeToHomeScreen stops timers 1 to 4 at steps while it builds
            // the first home mode.
            PerformanceStats.Start(1);
            PerformanceStats.Start(2);
            PerformanceStats.Start(3);
            PerformanceStats.Start(4);
            PerformanceStats.Start(5);
            PerformanceStats.Start(6);
            PerformanceStats.Start(7);

            m_strParameterFile = strParameterFile;
            m_bQuitApp = false;
            InitializeComponent();
            m_bGlobalToolbarDisable = false;

            Icon = Program.m_iconApp16;

            try
            {
                // If this read throws, a message is shown and m_bQuitApp is set. OnLoad later
                // closes the form rather than continuing.
                ApplicationConfigStrings.ReadInValues(LanguageObjects.GetObjectLocation("AppConfig.txt"));
            }
            catch (Exception)
            {
                MessageBox.Show(MT.LU("APP_E1"));
                m_bQuitApp = true;
            }

            string strRTL = ApplicationConfigStrings.Get("RightToLeft");
            // A missing, empty or "0" RightToLeft entry keeps left-to-right layout. Any other
            // value mirrors the whole form and sets RTLHelp.RTL for other code to check.
            if ((strRTL == null) || (strRTL == "") || (strRTL == "0"))
            {
                RTLHelp.RTL = false;
            }
            else
            {
                RTLHelp.RTL = true;
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
                // if don;t want to have any objects flipped also set .RTL = fa;se of thos which don't want to be flipped
                // note RightToLeftLayout can be set in designer
            }

            // initialise worksheet stuff
            m_fTriggerLevel = 0.0f;
            // Default trigger: on Enter, any value for both comparisons, analogue channel 0,
            // digital state low. m_nTriggerPrePosition keeps its default value.
            m_dtTriggerTime = DateTime.Now;
            m_nTriggerOn = InterfaceBase.TriggerOnType.Enter;
            m_nTriggerComparisonAnalogue = InterfaceBase.TriggerComparisonType.Any_value;
            m_nTriggerComparisonDigital = InterfaceBase.TriggerComparisonType.Any_value;
            m_nTriggerAnalogueChannel = 0;
            m_nTriggerDigitalChannel = InterfaceBase.TriggerDigitalChannelType.StateLow;
            m_nNumSamples = 1001;
            m_tsIntersample = new TimeSpan(0, 0, 0, 0, 50);
            DS.bRunning = false;   // static, this might have wrong value if invalid save file loaded in VisionView

            // initialise the toolbar options
            string strToolbarSmallIcons = AppDataStore.Get("ToolBarSmallIcons");
            // A missing or unparsable value falls back to the default and is written back. From
            // then on the setting exists as True or False.
            if (bool.TryParse(strToolbarSmallIcons, out m_bToolbarSmallIcons) == false)
            {
                m_bToolbarSmallIcons = false;
                AppDataStore.Set("ToolBarSmallIcons", m_bToolbarSmallIcons.ToString());
            }
            strToolbarSmallIcons = AppDataStore.Get("ToolbarDisplayText");
            if (bool.TryParse(strToolbarSmallIcons, out m_bToolbarDisplayText) == false)
            {
                m_bToolbarDisplayText = true;
                AppDataStore.Set("ToolbarDisplayText", m_bToolbarDisplayText.ToString());
            }

            // load in level data, default level to advanced
            LevelOptions.ReadLevelData();
            // Levels run from 0 to 2. Text that is not a number gives -1 and sets m_bAskLevel. Any
            // value outside 0 to 2, including that -1, becomes 2 and is stored. A stored "5"
            // therefore becomes 2 without the user being asked.
            string strLevel = AppDataStore.Get("Level");
            int nLevel;
            try
            {
                nLevel = Int32.Parse(strLevel, CultureInfo.InvariantCulture);
            }
            catch (System.SystemException)
            {
                nLevel = -1;
                m_bAskLevel = true; 
            }
            if ((nLevel < 0) || (nLevel > 2))
            {
                nLevel = 2;
                AppDataStore.Set("Level", "2");
            }
            LevelOptions.Level = nLevel;

            // initialise strings for where to find setup and pictogram files
            m_strMIRORIASetupDirectory = ApplicationConfigStrings.Get("MIRORIASetupDirectory");
            m_strLocalSetupDirectory = ApplicationConfigStrings.Get("LocalSetupDirectory");
            m_strMIRORIASetupDirectoryV2 = ApplicationConfigStrings.Get("MIRORIASetupDirectoryV2");
            m_strLocalPictogramDirectory = ApplicationConfigStrings.Get("LocalPictogramDirectory");
            m_strMIRORIAPictogramDirectory = ApplicationConfigStrings.Get("MIRORIAPictogramDirectory");
            
            // printing stuff
            m_prndoc = new PrintDocument();
            m_setdlg = new PageSetupDialog();
            m_predlg = new PrintPreviewDialog();
            m_prndlg = new PrintDialog();
            m_prndoc.PrintPage += new PrintPageEventHandler(m_prndoc_PrintPage);
            m_setdlg.Document = m_prndoc;
            m_predlg.Document = m_prndoc;
            m_prndlg.Document = m_prndoc;
            // Printing starts in landscape. The page handler turns the drawing when a landscape
            // page arrives with portrait-shaped bounds.
            m_prndoc.DefaultPageSettings.Landscape = true;
            m_setdlg.EnableMetric = true;
            m_prndlg.UseEXDialog = true;   // Windows 2000 and above needed to enable this and it is not supported in .NET1, but makes the Dialogue look better in Vista

            // add rest of controls
            InitialiseProgramedParts();

            // Created before the home mode because ChangeToHomeScreen calls
            // m_Worksheet.ClearWorksheet when it builds that mode.
            m_Worksheet = new Mode_Worksheet(this);

            // setup current mode
            m_CurrentMode = null;
            // m_CurrentMode is null here, so ChangeToHomeScreen skips Exit. m_if is still null
            // too, so passing capabilities to the home mode waits for PostLoad.
            ChangeToHomeScreen();

            // setup the SSLink's SSButton and SSServer
            SSButton.SetParent(this);
            // Each sharing-link class is given this form as its parent.
            SSClient.SetParent(this);
            SSServer.SetParent(this);

            // create a dialog which displays while the remote instrument is busy
            m_dlgViewerMessage = new DialogViewerMessage();
            // Kept topmost so the busy message stays above the main window while it is shown.
            m_dlgViewerMessage.TopMost = true;
        }

        /// <summary>
        /// Designer-style setup: DPI scaling from a 96 dpi design, an 800 x 600 client size, and a
        /// maximised start.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // MainFrame
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Name = "MainFrame";
            ClientSize = new System.Drawing.Size(800, 600);
            WindowState = FormWindowState.Maximized;
            ResumeLayout(false);

        }

        /// <summary>
        /// Runs once before the form first shows. It places the toolbars, loads the unit and
        /// override files, resolves the data and setup folders, closes the splash screen, builds
        /// m_ih from the configured interfaces and queues PostLoad. A configuration failure closes
        /// the form here and skips the rest, including base.OnLoad.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (RTLHelp.RTL)
            {
                // sort toolbar placement
                m_tsMain.Left = m_tsContainer.TopToolStripPanel.Width - m_tsMain.Width - m_tsContainer.TopToolStripPanel.Margin.Right;
                m_tsStatus.Left = m_tsContainer.TopToolStripPanel.Width - m_tsStatus.Width - m_tsContainer.TopToolStripPanel.Margin.Right;
            }

            // Buttons are shown or hidden from the home mode's state before any further files are
            // loaded.
            SetToolbarAndMenuState();

            // load in the pulse width settings
            Mode_Timing.ReadUnitsFile();

            // load in overrides for SSL files
            InterfaceEasySense.ReadInOverrideStrings(LanguageObjects.GetObjectLocation("EasySenseOverride.txt"));

            String strGivenAddress, strAppendingAddress, strDocumentsAddress;
            // find documents directory
            try
            {
                // If the documents folder cannot be resolved, an empty path is used. Both save
                // locations are then empty unless a configured folder exists.
                strDocumentsAddress = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            catch (ArgumentException)
            {
                strDocumentsAddress = "";
            }

            // setup the save files directories
            string strDesiredData = ApplicationConfigStrings.Get("LocalDataDirectory");
            // A value starting with [MyDocuments] (13 characters, matched ignoring case) is taken
            // relative to the documents folder. A leading separator is removed first because
            // Path.Combine keeps only a rooted second part. So "\Data" becomes "Data" and then
            // "<Documents>\Data".
            if (strDesiredData.StartsWith("[MyDocuments]", StringComparison.CurrentCultureIgnoreCase))
            {
                strAppendingAddress = strDesiredData.Substring(13);
                if (Path.IsPathRooted(strAppendingAddress) == true)
                {
                    strAppendingAddress = strAppendingAddress.Substring(1);
                }
                strGivenAddress = Path.Combine(strDocumentsAddress, strAppendingAddress);
            }
            else
            {
                strGivenAddress = strDesiredData;
            }
            // A configured folder that does not exist falls back to the documents folder. The
            // folder is not created.
            if (Directory.Exists(strGivenAddress) == true)
            {
                m_strSaveDataLocation = strGivenAddress;
            }
            else
            {
                m_strSaveDataLocation = strDocumentsAddress;
            }
            // The root copy keeps this resolved folder, while m_strSaveDataLocation follows the
            // folders the user picks later.
            m_strSaveDataLocation_Root = m_strSaveDataLocation;

            // The setup folder is resolved the same way as the data folder, from
            // LocalSetupDirectory.
            string strDesiredSetup = ApplicationConfigStrings.Get("LocalSetupDirectory");
            if (strDesiredSetup.StartsWith("[MyDocuments]", StringComparison.CurrentCultureIgnoreCase))
            {
                strAppendingAddress = strDesiredSetup.Substring(13);
                if (Path.IsPathRooted(strAppendingAddress) == true)
                {
                    strAppendingAddress = strAppendingAddress.Substring(1);
                }
                strGivenAddress = Path.Combine(strDocumentsAddress, strAppendingAddress);
            }
            else
            {
                strGivenAddress = strDesiredSetup;
            }
            if (Directory.Exists(strGivenAddress) == true)
            {
                m_strSaveSetupLocation = strGivenAddress;
            }
            else
            {
                m_strSaveSetupLocation = strDocumentsAddress;
            }
            m_strSaveSetupLocation_Root = m_strSaveSetupLocation;  // store off the basic location, it will be used when we dictate the locations of startup.sss and startup.ssl



            // Lets pending messages run before the splash delay. Under a debugger, the two-second
            // wait and the splash close are both skipped.
            System.Windows.Forms.Application.DoEvents();
            if (Debugger.IsAttached == false)
            {
                Thread.Sleep(2000);
                SplashScreen.CloseForm();
                Activate();
            }
            // The configuration-failure exit happens only after the splash step, and returns
            // before any interface is built.
            if (m_bQuitApp == true)
            {
                Close();
                return;
            }

            // setup interfaces
            int nInterfaceNum = 1;
            // Reads Interface1, Interface2 and so on, ignoring case. It stops at the first entry
            // that is missing (Enum.Parse throws ArgumentNullException, a subclass of
            // ArgumentException) or that names no InterfaceTypes value. With Interface1 and
            // Interface2 valid and Interface3 absent, the list is those two plus TerminalViewer.
            ArrayList arrayInterfaces = new ArrayList();
            string strInterfaceNum;
            while (true)
            {
                strInterfaceNum = ApplicationConfigStrings.Get("Interface" + nInterfaceNum.ToString());
                InterfaceHandler.InterfaceTypes ifTypes;
                try
                {
                    ifTypes = (InterfaceHandler.InterfaceTypes)Enum.Parse(typeof(InterfaceHandler.InterfaceTypes), strInterfaceNum, true);
                }
                catch (System.ArgumentException)
                {
                    break;
                }
                arrayInterfaces.Add(ifTypes);
                ++nInterfaceNum;
            }
            arrayInterfaces.Add(InterfaceHandler.InterfaceTypes.TerminalViewer);   // add in terminal interface as a back up
            // The handler gets the interfaces as an array in configuration order, with
            // TerminalViewer last.
            m_ih = new InterfaceHandler("0", Program.m_strAppStartupPath, (InterfaceHandler.InterfaceTypes[])arrayInterfaces.ToArray(typeof(InterfaceHandler.InterfaceTypes)));
            // Toolbar clicks are accepted from here on, now that m_ih exists. PostLoad is then
            // queued with BeginInvoke and runs from the message queue after OnLoad returns, by
            // which time the callback delegates made below exist.
            m_bIgnoreToolbar = false;

            // do remaining bits of work
            BeginInvoke(new VoidVoidAction(PostLoad));

            // setup callback delegates
            m_DoClose = new VoidVoidAction(DoCloseProgram);
            m_DoHome = new VoidVoidAction(DoHomeProgram);
            m_DoSSClient_Close = new VoidVoidAction(DoSSClient_Close);
            m_DoSSClient_Event = new VoidByteArrayAction(DoSSClient_Event);
            m_DoSSServer_NewClient = new VoidVoidAction(DoSSServer_NewClient);

            // do normal stuff
            base.OnLoad(e);
        }

        /// <summary>
        /// Finishes startup that needs an instrument. It may ask for a level, then chooses and
        /// tests an interface, starts the proxy for a local connection, passes capabilities to the
        /// home mode, sets the sharing button and opens any command-line file.
        /// </summary>
        private void PostLoad()
        {
            Application.DoEvents();

            // Applies the chosen level the same way SetLevel does, but without notifying sharing
            // clients. Cancelling keeps level 2, set in the constructor.
            if (m_bAskLevel == true)
            {
                DialogAskLevel dlg = new DialogAskLevel();
                dlg.Level = LevelOptions.Level;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    int nLevel = dlg.Level;
                    AppDataStore.Set("Level", nLevel.ToString(CultureInfo.InvariantCulture));
                    LevelOptions.Level = nLevel;
                    m_CurrentMode.LevelChanged();
                    m_Worksheet.LevelChanged();
                    SetToolbarAndMenuState();
                }
            }

            // look for instruments
            m_ih.SelectInterface(InterfaceHandler.ShowDialogue.No_DontShow);
            bool bIsLocal = false;
            bool bIsEmpty = false;
            string strLocalPort = null;
            // A local interface starts the proxy and ends the loop. Otherwise the interface is
            // opened and closed once as a test. A failure brings up the forced selection dialog,
            // and Cancel there ends the loop with the failing interface still in m_if.
            while (true)
            {
                m_if = m_ih.NewInterface();
                m_if.GetLocalConnectState(out bIsLocal, out bIsEmpty, out strLocalPort);
                if (bIsLocal == true)
                {
                    // get the proxy server running
                    _Proxy = new ProxyServer();
                    _Proxy.StartService();
                    break;
                }
                else
                {
                    bool b = m_if.OpenInitial();
                    m_if.Close();
                    if (b == true)
                    {
                        break;
                    }

                    DialogResult dlgres = m_ih.SelectInterface(InterfaceHandler.ShowDialogue.Yes_ForceShow);
                    if (dlgres != DialogResult.OK)
                    {
                        break;  // break if they press cancel
                    }
                }
                System.Windows.Forms.Application.DoEvents();
            }

            // determine capabilities
            InterfaceBase.Capabilities capabilities = m_if.GetCapabilities();
            ((Mode_NoData)m_CurrentMode).SetCapabilities(capabilities.bSupportsRemote, capabilities.bDoesLogging);

            // make sure the SSButton reflects current status
            SSButton.SetState(m_if);   // call this only after setting MainFrame.m_if

            // if a filename passed on command line then open it
            if (m_strParameterFile != null)
            {
                // A file given on the command line is opened last. If GeneralOpen reports failure,
                // the home screen is rebuilt.
                if (GeneralOpen(m_strParameterFile) == false)
                {
                    ChangeToHomeScreen();      // if opening specified file failed then go back to the home screen
                }
            }
        }

        /// <summary>
        /// The title is the APP_TITLE text alone, or that text after the open file's name without
        /// its folder. For example, a file run.ssl in any folder gives "run.ssl - " followed by the
        /// title text.
        /// </summary>
        public void SetFormTitle()
        {
            string strTitle;
            if (DS.strOpenFilename == null)
            {
                strTitle = MT.LU("APP_TITLE");
            }
            else
            {
                strTitle = Path.GetFileName(DS.strOpenFilename) + " - " + MT.LU("APP_TITLE");
            }
            Text = strTitle;
        }

        /// <summary>
        /// Builds a name from the start time's hour, minute and second with no zero padding, plus
        /// the extension of DS.strOpenDefaultFilename. A start at 09:05:07 with a .ssl default name
        /// gives 9_5_7.ssl.
        /// </summary>
        public void SetDocumentTitleToTime()
        {
            DS.strOpenFilename = DS.dtStartTime.Hour.ToString() + "_" +
                                     DS.dtStartTime.Minute.ToString() + "_" + DS.dtStartTime.Second.ToString();
            DS.strOpenFilename += Path.GetExtension(DS.strOpenDefaultFilename);
            SetFormTitle();
        }

        /// <summary>
        /// Builds the image lists, every toolbar button, the two top strips and the status bar,
        /// then adds the container to the form. It is called once, from the constructor, before any
        /// mode exists.
        /// </summary>
        private void InitialiseProgramedParts()
        {
            // image list of all the icons
            m_ilToolBar32 = new ImageList();
            m_ilToolBar32.ImageSize = new Size(32, 32);
            m_ilToolBar16 = new ImageList();
            m_ilToolBar16.ImageSize = new Size(16, 16);

            // image list of pictogram images
            _HorzBlockImages = new Image[8];
            _VertBlockImages = new Image[8];
            
             m_ilToolBar32.ColorDepth = ColorDepth.Depth32Bit;
             m_ilToolBar16.ColorDepth = ColorDepth.Depth32Bit;

            // change each icon to the 32 and 16 size and add it
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // Icons are added in array order, so in both image lists an icon's position equals its
            // index in m_astrIconNames.
            foreach (String strIconName in m_astrIconNames)
            {
                Stream myStream = myAssembly.GetManifestResourceStream(strIconName);

                // Each icon is read twice; Mono closes the stream after the first, so it is opened again.
                Icon imageIcon = new Icon(myStream, 32, 32);
                myStream = myAssembly.GetManifestResourceStream(strIconName);
                Icon imageIcon2 = new Icon(myStream, 16, 16);

                m_ilToolBar32.Images.Add(imageIcon);
                m_ilToolBar16.Images.Add(imageIcon2);
            }

            // image list of level icons
            m_ilToolBarLevel = new ImageList();
            m_ilToolBarLevel.ColorDepth = ColorDepth.Depth32Bit;
            m_ilToolBarLevel.ImageSize = new Size(16, 16);
            m_ilToolBarLevel.TransparentColor = System.Drawing.Color.Transparent;
            // Level icons are loaded from resources relative to this type's namespace, three of
            // them at indexes 0 to 2.
            m_ilToolBarLevel.Images.Add(new Icon(GetType(), "Tool_Bar_Icons.Icon16TBLevel1.ico"));
            m_ilToolBarLevel.Images.Add(new Icon(GetType(), "Tool_Bar_Icons.Icon16TBLevel2.ico"));
            m_ilToolBarLevel.Images.Add(new Icon(GetType(), "Tool_Bar_Icons.Icon16TBLevel3.ico"));

            m_tsContainer = new ToolStripContainer();
            m_tsContainer.Dock = DockStyle.Fill;
            m_tsMain = new ToolStrip();
            m_tsMain.ShowItemToolTips = true;
            // Picks the 16 or 32 pixel list, from the setting read in the constructor, before any
            // button is added.
            ToolBar_ChangeIconSize();

            // add buttons, although left will be over written by ChangeToolStripState
            AssignButton(out m_tsbHome, 0, MT.LU("MES_TB_HOME"), MT.LU("MES_TB_TT_HOME"));
            AssignButton(out m_tsbNew, 1, MT.LU("MES_TB_NEW"), MT.LU("MES_TB_TT_NEW"));
            AssignButton(out m_tsbStart, 2, MT.LU("MES_TB_STRT"), MT.LU("MES_TB_TT_STRT"));
            AssignButton(out m_tsbStop, 3, MT.LU("MES_TB_STOP"), MT.LU("MES_TB_TT_STOP"));
            AssignButton(out m_tsbLaunch, 4, MT.LU("MES_TB_LNCH"), MT.LU("MES_TB_TT_LNCH"));
            AssignButton(out m_tsbWorksheet, 5, MT.LU("MES_TB_WKST"), MT.LU("MES_TB_TT_WKST"));
            AssignButton(out m_tsbChanges, 7, MT.LU("MES_TB_MCHG"), MT.LU("MES_TB_TT_MCHG"));
            AssignButton(out m_tsbGauge, 8, MT.LU("MES_TB_MGGE"), MT.LU("MES_TB_TT_MGGE"));
            AssignButton(out m_tsbDial, 9, MT.LU("MES_TB_MDIL"), MT.LU("MES_TB_TT_MDIL"));
            AssignButton(out m_tsbNumeric, 10, MT.LU("MES_TB_MNRC"), MT.LU("MES_TB_TT_MNRC"));
            AssignButton(out m_tsbBack, 11, MT.LU("MES_TB_BACK"), MT.LU("MES_TB_TT_BACK"));
            AssignButton(out m_tsbForward, 12, MT.LU("MES_TB_FRWD"), MT.LU("MES_TB_TT_FRWD"));
            AssignButton(out m_tsbCancel, 13, MT.LU("MES_TB_CNCL"), MT.LU("MES_TB_TT_CNCL"));
            AssignButton(out m_tsbGraphOptions, 14, MT.LU("MES_TB_GOPT"), MT.LU("MES_TB_TT_GOPT"));
            AssignButton(out m_tsbOverlay, 15, MT.LU("MES_TB_OVLY"), MT.LU("MES_TB_TT_OVLY"));
            AssignButton(out m_tsbValues, 16, MT.LU("MES_TB_VLUE"), MT.LU("MES_TB_TT_VLUE"));
            AssignButton(out m_tsbInterval, 17, MT.LU("MES_TB_INTV"), MT.LU("MES_TB_TT_INTV"));
            AssignButton(out m_tsbDifference, 18, MT.LU("MES_TB_DIFF"), MT.LU("MES_TB_TT_DIFF"));
            AssignButton(out m_tsbGradient, 19, MT.LU("MES_TB_GRAD"), MT.LU("MES_TB_TT_GRAD"));
            AssignButton(out m_tsbArea, 20, MT.LU("MES_TB_AREA"), MT.LU("MES_TB_TT_AREA"));
            AssignButton(out m_tsbNotes, 21, MT.LU("MES_TB_NTES"), MT.LU("MES_TB_TT_NTES"));
            AssignButton(out m_tsbNotesText, 26, MT.LU("MES_TB_NTES"), MT.LU("MES_TB_TT_NTES"));
            AssignButton(out m_tsbTransferToGraph, 22, MT.LU("MES_TB_TXGR"), MT.LU("MES_TB_TT_TXGR"));
            AssignButton(out m_tsbBackToMeters, 25, MT.LU("MES_TB_BKMT"), MT.LU("MES_TB_TT_BKMT"));
            AssignButton(out m_tsbDelete, 24, MT.LU("MES_TB_DELT"), MT.LU("MES_TB_TT_DELT"));
            AssignButton(out m_tsbPictogram, 27, MT.LU("MES_TB_PICT"), MT.LU("MES_TB_TT_PICT"));
            AssignButton(out m_tsbBlockGraph, 28, MT.LU("MES_TB_BLOCK"), MT.LU("MES_TB_TT_BLOCK"));
            AssignButton(out m_tsbBarGraph, 29, MT.LU("MES_TB_BAR"), MT.LU("MES_TB_TT_BAR"));
            AssignButton(out m_tsbHorizontal, 30, MT.LU("MES_TB_HORZ"), MT.LU("MES_TB_TT_HORZ"));
            AssignButton(out m_tsbVertical, 31, MT.LU("MES_TB_VERT"), MT.LU("MES_TB_TT_VERT"));
            AssignButton(out m_tsbOpenSetup, 32, MT.LU("MES_TB_SETUP"), MT.LU("MES_TB_TT_SETUP"));
            AssignButton(out m_tsbSort, 33, MT.LU("MES_TB_SORT"), MT.LU("MES_TB_TT_SORT"));
            AssignButton(out m_tsbStore, 34, MT.LU("MES_TB_STORE"), MT.LU("MES_TB_TT_STORE"));
            AssignButton(out m_tsbCountSums, 34, MT.LU("MES_TB_COUNT"), MT.LU("MES_TB_TT_COUNT"));

            // The order of adding here is the left-to-right order on the strip. It is also the
            // index order of the state arrays used in SetIndividualToolbarState.
            m_tsMain.Items.Add(m_tsbStart);
            m_tsMain.Items.Add(m_tsbStop);
            m_tsMain.Items.Add(m_tsbWorksheet);
            m_tsMain.Items.Add(m_tsbHome);
            m_tsMain.Items.Add(m_tsbNew);
            m_tsMain.Items.Add(m_tsbLaunch);
            m_tsMain.Items.Add(m_tsbCancel);
            m_tsMain.Items.Add(m_tsbOverlay);
            m_tsMain.Items.Add(m_tsbGraphOptions);
            m_tsMain.Items.Add(m_tsbGauge);
            m_tsMain.Items.Add(m_tsbChanges);
            m_tsMain.Items.Add(m_tsbDial);
            m_tsMain.Items.Add(m_tsbNumeric);
            m_tsMain.Items.Add(m_tsbBack);
            m_tsMain.Items.Add(m_tsbForward);
            m_tsMain.Items.Add(m_tsbValues);
            m_tsMain.Items.Add(m_tsbInterval);
            m_tsMain.Items.Add(m_tsbDifference);
            m_tsMain.Items.Add(m_tsbGradient);
            m_tsMain.Items.Add(m_tsbArea);
            m_tsMain.Items.Add(m_tsbNotes);
            m_tsMain.Items.Add(m_tsbNotesText);
            m_tsMain.Items.Add(m_tsbTransferToGraph);
            m_tsMain.Items.Add(m_tsbBackToMeters);
            m_tsMain.Items.Add(m_tsbDelete);
            m_tsMain.Items.Add(m_tsbPictogram);
            m_tsMain.Items.Add(m_tsbBlockGraph);
            m_tsMain.Items.Add(m_tsbBarGraph);
            m_tsMain.Items.Add(m_tsbHorizontal);
            m_tsMain.Items.Add(m_tsbVertical);
            m_tsMain.Items.Add(m_tsbOpenSetup);
            m_tsMain.Items.Add(m_tsbSort);
            m_tsMain.Items.Add(m_tsbStore);
            m_tsMain.Items.Add(m_tsbCountSums);

            // Applied after every button is on m_tsMain, because it changes only items already on
            // the strip.
            ToolBar_ChangeTextState();

            SetupPictogramImages();

            // create status box
            m_tstbStatus = new ToolStripTextBox();
            m_tstbStatus.ReadOnly = true;
            // The box width is measured from a long sample line so the longest status text fits.
            // The Graphics object is disposed straight after.
            Graphics g = CreateGraphics();
            int n = (int)g.MeasureString("IntervalInGerman: YY:MM:DD:HH:MM:SS.xxx to YY:MM:DD:HH:MM:SS.xxx. Spare. Spare",
                                                                                               m_tstbStatus.Font).Width;
            g.Dispose();
            m_tstbStatus.Size = new Size(n, 32);
            m_tstbStatus.Control.MinimumSize = new Size(n, 0);     // Mono sizes the box by its TextBox only
            m_tstbStatus.BackColor = Color.White;
            m_tsStatus = new ToolStrip();
            m_tsStatus.Items.Add(m_tstbStatus);
            m_tsStatus.Size = m_tsStatus.GetPreferredSize(Size.Empty);   // Mono picks the row by this width

            // Puts the main strip on row 0 and the status strip on row 1 of the top panel.
            // SetToolbarAndMenuState rejoins the status strip to row 1 after each update.
            m_tsContainer.TopToolStripPanel.Join(m_tsMain, 0);
            m_tsContainer.TopToolStripPanel.Join(m_tsStatus, 1);

            m_ssStatus = new StatusStrip();
            m_tsStatusLabel = new ToolStripStatusLabel();
            m_ssStatus.Items.Add(m_tsStatusLabel);
            m_tsContainer.BottomToolStripPanel.Controls.Add(m_ssStatus);

            // add toolbar
            Controls.Add(m_tsContainer);
        }

        /// <summary>
        /// Swaps in a font 7 points larger and returns the old font, which the caller must later
        /// pass to ResetStatusBar. For example, an 8.25 point font becomes 15.25. Layout is
        /// suspended so the container reflows once.
        /// </summary>
        public Font EnlargeStatusBar()
        {
            m_tsContainer.SuspendLayout();
            Font OriginalFont = m_tstbStatus.Font;
            Font fontNew = new Font(m_tstbStatus.Font.Name, OriginalFont.Size + 7);
            m_tstbStatus.Font = fontNew;
            m_tsContainer.ResumeLayout();
            return OriginalFont;
        }

        public void ResetStatusBar(Font OriginalFont)
        {
            m_tsContainer.SuspendLayout();
            m_tstbStatus.Font = OriginalFont;
            m_tsContainer.ResumeLayout();
        }

        /// <summary>
        /// Creates a button with its icon index, text and tooltip, and wires it to tsb_Click. The
        /// button is not added to any strip here.
        /// </summary>
        private void AssignButton(out ToolStripButton tsb, int nImageIndex, string strText, string strTT)
        {
            tsb = new ToolStripButton();
            tsb.ImageIndex = nImageIndex;
            tsb.Text = strText;
            tsb.ToolTipText = strTT;
            tsb.Click += new EventHandler(tsb_Click);
            tsb.TextImageRelation = TextImageRelation.ImageAboveText;
        }

        /// <summary>
        /// Swaps the image list and the scaling size together. Both lists hold the same icons in
        /// the same order, so no ImageIndex needs changing.
        /// </summary>
        private void ToolBar_ChangeIconSize()
        {
            if (m_bToolbarSmallIcons == true)
            {
                m_tsMain.SuspendLayout();
                m_tsMain.ImageList = m_ilToolBar16;
                m_tsMain.ImageScalingSize = new Size(16, 16);
                m_tsMain.ResumeLayout();
            }
            else
            {
                m_tsMain.SuspendLayout();
                m_tsMain.ImageList = m_ilToolBar32;
                m_tsMain.ImageScalingSize = new Size(32, 32);
                m_tsMain.ResumeLayout();
            }
        }

        /// <summary>
        /// Sets every button on m_tsMain to show image and text, or image only. Items that are not
        /// buttons are skipped.
        /// </summary>
        private void ToolBar_ChangeTextState()
        {
            ToolStripItemDisplayStyle tsidiststyl;
            if (m_bToolbarDisplayText == true)
            {
                tsidiststyl = ToolStripItemDisplayStyle.ImageAndText;
            }
            else
            {
                tsidiststyl = ToolStripItemDisplayStyle.Image;
            }
            foreach (ToolStripItem tsi in m_tsMain.Items)
            {
                ToolStripButton tsb = tsi as ToolStripButton;
                if (tsb != null)
                {
                    tsb.DisplayStyle = tsidiststyl;
                }
            }
        }

        /// <summary>
        /// Shows the toolbar options dialog. On OK it stores and applies only the settings that
        /// changed, inside one layout suspension of the container.
        /// </summary>
        public void menuToolbarConf_Click(object sender, EventArgs e)
        {
            DialogToolBar dlg = new DialogToolBar();
            dlg.SmallToolbarIcons = m_bToolbarSmallIcons;
            dlg.ToolBarText = m_bToolbarDisplayText;
            DialogResult dr = dlg.ShowDialog();
            if (dr != DialogResult.OK)
            {
                return;
            }

            m_tsContainer.SuspendLayout();
            if (dlg.SmallToolbarIcons != m_bToolbarSmallIcons)
            {
                m_bToolbarSmallIcons = dlg.SmallToolbarIcons;
                AppDataStore.Set("ToolBarSmallIcons", m_bToolbarSmallIcons.ToString());
                ToolBar_ChangeIconSize();
            }

            if (dlg.ToolBarText != m_bToolbarDisplayText)
            {
                m_bToolbarDisplayText = dlg.ToolBarText;
                AppDataStore.Set("ToolbarDisplayText", m_bToolbarDisplayText.ToString());
                ToolBar_ChangeTextState();
            }

            m_tsContainer.ResumeLayout();
        }

        /// <summary>
        /// Resolves the local and MIRORIA pictogram folders from their configured forms, then loads
        /// the pictogram list. The [ProgramFiles] prefix is 14 characters and [MyDocuments] is 13.
        /// Both are matched with case here, unlike the folder prefixes in OnLoad.
        /// </summary>
        private void SetupPictogramImages()
        {
            string strTemp = "";
            string strBoss = "";

            if (m_strLocalPictogramDirectory.StartsWith("[ProgramFiles]"))
            {
                strTemp = m_strLocalPictogramDirectory.Substring(14);
                if (Path.IsPathRooted(strTemp) == true)
                {
                    strTemp = strTemp.Substring(1);
                }
                // A 64-bit process (8-byte pointers) uses the ProgramFiles(x86) folder, and a
                // 32-bit process uses ProgramFiles.
                if (IntPtr.Size == 8)
                {
                    //64 bit windows
                    strBoss = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                else
                {
                    strBoss = Environment.GetEnvironmentVariable("ProgramFiles");
                }
                PictogramObjects.LocalImagesDirectory = Path.Combine(strBoss, strTemp);
            }
            else if (m_strLocalPictogramDirectory.StartsWith("[MyDocuments]"))
            {
                strTemp = m_strLocalPictogramDirectory.Substring(13);
                if (Path.IsPathRooted(strTemp) == true)
                {
                    strTemp = strTemp.Substring(1);
                }
                strBoss = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                PictogramObjects.LocalImagesDirectory = Path.Combine(strBoss, strTemp);
            }
            else
            {
                PictogramObjects.LocalImagesDirectory = m_strLocalPictogramDirectory;
            }
            // Only the local folder is checked for existence, and a missing one is stored as null.
            // The MIRORIA folder is stored as resolved.
            if (Directory.Exists(PictogramObjects.LocalImagesDirectory) == false)
            {
                PictogramObjects.LocalImagesDirectory = null;
            }

            // The MIRORIA folder goes through the same three forms as the local folder:
            // [ProgramFiles], [MyDocuments], or a plain path.
            if (m_strMIRORIAPictogramDirectory.StartsWith("[ProgramFiles]"))
            {
                strTemp = m_strMIRORIAPictogramDirectory.Substring(14);
                if (Path.IsPathRooted(strTemp) == true)
                {
                    strTemp = strTemp.Substring(1);
                }
                if (IntPtr.Size == 8)
                {
                    //64 bit windows
                    strBoss = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                else
                {
                    strBoss = Environment.GetEnvironmentVariable("ProgramFiles");
                }
                PictogramObjects.MiroriaImagesDirectory = Path.Combine(strBoss, strTemp);
            }
            else if (m_strMIRORIAPictogramDirectory.StartsWith("[MyDocuments]"))
            {
                strTemp = m_strMIRORIAPictogramDirectory.Substring(13);
                if (Path.IsPathRooted(strTemp) == true)
                {
                    strTemp = strTemp.Substring(1);
                }
                strBoss = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                PictogramObjects.MiroriaImagesDirectory = Path.Combine(strBoss, strTemp);
            }
            else
            {
                PictogramObjects.MiroriaImagesDirectory = m_strMIRORIAPictogramDirectory;
            }
            // Pictogram entries are loaded only after both folders are set.
            PictogramObjects.LoadPictogramIcons(LanguageObjects.GetObjectLocation("Pictograms.txt"));
        }

        /// <summary>
        /// Target of m_DoClose, so a close can be queued with BeginInvoke, as menuSetLanguage_Click
        /// does.
        /// </summary>
        public void DoCloseProgram()
        {
            Close();
        }

        /// <summary>
        /// Until the worksheet and first mode exist there is nothing to resize. After that, the
        /// worksheet receives the resize while it is showing, and the current mode receives it
        /// otherwise.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if ((m_Worksheet == null) || (m_CurrentMode == null))
            {
                return;
            }
            if ((m_WorksheetState == WorksheetState.ReadyToLaunch) || (m_WorksheetState == WorksheetState.Launched_Visible))
            {
                m_Worksheet.Resize(this, e);
                return;
            }
            m_CurrentMode.Resize(this, e);
        }

        /// <summary>
        /// During a run, only Yes lets the window close, and nothing is saved. Otherwise unsaved
        /// data goes through CheckDirtyAndSave, whose Cancel keeps the window open. If closing goes
        /// ahead, the mode and worksheet exit, sharing buttons close and any proxy stops.
        /// base.OnClosing runs in the finally block on every path.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (DS.bRunning == true)
                {
                    DialogResult dlgresult = RTLHelp.RTLMessageBoxShow(MT.LU("APP_E2B"), MT.LU("APP_E2H"), MessageBoxButtons.YesNoCancel);
                    if (dlgresult != DialogResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    if (CheckDirtyAndSave() == false)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                e.Cancel = false;
                m_CurrentMode.Exit();
                m_Worksheet.Exit();
                SSButton.CloseAll();
                if (_Proxy != null)
                {
                    _Proxy.StopService();
                }
            }
            finally
            {
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// A few buttons are handled here whatever is showing: home, launch, worksheet, cancel,
        /// notes and transfer. Any other click goes to the worksheet if it is showing, and to the
        /// current mode's HandleToolbar otherwise.
        /// </summary>
        private void tsb_Click(object sender, EventArgs e)
        {
            if (m_bIgnoreToolbar == true)
            {
                return;
            }
            if (sender == (object)m_tsbHome)
            {
                menuHome_Click(sender, e);
            }
            else if (sender == (object)m_tsbLaunch)
            {
                // Setting Launched_Invisible before the open keeps the worksheet in the background
                // while the launched file takes over; its menu goes, as the Worksheet button does it.
                m_Worksheet.StopDisplay();
                m_WorksheetState = WorksheetState.Launched_Invisible;
                GeneralOpen(m_strSSLFileToLaunch);
            }
            else if (sender == (object)m_tsbWorksheet)
            {
                // Toggles which of worksheet and mode is drawn. StopDisplay runs on the one shown,
                // the state changes, and then Redisplay runs on the other.
                if (m_WorksheetState == WorksheetState.Launched_Visible)
                {
                    m_Worksheet.StopDisplay();
                    m_WorksheetState = WorksheetState.Launched_Invisible;
                    m_CurrentMode.Redisplay();
                }
                else
                {
                    m_CurrentMode.StopDisplay();
                    m_WorksheetState = WorksheetState.Launched_Visible;
                    m_Worksheet.Redisplay();
                }
            }
            else if (sender == (object)m_tsbCancel)
            {
                // Cancel drops the worksheet and opens the workroom with setups included.
                m_WorksheetState = WorksheetState.NoWorksheet;
                m_Worksheet.ClearWorksheet();
                WorkroomOpen(true);
            }
            else if ((sender == (object)m_tsbNotes) || (sender == (object)m_tsbNotesText))
            {
                menuComment_Click(sender, e);
            }
            else if (sender == (object)m_tsbTransferToGraph)
            {
                menuTransferToGraph_Click(sender, e);
            }
            else if ((m_WorksheetState == WorksheetState.ReadyToLaunch) || (m_WorksheetState == WorksheetState.Launched_Visible))
            {
                m_Worksheet.HandleToolbar(sender, e);
            }
            else
            {
                m_CurrentMode.HandleToolbar(sender, e);
            }
        }

        /// <summary>
        /// With an HTML page set, the current mode exits and the worksheet becomes ReadyToLaunch,
        /// showing that page. Without one, the mode exits and the setup file is opened directly.
        /// </summary>
        public void LaunchSetupFile()
        {
            if (m_strHTMLToOpen != null)
            {
                m_CurrentMode.Exit();
                m_WorksheetState = WorksheetState.ReadyToLaunch;
                m_Worksheet.Navigate(m_strHTMLToOpen);
                m_Worksheet.Redisplay();
            }
            else
            {
                m_CurrentMode.Exit();
                GeneralOpen(m_strSSLFileToLaunch);
            }
        }

        /// <summary>
        /// Cycles the level 0, 1, 2, 0 and applies it.
        /// </summary>
        public void menuLevel_Click(object sender, EventArgs e)
        {
            LevelOptions.Level = (LevelOptions.Level + 1) % 3;
            SetLevel(LevelOptions.Level);
        }

        /// <summary>
        /// Stores the level, lets the mode and worksheet adapt, refreshes the toolbar and tells
        /// sharing clients. Callers must set LevelOptions.Level first, because this method only
        /// stores and applies the value given.
        /// </summary>
        private void SetLevel(int nLevel)
        {
            AppDataStore.Set("Level", nLevel.ToString(CultureInfo.InvariantCulture));
            m_CurrentMode.LevelChanged();
            m_Worksheet.LevelChanged();
            SetToolbarAndMenuState();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeLevel(LevelOptions.Level));
            }
        }

        /// <summary>
        /// Applies a level change that came from a sharer. It goes through SetLevel, so if this
        /// program also runs a server, the change is passed on to its own clients.
        /// </summary>
        private void SSSetLevel(int nLevel)
        {
            LevelOptions.Level = nLevel;
            SetLevel(nLevel);
        }

        /// <summary>
        /// Handles a press of the sharing button. The busy message is hidden first, and a Cancel
        /// result changes nothing. Otherwise the toolbar is refreshed, the home mode gets fresh
        /// capabilities, and a live data mode is rebuilt as a new object of the same type.
        /// </summary>
        public void menuConnect_Click(object sender, EventArgs e)
        {
            m_dlgViewerMessage.Hide();

            DialogResult dlgres = SSButton.DoButtonPress(m_if);
            if (dlgres == DialogResult.Cancel)
            {
                return;
            }
            m_CurrentMode.SSButton_ModeMayHaveChanged();
            SetToolbarAndMenuState();

            if (m_CurrentMode.GetType() == typeof(Mode_NoData))
            {
                InterfaceBase.Capabilities capabilities = m_if.GetCapabilities();
                ((Mode_NoData)m_CurrentMode).SetCapabilities(capabilities.bSupportsRemote, capabilities.bDoesLogging);
            }
            // For the four live graph modes and meters, the worksheet is dropped and a new object
            // of the same type is built and run through its read and wizard steps. The type tests
            // after Exit still see the old object, because m_CurrentMode is replaced only inside
            // each branch.
            if ((m_CurrentMode.GetType() == typeof(Mode_GraphEasyLog)) || (m_CurrentMode.GetType() == typeof(Mode_GraphScope)) ||
                (m_CurrentMode.GetType() == typeof(Mode_GraphSnapshot)) || (m_CurrentMode.GetType() == typeof(Mode_GraphTimebase)) ||
                 (m_CurrentMode.GetType() == typeof(Mode_Meters)))
            {
                m_WorksheetState = WorksheetState.NoWorksheet;
                m_Worksheet.ClearWorksheet();
                m_CurrentMode.Exit();
                if (m_CurrentMode.GetType() == typeof(Mode_GraphEasyLog))
                {
                    m_CurrentMode = new Mode_GraphEasyLog(this);
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.DoWizard();
                    m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
                }
                else if (m_CurrentMode.GetType() == typeof(Mode_GraphSnapshot))
                {
                    m_CurrentMode = new Mode_GraphSnapshot(this);
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.DoWizard();
                    m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
                }
                else if (m_CurrentMode.GetType() == typeof(Mode_GraphTimebase))
                {
                    m_CurrentMode = new Mode_GraphTimebase(this);
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.DoWizard();
                    m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
                }
                else if (m_CurrentMode.GetType() == typeof(Mode_GraphScope))
                {
                    m_CurrentMode = new Mode_GraphScope(this);
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.DoWizard();
                    m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
                }
                else if (m_CurrentMode.GetType() == typeof(Mode_Meters))
                {
                    m_CurrentMode = new Mode_Meters(this);
                    m_CurrentMode.Redisplay();
                    // if meters then we have to open up a suitable channel.
                    // A fat lot of eatly good that will do.   See next method as to why this is needed
                    Mode_Meters mm = (Mode_Meters)m_CurrentMode;
                    mm.InitalOpenSuitableChannelAndStart();
                }
            }
        }

        /// <summary>
        /// If a language is chosen, Program.m_nExit is set to 0 and the close is queued through
        /// m_DoClose rather than run inside the handler.
        /// </summary>
        public void menuSetLanguage_Click(object sender, EventArgs e)
        {
            if (LanguageObjects.SetLanguage(LanguageObjects.Show.Yes) == false)
            {
                return;
            }
            Program.m_nExit = 0;
            BeginInvoke(m_DoClose);
        }

        public void menuInterface_Click(object sender, EventArgs e)
        {
        }

        public void menuApps_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Target of m_DoHome. It goes home through the same unsaved-data check as the Home menu.
        /// </summary>
        public void DoHomeProgram()
        {
            menuHome_Click(this, new EventArgs());
        }

        /// <summary>
        /// A cancelled save check leaves the current mode as it is.
        /// </summary>
        public void menuHome_Click(object sender, EventArgs e)
        {
            if (CheckDirtyAndSave() == false)
            {
                return;
            }
            ChangeToHomeScreen();
        }

        /// <summary>
        /// Clears the open file name and the title. Unless DS.nProgMode is already NoData, it exits
        /// the current mode, drops the worksheet and builds a new Mode_NoData, whose choices come
        /// back through MainFrame_Event_ModeSelected. Capabilities are passed only once m_if
        /// exists, and sharing clients are told to go home.
        /// </summary>
        private void ChangeToHomeScreen()
        {
            DS.strOpenFilename = null;
            SetFormTitle();
            if (DS.nProgMode != DS.ProgramModeType.NoData)
            {
                if (m_CurrentMode != null)
                {
                    m_CurrentMode.Exit();
                }
                m_WorksheetState = WorksheetState.NoWorksheet;
                m_Worksheet.ClearWorksheet();
                PerformanceStats.Stop(1);
                m_CurrentMode = new Mode_NoData(this, new Mode_NoData.ModeSelectedEventHandler(MainFrame_Event_ModeSelected));
                PerformanceStats.Stop(2);
                m_CurrentMode.Redisplay();
                PerformanceStats.Stop(3);
                m_CurrentMode.LevelChanged();
                PerformanceStats.Stop(4);
                m_CurrentMode.SSButton_ModeMayHaveChanged();     // a viewer's home screen starts no mode
            }
            // Skipped during the constructor, when m_if is still null.
            if (m_if != null)
            {
                InterfaceBase.Capabilities capabilities = m_if.GetCapabilities();
                ((Mode_NoData)m_CurrentMode).SetCapabilities(capabilities.bSupportsRemote, capabilities.bDoesLogging);
            }
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Home));
            }
        }

        /// <summary>
        /// e.nP0 carries the ViewNoData.ResultType of the home-screen choice. Open and Workroom
        /// both show the open options dialog, and SetupOnly opens the workroom with bIncludeSetups
        /// false. SetupRemote and Retrieve do nothing here, because those actions are started by
        /// the remote dialog's buttons.
        /// </summary>
        private void MainFrame_Event_ModeSelected(object sender, EventArgsGeneralUse e)
        {
            ViewNoData.ResultType rt = (ViewNoData.ResultType)e.nP0;
            switch (rt)
            {
                case ViewNoData.ResultType.EasyLog:
                    ChangeToEasyLog();
                    return;
                case ViewNoData.ResultType.SnapShot:
                    ChangeToSnapshot();
                    return;
                case ViewNoData.ResultType.Timing:
                    ChangeToTiming();
                    return;
                case ViewNoData.ResultType.Graphical:
                    ChangeToGraphTimebase();
                    return;
                case ViewNoData.ResultType.Meters:
                    ChangeToMeters();
                    return;
                case ViewNoData.ResultType.Open:
                    ShowOpenOptionsDialog();
                    return;
                case ViewNoData.ResultType.Workroom:
                    ShowOpenOptionsDialog();
                    return;
                case ViewNoData.ResultType.Scope:
                    ChangeToGraphScope();
                    return;
                case ViewNoData.ResultType.Remote:
                    ShowRemoteOptionsDialog();
                    return;
                case ViewNoData.ResultType.SetupOnly:
                    WorkroomOpen(false);
                    return;
                case ViewNoData.ResultType.Pictogram:
                    ChangeToPictogram();
                    return;
                case ViewNoData.ResultType.Counting:
                    ChangeToCounting();
                    return;
                case ViewNoData.ResultType.Exit:
                    menuExit_Click(sender, e);
                    return;
                case ViewNoData.ResultType.Interface:
                    menuInterface_Click(sender, e);
                    return;
                case ViewNoData.ResultType.Apps:
                    menuApps_Click(sender, e);
                    return;
                case ViewNoData.ResultType.SetupRemote:
                case ViewNoData.ResultType.Retrieve:
                    return;
            }
        }

        /// <summary>
        /// Same order as the other graph modes: Exit, build, Redisplay, tell clients the new mode,
        /// InitialRead, DoWizard, then send the new setup to all clients. Clients therefore switch
        /// mode before the setup reaches them.
        /// </summary>
        private void ChangeToEasyLog()
        {
            m_CurrentMode.Exit();
            m_CurrentMode = new Mode_GraphEasyLog(this);
            m_CurrentMode.Redisplay();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_EasyLog));
            }
            m_CurrentMode.InitialRead();
            m_CurrentMode.DoWizard();
            m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
        }

        private void ChangeToSnapshot()
        {
            m_CurrentMode.Exit();
            m_CurrentMode = new Mode_GraphSnapshot(this);
            m_CurrentMode.Redisplay();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_Snapshot));
            }
            m_CurrentMode.InitialRead();
            m_CurrentMode.DoWizard();
            m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
        }

        private void ChangeToGraphTimebase()
        {
            m_CurrentMode.Exit();
            m_CurrentMode = new Mode_GraphTimebase(this);
            m_CurrentMode.Redisplay();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_Timebase));
            }
            m_CurrentMode.InitialRead();
            m_CurrentMode.DoWizard();
            m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
        }

        private void ChangeToGraphScope()
        {
            m_CurrentMode.Exit();
            m_CurrentMode = new Mode_GraphScope(this);
            m_CurrentMode.Redisplay();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_Scope));
            }
            m_CurrentMode.InitialRead();
            m_CurrentMode.DoWizard();
            m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
        }

        /// <summary>
        /// _PictogramMode is set before the Mode_Pictogram is built. The mode then starts meters
        /// with snapshot logging instead of going through InitialRead and DoWizard.
        /// </summary>
        private void ChangeToPictogram()
        {
            m_CurrentMode.Exit();
            _PictogramMode = Mode_Pictogram.PictogramMode.Meters;
            m_CurrentMode = new Mode_Pictogram(this);
            Mode_Pictogram nd = (Mode_Pictogram)m_CurrentMode;
            m_CurrentMode.Redisplay();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Pictogram));
            }
            nd.StartMetersAndSnapShotLogging();
        }

        /// <summary>
        /// Counting uses the same class with IpCounting and starts through StartCountingMode.
        /// </summary>
        private void ChangeToCounting()
        {
            m_CurrentMode.Exit();
            _PictogramMode = Mode_Pictogram.PictogramMode.IpCounting;
            m_CurrentMode = new Mode_Pictogram(this);
            Mode_Pictogram nd = (Mode_Pictogram)m_CurrentMode;
            m_CurrentMode.Redisplay();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Counting));
            }
            nd.StartCountingMode();
        }

        /// <summary>
        /// Meters skip the wizard and instead open a suitable channel and start reading.
        /// </summary>
        private void ChangeToMeters()
        {
            m_CurrentMode.Exit();
            m_CurrentMode = new Mode_Meters(this);
            m_CurrentMode.Redisplay();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Meters));
            }
            // open up a screen where we unsure that there is a suitable channel open and can start reading data
            Mode_Meters nd = (Mode_Meters)m_CurrentMode;
            nd.InitalOpenSuitableChannelAndStart();
        }

        /// <summary>
        /// Local use first checks the interface with TestIfModeSuitable, and the mode stays as it
        /// is if the user cancels. A viewer (SSClient.Started) skips that test.
        /// </summary>
        private void ChangeToTiming()
        {
            if (SSClient.Started == false && TestIfModeSuitable() == false)
            {
                return;
            }
            m_CurrentMode.Exit();
            m_CurrentMode = new Mode_Timing(this);
            m_CurrentMode.Redisplay();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Timing));
            }
            m_CurrentMode.InitialRead();
            m_CurrentMode.DoWizard();
            m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
        }

        /// <summary>
        /// Handles a mode change requested by a sharer. Graph_DisplayOnly and Graph_Timebase both
        /// build a timebase graph, and Workroom changes nothing.
        /// </summary>
        private void SSChangeMode(SSSerialise.NewMode nNewMode)
        {
            switch (nNewMode)
            {
                case SSSerialise.NewMode.Home:
                    ChangeToHomeScreen();
                    break;
                case SSSerialise.NewMode.Meters:
                    ChangeToMeters();
                    break;
                case SSSerialise.NewMode.Timing:
                    ChangeToTiming();
                    break;
                case SSSerialise.NewMode.Graph_DisplayOnly:
                    ChangeToGraphTimebase();
                    break;
                case SSSerialise.NewMode.Graph_EasyLog:
                    ChangeToEasyLog();
                    break;
                case SSSerialise.NewMode.Graph_Timebase:
                    ChangeToGraphTimebase();
                    break;
                case SSSerialise.NewMode.Graph_Snapshot:
                    ChangeToSnapshot();
                    break;
                case SSSerialise.NewMode.Graph_Scope:
                    ChangeToGraphScope();
                    break;
                case SSSerialise.NewMode.Pictogram:
                    ChangeToPictogram();
                    break;
                case SSSerialise.NewMode.Counting:
                    ChangeToCounting();
                    break;
                case SSSerialise.NewMode.Workroom:
                    break;
            }
        }

        /// <summary>
        /// Opens and closes the interface, then runs the TimingAttached special-case test. Zero
        /// returns true. A non-zero result shows an OK/Cancel message: OK repeats the whole test
        /// and Cancel returns false.
        /// </summary>
        public bool TestIfModeSuitable()
        {
            DialogResult dlgres;
            do
            {
                m_if.Open();
                m_if.Close();
                InterfaceBase.SpecialCaseTests sct = InterfaceBase.SpecialCaseTests.TimingAttached;
                int nStopRead = m_if.GetSpecialCaseTest(sct);
                if (nStopRead != 0)
                {
                    dlgres = RTLHelp.RTLMessageBoxShow(MT.LU("TGSTART_E1B"), MT.LU("TGSTART_E1H"), MessageBoxButtons.OKCancel, MessageBoxIcon.Hand);
                    if (dlgres == DialogResult.OK)
                    {
                        continue;
                    }
                    return false;
                }
                return true;
            }
            while (true);
        }
         
        /// <summary>
        /// Builds the open options dialog. Its three buttons are wired to opening a file, the
        /// workroom without setups, and the workroom with setups. The close delegate is set before
        /// ShowDialog so the button handlers can close the dialog.
        /// </summary>
        private void ShowOpenOptionsDialog()
        {
            DlgOpenRemote = new DialogOpenAndRemote();
            DlgOpenRemote.Text = MT.LU("DLG_REM_TITLE1");
            DlgOpenRemote.button1.Text = MT.LU("DLG_REM_S1");
            DlgOpenRemote.button1.Click += new EventHandler(menuOpen_Click);
            DlgOpenRemote.button2.Text = MT.LU("DLG_REM_S2");
            DlgOpenRemote.button2.Click += new EventHandler(Setup_Click);
            DlgOpenRemote.button3.Text = MT.LU("DLG_REM_S3");
            DlgOpenRemote.button3.Click += new EventHandler(WorkSheet_Click);
            _DlgOpenRemoteClose = new CloseDlgOpenRemote(OpenAndRemoteCloseDialog);
            DlgOpenRemote.ShowDialog();
        }

        /// <summary>
        /// Builds the remote dialog with set-up-remote and retrieve buttons and the third button
        /// hidden. Remote setup is disabled for the DL_Pro_6, DL_Pro_6_IP and VisionView models.
        /// </summary>
        private void ShowRemoteOptionsDialog()
        {
            DlgOpenRemote = new DialogOpenAndRemote();
            DlgOpenRemote.Text = MT.LU("DLG_REM_TITLE2");
            DlgOpenRemote.button1.Text = MT.LU("DLG_REM_S4");
            DlgOpenRemote.button1.Click += new EventHandler(menuSetupRemote_Click);
            DlgOpenRemote.button2.Text = MT.LU("DLG_REM_S5");
            DlgOpenRemote.button2.Click += new EventHandler(menuRetrieve_Click);
            DlgOpenRemote.button3.Visible = false;

            // disable Setup button for types that don't have remote setup
            InterfaceEasySense.Model nModel = (InterfaceEasySense.Model)m_if.GetUnitType();
            if (nModel == InterfaceEasySense.Model.DL_Pro_6 || nModel == InterfaceEasySense.Model.DL_Pro_6_IP ||
                           nModel == InterfaceEasySense.Model.VisionView)
            {
                DlgOpenRemote.button1.Enabled = false;
            }
            _DlgOpenRemoteClose = new CloseDlgOpenRemote(OpenAndRemoteCloseDialog);
            DlgOpenRemote.ShowDialog();
        }

        /// <summary>
        /// Parameterless delegate used with Invoke to close DlgOpenRemote from a button handler.
        /// </summary>
        private delegate void CloseDlgOpenRemote();

        /// <summary>
        /// Closes the dialog if one has been made.
        /// </summary>
        private void OpenAndRemoteCloseDialog()
        {
            if (DlgOpenRemote != null)
                DlgOpenRemote.Close();
        }

        /// <summary>
        /// Closes the choice dialog if one is open, runs the unsaved-data check, then offers .ssl
        /// and .sid files starting in the data folder.
        /// </summary>
        public void menuOpen_Click(object sender, System.EventArgs e)
        {
            if ((DlgOpenRemote != null) && (DlgOpenRemote.Enabled == true))
            {
                Invoke(_DlgOpenRemoteClose);
            }


            if (CheckDirtyAndSave() == false)
            {
                return;
            }
            // ask user for a file
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            string strFilter = MT.LU("OPEN_S2");
            strFilter += "|*.ssl;*.sid";
            dlg.Filter = strFilter;
            dlg.FilterIndex = 1;
            dlg.Title = MT.LU("OPEN_S1");
            dlg.AddExtension = true;
            dlg.InitialDirectory = m_strSaveDataLocation;
            dlg.FileName = null;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                GeneralOpen(dlg.FileName);
                // The folder of the chosen file becomes the next starting point for data dialogs.
                m_strSaveDataLocation = Path.GetDirectoryName(dlg.FileName);
            }
        }

        /// <summary>
        /// Picks a loader by extension, compared ignoring case. .ssl and .sss go to SSLOpen, and
        /// .ssg, .ssi, .sst and .sid go to older formats. Returns false, without a message, for any
        /// other extension, and false after showing OPEN_S3 for any exception. Otherwise returns
        /// true, including when a .sid read fails and the home screen is shown.
        /// </summary>
        private bool GeneralOpen(String strFileName)
        {
            try
            {

                string extn = Path.GetExtension(strFileName);
                if ((String.Compare(extn, ".ssl", true) == 0) || (String.Compare(extn, ".sss", true) == 0))
                {
                    SSLOpen(strFileName);
                }
                // open an old SSG file
                else if (String.Compare(extn, ".ssg", true) == 0)
                {
                    // For .ssg, only the first two lines are read. The character at index 1 of the
                    // second line chooses the mode: "C" gives a snapshot graph and anything else a
                    // timebase graph. A file of fewer than two lines leaves strLine null, and
                    // Substring then throws into the catch below.
                    m_CurrentMode.Exit();

                    // Open the file to read from.
                    string strLine = null;
                    using (StreamReader sr = new StreamReader(strFileName))
                    {
                        if (sr.Peek() >= 0)
                        {
                            sr.ReadLine();
                        }
                        if (sr.Peek() >= 0)
                        {
                            strLine = sr.ReadLine();
                        }
                    }
                    string strType = strLine.Substring(1, 1);
                    if (strType == "C")
                    {
                        m_CurrentMode = new Mode_GraphSnapshot(this);
                    }
                    else
                    {
                        m_CurrentMode = new Mode_GraphTimebase(this);
                    }
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.ReadOldFile(strFileName);
                }
                // open an old SSI file
                else if (String.Compare(extn, ".ssi", true) == 0)
                {
                    m_CurrentMode.Exit();
                    m_CurrentMode = new Mode_Meters(this);
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.ReadOldFile(strFileName);
                }
                // open an old SST file
                else if (String.Compare(extn, ".sst", true) == 0)
                {
                    // .sst files are passed to PostOpen as OldSSLSetup after reading. The .ssg and
                    // .ssi branches call no PostOpen here.
                    m_CurrentMode.Exit();
                    m_CurrentMode = new Mode_Timing(this);
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.ReadOldFile(strFileName);
                    m_CurrentMode.PostOpen(ModeBase.OpenFileType.OldSSLSetup);
                }
                // open an old SID file
                else if (String.Compare(extn, ".sid", true) == 0)
                {
                    // For .sid, the mode is built before ReadSIDFile fills DS. Redisplay comes
                    // only after PostOpen, and a failed read goes back to the home screen.
                    m_CurrentMode.Exit();
                    m_CurrentMode = new Mode_GraphJustDisplay(this);
                    if (ReadSIDFile(strFileName) == true)
                    {
                        m_CurrentMode.PostOpen(ModeBase.OpenFileType.OldSSLData);
                        m_CurrentMode.Redisplay();
                    }
                    else
                    {
                        ChangeToHomeScreen();
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("OPEN_S3"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads identifier and parameter lines in file order. ProgMode builds the matching mode,
        /// so it must come before that mode's data lines. Comment lines are unescaped and joined
        /// with CRLF, SetupFile is skipped, and every other identifier goes to the current mode's
        /// LoadData. An unknown ProgMode value keeps the current mode.
        /// </summary>
        private void SSLOpen(string strFileName)
        {
            string strTitle = null;
            string strComment = (string)null;

            string strIdentifier = null;
            string[] astrParameters = null;
            using (CommaFileReader cr = new CommaFileReader(CommaFileReader.FileType.DataHarvest, strFileName))
            {
                while (cr.Peek() >= 0)
                {
                    cr.ReadStringParameters(out strIdentifier, out astrParameters, out strTitle);
                    if (strIdentifier != null)
                    {
                        if (String.Compare(strIdentifier, "ProgMode", true) == 0)
                        {
                            // Meters is the only mode that runs InitialRead before PreOpen here.
                            if (astrParameters[0] == "Meters")
                            {
                                m_CurrentMode.Exit();
                                m_CurrentMode = new Mode_Meters(this);
                                m_CurrentMode.Redisplay();
                                m_CurrentMode.InitialRead();
                                m_CurrentMode.PreOpen();
                            }
                            else if (astrParameters[0] == "Timing")
                            {
                                m_CurrentMode.Exit();
                                m_CurrentMode = new Mode_Timing(this);
                                m_CurrentMode.Redisplay();
                                m_CurrentMode.PreOpen();
                            }
                            else if (astrParameters[0] == "Graph_DisplayOnly")
                            {
                                m_CurrentMode.Exit();
                                m_CurrentMode = new Mode_GraphJustDisplay(this);
                                m_CurrentMode.Redisplay();
                                m_CurrentMode.PreOpen();
                            }
                            else if (astrParameters[0] == "Graph_EasyLog")
                            {
                                m_CurrentMode.Exit();
                                m_CurrentMode = new Mode_GraphEasyLog(this);
                                m_CurrentMode.Redisplay();
                                m_CurrentMode.PreOpen();
                            }
                            else if (astrParameters[0] == "Graph_Scope")
                            {
                                m_CurrentMode.Exit();
                                m_CurrentMode = new Mode_GraphScope(this);
                                m_CurrentMode.Redisplay();
                                m_CurrentMode.PreOpen();
                            }
                            else if (astrParameters[0] == "Graph_Snapshot")
                            {
                                m_CurrentMode.Exit();
                                m_CurrentMode = new Mode_GraphSnapshot(this);
                                m_CurrentMode.Redisplay();
                                m_CurrentMode.PreOpen();
                            }
                            else if (astrParameters[0] == "Graph_Timebase")
                            {
                                m_CurrentMode.Exit();
                                m_CurrentMode = new Mode_GraphTimebase(this);
                                m_CurrentMode.Redisplay();
                                m_CurrentMode.PreOpen();
                            }
                            else if (astrParameters[0] == "Pictogram")
                            {
                                m_CurrentMode.Exit();
                                _PictogramMode = Mode_Pictogram.PictogramMode.Meters;
                                m_CurrentMode = new Mode_Pictogram(this);
                                m_CurrentMode.Redisplay();
                                m_CurrentMode.PreOpen();
                            }
                            else if (astrParameters[0] == "Counting")
                            {
                                m_CurrentMode.Exit();
                                _PictogramMode = Mode_Pictogram.PictogramMode.IpCounting;
                                m_CurrentMode = new Mode_Pictogram(this);
                                m_CurrentMode.Redisplay();
                                m_CurrentMode.PreOpen();
                            }
                        }
                        else if (String.Compare(strIdentifier, "Comment", true) == 0)
                        {
                            // strComment starts null, and C# string concatenation treats null as
                            // empty. Comment lines "a" and "b" therefore give "a\r\nb\r\n".
                            strComment += CommaFileReader.StringConvertFromEscape(strTitle) + "\r\n";
                        }
                        else if (String.Compare(strIdentifier, "SetupFile", true) != 0)
                        {
                            m_CurrentMode.LoadData(strIdentifier, astrParameters);
                        }
                    }
                }
            }
            // The extension alone decides between setup and data: .sss is a setup and anything
            // else is data.
            ModeBase.OpenFileType oft;
            if (String.Compare(Path.GetExtension(strFileName), ".sss", true) == 0)
            {
                oft = ModeBase.OpenFileType.Setup;
            }
            else
            {
                oft = ModeBase.OpenFileType.Data;
            }

            DS.strComment = strComment;
            m_CurrentMode.PostOpen(oft);
            SetToolbarAndMenuState();
            // After PostOpen, clients are sent the new mode and the mode's full state.
            DoSSServer_TotalNewSetup();

            if (oft == ModeBase.OpenFileType.Data)
            {
                // Only data files become the open file name shown in the title.
                DS.strOpenFilename = strFileName;
                SetFormTitle();
            }
        }

        public void menuSave_Click(object sender, EventArgs e)
        {
            SaveDataFile(false);
        }

        public void menuSaveAs_Click(object sender, EventArgs e)
        {
            SaveDataFile(true);
        }

        /// <summary>
        /// Shows the save dialog when asked to or when no file name is set, then writes through
        /// SaveCommon. Cancelling the dialog returns false and leaves DS.bDirty as it was. Success
        /// clears DS.bDirty and returns true.
        /// </summary>
        private bool SaveDataFile(bool bAlwaysShowDialogue)
        {
            while (true)
            {
                if ((bAlwaysShowDialogue == true) || (DS.strOpenFilename == null))
                {
                    SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
                    string strFilter = MT.LU("SAVE_S2");
                    strFilter += "|*.SSL";
                    dlg.Filter = strFilter;
                    dlg.FilterIndex = 1;
                    dlg.Title = MT.LU("SAVE_S1");
                    dlg.AddExtension = true;
                    if (DS.strOpenFilename == null)
                    {
                        dlg.InitialDirectory = m_strSaveDataLocation;
                        dlg.FileName = null;
                    }
                    else
                    {
                        dlg.FileName = DS.strOpenFilename;
                    }
                    if (dlg.ShowDialog() != DialogResult.OK)
                    {
                        return false;
                    }
                    DS.strOpenFilename = dlg.FileName;
                    SetFormTitle();
                    m_strSaveDataLocation = Path.GetDirectoryName(dlg.FileName);
                }
                try
                {
                    SaveCommon(MT.LU("SAVE_S3"), DS.strOpenFilename, SaveFileType.DataFile);
                    break;
                }
                catch
                {
                    // A failed write loops back with the dialog forced, so the user can pick
                    // another file.
                    bAlwaysShowDialogue = true;
                }
            }
            DS.bDirty = false;
            return true;
        }

        /// <summary>
        /// Saves a setup as .sss with SetupFile=1. It first asks for a title line and uses that
        /// text as the default file name.
        /// </summary>
        public void menuWRSave_Click(object sender, EventArgs e)
        {
            string strDefaultFile;
            DialogEditString dlg = new DialogEditString(MT.LU("SAVEWR_S3"));
            dlg.strText = MT.LU("SAVEWR_S4");
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            strDefaultFile = dlg.strText;
            SaveFileDialog dlg2 = new System.Windows.Forms.SaveFileDialog();
            string strFilter = MT.LU("SAVEWR_S5");
            strFilter += "|*.SSS";
            dlg2.Filter = strFilter;
            dlg2.FilterIndex = 1;
            dlg2.Title = MT.LU("SAVEWR_S1");
            dlg2.AddExtension = true;
            dlg2.InitialDirectory = m_strSaveSetupLocation;
            dlg2.FileName = strDefaultFile;

            int nIndex;
            while (true)
            {
                // Replaces invalid file-name characters, then invalid path characters, with
                // spaces, one at a time, so "a/b:c" becomes "a b c".
                nIndex = dlg2.FileName.IndexOfAny(Path.GetInvalidFileNameChars());
                if (nIndex == -1)
                {
                    break;
                }
                char[] ca = dlg2.FileName.ToCharArray();
                ca[nIndex] = ' ';
                dlg2.FileName = new string(ca);
            }
            while (true)
            {
                nIndex = (dlg2.FileName.IndexOfAny(Path.GetInvalidPathChars()));
                if (nIndex == -1)
                {
                    break;
                }
                char[] ca = dlg2.FileName.ToCharArray();
                ca[nIndex] = ' ';
                dlg2.FileName = new string(ca);
            }
            if (dlg2.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            m_strSaveSetupLocation = Path.GetDirectoryName(dlg2.FileName);
            SaveCommon(strDefaultFile, dlg2.FileName, SaveFileType.SetupFile);
        }

        /// <summary>
        /// Decides the SetupFile flag that SaveCommon writes: 1 for SetupFile and 0 for DataFile.
        /// </summary>
        enum SaveFileType { DataFile, SetupFile };

        /// <summary>
        /// Writes a UTF-16 text file in the layout SSLOpen reads back: title line, [Common],
        /// SetupFile, ProgMode taken from DS.nProgMode, one Comment line per note line, then the
        /// mode's own data. ProgMode comes before the mode data, so reopening builds the mode
        /// before LoadData calls reach it.
        /// </summary>
        private void SaveCommon(string strTitleLine, String strFilename, SaveFileType sft)
        {
            using (StreamWriter sw = new StreamWriter(strFilename, false, Encoding.Unicode))
            {
                sw.WriteLine(strTitleLine);
                sw.WriteLine("[Common]");
                string strLine;
                if (sft == SaveFileType.SetupFile)
                {
                    strLine = "1";
                }
                else
                {
                    strLine = "0";
                }
                sw.WriteLine("SetupFile=" + strLine);
                switch (DS.nProgMode)
                {
                    case DS.ProgramModeType.Meters:
                        strLine = "Meters";
                        break;
                    case DS.ProgramModeType.Timing:
                        strLine = "Timing";
                        break;
                    case DS.ProgramModeType.Graph_DisplayOnly:
                        strLine = "Graph_DisplayOnly";
                        break;
                    case DS.ProgramModeType.Graph_EasyLog:
                        strLine = "Graph_EasyLog";
                        break;
                    case DS.ProgramModeType.Graph_Scope:
                        strLine = "Graph_Scope";
                        break;
                    case DS.ProgramModeType.Graph_Snapshot:
                        strLine = "Graph_Snapshot";
                        break;
                    case DS.ProgramModeType.Graph_Timebase:
                        strLine = "Graph_Timebase";
                        break;
                    case DS.ProgramModeType.Pictogram:
                        strLine = "Pictogram";
                        break;
                    case DS.ProgramModeType.Counting:
                        strLine = "Counting";
                        break;
                    default:
                        strLine = "program bug";
                        break;
                }
                sw.WriteLine("ProgMode=" + strLine);
                if (DS.strComment != null)
                {
                    // One Comment entry per line; SSLOpen ends each line it reads with "\r\n", so
                    // the line ends are split off whole and the last one dropped, or every save
                    // and open would add a '\r' and an empty line to the notes.
                    String[] aStr = DS.strComment.TrimEnd('\r', '\n').Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    foreach (string strItem in aStr)
                    {
                        sw.WriteLine("Comment=" + CommaFileReader.StringConvertToEscape(strItem));
                    }
                }
                m_CurrentMode.SaveData(sw);
            }
        }

        /// <summary>
        /// Page settings edited here stay on m_prndoc and are used by later previews and prints.
        /// </summary>
        public void PageSetupMode()
        {
            m_setdlg.ShowDialog();
        }

        /// <summary>
        /// Shows the print dialog with pages 1 to the printer's maximum. On OK it sets the page
        /// range (all pages or the entered range), resets the page counter to the start page and
        /// prints.
        /// </summary>
        public void PrintMode(bool bAllowPages)
        {
            m_prndlg.AllowSelection = false;
            m_prndlg.AllowSomePages = bAllowPages;
            m_prndlg.PrinterSettings.FromPage = 1;
            int nMaxPages = m_prndlg.PrinterSettings.MaximumPage;
            m_prndlg.PrinterSettings.ToPage = nMaxPages;
            if (m_prndlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                switch (m_prndlg.PrinterSettings.PrintRange)
                {
                    case PrintRange.AllPages:
                        m_nStartPage = 1;
                        m_nEndPage = nMaxPages;
                        break;
                    case PrintRange.Selection:
                        System.Windows.Forms.MessageBox.Show("program bug");
                        break;
                    case PrintRange.SomePages:
                        m_nStartPage = m_prndlg.PrinterSettings.FromPage;
                        m_nEndPage = m_prndlg.PrinterSettings.ToPage;
                        break;
                }
                m_prndoc.DocumentName = Text;
                m_nPageNumber = m_nStartPage;
                m_prndoc.PrintController = new StandardPrintController();   // Mono's preview leaves its own on the document
                m_prndoc.Print();
            }
        }

        /// <summary>
        /// A preview always covers 1 to the maximum page. The counter is reset here because
        /// m_prndoc_PrintPage advances it on every page.
        /// </summary>
        public void PrintPreviewMode()
        {
            m_prndoc.DocumentName = Text;
            m_prndlg.AllowSelection = false;
            m_prndlg.AllowSomePages = false;
            m_nStartPage = 1;
            m_nEndPage = m_prndlg.PrinterSettings.MaximumPage;
            m_nPageNumber = m_nStartPage;
            m_predlg.ShowDialog();
        }

        /// <summary>
        /// Draws one page through the mode's DoPrinting, with margins adjusted to the printable
        /// area, then advances m_nPageNumber. Reaching m_nEndPage sets HasMorePages false.
        /// </summary>
        private void m_prndoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            if (e.PageSettings.Landscape && g.VisibleClipBounds.Height > g.VisibleClipBounds.Width)
            {
                // Mono's preview hands a portrait page for a landscape one: turn the page onto it
                g.TranslateTransform(g.VisibleClipBounds.Width, 0);
                g.RotateTransform(90);
            }
            else if (g.VisibleClipBounds.IsEmpty)
            {
                // Mono's PostScript page places text in points but lines in hundredths of an
                // inch: both in points, scaled to hundredths
                g.PageUnit = GraphicsUnit.Point;
                g.ScaleTransform(0.72f, 0.72f);
            }

            Rectangle MyMargins;
            System.Drawing.RectangleF RFRG = g.VisibleClipBounds;
            // When the printable area starts at the page edge, the margin bounds are used as
            // given. Otherwise they are shifted by half the unprintable width and height. For
            // example, a page 1100 wide with 1050 visible moves the left margin 25 units left.
            if (RFRG.X <= 0)
            {
                MyMargins = e.MarginBounds;
            }
            else
            {
                Rectangle EMB = e.MarginBounds;
                MyMargins = new Rectangle(EMB.Left - (e.PageBounds.Width - (int)g.VisibleClipBounds.Width) / 2,
                                e.MarginBounds.Top - (e.PageBounds.Height - (int)g.VisibleClipBounds.Height) / 2,
                                                     e.MarginBounds.Width, e.MarginBounds.Height);
            }
            // The current page number is passed so the mode draws that page.
            m_CurrentMode.DoPrinting(g, MyMargins, e, m_nPageNumber);

            if (m_nPageNumber == m_nEndPage)
            {
                e.HasMorePages = false;
            }
            m_nPageNumber++;
        }

        /// <summary>
        /// Reads the attached sensors and shows the wizard in Remote mode, with the basic screens
        /// or, where the level allows, the advanced ones too. It keeps the chosen trigger and
        /// sampling settings, then opens the interface and sends them with SetupRemote. A read or
        /// send failure shows a message and returns.
        /// </summary>
        public void menuSetupRemote_Click(object sender, EventArgs e)
        {
            if ((DlgOpenRemote != null) && (DlgOpenRemote.Enabled == true))
            {
                Invoke(_DlgOpenRemoteClose);
            }

            // Resetting the remembered name makes the read below count as a new interface, so
            // every channel that has a sensor starts ticked.
            Wizard_InitialiseReadSensorDetails();
            if (Wizard_ReadSensorDetails() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("SETREM_S1"));
                return;
            }

            InterfaceBase.Capabilities capabilities = m_if.GetCapabilities();

            DialogGraphicalWizard.WizardScreens ws;
            InterfaceBase.BasicRTI[] abrti;
            InterfaceBase.AdvancedII[] aii;
            DialogGraphicalWizard dlg;
            if (LevelOptions.b(LevelOptions.Index.AdvancedWizard) == false)
            {
                ws = DialogGraphicalWizard.WizardScreens.InstallAndBasic;
                dlg = new DialogGraphicalWizard(ws, DialogGraphicalWizard.WizardMode.Remote, capabilities.bHasTriggerOnEnter, capabilities.bSupportsPreTrigger,
                                                capabilities.bHasTriggerOnTime, capabilities.bHasTriggerOnDigital, capabilities.nMaxNumSamples);
                m_if.GetBasicRealTimeChoices(out abrti);
                dlg.SetBasicDurationDetails(abrti);                
            }
            else
            {
                ws = DialogGraphicalWizard.WizardScreens.InstallBasicAndAdvanced;
                dlg = new DialogGraphicalWizard(ws, DialogGraphicalWizard.WizardMode.Remote, capabilities.bHasTriggerOnEnter, capabilities.bSupportsPreTrigger,
                                                capabilities.bHasTriggerOnTime, capabilities.bHasTriggerOnDigital, capabilities.nMaxNumSamples);
                m_if.GetBasicRealTimeChoices(out abrti);
                dlg.SetBasicDurationDetails(abrti);
                m_if.GetAdvancedRealTimeIntersamples(out aii);
                dlg.SetAdvancedRealTimeIntersampleDetails(aii);
            }

            // set min intersample time and other stuff
            int nTotalMS = capabilities.nMinIntersampleTimeForRealTimeInMs;
            // The minimum real-time intersample time from capabilities is in milliseconds. For
            // example, 20 becomes a 20 ms TimeSpan.
            dlg.tsMinIntersampleRealTime = new TimeSpan(0, 0, 0, 0, nTotalMS);

            dlg.Redetect += new DialogGraphicalWizard.RedetectEventHandler(Wizard_Redetect);
            dlg.RangeChange += new DialogGraphicalWizard.RangeChangeEventHandler(Wizard_RangeChange);
            Wizard_SetSensorDetailsAndState(dlg);
            dlg.nNumSamples = m_nNumSamples;
            dlg.tsIntersample = m_tsIntersample;

            dlg.fTriggerValue = m_fTriggerLevel;
            dlg.dtTriggerTime = m_dtTriggerTime;
            dlg.nTriggerOn = m_nTriggerOn;
            dlg.nTriggerComparisonAnalogue = m_nTriggerComparisonAnalogue;
            dlg.nTriggerComparisonDigital = m_nTriggerComparisonDigital;
            dlg.nTriggerAnalogueChannel = m_nTriggerAnalogueChannel;
            dlg.nTriggerDigitalChannel = m_nTriggerDigitalChannel;
            dlg.nPreTriggerPos = m_nTriggerPrePosition;
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            Wizard_GetSelectionState(dlg);
            m_fTriggerLevel = dlg.fTriggerValue;
            m_dtTriggerTime = dlg.dtTriggerTime;
            m_nTriggerOn = dlg.nTriggerOn;
            m_nTriggerComparisonAnalogue = dlg.nTriggerComparisonAnalogue;
            m_nTriggerComparisonDigital = dlg.nTriggerComparisonDigital;
            m_nTriggerAnalogueChannel = dlg.nTriggerAnalogueChannel;
            m_nTriggerDigitalChannel = dlg.nTriggerDigitalChannel;
            m_nTriggerPrePosition = dlg.nPreTriggerPos;
            m_nNumSamples = dlg.nNumSamples;
            m_tsIntersample = dlg.tsIntersample;

            // Bit i of nCollectionBits marks channel i as selected, so channels 0 and 2 give 1 | 4
            // = 5. The byte holds eight channels, matching the eight entries of m_wd.
            byte nCollectionBits = 0;
            byte nCollectionBit = 1;
            for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
            {
                if (m_wd[i].bSelected == true)
                {
                    nCollectionBits |= nCollectionBit;
                }
                nCollectionBit *= 2;
            }
            // The analogue comparison is sent only for AnalogueAbove triggers. Every other trigger
            // type sends the digital comparison.
            InterfaceBase.TriggerComparisonType tct;
            if (m_nTriggerOn == InterfaceBase.TriggerOnType.AnalogueAbove)
            {
                tct = m_nTriggerComparisonAnalogue;
            }
            else
            {
                tct = m_nTriggerComparisonDigital;
            }
            Application.DoEvents();
            if (m_if.Open() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("SETREM_S2"));
                return;
            }
            if (m_if.SetupRemote(m_nTriggerOn, m_dtTriggerTime, tct, m_nTriggerAnalogueChannel, m_fTriggerLevel, m_nTriggerDigitalChannel,
                                                         m_nTriggerPrePosition, m_tsIntersample, nCollectionBits, m_nNumSamples) == false)
            {
                m_if.Close();
                RTLHelp.RTLMessageBoxShow(MT.LU("SETREM_S2"));
                return;
            }
            m_if.Close();
            RTLHelp.RTLMessageBoxShow(MT.LU("SETREM_S3"));
        }

        /// <summary>
        /// Keeps the user's current ticks, rereads the sensors and refreshes the wizard. The read
        /// step may then tick newly attached sensors and untick removed ones.
        /// </summary>
        public void Wizard_Redetect(object sender, EventArgs e)
        {
            Wizard_GetSelectionState((DialogGraphicalWizard)sender);
            Wizard_ReadSensorDetails();
            Wizard_SetSensorDetailsAndState((DialogGraphicalWizard)sender);
        }

        /// <summary>
        /// Must be called before the first Wizard_ReadSensorDetails of a wizard session.
        /// </summary>
        public void Wizard_InitialiseReadSensorDetails()
        {
            m_strInterfaceName = "init";           // ensure a match is not found at the start
        }

        /// <summary>
        /// True when the interface name from capabilities still matches the name recorded by the
        /// last sensor read.
        /// </summary>
        public bool Wizard_IsInterfaceStillSame()
        {
            InterfaceBase.Capabilities capabilities = m_if.GetCapabilities();
            if (m_strInterfaceName != capabilities.strName)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills m_wd from the interface and returns false when sensor details could not be read. A
        /// viewer, or an interface that will not open, gets eight no-sensor entries and the name
        /// "No Comms". If the name changed since the last read, all channels are unticked and
        /// marked as previously empty. Then any channel that gained a sensor is ticked and any that
        /// lost one is unticked.
        /// </summary>
        public bool Wizard_ReadSensorDetails()
        {
            string strName = default(string), strUnits = default(string);
            float fRangeMin = default(float), fRangeMax = default(float);
            int nDps = default(int);
            InterfaceBase.SensorClass nClass = default(InterfaceBase.SensorClass);
            int nUnitPower = default(int);
            bool bNoSensor = default(bool);

            string strName2 = null;

            bool bRet = true;
            for (int i = 0; i < m_wd.Length; i++)
            {
                // Saves each channel's empty state before the read overwrites bIsNoSensor.
                m_wd[i].bPreviouslyNoSensor = m_wd[i].bIsNoSensor;
            }
            Application.DoEvents();
            // A viewer does not open a logger of its own: its channels come from the sharer.
            if (SSClient.Started || m_if.Open() == false)
            {
                DS.nNumberInterfaceSensorsPossible = 8;   // must merely be 8 or greater, just do this for all interfaces even if less
                m_if.GetNoSensorChannelInfo(out strName, out strUnits, out fRangeMin, out fRangeMax, out nDps, out nClass);
                for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
                {
                    m_wd[i].strName = strName;
                    m_wd[i].strUnits = strUnits;
                    m_wd[i].fRangeMin = fRangeMin;
                    m_wd[i].fRangeMax = fRangeMax;
                    m_wd[i].nDps = nDps;
                    m_wd[i].nSensorClass = nClass;
                    m_wd[i].bIsNoSensor = true;
                }
                strName2 = "No Comms";
                bRet = false;
            }
            else
            {
                // ask for a set of sensor configuration details   -- also throw away bNoSensor
                if (m_if.IndicateProgramMode(InterfaceBase.ProgramMode.RemoteOperations) == false)
                {
                    RTLHelp.RTLMessageBoxShow(MT.LU("SETREM_S4"));
                    bRet = false;
                }
                else
                {
                    DS.nNumberInterfaceSensorsPossible = m_if.GetCapabilities().nNumChannels;
                    for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
                    {
                        if (m_if.GetAnalogueChannelInfo(i, out strName, out strUnits, out fRangeMin, out fRangeMax, out nDps, out nClass, out nUnitPower, out bNoSensor) == false)
                        {
                            RTLHelp.RTLMessageBoxShow(MT.LU("SETREM_S4"));
                            bRet = false;
                            break;
                        }
                        m_wd[i].strName = strName;
                        m_wd[i].strUnits = strUnits;
                        m_wd[i].fRangeMin = fRangeMin;
                        m_wd[i].fRangeMax = fRangeMax;
                        m_wd[i].nDps = nDps;
                        m_wd[i].nSensorClass = nClass;
                        m_wd[i].bIsNoSensor = bNoSensor;
                    }
                    if (bRet == true)
                    {
                        for (int i = DS.nNumberInterfaceSensorsPossible; i < 8; i++)
                        {
                            m_wd[i].nSensorClass = (InterfaceBase.SensorClass)(-1);   // off end of screen
                        }
                        strName2 = m_if.GetCapabilities().strName;
                    }
                }
                m_if.IndicateProgramMode(InterfaceBase.ProgramMode.NotInUse);
                m_if.Close();
            }
            if (m_strInterfaceName != strName2)
            {
                m_strInterfaceName = strName2;
                // Marking every channel as previously empty means the loop below ticks every
                // channel that has a sensor.
                for (int i = 0; i < m_wd.Length; i++)
                {
                    m_wd[i].bPreviouslyNoSensor = true;
                    m_wd[i].bSelected = false;
                }
            }
            // OR together the previously no sensor parameter and the .bIsNoSensor
            // it could be that the user attached a new sensor to EasySense since we last scanned for sensors
            // so force Wizard to select this new sensor
            for (int i = 0; i < m_wd.Length; i++)
            {
                // Only changes in sensor presence alter a tick. A channel whose state did not
                // change keeps the user's choice.
                if ((m_wd[i].bPreviouslyNoSensor == true) && (m_wd[i].bIsNoSensor == false))
                {
                    m_wd[i].bSelected = true;
                }
                if ((m_wd[i].bPreviouslyNoSensor == false) && (m_wd[i].bIsNoSensor == true))
                {
                    m_wd[i].bSelected = false;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Passes names, units, decimal places and ticks for the first
        /// DS.nNumberInterfaceSensorsPossible entries of m_wd to the wizard.
        /// </summary>
        public void Wizard_SetSensorDetailsAndState(DialogGraphicalWizard dlg)
        {
            String[] astrName = new string[DS.nNumberInterfaceSensorsPossible];
            String[] astrUnits = new string[DS.nNumberInterfaceSensorsPossible];
            int[] anDps = new int[DS.nNumberInterfaceSensorsPossible];
            for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
            {
                astrName[i] = m_wd[i].strName;
                astrUnits[i] = m_wd[i].strUnits;
                anDps[i] = m_wd[i].nDps;
            }
            dlg.SetSensorNames(astrName, astrUnits, anDps);

            bool[] abSelected = new bool[DS.nNumberInterfaceSensorsPossible];
            for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
            {
                abSelected[i] = m_wd[i].bSelected;
            }
            dlg.SetSelectedState(abSelected);
        }

        /// <summary>
        /// e.nP0 is the channel. Opens the interface and asks whether that sensor is configurable.
        /// If it is, shows the range dialog, closes the interface and redetects so the wizard shows
        /// the new range. The final Close runs on every path after a successful open.
        /// </summary>
        public void Wizard_RangeChange(object sender, EventArgsGeneralUse e)
        {
            int nChannel = e.nP0;

            // has to re-open port, can't expect that InterfaceBase level XXX_wizard class properties to be correct
            if (m_if.Open() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("SCONF_S1"));
                return;
            }
            bool bConfigurable;
            if (m_if.SensorIsConfigurable(nChannel, out bConfigurable) == false)
            {
                RTLHelp.RTLMessageBoxShow("Communications error");
            }
            else
            {
                if (bConfigurable == true)
                {
                    DialogSetRange dsr = new DialogSetRange(m_if, nChannel);
                    dsr.ShowDialog();
                    m_if.Close();
                    Wizard_Redetect(sender, e);
                }
            }
            m_if.Close();
        }

        /// <summary>
        /// Copies the wizard's ticks back into m_wd for the first
        /// DS.nNumberInterfaceSensorsPossible channels.
        /// </summary>
        public void Wizard_GetSelectionState(DialogGraphicalWizard dlg)
        {
            bool[] aBool = new bool[DS.nNumberInterfaceSensorsPossible];
            dlg.GetSelectedState(ref aBool);
            for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
            {
                m_wd[i].bSelected = aBool[i];
            }
        }

        // DL Pro only
        public void menuRetrieve_Click(object sender, EventArgs e)
        {
            // Retrieval runs Open, IndicateProgramMode RemoteOperations and RetrieveDataSet_Open
            // in turn, and each failure releases what was set up before it. The stored data type
            // then picks the mode that reads the data. NoData closes the interface, opens the
            // interface's temporary file as an ordinary file, and returns.
            if ((DlgOpenRemote != null) && (DlgOpenRemote.Enabled == true))
            {
                Invoke(_DlgOpenRemoteClose);
            }
            if (m_if.Open() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("REMRET_S1"));
                return;
            }

            if (m_if.IndicateProgramMode(InterfaceBase.ProgramMode.RemoteOperations) == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("REMRET_S1"));
                m_if.Close();
                return;
            }

            // see what type of data is stored in logger
            InterfaceBase.RetrieveDataType nDataType = default(InterfaceBase.RetrieveDataType);
            if (m_if.RetrieveDataSet_Open(out nDataType) == false)
            {
                // retrieval data type code in serial/USB client will write the error to the screen
                m_if.IndicateProgramMode(InterfaceBase.ProgramMode.NotInUse);
                m_if.Close();
                return;
            }

            if (nDataType == InterfaceBase.RetrieveDataType.NoData)
            {
                m_if.Close();
                string strItem = m_if.GetTempFile();
                GeneralOpen(strItem);
                return;
            }
            else if ((nDataType == InterfaceBase.RetrieveDataType.Real_Time_Timebase) || (nDataType == InterfaceBase.RetrieveDataType.Trigger_Timebase))
            {
                // Both timebase kinds of stored data are shown in a display-only graph.
                m_CurrentMode.Exit();
                m_CurrentMode = new Mode_GraphJustDisplay(this);
                m_CurrentMode.Redisplay();
                if (m_CurrentMode.RetrieveData(nDataType) == false)
                {
                    // no need to close anything, in RetrieveDataSet_Open() read all data out from logger
                }
            }
            else if (nDataType == InterfaceBase.RetrieveDataType.Timing)
            {
                m_CurrentMode.Exit();
                m_CurrentMode = new Mode_Timing(this);
                m_CurrentMode.Redisplay();
                if (m_CurrentMode.RetrieveData(nDataType) == false)
                {
                    // no need to close anything, in RetrieveDataSet_Open() read all data out from logger
                }
            }
            else if (nDataType == InterfaceBase.RetrieveDataType.Pictogram)
            {
                m_CurrentMode.Exit();
                m_CurrentMode = new Mode_Pictogram(this);
                m_CurrentMode.Redisplay();
                if (m_CurrentMode.RetrieveData(nDataType) == false)
                {
                    // no need to close anything, in RetrieveDataSet_Open() read all data out from logger
                }
            }
            else if (nDataType == InterfaceBase.RetrieveDataType.Counting)
            {
                m_CurrentMode.Exit();
                m_CurrentMode = new Mode_Pictogram(this);
                m_CurrentMode.Redisplay();
                if (m_CurrentMode.RetrieveData(InterfaceBase.RetrieveDataType.Counting) == false)
                {
                    // no need to close anything, in RetrieveDataSet_Open() read all data out from logger
                }
            }
            else
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("REMRET_S2"));
                // nothing to do, normal exit
            }
            // must always close down dataset so CpcMainFrame.Data_On_Terminal_Form is updated
            m_if.RetrieveDataSet_Close();

            m_if.IndicateProgramMode(InterfaceBase.ProgramMode.NotInUse);
            m_if.Close();

            // The new mode is told it holds retrieved data, and sharing clients get the whole new
            // setup.
            m_CurrentMode.PostOpen(ModeBase.OpenFileType.Retrieve);

            DoSSServer_TotalNewSetup();
        }

        /// <summary>
        /// Edits the notes text in DS.strComment. On OK the toolbar is refreshed, because the two
        /// notes buttons swap depending on whether notes exist.
        /// </summary>
        public void menuComment_Click(object sender, EventArgs e)
        {
            DialogComment dlg = new DialogComment(MT.LU("NOTES_S1"));
            dlg.Comment = DS.strComment;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                DS.strComment = dlg.Comment;
                SetToolbarAndMenuState();
            }
        }

        private void Setup_Click(Object sender, EventArgs e)    // manualy is soo complicated that just have to have EventArgs
        {
            WorkroomOpen(false);
        }

        private void WorkSheet_Click(Object sender, EventArgs e)
        {
            WorkroomOpen(true);
        }

        /// <summary>
        /// Closes any open choice dialog, exits the mode, clears the worksheet state and shows a
        /// Mode_Workroom. bIncludeSetups is passed through unchanged.
        /// </summary>
        private void WorkroomOpen(bool bIncludeSetups)
        {
            if ((DlgOpenRemote != null) && (DlgOpenRemote.Enabled == true))
            {
                Invoke(_DlgOpenRemoteClose);
            }
            m_CurrentMode.Exit();
            m_WorksheetState = WorksheetState.NoWorksheet;
            m_CurrentMode = new Mode_Workroom(this, bIncludeSetups);
            m_CurrentMode.Redisplay();
        }

        /// <summary>
        /// The filter index chosen in the dialog decides the format: 1 writes SID, and anything
        /// else, including the default 2, writes CSV.
        /// </summary>
        public void menuExportSID_CSV_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            string strFilter = MT.LU("EXPSIDCSV_S2");   // Export Data File
            strFilter += "|*.SID";
            strFilter += "|" + MT.LU("EXPSIDCSV_S3");    // Text File
            strFilter += "|*.CSV";
            dlg.Filter = strFilter;
            dlg.FilterIndex = 2;
            dlg.Title = MT.LU("EXPSIDCSV_S1");    // Export as Text
            dlg.AddExtension = true;
            dlg.InitialDirectory = m_strSaveDataLocation;
            dlg.FileName = null;
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            if (dlg.FilterIndex == 1)
            {
                ExportSID(dlg.FileName);
            }
            else
            {
                ExportCSV(dlg.FileName);
            }
        }

        /// <summary>
        /// Writes %% header lines, then one comma-separated line per row. When the data mode is not
        /// Discrete, field 1 is time in seconds and channel i is field i + 2. Otherwise channel i
        /// is field i + 1.
        /// </summary>
        private void ExportSID(string strFilename)
        {
            using (StreamWriter sw = new StreamWriter(strFilename))
            {
                sw.WriteLine("%%identifier,SID");
                // C# reason for VisualBasic array traversal
                int nNumChannels = DS.NumChannels;
                int nMaxRows = DS.GetMaxChannelSize();
                // nSkew counts the extra time column: 1 unless the data mode is Discrete.
                int nSkew = 0;
                if (DS.nDataMode != DS.DataModeType.Discrete)
                {
                    nSkew = 1;
                }
                sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%datasize,{0},{1}", nMaxRows, nNumChannels + nSkew));
                sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%filedescription,Data Captured using Northwind Instruments EasySense Software"));

                if (nMaxRows != 0)
                {
                    double dMin;
                    double dMax;
                    if (DS.nDataMode != DS.DataModeType.Discrete)
                    {
                        sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%fieldname,{0},{1}", 1, "Time"));
                        sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%fieldunits,{0},{1}", 1, "Seconds"));
                        if (DS.nDataMode == DS.DataModeType.Continuous)
                        {
                            dMin = 0;
                            // Continuous data has evenly spaced samples. A 0.5 s interval and 101
                            // rows give a maximum time of 0.5 x 100 = 50 s.
                            dMax = DS.tsInterval.TotalSeconds * (nMaxRows - 1);
                        }
                        else
                        {
                            dMin = DS.atsTimeStamps[0].TotalSeconds;
                            dMax = DS.atsTimeStamps[nMaxRows - 1].TotalSeconds;
                        }
                        sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%maxmin,{0},{1},{2}", 1, dMax, dMin));
                        sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%fielddescription,{0},{1}", 1, "Time from start"));
                    }
                    for (int i = 0; i < nNumChannels; i++)
                    {
                        sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%fieldname,{0},{1}", i + 1 + nSkew, DS.GetChannelName(i)));
                        sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%fieldunits,{0},{1}", i + 1 + nSkew, DS.GetChannelUnit(i)));
                        sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%maxmin,{0},{1},{2}", i + 1 + nSkew, DS.GetChannelMax(i), DS.GetChannelMin(i)));
                    }
                    // Start time and date are written as HHMMSS and YYMMDD, so 14:03:09 gives
                    // 140309 and the year keeps only its last two digits. ReadSIDFile reads these
                    // fields back.
                    sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%starttime,{0:D2}{1:D2}{2:D2}", DS.dtStartTime.Hour, DS.dtStartTime.Minute, DS.dtStartTime.Second));
                    sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "%%startdate,{0:D2}{1:D2}{2:D2}", DS.dtStartTime.Year % 100, DS.dtStartTime.Month, DS.dtStartTime.Day));

                    StringBuilder sb = new StringBuilder();

                    // Row counts per channel are cached because a channel can hold fewer rows than
                    // nMaxRows. Cells past a channel's end, and NaN cells, are left empty.
                    int[] anDataSize = new int[nNumChannels];
                    for (int k = 0; k < nNumChannels; ++k)
                    {
                        ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[k];
                        anDataSize[k] = ci.nDataSize;
                    }

                    for (int j = 0; j < nMaxRows; j++)
                    {
                        sb.Length = 0;
                        if (DS.nDataMode != DS.DataModeType.Discrete)
                        {
                            if (DS.nDataMode == DS.DataModeType.Continuous)
                            {
                                sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", ((double)(j) * DS.tsInterval.TotalSeconds));
                            }
                            else
                            {
                                sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", DS.atsTimeStamps[j].TotalSeconds);
                            }
                        }
                        for (int i = 0; i < nNumChannels; i++)
                        {
                            if (j < anDataSize[i])
                            {
                                float f = DS.GetChannelData(i, j);
                                if (float.IsNaN(f) == false)
                                {
                                    sb.Append(DS.fToS(f, DS.GetChannelDecimals(i)));
                                }
                            }
                            // No comma follows the last channel.
                            if (i != nNumChannels - 1)
                            {
                                sb.Append(",");
                            }
                        }
                        sw.WriteLine(sb.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Writes a names line, a units line and a blank line, then one line per row: time (unless
        /// Discrete), each channel, and the row's comment last. For a Continuous channel Temp in C,
        /// the header lines are "&lt;MISC_S5 text&gt;,Temp,&lt;MISC_S1 text&gt;" and "s,C,".
        /// </summary>
        private void ExportCSV(string strFilename)
        {
            using (StreamWriter sw = new StreamWriter(strFilename))
            {
                // C# reason for VisualBasic array traversal
                int nNumChannels = DS.NumChannels;
                int nMaxRows = DS.GetMaxChannelSize();

                string line1 = "";
                string line2 = "";
                if (DS.nDataMode != DS.DataModeType.Discrete)
                {
                    line1 += MT.LU("MISC_S5");   // Times
                    line2 += "s";
                }
                for (int i = 0; i < DS.NumChannels; i++)
                {
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[i];
                    if (!String.IsNullOrEmpty(line1))
                    {
                        line1 += ",";
                        line2 += ",";
                    }
                    line1 += ci.strName;
                    line2 += ci.strUnits;
                }
                if (!String.IsNullOrEmpty(line1))
                {
                    line1 += ",";
                    line2 += ",";
                }
                line1 += MT.LU("MISC_S1");  // "Comment";
                line2 = line2 ?? "";

                sw.WriteLine(line1);
                sw.WriteLine(line2);
                sw.WriteLine();

                StringBuilder sb = new StringBuilder();

                int[] anDataSize = new int[nNumChannels];
                for (int k = 0; k < nNumChannels; ++k)
                {
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[k];
                    anDataSize[k] = ci.nDataSize;
                }

                for (int j = 0; j < nMaxRows; j++)
                {
                    sb.Length = 0;
                    if (DS.nDataMode != DS.DataModeType.Discrete)
                    {
                        if (DS.nDataMode == DS.DataModeType.Continuous)
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", ((double)(j) * DS.tsInterval.TotalSeconds));
                        }
                        else
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", DS.atsTimeStamps[j].TotalSeconds);
                        }
                    }
                    for (int i = 0; i < nNumChannels; i++)
                    {
                        if (j < anDataSize[i])
                        {
                            float f = DS.GetChannelData(i, j);
                            if (float.IsNaN(f) == false)
                            {
                                sb.Append(DS.fToS(f, DS.GetChannelDecimals(i)));
                            }
                        }
                        // Unlike the SID export, every channel cell here is followed by a comma,
                        // so the comment column always lines up.
                        sb.Append(",");
                    }
                    // DS.astrComments needs an entry for every row up to nMaxRows.
                    sb.Append(DS.astrComments[j]);
                    sw.WriteLine(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Parses a SID file into DS as timestamp data. It returns false only when a data row comes
        /// before %%datasize. Header lines may come in any order before the first data row. Column
        /// 0 is time and columns 1 onwards become DS channels 0 onwards, so a file with N fields
        /// gives N - 1 channels.
        /// </summary>
        private bool ReadSIDFile(string strFileName)
        {
            int nDataNum = -1;
            int nChannelNum = -1;
            bool bFirstRead = false;
            string[] astrName = null;
            string[] astrUnit = null;
            float[] afMax = null;
            float[] afMin = null;
            int[] anResolution = null;
            string strTime = null;
            string strDate = null;
            int nDataRowCounter = 0;
            long dDenominator = 10000000;    // to convert ticks for 1 second into 1 second
            bool bRet = true;      // true means open SID file succeeded
            string strIdentifier = null;
            string strTitle = null;
            string[] astrParameters = null;
            using (CommaFileReader cr = new CommaFileReader(CommaFileReader.FileType.DataExport, strFileName))
            {
                while (cr.Peek() >= 0)
                {
                    cr.ReadStringParameters(out strIdentifier, out astrParameters, out strTitle);
                    // Blank lines are skipped.
                    if ((astrParameters[0] == null) || (astrParameters[0] == "")) continue;
                    if (String.Compare(astrParameters[0], "%%datasize", true) == 0)
                    {
                        // All per-field arrays are sized from the field count and start as empty
                        // text, NaN or -1, so later steps can tell which fields had no header
                        // line.
                        nDataNum = Int32.Parse(astrParameters[1], CultureInfo.InvariantCulture);
                        nChannelNum = Int32.Parse(astrParameters[2], CultureInfo.InvariantCulture);
                        astrName = new string[nChannelNum];
                        astrUnit = new string[nChannelNum];
                        afMax = new float[nChannelNum];
                        afMin = new float[nChannelNum];
                        anResolution = new int[nChannelNum];
                        for (int i = 0; i < nChannelNum; i++)
                        {
                            astrName[i] = "";
                            astrUnit[i] = "";
                            afMax[i] = float.NaN;
                            afMin[i] = float.NaN;
                            anResolution[i] = -1;
                        }
                    }
                    else if ((String.Compare(astrParameters[0], "%%fielddescription", true) == 0) || (String.Compare(astrParameters[0], "%%field description", true) == 0))
                    {
                    }
                    else if (String.Compare(astrParameters[0], "%%fieldname", true) == 0)
                    {
                        // Field numbers in the file are 1-based. Only the upper bound of the index
                        // is checked.
                        int nIndex = Int32.Parse(astrParameters[1], CultureInfo.InvariantCulture) - 1;
                        if (nIndex < astrName.Length)
                        {
                            astrName[nIndex] = astrParameters[2];
                        }
                    }
                    else if (String.Compare(astrParameters[0], "%%fieldunits", true) == 0)
                    {
                        int nIndex = Int32.Parse(astrParameters[1], CultureInfo.InvariantCulture) - 1;
                        if (nIndex < astrUnit.Length)
                        {
                            astrUnit[nIndex] = astrParameters[2];
                        }
                    }
                    else if (String.Compare(astrParameters[0], "%%maxmin", true) == 0)
                    {
                        int nIndex = Int32.Parse(astrParameters[1], CultureInfo.InvariantCulture) - 1;
                        if (nIndex < afMax.Length)
                        {
                            afMax[nIndex] = Single.Parse(astrParameters[2], CultureInfo.InvariantCulture);
                            afMin[nIndex] = Single.Parse(astrParameters[3], CultureInfo.InvariantCulture);
                        }
                    }
                    else if (String.Compare(astrParameters[0], "%%EE_sensordps", true) == 0)
                    {
                        int nIndex = Int32.Parse(astrParameters[1], CultureInfo.InvariantCulture) - 1;
                        if (nIndex < anResolution.Length)
                        {
                            anResolution[nIndex] = Int32.Parse(astrParameters[2], CultureInfo.InvariantCulture);
                        }
                    }
                    else if (String.Compare(astrParameters[0], "%%starttime", true) == 0)
                    {
                        strTime = astrParameters[1];
                    }
                    else if (String.Compare(astrParameters[0], "%%startdate", true) == 0)
                    {
                        strDate = astrParameters[1];
                    }
                    else if (String.Compare(astrParameters[0], "%%EE_program", true) == 0)
                    {
                        if (String.Compare(astrParameters[1], "timer", true) == 0)
                        {
                        }
                    }
                    else if (astrParameters[0].StartsWith("%%") == false)   // now can guarantee must start with [0] == "number"
                    {
                        // The first data row sets up DS: row count, channels, decimal places,
                        // ranges and start time.
                        if (bFirstRead == false)
                        {
                            bFirstRead = true;
                            if ((nDataNum == -1) || (nChannelNum == -1))
                            {
                                bRet = false;
                                break;
                            }
                            DS.NewData(DS.DataModeType.Timestamp, nDataNum);
                            for (int i = 0; i < nChannelNum; i++)
                            {
                                // Without a %%EE_sensordps entry, decimal places are counted from
                                // this first row's text. "12.345" has its point at index 2 of 6
                                // characters, giving 6 - 2 - 1 = 3. Text without a point gives 0.
                                if (anResolution[i] == -1)
                                {
                                    anResolution[i] = astrParameters[i].IndexOf('.');
                                    if (anResolution[i] == -1)
                                    {
                                        anResolution[i] = 0;
                                    }
                                    else
                                    {
                                        anResolution[i] = (astrParameters[i].Length - anResolution[i]) - 1;
                                    }
                                }
                                else
                                {
                                    anResolution[i] = 3;
                                }
                            }
                            // Fields without a %%maxmin line get a range of 0 to 100.
                            for (int i = 0; i < nChannelNum; i++)
                            {
                                if (float.IsNaN(afMax[i]) == true)
                                {
                                    afMax[i] = 100;
                                }
                                if (float.IsNaN(afMin[i]) == true)
                                {
                                    afMin[i] = 0;
                                }
                            }
                            for (int i = 1; i < nChannelNum; i++)
                            {
                                DS.AppendChannel(astrName[i], astrUnit[i], afMin[i], afMax[i], anResolution[i], (InterfaceBase.SensorClass)(-1));

                            }
                            // Unless both start lines were read, the start time is now, truncated
                            // to whole seconds. Dividing the ticks by 10,000,000 ticks per second
                            // and multiplying back drops the fraction.
                            if ((strDate == null) || (strTime == null))
                            {
                                DS.dtStartTime = new DateTime(DateTime.Now.Ticks / 10000000 * 10000000);   // approx rounds down, but must work if try to round up to next second
                            }
                            else
                            {
                                // Two-digit years map to 1971 to 2070. So "23" gives 2023, and
                                // "85" gives 2085, which becomes 1985.
                                int nYY = 2000 + Int32.Parse(strDate.Substring(0, 2), CultureInfo.InvariantCulture);
                                if (nYY > 2070)
                                {
                                    nYY -= 100;
                                }
                                int nMM = Int32.Parse(strDate.Substring(2, 2), CultureInfo.InvariantCulture);
                                int nDD = Int32.Parse(strDate.Substring(4, 2), CultureInfo.InvariantCulture);

                                int nHH = Int32.Parse(strTime.Substring(0, 2), CultureInfo.InvariantCulture);
                                int nMS = Int32.Parse(strTime.Substring(2, 2), CultureInfo.InvariantCulture);
                                int nSS = Int32.Parse(strTime.Substring(4, 2), CultureInfo.InvariantCulture);
                                DS.dtStartTime = new DateTime(nYY, nMM, nDD, nHH, nMS, nSS);
                            }
                            // A time column in microseconds uses 10 ticks per unit, because a tick
                            // is 100 ns. Otherwise the time stays at 10,000,000 ticks per second.
                            if ((String.Compare(astrUnit[0], "seconds", true) != 0) && (String.Compare(astrUnit[0], "microseconds", true) == 0))
                            {
                                dDenominator = 10;
                            }

                            DS.nMaxDisplayReading = nDataNum - 1;
                            // The time field's %%maxmin maximum sets the longest display time. For
                            // example, 10 seconds gives 100,000,000 ticks.
                            DS.tsMaxDisplayTime = new TimeSpan((long)(afMax[0] * dDenominator));
                            DS.ResetTimeFormat();
                            nDataRowCounter = 0;
                        }
                        // Rows beyond %%datasize are ignored. Empty cells are stored as NaN, and a
                        // channel's nDataSize becomes one past its last non-empty row.
                        if (nDataRowCounter < nDataNum)
                        {
                            DS.atsTimeStamps[nDataRowCounter] = new TimeSpan((long)(Single.Parse(astrParameters[0], CultureInfo.InvariantCulture) * dDenominator));
                            for (int i = 1; i < nChannelNum; i++)
                            {
                                float f = float.NaN;
                                if (astrParameters[i] != "")
                                {
                                    f = Single.Parse(astrParameters[i], CultureInfo.InvariantCulture);
                                }
                                ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[i - 1];
                                ci.fData[nDataRowCounter] = f;
                                if (float.IsNaN(f) == false)
                                {
                                    ci.nDataSize = nDataRowCounter + 1;
                                }
                                DS.alChannelInfo[i - 1] = ci;
                            }
                            nDataRowCounter++;
                        }
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// After the dialog closes, waits, repaints and pumps messages so the graph area is redrawn
        /// without the dialog. Win32.SaveGraphArea then copies that area to the chosen file.
        /// </summary>
        public void menuExportBmp_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            string strFilter = MT.LU("EXP_S2");
            strFilter += "|*.bmp";
            dlg.Filter = strFilter;
            dlg.FilterIndex = 1;
            dlg.Title = MT.LU("EXP_S1");
            dlg.AddExtension = true;
            dlg.InitialDirectory = m_strSaveDataLocation;
            dlg.FileName = null;
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            Thread.Sleep(300);
            Refresh();
            Application.DoEvents();     // the repaints the closed dialog left (queued on Mono)
            Rectangle go = m_CurrentMode.GetGraphArea();
            Win32.SaveGraphArea(dlg.FileName, go);
            m_strSaveDataLocation = Path.GetDirectoryName(dlg.FileName);
        }

        /// <summary>
        /// Casts the current mode to Mode_Meters, so it is for use while meters are showing. When
        /// data exists, the meter state is pushed and the mode switches to a display-only graph
        /// that reads the meter data. Clients then get the new mode, the setup and the data.
        /// </summary>
        public void menuTransferToGraph_Click(object sender, EventArgs e)
        {
            Mode_Meters mm = (Mode_Meters)m_CurrentMode;
            if (mm.ME_CheckAnyDataExists() == false)
            {
                return;
            }
            mm.ME_CheckOverridesBeforeCopy();

            mm.PushCurrentState();
            m_CurrentMode.Exit();
            m_CurrentMode = new Mode_GraphJustDisplay(this);
            m_CurrentMode.Redisplay();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_DisplayOnly));
            }
            Mode_GraphJustDisplay hh = (Mode_GraphJustDisplay)m_CurrentMode;
            hh.ReadMetersData();
            m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
            hh.SSGraphModeSendNewData(SSServer.ToClients.All);
        }

        /// <summary>
        /// Returns from the transfer graph to meters after the unsaved-data check. It restores the
        /// state pushed by menuTransferToGraph_Click with PopCurrentState, after InitialRead.
        /// </summary>
        public void GoBackToMeters()
        {
            if (CheckDirtyAndSave() == false)
            {
                return;
            }
            m_CurrentMode.Exit();
            m_CurrentMode.Exit();
            m_CurrentMode = new Mode_Meters(this);
            m_CurrentMode.Redisplay();
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Meters));
            }
            m_CurrentMode.InitialRead();
            Mode_Meters mm = (Mode_Meters)m_CurrentMode;
            mm.PopCurrentState();
            m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
        }

        /// <summary>
        /// Closing goes through OnClosing, so the running and unsaved-data checks apply.
        /// </summary>
        public void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Copies the form's client area onto a bitmap of the same size with BitBlt between the two
        /// device contexts, and puts the bitmap on the clipboard. Both device contexts are released
        /// before the clipboard call.
        /// </summary>
        public void menuCopyWindow_Click(object sender, EventArgs e)
        {
            const int SRCCOPY = 0x00CC0020;
            Graphics g = CreateGraphics();
            Bitmap b = new Bitmap(ClientRectangle.Width, ClientRectangle.Height, g);
            Graphics b2 = Graphics.FromImage(b);
            IntPtr h1 = g.GetHdc();
            IntPtr h2 = b2.GetHdc();
            Win32.BitBlt(h2, 0, 0, ClientRectangle.Width, ClientRectangle.Height, h1, 0, 0, SRCCOPY);
            g.ReleaseHdc(h1);
            b2.ReleaseHdc(h2);
            Clipboard.SetDataObject(b);
        }

        /// <summary>
        /// Lets the user pick another interface. The unsaved-data check runs only in live graph and
        /// meter modes. Each pass forces the selection dialog, and Cancel on the first pass leaves
        /// m_if unchanged. A local interface reuses or creates the proxy, clears its logger list
        /// and starts it if it is not running. A non-local one stops any proxy and must pass a test
        /// open, or the dialog shows again.
        /// </summary>
        public void menuSelInt_Click(object sender, EventArgs e)
        {
            if ((m_CurrentMode.GetType() == typeof(Mode_GraphEasyLog)) || (m_CurrentMode.GetType() == typeof(Mode_GraphScope)) ||
                (m_CurrentMode.GetType() == typeof(Mode_GraphSnapshot)) || (m_CurrentMode.GetType() == typeof(Mode_GraphTimebase))
                || (m_CurrentMode.GetType() == typeof(Mode_Meters)))
            {
                if (CheckDirtyAndSave() == false)
                {
                    return;
                }
            }
            bool bIsLocal = false;
            bool bIsEmpty = false;
            string strLocalPort = null;
            while (true)
            {
                DialogResult dlgres = m_ih.SelectInterface(InterfaceHandler.ShowDialogue.Yes_ForceShow);
                if (dlgres != DialogResult.OK)
                {
                    return;  // break if they press cancel
                }
                Application.DoEvents();
                m_if = m_ih.NewInterface();
                m_if.GetLocalConnectState(out bIsLocal, out bIsEmpty, out strLocalPort);
                if (bIsLocal == true)
                {
                    // get the proxy server running
                    if (_Proxy == null)
                    {
                        _Proxy = new ProxyServer();
                    }
                    _Proxy.ClearLoggerList();

                    if (_Proxy.ServiceRunning == true)
                    {
                        break;
                    }
                    else
                    {
                        _Proxy.StartService();
                        break;
                    }
                }
                else
                {
                    if (_Proxy != null)
                    {
                        _Proxy.StopService();
                    }
                    bool b = m_if.OpenInitial();
                    m_if.Close();
                    if (b == true)
                    {
                        break;
                    }
                }
            }
            // After the switch, the sharing button, the home mode's capabilities and any live mode
            // are refreshed as in menuConnect_Click.
            SSButton.SetState(m_if);
            if (m_CurrentMode.GetType() == typeof(Mode_NoData))
            {
                InterfaceBase.Capabilities capabilities = m_if.GetCapabilities();
                ((Mode_NoData)m_CurrentMode).SetCapabilities(capabilities.bSupportsRemote, capabilities.bDoesLogging);
            }
            if ((m_CurrentMode.GetType() == typeof(Mode_GraphEasyLog)) || (m_CurrentMode.GetType() == typeof(Mode_GraphScope)) ||
                (m_CurrentMode.GetType() == typeof(Mode_GraphSnapshot)) || (m_CurrentMode.GetType() == typeof(Mode_GraphTimebase)) ||
                (m_CurrentMode.GetType() == typeof(Mode_Meters)))
            {
                m_WorksheetState = WorksheetState.NoWorksheet;
                m_Worksheet.ClearWorksheet();
                m_CurrentMode.Exit();
                if (m_CurrentMode.GetType() == typeof(Mode_GraphEasyLog))
                {
                    m_CurrentMode = new Mode_GraphEasyLog(this);
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.DoWizard();
                    m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
                }
                else if (m_CurrentMode.GetType() == typeof(Mode_GraphSnapshot))
                {
                    m_CurrentMode = new Mode_GraphSnapshot(this);
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.DoWizard();
                    m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
                }
                else if (m_CurrentMode.GetType() == typeof(Mode_GraphTimebase))
                {
                    m_CurrentMode = new Mode_GraphTimebase(this);
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.DoWizard();
                    m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
                }
                else if (m_CurrentMode.GetType() == typeof(Mode_GraphScope))
                {
                    m_CurrentMode = new Mode_GraphScope(this);
                    m_CurrentMode.Redisplay();
                    m_CurrentMode.InitialRead();
                    m_CurrentMode.DoWizard();
                    m_CurrentMode.SSServer_SendNewSetup(SSServer.ToClients.All);
                }
                else if (m_CurrentMode.GetType() == typeof(Mode_Meters))
                {
                    m_CurrentMode = new Mode_Meters(this);
                    m_CurrentMode.Redisplay();
                    // if meters then we have to open up a suitable channel.
                    // A fat lot of eatly good that will do - have to stop and redetect and open up a good selection
                    // in 'InitalOpenSuitableChannelAndStart'
                    Mode_Meters mm = (Mode_Meters)m_CurrentMode;
                    mm.InitalOpenSuitableChannelAndStart();
                }
            }
        }

        /// <summary>
        /// A test open checks that the interface answers before the sensor-configuration capability
        /// is checked. The dialog is given the interface itself.
        /// </summary>
        public void menuSensConf_Click(object sender, EventArgs e)
        {
            if (m_if.Open() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("SCONF_S1"));
                return;
            }
            m_if.Close();
            if (m_if.GetCapabilities().bSupportsSensorConfig == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("SCONF_S2"));
                return;
            }
            DialogSensorConfig dsc = new DialogSensorConfig(m_if);
            dsc.ShowDialog();
        }

        /// <summary>
        /// HelpType is matched in upper case. PDF and CHM files are taken relative to the program
        /// folder, after dropping a leading separator, and must exist. WEB passes HelpFile to
        /// Process.Start unchanged. Any other type shows HELP_S2.
        /// </summary>
        public void menuShowHelp_Click(object sender, EventArgs e)
        {
            string strHelpType = ApplicationConfigStrings.Get("HelpType");
            if (strHelpType == null) strHelpType = "";
            strHelpType = strHelpType.ToUpper();
            string strHelpFile = ApplicationConfigStrings.Get("HelpFile");
            switch (strHelpType)
            {
                case "PDF":
                    if (Path.IsPathRooted(strHelpFile) == true)
                    {
                        strHelpFile = strHelpFile.Substring(1);
                    }
                    strHelpFile = Path.Combine(Program.m_strAppStartupPath, strHelpFile);
                    if (File.Exists(strHelpFile) == false)
                    {
                        RTLHelp.RTLMessageBoxShow(MT.LU("HELP_S1"));
                        break;
                    }
                    System.Diagnostics.Process.Start(strHelpFile);
                    break;
                case "WEB":
                    System.Diagnostics.Process.Start(strHelpFile);
                    break;
                case "CHM":
                    if (Path.IsPathRooted(strHelpFile) == true)
                    {
                        strHelpFile = strHelpFile.Substring(1);
                    }
                    strHelpFile = Path.Combine(Program.m_strAppStartupPath, strHelpFile);
                    if (File.Exists(strHelpFile) == false)
                    {
                        RTLHelp.RTLMessageBoxShow(MT.LU("HELP_S1"));
                        break;
                    }
                    Help.ShowHelp(this, strHelpFile);
                    break;
                default:
                    RTLHelp.RTLMessageBoxShow(MT.LU("HELP_S2"));
                    break;
            }
        }


        public void menuAbout_Click(object sender, EventArgs e)
        {
            DialogAbout dlg = new DialogAbout();
            dlg.ShowDialog();
        }

        /// <summary>
        ///  return true if dirty flag got reset
        /// </summary>
        /// <returns></returns>
        public bool CheckDirtyAndSave()
        {
            // Nothing unsaved returns true at once. No discards the changes, clearing DS.bDirty
            // and resetting the open name to the default. Cancel returns false. Yes sets
            // m_bSaveSetupData on listed modes that are Mode_GraphBase objects, then returns the
            // result of a save through the dialog.
            if (DS.bDirty == false)
            {
                return true;
            }

            DialogResult dlgres = RTLHelp.RTLMessageBoxShow(MT.LU("DIRTY_E1B"), MT.LU("DIRTY_E1H"), MessageBoxButtons.YesNoCancel);
            Application.DoEvents();
            if (dlgres == DialogResult.No)
            {
                DS.bDirty = false;
                DS.strOpenFilename = DS.strOpenDefaultFilename;
                return true;
            }
            if (dlgres == DialogResult.Cancel)
            {
                return false;
            }

            if ((m_CurrentMode.GetType() == typeof(Mode_GraphEasyLog)) || (m_CurrentMode.GetType() == typeof(Mode_GraphScope)) ||
                (m_CurrentMode.GetType() == typeof(Mode_GraphSnapshot)) || (m_CurrentMode.GetType() == typeof(Mode_GraphTimebase)) ||
                (m_CurrentMode.GetType() == typeof(Mode_GraphJustDisplay)) || (m_CurrentMode.GetType() == typeof(Mode_Timing)))
            {
                Mode_GraphBase hg = m_CurrentMode as Mode_GraphBase;
                if (hg != null)
                {
                    hg.m_bSaveSetupData = true;
                }
            }
            return SaveDataFile(true);
        }

        #region ToolStrip
        /// <summary>
        /// Recomputes every button from the mode, the worksheet, the level and the worksheet state.
        /// It hides both top strips when no button is available, and sets the worksheet button's
        /// icon and text for the two launched states.
        /// </summary>
        public void SetToolbarAndMenuState()
        {
            m_CurrentMode.SetMenuGreyStates();
            m_Worksheet.SetMenuGreyStates();

            m_tsContainer.TopToolStripPanel.SuspendLayout();
            m_tsMain.SuspendLayout();
            m_tsStatus.SuspendLayout();

            SetIndividualToolbarState(m_tsMain);  // changes .Available for buttons

            // if no buttons are available then don't show toolbar
            bool bVisible = false;
            // Every item on m_tsMain is a ToolStripButton, which this loop's cast relies on.
            foreach (ToolStripButton tsb in m_tsMain.Items)
            {
                if (tsb.Available == true)
                {
                    bVisible = true;
                }
            }
            m_tsMain.Visible = bVisible;
            m_tsStatus.Visible = bVisible;   // will be visible=true twice, don't think will be a problem

            // change icon of the Worksheet button
            if (m_WorksheetState == WorksheetState.Launched_Visible)
            {
                // Indexes 6 and 5 select the ToExperiment and ToWorksheet icons from
                // m_astrIconNames.
                m_tsbWorksheet.ImageIndex = 6;
                m_tsbWorksheet.Text = MT.LU("MES_TB_WKST");
            }
            else if (m_WorksheetState == WorksheetState.Launched_Invisible)
            {
                m_tsbWorksheet.ImageIndex = 5;
                m_tsbWorksheet.Text = MT.LU("MES_TB_WKST2");
            }
            m_tsMain.ResumeLayout();
            m_tsStatus.ResumeLayout();
            // Mono does not size a strip in the panel again when its buttons come and go, so
            // without this all of them would stay in the overflow of a strip of no width.
            m_tsMain.Size = m_tsMain.GetPreferredSize(Size.Empty);
            // Nor does it move a strip to another row: the status strip, laid out beside the
            // empty main strip of the home screen, would stay beside it out of sight.
            m_tsContainer.TopToolStripPanel.Controls.Remove(m_tsStatus);
            m_tsContainer.TopToolStripPanel.Join(m_tsStatus, 1);
            m_tsContainer.TopToolStripPanel.ResumeLayout();
        }

        /// <summary>
        /// Lets the mode redraw its menus, through LevelChanged, when the network button changes.
        /// </summary>
        public void RedrawMenuStripForNetworkButton()
        {
            m_CurrentMode.LevelChanged();
        }

        /// <summary>
        /// Works in three steps. First the worksheet or mode fills the Available, Enabled and
        /// Checked arrays, indexed like ts.Items. Then level settings and the notes state can hide
        /// buttons, and the worksheet state forces Launch, Worksheet and Cancel on or off. Finally
        /// the arrays are applied, with every button disabled while m_bGlobalToolbarDisable is set.
        /// </summary>
        private void SetIndividualToolbarState(ToolStrip ts)
        {
            int nNumButtons = ts.Items.Count;
            bool[] abAvailable = new bool[nNumButtons];
            bool[] abEnabled = new bool[nNumButtons];
            bool[] abChecked = new bool[nNumButtons];

            if ((m_WorksheetState == WorksheetState.ReadyToLaunch) || (m_WorksheetState == WorksheetState.Launched_Visible))
            {
                m_Worksheet.GetToolBarState(ts, ref abAvailable, ref abEnabled, ref abChecked);
            }
            else
            {
                m_CurrentMode.GetToolBarState(ts, ref abAvailable, ref abEnabled, ref abChecked);
            }

            int i = 0;
            foreach (ToolStripButton tsb in ts.Items)
            {
                bool bConfigBased = true;

                if (tsb == m_tsbHome)
                {
                    bConfigBased = true;
                }
                else if (tsb == m_tsbNew)
                {
                    bConfigBased = true;
                }
                else if (tsb == m_tsbGraphOptions)
                {
                    bConfigBased = LevelOptions.b(LevelOptions.Index.GraphOptions);
                }
                else if (tsb == m_tsbOverlay)
                {
                    bConfigBased = LevelOptions.b(LevelOptions.Index.Overlay);
                }
                else if (tsb == m_tsbValues)
                {
                    bConfigBased = LevelOptions.b(LevelOptions.Index.Values);
                }
                else if (tsb == m_tsbInterval)
                {
                    bConfigBased = LevelOptions.b(LevelOptions.Index.Interval);
                }
                else if (tsb == m_tsbDifference)
                {
                    bConfigBased = LevelOptions.b(LevelOptions.Index.Difference);
                }
                else if (tsb == m_tsbGradient)
                {
                    bConfigBased = LevelOptions.b(LevelOptions.Index.Gradient);
                }
                else if (tsb == m_tsbArea)
                {
                    bConfigBased = LevelOptions.b(LevelOptions.Index.Area);
                }
                else if (tsb == m_tsbNotes)
                {
                    // Only one notes button can show: the plain one when there are no notes and
                    // the text one when there are. Each is also subject to the Notes level
                    // setting.
                    if (string.IsNullOrEmpty(DS.strComment) == true)
                    {
                        bConfigBased = LevelOptions.b(LevelOptions.Index.Notes);
                    }
                    else
                    {
                        bConfigBased = false;
                    }
                }
                else if (tsb == m_tsbNotesText)
                {
                    if (string.IsNullOrEmpty(DS.strComment) == false)
                    {
                        bConfigBased = LevelOptions.b(LevelOptions.Index.Notes);
                    }
                    else
                    {
                        bConfigBased = false;
                    }
                }
                else if (tsb == m_tsbTransferToGraph)
                {
                    bConfigBased = LevelOptions.b(LevelOptions.Index.TransferGraph);
                }
                else if (tsb == m_tsbDelete)
                {
                    bConfigBased = LevelOptions.b(LevelOptions.Index.Delete);
                }

                // Level settings can only hide a button. They never make available a button the
                // mode hid.
                if ((abAvailable[i] == true) && (bConfigBased == false))
                {
                    abAvailable[i] = false;
                }

                // Launch shows only in ReadyToLaunch, Worksheet only once launched, and Cancel
                // only in ReadyToLaunch. NoWorksheet hides all three.
                switch (m_WorksheetState)
                {
                    case WorksheetState.NoWorksheet:
                        if (tsb == m_tsbLaunch)
                        {
                            abAvailable[i] = false;
                        }
                        if (tsb == m_tsbWorksheet)
                        {
                            abAvailable[i] = false;
                        }
                        if (tsb == m_tsbCancel)
                        {
                            abAvailable[i] = false;
                        }
                        break;
                    case WorksheetState.ReadyToLaunch:
                        if (tsb == m_tsbLaunch)
                        {
                            abAvailable[i] = true;
                        }
                        if (tsb == m_tsbWorksheet)
                        {
                            abAvailable[i] = false;
                        }
                        if (tsb == m_tsbCancel)
                        {
                            abAvailable[i] = true;
                        }
                        break;
                    case WorksheetState.Launched_Visible:
                        if (tsb == m_tsbLaunch)
                        {
                            abAvailable[i] = false;
                        }
                        if (tsb == m_tsbWorksheet)
                        {
                            abAvailable[i] = true;
                        }
                        if (tsb == m_tsbCancel)
                        {
                            abAvailable[i] = false;
                        }
                        break;
                    case WorksheetState.Launched_Invisible:
                        if (tsb == m_tsbLaunch)
                        {
                            abAvailable[i] = false;
                        }
                        if (tsb == m_tsbWorksheet)
                        {
                            abAvailable[i] = true;
                        }
                        if (tsb == m_tsbCancel)
                        {
                            abAvailable[i] = false;
                        }
                        break;
                }
                ++i;
            }

            i = 0;
            foreach (ToolStripButton tsb in ts.Items)
            {
                tsb.Available = abAvailable[i];

                bool b = abEnabled[i] && (m_bGlobalToolbarDisable == false);
                if (tsb.Enabled != b)
                {
                    tsb.Enabled = b;
                }
                tsb.Checked = abChecked[i];
                ++i;
            }

            // A visible Stop button is set checked, and Start is disabled for a viewer.
            if (m_tsbStop.Visible == true)
            {
                m_tsbStop.Checked = true;
            }
            if (m_tsbStart.Enabled == true)
            {
                m_tsbStart.Enabled = (SSClient.Started == false);
            }
        }
        #endregion

        public void VisionSetTriggerText(String str)
        {
        }

        public void VisionClearTriggerText()
        {
        }

        /// <summary>
        /// Writes the bottom status bar label, which is separate from the toolbar status box.
        /// </summary>
        public void SetStatusText(string str)
        {
            m_tsStatusLabel.Text = str;
        }

        public void SetToolbarStatusText(String str)
        {
            m_tstbStatus.Text = str;
        }

        /// <summary>
        /// Content panel of the toolstrip container, where the mode and the worksheet place their
        /// controls.
        /// </summary>
        public Panel CentrePanel
        {
            get { return (m_tsContainer.ContentPanel); }
        }

        public void CentrePanelInvalidate(bool bInvalidateChildren)
        {
            m_tsContainer.ContentPanel.Invalidate(bInvalidateChildren);
            // Mono's Invalidate(true) reaches the panel's own children only: the views inside
            // them (a mode's graph in its panel) are invalidated too, as on Windows.
            if (bInvalidateChildren)
                foreach (Control c in m_tsContainer.ContentPanel.Controls)
                    InvalidateAll(c);
        }

        /// <summary>
        /// Invalidates every descendant of c, depth-first, but not c itself.
        /// </summary>
        private static void InvalidateAll(Control c)
        {
            foreach (Control child in c.Controls)
            {
                child.Invalidate();
                InvalidateAll(child);
            }
        }

        /// <summary>
        /// Brings newly joined clients up to date. It tells only them the current mode and sends
        /// them the mode's current state, between FlagNewClientsStart and FlagNewClientsFinished.
        /// The first matching type wins, and pictogram and counting, which share Mode_Pictogram,
        /// are told apart by DS.nProgMode. A mode not listed sends no mode message but still sends
        /// its state.
        /// </summary>
        public void DoSSServer_NewClient()
        {
            if (SSServer.ServerStarted == false)
            {
                return;
            }
            // needed to ensure that the changing of mode and sending of current state
            // aren't interrupted by CAppData.SetString which will make SSServer.NotifyClients(CSS.SeFilename(str));
            SSServer.FlagNewClientsStart();
            if (m_CurrentMode is Mode_GraphEasyLog)
            {
                SSServer.NotifyNewClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_EasyLog));
            }
            else if (m_CurrentMode is Mode_GraphSnapshot)
            {
                SSServer.NotifyNewClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_Snapshot));
            }
            else if (m_CurrentMode is Mode_GraphTimebase)
            {
                SSServer.NotifyNewClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_Timebase));
            }
            else if (m_CurrentMode is Mode_GraphScope)
            {
                SSServer.NotifyNewClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_Scope));
            }
            else if (m_CurrentMode is Mode_GraphJustDisplay)
            {
                SSServer.NotifyNewClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_DisplayOnly));
            }
            else if ((m_CurrentMode is Mode_Pictogram) && (DS.nProgMode != DS.ProgramModeType.Counting))
            {
                SSServer.NotifyNewClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Pictogram));
            }
            else if (m_CurrentMode is Mode_Pictogram)
            {
                SSServer.NotifyNewClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Counting));
            }
            else if (m_CurrentMode is Mode_Meters)
            {
                SSServer.NotifyNewClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Meters));
            }
            else if (m_CurrentMode is Mode_Timing)
            {
                SSServer.NotifyNewClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Timing));
            }
            m_CurrentMode.SSServer_SendCurrentState(SSServer.ToClients.New);
            SSServer.FlagNewClientsFinished();
        }

        /// <summary>
        /// Chooses the mode message the same way as DoSSServer_NewClient, but sends it to all
        /// clients and without the new-client flags. It is used after a file open or a retrieval.
        /// </summary>
        public void DoSSServer_TotalNewSetup()
        {
            if (SSServer.ServerStarted == false)
            {
                return;
            }
            if (m_CurrentMode is Mode_GraphEasyLog)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_EasyLog));
            }
            else if (m_CurrentMode is Mode_GraphSnapshot)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_Snapshot));
            }
            else if (m_CurrentMode is Mode_GraphTimebase)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_Timebase));
            }
            else if (m_CurrentMode is Mode_GraphScope)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_Scope));
            }
            else if (m_CurrentMode is Mode_GraphJustDisplay)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_DisplayOnly));
            }
            else if ((m_CurrentMode is Mode_Pictogram) && (DS.nProgMode != DS.ProgramModeType.Counting))
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Pictogram));
            }
            else if (m_CurrentMode is Mode_Pictogram)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Counting));
            }
            else if (m_CurrentMode is Mode_Meters)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Meters));
            }
            else if (m_CurrentMode is Mode_Timing)
            {
                SSServer.NotifyClients(SSSerialise.SeNewMode(SSSerialise.NewMode.Timing));
            }
            m_CurrentMode.SSServer_SendCurrentState(SSServer.ToClients.All);
        }

        /// <summary>
        /// Tells clients to show or hide their busy message. It does nothing when no server is
        /// running.
        /// </summary>
        public void DoSSServer_SetViewerBusyState(bool bBusy, string strTitle, string strMessage)
        {
            if (SSServer.ServerStarted == false)
            {
                return;
            }
            SSSerialise.BusyState bs = new SSSerialise.BusyState(bBusy, strTitle, strMessage);
            SSServer.NotifyClients(SSSerialise.SeSetBusyStateMessage(bs));
        }

        /// <summary>
        /// When the sharing link closes, the sharing button is reset from m_if.
        /// </summary>
        public void DoSSClient_Close()
        {
            SSButton.SetState(m_if);
        }

        /// <summary>
        /// Byte 9 of the message is its code. Codes 16 and up go to the current mode first. Lower
        /// codes are handled here: mode change, level, open file name, busy state, and keep-alive,
        /// which needs no action.
        /// </summary>
        public void DoSSClient_Event(byte[] abData)
        {
            if (abData[9] >= 16)  // newer SSMessages get send to CurrentMode first, do their extensions (will recall us if break)
            {
                m_CurrentMode.SSClient_HandleEvent(abData);
                return;
            }
            SSSerialise.NewMode nm;
            int nLevel;
            SSSerialise.SSMessages cc = (SSSerialise.SSMessages)abData[9];

            switch (cc)
            {
                case (SSSerialise.SSMessages.NewMode):
                    SSSerialise.DeNewMode(abData, out nm);
                    SSChangeMode(nm);
                    break;
                case (SSSerialise.SSMessages.Level):
                    SSSerialise.DeLevel(abData, out nLevel);
                    SSSetLevel(nLevel);
                    break;
                case (SSSerialise.SSMessages.Filename):
                    SSSerialise.DeFileName(abData, out DS.strOpenFilename);
                    SetFormTitle();
                    break;
                case (SSSerialise.SSMessages.SetBusyState):
                    SSSerialise.BusyState bs;
                    SSSerialise.DeSetBusyStateMessage(abData, out bs);

                    // A busy state disables the whole toolbar. The message window shows only when
                    // the state is busy and both a title and a message are present, and it is
                    // hidden otherwise.
                    m_bGlobalToolbarDisable = bs.StartBusy;
                    SetToolbarAndMenuState();
                    if ((bs.StartBusy == true) && (string.IsNullOrEmpty(bs.Title) == false) && (string.IsNullOrEmpty(bs.Message) == false))
                    {
                        m_dlgViewerMessage.SetMessage(bs.Title, bs.Message);
                        m_dlgViewerMessage.Show();
                    }
                    else
                    {
                        m_dlgViewerMessage.Hide();
                    }
                    break;
                case (SSSerialise.SSMessages.KeepLinkAlive):
                    {
                        break;
                    }
            }
        }

    #region CallbackDelegates

        /// <summary>
        /// Signatures of the queued callbacks held in m_DoClose and the other callback fields.
        /// </summary>
        public delegate void VoidVoidAction();
        public delegate void VoidByteArrayAction(byte[] abData);

        #endregion

        #region MenuSetupRemote

        /// <summary>
        /// Per-channel sensor details and tick state for the remote wizard. Because it is a struct
        /// held in an array, m_wd[i].field = value changes the stored element in place.
        /// </summary>
        public struct WizardDetails
        {
            public String strName;
            public String strUnits;
            public int nDps;
            public Single fRangeMin;
            public Single fRangeMax;
            public InterfaceBase.SensorClass nSensorClass;
            /// <summary>
            /// Holds bIsNoSensor from before the latest read, so Wizard_ReadSensorDetails can
            /// detect sensors added or removed.
            /// </summary>
            public bool bIsNoSensor;
            public bool bSelected;
            public bool bPreviouslyNoSensor;
        }

        /// <summary>
        /// Eight entries, the most channels these loops and the selection byte handle.
        /// DS.nNumberInterfaceSensorsPossible says how many are in use.
        /// </summary>
        public WizardDetails[] m_wd = new WizardDetails[8];
        /// <summary>
        /// Interface name from the last sensor read: "No Comms" after a failed read, or the "init"
        /// value set by Wizard_InitialiseReadSensorDetails.
        /// </summary>
        public string m_strInterfaceName;

        #endregion

        /// <summary>
        /// NoWorksheet: only the mode is shown. ReadyToLaunch: a worksheet page is shown before its
        /// file is launched. Launched_Visible and Launched_Invisible: after launch, the Worksheet
        /// button toggles which of worksheet and mode is showing.
        /// </summary>
        public enum WorksheetState
        {
            NoWorksheet,
            ReadyToLaunch,
            Launched_Visible,
            Launched_Invisible
        }
    }
}
