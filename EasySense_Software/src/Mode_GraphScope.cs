/*
 * Runs the real-time oscilloscope view. It picks a sample interval from the list the interface
 * reports and keeps 256 samples per channel in DS. Intervals of 20 ms or more run in roll mode: a
 * Windows Forms timer appends one calibrated reading per channel on each tick and shifts the
 * buffer once it is full. Shorter intervals run in scan mode, where a background thread arms a
 * triggered 256-sample capture on the device, waits for it, copies it into DS and has the UI
 * thread redraw. The trigger and interval controls update shared fields and raise flags that the
 * scan thread polls so it can abort and re-arm. With a server running, roll samples go out to
 * clients, and as a client the same buffers are filled from received samples.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
	/// <summary>
	/// 'Real Time'
	/// </summary>
	public class Mode_GraphScope : Mode_GraphBase
	{
		/// <summary>
		/// StartMode records which path Start took so that Stop undoes the matching one. ScanMode
		/// chooses between polling a streaming scan and blocking on the log-finished event.
		/// </summary>
		private enum StartMode { Scan, Roll };
		private enum ScanMode { LogAndRetrieve, Stream };

		/// <summary>
		/// Length of every scope capture and display buffer. ScopeGetDataIntoMemory also uses it as
		/// the cap on how many retrieved samples it copies.
		/// </summary>
		private const int m_nNumScopeSamples = 256;
		private const int WATCDOG_INTERVAL = 5000;

        private ViewScopeControls.TriggerModeType m_nScopeTriggerMode;
        private ViewScopeControls.PreTriggerPositionType m_nScopePreTrigPosition;
        private ViewScopeControls.TriggerEdgeType m_nScopeTriggerEdge;
        /// <summary>
        /// The interval handed to the device each time a scan is armed. It is copied from
        /// m_tsSetupIntersample at scan start and in ChangeToNewInterval, so a change made mid-scan
        /// only applies at the next arm.
        /// </summary>
        private TimeSpan m_tsScopeIntersample;
        /// <summary>
        /// Cleared by the scan thread before each wait and set by CallbackAutoTimer on a
        /// thread-pool thread. The stream polling loop reads it to end a capture that never
        /// triggered.
        /// </summary>
        private bool m_bAutoModeTimerGoneOff;
        /// <summary>
        /// Index into m_aSi of the current interval. IntervalMinus moves it up by one and
        /// IntervalPlus moves it down by one. It is saved and loaded as SC_IntervalIndex.
        /// </summary>
        private int m_nIntervalIndex;
        /// <summary>
        /// Interval options from the interface, each with the most channels it can carry. The list
        /// is refetched in TestSpeedVsNumSensors and trimmed to 20 ms or longer while the server
        /// runs.
        /// </summary>
        private InterfaceBase.ScopeInfo[] m_aSi;

        //threading
        private bool m_bControlChange;
        /// <summary>
        /// Set on the UI thread by the control handlers and read then cleared on the scan thread.
        /// Either one makes the thread abandon the current capture and re-arm with the new
        /// settings.
        /// </summary>
        private bool m_bIntervalChange;
        /// <summary>
        /// Created only when an interval change crosses the 20 ms roll/scan boundary while running.
        /// It polls until the old mode has fully stopped, then starts the new one.
        /// </summary>
        protected System.Windows.Forms.Timer m_timerModeChange;
        private Thread m_threadComms;
        /// <summary>
        /// Set by StopScanMode. The scan thread checks it after each wait and leaves its loop.
        /// </summary>
        private bool m_bStopPressed;
        /// <summary>
        /// These delegates are built once in the constructor so the scan thread can marshal
        /// drawing, interval changes and final cleanup onto the UI thread through Invoke or
        /// BeginInvoke.
        /// </summary>
        private MethodInvoker m_DoDrawScope;
        private MethodInvoker m_DoStopScanModeCallBack;
        private MethodInvoker m_DoChangeInterval;
        private MethodInvoker m_DoRollReading;
        //scan info
        private System.Threading.Timer m_timerAutoScan;
        private TimerCallback m_tcbAutoTimer;
        //runtime
        private StartMode m_nStartMode;
        private ScanMode m_nScanMode;
        /// <summary>
        /// Drives roll mode. Its ticks run RollModeReading on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer m_timerRollMode;
        //Orion4 compensation stuff
        private AutoResetEvent m_areLogFinished;
        //wizard
        private bool m_bWizardSkipped;
        //server client shutdown watchdog timer
		private System.Threading.Timer _WatchdogTimer;
        private TimerCallback _WatchDogCallback;


		/// <summary>
		/// Sets default trigger settings, subscribes to every scope-control event and loads the
		/// interval list. It then sizes DS for continuous 256-sample data at the first interval and
		/// builds the marshalling delegates used later by the scan thread.
		/// </summary>
		public Mode_GraphScope(MainFrame parent) : base(parent)
		{
			DS.nProgMode = DS.ProgramModeType.Graph_Scope;
			m_nScopeTriggerMode = ViewScopeControls.TriggerModeType.Auto;
			DS.fScopeTriggerLevel = 0.0f;
			DS.nScopeTriggerChannel = 0;
            m_nScopePreTrigPosition = ViewScopeControls.PreTriggerPositionType.N0PC;
			m_nScopeTriggerEdge = ViewScopeControls.TriggerEdgeType.Positive;
			
			m_scope.TriggerMode = m_nScopeTriggerMode;
            m_scope.TriggerEdge = m_nScopeTriggerEdge;
            m_scope.PreTriggerPosition = m_nScopePreTrigPosition;
			m_scope.TriggerModeChanged += new EventHandler(m_scope_TriggerModeChanged);
            m_scope.TriggerEdgeChanged += new EventHandler(m_scope_TriggerEdgeChanged);
			m_scope.TriggerChannelChanged += new EventHandler(m_scope_TriggerChannelChanged);
			m_scope.TriggerLevelPlus += new EventHandler(m_scope_TriggerLevelPlus);
			m_scope.TriggerLevelMinus += new EventHandler(m_scope_TriggerLevelMinus);
            m_scope.PreTriggerChanged += new EventHandler(m_scope_PreTriggerChanged);
            m_scope.IntervalPlus += new EventHandler(m_scope_IntervalPlus);
            m_scope.IntervalMinus += new EventHandler(m_scope_IntervalMinus);
			
            // The interval index starts at 0, the first option the interface reports (after the
            // server filter below).
            m_Parent.m_if.GetScopeIntersamples(out m_aSi);
            m_nIntervalIndex = 0;

            if (SSServer.ServerStarted)
            {//with server, only allow rates >= 20ms - because not all server clients will support faster rates
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                foreach (InterfaceBase.ScopeInfo si in m_aSi)
                {
                    TimeSpan ts = si.tsIntersample;
                    if (ts.TotalMilliseconds >= 20.0)
                    {
                        al.Add(si);
                    }
                }
                m_aSi = (InterfaceBase.ScopeInfo[])al.ToArray(typeof(InterfaceBase.ScopeInfo));
            }

			// m_nSetupNumSamples and m_tsSetupIntersample together set the display span. For
			// example, 256 samples at 20 ms give tsMaxDisplayTime = 255 × 20 ms = 5.1 s, the time
			// of the last sample.
			m_nSetupNumSamples = m_nNumScopeSamples;
            m_tsSetupIntersample = m_aSi[m_nIntervalIndex].tsIntersample;
			DS.NewData(DS.DataModeType.Continuous, m_nSetupNumSamples);
            DS.nMaxDisplayReading = m_nSetupNumSamples - 1;
            DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
			DS.ResetTimeFormat();
			DS.tsInterval = m_tsSetupIntersample;
			ScopeUpdateControlsInterval();
			ScopeUpdateControlsTrigger();
			PopulateScopeControlTriggerChannels();
			m_dlv.Width = 0;

            m_DoDrawScope = new MethodInvoker(DrawScopeData);
            m_DoStopScanModeCallBack = new MethodInvoker(StopScanModeCallBack);
            m_tcbAutoTimer = new TimerCallback(CallbackAutoTimer);
            m_DoChangeInterval = new MethodInvoker(ChangeToNewInterval);
            m_DoRollReading = new MethodInvoker(RollModeReading);

            m_bWizardSkipped = false;
		}
		
		/// <summary>
		/// Removes the table and statistics entries from the base menu and nulls their slots, so
		/// later code that checks these slots treats them as absent.
		/// </summary>
		public override void MakeThisMenu()
		{
			base.MakeThisMenu();
			//remove undesirable menu items
			if (m_amenuItems[(int)Menu.DShowTable] != null)
			{
				((ToolStripMenuItem)m_amenuItems[(int)Menu.TDisplay]).DropDownItems.Remove(m_amenuItems[(int)Menu.DShowTable]);
				m_amenuItems[(int)Menu.DShowTable] = null;
			}
			if (m_amenuItems[(int)Menu.AStatistics] != null)
			{
				((ToolStripMenuItem)m_amenuItems[(int)Menu.TAnalysis]).DropDownItems.Remove(m_amenuItems[(int)Menu.AStatistics]);
				m_amenuItems[(int)Menu.AStatistics] = null;
			}
		}

		/// <summary>
		/// Hides only the overlay button. The counter i keeps the position in ts.Items in step with
		/// the indexes of the state arrays filled by the base class.
		/// </summary>
		public override void GetToolBarState(ToolStrip ts, ref bool[] abVisible, ref bool[] abEnabled, ref bool[] abChecked)
		{
			base.GetToolBarState(ts, ref abVisible, ref abEnabled, ref abChecked);
			int i = 0;
			foreach (ToolStripButton tsb in ts.Items)
			{
				if (tsb == m_Parent.m_tsbOverlay)
					abVisible[i] = false;
				i++;
			}
		}
		
		public override void Redisplay()
		{
			base.Redisplay();
			// A client takes its scope settings from the server, so the controls are disabled
			// while SSClient is started.
			m_scope.Enabled = !SSClient.Started;
		}

		/// <summary>
		/// After the base read, refreshes the trigger channel list. If TestSpeedVsNumSensors had to
		/// move to another interval, it rebuilds the display span and repopulates the graph;
		/// otherwise the existing layout stays.
		/// </summary>
		public override bool InitialRead()
		{
			base.InitialRead();
			PopulateScopeControlTriggerChannels();
			ScopeUpdateControlsTrigger();
			if (TestSpeedVsNumSensors())
			{
				m_nSetupNumSamples = m_nNumScopeSamples;
                m_tsSetupIntersample = m_aSi[m_nIntervalIndex].tsIntersample;
                DS.nMaxDisplayReading = m_nSetupNumSamples - 1;
                DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
				DS.ResetTimeFormat();
				DS.tsInterval = m_tsSetupIntersample;
				m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
				m_graphical.Invalidate(true);
			}
			ScopeUpdateControlsInterval();
            return true;
		}

        /// <summary>
        /// If the interface reports that its wizard should not be shown, the first call does
        /// nothing except set m_bWizardSkipped; every later call shows the wizard. If the user
        /// presses OK, the selection is applied, the interval is rechecked against the sensor count
        /// and all data is reallocated for a fresh 256-sample run.
        /// </summary>
        public override void DoWizard()
        {
            CalroVan.InterfaceBase.Capabilities caps = m_Parent.m_if.GetCapabilities();

            if (caps.bShowEasyLogWizard == false && m_bWizardSkipped == false)
            {//skip the wizard once
                m_bWizardSkipped = true;
                return;
            }
            if (m_Parent.CheckDirtyAndSave() == false)
                return;

            DialogGraphicalWizard dlgWiz = new DialogGraphicalWizard(DialogGraphicalWizard.WizardScreens.Sensors, DialogGraphicalWizard.WizardMode.RealTime, caps.bHasTriggerOnEnter, caps.bSupportsPreTrigger, caps.bHasTriggerOnTime, caps.bHasTriggerOnDigital, caps.nMaxNumSamples);
            dlgWiz.Redetect += new DialogGraphicalWizard.RedetectEventHandler(m_Parent.Wizard_Redetect);
            dlgWiz.RangeChange += new DialogGraphicalWizard.RangeChangeEventHandler(m_Parent.Wizard_RangeChange);
            m_Parent.Wizard_SetSensorDetailsAndState(dlgWiz);
            if (dlgWiz.ShowDialog() == DialogResult.OK)
            {
                EasySense_Software.DS.alPreFunctions.Clear();//new channel
                EasySense_Software.DS.Override_Clear();//new channel
                m_Parent.Wizard_GetSelectionState(dlgWiz);
                // The return value is not needed here, because everything below rebuilds the data
                // and display from m_aSi[m_nIntervalIndex] anyway.
                TestSpeedVsNumSensors();
                m_nSetupNumSamples = m_nNumScopeSamples;
                m_tsSetupIntersample = m_aSi[m_nIntervalIndex].tsIntersample;
                EasySense_Software.DS.NewData(EasySense_Software.DS.DataModeType.Continuous, m_nSetupNumSamples);
                m_Parent.SetFormTitle();
                EasySense_Software.DS.nMaxDisplayReading = m_nSetupNumSamples - 1;
                EasySense_Software.DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
                DS.ResetTimeFormat();
                DS.tsInterval = m_tsSetupIntersample;
                SetupNewChannels(NewSetupAction.All_Channels_Visible, NewSetupActionP2.Normal);
                m_graphical.ClearAllDataAfterNew();
                PopulateScopeControlTriggerChannels();//helps with the formatting of scope trigger level
                ScopeUpdateControlsInterval();
            }
        }

		/// <summary>
		/// Passes the channel names in DS order, so an index chosen in the control is the DS
		/// channel number used as nScopeTriggerChannel.
		/// </summary>
		private void PopulateScopeControlTriggerChannels()
		{
            int n = DS.NumChannels;
			string[] astr = new string[n];
            for (int i = 0; i < n; i++)
				astr[i] = DS.GetChannelName(i);
			m_scope.SetChannelDetails(astr);
            m_scope.SetPreTriggerAvailability(m_Parent.m_if.GetCapabilities().bSupportsPreTrigger);
		}
		
		/// <summary>
		/// Counts the selected sensors, refetches the interval options and picks the first option
		/// whose interval is at least the current one. It then steps forward until an option can
		/// carry that many channels. It returns true when the chosen interval differs from
		/// m_tsSetupIntersample, which it leaves for the caller to set. For example, with options
		/// 1, 2, 5 ms carrying 1, 2, 4 channels, a current 2 ms and 3 sensors, it stops at 2 ms,
		/// steps to 5 ms and returns true.
		/// </summary>
		private bool TestSpeedVsNumSensors()
		{
			int n = 0;
			for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
			{
				if(m_Parent.m_wd[i].bSelected)
					n++;
			}
            m_Parent.m_if.GetScopeIntersamples(out m_aSi);
            if (SSServer.ServerStarted)
            {//with server, only allow rates >= 20ms - because not all server clients will support faster rates
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                foreach (InterfaceBase.ScopeInfo si in m_aSi)
                {
                    TimeSpan ts = si.tsIntersample;
                    if (ts.TotalMilliseconds >= 20.0)
                    {
                        al.Add(si);
                    }
                }
                m_aSi = (InterfaceBase.ScopeInfo[])al.ToArray(typeof(InterfaceBase.ScopeInfo));
            }
			m_nIntervalIndex = 0;
			foreach (InterfaceBase.ScopeInfo scopeinfo in m_aSi)
			{
				if (scopeinfo.tsIntersample >= m_tsSetupIntersample)
					break;
				m_nIntervalIndex++;
			}
			while (m_aSi[m_nIntervalIndex].nMaxChannels < n) m_nIntervalIndex++;
			if (m_aSi[m_nIntervalIndex].tsIntersample == m_tsSetupIntersample)
				return false;
			else
				return true;
		}

        /// <summary>
        /// The base call has already applied the server's setup to DS, so the interval shown in the
        /// controls is taken from DS.tsInterval.
        /// </summary>
        protected override void SSClient_NewGraphSetup(SSSerialise.NewGraphSampleSetup NGSS, SSSerialise.NewGraphChannel[] aChannels)
        {
            base.SSClient_NewGraphSetup(NGSS, aChannels);

            m_tsSetupIntersample = DS.tsInterval;
            ScopeUpdateControlsInterval();
            ScopeUpdateControlsTrigger();
            PopulateScopeControlTriggerChannels();
        }

        protected override void SSClient_GraphStopLogging()
        {
            m_graphical.Invalidate(true);
            m_dlv.Repopulate(false);
			m_Parent.SetToolbarAndMenuState();
        }

        /// <summary>
        /// Writes one roll-mode sample received from the server into the local buffers. The whole
        /// sample is dropped if its index is negative, or if any channel's buffer is missing or too
        /// short for it. Math.Min limits the work to the channels both sides have.
        /// </summary>
        protected override void SSClient_GraphScopeRollSample(SSSerialise.NewGraphScopeRollPoint NGSRP)
        {
            int numChannels = Math.Min(DS.NumChannels, NGSRP.Data.Length);
            if (NGSRP.SamplePointIndex < 0)
                return;
            for (int n = 0; n < numChannels; n++)
            {
                ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[n];
                if (ci.fData == null || NGSRP.SamplePointIndex >= ci.fData.Length)
                    return;
            }
            // When ScrollDataFirst is set, entries 1..index move down one place and the oldest is
            // lost before the new value goes in. For example, with index 255, fData[0..254] take
            // fData[1..255] and the new value is written at 255.
            if (NGSRP.ScrollDataFirst)
            {
                //move the data along (note that we can only get away with this coz if we're scrolling, then
                //all channels will be shown, so shifting them up/down does not mismatch channels/data)
                for (int n = 0; n < numChannels; n++)
                {
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[n];
                    for (int i = 0; i <= NGSRP.SamplePointIndex - 1; i++)
                        ci.fData[i] = ci.fData[i + 1];
                    // Each ChannelInfo taken from the list is stored back after it is changed, the
                    // same pattern used everywhere in this class.
                    DS.alChannelInfo[n] = ci;
                }
            }
            //this sample to display
            for (int n = 0; n < numChannels; n++)
            {
                ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[n];
                ci.fData[NGSRP.SamplePointIndex] = NGSRP.Data[n];
                // nDataSize only grows here, so a scrolling sample at the last index keeps the
                // buffer counted as full.
                ci.nDataSize = Math.Max(ci.nDataSize, NGSRP.SamplePointIndex + 1);
                DS.alChannelInfo[n] = ci;
            }
            DS.bDirty = true;
            // m_nNumSamplesTaken follows the highest sample index seen from the server.
            if (m_nNumSamplesTaken < NGSRP.SamplePointIndex)
                m_nNumSamplesTaken = NGSRP.SamplePointIndex;
			m_graphical.ScopeUnDrawAndDrawXOR();
        }

		public override void SSButton_ModeMayHaveChanged()
		{
			m_scope.Enabled = !SSClient.Started;
		}

        /// <summary>
        /// Checks run in order: roll-only unit types, test mode, channel count, opening the
        /// interface, the same interface still attached, and program-mode indication. Each failure
        /// after the interface is opened closes it again. After that it resets the display state,
        /// rebuilds the channels, tells any server clients, and branches to roll or scan mode.
        /// </summary>
        protected override void Start()
        {
            // These two unit types can only run in roll mode, so a scan-range interval stops here
            // with a message.
            if (m_Parent.m_if.GetUnitType() == InterfaceBase.UnitSerialType.Moster_2 || m_Parent.m_if.GetUnitType() == InterfaceBase.UnitSerialType.EasyLog_USB)
            {
                if (IsRollMode() == false)
                {//the only mode that is supported aside from roll mode
                    RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S2"));
                    DS.bRunning = false;
                    m_Parent.m_if.Close();
                    return;
                }
            }

            if (m_bInTestMode)
                DoTestModeStop();

            if (DS.NumChannels == 0)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S1"));
                return;
            }
            if (m_Parent.m_if.Open() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S3"));
                return;
            }
            if (m_Parent.Wizard_IsInterfaceStillSame() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S4"));
                m_Parent.m_if.Close();
                return;
            }
			if (m_Parent.m_if.IndicateProgramMode(CalroVan.InterfaceBase.ProgramMode.GraphicalRecording) == false)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("START_S3"));
				m_Parent.m_if.Close();
				return;
			}
			DS.nAnalysisMode = DS.AnalysisModeType.None;
			DS.nGraphLine = DS.GraphLineType.Line;
			DS.nGraphAxis = DS.GraphAxisType.Time;
			DS.nGraphCrossSize = 0;
            // Clears every selection flag up to the largest channel count, so no region stays
            // selected on the new live trace.
            int nTotalChannels = DS.GetMaxChannelSize();
			for (int c = 0; c < nTotalChannels; c++)
				DS.abSelections[c] = false;
			DS.bPreTriggerExists = false;
            PerformanceStats.Clear();
            PerformanceStats.Start(9);
            PerformanceStats.Stop(9);
            PreFunctionInit();
			DS.bRunning = true;
			m_Parent.SetToolbarAndMenuState();
			// Integer division drops the fractional seconds. A time of 12.73 s past the minute is
			// stored as 12 s.
			DS.dtStartTime = new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
			m_Parent.SetDocumentTitleToTime();
			DS.alChannelInfo.Clear();
			for (int i = 0; i < DS.astrComments.Length; i++)
				DS.astrComments[i] = null;
			SetupNewChannels(NewSetupAction.Keep_Current_Channel_Selection, NewSetupActionP2.Normal);

            // Clients first get the new setup and data and are then told logging has started. Stop
            // resumes the redirect paused here.
            if (SSServer.ServerStarted)
            {//new setup
                SSServer_SendNewSetup(SSServer.ToClients.All);
                SSGraphModeSendNewData(SSServer.ToClients.All);
                SSGraphModeStartLogging(SSSerialise.StartLoggingType.RealTime);
                SSLocalLoggerRedirect.Pause();
            }

            // Paired with the KeepAwake.Stop calls in StopScanModeCallBack and StopRollMode.
            KeepAwake.Start();
            if (IsRollMode())
            {
                m_nStartMode = StartMode.Roll;
                StartRollMode();
            }
            else
            {
                m_nStartMode = StartMode.Scan;
                StartScanMode();
            }
        }

        /// <summary>
        /// In scan mode this only signals the thread to end. The interface is closed and
        /// DS.bRunning is cleared later on the UI thread by StopScanModeCallBack. Roll mode cleans
        /// up at once.
        /// </summary>
        protected override void Stop()
        {
            if (m_nStartMode == StartMode.Scan)
                StopScanMode();
            else
                StopRollMode();
            if (SSServer.ServerStarted)
            {
                SSGraphModeStopLogging();
                SSLocalLoggerRedirect.Resume();
            }
        }




        //threading functions---------------------------------------------------------------

        private void StartScanMode()
        {
            DS.bScopeInRollMode = false;
            m_bStopPressed = false;
            m_bControlChange = false;
            m_bIntervalChange = false;
            m_tsScopeIntersample = m_tsSetupIntersample;
            ((InterfaceEasySense)m_Parent.m_if).ScopeStart();//disables the graphical traffic light. Re-enables when stopped
            if (((InterfaceEasySense)m_Parent.m_if).SupportsStreamMode() == true)
                m_nScanMode = ScanMode.Stream;
            else
                m_nScanMode = ScanMode.LogAndRetrieve;
            m_threadComms = new Thread(new ThreadStart(ScanThread));
		    m_threadComms.Start();
        }

        /// <summary>
        /// In stream mode the device scan is also aborted, so the polling loop sees the flag
        /// without waiting for a trigger. In log-and-retrieve mode the thread sees it only after
        /// m_areLogFinished is signalled.
        /// </summary>
        private void StopScanMode()
        {
            m_bStopPressed = true;
            if (m_nScanMode == ScanMode.Stream)
                ((InterfaceEasySense)m_Parent.m_if).ScopeAbortScan();
        }

      
        /// <summary>
        /// Reached only through BeginInvoke at the end of ScanThread, so it runs on the UI thread
        /// after the thread has left its loop. It releases the interface and clears DS.bRunning,
        /// which m_timerModeChange_Tick waits for.
        /// </summary>
        private void StopScanModeCallBack()
        {
            
            ((InterfaceEasySense)m_Parent.m_if).ScopeStop();//re-enables the graphical traffic light
            
            DS.dtStartTime = new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
            m_graphical.Invalidate(true);
            m_dlv.Repopulate(false);
            m_Parent.m_if.IndicateProgramMode(CalroVan.InterfaceBase.ProgramMode.Idle);
            m_Parent.m_if.Close();
            DS.bRunning = false;
            m_Parent.SetToolbarAndMenuState();
            JalreNex.KeepAwake.Stop();
        }

        /// <summary>
        /// Capture loop of scan mode, run on m_threadComms. Each pass rebuilds the trigger
        /// parameters from the current fields, arms a capture, waits by polling or on the event
        /// while handling control changes, then copies the data and has the UI thread draw it. It
        /// ends on stop, on an interface error or after one SingleShot capture, and the last step
        /// queues StopScanModeCallBack.
        /// </summary>
        private void ScanThread()
        {
            // Taken once and passed to every arm of this run.
            DateTime dtStart = DateTime.Now;

            // One bit per selected sensor, lowest sensor in bit 0. For example, sensors 0 and 2
            // selected give 1 | 4 = 5.
            byte bySensorMask = 0;
            byte nMask = 1;
            for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
            {
		        if (m_Parent.m_wd[i].bSelected)
			        bySensorMask |= nMask;
		        nMask *= 2;
            }

            m_areLogFinished = new AutoResetEvent(false);
            ((InterfaceEasySense)m_Parent.m_if).ScopeReadCalTables(bySensorMask);
            // Due time and period are both infinite, so the timer stays idle until Auto mode calls
            // Change.
            m_timerAutoScan = new System.Threading.Timer(m_tcbAutoTimer, null, Timeout.Infinite, Timeout.Infinite);
            IAsyncResult iar = null;
            while (true)
            {
                PerformanceStats.RecordBaseAndDif();
                // Finds the interface sensor whose entry in anChannelMap equals the DS trigger
                // channel. It falls back to sensor 0 when none matches. Because this is done on
                // every pass, a changed trigger channel takes effect at the next arm.
                int nTriggerChannel = 0;
				for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
				{
					if (DS.anChannelMap[i] == DS.nScopeTriggerChannel)
					{
						nTriggerChannel = i;
						break;
					}
				}

                InterfaceBase.TriggerComparisonType tct;
                // A positive edge triggers on greater-or-equal and a negative edge on
                // less-or-equal.
                if (m_nScopeTriggerEdge == ViewScopeControls.TriggerEdgeType.Positive)
                    tct = InterfaceBase.TriggerComparisonType.GreaterOrEquals;
                else
                    tct = InterfaceBase.TriggerComparisonType.LessOrEquals;
                InterfaceBase.TriggerPrePositionType tppt = InterfaceBase.TriggerPrePositionType.N_0_Pc;
                switch (m_nScopePreTrigPosition)
                {
                    case ViewScopeControls.PreTriggerPositionType.N0PC: 
                        tppt = InterfaceBase.TriggerPrePositionType.N_0_Pc;
                        break;
                    case ViewScopeControls.PreTriggerPositionType.N25PC:
                        tppt = InterfaceBase.TriggerPrePositionType.N_25_Pc;
                        break;
                    case ViewScopeControls.PreTriggerPositionType.N50PC:
                        tppt = InterfaceBase.TriggerPrePositionType.N_50_Pc;
                        break;
                    case ViewScopeControls.PreTriggerPositionType.N75PC:
                        tppt = InterfaceBase.TriggerPrePositionType.N_75_Pc;
                        break;
                    case ViewScopeControls.PreTriggerPositionType.N100PC:
                        tppt = InterfaceBase.TriggerPrePositionType.N_100_Pc;
                        break;
                }
                InterfaceBase.ScanCommsAction sca;
                // Normal and SingleShot pass BreakAllPatterns; Auto passes OnlyBreakTheFirst.
                if (m_nScopeTriggerMode == ViewScopeControls.TriggerModeType.Normal || m_nScopeTriggerMode == ViewScopeControls.TriggerModeType.SingleShot)
                    sca = InterfaceBase.ScanCommsAction.BreakAllPatterns;
                else//auto
                    sca = InterfaceBase.ScanCommsAction.OnlyBreakTheFirst;
                if (m_Parent.m_if.SetupFastScopeScan(InterfaceBase.TriggerOnType.TriggerOnChannel, dtStart, tct,
                    nTriggerChannel, DS.fScopeTriggerLevel, InterfaceBase.TriggerDigitalChannelType.DigitalAPressedOnly,
                    tppt,
                    m_tsScopeIntersample, bySensorMask, m_nSetupNumSamples,//this is the number of samples to be logged
                    sca, m_areLogFinished) == false)
                {
				    RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S2"));
                    break;
                }
                if (m_nScopeTriggerMode == ViewScopeControls.TriggerModeType.Auto)
                {
                    // The timeout follows the capture length in ms, rounded up to 1, 2 or 3 s. For
                    // example, 256 × 1 ms = 256 ms gives 1000, 256 × 5 ms = 1280 ms gives 2000,
                    // and 256 × 19 ms = 4864 ms gives 3000.
                    long lLargestTime = ((long)m_nNumScopeSamples) * m_tsScopeIntersample.Ticks / TimeSpan.TicksPerMillisecond;
                    int nAutoTime;
                    if (lLargestTime < 1000)
                        nAutoTime = 1000;
                    else if (lLargestTime < 2000)
                        nAutoTime = 2000;
                    else
                        nAutoTime = 3000;
                    m_timerAutoScan.Change(nAutoTime, nAutoTime);
                }
                m_bAutoModeTimerGoneOff = false;
                // Stream mode polls the device until the capture finishes, a stop or settings
                // change arrives, or the auto timer fires. After an auto timeout the scan is
                // aborted and control falls through to retrieval and drawing. The other exits
                // either leave the thread or re-arm without drawing.
                if (m_nScanMode == ScanMode.Stream)
                {
                    bool bExit = false;
                    bool bNextLoop = false;
				    while (true)
				    {
                        bool bFinished;
	                    if (m_Parent.m_if.FastAndScopeIsScanFinished(out bFinished) == false)
	                    {
				            // The letter added to each message shows which step failed: A, B, D1,
				            // E or F.
				            RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1") + "A");
                            bExit = true;
		                    break;
	                    }
	                    if (bFinished)
		                    break;
					    if (m_bStopPressed || m_bControlChange || m_bIntervalChange)
					    {
                            if (m_Parent.m_if.FastAndScopeAbortScan() == false)
						    {
				                RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1") + "B");
                                bExit = true;
						        break;
					        }
						    // Extra data sets are removed after an abort so that the next
						    // retrieval, which takes the last set, finds the right one.
						    if(((InterfaceEasySense)m_Parent.m_if).ScopeDeleteExtraDataSets() == false)
						    {
				                RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1") + "D1");
                                bExit = true;
						        break;
					        }
						    if(m_bStopPressed)
                            {
                                bExit = true;
						        break;
                            }
                            // Invoke is synchronous, so ChangeToNewInterval has updated
                            // m_tsScopeIntersample on the UI thread before the next arm reads it.
                            if (m_bIntervalChange)
                            {
                                m_bIntervalChange = false;
                                m_Parent.Invoke(m_DoChangeInterval);
                            }
						    m_bControlChange = false;
                            bNextLoop = true;
						    break;
					    }
					    if(m_bAutoModeTimerGoneOff)
					    {
                            if (m_Parent.m_if.FastAndScopeAbortScan() == false)
						    {
				                RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1") + "E");
                                bExit = true;
					        }
						    break;
					    }
				    }
                    if (bExit)
                        break;
                    if (bNextLoop)
                        continue;
                }
                else
                {//scan
           			m_areLogFinished.WaitOne();//which ever completes first here will cause the loop to go around again.

                    if (m_bStopPressed)
                        break;

 					// The control handlers abort only in stream mode, so in this mode a changed
 					// setting is seen only after the running capture has signalled the event. The
 					// captured data is then discarded and the scan is re-armed.
 					if(m_bControlChange || m_bIntervalChange)
					 {
                         if (m_bIntervalChange)
                         {
                             m_bIntervalChange = false;
                             m_Parent.Invoke(m_DoChangeInterval);
                         }
    					 m_bControlChange = false;
						 continue;
					 }
                }

                //do analogue conversion and query callibration and draw
                if(iar != null)
                    m_Parent.EndInvoke(iar);
				// Copies the finished capture into the DS channel buffers before drawing.
				if(ScopeGetDataIntoMemory() == false)
				{
				    RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1") + " F");
					break;
				}
                // A synchronous Invoke: the thread waits for the redraw, so the DS buffers are not
                // refilled while they are being drawn.
                m_Parent.Invoke(m_DoDrawScope);
				 
                if(m_nScopeTriggerMode == ViewScopeControls.TriggerModeType.SingleShot)
					break;
            }
            // The timer is disposed on the scan thread. Cleanup is queued with BeginInvoke, so the
            // thread ends without waiting on the UI thread.
            m_timerAutoScan.Dispose();
            m_Parent.BeginInvoke(m_DoStopScanModeCallBack);
        }



        private void CallbackAutoTimer(object stateInfo)
        {//this thread runs in an undefined thread!! - dont' call anything except m_tcbAutoTimer
            // The timer is not disarmed when the mode leaves Auto, so this check makes any later
            // ticks do nothing.
            if (m_nScopeTriggerMode == ViewScopeControls.TriggerModeType.Auto)
            {
                m_bAutoModeTimerGoneOff = true;
                if (m_nScanMode == ScanMode.Stream)
                    ((InterfaceEasySense)m_Parent.m_if).ScopeDoAutoScan();
            }
            //return - but don't call anything that uses a message queue or GDI fn - will stuff up other thread
        }

        //-----------------------------------------------------------------




        private bool ScopeGetDataIntoMemory()
        {
            CalroVan.InterfaceBase.RetrieveDataType rdt;
            if (m_Parent.m_if.RetrieveLastDataSetWithDelete_Open(out rdt) == false)
                return false;

            int nNumChannels, nSamples, nPreTriggerSamples;
            bool bHasPreTrigger;
            TimeSpan tsInterstample;
            DateTime dt;
            string strStartCondition;
            if (m_Parent.m_if.RetrieveDataSet_GetAnalogueInfo(out nNumChannels, out nSamples, out bHasPreTrigger, out nPreTriggerSamples, out tsInterstample, out dt, out strStartCondition) == false)
                return false;

			DS.bPreTriggerExists = bHasPreTrigger;
			DS.nPreTriggerSample = nPreTriggerSamples;

            //clear all channels data
            for (int c = 0; c < DS.alChannelInfo.Count; c++)
            {
                ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[c];
                ci.nDataSize = 0;
                DS.alChannelInfo[c] = ci;
            }

            float[] afData = new float[nNumChannels];
            int nCopySamples = nSamples;
            // A data set longer than the display is cut to the first 256 samples. For example, 300
            // reported samples means 256 rows are read.
            if (nCopySamples > m_nNumScopeSamples)
                nCopySamples = m_nNumScopeSamples;
            for (int n = 0; n < nCopySamples; n++)
            {
                if (!m_Parent.m_if.RetrieveDataSet_GetAnalogueSamples(ref afData))
                    return false;
                //set data into ChannelInfo
                for (int c = 0; c < DS.alChannelInfo.Count; c++)
                {
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[c];
                    // nDataSize was reset to zero above, so row n lands in fData[n].
                    ci.fData[ci.nDataSize] = afData[c];
                    ci.nDataSize++;
                    DS.alChannelInfo[c] = ci;
               }
            }

            m_Parent.m_if.RetrieveDataSet_Close();
            DS.bDirty = true;
            return true;
        }

        /// <summary>
        /// Runs on the UI thread through m_DoDrawScope, invoked from ScanThread.
        /// </summary>
        private void DrawScopeData()
        {
			m_graphical.ScopeUnDrawAndDrawXOR();
        }

        //roll mode---------------------------------------------------------------
        private void StartRollMode()
        {
            PerformanceStats.Clear();
            DS.bScopeInRollMode = true;
            m_nNumSamplesTaken = 0;
			m_timerRollMode = new System.Windows.Forms.Timer();
			m_timerRollMode.Tick += new EventHandler(ScopeTimerEventProcessorRoll);
			m_timerRollMode.Interval = (int)DS.tsInterval.TotalMilliseconds;
			m_timerRollMode.Enabled = true;
			ScopeTimerEventProcessorRoll(null, null);
        }

        /// <summary>
        /// All cleanup happens here at once because roll mode has no worker thread. Clearing
        /// DS.bRunning makes any tick already queued return without reading.
        /// </summary>
        private void StopRollMode()
        {
			if(m_timerRollMode != null)
	            m_timerRollMode.Enabled = false;
			m_timerRollMode = null;
			DS.bRunning = false;
			m_graphical.Invalidate(true);
			m_dlv.Repopulate(false);
			m_Parent.m_if.IndicateProgramMode(CalroVan.InterfaceBase.ProgramMode.Idle);
			m_Parent.m_if.Close();
			m_Parent.SetToolbarAndMenuState();
            JalreNex.KeepAwake.Stop();
        }

        /// <summary>
        /// Used when an interval change stays inside roll mode. The timer is retimed to whole ms
        /// (50 ms = 500000 ticks / 10000 = 50). Every mapped channel is emptied so old samples at
        /// the old spacing are not drawn on the new time axis.
        /// </summary>
        private void AdjustRollInterval()
        {
            m_timerRollMode.Interval = (int)(m_tsSetupIntersample.Ticks / TimeSpan.TicksPerMillisecond);
            m_nNumSamplesTaken = 0;
            //need to redim all channel infos, because they're now out of range
            int n = m_Parent.m_if.GetCapabilities().nNumChannels;
            for (int i = 0; i < n; i++)
            {
                int nMapping = DS.anChannelMap[i];
                if (nMapping >= 0)
                {
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nMapping];
                    ci.nDataSize = 0;
                    DS.alChannelInfo[nMapping] = ci;
                }

            }
        }

        private void ScopeTimerEventProcessorRoll(object sender, System.EventArgs e)
        {
            RollModeReading();
        }

        /// <summary>
        /// Takes one reading per tick. It reads every interface channel once, then for each channel
        /// mapped into DS appends the calibrated value, or shifts the full buffer and puts the
        /// value at the end. For example, after 256 ticks nDataSize is 256, and the 257th tick
        /// moves fData[1..255] down and writes the new value at 255.
        /// </summary>
        private void RollModeReading()
        {
            // Pending messages are handled first, so a Stop issued meanwhile is caught by the
            // DS.bRunning check below.
            System.Windows.Forms.Application.DoEvents();

            PerformanceStats.RecordBaseAndDif();

            if (!DS.bRunning)
                return;

            PerformanceStats.Start((int)PerformanceStats.cnst.Query);
            PerformanceStats.Start((int)PerformanceStats.cnst.Transact);
            if (m_Parent.m_if.ReadAllChannels() == false)
            {
                // Any read or calibration failure ends the run through Stop, which in roll mode
                // closes the interface.
                Stop();//will do an exception and terminate log setup
                return;
            }
            PerformanceStats.Stop((int)PerformanceStats.cnst.Transact);
            int nTotalChannels = m_Parent.m_if.GetCapabilities().nNumChannels;
            PerformanceStats.Start((int)PerformanceStats.cnst.Processor);
            bool bReloading = false;
            for (int nEasySenseIndex = 0; nEasySenseIndex < nTotalChannels; nEasySenseIndex++)
            {
                int nOurChannel = DS.anChannelMap[nEasySenseIndex];
                if(nOurChannel >= 0)
                {
                    float fReadingVal;
                    if(m_Parent.m_if.GetAnalogueCalibratedValue(nEasySenseIndex,out fReadingVal) == false)
                    {
                        Stop();//will do an exception and terminate log setup
                        return;
                    }
					ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nOurChannel];
					if (ci.nDataSize == m_nSetupNumSamples)
					{//shunt the last one up and put this reading on the end
						for (int i = 0; i < m_nSetupNumSamples - 1; i++)
							ci.fData[i] = ci.fData[i + 1];
						ci.fData[m_nSetupNumSamples - 1] = fReadingVal;
                        // bReloading ends up reflecting the last mapped channel handled. It is
                        // sent to clients as ScrollDataFirst, which tells them whether to shift
                        // before writing.
                        bReloading = true;
					}
					else
					{
						ci.fData[ci.nDataSize] = fReadingVal;
						ci.nDataSize++;
                        // This counts once per mapped channel rather than once per tick, so with
                        // two channels it goes up by 2 each tick until the buffers fill.
                        m_nNumSamplesTaken++;
                        bReloading = false;
					}
                    DS.alChannelInfo[nOurChannel] = ci;
                }
            }
            DS.bDirty = true;

            // Each client gets the newest value of every DS channel, or NaN for channels that are
            // not updating, plus the highest last index. With full buffers that index is 255, and
            // SSClient_GraphScopeRollSample writes the value there after shifting.
            if (SSServer.ServerStarted)
            {
                float[] afReadings = new float[DS.NumChannels];
                int nXSamplesFalse=0;
                for (int c = 0; c < DS.NumChannels; c++)
                {
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[c];
                    if (ci.bUpdating == false)
                    {
                        afReadings[c] = float.NaN;
                        continue;
                    }
                    afReadings[c] = ci.fData[ci.nDataSize - 1];
                    nXSamplesFalse = Math.Max(nXSamplesFalse, ci.nDataSize-1);
                }
                SSSerialise.NewGraphScopeRollPoint NNGSRP = new SSSerialise.NewGraphScopeRollPoint(nXSamplesFalse, afReadings, bReloading);
                SSServer.NotifyClients(SSSerialise.SeGraphScopeRollSample(NNGSRP));
            }

            PerformanceStats.Stop((int)PerformanceStats.cnst.Processor);
           
            PerformanceStats.Start((int)PerformanceStats.cnst.Draw);
            //only need to update the screen
            m_graphical.ScopeUnDrawAndDrawXOR();
			PerformanceStats.Stop((int)PerformanceStats.cnst.Draw);

            PerformanceStats.Stop((int)PerformanceStats.cnst.Query);
            PerformanceStats.RecordRelativeTime(30);
	        return;
		}
		

		/// <summary>
		/// Every trigger handler follows this pattern. It stores the new setting, and if a scan
		/// (not roll) is running it flags the scan thread to re-arm with it. In stream mode it also
		/// aborts the current device scan so the polling loop reacts at once.
		/// </summary>
		private void m_scope_TriggerModeChanged(object sender, System.EventArgs e)
		{
            m_nScopeTriggerMode = m_scope.TriggerMode;
			if(DS.bRunning == true && IsRollMode() == false)
			{
				m_bControlChange = true;
				if(m_nScanMode == ScanMode.Stream)
					((InterfaceEasySense)m_Parent.m_if).ScopeAbortScan();
			}
		}
		
        private void m_scope_TriggerEdgeChanged(object sender, System.EventArgs e)
        {
            m_nScopeTriggerEdge = m_scope.TriggerEdge;
            if (DS.bRunning == true && IsRollMode() == false)
            {
                m_bControlChange = true;
                if (m_nScanMode == ScanMode.Stream)
                    ((InterfaceEasySense)m_Parent.m_if).ScopeAbortScan();
            }
        }


		/// <summary>
		/// Choosing a trigger channel resets the level to the middle of that channel's range. For
		/// example, a 0 to 10 range gives 5. With no channels the event is ignored.
		/// </summary>
		private void m_scope_TriggerChannelChanged(object sender, System.EventArgs e)
		{
			if (DS.NumChannels == 0)
				return;
			DS.nScopeTriggerChannel = m_scope.TriggerChannel;
			DS.fScopeTriggerLevel = (DS.GetChannelMax(DS.nScopeTriggerChannel) + DS.GetChannelMin(DS.nScopeTriggerChannel)) / 2.0f;
			m_graphical.Invalidate(true);
			ScopeUpdateControlsTrigger();
			if(DS.bRunning == true && IsRollMode() == false)
			{
				m_bControlChange = true;
				if(m_nScanMode == ScanMode.Stream)
					((InterfaceEasySense)m_Parent.m_if).ScopeAbortScan();
			}
		}

		/// <summary>
		/// Each press moves the level by a fiftieth of the channel range, capped at the maximum.
		/// For example, on a -10 to 10 range the step is 0.4, and 9.8 becomes 10.2, then 10.
		/// </summary>
		private void m_scope_TriggerLevelPlus(object sender, System.EventArgs e)
		{
            //factor added
            float fFactor = (DS.GetChannelMax(DS.nScopeTriggerChannel) - DS.GetChannelMin(DS.nScopeTriggerChannel)) / 50.0f;
			DS.fScopeTriggerLevel += fFactor;
			if (DS.fScopeTriggerLevel > DS.GetChannelMax(DS.nScopeTriggerChannel))
				DS.fScopeTriggerLevel = DS.GetChannelMax(DS.nScopeTriggerChannel);
			m_graphical.Invalidate(true);
			ScopeUpdateControlsTrigger();
			if(DS.bRunning == true && IsRollMode() == false)
			{
				m_bControlChange = true;
				if(m_nScanMode == ScanMode.Stream)
					((InterfaceEasySense)m_Parent.m_if).ScopeAbortScan();
			}
		}

		/// <summary>
		/// Mirror of TriggerLevelPlus: one fiftieth of the range down, floored at the channel
		/// minimum.
		/// </summary>
		private void m_scope_TriggerLevelMinus(object sender, System.EventArgs e)
		{
            //factor inserted
            float fFactor = (DS.GetChannelMax(DS.nScopeTriggerChannel) - DS.GetChannelMin(DS.nScopeTriggerChannel)) / 50.0f; 
			DS.fScopeTriggerLevel -= fFactor;
			if (DS.fScopeTriggerLevel < DS.GetChannelMin(DS.nScopeTriggerChannel))
				DS.fScopeTriggerLevel = DS.GetChannelMin(DS.nScopeTriggerChannel);
			m_graphical.Invalidate(true);
			ScopeUpdateControlsTrigger();
			if(DS.bRunning == true && IsRollMode() == false)
			{
				m_bControlChange = true;
				if(m_nScanMode == ScanMode.Stream)
					((InterfaceEasySense)m_Parent.m_if).ScopeAbortScan();
			}
		}
		
        private void m_scope_PreTriggerChanged(object sender, System.EventArgs e)
        {
            m_nScopePreTrigPosition = m_scope.PreTriggerPosition;
            if (DS.bRunning == true && IsRollMode() == false)
            {
                m_bControlChange = true;
                if (m_nScanMode == ScanMode.Stream)
                    ((InterfaceEasySense)m_Parent.m_if).ScopeAbortScan();
            }
        }

		
		/// <summary>
		/// Moves to the next option in m_aSi and does nothing at the last one. The new setup is
		/// then sent to clients.
		/// </summary>
		private void m_scope_IntervalMinus(object sender, System.EventArgs e)
		{
            if (m_nIntervalIndex == m_aSi.Length - 1)
                return;
			CommonIntervalChange(true);
            SSServer_SendNewSetup(SSServer.ToClients.All);
		}
		
		/// <summary>
		/// Moves to the previous option, but only if that option can carry the current channel
		/// count. ScopeUpdateControlsInterval applies the same test when it enables the button.
		/// </summary>
		private void m_scope_IntervalPlus(object sender, System.EventArgs e)
		{
            if (m_nIntervalIndex == 0)
                return;
            if (m_aSi[m_nIntervalIndex - 1].nMaxChannels < DS.NumChannels)
                return;
			CommonIntervalChange(false);
            SSServer_SendNewSetup(SSServer.ToClients.All);
		}
		
		/// <summary>
		/// While not running, it only applies the new display span. While running there are three
		/// cases: scan to scan flags the thread, roll to roll applies and retimes at once, and
		/// crossing 20 ms stops and restarts in the other mode. For example, going from 10 ms to 20
		/// ms crosses the boundary, because IsRollMode turns true at 20 ms.
		/// </summary>
		private void CommonIntervalChange(bool bPlus)
		{
			bool bWasInRollMode;
			bool bIsInRollMode;
            bWasInRollMode = IsRollMode();
			if (bPlus)
				m_nIntervalIndex++;
			else
				m_nIntervalIndex--;
            m_tsSetupIntersample = m_aSi[m_nIntervalIndex].tsIntersample;
            bIsInRollMode = IsRollMode();
            ScopeUpdateControlsInterval();
            if (!DS.bRunning)
			{
				ChangeToNewInterval();
				return;
			}
			if (bWasInRollMode == false && bIsInRollMode == false)
			{
				m_bIntervalChange = true;
				if(m_nScanMode == ScanMode.Stream)
					((InterfaceEasySense)m_Parent.m_if).ScopeAbortScan();
			}
			else if(bWasInRollMode == true && bIsInRollMode == true)
			{
				ChangeToNewInterval();
				AdjustRollInterval();
			}
			else
			{
				// The interval buttons stay disabled until m_timerModeChange_Tick restarts, so no
				// second change can arrive during the switch.
				m_scope.SetIntervalButtonState(false, false);
				Stop();
				// A scan stop finishes later on the UI thread, so a 50 ms timer waits for
				// DS.bRunning to clear before Start is called again.
				m_timerModeChange = new System.Windows.Forms.Timer();
				m_timerModeChange.Tick += new EventHandler(m_timerModeChange_Tick);
				m_timerModeChange.Interval = 50;
				m_timerModeChange.Enabled = true;
			}
		}
		
		/// <summary>
		/// Recomputes the display span and axis from m_tsSetupIntersample and copies it into
		/// m_tsScopeIntersample for the next arm. It touches graph controls, so the scan thread
		/// calls it through Invoke.
		/// </summary>
		private void ChangeToNewInterval()
		{
			DS.nMaxDisplayReading = m_nSetupNumSamples - 1;
            DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
			DS.ResetTimeFormat();
			DS.tsInterval = m_tsSetupIntersample;
			m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
			m_graphical.Invalidate(true);
			m_tsScopeIntersample = m_tsSetupIntersample;
		}
		
		/// <summary>
		/// Keeps ticking until the previous mode has cleared DS.bRunning. It then applies the
		/// interval, starts in the new mode and re-enables the interval buttons.
		/// </summary>
		private void m_timerModeChange_Tick(object sender, System.EventArgs e)
		{
			if (DS.bRunning == true)
				return;
			m_timerModeChange.Enabled = false;
			m_timerModeChange = null;
			ChangeToNewInterval();
			Start();
			m_scope.SetIntervalButtonState(true, true);
		}

		
		/// <summary>
		/// Formats the trigger level with the trigger channel's decimals and unit. With no
		/// channels, both placeholders get a space.
		/// </summary>
		private void ScopeUpdateControlsTrigger()
		{
			StringBuilder sb = new StringBuilder();
			if (DS.NumChannels != 0)
			{
				sb.AppendFormat(CultureInfo.CurrentCulture, MT.LU("SCOPEC_S1"), 
					DS.fToS(DS.fScopeTriggerLevel, DS.GetChannelDecimals(DS.nScopeTriggerChannel)), 
					DS.GetChannelUnit(DS.nScopeTriggerChannel));
			}
			else
				sb.AppendFormat(CultureInfo.CurrentCulture, MT.LU("SCOPEC_S1"), " ", " ");
			m_scope.SetTriggerLevelString(sb.ToString());
		}
		
		/// <summary>
		/// Shows the interval in µs below 1 ms, in ms below 1 s and in s otherwise. For example,
		/// 500 µs = 5000 ticks ÷ 10 = 500, and 20 ms = 200000 ticks ÷ 10000 = 20.
		/// </summary>
		private void ScopeUpdateControlsInterval()
		{
			StringBuilder sb = new StringBuilder();
			int nIntersample;
			string strIntervalUnits;
			if (m_tsSetupIntersample.TotalMilliseconds < 1.0)
			{
				nIntersample = (int)(m_tsSetupIntersample.Ticks / (TimeSpan.TicksPerSecond/1000000.0));
				strIntervalUnits = MT.LU("SCOPEC_S2"); //us
			}
			else if (m_tsSetupIntersample.TotalSeconds < 1.0)
			{
				nIntersample = (int)(m_tsSetupIntersample.Ticks / TimeSpan.TicksPerMillisecond);
				strIntervalUnits = MT.LU("SCOPEC_S3");  //ms
			}
			else
			{
				nIntersample = (int)(m_tsSetupIntersample.Ticks / TimeSpan.TicksPerSecond);
				strIntervalUnits = MT.LU("SCOPEC_S4");  //s
			}
       
			sb.Length = 0;
			sb.AppendFormat(CultureInfo.CurrentCulture, MT.LU("SCOPEC_S6"), nIntersample, strIntervalUnits);
			m_scope.SetIntervalString(sb.ToString());
         
			//activations
            bool bLess = true;   //used in scope mode, not in rollmode
            if (m_nIntervalIndex == m_aSi.Length - 1)
                bLess = false;
            bool bMore = true;
            if (m_nIntervalIndex >= m_aSi.Length)
                bMore = false;
            else if (m_nIntervalIndex == 0 || m_aSi[m_nIntervalIndex - 1].nMaxChannels < DS.NumChannels)
                bMore = false;
			m_scope.SetIntervalButtonState(bMore, bLess);
         
			sb.Length = 0;
            bool bGrayTriggerOptions;
			// Roll mode shows a fixed duration text and passes false to GreyTriggerOptions; scan
			// mode shows the capture length and passes true.
			if (IsRollMode())
			{
				sb.Append(MT.LU("SCOPEC_S5"));
                bGrayTriggerOptions = false;
			}
			else  
			{	//duration of sampling
				// Capture length in µs, because one tick is 100 ns. For example, 256 × 10000 ticks
				// (1 ms) ÷ 10 = 256000 µs, shown as 256 ms.
				float fTime = m_nSetupNumSamples * (float)m_tsSetupIntersample.Ticks / 10.0f;
				float fUnitDur;
				if (fTime < 1000.0)
				{
					fUnitDur = fTime;
					strIntervalUnits = MT.LU("SCOPEC_S2"); //us
				}
				else if(fTime >= 1000.0 && fTime < 1000000.0)
				{
					fUnitDur = (float)((double)fTime / 1000.0);
					strIntervalUnits = MT.LU("SCOPEC_S3");  //ms
				}
				else
				{
					fUnitDur = (float)((double)fTime / 1000000.0);
					strIntervalUnits = MT.LU("SCOPEC_S4");  //s
				}
				sb.AppendFormat(CultureInfo.CurrentCulture, MT.LU("SCOPEC_S7"), fUnitDur, strIntervalUnits);
                bGrayTriggerOptions = true;
			}
			m_scope.SetDurationString(sb.ToString());
            m_scope.GreyTriggerOptions(bGrayTriggerOptions);
		}
		
		/// <summary>
		/// Exactly 20 ms counts as roll mode. This is the same limit as the server filter, so while
		/// the server runs every option is a roll rate.
		/// </summary>
		private bool IsRollMode()
		{
			if(m_tsSetupIntersample.TotalMilliseconds < 20.0)
				return false;
			return true;
		}		
		
		
		
		
		
		
		/// <summary>
		/// Writes a [Scope] section of key=value lines before the base data. Numbers use the
		/// invariant culture, and enum values are written as the fixed words LoadData matches.
		/// </summary>
		public override void SaveData(System.IO.StreamWriter sw)
		{
			string strKey;
            strKey = "[Scope]";
            sw.WriteLine(strKey);
			string strValue = "";
            switch (m_nScopeTriggerMode)
            {
                case ViewScopeControls.TriggerModeType.Normal: strValue = "Normal"; break;
                case ViewScopeControls.TriggerModeType.Auto: strValue = "Auto"; break;
                case ViewScopeControls.TriggerModeType.SingleShot: strValue = "Single"; break;
            }
			strKey = string.Format(CultureInfo.InvariantCulture, "SC_TriggerNormal={0}", strValue);
			sw.WriteLine(strKey);
			strKey = string.Format(CultureInfo.InvariantCulture, "SC_TriggerLevel={0}", DS.fScopeTriggerLevel);
			sw.WriteLine(strKey);
			strKey = string.Format(CultureInfo.InvariantCulture, "SC_TriggerChan={0}", DS.nScopeTriggerChannel);
			sw.WriteLine(strKey);
            strValue = "";
            switch (m_nScopePreTrigPosition)
            {
                case ViewScopeControls.PreTriggerPositionType.N0PC: strValue = "N0PC"; break;
                case ViewScopeControls.PreTriggerPositionType.N25PC: strValue = "N25PC"; break;
                case ViewScopeControls.PreTriggerPositionType.N50PC: strValue = "N50PC"; break;
                case ViewScopeControls.PreTriggerPositionType.N75PC: strValue = "N75PC"; break;
                case ViewScopeControls.PreTriggerPositionType.N100PC: strValue = "N100PC"; break;
            }
			strKey = string.Format(CultureInfo.InvariantCulture, "SC_PreTriggerPosition={0}", strValue);
			sw.WriteLine(strKey);
            strValue = "";
            switch (m_nScopeTriggerEdge)
            {
                case ViewScopeControls.TriggerEdgeType.Positive: strValue = "Positive"; break;
                case ViewScopeControls.TriggerEdgeType.Negative: strValue = "Negative"; break;
            }
			strKey = string.Format(CultureInfo.InvariantCulture, "SC_TriggerEdge={0}", strValue);
			sw.WriteLine(strKey);
			strKey = string.Format(CultureInfo.InvariantCulture, "SC_IntervalIndex={0}", m_nIntervalIndex);
			sw.WriteLine(strKey);
            base.SaveData(sw);
		}

		/// <summary>
		/// Keys are matched without regard to case. A value that matches no known word leaves its
		/// field unchanged, and any other key is passed to the base class.
		/// </summary>
		public override void LoadData(string strID, string[] strP)
		{
			if(String.Compare(strID, "SC_TriggerNormal", true, CultureInfo.CurrentCulture) == 0)
			{
                switch (strP[0])
                {
                    case "Normal": m_nScopeTriggerMode = ViewScopeControls.TriggerModeType.Normal; break;
                    case "Auto": m_nScopeTriggerMode = ViewScopeControls.TriggerModeType.Auto; break;
                    case "Single": m_nScopeTriggerMode = ViewScopeControls.TriggerModeType.SingleShot; break;
                }
				return;
			}
			if(String.Compare(strID, "SC_TriggerLevel", true, CultureInfo.CurrentCulture) == 0)
			{
				DS.fScopeTriggerLevel = float.Parse(strP[0], NumberFormatInfo.InvariantInfo);
				return;
			}
			if(String.Compare(strID, "SC_TriggerChan", true, CultureInfo.CurrentCulture) == 0)
			{
				DS.nScopeTriggerChannel = int.Parse(strP[0], NumberFormatInfo.InvariantInfo);
				return;
			}
			if(String.Compare(strID, "SC_PreTriggerPosition", true, CultureInfo.CurrentCulture) == 0)
			{
                switch (strP[0])
                {
                    case "N0PC": m_nScopePreTrigPosition = ViewScopeControls.PreTriggerPositionType.N0PC; break;
                    case "N25PC": m_nScopePreTrigPosition = ViewScopeControls.PreTriggerPositionType.N25PC; break;
                    case "N50PC": m_nScopePreTrigPosition = ViewScopeControls.PreTriggerPositionType.N50PC; break;
                    case "N75PC": m_nScopePreTrigPosition = ViewScopeControls.PreTriggerPositionType.N75PC; break;
                    case "N100PC": m_nScopePreTrigPosition = ViewScopeControls.PreTriggerPositionType.N100PC; break;
                }
				return;
			}
			if(String.Compare(strID, "SC_TriggerEdge", true, CultureInfo.CurrentCulture) == 0)
			{
                switch (strP[0])
                {
                    case "Positive": m_nScopeTriggerEdge = ViewScopeControls.TriggerEdgeType.Positive; break;
                    case "Negative": m_nScopeTriggerEdge = ViewScopeControls.TriggerEdgeType.Negative; break;
                }
				return;
			}
			if(String.Compare(strID, "SC_IntervalIndex", true, CultureInfo.CurrentCulture) == 0)
			{
				m_nIntervalIndex = int.Parse(strP[0], NumberFormatInfo.InvariantInfo);
				return;
			}
			base.LoadData(strID, strP);
		}
	
		/// <summary>
		/// Pushes the loaded settings into the controls. The loaded trigger level and channel are
		/// saved before the base open and the channel-list rebuild, and restored afterwards. The
		/// level is then clamped into the channel's range, for example 12 on a 0 to 10 channel
		/// becomes 10.
		/// </summary>
		public override void PostOpen(OpenFileType nFileType)
		{
			m_scope.TriggerMode = m_nScopeTriggerMode;
            m_scope.TriggerEdge = m_nScopeTriggerEdge;
            m_scope.PreTriggerPosition = m_nScopePreTrigPosition;
			base.PostOpen(nFileType);
			float fSave = DS.fScopeTriggerLevel;
			int nSave = DS.nScopeTriggerChannel;
			PopulateScopeControlTriggerChannels(); 
			m_scope.TriggerChannel = nSave;
			if (DS.NumChannels == 0)
				return;
			DS.fScopeTriggerLevel = fSave;
			if (DS.fScopeTriggerLevel < DS.GetChannelMin(DS.nScopeTriggerChannel))
				DS.fScopeTriggerLevel = DS.GetChannelMin(DS.nScopeTriggerChannel);
			if(DS.fScopeTriggerLevel > DS.GetChannelMax(DS.nScopeTriggerChannel))
				DS.fScopeTriggerLevel = DS.GetChannelMax(DS.nScopeTriggerChannel);
			ScopeUpdateControlsTrigger();
			ScopeUpdateControlsInterval();
		}
	}
}
