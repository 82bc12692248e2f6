/*
 * Builds the graph mode: its views, the shared display and trigger defaults, the menus, and the
 * enabled and checked states of menu items and toolbar buttons. The constructor creates the graph,
 * data list, splitters, top display, scope controls and log status dialog, wires their events, and
 * resets shared DS display settings. MakeThisMenu goes through GraphMakeMainMenu, which first has
 * MakeGeneralTopMenus fill m_amenuItems through AddMenuItem and then places the top-level entries
 * on a MenuStrip. SetMenuGreyStates and GetToolBarState read the same DS fields and mode flags, so
 * the analysis entries in the menu and on the toolbar follow matching rules. Exit stops any run
 * before stopping the display.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public partial class Mode_GraphBase : ModeBase
	{
		private const int WATCDOG_INTERVAL = 5000;

		protected ViewGraphical m_graphical;
		protected ViewDataList m_dlv;
		/// <summary>
		/// Its SplitPosition decides TableShown, and its SplitterMoved event goes to
		/// m_splitter_SplitterMoved.
		/// </summary>
		protected Splitter m_splitter;
		/// <summary>The table beside the graph is open. Mono's window of a collapsed (0 wide) table is 1 pixel wide, and the table takes that width.</summary>
		protected bool TableShown { get { return m_splitter.SplitPosition > 1; } }
		protected Splitter m_splitterTop;
		protected Panel m_panelSub;
		protected ViewTopDisplay m_topDisplay;
		protected ViewScopeControls m_scope;
		protected Timer m_timer;
		protected bool m_bPrintGraph;
		protected bool m_bMk2HdrFound;
		protected int m_nSetupNumSamples;
		protected TimeSpan m_tsSetupIntersample;
		/// <summary>
		/// Trigger settings; the constructor resets each one to zero, to its enum default or, for
		/// the trigger time, to the time of construction.
		/// </summary>
		protected float m_fTriggerLevel;
		protected DateTime m_dtTriggerTime;
		protected InterfaceBase.TriggerOnType m_nTriggerOn;
		protected InterfaceBase.TriggerComparisonType m_nTriggerComparisonAnalogue;
		protected InterfaceBase.TriggerComparisonType m_nTriggerComparisonDigital;
		protected int m_nTriggerAnalogueChannel;
		protected InterfaceBase.TriggerDigitalChannelType m_nTriggerDigitalChannel;
		protected InterfaceBase.TriggerPrePositionType m_nTriggerPrePosition;
		protected int m_nNumSamplesTaken;
		protected int m_nNumSamplesToTake;
		protected bool m_bLoggingIsRemote;
		protected bool m_bActuallyEasyLogging;
		protected bool m_bCancelLogging;
		/// <summary>
		/// Read by SetMenuGreyStates to check the overlay menu entry, and by GetToolBarState to
		/// check the overlay button.
		/// </summary>
		protected bool m_bOverlayMode;
		protected int m_nOldTopDisplayIndex;
		/// <summary>
		/// In test mode the Start button stays visible and Stop stays hidden whatever DS.bRunning
		/// says, and the test mode menu entry stays enabled during a run.
		/// </summary>
		protected bool m_bInTestMode;
		private bool m_bStillWaitingForTrigger;
		/// <summary>
		/// Created once in the constructor and kept for the life of the mode, with its
		/// CancelPressed event already routed to DialogLogStatus_CancelPressed.
		/// </summary>
		private DialogLogStatus m_dlgLogStatus;
		private Timer m_timerFast;
		private ThreadRealTimeLogging m_classRealTimeLogging;
		private System.Threading.Thread m_threadLogging;
		private System.Threading.AutoResetEvent m_eventFinished;
		int m_nDataLoadIndex = 0;
		public bool m_bSaveSetupData;
		private string[] m_astrRequiredSensors;
		private System.Threading.Timer _WatchdogTimer;
		private System.Threading.TimerCallback _WatchDogCallback;

		bool _WatchDogRunning = false;
		int _Channel = 0;
		int _DataChannel = 0;
		int _Index = 0;
		int _SingleRef = 0;
		float _CalVal = 0;
		ChannelInfo _TempChannel;

		private Mode_GraphBase.StreamRealTimeParameters m_StreamRealTime;

		/// ***************************************************************************
		/// <summary>Creates the graph views and sets the default display and trigger
		/// settings.</summary>
		/// ***************************************************************************
		public Mode_GraphBase(MainFrame parent) : base(parent)
		{
			// The views must exist before the event hookups below, which attach handlers to these
			// instances.
			m_graphical = new ViewGraphical();
			m_dlv = new ViewDataList();
			m_splitter = new Splitter();
			m_splitterTop = new Splitter();
			m_topDisplay = new ViewTopDisplay();
			m_panelSub = new Panel();
			m_scope = new ViewScopeControls();

			// Handlers are attached once here; none of the code shown detaches them.
			m_dlv.DoubleClick += new EventHandler(m_dlv_DoubleClick);
			m_dlv.SelectionHasChanged += new ViewDataList.SelectionHasChangedEventHandler(m_dlv_OnSelectionHasChangedHandler);
			m_dlv.NeedARedraw += new ViewDataList.NeedARedrawEventHandler(m_dlv_NeedARedraw);
			m_graphical.SelectionHasChanged += new ViewGraphical.SelectionHasChangedEventHandler(m_graphical_SelectionHasChanged);
			m_graphical.SomethingHappening += new ViewGraphical.SomethingHappeningEventHandler(m_graphical_SomethingHappening);
			m_graphical.ChangeTimeFormatEvent += new ViewGraphical.ChangeTimeFormatEventHandler(m_graphical_ChangeTimeFormatEvent);
			m_graphical.ShowSensorAxisLimit += new ViewGraphical.ShowSensorAxisLimitEventHandler(m_graphical_ShowSensorAxisLimit);
			m_graphical.ShowXAxisDialogue += new ViewGraphical.ShowXAxisDialogueEventHandler(m_graphical_ShowXAxisDialogue);
			m_splitter.SplitterMoved += new SplitterEventHandler(m_splitter_SplitterMoved);
			m_splitterTop.SplitterMoved += new SplitterEventHandler(m_splitterTop_SplitterMoved);

			// The data list starts with zero width, so the table beside the graph starts
			// collapsed.
			m_dlv.Width = 0;
			m_Parent.SetToolbarStatusText("");

			// DS is reached through its type name, so these display settings replace whatever an
			// earlier mode left: line thickness 1, cross size 0, a fine grid, a line graph, time
			// on the x axis and elapsed formatted time.
			DS.nGraphLineThickness = 1;
			DS.nGraphCrossSize = 0;
			DS.nGraphGrid = DS.GraphGridType.Fine;
			DS.nGraphLine = DS.GraphLineType.Line;
			DS.nGraphAxis = DS.GraphAxisType.Time;
			DS.nTimeFormat = DS.TimeFormat.Elapsed_Formatted;

			// Remote logging, overlay and test mode start off. Every trigger setting is reset, so
			// a new graph mode never inherits trigger settings from an earlier instance.
			m_bLoggingIsRemote = false;
			m_bOverlayMode = false;
			m_fTriggerLevel = 0;
			m_dtTriggerTime = DateTime.Now;
			m_nTriggerOn = default(InterfaceBase.TriggerOnType);
			m_nTriggerComparisonAnalogue = default(InterfaceBase.TriggerComparisonType);
			m_nTriggerComparisonDigital = default(InterfaceBase.TriggerComparisonType);
			m_nTriggerAnalogueChannel = 0;
			m_nTriggerDigitalChannel = default(InterfaceBase.TriggerDigitalChannelType);
			m_nTriggerPrePosition = default(InterfaceBase.TriggerPrePositionType);
			m_bInTestMode = false;
			DS.bShowDecimals = true;

			// The dialog's cancel button reaches this mode through DialogLogStatus_CancelPressed.
			m_dlgLogStatus = new DialogLogStatus();
			m_dlgLogStatus.CancelPressed += new DialogLogStatus.CancelPressedEventHandler(DialogLogStatus_CancelPressed);

			// Shared pre-logging functions and overrides are cleared, and the parent resets the
			// wizard's sensor-reading details, so the new mode starts without leftovers from an
			// earlier one.
			DS.alPreFunctions.Clear();
			m_bMk2HdrFound = false;
			m_Parent.Wizard_InitialiseReadSensorDetails();
			DS.Override_Clear();
		}

		/// ***************************************************************************
		/// <summary>Returns the screen rectangle covered by the graph.</summary>
		/// ***************************************************************************
		public override Rectangle GetGraphArea()
		{
			// The left edge and width come from the centre panel and the top edge and height from
			// the graph, so the rectangle covers the full panel width even when the table is open.
			// Example: centre panel at screen (100, 50) and 800 wide, graph at screen (100, 80)
			// and 400 high, gives (100, 80, 800, 400).
			Point ptCentre = m_Parent.CentrePanel.PointToScreen(new Point(0, 0));
			Point ptGraph = m_graphical.PointToScreen(new Point(0, 0));
			Rectangle rect = new Rectangle(ptCentre.X, ptGraph.Y, m_Parent.CentrePanel.Width, m_graphical.Height);
			return rect;
		}

		/// ***************************************************************************
		/// <summary></summary>
		/// ***************************************************************************
		public override void MakeThisMenu()
		{
			// All menu building for this mode goes through GraphMakeMainMenu.
			GraphMakeMainMenu();
		}

		/// ***************************************************************************
		/// <summary>Builds the main menu strip from the top level menus.</summary>
		/// ***************************************************************************
		public void GraphMakeMainMenu()
		{
			// MakeGeneralTopMenus must run first, because it fills the m_amenuItems entries that
			// are read below.
			MakeGeneralTopMenus();
			m_msMain = new MenuStrip();
			// Entries 0 to 5 and entry 7 go on the strip in that order; entry 6 is not placed on
			// it.
			m_msMain.Items.Add(m_amenuItems[0]);
			m_msMain.Items.Add(m_amenuItems[1]);
			m_msMain.Items.Add(m_amenuItems[2]);
			m_msMain.Items.Add(m_amenuItems[3]);
			m_msMain.Items.Add(m_amenuItems[4]);
			m_msMain.Items.Add(m_amenuItems[5]);
			m_msMain.Items.Add(m_amenuItems[7]);
			// Runs after every top-level entry is on the strip, so it acts on the finished menu.
			BaseAddLevelMenuItemAndRemovedDuplicateSeparators();
		}

		/// ***************************************************************************
		/// <summary>Adds the menu items shared by the graph modes.</summary>
		/// ***************************************************************************
		protected void MakeGeneralTopMenus()
		{
			// Each call gives the menu id, the text looked up with MT.LU, a click handler or null,
			// the parent entry, and the LevelOptions index for that entry. Top-level entries have
			// NullItem as parent and no handler. Handlers come partly from this mode and partly
			// from m_Parent.
			AddMenuItem(ModeBase.Menu.TFile, MT.LU("MNU_F_POP"), null, ModeBase.Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.FHome, MT.LU("MNU_F_H"), new EventHandler(m_Parent.menuHome_Click), ModeBase.Menu.TFile, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.FNew, MT.LU("MNU_F_N"), new EventHandler(menuNew_Click), ModeBase.Menu.TFile, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.FOpen, MT.LU("MNU_F_O"), new EventHandler(m_Parent.menuOpen_Click), ModeBase.Menu.TFile, LevelOptions.Index.Open);
			AddMenuItem(ModeBase.Menu.FSave, MT.LU("MNU_F_S"), new EventHandler(menuLocalSave_Click), ModeBase.Menu.TFile, LevelOptions.Index.Save);
			AddMenuItem(ModeBase.Menu.FSaveAs, MT.LU("MNU_F_SA"), new EventHandler(menuLocalSaveAs_Click), ModeBase.Menu.TFile, LevelOptions.Index.SaveAs);
			AddMenuItem(ModeBase.Menu.FSaveSetup, MT.LU("MNU_F_SS"), new EventHandler(menuLocalWRSave_Click), ModeBase.Menu.TFile, LevelOptions.Index.SaveSetup);
			// Separators use the Always level, like the top-level entries.
			AddMenuItem(ModeBase.Menu.Separator, null, null, ModeBase.Menu.TFile, LevelOptions.Index.Always);
			// The Print entry has no handler of its own; it only holds the page setup, print and
			// preview entries added under it.
			AddMenuItem(ModeBase.Menu.FPrint, MT.LU("MNU_F_P"), null, ModeBase.Menu.TFile, LevelOptions.Index.Print);
			AddMenuItem(ModeBase.Menu.FPPageSetup, MT.LU("MNU_F_P_PS"), new EventHandler(menuPageSetup_Click), ModeBase.Menu.FPrint, LevelOptions.Index.Print);
			AddMenuItem(ModeBase.Menu.FPPrintGraph, MT.LU("MNU_F_P_PG"), new EventHandler(menuPrintGraph_Click), ModeBase.Menu.FPrint, LevelOptions.Index.Print);
			AddMenuItem(ModeBase.Menu.FPPrintTable, MT.LU("MNU_F_P_PT"), new EventHandler(menuPrintTable_Click), ModeBase.Menu.FPrint, LevelOptions.Index.Print);
			AddMenuItem(ModeBase.Menu.FPPreviewGraph, MT.LU("MNU_F_P_PPG"), new EventHandler(menuPrintPreviewGraph_Click), ModeBase.Menu.FPrint, LevelOptions.Index.Print);
			AddMenuItem(ModeBase.Menu.FPPreviewTable, MT.LU("MNU_F_P_PPT"), new EventHandler(menuPrintPreviewTable_Click), ModeBase.Menu.FPrint, LevelOptions.Index.Print);
			AddMenuItem(ModeBase.Menu.Separator, null, null, ModeBase.Menu.TFile, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.FExportExcel, MT.LU("MNU_F_EE"), new EventHandler(menuExportExcel_Click), ModeBase.Menu.TFile, LevelOptions.Index.ExportExcel);
			AddMenuItem(ModeBase.Menu.FExportSIDCSV, MT.LU("MNU_F_ESCSV"), new EventHandler(m_Parent.menuExportSID_CSV_Click), ModeBase.Menu.TFile, LevelOptions.Index.ExportSID);
			AddMenuItem(ModeBase.Menu.FExportBmp, MT.LU("MNU_F_BMP"), new EventHandler(m_Parent.menuExportBmp_Click), ModeBase.Menu.TFile, LevelOptions.Index.ExportBmp);
			AddMenuItem(ModeBase.Menu.Separator, null, null, ModeBase.Menu.TFile, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.FMergeFile, MT.LU("MNU_F_MF"), new EventHandler(menuMergeFile_Click), ModeBase.Menu.TFile, LevelOptions.Index.MergeFile);
			AddMenuItem(ModeBase.Menu.FMergeRetrieve, MT.LU("MNU_F_MR"), new EventHandler(menuMergeRetrieve_Click), ModeBase.Menu.TFile, LevelOptions.Index.MergeRetrieve);
			AddMenuItem(ModeBase.Menu.Separator, null, null, ModeBase.Menu.TFile, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.FInterface, MT.LU("MNU_F_I"), new EventHandler(m_Parent.menuSelInt_Click), ModeBase.Menu.TFile, LevelOptions.Index.Interface);
			AddMenuItem(ModeBase.Menu.Separator, null, null, ModeBase.Menu.TFile, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.FExit, MT.LU("MNU_F_EX"), new EventHandler(m_Parent.menuExit_Click), ModeBase.Menu.TFile, LevelOptions.Index.Always);

			AddMenuItem(ModeBase.Menu.TEdit, MT.LU("MNU_E_POP"), null, ModeBase.Menu.NullItem, LevelOptions.Index.Always);
			// The Copy entry also has no handler and holds the three copy entries. Its level is
			// CopyGraph, not a level of its own.
			AddMenuItem(ModeBase.Menu.ECopy, MT.LU("MNU_E_CMNU"), null, ModeBase.Menu.TEdit, LevelOptions.Index.CopyGraph);
			AddMenuItem(ModeBase.Menu.ECCopyTable, MT.LU("MNU_E_CT"), new EventHandler(menuCopyTable_Click), ModeBase.Menu.ECopy, LevelOptions.Index.CopyTable);
			AddMenuItem(ModeBase.Menu.ECCopyGraph, MT.LU("MNU_E_CG"), new EventHandler(menuCopyGraph_Click), ModeBase.Menu.ECopy, LevelOptions.Index.CopyGraph);
			AddMenuItem(ModeBase.Menu.ECCopyWindow, MT.LU("MNU_E_CW"), new EventHandler(m_Parent.menuCopyWindow_Click), ModeBase.Menu.ECopy, LevelOptions.Index.CopyWindow);
			AddMenuItem(ModeBase.Menu.EDelete, MT.LU("MNU_E_D"), new EventHandler(menuDelete_Click), ModeBase.Menu.TEdit, LevelOptions.Index.Delete);
			AddMenuItem(ModeBase.Menu.EEraseDataSet, MT.LU("MNU_E_EDS"), new EventHandler(menuEraseDataSet_Click), ModeBase.Menu.TEdit, LevelOptions.Index.EraseDataSet);
			AddMenuItem(ModeBase.Menu.ESelWizard, MT.LU("MNU_E_SW"), new EventHandler(menuSelectionWizard_Click), ModeBase.Menu.TEdit, LevelOptions.Index.SelectionWizard);
			AddMenuItem(ModeBase.Menu.EUseSel, MT.LU("MNU_E_US"), new EventHandler(menuUseSelection_Click), ModeBase.Menu.TEdit, LevelOptions.Index.UseSelection);
			// Both selection entries share the UseSelection level.
			AddMenuItem(ModeBase.Menu.EPreviousSel, MT.LU("MNU_E_PS"), new EventHandler(menuUseSelectionPrevious_Click), ModeBase.Menu.TEdit, LevelOptions.Index.UseSelection);

			AddMenuItem(ModeBase.Menu.TDisplay, MT.LU("MNU_D_POP"), null, ModeBase.Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.DNumberOfGraphs, MT.LU("MNU_D_NOG"), new EventHandler(menuNumberOfGraphs_Click), ModeBase.Menu.TDisplay, LevelOptions.Index.NumGraphs);
			AddMenuItem(ModeBase.Menu.DGraphOptions, MT.LU("MNU_D_GO"), new EventHandler(menuGraphOptions_Click), ModeBase.Menu.TDisplay, LevelOptions.Index.GraphOptions);
			AddMenuItem(ModeBase.Menu.DXAxisOptions, MT.LU("MNU_D_XAO"), new EventHandler(menuXAxisOptions_Click), ModeBase.Menu.TDisplay, LevelOptions.Index.XAxisOptions);
			AddMenuItem(ModeBase.Menu.DYAxisOptions, MT.LU("MNU_D_YO"), new EventHandler(menuChannelOptions_Click), ModeBase.Menu.TDisplay, LevelOptions.Index.YAxisOptions);
			AddMenuItem(ModeBase.Menu.DGridOptions, MT.LU("MNU_D_GRID_CE"), new EventHandler(menuGridOptions_Click), ModeBase.Menu.TDisplay, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.DDisplayOptions, MT.LU("MNU_D_DO"), new EventHandler(menuChannelColours_Click), ModeBase.Menu.TDisplay, LevelOptions.Index.DisplayOptions);
			AddMenuItem(ModeBase.Menu.Separator, null, null, ModeBase.Menu.TDisplay, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.DShowTable, MT.LU("MNU_D_STG"), new EventHandler(menuShowTableAndGraph_Click), ModeBase.Menu.TDisplay, LevelOptions.Index.ShowTable);

			AddMenuItem(ModeBase.Menu.TSettings, MT.LU("MNU_S_POP"), null, ModeBase.Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.SOverlay, MT.LU("MNU_S_OM"), new EventHandler(menuOverlayMode_Click), ModeBase.Menu.TSettings, LevelOptions.Index.Overlay);
			AddMenuItem(ModeBase.Menu.SSensorConfig, MT.LU("MNU_S_SC"), new EventHandler(m_Parent.menuSensConf_Click), ModeBase.Menu.TSettings, LevelOptions.Index.SensorConfig);
			AddMenuItem(ModeBase.Menu.SToolBarConfig, MT.LU("MNU_S_TC"), new EventHandler(m_Parent.menuToolbarConf_Click), ModeBase.Menu.TSettings, LevelOptions.Index.Always);
			// The separator and language entry are added only when ShowLanguageMenu is true, so
			// the Settings menu differs between the two cases.
			if (LanguageObjects.ShowLanguageMenu)
			{
				AddMenuItem(ModeBase.Menu.Separator, null, null, ModeBase.Menu.TSettings, LevelOptions.Index.Always);
				AddMenuItem(ModeBase.Menu.SSetLanguage, MT.LU("MNU_S_SETLAN"), new EventHandler(m_Parent.menuSetLanguage_Click), ModeBase.Menu.TSettings, LevelOptions.Index.Always);
			}

			AddMenuItem(ModeBase.Menu.TAnalysis, MT.LU("MNU_A_POP"), null, ModeBase.Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.AValues, MT.LU("MNU_A_V"), new EventHandler(menuValues_Click), ModeBase.Menu.TAnalysis, LevelOptions.Index.Values);
			AddMenuItem(ModeBase.Menu.AInterval, MT.LU("MNU_A_I"), new EventHandler(menuInterval_Click), ModeBase.Menu.TAnalysis, LevelOptions.Index.Interval);
			AddMenuItem(ModeBase.Menu.ADifference, MT.LU("MNU_A_D"), new EventHandler(menuDifference_Click), ModeBase.Menu.TAnalysis, LevelOptions.Index.Difference);
			AddMenuItem(ModeBase.Menu.AArea, MT.LU("MNU_A_A"), new EventHandler(menuArea_Click), ModeBase.Menu.TAnalysis, LevelOptions.Index.Area);
			AddMenuItem(ModeBase.Menu.AGradient, MT.LU("MNU_A_G"), new EventHandler(menuGradient_Click), ModeBase.Menu.TAnalysis, LevelOptions.Index.Gradient);
			AddMenuItem(ModeBase.Menu.AStatistics, MT.LU("MNU_A_SS"), new EventHandler(menuStatistics_Click), ModeBase.Menu.TAnalysis, LevelOptions.Index.ShowStats);

			AddMenuItem(ModeBase.Menu.TTools, MT.LU("MNU_T_POP"), null, ModeBase.Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(ModeBase.Menu.TSmoothing, MT.LU("MNU_T_S"), new EventHandler(menuSmoothing_Click), ModeBase.Menu.TTools, LevelOptions.Index.Smoothing);
			AddMenuItem(ModeBase.Menu.TAddPreLogFunc, MT.LU("MNU_T_APreF"), new EventHandler(menuPreLoggingFunction_Click), ModeBase.Menu.TTools, LevelOptions.Index.PreFunction);
			AddMenuItem(ModeBase.Menu.TAddPostLogFunc, MT.LU("MNU_T_APostF"), new EventHandler(menuPostLoggingFunction_Click), ModeBase.Menu.TTools, LevelOptions.Index.PostFunction);
			AddMenuItem(ModeBase.Menu.TBestFit, MT.LU("MNU_T_BF"), new EventHandler(menuBestFit_Click), ModeBase.Menu.TTools, LevelOptions.Index.BestFit);
			AddMenuItem(ModeBase.Menu.TNotes, MT.LU("MNU_T_N"), new EventHandler(m_Parent.menuComment_Click), ModeBase.Menu.TTools, LevelOptions.Index.Notes);
			AddMenuItem(ModeBase.Menu.TTestMode, MT.LU("MNU_T_TM"), new EventHandler(menuTestMode_Click), ModeBase.Menu.TTools, LevelOptions.Index.TestMode);

			// The help menu is added after every other top-level menu.
			BaseMakeHelpMenu();
		}

		/// ***************************************************************************
		/// <summary>Enables, disables and checks the menu items for the current state.</summary>
		/// ***************************************************************************
		public override void SetMenuGreyStates()
		{
			// The capabilities are read once and used only for entry 24, which also needs remote
			// support.
			InterfaceBase.Capabilities caps = m_Parent.m_if.GetCapabilities();

			// Each entry is tested for null before use, so an entry that was never filled is
			// skipped. Most entries are simply disabled while DS.bRunning is true.
			if (m_amenuItems[8] != null)
			{
				m_amenuItems[8].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[9] != null)
			{
				m_amenuItems[9].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[10] != null)
			{
				m_amenuItems[10].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[11] != null)
			{
				m_amenuItems[11].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[12] != null)
			{
				m_amenuItems[12].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[14] != null)
			{
				m_amenuItems[14].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[20] != null)
			{
				m_amenuItems[20].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[21] != null)
			{
				m_amenuItems[21].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[23] != null)
			{
				m_amenuItems[23].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[24] != null)
			{
				// Entry 24 needs the interface to report bSupportsRemote, as well as no run in
				// progress.
				m_amenuItems[24].Enabled = !DS.bRunning && caps.bSupportsRemote;
			}
			if (m_amenuItems[25] != null)
			{
				m_amenuItems[25].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[35] != null)
			{
				m_amenuItems[35].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[36] != null)
			{
				m_amenuItems[36].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[37] != null)
			{
				m_amenuItems[37].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[38] != null)
			{
				m_amenuItems[38].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[39] != null)
			{
				// Entry 39 also needs DS.UseSelectionAvailable.
				m_amenuItems[39].Enabled = DS.UseSelectionAvailable && !DS.bRunning;
			}
			if (m_amenuItems[56] != null)
			{
				m_amenuItems[56].Enabled = !DS.bRunning;
			}

			// TableShown is read once, and it alone sets the check mark on entry 47.
			bool bTableShown = TableShown;
			if (m_amenuItems[47] != null)
			{
				m_amenuItems[47].Checked = bTableShown;
			}
			// Entry 55 is enabled only when no run is in progress, and its check mark follows
			// m_bOverlayMode.
			if (m_amenuItems[55] != null)
			{
				m_amenuItems[55].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[55] != null)
			{
				m_amenuItems[55].Checked = m_bOverlayMode;
			}

			if (m_amenuItems[64] != null)
			{
				m_amenuItems[64].Enabled = !DS.bRunning;
			}
			// Entries 68, 65 and 66 share one rule: no sensor x axis, no discrete data mode, and
			// no run in progress. Entry 67 instead needs a time axis and a line graph. Example:
			// with a time axis, a graph type other than Line and a non-discrete data mode, entry
			// 67 is off while 65, 66 and 68 stay on.
			if (m_amenuItems[68] != null)
			{
				m_amenuItems[68].Enabled = DS.nGraphAxis != DS.GraphAxisType.Sensor && DS.nDataMode != DS.DataModeType.Discrete && !DS.bRunning;
			}
			if (m_amenuItems[65] != null)
			{
				m_amenuItems[65].Enabled = DS.nGraphAxis != DS.GraphAxisType.Sensor && DS.nDataMode != DS.DataModeType.Discrete && !DS.bRunning;
			}
			if (m_amenuItems[66] != null)
			{
				m_amenuItems[66].Enabled = DS.nGraphAxis != DS.GraphAxisType.Sensor && DS.nDataMode != DS.DataModeType.Discrete && !DS.bRunning;
			}
			if (m_amenuItems[67] != null)
			{
				m_amenuItems[67].Enabled = DS.nGraphAxis == DS.GraphAxisType.Time && DS.nGraphLine == DS.GraphLineType.Line && !DS.bRunning;
			}

			// Each analysis entry is checked when DS.nAnalysisMode equals its own mode value.
			// Entry 69 follows DS.bShowStatistics and is never disabled here.
			if (m_amenuItems[64] != null)
			{
				m_amenuItems[64].Checked = DS.nAnalysisMode == DS.AnalysisModeType.Values;
			}
			if (m_amenuItems[68] != null)
			{
				m_amenuItems[68].Checked = DS.nAnalysisMode == DS.AnalysisModeType.Gradient;
			}
			if (m_amenuItems[65] != null)
			{
				m_amenuItems[65].Checked = DS.nAnalysisMode == DS.AnalysisModeType.Interval;
			}
			if (m_amenuItems[66] != null)
			{
				m_amenuItems[66].Checked = DS.nAnalysisMode == DS.AnalysisModeType.Difference;
			}
			if (m_amenuItems[67] != null)
			{
				m_amenuItems[67].Checked = DS.nAnalysisMode == DS.AnalysisModeType.Area;
			}
			if (m_amenuItems[69] != null)
			{
				m_amenuItems[69].Checked = DS.bShowStatistics;
			}

			if (m_amenuItems[70] != null)
			{
				m_amenuItems[70].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[71] != null)
			{
				m_amenuItems[71].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[72] != null)
			{
				m_amenuItems[72].Enabled = !DS.bRunning;
			}
			if (m_amenuItems[73] != null)
			{
				m_amenuItems[73].Enabled = !DS.bRunning;
			}
			// The test mode entry can be used during a run only when test mode is on. Otherwise it
			// is enabled only when no run is in progress.
			if (m_amenuItems[76] != null)
			{
				m_amenuItems[76].Checked = m_bInTestMode;
			}
			if (m_amenuItems[76] != null)
			{
				m_amenuItems[76].Enabled = !DS.bRunning || (DS.bRunning && m_bInTestMode);
			}
		}

		/// ***************************************************************************
		/// <summary>Works out which toolbar buttons are visible, enabled and checked.</summary>
		/// ***************************************************************************
		public override void GetToolBarState(ToolStrip ts, ref bool[] abVisible, ref bool[] abEnabled, ref bool[] abChecked)
		{
			// Three passes over ts.Items fill abVisible, abEnabled and abChecked by position. Each
			// array needs at least as many entries as the strip has items. The foreach casts every
			// item to ToolStripButton, so every item must be one.
			int nIndex = 0;
			bool bState;

			// Visibility pass: buttons are hidden unless named here. Start shows when no run is in
			// progress, and always in test mode. Stop shows during a run, but never in test mode.
			// Example: a normal run shows Stop and hides Start.
			foreach (ToolStripButton tsb in ts.Items)
			{
				bState = false;
				if (tsb == m_Parent.m_tsbStart)
				{
					if (!m_bInTestMode)
					{
						bState = !DS.bRunning;
					}
					else
					{
						bState = true;
					}
				}
				else if (tsb == m_Parent.m_tsbStop)
				{
					if (!m_bInTestMode)
					{
						bState = DS.bRunning;
					}
					else
					{
						bState = false;
					}
				}
				else if (tsb == m_Parent.m_tsbHome || tsb == m_Parent.m_tsbNew || tsb == m_Parent.m_tsbGraphOptions
					|| tsb == m_Parent.m_tsbOverlay || tsb == m_Parent.m_tsbValues || tsb == m_Parent.m_tsbInterval
					|| tsb == m_Parent.m_tsbDifference || tsb == m_Parent.m_tsbGradient || tsb == m_Parent.m_tsbArea
					|| tsb == m_Parent.m_tsbNotes || tsb == m_Parent.m_tsbNotesText)
				{
					bState = true;
				}
				abVisible[nIndex] = bState;
				nIndex++;
			}

			nIndex = 0;
			// Enabled pass: buttons are enabled unless named here, so NotesText and Start are
			// always enabled. Home, New, Overlay, Values, Graph Options and Notes are disabled
			// during a run. Gradient, Interval, Difference and Area use the same rules as their
			// menu entries.
			foreach (ToolStripButton tsb in ts.Items)
			{
				bState = true;
				if (tsb == m_Parent.m_tsbHome || tsb == m_Parent.m_tsbNew || tsb == m_Parent.m_tsbOverlay
					|| tsb == m_Parent.m_tsbValues || tsb == m_Parent.m_tsbGraphOptions || tsb == m_Parent.m_tsbNotes)
				{
					bState = !DS.bRunning;
				}
				if (tsb == m_Parent.m_tsbGradient)
				{
					bState = DS.nGraphAxis != DS.GraphAxisType.Sensor && DS.nDataMode != DS.DataModeType.Discrete && !DS.bRunning;
				}
				if (tsb == m_Parent.m_tsbInterval)
				{
					bState = DS.nGraphAxis != DS.GraphAxisType.Sensor && DS.nDataMode != DS.DataModeType.Discrete && !DS.bRunning;
				}
				if (tsb == m_Parent.m_tsbDifference)
				{
					bState = DS.nGraphAxis != DS.GraphAxisType.Sensor && DS.nDataMode != DS.DataModeType.Discrete && !DS.bRunning;
				}
				if (tsb == m_Parent.m_tsbArea)
				{
					bState = DS.nGraphAxis == DS.GraphAxisType.Time && DS.nGraphLine == DS.GraphLineType.Line && !DS.bRunning;
				}
				abEnabled[nIndex] = bState;
				nIndex++;
			}

			nIndex = 0;
			// Checked pass: only the overlay and analysis buttons can be checked. Overlay follows
			// m_bOverlayMode, and each analysis button follows its own DS.nAnalysisMode value.
			foreach (ToolStripButton tsb in ts.Items)
			{
				bState = false;
				if (tsb == m_Parent.m_tsbOverlay)
				{
					bState = m_bOverlayMode;
				}
				if (tsb == m_Parent.m_tsbValues)
				{
					bState = DS.nAnalysisMode == DS.AnalysisModeType.Values;
				}
				if (tsb == m_Parent.m_tsbGradient)
				{
					bState = DS.nAnalysisMode == DS.AnalysisModeType.Gradient;
				}
				if (tsb == m_Parent.m_tsbInterval)
				{
					bState = DS.nAnalysisMode == DS.AnalysisModeType.Interval;
				}
				if (tsb == m_Parent.m_tsbDifference)
				{
					bState = DS.nAnalysisMode == DS.AnalysisModeType.Difference;
				}
				if (tsb == m_Parent.m_tsbArea)
				{
					bState = DS.nAnalysisMode == DS.AnalysisModeType.Area;
				}
				abChecked[nIndex] = bState;
				nIndex++;
			}
		}

		/// ***************************************************************************
		/// <summary>Stops any logging run and the display before leaving the mode.</summary>
		/// ***************************************************************************
		public override void Exit()
		{
			// Stop is called only for a run in progress; StopDisplay runs in every case, after any
			// run has been stopped.
			if (DS.bRunning)
			{
				Stop();
			}
			StopDisplay();
		}
	}
}
