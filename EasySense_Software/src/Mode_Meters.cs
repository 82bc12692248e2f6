/*
 * Runs the live meter display: up to four section windows, each showing one interface channel as a
 * numeric readout, dial, gauge or change view in a quadrant of the parent's centre panel. Start
 * opens the interface and a 500 ms timer whose ticks call ReadSensorValues to refresh the
 * per-channel readings in m_mcr and a downsampled history. SetAllSectionDetails then passes the
 * values, clamped to any overrides, to each section. With the sharing server running, layout and
 * channel data are serialised to viewers; a viewer rebuilds the same sections from those messages
 * instead of reading hardware. Layout and display flags are also saved and loaded.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using System.Threading;
using System.IO;
using System.Globalization;

using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Mode_Meters : ModeBase
	{
		/// <summary>
		/// Channel names, units and ranges are re-read once every this many reads; in between, only
		/// the calibrated value is fetched. At the 500 ms tick that is every 2 seconds.
		/// </summary>
		private const int READ_CAL_TABLE_INTERVAL = 4;

		/// <summary>
		/// Four slots, one per quadrant of the centre panel. The index is the layout position used
		/// by Meters_GetSectionLocation, saved files and viewer messages, and a null slot is free.
		/// </summary>
		private ViewSectionBase[] m_Sections;
		private System.Windows.Forms.Timer m_timer;
		/// <summary>
		/// Channel given to a new section when none is specified. It is set to the first channel
		/// with a sensor at start-up and to the last channel picked in the sensor dialog.
		/// </summary>
		private int m_nLastChoice;

		/// <summary>
		/// True on the first read so channel info is fetched at once. After that, ReadSensorValues
		/// sets it every READ_CAL_TABLE_INTERVAL reads and clears it at the end of each successful
		/// read.
		/// </summary>
		private bool _ReadCalTable = true;
		private int _ReadCalTableCount = 0;

		// Non-time dependent channel data
		private string strName = "";
		/// <summary>
		/// These fields receive the out values of GetAnalogueChannelInfo and
		/// GetAnalogueCalibratedValue in ReadSensorValues. Between info reads they keep the last
		/// channel's values, and they are only compared when the info was just fetched.
		/// </summary>
		private string strUnits = "";
		private float fMax = 100;
		private float fMin = 0;
		private int nDps = 1;
		private int nSensorID = 0;
		private InterfaceBase.SensorClass nSensorClass;
		private float fData = 0;
		private bool bIsNoSensor = true;

		/// <summary>
		/// Whether sections draw their min and max markers. It is copied into each section when the
		/// section is created or the option changes, and is saved as ShowMinMaxOn.
		/// </summary>
		private bool m_bShowMinMaxOn;

		/// <summary>
		/// Latest state of one channel: its name, units, range and decimal places before overrides,
		/// the current value, and the lowest and highest values seen since the last reset or info
		/// change.
		/// </summary>
		private struct MetersCurrentReadings
		{
			public string strName;
			public string strUnits;
			public int nDps;
			public float fRangeXMin;
			public float fRangeXMax;
			public InterfaceBase.SensorClass nSensorClass;
			public float fData;
			public float fDataMin;
			public float fDataMax;
			public bool bIsNoSensor;
		}

		/// <summary>
		/// One entry per interface channel, eight at start. All entries are sent to viewers, but
		/// only the first m_nNumValidChannels are used for dialogs and history.
		/// </summary>
		private MetersCurrentReadings[] m_mcr;
		/// <summary>
		/// Number of channels the interface reported on the last successful read; it starts at the
		/// array length.
		/// </summary>
		private int m_nNumValidChannels;

		/// <summary>
		/// Channel names read from an opened file, indexed by channel; null means the file gave no
		/// name. It is filled between PreOpen and PostOpen.
		/// </summary>
		private string[] m_astrChans;

		/// <summary>
		/// Only the member names are used, as the section type strings stored in sections and
		/// files. The numeric values are not the type codes sent to viewers, which are Change 0,
		/// Dial 1, Gauge 2, Numeric 3.
		/// </summary>
		private enum SectionType : int
		{
			Numeric = 0,
			Dial = 1,
			Change = 2,
			Gauge = 3
		}

		#region Constructor
		/// <summary>
		/// Puts the shared state into meter mode, clears all overrides, turns decimals on and
		/// min/max markers off. No history is built until a read or Start asks for it.
		/// </summary>
		public Mode_Meters(MainFrame parent) : base(parent)
		{
			strName = "";
			strUnits = "";
			fMax = 100;
			nDps = 1;
			bIsNoSensor = true;

			DS.nProgMode = DS.ProgramModeType.Meters;
			DS.Override_Clear();

			m_Parent.SetToolbarStatusText("");

			m_Sections = new ViewSectionBase[4];

			// set initial channel data
			m_mcr = new MetersCurrentReadings[8];

			string strNoName = null, strNoUnits = null;
			float fNoMin = 0, fNoMax = 0;
			int nNoDps = 0;
			InterfaceBase.SensorClass nNoSensorClass = default(InterfaceBase.SensorClass);

			// Each of the eight slots starts as the interface's no-sensor description, with value,
			// min and max at its minimum, until the first read replaces it.
			m_Parent.m_if.GetNoSensorChannelInfo(out strNoName, out strNoUnits, out fNoMin, out fNoMax, out nNoDps,
					out nNoSensorClass);

			for ( int i = 0 ; i < m_mcr.Length ; i++ )
			{
				m_mcr[i].strName = strNoName;
				m_mcr[i].strUnits = strNoUnits;
				m_mcr[i].fRangeXMin = fNoMin;
				m_mcr[i].fRangeXMax = fNoMax;
				m_mcr[i].nDps = nNoDps;
				m_mcr[i].nSensorClass = nNoSensorClass;
				m_mcr[i].fData = fNoMin;
				m_mcr[i].fDataMin = fNoMin;
				m_mcr[i].fDataMax = fNoMin;
				m_mcr[i].bIsNoSensor = true;
			}

			m_nNumValidChannels = m_mcr.Length;

			m_nLastChoice = 0;

			DS.bShowDecimals = true;

			m_bShowMinMaxOn = false;
			bME_MakeNewData = false;
		}
		#endregion

		/// <summary>
		/// Meter mode has no plotting area, so an empty rectangle is returned.
		/// </summary>
		public override System.Drawing.Rectangle GetGraphArea()
		{
			Rectangle r = new Rectangle(0, 0, 0, 0);
			return r;
		}

		#region Menu stuff

		/// <summary>
		/// Builds the File, Edit, Display, Settings, Tools and Help menus, each item tagged with a
		/// LevelOptions index. The four section items on the Display menu call the same handlers as
		/// the matching toolbar buttons, and the set-language item is only added when the language
		/// menu is enabled.
		/// </summary>
		public override void MakeThisMenu()
		{
			AddMenuItem(Menu.TFile, MT.LU("MNU_F_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(Menu.FHome, MT.LU("MNU_F_H"), new System.EventHandler(m_Parent.menuHome_Click), Menu.TFile, LevelOptions.Index.Always);
			AddMenuItem(Menu.FSaveSetup, MT.LU("MNU_F_SS"), new System.EventHandler(m_Parent.menuWRSave_Click), Menu.TFile, LevelOptions.Index.SaveSetup);
			AddMenuItem(Menu.Separator, null, null, Menu.TFile, LevelOptions.Index.Always);

			AddMenuItem(Menu.FPrint, MT.LU("MNU_F_P"), null, Menu.TFile, LevelOptions.Index.Print);
			AddMenuItem(Menu.FPPageSetup, MT.LU("MNU_F_P_PS"), new System.EventHandler(this.menuPageSetup_Click), Menu.FPrint, LevelOptions.Index.Print);
			AddMenuItem(Menu.FPPrintGraph, MT.LU("MNU_F_P_P"), new System.EventHandler(this.menuPrint_Click), Menu.FPrint, LevelOptions.Index.Print);
			AddMenuItem(Menu.FPPreviewGraph, MT.LU("MNU_F_P_PP"), new System.EventHandler(this.menuPrintPreview_Click), Menu.FPrint, LevelOptions.Index.Print);
			AddMenuItem(Menu.Separator, null, null, Menu.TFile, LevelOptions.Index.Always);

			AddMenuItem(Menu.FInterface, MT.LU("MNU_F_I"), new System.EventHandler(m_Parent.menuSelInt_Click), Menu.TFile, LevelOptions.Index.Interface);
			AddMenuItem(Menu.Separator, null, null, Menu.TFile, LevelOptions.Index.Always);

			AddMenuItem(Menu.FExit, MT.LU("MNU_F_EX"), new System.EventHandler(m_Parent.menuExit_Click), Menu.TFile, LevelOptions.Index.Always);

			AddMenuItem(Menu.TEdit, MT.LU("MNU_E_POP"), null, Menu.NullItem, LevelOptions.Index.Always);

			AddMenuItem(Menu.ECCopyWindow, MT.LU("MNU_E_CW"), new System.EventHandler(m_Parent.menuCopyWindow_Click), Menu.TEdit, LevelOptions.Index.CopyWindow);
			AddMenuItem(Menu.ETransferToGraph, MT.LU("MNU_E_TTG"), new System.EventHandler(m_Parent.menuTransferToGraph_Click), Menu.TEdit, LevelOptions.Index.TransferGraph);

			AddMenuItem(Menu.TDisplay, MT.LU("MNU_D_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(Menu.DYAxisOptions, MT.LU("MNU_D_YO"), new System.EventHandler(menuChannelOptions_Click), Menu.TDisplay, LevelOptions.Index.YAxisOptions);
			AddMenuItem(Menu.DDisplayOptions, MT.LU("MNU_D_DO"), new System.EventHandler(menuChannelColours_Click), Menu.TDisplay, LevelOptions.Index.DisplayOptions);

			AddMenuItem(Menu.Separator, null, null, Menu.TDisplay, LevelOptions.Index.Always);

			AddMenuItem(Menu.DShowMinMax, MT.LU("MNU_D_SMM"), new System.EventHandler(menuShowMinMax_Click), Menu.TDisplay, LevelOptions.Index.Always);
			AddMenuItem(Menu.DResetMinMax, MT.LU("MNU_D_RMM"), new System.EventHandler(menuResetMinMax_Click), Menu.TDisplay, LevelOptions.Index.ResetMinMax);

			AddMenuItem(Menu.Separator, null, null, Menu.TDisplay, LevelOptions.Index.Always);

			AddMenuItem(Menu.DChanges, MT.LU("MNU_D_MC"), new System.EventHandler(menuChanges_Click), Menu.TDisplay, LevelOptions.Index.Always);
			AddMenuItem(Menu.DGauge, MT.LU("MNU_D_MG"), new System.EventHandler(menuGauge_Click), Menu.TDisplay, LevelOptions.Index.Always);
			AddMenuItem(Menu.DDial, MT.LU("MNU_D_MD"), new System.EventHandler(menuDial_Click), Menu.TDisplay, LevelOptions.Index.Always);
			AddMenuItem(Menu.DNumeric, MT.LU("MNU_D_MN"), new System.EventHandler(menuNumeric_Click), Menu.TDisplay, LevelOptions.Index.Always);

			AddMenuItem(Menu.TSettings, MT.LU("MNU_S_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(Menu.SSensorConfig, MT.LU("MNU_S_SC"), new System.EventHandler(m_Parent.menuSensConf_Click), Menu.TSettings, LevelOptions.Index.SensorConfig);

			if ( LanguageObjects.ShowLanguageMenu )
			{
				AddMenuItem(Menu.Separator, null, null, Menu.TSettings, LevelOptions.Index.Always);
				AddMenuItem(Menu.SSetLanguage, MT.LU("MNU_S_SETLAN"), new System.EventHandler(m_Parent.menuSetLanguage_Click), Menu.TSettings, LevelOptions.Index.Always);
			}

			AddMenuItem(Menu.TTools, MT.LU("MNU_T_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(Menu.TNotes, MT.LU("MNU_T_N"), new System.EventHandler(m_Parent.menuComment_Click), Menu.TTools, LevelOptions.Index.Notes);

			BaseMakeHelpMenu();

			// append these items to menus
			m_msMain = new MenuStrip();
			// The top-level order on the strip follows the order of these Add calls.
			m_msMain.Items.Add(m_amenuItems[(int) Menu.TFile]);
			m_msMain.Items.Add(m_amenuItems[(int) Menu.TEdit]);
			m_msMain.Items.Add(m_amenuItems[(int) Menu.TDisplay]);
			m_msMain.Items.Add(m_amenuItems[(int) Menu.TSettings]);
			m_msMain.Items.Add(m_amenuItems[(int) Menu.TTools]);
			m_msMain.Items.Add(m_amenuItems[(int) Menu.THelp]);

			BaseAddLevelMenuItemAndRemovedDuplicateSeparators();
		}

		/// <summary>
		/// Interface, sensor configuration and language changes are disabled while logging runs.
		/// Copy, transfer and notes items are disabled on a viewer (SSClient.Started). Each entry
		/// is null-checked because an item may not have been created for this mode.
		/// </summary>
		public override void SetMenuGreyStates()
		{
			if ( m_amenuItems[(int) Menu.FInterface] != null )
				m_amenuItems[(int) Menu.FInterface].Enabled = !DS.bRunning;

			if ( m_amenuItems[(int) Menu.SSensorConfig] != null )
				m_amenuItems[(int) Menu.SSensorConfig].Enabled = !DS.bRunning;

			if ( m_amenuItems[(int) Menu.SSetLanguage] != null )
				m_amenuItems[(int) Menu.SSetLanguage].Enabled = !DS.bRunning;

			if ( m_amenuItems[(int) Menu.DShowMinMax] != null )
				m_amenuItems[(int) Menu.DShowMinMax].Checked = m_bShowMinMaxOn;

			if ( m_amenuItems[(int) Menu.ECCopyWindow] != null )
				m_amenuItems[(int) Menu.ECCopyWindow].Enabled = !SSClient.Started;

			if ( m_amenuItems[(int) Menu.ECCopyData] != null )
				m_amenuItems[(int) Menu.ECCopyData].Enabled = !SSClient.Started;

			if ( m_amenuItems[(int) Menu.ETransferToGraph] != null )
				m_amenuItems[(int) Menu.ETransferToGraph].Enabled = !SSClient.Started;

			if ( m_amenuItems[(int) Menu.TNotes] != null )
				m_amenuItems[(int) Menu.TNotes].Enabled = !SSClient.Started;
		}

		/// <summary>
		/// Fills three arrays by position in ts.Items, so each array needs at least as many
		/// elements as the strip has items. Start shows only when stopped and Stop only when
		/// running; the section, home, options, transfer and notes buttons always show, and all
		/// others are hidden. Home and transfer are disabled while running, the four section
		/// buttons and transfer are disabled on a viewer, and no button is ever checked.
		/// </summary>
		public override void GetToolBarState(ToolStrip ts, ref bool[] abVisible, ref bool[] abEnabled, ref bool[] abChecked)
		{
			int nIndex = 0;
			bool bFlag;

			// do visible states
			foreach ( ToolStripButton tsb in ts.Items )
			{
				bFlag = false;
				if ( tsb == m_Parent.m_tsbStart )
				{
					bFlag = !DS.bRunning;
				}
				else if ( tsb == m_Parent.m_tsbStop )
				{
					bFlag = DS.bRunning;
				}
				else if ( tsb == m_Parent.m_tsbChanges || tsb == m_Parent.m_tsbGauge ||
					tsb == m_Parent.m_tsbDial || tsb == m_Parent.m_tsbNumeric ||
					tsb == m_Parent.m_tsbHome || tsb == m_Parent.m_tsbGraphOptions ||
					tsb == m_Parent.m_tsbTransferToGraph || tsb == m_Parent.m_tsbNotes
					|| tsb == m_Parent.m_tsbNotesText )
				{
					bFlag = true;
				}

				abVisible[nIndex] = bFlag;
				nIndex++;
			}

			// do enabled states
			nIndex = 0;
			foreach ( ToolStripButton tsb in ts.Items )
			{
				bFlag = true;
				if ( tsb == m_Parent.m_tsbHome || tsb == m_Parent.m_tsbTransferToGraph )
				{
					bFlag = !DS.bRunning;
				}
				if ( SSClient.Started )
				{
					if ( tsb == m_Parent.m_tsbChanges || tsb == m_Parent.m_tsbGauge ||
						tsb == m_Parent.m_tsbDial || tsb == m_Parent.m_tsbNumeric ||
						tsb == m_Parent.m_tsbTransferToGraph )
					{
						bFlag = false;
					}
				}

				abEnabled[nIndex] = bFlag;
				nIndex++;
			}

			// do checked states
			nIndex = 0;
			foreach ( ToolStripButton tsb in ts.Items )
			{
				bFlag = false;

				abChecked[nIndex] = bFlag;
				nIndex++;
			}

		}

		#endregion

		#region Exit code

		/// <summary>
		/// Stops logging if it is still running, then closes every section window and drops the
		/// section, reading and file-name arrays. Methods that walk those arrays would meet null
		/// afterward.
		/// </summary>
		public override void Exit()
		{
			// just in case
			if ( DS.bRunning )
				Stop();

			StopDisplay();

			for ( int i = 0 ; i < m_Sections.Length ; i++ )
			{
				if ( m_Sections[i] != null )
					m_Sections[i].Close();
			}

			m_Sections = null;

			m_mcr = null;

			m_astrChans = null;
		}

		#endregion

		#region Opening code

		/// <summary>
		/// Empties the centre panel, which also removes any section windows from it, before the
		/// base redisplay. The slots in m_Sections are left as they are.
		/// </summary>
		public override void Redisplay()
		{
			m_Parent.CentrePanel.SuspendLayout();
			m_Parent.CentrePanel.Controls.Clear();
			m_Parent.CentrePanel.Focus();
			m_Parent.CentrePanel.ResumeLayout(true);

			base.Redisplay();
		}

		// returns true if read fine, false otherwise
		public override bool InitialRead()
		{
			// Processes pending window messages before the interface is opened.
			Application.DoEvents();

			// Returns true only when this is not a viewer, the interface opened and one read
			// succeeded. The read passes false, so no history sample is added and no override is
			// cleared. The interface is closed in every case, including when Open failed.
			bool bError;
			// A viewer reads no logger of its own: the sharer sends the readings.
			if ( !SSClient.Started && m_Parent.m_if.Open() )
			{
				// try and read
				if ( ReadSensorValues(false) )
				{
					bError = false;
				}
				else
				{
					bError = true;
				}
			}
			else
			{
				bError = true;
			}
			m_Parent.m_if.Close();

			return (!bError);
		}

		/// <summary>
		/// Picks the first channel that has a sensor as m_nLastChoice, leaving it unchanged if none
		/// does. It then shows a Numeric section in the first free slot on that channel and starts
		/// logging. Nothing happens if the first read fails.
		/// </summary>
		public void InitalOpenSuitableChannelAndStart()
		{
			if ( InitialRead() )
			{
				// first, see if any channel has sensor on it
				int i, nFirst;
				nFirst = -1;
				for ( i = 0 ; i < m_nNumValidChannels ; i++ )
				{
					if ( !m_mcr[i].bIsNoSensor )
					{
						nFirst = i;
						break;
					}
				}

				if ( nFirst != -1 )
					m_nLastChoice = nFirst;

				// display
				Meters_AddSection(Mode_Meters.SectionType.Numeric.ToString(), -1, -1, false);

				// and start
				Start();
			}
		}

		#endregion

		#region Small Screen (SSXXX) code - Saving and Restoring for run/stop (NOT open/save)
		//----------------------------------------------------------------------
		//----------------------------------------------------------------------
		//----------------------------------------------------------------------
		//----------------------------------------------------------------------
		// SSXXX - SM STUFF!

		public void PushCurrentState()
		{
			// Snapshots each slot's type, position, channel and full-screen flag into DS.amseSave,
			// with a null type for empty slots, so PopCurrentState can rebuild the same layout.
			// The current override list is moved aside and a fresh empty list takes its place.
			DS.amseSave = new DS.MetersStackEntry[m_Sections.Length];

			for ( int i = 0 ; i < m_Sections.Length ; i++ )
			{
				if ( m_Sections[i] != null )
				{
					DS.amseSave[i] = new DS.MetersStackEntry(m_Sections[i].strSectionType,
						i, m_Sections[i].nChannel, m_Sections[i].FullScreen);
				}
				else
				{
					DS.amseSave[i] = new DS.MetersStackEntry(null, 0, 0, false);
				}
			}

			DS.alMeterSaveOverrides = DS.alOverrides;
			DS.alOverrides = new ArrayList();
		}

		/// <summary>
		/// Must follow PushCurrentState. It restores the saved override list and re-adds each saved
		/// section at its old position through Meters_AddSection, which also tells viewers. Because
		/// the positions are given, a request made while all four slots are filled returns without
		/// a message.
		/// </summary>
		public void PopCurrentState()
		{
			// restore time overrides
			DS.alOverrides = DS.alMeterSaveOverrides;
			DS.alMeterSaveOverrides = null;

			// add back
			for ( int n = 0 ; n < m_Sections.Length ; n++ )
			{
				if ( DS.amseSave[n].m_strName != null )
				{
					Meters_AddSection(DS.amseSave[n].m_strName, DS.amseSave[n].m_nPosition,
						DS.amseSave[n].m_nChannel, DS.amseSave[n].m_bFullSize);
				}
			}
		}

		public override void SSServer_SendNewSetup(SSServer.ToClients nToClients)
		{
			if (!SSServer.ServerStarted)
				return;
		}

		private void SSMeter_AddSection(int nSectionIndex)
		{
			if (!SSServer.ServerStarted)
				return;

			if (m_Sections[nSectionIndex] == null)
				return;

			// Wire type codes are Change 0, Dial 1, Gauge 2, Numeric 3, matching
			// SSClient_NewMeterSection on the viewer; they differ from the SectionType values. A
			// new section is followed by a full channel data message so the viewer can fill it.
			int nType = 0;
			if (m_Sections[nSectionIndex].strSectionType == SectionType.Change.ToString())
				nType = 0;
			else if (m_Sections[nSectionIndex].strSectionType == SectionType.Dial.ToString())
				nType = 1;
			else if (m_Sections[nSectionIndex].strSectionType == SectionType.Gauge.ToString())
				nType = 2;
            else if (m_Sections[nSectionIndex].strSectionType == SectionType.Numeric.ToString())
				nType = 3;

			SSSerialise.NewMeterSection NMS = new SSSerialise.NewMeterSection(nSectionIndex,
				nType, m_Sections[nSectionIndex].FullScreen,
				m_Sections[nSectionIndex].nChannel);

			byte [] aData = SSSerialise.SeMetersNewSection(NMS);
			SSServer.NotifyClients(aData);

			SSGraphSendChannelData();
		}

		private void SSMeter_CloseSection(int nSectionIndex)
		{
			byte [] abData = SSSerialise.SeMetersCloseSection(nSectionIndex);
			SSServer.NotifyClients(abData);
		}

		/// <summary>
		/// Tells viewers that logging has begun and marks them busy through the parent;
		/// SSMeterModeStopLogging reverses both. Both return at once when the server is not
		/// running.
		/// </summary>
		public void SSMeterModeStartLogging()
		{
			if (!SSServer.ServerStarted)
				return;

			byte [] abData = SSSerialise.SeMetersStartLogging();
			SSServer.NotifyClients(abData);

			m_Parent.DoSSServer_SetViewerBusyState(true, "", "");
		}

		public void SSMeterModeStopLogging()
		{
			if (!SSServer.ServerStarted)
				return;

			byte [] abData = SSSerialise.SeMetersStopLogging();
			SSServer.NotifyClients(abData);

			m_Parent.DoSSServer_SetViewerBusyState(false, "", "");

		}

		/// <summary>
		/// Sends every entry of m_mcr as one message, not only the valid channels. It is called
		/// after each timer read, after option and min/max changes and after a channel choice, so
		/// viewers mirror the values the server shows.
		/// </summary>
		public void SSGraphSendChannelData()
		{
			if (!SSServer.ServerStarted)
				return;

			if (m_mcr == null)
				return;

			SSSerialise.MeterChannelData [] aMCD = new SSSerialise.MeterChannelData[m_mcr.Length];
			for (int i = 0; i < m_mcr.Length; i++)
			{
				SSSerialise.MeterChannelData M = new SSSerialise.MeterChannelData(m_mcr[i].strName, m_mcr[i].strUnits, m_mcr[i].nDps, m_mcr[i].nSensorClass, m_mcr[i].fData, m_mcr[i].fRangeXMin, m_mcr[i].fRangeXMax, m_mcr[i].fDataMin, m_mcr[i].fDataMax, m_mcr[i].bIsNoSensor);
				aMCD[i] = M;
			}

			byte [] aData = SSSerialise.SeMetersChannelData(aMCD);

			SSServer.NotifyClients(aData);
		}

		/// <summary>
		/// Sends the slot's current channel, type code and full-screen flag so a viewer can update
		/// its existing section. The viewer drops the message if that slot is empty there.
		/// </summary>
		private void SSMeter_ChangeSection(int nSectionIndex)
		{
			if (!SSServer.ServerStarted)
				return;

			if (m_Sections[nSectionIndex] == null)
				return;

			int nType = 0;
			if (m_Sections[nSectionIndex].strSectionType == SectionType.Change.ToString())
				nType = 0;
			else if (m_Sections[nSectionIndex].strSectionType == SectionType.Dial.ToString())
				nType = 1;
			else if (m_Sections[nSectionIndex].strSectionType == SectionType.Gauge.ToString())
				nType = 2;
            else if (m_Sections[nSectionIndex].strSectionType == SectionType.Numeric.ToString())
				nType = 3;

			SSSerialise.NewMeterSection NMS = new SSSerialise.NewMeterSection(nSectionIndex, nType, m_Sections[nSectionIndex].FullScreen, m_Sections[nSectionIndex].nChannel);

			byte [] aData = SSSerialise.SeMetersChangeSection(NMS);
			SSServer.NotifyClients(aData);
		}

		/// <summary>
		/// Describes each filled slot first and then all channel data, so a viewer creates its
		/// sections before the values arrive. With ToClients.All every client gets the messages;
		/// otherwise only newly connected clients do.
		/// </summary>
		public override void SSServer_SendCurrentState(SSServer.ToClients nToClients)
		{
			if (!SSServer.ServerStarted)
				return;

			for (int i = 0; i < m_Sections.Length; i ++)
			{
				if (m_Sections[i] != null)
				{
					int nType = 0;
					if (m_Sections[i].strSectionType == SectionType.Change.ToString())
						nType = 0;
					else if (m_Sections[i].strSectionType == SectionType.Dial.ToString())
						nType = 1;
					else if (m_Sections[i].strSectionType == SectionType.Gauge.ToString())
						nType = 2;
                    else if (m_Sections[i].strSectionType == SectionType.Numeric.ToString())
						nType = 3;

					SSSerialise.NewMeterSection NMS = new SSSerialise.NewMeterSection(i, nType, m_Sections[i].FullScreen, m_Sections[i].nChannel);

					if (nToClients == SSServer.ToClients.All)
					{
						byte [] aData = SSSerialise.SeMetersNewSection(NMS);
						SSServer.NotifyClients(aData);
					}
					else
					{
						byte [] aData = SSSerialise.SeMetersNewSection(NMS);
						SSServer.NotifyNewClients(aData);
					}
				}
			}

			if (m_mcr == null)
				return;

			SSSerialise.MeterChannelData [] aMCD = new SSSerialise.MeterChannelData[m_mcr.Length];
			for (int i = 0; i < m_mcr.Length; i ++)
			{
				SSSerialise.MeterChannelData M = new SSSerialise.MeterChannelData(m_mcr[i].strName, m_mcr[i].strUnits, m_mcr[i].nDps, m_mcr[i].nSensorClass, m_mcr[i].fData, m_mcr[i].fRangeXMin, m_mcr[i].fRangeXMax, m_mcr[i].fDataMin, m_mcr[i].fDataMax, m_mcr[i].bIsNoSensor);
				aMCD[i] = M;
			}

			byte [] aData1 = SSSerialise.SeMetersChannelData(aMCD);

			if (nToClients == SSServer.ToClients.All)
			{
				SSServer.NotifyClients(aData1);
			}
			else
			{
				SSServer.NotifyNewClients(aData1);
			}
		}

		public override void SSClient_HandleEvent(byte[] abData)
		{
			// Byte 9 of each message holds its message type. Types not listed here are ignored on
			// the viewer, and so are the logging start and stop notices.
			switch ((SSSerialise.SSMessages) abData[9])
			{
				case SSSerialise.SSMessages.MeterNewSection:
				{
					SSSerialise.NewMeterSection NMS;
					SSSerialise.DeMetersNewSection(abData, out NMS);
					SSClient_NewMeterSection(NMS);
					break;
				}

				case SSSerialise.SSMessages.MeterCloseSection :
				{
					int nSection;
					SSSerialise.DeMetersCloseSection(abData, out nSection);
					SSClient_CloseMeterSection(nSection);
					break;
				}

				case SSSerialise.SSMessages.MeterSendChannelData :
				{
					SSSerialise.MeterChannelData [] aMCD;
					SSSerialise.DeMetersChannelData(abData, out aMCD);
					SSClient_UpdateChannelData(aMCD);
					break;
				}

				case SSSerialise.SSMessages.MeterChangeSection:
				{
					SSSerialise.NewMeterSection NMS;
					SSSerialise.DeMetersChangeSection(abData, out NMS);
					SSClient_ChangeMeterSection(NMS);
					break;
				}

				case SSSerialise.SSMessages.MetersStartLogging:
				break;

				case SSSerialise.SSMessages.MetersStopLogging:
				break;
			}
		}


		/// <summary>
		/// Bounds checks for indexes taken from incoming messages, so an out-of-range value is
		/// dropped instead of indexing past the arrays.
		/// </summary>
		private bool SSClient_IsValidSection(int nIndex)
		{
			return m_Sections != null && nIndex >= 0 && nIndex < m_Sections.Length;
		}

		private bool SSClient_IsValidChannel(int nChannel)
		{
			return m_mcr != null && nChannel >= 0 && nChannel < m_mcr.Length;
		}

		/// <summary>
		/// Builds a viewer section from a message using the server's type codes (0 Change, 1 Dial,
		/// 2 Gauge, 3 Numeric); an unknown code leaves the slot untouched. The section gets no
		/// close, resize or channel-choice handlers, and its control and maximise boxes are
		/// removed, so the viewer cannot change the layout. Its values are filled in by the next
		/// channel data message.
		/// </summary>
		private void SSClient_NewMeterSection(SSSerialise.NewMeterSection NMS)
		{
			if (!SSClient_IsValidSection(NMS.Index) || !SSClient_IsValidChannel(NMS.DataChannel))
				return;

			if (NMS.Type == 0)
			{
				m_Sections[NMS.Index] = new ViewSectionChange();

			}
			else if (NMS.Type == 1)
			{
				m_Sections[NMS.Index] = new ViewSectionDial();
			}
			else if (NMS.Type == 2)
			{
				m_Sections[NMS.Index] = new ViewSectionGauge();
			}
			else if (NMS.Type == 3)
			{
                m_Sections[NMS.Index] = new ViewSectionNumeric();
			}
			else
				return;

			string foo;
			foo = m_Sections[NMS.Index].ToString();
			m_Sections[NMS.Index].strSectionType = foo;
			m_Sections[NMS.Index].nChannel = NMS.DataChannel;
			m_Sections[NMS.Index].DisplayColor = DS.GetChannelColour(m_Sections[NMS.Index].nChannel);
			m_Sections[NMS.Index].Bounds = Meters_GetSectionLocation(NMS.Index, m_Parent.CentrePanel.ClientRectangle);
			m_Sections[NMS.Index].FullScreen = NMS.FullScreen;
			m_Sections[NMS.Index].ControlBox = false;
			m_Sections[NMS.Index].MaximizeBox = false;

			m_Parent.CentrePanel.Controls.Add(m_Sections[NMS.Index]);
			m_Sections[NMS.Index].Show();
		}

		private void SSClient_CloseMeterSection(int nSection)
		{
			if (SSClient_IsValidSection(nSection) && m_Sections[nSection] != null)
			{
				m_Sections[nSection].Visible = false;
				m_Parent.CentrePanel.Controls.Remove(m_Sections[nSection]);
				m_Sections[nSection] = null;
			}

			m_Parent.CentrePanel.Focus();
		}

		/// <summary>
		/// Rebuilds m_mcr when it is missing or its length differs from the message, then copies
		/// every field of each channel in message order and refreshes all sections.
		/// </summary>
		private void SSClient_UpdateChannelData(SSSerialise.MeterChannelData [] aMCD)
		{
			bool bFlag = false;

			if (m_mcr == null)
				bFlag = true;

			if (!bFlag)
			{
				if (m_mcr.Length != aMCD.Length)
				{
					bFlag = true;
				}
			}

			if (bFlag)
			{
				m_mcr = new MetersCurrentReadings[aMCD.Length];
			}

			int i = 0;
			foreach (SSSerialise.MeterChannelData M in aMCD)
			{
				m_mcr[i].strName = M.Name;
				m_mcr[i].strUnits = M.Units;
				m_mcr[i].nDps = M.Dps;
				m_mcr[i].fRangeXMin = M.RangeMin;
				m_mcr[i].fRangeXMax = M.RangeMax;
				m_mcr[i].nSensorClass = M.SensorClass;
				m_mcr[i].fData = M.Data;
				m_mcr[i].fDataMin = M.DataMin;
				m_mcr[i].fDataMax = M.DataMax;
				m_mcr[i].bIsNoSensor = M.IsNoSensor;
				i++;
			}

			SetAllSectionDetails();
		}

		/// <summary>
		/// Updates a viewer section's channel, colour and full-screen flag; its type is not
		/// changed. Messages for an empty slot or a bad channel are dropped.
		/// </summary>
		private void SSClient_ChangeMeterSection(SSSerialise.NewMeterSection NMS)
		{
			if (!SSClient_IsValidSection(NMS.Index) || m_Sections[NMS.Index] == null
				|| !SSClient_IsValidChannel(NMS.DataChannel))
				return;

			m_Sections[NMS.Index].nChannel = NMS.DataChannel;
			m_Sections[NMS.Index].DisplayColor = DS.GetChannelColour(m_Sections[NMS.Index].nChannel);
			m_Sections[NMS.Index].FullScreen = NMS.FullScreen;

			SetAllSectionDetails();
		}
		//----------------------------------------------------------------------
		//----------------------------------------------------------------------
		//----------------------------------------------------------------------
		//----------------------------------------------------------------------
		#endregion

		#region Standard processing

		public override void Resize(object sender, EventArgs e)
		{
			// bug fix - return if minimised
			Form fIn;
			fIn = (Form) sender;
			if (!fIn.Visible)
				return;
			if (fIn.WindowState == System.Windows.Forms.FormWindowState.Minimized)
				return;

			bool bIsMax;

			for (int i = 0 ; i < m_Sections.Length ; i++)
			{
				if (m_Sections[i] != null)
				{
					// A maximised section is set back to normal before its bounds change, so the
					// new quadrant bounds apply to its normal state, and it is then maximised
					// again.
					bIsMax = false;
					if (m_Sections[i].WindowState == FormWindowState.Maximized)
					{
						bIsMax = true;
						m_Sections[i].WindowState = FormWindowState.Normal;
					}
					m_Sections[i].Bounds = Meters_GetSectionLocation(i, m_Parent.CentrePanel.ClientRectangle);
					if (bIsMax)
					{
						m_Sections[i].WindowState = FormWindowState.Maximized;
					}
					m_Sections[i].Invalidate();
				}
			}
		}

		/// <summary>
		/// Routes toolbar clicks to Start, Stop or the same handlers the Display menu uses; other
		/// buttons are not handled here.
		/// </summary>
		public override void HandleToolbar(System.Object sender, System.EventArgs e)
		{
			if (sender == m_Parent.m_tsbStart)
				Start();
			else if (sender == m_Parent.m_tsbStop)
				Stop();

			else if (sender == m_Parent.m_tsbChanges)
				menuChanges_Click(sender, e);
			else if (sender == m_Parent.m_tsbGauge)
				menuGauge_Click(sender, e);
			else if (sender == m_Parent.m_tsbDial)
				menuDial_Click(sender, e);
			else if (sender == m_Parent.m_tsbNumeric)
				menuNumeric_Click(sender, e);
			else if (sender == m_Parent.m_tsbGraphOptions)
				menuChannelOptions_Click(sender, e);
		}

		private void menuChanges_Click(System.Object sender, System.EventArgs e)
		{
			Meters_AddSection(SectionType.Change.ToString(), -1, -1, false);
		}

		private void menuGauge_Click(System.Object sender, System.EventArgs e)
		{
			Meters_AddSection(SectionType.Gauge.ToString(), -1, -1, false);
		}

		private void menuDial_Click(System.Object sender, System.EventArgs e)
		{
			Meters_AddSection(SectionType.Dial.ToString(), -1, -1, false);
		}

		private void menuNumeric_Click(System.Object sender, System.EventArgs e)
		{
            Meters_AddSection(SectionType.Numeric.ToString(), -1, -1, false);
		}

		private void menuChannelOptions_Click(System.Object sender, System.EventArgs e)
		{
			DoDisplayOptions(DialogDisplayOptions.InitialScreen.ChannelOptions);
		}

		private void menuChannelColours_Click(System.Object sender, System.EventArgs e)
		{
			DoDisplayOptions(DialogDisplayOptions.InitialScreen.DisplayOptions);
		}

		/// <summary>
		/// Fills the options dialog with the names, colours, ranges and decimal places of the first
		/// m_nNumValidChannels channels, all before overrides, plus the current override array. The
		/// result is applied only if the user presses OK.
		/// </summary>
		private void DoDisplayOptions(DialogDisplayOptions.InitialScreen nScreen)
		{
			DialogDisplayOptions dlg = new DialogDisplayOptions(DialogDisplayOptions.DialogueUse.Meters);

			string [] astrNames = new string[m_nNumValidChannels];
			Color [] rgbColours = new Color[m_nNumValidChannels];
			float [] afRange0 = new float[m_nNumValidChannels];
			float [] afRange1 = new float[m_nNumValidChannels];
			int [] anDps = new int[m_nNumValidChannels];

			int i;
			for (i = 0; i < m_nNumValidChannels; i++)
			{
				astrNames[i] = m_mcr[i].strName;

				rgbColours[i] = DS.GetChannelColour(i);

				afRange0[i] = m_mcr[i].fRangeXMin;
				afRange1[i] = m_mcr[i].fRangeXMax;
				anDps[i] = m_mcr[i].nDps;
			}

			dlg.SetDetails(astrNames, rgbColours, afRange0, afRange1, anDps);

			DS.OverrideData [] aODData = new DS.OverrideData[m_nNumValidChannels];
			DS.Override_GetOverrideArray(ref aODData);
			dlg.OverrideData = aODData;

			dlg.ShowDecimals = DS.bShowDecimals;

			dlg.Screen = nScreen;

			if ( dlg.ShowDialog() == DialogResult.OK )
			{
				DoDisplayUpdate(dlg);
			}
		}

		/// <summary>
		/// Stores each channel colour, then clears every override and re-sets only those the dialog
		/// filled; a null name or a NaN min or max means no override. Sections are then refreshed
		/// with the new ranges, viewers are sent the data, and each section's colour and min/max
		/// flag are updated.
		/// </summary>
		private void DoDisplayUpdate(DialogDisplayOptions dlg)
		{
			Color [] aColours;

			dlg.GetDetails(out aColours);

			int i;
			for (i = 0; i < m_nNumValidChannels; i++)
			{
				DS.SetChannelColour(i, aColours[i]);
			}

			DS.OverrideData [] aODData = dlg.OverrideData;

			DS.Override_Clear();
			for (i = 0; i < aODData.Length; i++)
			{
				if (aODData[i].strName != null)
					DS.Override_SetString(i, aODData[i].strName);

				if (!float.IsNaN(aODData[i].fMin))
					DS.Override_SetMin(i, aODData[i].fMin);

				if (!float.IsNaN(aODData[i].fMax))
					DS.Override_SetMax(i, aODData[i].fMax);
			}

			SetAllSectionDetails();
			SSGraphSendChannelData();

			DS.bShowDecimals = dlg.ShowDecimals;

			int j;
			for (j = 0; j < m_Sections.Length; j++)
			{
				if (m_Sections[j] != null)
				{
					m_Sections[j].ShowMinMax = m_bShowMinMaxOn;
					m_Sections[j].DisplayColor = DS.GetChannelColour(m_Sections[j].nChannel);
					m_Sections[j].Invalidate();
				}
			}

			m_Parent.SetToolbarAndMenuState();

		}

		/// <summary>
		/// Sets each valid channel's min and max to its current value, so the markers restart from
		/// the present reading.
		/// </summary>
		private void menuResetMinMax_Click(System.Object sender, System.EventArgs e)
		{
			for (int i = 0; i < m_nNumValidChannels; i ++)
			{
				m_mcr[i].fDataMin = m_mcr[i].fDataMax = m_mcr[i].fData;
			}
			SetAllSectionDetails();
			SSGraphSendChannelData();
		}

		/// <summary>
		/// Toggles the markers on every section; the menu check mark follows through
		/// SetToolbarAndMenuState, which reads m_bShowMinMaxOn in SetMenuGreyStates.
		/// </summary>
		private void menuShowMinMax_Click(System.Object sender, System.EventArgs e)
		{
			m_bShowMinMaxOn = ! m_bShowMinMaxOn;

			for ( int i = 0 ; i < m_Sections.Length ; i++ )
			{
				if ( m_Sections[i] != null )
				{
					m_Sections[i].ShowMinMax = m_bShowMinMaxOn;
					m_Sections[i].Invalidate();
				}
			}

			m_Parent.SetToolbarAndMenuState();

		}

		/// <summary>
		/// Runs when a section asks to change its channel. It finds the section's slot, fills the
		/// sensor dialog with every valid channel numbered from 1 and named after overrides, and
		/// opens the dialog at the click point.
		/// </summary>
		private void Meters_OnChangeRangeHandler(System.Object sensor, MouseEventArgs e)
		{
			// first, find position
			int i, nPos;
			nPos = -1;
			for (i = 0; i < m_Sections.Length; i++)
			{
				if (m_Sections[i] == sensor)
				{
					nPos = i;
					break;
				}
			}

			if (nPos == -1)
				return;

			// get dialog & set up
			DialogMetersSensor dlg = new DialogMetersSensor();
			dlg.NumSelections = m_nNumValidChannels;
			dlg.Selection = m_Sections[nPos].nChannel;
			for (int j = 0; j < m_nNumValidChannels; j ++)
			{
				string strName;
				float fMin = 0, fMax = 0;
				strName = m_mcr[j].strName;
				// Only the overridden name is used here; fMin and fMax just give the call
				// somewhere to write.
				DS.Override_Override(j, ref strName, ref fMin, ref fMax);
				string strDesc = string.Format(MT.LU("DLG_MTS_S3"), (j+1), strName);
				dlg.SetSensorName(j, strDesc);
			}

			// position
			Point pt = new Point(m_Parent.Location.X
						+ System.Windows.Forms.SystemInformation.FrameBorderSize.Width
						+ m_Parent.CentrePanel.Location.X + 
						((ViewSectionBase) sensor).Location.X + e.X,
				m_Parent.Location.Y + System.Windows.Forms.SystemInformation.FrameBorderSize.Height
						+ System.Windows.Forms.SystemInformation.CaptionHeight
						+ System.Windows.Forms.SystemInformation.MenuHeight
						+ m_Parent.CentrePanel.Location.Y
						+ ((ViewSectionBase) sensor).Location.Y + e.Y);

			// The screen point adds up the parent's position, frame border, caption and menu
			// heights, the centre panel's and the section's offsets, and the mouse position within
			// the section.
			dlg.Location = pt;

			// do dialog
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				// On OK the section takes the chosen channel and its colour, and the choice
				// becomes the default for new sections. Viewers then get the changed section and
				// the current data.
				m_Sections[nPos].DisplayColor = DS.GetChannelColour(dlg.Selection);
				m_Sections[nPos].nChannel = dlg.Selection;
				m_nLastChoice = dlg.Selection;
				SetAllSectionDetails();

				SSMeter_ChangeSection(nPos);
				SSGraphSendChannelData();
			}
		}

		/// <summary>
		/// Each resize of a section is sent to viewers as a section change carrying its full-screen
		/// flag; senders that are not in a slot are ignored.
		/// </summary>
		private void Mode_Meters_Resize(System.Object sender, System.EventArgs e)
		{
			// first, find position
			int i, nPos;
			nPos = -1;
			for (i = 0; i < m_Sections.Length; i++)
			{
				if (m_Sections[i] == sender)
				{
					nPos = i;
					break;
				}
			}

			if (nPos == -1)
				return;

			SSMeter_ChangeSection(nPos);

		}

		/// <summary>
		/// Finds the closed section's slot; i equals the slot count when it is not found. The
		/// section is removed from the panel, its slot is freed, and viewers are told which slot
		/// closed.
		/// </summary>
		private void Meters_OnCloseSectionHandler(System.Object sensor, System.EventArgs e)
		{
			int i;
			for (i = 0; i < m_Sections.Length; i++)
			{
				if (m_Sections[i] == sensor)
					break;
			}

			if (i < m_Sections.Length)
			{
				m_Sections[i].Visible = false;
				m_Parent.CentrePanel.Controls.Remove(m_Sections[i]);
				m_Sections[i] = null;

				if (SSServer.ServerStarted)
				{
					byte[] aData = SSSerialise.SeMetersCloseSection(i);
					SSServer.NotifyClients(aData);
				}
			}

			m_Parent.CentrePanel.Focus();
		}

		/// <summary>
		/// Needs at least one section and an interface that opens and accepts meter mode; otherwise
		/// a message is shown and the method returns. If the mode is refused, the interface is
		/// closed again first.
		/// </summary>
		private void Start()
		{
			if (Meters_CountSections() == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("MM_S2"));
				return;
			}

			if (!m_Parent.m_if.Open())
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("MM_S3"));
				return;
			}

			if (!m_Parent.m_if.IndicateProgramMode(CalroVan.InterfaceBase.ProgramMode.IPM_METER))
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("MM_S3"));
				m_Parent.m_if.Close();
				return;
			}

			DS.bRunning = true;
			m_Parent.SetToolbarAndMenuState();

			SSMeterModeStartLogging();

			// The start time is cut to whole seconds by integer division of the ticks; for
			// example, 12:00:05.730 becomes 12:00:05.
			DS.dtStartTime = new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);

			m_Parent.SetDocumentTitleToTime();

			m_timer = new System.Windows.Forms.Timer();
			m_timer.Tick += new System.EventHandler(Meters_TimerEventProcessor);
			m_timer.Interval = 500;
			m_timer.Enabled = true;

			// bME_MakeNewData makes the first read rebuild the history lists. Calling the tick
			// handler directly gives a first reading without waiting 500 ms.
			bME_MakeNewData = true;
			Meters_TimerEventProcessor(null, null);
			KeepAwake.Start();
		}

		/// <summary>
		/// Undoes Start in this order: KeepAwake, running flag and menus, viewers, interface mode,
		/// then the interface itself. The timer is disabled before it is dropped so no further tick
		/// fires.
		/// </summary>
		private void Stop()
		{
			KeepAwake.Stop();
			DS.bRunning = false;
			m_Parent.SetToolbarAndMenuState();

			SSMeterModeStopLogging();

			m_Parent.m_if.IndicateProgramMode(CalroVan.InterfaceBase.ProgramMode.IPM_OFF);
			m_Parent.m_if.Close();

			if (m_timer != null)
			{
				m_timer.Enabled = false;
			}
			m_timer = null;
		}
		/// <summary>
		/// Re-entry guard for the tick handler. Interlocked.Exchange sets it to 1 and returns the
		/// old value, so a tick that arrives while an earlier one is still running sees 1 and
		/// returns.
		/// </summary>
		private int m_nInTimer = 0;
		private void Meters_TimerEventProcessor(System.Object myObject, System.EventArgs e)
		{
			if (Interlocked.Exchange(ref m_nInTimer, 1) != 0)
				return;

			// read values and update chart
			if (!ReadSensorValues(true))
			{
				// A failed read stops logging before the message is shown, so no further ticks try
				// the interface.
				Stop();
				RTLHelp.RTLMessageBoxShow(MT.LU("MM_S4"));
			}
			else
			{
				// update displays
				SetAllSectionDetails();
				SSGraphSendChannelData();
			}

			Interlocked.Exchange(ref m_nInTimer, 0);
		}

		/// <summary>
		/// Reads all channels once and updates m_mcr. On info reads, a change in sensor presence,
		/// range, units or name resets that channel's value, min and max to the new reading and
		/// flags the history for rebuild; otherwise the value is stored and min and max are
		/// widened. Any interface failure returns false at once, leaving _ReadCalTable as it was.
		/// bDoAllActions is true only from the timer, which also clears the changed channel's
		/// overrides and appends a history sample.
		/// </summary>
		private bool ReadSensorValues(bool bDoAllActions)
		{
			if (!m_Parent.m_if.ReadAllChannels())
				return false;

			// see if more channels appeared
			int nNumChans;
			nNumChans = m_Parent.m_if.GetCapabilities().nNumChannels;

			// Counter trace: the first read uses the initial true flag, then reads 4, 8, 12 and so
			// on reach the interval and set it again.
			_ReadCalTableCount++;
			if (_ReadCalTableCount >= READ_CAL_TABLE_INTERVAL)
			{
				_ReadCalTableCount = 0;
				_ReadCalTable = true;
			}

			// find values have changed
			for (int i = 0; i < nNumChans; i++)
			{
				// read data if needed
				if (_ReadCalTable)
				{
					if (!m_Parent.m_if.GetAnalogueChannelInfo(i, out strName, out strUnits,
							out fMin, out fMax, out nDps, out nSensorClass, out nSensorID,
							out bIsNoSensor))
					{
						return false;
					}
				}

				if (!m_Parent.m_if.GetAnalogueCalibratedValue(i, out fData))
				{
					return false;
				}

				// A change in decimal places or sensor class alone does not count as a change, so
				// those fields are only refreshed when something listed here also differs.
				if (_ReadCalTable && ((m_mcr[i].bIsNoSensor != bIsNoSensor)
						|| (m_mcr[i].fRangeXMin != fMin)
								|| (m_mcr[i].fRangeXMax != fMax)
										|| (m_mcr[i].strUnits != strUnits)
												||(m_mcr[i].strName != strName)))
				{
					// update cal data
					m_mcr[i].strName = strName;
					m_mcr[i].strUnits = strUnits;
					m_mcr[i].fRangeXMin = fMin;
					m_mcr[i].fRangeXMax = fMax;
					m_mcr[i].nDps = nDps;
					m_mcr[i].nSensorClass = nSensorClass;
					m_mcr[i].fData = fData;
					m_mcr[i].fDataMin = fData;
					m_mcr[i].fDataMax = fData;
					m_mcr[i].bIsNoSensor = bIsNoSensor;
					bME_MakeNewData = true;

					if (bDoAllActions)
						DS.Override_Clear(i);
				}
				else
				{
					// Example: with min 20 and max 25, a reading of 18 gives min 18 and leaves max
					// unchanged.
					m_mcr[i].fData = fData;
					if (fData < m_mcr[i].fDataMin)
						m_mcr[i].fDataMin = fData;
					if (fData > m_mcr[i].fDataMax)
						m_mcr[i].fDataMax = fData;
				}
			}

			_ReadCalTable = false;
			// The channel count comes from the interface on every successful read, so dialogs and
			// history follow channels that appear or vanish.
			m_nNumValidChannels = nNumChans;

			// only add data if told to do all actions; i.e. only when running
			if (bME_MakeNewData)
			{
				// The history is rebuilt before the sample is added, so ME_AddData sees lists that
				// match the current sensor set. ME_NewData can also run on a non-timer read, but
				// samples are only added from the timer.
				ME_NewData();
				bME_MakeNewData = false;
			}
			if (bDoAllActions)
			{
				ME_AddData();
			}

			// successful return
			return true;
		}
		#endregion

		#region Sensor setting code

		private void SetAllSectionDetails()
		{
			// iterate through sections
			int i;
			for (i = 0 ; i < m_Sections.Length ; i++)
			{
				if (m_Sections[i] != null)
				{
					SetSectionDetail(m_Sections[i]);
				}
			}
		}

		/// <summary>
		/// Applies DS.Override_Override to the channel's name and range, clamps the stored value,
		/// min and max into that range, and passes them to the section. The clamps write back into
		/// m_mcr, so they persist and are what viewers are sent next. Example: a range of 0 to 100
		/// overridden to 20 to 50, with value 60 and min 10, leaves value 50 and min 20. Channels
		/// outside m_mcr are skipped.
		/// </summary>
		private void SetSectionDetail(ViewSectionBase vsb)
		{
			float fMin, fMax;
			string strName;
			int nChannel = vsb.nChannel;

			if (nChannel < 0 || nChannel >= m_mcr.Length)
				return;

			fMin = m_mcr[nChannel].fRangeXMin;
			fMax = m_mcr[nChannel].fRangeXMax;
			strName = m_mcr[nChannel].strName;
			DS.Override_Override(nChannel, ref strName, ref fMin, ref fMax);

			if (m_mcr[nChannel].fData < fMin)
				m_mcr[nChannel].fData = fMin;
			if (m_mcr[nChannel].fData > fMax)
				m_mcr[nChannel].fData = fMax;

			if (m_mcr[nChannel].fDataMin < fMin)
				m_mcr[nChannel].fDataMin = fMin;
			if (m_mcr[nChannel].fDataMin > fMax)
				m_mcr[nChannel].fDataMin = fMax;

			if (m_mcr[nChannel].fDataMax < fMin)
				m_mcr[nChannel].fDataMax = fMin;
			if (m_mcr[nChannel].fDataMax > fMax)
				m_mcr[nChannel].fDataMax = fMax;

			vsb.SetDetails(strName, m_mcr[nChannel].strUnits,
					fMin, fMax, m_mcr[nChannel].nDps,
					m_mcr[nChannel].nSensorClass, m_mcr[nChannel].fData,
					m_mcr[nChannel].fDataMin, m_mcr[nChannel].fDataMax);

			vsb.Invalidate();
		}
		#endregion

		#region Printing code

		private void menuPageSetup_Click(System.Object sender, System.EventArgs e)
		{
			m_Parent.PageSetupMode();
		}

		private void menuPrint_Click(System.Object sender, System.EventArgs e)
		{
			m_Parent.PrintMode(false);
		}

		private void menuPrintPreview_Click(System.Object sender, System.EventArgs e)
		{
			m_Parent.PrintPreviewMode();
		}

		/// <summary>
		/// If any section is full screen, only full-screen sections are printed, each over the
		/// whole page rectangle. Otherwise each filled slot is printed in its quadrant of the page,
		/// laid out as on screen.
		/// </summary>
		public override void DoPrinting(Graphics g, Rectangle rect, PrintPageEventArgs e, int nPageNumber)
		{
			int i;
			// see if any are full size
			bool bFound = false;
			for (i = 0 ; i < m_Sections.Length ; i++)
			{
				if ( (m_Sections[i] != null) && m_Sections[i].FullScreen)
				{
					bFound = true;
					break;
				}
			}

			for ( i = 0 ; i < m_Sections.Length ; i++ )
			{
				if ( ! bFound )
				{
					if ( m_Sections[i] != null )
					{
						Rectangle rectNew = Meters_GetSectionLocation(i, rect);
						m_Sections[i].DoPrinting(g, rectNew);
					}
				}
				else
				{
					if (( m_Sections[i] != null) && (m_Sections[i].FullScreen))
					{
						m_Sections[i].DoPrinting(g, rect);
					}
				}
			}

			// single page only
			e.HasMorePages = false;
		}


		#endregion

		#region Section handling

		private int Meters_CountSections()
		{
			int i, nCount;
			nCount = 0;
			for (i = 0 ; i < m_Sections.Length ; i++)
			{
				if (m_Sections[i] != null)
					nCount++;
			}

			return(nCount);
		}

		/// <summary>
		/// Gives each position a quarter of rectFull, half its width and height. In left-to-right
		/// layout, 0 is top-left, 1 top-right, 2 bottom-left and 3 bottom-right; right-to-left
		/// layout mirrors each row. Example: an 800 by 600 panel at 0,0 gives 400 by 300 sections,
		/// with position 1 at 400,0, or at 0,0 when right-to-left. Any other position shows a
		/// message and keeps the top-left origin.
		/// </summary>
		private Rectangle Meters_GetSectionLocation(int nPosition, Rectangle rectFull)
		{
			Rectangle sectionRect = rectFull;
			sectionRect.Width /= 2;
			sectionRect.Height /= 2;

			if ( RTLHelp.RTL )
			{
				switch ( nPosition )
				{
					case 0:
						sectionRect.X = rectFull.Left + rectFull.Width / 2;
						sectionRect.Y = rectFull.Top;
						break;
					case 1:
						sectionRect.X = rectFull.Left;
						sectionRect.Y = rectFull.Top;
						break;
					case 2:
						sectionRect.X = rectFull.Left + rectFull.Width / 2;
						sectionRect.Y = rectFull.Top + rectFull.Height / 2;
						break;
					case 3:
						sectionRect.X = rectFull.Left;
						sectionRect.Y = rectFull.Top + rectFull.Height / 2;
						break;
					default:
						System.Windows.Forms.MessageBox.Show("Program Bug");
						break;
				}
			}
			else
			{
				switch ( nPosition )
				{
					case 0:
						sectionRect.X = rectFull.Left;
						sectionRect.Y = rectFull.Top;
						break;
					case 1:
						sectionRect.X = rectFull.Left + rectFull.Width / 2;
						sectionRect.Y = rectFull.Top;
						break;
					case 2:
						sectionRect.X = rectFull.Left;
						sectionRect.Y = rectFull.Top + rectFull.Height / 2;
						break;
					case 3:
						sectionRect.X = rectFull.Left + rectFull.Width / 2;
						sectionRect.Y = rectFull.Top + rectFull.Height / 2;
						break;
					default:
						System.Windows.Forms.MessageBox.Show("Program Bug");
						break;
				}
			}

			return(sectionRect);
		}

		/// <summary>
		/// Creates a section of the named type in a slot and wires it up. With nPosition -1 it
		/// takes the first free slot and warns when all four are taken. A given position is used as
		/// is, but nothing happens when the slots are full or the position is 4 or more. nChannel
		/// -1 uses m_nLastChoice, and an unknown type string leaves the slot as it was.
		/// </summary>
		private void Meters_AddSection(string strSectionType, int nPosition,
										int nChannel, bool bForceBig)
		{
			if (Meters_CountSections() >= m_Sections.Length)
			{
				if ( nPosition == -1 )
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("MM_S6"));
				}
				return;
			}

			// get position
			int nPos;
			if (nPosition == -1)
			{
				nPos = 0;
				for (int i = 0; i < m_Sections.Length; i++)
				{
					if (m_Sections[i] == null)
					{
						nPos = i;
						break;
					}
				}
			}
			else
			{
				nPos = nPosition;
				if (nPos >= 4)
					return;
			}

			if (strSectionType == SectionType.Change.ToString())
			{
				m_Sections[nPos] = new ViewSectionChange();

			}
			else if (strSectionType == SectionType.Dial.ToString())
			{
				m_Sections[nPos] = new ViewSectionDial();
			}
			else if (strSectionType == SectionType.Gauge.ToString())
			{
				m_Sections[nPos] = new ViewSectionGauge();
			}
			else if (strSectionType == SectionType.Numeric.ToString())
			{
                m_Sections[nPos] = new ViewSectionNumeric();
			}
			else
				return;

			m_Sections[nPos].strSectionType = strSectionType;
			if (nChannel == -1)
			{
				m_Sections[nPos].nChannel = m_nLastChoice;
			}
			else
			{
				m_Sections[nPos].nChannel = nChannel;
			}
			m_Sections[nPos].ShowMinMax = m_bShowMinMaxOn;
			m_Sections[nPos].DisplayColor = DS.GetChannelColour(m_Sections[nPos].nChannel);
			m_Sections[nPos].Bounds = Meters_GetSectionLocation(nPos, m_Parent.CentrePanel.ClientRectangle);
			m_Sections[nPos].FullScreen = bForceBig;

			// These handlers let the section open the channel dialog, free its slot when closed,
			// and report resizes to viewers.
			m_Sections[nPos].OnChangeRangeHandler +=
				new ViewSectionBase.ChangeRangeEventHandler(this.Meters_OnChangeRangeHandler);
			m_Sections[nPos].Closed += new System.EventHandler(this.Meters_OnCloseSectionHandler);
			m_Sections[nPos].Resize += new EventHandler(Mode_Meters_Resize);

			m_Parent.CentrePanel.Controls.Add(m_Sections[nPos]);

			// The section is shown before its values are set, then redrawn at once with them.
			// Viewers are told last, so the message carries the final channel and size.
			m_Sections[nPos].Show();
			SetSectionDetail(m_Sections[nPos]);
			m_Sections[nPos].Refresh();

			SSMeter_AddSection(nPos);
		}
		#endregion

		#region Save file code
#pragma warning disable 162

		/// <summary>
		/// Writes the [Meters] block: the decimal and min/max flags as 1 or 0, one ChanSensorName
		/// line per distinct channel in use with its current name, the override lines, then one
		/// Section line per filled slot. Example: a Dial in slot 1 on channel 0 writes
		/// Section=1,Dial,INTCHAN0,StandardSize. Invariant culture keeps the numbers the same on
		/// any locale.
		/// </summary>
		public override void SaveData(StreamWriter sw)
		{
			string str;

			sw.WriteLine("[Meters]");

			int n;

			if (DS.bShowDecimals)
				n = 1;
			else
				n = 0;
			sw.WriteLine("DecimalsOn=" + n.ToString(CultureInfo.InvariantCulture));

			if (m_bShowMinMaxOn)
				n = 1;
			else
				n = 0;
			sw.WriteLine("ShowMinMaxOn=" + n.ToString(CultureInfo.InvariantCulture));

			// make array list of unique channels for sensors
			ArrayList al = new ArrayList();
			// Duplicates are skipped, so sections on channels 2, 0 and 2 write names for channel 2
			// and then channel 0.
			for (int i = 0; i < m_Sections.Length; i ++)
			{
				if (m_Sections[i] != null)
				{
					int nChannel = m_Sections[i].nChannel;
					if (!al.Contains(nChannel))
						al.Add(nChannel);
				}
			}

			foreach (int nChannel in al)
			{
				str = string.Format(CultureInfo.InvariantCulture, "ChanSensorName=INTCHAN{0},{1}",
					nChannel, m_mcr[nChannel].strName);
				sw.WriteLine(str);
			}

			// save overrides
			ArrayList alOD;

			DS.Override_GetSaveArray(out alOD);
			foreach (string strOD in alOD)
			{
				sw.WriteLine(strOD);
			}

			// save positions
			int i2;
			for (i2 = 0; i2 < m_Sections.Length; i2++)
			{
				if (m_Sections[i2] != null)
				{
					string strMode;
					if (m_Sections[i2].FullScreen)
						strMode = "FullSize";
					else
						strMode = "StandardSize";

					str = string.Format(CultureInfo.InvariantCulture, "Section={0},{1},INTCHAN{2},{3}",
						i2, m_Sections[i2].strSectionType, m_Sections[i2].nChannel, strMode);
					sw.WriteLine(str);
				}
			}

		}
#pragma warning restore 162

		#endregion

		#region Loading file code

		/// <summary>
		/// Must run before LoadData. It sizes m_astrChans to the channel array with every name
		/// unset, and clears overrides so only the file's overrides apply.
		/// </summary>
		public override void PreOpen()
		{
			int n = m_mcr.Length;
			m_astrChans = new string[n];
			for (int i = 0; i < m_astrChans.Length; i++)
			{
				m_astrChans[i] = null;
			}

			// reset overrides
			DS.Override_Clear();

		}

		/// <summary>
		/// Handles one key of the [Meters] block, compared without regard to case; strP holds the
		/// key's parameters in order. ChanSensorName entries for channels past the array are
		/// ignored. A Section line creates its section at once through Meters_AddSection, and a
		/// missing or non-FullSize fourth field means standard size.
		/// </summary>
		public override void LoadData(string strID, string[] strP)
		{
			int n;

			if (string.Compare(strID, "DecimalsOn", true) == 0)
			{
                n = int.Parse(strP[0], CultureInfo.InvariantCulture);
				if ( n != 0 )
					DS.bShowDecimals = true;
				else
					DS.bShowDecimals = false;
			}
			else if (string.Compare(strID, "ShowMinMaxOn", true) == 0)
			{
                n = int.Parse(strP[0], CultureInfo.InvariantCulture);
				if ( n != 0 )
					m_bShowMinMaxOn = true;
				else
					m_bShowMinMaxOn = false;
			}
			else if (string.Compare(strID, "ChanSensorName", true) == 0)
			{
				int nChannel = DS.GetINTCHAN(strP[0]);
				if (nChannel < m_astrChans.Length)
				{
					// save child data
					m_astrChans[nChannel] = strP[1];
				}
			}
			else if (string.Compare(strID, "Override", true) == 0)
			{
				DS.Override_PassLoadString(strP);
			}
			else if (string.Compare(strID, "Section", true) == 0)
			{
                int nPos = int.Parse(strP[0], CultureInfo.InvariantCulture);
				int DataChannel = DS.GetINTCHAN(strP[2]);
				bool bBigScreen;
				if (strP[3] != null && string.Compare(strP[3], "FullSize", true) == 0)
					bBigScreen = true;
				else
					bBigScreen = false;

				Meters_AddSection(strP[1], nPos, DataChannel, bBigScreen);
			}
		}

		/// <summary>
		/// Compares each name read from the file with the name the interface now reports, and on a
		/// mismatch lists them and offers Retry or Cancel. Retry re-reads the interface and checks
		/// again, so the loop ends when all names match, on Cancel, or when a read fails. Channels
		/// the file gave no name for are not checked.
		/// </summary>
		public override void PostOpen(ModeBase.OpenFileType nFileType)
		{
			while (true)
			{
				string str = MT.LU("MM_S7") + "\n";
				bool bFlag = false;
				int j;
				for (j = 0; j < m_mcr.Length; j++)
				{
					if ((m_astrChans[j] != null) &&
						(m_astrChans[j] != m_mcr[j].strName))
					{
						str += "\n";
						str += string.Format(MT.LU("MM_S8"),
							j + 1, m_mcr[j].strName, m_astrChans[j]);
						bFlag = true;
					}
				}

				if (!bFlag)
					break;

				str += "\n\n";
				str += MT.LU("MM_S9");
				DialogResult dr = RTLHelp.RTLMessageBoxShow(
					str, MT.LU("MM_S12"),
					MessageBoxButtons.RetryCancel);
				if (dr == DialogResult.Cancel)
					return;

				if (!InitialRead())
					break;
			}

		}

		/// <summary>
		/// Reads the older file layout: the Decimals and ShowMinMax flags, a temperature range, and
		/// a section type and port for each of positions 0 to 3, with keys compared without regard
		/// to case. Old section names map to SectionType names (Changes becomes Change), and any
		/// other name becomes empty.
		/// </summary>
		public override void ReadOldFile(string strFileName)
		{

			// decalration - manditory keys
			bool bRangeSet = false;
			float fRangeMin = float.NaN;
			float fRangeMax = float.NaN;

			string strPos0Section = "";
			string strPos1Section = "";
			string strPos2Section = "";
			string strPos3Section = "";
			int Pos0Channel = -1;
			int Pos1Channel = -1;
			int Pos2Channel = -1;
			int Pos3Channel = -1;

			CommaFileReader cfr = new CommaFileReader(CommaFileReader.FileType.LOGGERDAT,
											strFileName);

			using (cfr)
			{
				// loop while more lines to read - checking keys as we go
				while (cfr.Peek() >= 0)
				{
					// read next line
					string strKey = null;
					string[] astrParas = null;
					string strComment = null;
					cfr.ReadStringParameters(out strKey, out astrParas, out strComment);

					if (strKey != null)
					{
						if (string.Compare(strKey, "Decimals", true) == 0)
						{
                            int n = int.Parse(astrParas[0], CultureInfo.InvariantCulture);
							if ( n != 0 )
								DS.bShowDecimals = true;
							else
								DS.bShowDecimals = false;
						}
						else if (string.Compare(strKey, "ShowMinMax", true) == 0)
						{
                            int n = int.Parse(astrParas[0], CultureInfo.InvariantCulture);
							if ( n != 0 )
								m_bShowMinMaxOn = true;
							else
								m_bShowMinMaxOn = false;
						}
						else if (string.Compare(strKey, "TempSet", true) == 0)
						{
                            int n = int.Parse(astrParas[0], CultureInfo.InvariantCulture);
							if ( n != 0 )
								bRangeSet = true;
							else
								bRangeSet = false;
						}
						else if (string.Compare(strKey, "TempMin", true) == 0)
						{
                            fRangeMin = float.Parse(astrParas[0], CultureInfo.InvariantCulture);
						}
						else if (string.Compare(strKey, "TempMax", true) == 0)
						{
                            fRangeMax = float.Parse(astrParas[0], CultureInfo.InvariantCulture);
						}

						else if (string.Compare(strKey, "Pos0Section", true) == 0)
						{
							strPos0Section = astrParas[0];
							if (string.Compare(strPos0Section, "Changes", true) == 0)
								strPos0Section = SectionType.Change.ToString();
							else if (string.Compare(strPos0Section, "Dial", true) == 0)
								strPos0Section = SectionType.Dial.ToString();
							else if (string.Compare(strPos0Section, "Gauge", true) == 0)
								strPos0Section = SectionType.Gauge.ToString();
							else if (string.Compare(strPos0Section, "Numeric", true) == 0)
								strPos0Section = SectionType.Numeric.ToString();
							else
								strPos0Section = "";
						}
						else if (string.Compare(strKey, "Pos1Section", true) == 0)
						{
							strPos1Section = astrParas[0];
							if (string.Compare(strPos1Section, "Changes", true) == 0)
								strPos1Section = SectionType.Change.ToString();
							else if (string.Compare(strPos1Section, "Dial", true) == 0)
								strPos1Section = SectionType.Dial.ToString();
							else if (string.Compare(strPos1Section, "Gauge", true) == 0)
								strPos1Section = SectionType.Gauge.ToString();
							else if (string.Compare(strPos1Section, "Numeric", true) == 0)
								strPos1Section = SectionType.Numeric.ToString();
							else
								strPos1Section = "";
						}
						else if (string.Compare(strKey, "Pos2Section", true) == 0)
						{
							strPos2Section = astrParas[0];
							if (string.Compare(strPos2Section, "Changes", true) == 0)
								strPos2Section = SectionType.Change.ToString();
							else if (string.Compare(strPos2Section, "Dial", true) == 0)
								strPos2Section = SectionType.Dial.ToString();
							else if (string.Compare(strPos2Section, "Gauge", true) == 0)
								strPos2Section = SectionType.Gauge.ToString();
							else if (string.Compare(strPos2Section, "Numeric", true) == 0)
								strPos2Section = SectionType.Numeric.ToString();
							else
								strPos2Section = "";
						}
						else if (string.Compare(strKey, "Pos3Section", true) == 0)
						{
							strPos3Section = astrParas[0];
							if (string.Compare(strPos3Section, "Changes", true) == 0)
								strPos3Section = SectionType.Change.ToString();
							else if (string.Compare(strPos3Section, "Dial", true) == 0)
								strPos3Section = SectionType.Dial.ToString();
							else if (string.Compare(strPos3Section, "Gauge", true) == 0)
								strPos3Section = SectionType.Gauge.ToString();
							else if (string.Compare(strPos3Section, "Numeric", true) == 0)
								strPos3Section = SectionType.Numeric.ToString();
							else
								strPos3Section = "";
						}

						else if (string.Compare(strKey, "Pos0Port", true) == 0)
						{
                            Pos0Channel = int.Parse(astrParas[0], CultureInfo.InvariantCulture);
						}
						else if (string.Compare(strKey, "Pos1Port", true) == 0)
						{
                            Pos1Channel = int.Parse(astrParas[0], CultureInfo.InvariantCulture);
						}
						else if (string.Compare(strKey, "Pos2Port", true) == 0)
						{
                            Pos2Channel = int.Parse(astrParas[0], CultureInfo.InvariantCulture);
						}
						else if (string.Compare(strKey, "Pos3Port", true) == 0)
						{
                            Pos3Channel = int.Parse(astrParas[0], CultureInfo.InvariantCulture);
						}
					}
				}
			}

			// The temperature range is applied only to channels of the TempC class, and only when
			// TempSet was nonzero and both limits were read. The values go straight into m_mcr
			// rather than into overrides.
			if (bRangeSet && !float.IsNaN(fRangeMin) && !float.IsNaN(fRangeMax))
			{
				int i;
				for (i = 0; i < m_mcr.Length; i++)
				{
					if (m_mcr[i].nSensorClass == InterfaceBase.SensorClass.InterfaceBase_SensorClass_TempC)
					{
						m_mcr[i].fRangeXMin = fRangeMin;
						m_mcr[i].fRangeXMax = fRangeMax;
					}
				}
			}

			// A position is restored only when both its section name and its port were read; the
			// port number is used as the channel index.
			if ((strPos0Section != "") && (Pos0Channel != -1))
				Meters_AddSection(strPos0Section, 0, Pos0Channel, false);
			if ((strPos1Section != "") && (Pos1Channel != -1))
				Meters_AddSection(strPos1Section, 1, Pos1Channel, false);
			if ((strPos2Section != "") && (Pos2Channel != -1))
				Meters_AddSection(strPos2Section, 2, Pos2Channel, false);
			if ((strPos3Section != "") && (Pos3Channel != -1))
				Meters_AddSection(strPos3Section, 3, Pos3Channel, false);
		}
		#endregion

		#region Retrieve Code

		/// <summary>
		/// Meter mode has nothing to retrieve from the logger and always reports false.
		/// </summary>
		public override bool RetrieveData(InterfaceBase.RetrieveDataType nRetrieveData)
		{
			return false;
		}
		#endregion

		#region ME_{xxx} , the Meters Active Integration code

		/// <summary>
		/// Set when the channel set changes or logging starts; the next ReadSensorValues rebuilds
		/// the history with ME_NewData and then clears it.
		/// </summary>
		private bool bME_MakeNewData = false;
		/// <summary>
		/// Rebuilds DS.alMetersChannelInfo with one entry per valid channel that has a sensor, in
		/// channel order. Each entry gets a 1000-sample buffer, and nMetersPosition records its
		/// channel. The sample spacing, decimation counters and start time (in whole seconds) are
		/// reset, so the history restarts from the next sample.
		/// </summary>
		private void ME_NewData()
		{
			DS.alMetersChannelInfo.Clear();

			for (int i = 0 ; i < m_nNumValidChannels ; i ++)
			{
				if (!m_mcr[i].bIsNoSensor)
				{
					ChannelInfo CI = new ChannelInfo();

					CI.strName = m_mcr[i].strName;
					CI.strUnits = m_mcr[i].strUnits;
					CI.fMin = m_mcr[i].fRangeXMin;
					CI.fMax = m_mcr[i].fRangeXMax;
					CI.nDps = m_mcr[i].nDps;
					CI.nSensorClass = m_mcr[i].nSensorClass;
					CI.fData = new float[1000];
					CI.nDataSize = 0;
					CI.nMetersPosition = i;

					DS.alMetersChannelInfo.Add(CI);
				}
			}

			DS.tsMetersInterval = new TimeSpan(0, 0, 0, 0, 500);

			nME_AdditionComparitor = 1;
			nME_AdditionCounter = 0;
			nME_TotalData = 0;

			DS.dtMetersStartTime = new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
		}

		/// <summary>
		/// Decimation state: a sample is kept on every nME_AdditionComparitor-th call,
		/// nME_AdditionCounter counts calls toward that, and nME_TotalData is the number of samples
		/// stored in each buffer.
		/// </summary>
		private int nME_AdditionComparitor;
		private int nME_AdditionCounter;
		private int nME_TotalData;

		/// <summary>
		/// Applies overrides to each history entry's name and range, using nMetersPosition to find
		/// its channel, and stores the changed entry back in the list.
		/// </summary>
		public void ME_CheckOverridesBeforeCopy()
		{
			for ( int i = 0 ; i < DS.alMetersChannelInfo.Count ; i++ )
			{
				ChannelInfo ci = (ChannelInfo) DS.alMetersChannelInfo[i];
				DS.Override_Override(ci.nMetersPosition, ref ci.strName, ref ci.fMin, ref ci.fMax);
				DS.alMetersChannelInfo[i] = ci;
			}
		}

		/// <summary>
		/// Adds one sample of each sensor channel's current value. When the buffers hold 1000
		/// samples, every second one is kept (indexes 0, 2 and so on to 998 move to 0 to 499) and
		/// the count drops to 500. Samples are then added on every second call, and the recorded
		/// spacing doubles. Example at 500 ms ticks: after 1000 samples the history spans about 500
		/// s at 1 s spacing, and the buffer never grows past 1000.
		/// </summary>
		private void ME_AddData()
		{
			nME_AdditionCounter++;
			if (nME_AdditionCounter != nME_AdditionComparitor)
				return;

			nME_AdditionCounter = 0;
			if (nME_TotalData == 1000)
			{
				int n = 0;
				// Entries are matched by walking channels in the same order as ME_NewData, so the
				// nth channel with a sensor is the nth list entry. A change in sensor presence
				// rebuilds the list before this runs.
				for (int i = 0 ; i < m_nNumValidChannels ; i ++)
				{
					if (!m_mcr[i].bIsNoSensor)
					{
						ChannelInfo ci = (ChannelInfo) DS.alMetersChannelInfo[n];

						for (int j = 0; j < 500; j ++)
						{
							ci.fData[j] = ci.fData[j * 2];
						}
						ci.nDataSize = 500;

						DS.alMetersChannelInfo[n] = ci;

						n++;
					}
				}

				nME_TotalData = 500;
				nME_AdditionComparitor *= 2;
				DS.tsMetersInterval = new TimeSpan(DS.tsMetersInterval.Ticks * 2);
			}

			int nA = 0;

			for (int i = 0 ; i < m_nNumValidChannels ; i ++)
			{
				if (!m_mcr[i].bIsNoSensor)
				{
						ChannelInfo ci = (ChannelInfo) DS.alMetersChannelInfo[nA];

						ci.fData[nME_TotalData] = m_mcr[i].fData;

						ci.nDataSize = nME_TotalData + 1;

						DS.alMetersChannelInfo[nA] = ci;

						nA++;
				}
			}

			nME_TotalData++;
		}

		/// <summary>
		/// Shows a message and returns false when there is no history entry or the first entry has
		/// no samples. Checking the first entry is enough because every entry gets the same number
		/// of samples.
		/// </summary>
		public bool ME_CheckAnyDataExists()
		{
			if (DS.alMetersChannelInfo.Count == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("MM_S1"));
				return false;
			}
			// get first
			ChannelInfo ci = (ChannelInfo) DS.alMetersChannelInfo[0];

			if (ci.nDataSize == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("MM_S1"));
				return false;
			}

			return true;
		}
		#endregion
	}
}
