/*
 * Runs remote (fast) logging on the connected interface, loads stored data sets into the shared DS
 * channel store, prints the graph or table, and exports the data to Excel. Start_Remote_Logging
 * opens the interface, puts it in Logging mode, sets up the scan and starts a 100 ms timer.
 * m_timerFast_Tick polls the scan and, when m_bCancelLogging is set, asks the interface to abort.
 * When the scan finishes, the tick retrieves the data through MergeContinuousData, runs the
 * pre-functions over it, refreshes the views and calls EndFastLogging. DS, m_bCancelLogging,
 * m_timerFast and m_dlgLogStatus are the state shared across these calls.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using JalreNex;

namespace EasySense_Software
{
    public partial class Mode_GraphBase : ModeBase
    {
        /// <summary>
        /// Two-stage trigger test on one analogue channel. In Stage1 the reading must first sit on
        /// the wrong side of the level, which arms the trigger (Stage2). A later reading that
        /// reaches the level fires it. For example, with bTestHigher set and a level of 2.0, a
        /// reading of 1.5 arms the trigger and returns false. A following 2.1 sets Triggered and
        /// returns true. Every call after that returns true at once.
        /// </summary>
        private bool RealTimeStreamTestTrigger(float[] afLoggerData)
        {
            if (m_StreamRealTime.nTriggerState == TriggerState.Triggered)
                return true;

            if (m_StreamRealTime.nTriggerState == TriggerState.Stage1)
            {
                // An out-of-range or unmapped channel (map entry -1) returns false and leaves the
                // state unchanged, so the trigger can never arm on it.
                if (m_StreamRealTime.nTriggerAnalogueChannel >= DS.nNumberInterfaceSensorsPossible)
                    return false;
                if (DS.anChannelMap[m_StreamRealTime.nTriggerAnalogueChannel] == -1)
                    return false;

                if (m_StreamRealTime.bTestHigher)
                {
                    if (afLoggerData[m_StreamRealTime.nTriggerAnalogueChannel] < m_StreamRealTime.fTriggerLevel)
                        m_StreamRealTime.nTriggerState = TriggerState.Stage2;
                }
                else
                {
                    if (afLoggerData[m_StreamRealTime.nTriggerAnalogueChannel] > m_StreamRealTime.fTriggerLevel)
                        m_StreamRealTime.nTriggerState = TriggerState.Stage2;
                }

                // Stage1 returns false even on the call that arms, so one sample cannot both arm
                // and fire the trigger.
                return false;
            }

            // Any state other than Triggered or Stage1 (such as Stage2) tests for the crossing. A
            // reading exactly equal to the level counts as a crossing in both directions.
            if (m_StreamRealTime.nTriggerAnalogueChannel >= DS.nNumberInterfaceSensorsPossible)
                return false;
            if (DS.anChannelMap[m_StreamRealTime.nTriggerAnalogueChannel] == -1)
                return false;

            if (m_StreamRealTime.bTestHigher)
            {
                if (afLoggerData[m_StreamRealTime.nTriggerAnalogueChannel] >= m_StreamRealTime.fTriggerLevel)
                    m_StreamRealTime.nTriggerState = TriggerState.Triggered;
                else
                    return false;
            }
            else
            {
                if (afLoggerData[m_StreamRealTime.nTriggerAnalogueChannel] <= m_StreamRealTime.fTriggerLevel)
                    m_StreamRealTime.nTriggerState = TriggerState.Triggered;
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The sequence is: prompt to save, open the interface, check that the interface is
        /// unchanged, set Logging mode, mark the run, then set up the scan. Each failure undoes
        /// only the steps already taken, so the interface is closed on every early return after
        /// Open succeeds.
        /// </summary>
        private void Start_Remote_Logging()
        {
            System.GC.Collect();

            // In overlay mode the new data is merged into the open document, so there is no save
            // prompt. Otherwise a false return from CheckDirtyAndSave cancels the start.
            if (m_bOverlayMode == false)
            {
                if (m_Parent.CheckDirtyAndSave() == false)
                    return;
            }

            if (m_Parent.m_if.Open() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S2"));
                return;
            }

            //Check that for instance an EasyLoggerPro hasn't been plugged since the initial connection
            if (m_Parent.Wizard_IsInterfaceStillSame() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S4"));
                m_Parent.m_if.Close();
                return;            
            }

            if (m_Parent.m_if.IndicateProgramMode(CalroVan.InterfaceBase.ProgramMode.Logging) == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S2"));
                m_Parent.m_if.Close();
                return;
            }

            // bRunning is set before SetToolbarAndMenuState so that the toolbar and menus reflect
            // the running state.
            DS.bRunning = true;
            this.SSGraphModeStartLogging(SSSerialise.StartLoggingType.Remote);
            m_Parent.DoSSServer_SetViewerBusyState(true, "Fast Logging", "Recording Data");
            m_Parent.SetToolbarAndMenuState();

            // The cancel flag is cleared before the timer starts, so a cancel left over from an
            // earlier run cannot abort this one at the first tick.
            m_bCancelLogging = false;
            m_nNumSamplesToTake = m_nSetupNumSamples;
            // Builds the channel mask for the scan, with bit k set when sensor k is selected. For
            // example, sensors 0 and 2 selected give n = 1 | 4 = 5, because j doubles on each
            // pass.
            int n = 0, j = 1;
            for (int k = 0; k < DS.nNumberInterfaceSensorsPossible; k++)
            {
                if (m_Parent.m_wd[k].bSelected)
                    n |= j;
                j *= 2;
            }

            m_dlgLogStatus.StatusText = MT.LU("LOGGING_S3");
            m_dlgLogStatus.ResetCancelButton();
            m_dlgLogStatus.TopMost = true;
            m_dlgLogStatus.Show();

            // A Windows Forms timer ticks on the UI thread, so polling and the data retrieval in
            // the tick handler run there every 100 ms.
            m_timerFast = new System.Windows.Forms.Timer();
            m_timerFast.Tick += new EventHandler(m_timerFast_Tick);
            m_timerFast.Interval = 100;
            m_timerFast.Enabled = true;

            // The comparison passed to the scan depends on the trigger source. An analogue-change
            // trigger uses the analogue comparison, and any other source uses the digital one.
            CalroVan.InterfaceBase.TriggerComparisonType nTest;
            if (m_nTriggerOn == CalroVan.InterfaceBase.TriggerOnType.AnalogueChange)
                nTest = m_nTriggerComparisonAnalogue;
            else
                nTest = m_nTriggerComparisonDigital;

            // If setup fails, everything done above is undone: the timer stops, the dialog hides,
            // the viewer busy state clears, the run ends, and the interface goes to Idle and then
            // closes.
            if (m_Parent.m_if.SetupFastScopeScan(
                m_nTriggerOn,
                m_dtTriggerTime,
                nTest,
                m_nTriggerAnalogueChannel,
                m_fTriggerLevel,
                m_nTriggerDigitalChannel,
                m_nTriggerPrePosition,
                DS.tsInterval,
                n,
                m_nNumSamplesToTake,
                CalroVan.InterfaceBase.ScanCommsAction.AttemptCommsClose,
                null) == false)
            {
                m_timerFast.Enabled = false;
                m_dlgLogStatus.Hide();
                m_Parent.DoSSServer_SetViewerBusyState(false, "", "");
                DS.bRunning = false;
                m_Parent.SetToolbarAndMenuState();
                m_Parent.m_if.IndicateProgramMode(CalroVan.InterfaceBase.ProgramMode.Idle);

                RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S2"));
                m_Parent.m_if.Close();
                return;
            }

            // KeepAwake starts only once the scan is set up. EndFastLogging stops it.
            KeepAwake.Start();
        }

        /// <summary>
        /// Puts the interface back to Idle and closes it, and ends the run on this side, whether
        /// the scan finished or a comms error stopped it.
        /// </summary>
        private void EndFastLogging()
        {
            m_Parent.m_if.IndicateProgramMode(CalroVan.InterfaceBase.ProgramMode.Idle);
            m_Parent.m_if.Close();
            KeepAwake.Stop();

            // The timer and the viewer busy state are not touched here, so each caller disables
            // the timer and clears the busy state itself.
            DS.bRunning = false;
            m_Parent.SetToolbarAndMenuState();
            m_dlgLogStatus.Hide();
        }

        /// <summary>
        /// Only the flag is set here. The abort is sent on the next timer tick, so stopping takes
        /// effect within about 100 ms.
        /// </summary>
        private void Stop_Remote_Logging()
        {
            m_bCancelLogging = true;
        }

        private void DialogLogStatus_CancelPressed(object sender, EventArgs e)
        {
            m_bCancelLogging = true;
        }

        /// <summary>
        /// Each tick first sends any requested abort, then asks whether the scan has finished. Once
        /// it has, the tick retrieves and processes the data. Any interface error ends the run and
        /// reports the same message.
        /// </summary>
        private void m_timerFast_Tick(object sender, EventArgs e)
        {
            bool bSendNew = false;

            if (m_bCancelLogging == true)
            {
                // The flag stays set, so the abort request is sent again on every later tick until
                // the scan reports finished. A failed abort ends the run at once.
                if (m_Parent.m_if.FastAndScopeAbortScan() == false)
                {
                    //error
                    m_timerFast.Enabled = false;
                    EndFastLogging();
                    m_Parent.DoSSServer_SetViewerBusyState(false, "", "");
                    RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1"));
                    return;
                }
            }

            bool bLoggingFinished;
            if (m_Parent.m_if.FastAndScopeIsScanFinished(out bLoggingFinished) == false)
            {
                //error
                m_timerFast.Enabled = false;
                EndFastLogging();
                m_Parent.DoSSServer_SetViewerBusyState(false, "", "");
                RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1"));
                return;
            }

            // The scan is still running, so this tick returns and the next tick polls again.
            if (bLoggingFinished == false)
                return;

            // The timer is stopped before the retrieval, so no further tick polls the interface
            // while the data set is read.
            m_timerFast.Enabled = false;

            //Here, logging has finished (could have been stopped by user)
            m_dlgLogStatus.StatusText = MT.LU("LOGGING_S4");

            CalroVan.InterfaceBase.RetrieveDataType nRetrieveData = default(CalroVan.InterfaceBase.RetrieveDataType);
            // The data set is opened with delete. RetrieveDataSet_Close is called only when this
            // open succeeded.
            if (m_Parent.m_if.RetrieveLastDataSetWithDelete_Open(out nRetrieveData) == true)
            {
                bool bDataMergedWithExisting = false;
                // New data is merged only in overlay mode with data already present. Otherwise the
                // channels and per-reading comments are cleared, so the retrieved channels start
                // at index 0.
                if (m_bOverlayMode == true && DS.GetMaxChannelSize() > 0)
                    bDataMergedWithExisting = true;

                if (bDataMergedWithExisting == false)
                {
                    DS.alChannelInfo.Clear();
                    for (int n = 0; n < DS.astrComments.Length; n++)
                        DS.astrComments[n] = null;    
                }

                // Records the channel count before the merge, which is the index of the first
                // retrieved channel. Below, that channel's nDataSize gives the number of readings
                // the pre-functions process.
                DS.nPreFunctionBase = DS.NumChannels;

                if (MergeContinuousData(nRetrieveData) == true)
                {
                    // Each pre-function gets a new channel appended at the end of the list. Its
                    // destination is the index that channel takes. For example, with 4 channels
                    // after the merge, the first function writes to channel 4 and the next to
                    // channel 5.
                    for (int k = 0; k < DS.alPreFunctions.Count; k++)
                    {
                        FunctionBase fn = (FunctionBase)DS.alPreFunctions[k];
                        fn.nDestinationChannel = DS.NumChannels;

                        //Add this channel
                        String strName;
                        String strUnit;
                        float fBottomOfScale;
                        float fTopOfScale;
                        int nDecimals;
                        fn.GetChannelDetails(out strName, out strUnit, out fBottomOfScale, out fTopOfScale, out nDecimals);
                        DS.AppendChannel(strName, strUnit, fBottomOfScale, fTopOfScale, nDecimals, CalroVan.InterfaceBase.SensorClass.Unknown);
                    }

                    // All pre-functions are initialised before any sample is processed. Every
                    // reading then goes through every function in list order, and
                    // DoStopModifications runs only after the last reading.
                    PreFunctionInit();

                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[DS.nPreFunctionBase];
                    int nSize = ci.nDataSize;
                    for (int n = 0; n < nSize; n++)
                        PreFunctionDoSample(n);

                    foreach (FunctionBase fn in DS.alPreFunctions)
                        fn.DoStopModifications();

                    DS.bDirty = true;
                    bSendNew = true;

                    m_Parent.SetDocumentTitleToTime();
                }

                // Statistics and views are refreshed whenever the data set opened, even if the
                // merge failed.
                if (DS.bShowStatistics == true)
                    CalcStatistics();

                m_topDisplay.Repopulate();
                m_dlv.Repopulate(false);
                m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
                m_graphical.Invalidate(true);

                m_Parent.m_if.RetrieveDataSet_Close();
            }

            // EndFastLogging runs on every path that reaches here, whether or not a data set could
            // be opened.
            EndFastLogging();
            m_timerFast.Enabled = false;
            System.GC.Collect();

            // Server clients receive the new setup and data only when new data was merged and the
            // server is running.
            if (bSendNew && SSServer.ServerStarted == true)
            {
                SSServer_SendNewSetup(SSServer.ToClients.All);
                SSGraphModeSendNewData(SSServer.ToClients.All);
                SSGraphModeStopLogging();
            }

            m_Parent.DoSSServer_SetViewerBusyState(false, "", "");
        }

        /// <summary>
        /// Initialise is called on each pre-function in DS.alPreFunctions order.
        /// </summary>
        protected void PreFunctionInit()
        {
            foreach (FunctionBase fn in DS.alPreFunctions)
                fn.Initialise();
        }

        /// <summary>
        /// Applies every pre-function to one reading index. The caller loops over the readings.
        /// </summary>
        protected void PreFunctionDoSample(int nReading)
        {
            foreach (FunctionBase fn in DS.alPreFunctions)
                fn.DoSample(nReading);
        }

        private void menuPageSetup_Click(object sender, EventArgs e)
        {
            m_Parent.PageSetupMode();
        }

        /// <summary>
        /// m_bPrintGraph tells DoPrinting whether to print the graph or the table. It has to be set
        /// before the print starts, which is why each handler sets it first.
        /// </summary>
        protected void menuPrintGraph_Click(object sender, EventArgs e)
        {
            m_bPrintGraph = true;
            m_Parent.PrintMode(false);
        }

        protected void menuPrintTable_Click(object sender, EventArgs e)
        {
            m_bPrintGraph = false;
            m_Parent.PrintMode(true);
        }

        protected void menuPrintPreviewGraph_Click(object sender, EventArgs e)
        {
            m_bPrintGraph = true;
            m_Parent.PrintPreviewMode();
        }

        protected void menuPrintPreviewTable_Click(object sender, EventArgs e)
        {
            m_bPrintGraph = false;
            m_Parent.PrintPreviewMode();
        }

        /// <summary>
        /// The graph always fits on one page. The table pages until its rows run out.
        /// </summary>
        public override void DoPrinting(Graphics g, Rectangle rect, System.Drawing.Printing.PrintPageEventArgs e, int nPageNumber)
        {
            if (m_bPrintGraph == true)
            {
                m_graphical.PrintSubGraphs(g, rect);
                e.HasMorePages = false;
            }
            else
            {
                PrintTablePage(g, rect, e, nPageNumber);
            }
        }

        private void PrintTablePage(Graphics g, Rectangle rect, System.Drawing.Printing.PrintPageEventArgs e, int nPageNumber)
        {            
            Font fnt = new Font(m_dlv.Font.Name, 8.25f, m_dlv.Font.Style);
            
            float fSingleHeight = fnt.GetHeight(g);
            // The number of lines per page is the printable height divided by the line height,
            // with any part line dropped.
            int nNumLines = (int)(rect.Height / fSingleHeight);
            float fy;
            int nCurrLine;
            String str = null;
            int nDrawX;

            int nStart;
            int nEnd = DS.GetMaxChannelSize() - 1;

            int nCols = DS.NumChannels;
            // Slot 0 holds the axis heading and slots 1 to nCols hold the channel headings as
            // "name (unit)".
            String[] astrItem = new String[nCols+2];

            //find largest column string
            int nWidthHBorder;
            SizeF size = g.MeasureString ("X", fnt);
            nWidthHBorder = (int)(size.Width);

            astrItem[0] = DS.GetCol0Text();
            size = g.MeasureString(astrItem[0], fnt);
            int nColumnWidthFirst = (int)(size.Width);
            nColumnWidthFirst += nWidthHBorder;

            // The channel column width is at least that of a padded sample number and grows to the
            // widest channel heading. All channel columns share one width, and a single
            // character's width is added as spacing.
            size = g.MeasureString("  0.0000  ", fnt);
            int nColumnWidth = (int)(size.Width);
            for (int k = 0; k < nCols; k++)
            {
                astrItem[k+1] = String.Format("{0} ({1})", DS.GetChannelName(k), DS.GetChannelUnit(k));
                nColumnWidth = Math.Max(nColumnWidth, (int)g.MeasureString(astrItem[k+1], fnt).Width);
            }
            nColumnWidth += nWidthHBorder;

            if (nPageNumber == 1)
            {
                fy = rect.Y + 0 * fSingleHeight;

                nDrawX = rect.X;

                g.DrawString(astrItem[0], fnt, Brushes.Black, nDrawX, fy);
                nDrawX += nColumnWidthFirst;

                for (int k = 0; k < nCols; k++)
                {
                    g.DrawString(astrItem[k+1], fnt, Brushes.Black, nDrawX, fy);
                    nDrawX += nColumnWidth;
                }

                g.DrawString(MT.LU("MISC_S1"), fnt, Brushes.Black, nDrawX, fy);

                nCurrLine = 2;
                nStart = 0;
            }
            else
            {
                nCurrLine = 0;
                nStart = (nPageNumber - 1) * nNumLines - 2;
            }

            while (nCurrLine < nNumLines && nStart <= nEnd)
            {
                fy = rect.Y + nCurrLine * fSingleHeight;

                nDrawX = rect.X;

                // The first column shows the 1-based reading number, the elapsed time (index ×
                // interval) in continuous mode, or the stored time stamp otherwise.
                if (DS.nGraphAxis == DS.GraphAxisType.Reading)
                    str = (nStart + 1).ToString();
                else if (DS.nDataMode == DS.DataModeType.Continuous)
                    str = DS.TimeString(new TimeSpan(nStart * DS.tsInterval.Ticks));
                else
                    str = DS.TimeString(DS.atsTimeStamps[nStart]);

                g.DrawString(str, fnt, Brushes.Black, nDrawX, fy);
                nDrawX += nColumnWidthFirst;

                for(int k=0; k<nCols; k++)
                {
                    g.DrawString(DS.fToS(DS.GetChannelData(k, nStart), DS.GetChannelDecimals(k)),
						fnt, Brushes.Black, nDrawX, fy);
                    nDrawX += nColumnWidth;
                }

                g.DrawString(DS.astrComments[nStart], fnt, Brushes.Black, nDrawX, fy);

                nCurrLine++;
                nStart++;
            }

            // The font is created per page, so it is disposed here after all drawing on the page.
            fnt.Dispose();

            // With no data nEnd is -1, so only the header page prints and HasMorePages is false.
            if (nStart <= nEnd)
                e.HasMorePages = true;
            else
                e.HasMorePages = false;
        }

        /// <summary>
        /// Replaces the DS contents with the open data set. It reads the summary info, then each
        /// channel's details, then the samples one reading at a time. Any failed call resets DS
        /// through RetrieveDataFailed and returns false.
        /// </summary>
        public override bool RetrieveData(CalroVan.InterfaceBase.RetrieveDataType nRetrieveData)
        {
            int nNumSensors = 0;
            int nNumSamples = 0;
            bool bPreTriggerExists = false;
            int nPreTriggerSample = 0;
            TimeSpan tsInterval = TimeSpan.Zero;
            DateTime dtStartTime = DateTime.MinValue;
            String strComment = null;

            //get overall channel counts
            CalroVan.InterfaceBase.SensorClass nClass = default(CalroVan.InterfaceBase.SensorClass);

            if (m_Parent.m_if.RetrieveDataSet_GetAnalogueInfo(out nNumSensors, out nNumSamples, out bPreTriggerExists, out nPreTriggerSample, out tsInterval, out dtStartTime, out strComment) == false)
                return RetrieveDataFailed();

            // Real-time and scope data become continuous data with a fixed interval and a
            // pre-trigger point. Any other retrieval type becomes time-stamped data shown as bars
            // against the reading number.
            if (nRetrieveData == CalroVan.InterfaceBase.RetrieveDataType.RealTimeOrScopeMode)
                DS.NewData(DS.DataModeType.Continuous, nNumSamples);
            else
                DS.NewData(DS.DataModeType.Timestamp, nNumSamples);

            if (nRetrieveData == CalroVan.InterfaceBase.RetrieveDataType.RealTimeOrScopeMode)
            {
                DS.bPreTriggerExists = bPreTriggerExists;
                DS.nPreTriggerSample = nPreTriggerSample;
                DS.tsInterval = tsInterval;
            }
            else
            {
                DS.bPreTriggerExists = false;
                DS.nGraphAxis = DS.GraphAxisType.Reading;
                DS.nGraphLine = DS.GraphLineType.Bar;
            }

            DS.dtStartTime = dtStartTime;
            m_graphical.SetAllTitles(strComment);

            String strName = null;
            String strUnit = null;
            float fBottomOfScale = 0;
            float fTopOfScale = 0;
            int nDecimals = 0;
            int nScopeChannel = 0;

            for (int k = 0; k < nNumSensors; k++)
            {
                if (m_Parent.m_if.RetrieveDataSet_GetAnalogueChannelInfo(k, out strName, out strUnit,
                    out fBottomOfScale, out fTopOfScale, out nDecimals, out nClass, out nScopeChannel) == false)
                    return RetrieveDataFailed();

                try
                {
                    DS.AppendChannel(strName, strUnit, fBottomOfScale, fTopOfScale, nDecimals, nClass);
                }
                catch
                {
                    return RetrieveDataFailed();
                }
            }

            float[] afLoggerData = new float[nNumSensors];

            for (int k = 0; k < nNumSamples; k++)
            {
                if (m_Parent.m_if.RetrieveDataSet_GetAnalogueSamples(ref afLoggerData) == false)
                    return RetrieveDataFailed();

                // In scope mode each reading also carries a comment and a time stamp, read
                // straight into the DS arrays at index k.
                if (nRetrieveData == CalroVan.InterfaceBase.RetrieveDataType.ScopeMode)
                {
                    if (m_Parent.m_if.RetrieveDataSet_GetSnapshotComment(out DS.astrComments[k]) == false)
                        return RetrieveDataFailed();
                    if (m_Parent.m_if.RetrieveDataSet_GetSnapshotTime(ref DS.atsTimeStamps[k]) == false)
                        return RetrieveDataFailed();
                }

                // Each reading's values are appended to the channels in order, with logger slot j
                // going to channel j. The element is written back to the list after nDataSize is
                // incremented.
                for (int j = 0; j < DS.alChannelInfo.Count; j++)
                {
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[j];
                    ci.fData[ci.nDataSize] = afLoggerData[j];
                    ci.nDataSize++;
                    DS.alChannelInfo[j] = ci;
                }
            }

            // In continuous mode the display range is the last index times the interval. For
            // example, 101 samples at 0.1 s give 10 s.
            if (nRetrieveData == CalroVan.InterfaceBase.RetrieveDataType.RealTimeOrScopeMode)
            {
                DS.nMaxDisplayReading = nNumSamples - 1;
                DS.tsMaxDisplayTime = new TimeSpan((nNumSamples - 1) * tsInterval.Ticks);
                DS.ResetTimeFormat();
            }
            else
            {
                // In time-stamped mode the range ends at the last time stamp. With no samples it
                // falls back to reading 0 and one second.
                if (nNumSamples > 0)
                {
                    DS.nMaxDisplayReading = nNumSamples - 1;
                    DS.tsMaxDisplayTime = new TimeSpan(DS.atsTimeStamps[nNumSamples-1].Ticks);
                }
                else
                {
                    DS.nMaxDisplayReading = 0;
                    DS.tsMaxDisplayTime = new TimeSpan(0, 0, 1);
                }
                DS.ResetTimeFormat();
            }

            return true;
        }

        /// <summary>
        /// Leaves DS as an empty continuous set with a default view of 1000 readings and 30
        /// seconds. It always returns false, so callers can return its result directly.
        /// </summary>
        private bool RetrieveDataFailed()
        {
            DS.NewData(DS.DataModeType.Continuous, 0);
            DS.nMaxDisplayReading = 1000;
            DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, 30, 0); //30 seconds
            DS.ResetTimeFormat();
            return false;
        }

        /// <summary>
        /// A stored data set is merged only when both it and the open document are continuous. Each
        /// other combination gets its own message. The interface is closed and the views are
        /// repopulated in every case.
        /// </summary>
        private void menuMergeRetrieve_Click(object sender, EventArgs e)
        {
            if (m_Parent.m_if.Open() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("MRGREM_S1"));
                return;
            }

            CalroVan.InterfaceBase.RetrieveDataType nRetrieveData = default(CalroVan.InterfaceBase.RetrieveDataType);
            // This open does not delete the data set, unlike the retrieval at the end of fast
            // logging.
            if (m_Parent.m_if.RetrieveDataSet_Open(out nRetrieveData) == true)
            {
                if (nRetrieveData == CalroVan.InterfaceBase.RetrieveDataType.RealTimeOrScopeMode && DS.nDataMode == DS.DataModeType.Continuous)
                {
                    MergeContinuousData(nRetrieveData);
                }
                else if (nRetrieveData == CalroVan.InterfaceBase.RetrieveDataType.RealTimeOrScopeMode || DS.nDataMode == DS.DataModeType.Continuous)
                {
                    RTLHelp.RTLMessageBoxShow(MT.LU("MRGREM_S2"));
                }
                else if (nRetrieveData == CalroVan.InterfaceBase.RetrieveDataType.FastMode)
                {
                    RTLHelp.RTLMessageBoxShow(MT.LU("MRGREM_S3"));
                }
                else
                {
                    RTLHelp.RTLMessageBoxShow(MT.LU("MRGREM_S4"));
                }
                m_Parent.m_if.RetrieveDataSet_Close();
            }

            m_Parent.m_if.Close();

            m_dlv.Repopulate(true);
            m_topDisplay.Repopulate();
            m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
            m_graphical.Invalidate(true);
        }

        /// <summary>
        /// Appends the channels of the open data set after the existing ones. The data set's
        /// interval must equal DS.tsInterval exactly, or the merge stops with a message. Returns
        /// false on any interface or append failure, possibly after some channels have already been
        /// appended.
        /// </summary>
        private bool MergeContinuousData(CalroVan.InterfaceBase.RetrieveDataType nRetrieveData)
        {
            int nNumSensors = 0;
            int nNumSamples = 0;
            bool bPreTriggerExists = false;
            int nPreTriggerSample = 0;
            TimeSpan tsInterval = TimeSpan.Zero;
            DateTime dtStartTime = DateTime.MinValue;
            String strComment = null;

            //get overall channel counts
            CalroVan.InterfaceBase.SensorClass nClass = default(CalroVan.InterfaceBase.SensorClass);

            if (m_Parent.m_if.RetrieveDataSet_GetAnalogueInfo(out nNumSensors, out nNumSamples, out bPreTriggerExists, out nPreTriggerSample, out tsInterval, out dtStartTime, out strComment) == false)
                return false;

            if (tsInterval != DS.tsInterval)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("MRGREM_S5"));
                return false;
            }

            // Only an empty document takes the start time and titles from the data set. A merge
            // keeps the existing ones.
            if (DS.NumChannels == 0)
            {
                DS.dtStartTime = dtStartTime;
                m_graphical.SetAllTitles(strComment);
            }

            // This is the channel count before appending, which is the index of the first appended
            // channel.
            int nFirstSample = DS.NumChannels;

            // The value returned here sets the display range at the end of the method.
            int nMaxSize = DS.CheckExistingBigEnough(nNumSamples);

            String strName = null;
            String strUnit = null;
            float fBottomOfScale = 0;
            float fTopOfScale = 0;
            int nDecimals = 0;
            int nScopeChannel = 0;

            for (int k = 0; k < nNumSensors; k++)
            {
                if (m_Parent.m_if.RetrieveDataSet_GetAnalogueChannelInfo(k, out strName, out strUnit,
                    out fBottomOfScale, out fTopOfScale, out nDecimals, out nClass, out nScopeChannel) == false)
                    return false;

                try
                {
                    DS.AppendChannel(strName, strUnit, fBottomOfScale, fTopOfScale, nDecimals, nClass);
                }
                catch
                {
                    return false;
                }
            }

            float[] afLoggerData = new float[nNumSensors];

            for (int k = 0; k < nNumSamples; k++)
            {
                if (m_Parent.m_if.RetrieveDataSet_GetAnalogueSamples(ref afLoggerData) == false)
                    return false;

                // Sensor j of each reading goes to channel nFirstSample + j. For example, with 3
                // existing channels, sensor 0 fills channel 3.
                for (int j = 0; j < nNumSensors; j++)
                {
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nFirstSample + j];
                    ci.fData[ci.nDataSize] = afLoggerData[j];
                    ci.nDataSize++;
                    DS.alChannelInfo[nFirstSample + j] = ci;
                }
            }

            // For example, with nMaxSize 500 and a 20 ms interval, the range ends at reading 499,
            // which is 9.98 s.
            DS.nMaxDisplayReading = nMaxSize - 1;
            DS.tsMaxDisplayTime = new TimeSpan((nMaxSize - 1) * tsInterval.Ticks);
            DS.ResetTimeFormat();

            return true;
        }

        /// <summary>
        /// Any exception thrown during the export is caught here and reported with a single
        /// message.
        /// </summary>
        public void menuExportExcel_Click(object sender, EventArgs e)
        {
            try
            {
                ExportExcel();
            }
            catch
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("EXPEXL_S2"));
            }
        }

        /// <summary>
        /// Opens a visible Excel workbook through COM. It writes the channel names and units to
        /// rows 1 and 2, leaves row 3 empty, and writes the data from row 4 onward. The data goes
        /// in blocks of 32 rows through one reused array, assigned to Range.Value2.
        /// </summary>
        private void ExportExcel()
        {
            MIRORIA.Excel9.Interop.Application app = null;
            try
            {
                app = new MIRORIA.Excel9.Interop.ApplicationClass();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("EXPEXL_S1"));
                return;
            }
            if (app == null)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("EXPEXL_S1"));
                return;
            }
            app.Visible = true;
            MIRORIA.Excel9.Interop.Workbooks wbs = app.Workbooks;
            MIRORIA.Excel9.Interop._Workbook wb = wbs.Add(MIRORIA.Excel9.Interop.XlWBATemplate.xlWBATWorksheet);
            MIRORIA.Excel9.Interop.Sheets shs = wb.Worksheets;
            MIRORIA.Excel9.Interop._Worksheet sh = (MIRORIA.Excel9.Interop._Worksheet)shs[1];
            if (sh == null)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("EXPEXL_S2"));
                return;
            }

            // The array has 32 rows, and its columns are the time column, one column per channel,
            // and the comment column.
            object[,] sheetData = new object[32, DS.NumChannels + 1 + 1];

            //first we do the header section, the column names
            sheetData[0, 0] = MT.LU("MISC_S5");
            sheetData[1, 0] = "s";
            for (int k = 0; k < DS.NumChannels; k++)
            {
                ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[k];
                sheetData[0, k + 1] = ci.strName;
                sheetData[1, k + 1] = ci.strUnits;
            }
            sheetData[0, DS.NumChannels + 1] = MT.LU("MISC_S1");
            sheetData[1, DS.NumChannels + 1] = "";

            // The header range covers rows 1 and 2 only, so only the first two rows of the array
            // are written.
            MIRORIA.Excel9.Interop.Range R = sh.get_Range(MakeExcelString(0, 0), MakeExcelString(1, DS.NumChannels + 1));
            R.Value2 = sheetData;

            int nMax = DS.GetMaxChannelSize();
            // For example, with nMax = 70 the blocks start at readings 0, 32 and 64. The last
            // block has 6 rows, written to Excel rows 68 to 73. Its range covers only those rows,
            // so rows left over in the array from the previous block are not written.
            for (int ngotoR = 0; ngotoR < nMax; ngotoR += 32)
            {
                // Only the samples there are: the time stamps hold no more.
                for (int k = 0; k < 32 && ngotoR + k < nMax; k++)
                {
                    int nSampleNumber = ngotoR + k;
                    if (DS.nGraphAxis == DS.GraphAxisType.Reading)
                        sheetData[k, 0] = nSampleNumber + 1;
                    else if (DS.nDataMode == DS.DataModeType.Continuous)
                        sheetData[k, 0] = (nSampleNumber * DS.tsInterval.Ticks) / (float)TimeSpan.TicksPerSecond;
                    else
                        sheetData[k, 0] = (float)DS.atsTimeStamps[nSampleNumber].Ticks / (float)TimeSpan.TicksPerSecond;

                    for (int j = 0; j < DS.NumChannels; j++)
                    {
                        ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[j];
                        if (nSampleNumber < ci.nDataSize)
                        {
                            // NaN values and readings past a shorter channel's end become empty
                            // cells rather than numbers.
                            if (float.IsNaN(ci.fData[nSampleNumber]))
                                sheetData[k, j + 1] = null;
                            else
                                sheetData[k, j + 1] = DS.GetChannelDataRounded(j, nSampleNumber);
                        }
                        else
                        {
                            sheetData[k, j + 1] = null;
                        }
                    }
                    if (nSampleNumber < DS.astrComments.Length)
                        sheetData[k, DS.NumChannels + 1] = DS.astrComments[nSampleNumber];       
                    else
                        sheetData[k, DS.NumChannels + 1] = null;                        
                }

                if (ngotoR + 32 <= nMax)
                    R = sh.get_Range(MakeExcelString(3 + ngotoR, 0), MakeExcelString(3 + ngotoR + 32 - 1, DS.NumChannels + 1));
                else
                    R = sh.get_Range(MakeExcelString(3 + ngotoR, 0), MakeExcelString(3 + ngotoR + (nMax - ngotoR) - 1, DS.NumChannels + 1));

                R.Value2 = sheetData;
            }
        }

        private String MakeExcelString(int nRow, int nCol)
        {
            // Converts a 0-based row and column into an Excel cell name by adding 65 (ASCII 'A')
            // to the column. For example, (0, 0) gives "A1" and (3, 2) gives "C4". It yields a
            // single letter, so it covers column indexes 0 to 25.
            return Convert.ToChar(nCol + 65).ToString(CultureInfo.InvariantCulture) + (nRow + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Resets the load index and clears all 8 required-sensor slots to null.
        /// </summary>
        public override void PreOpen()
        {
            m_nDataLoadIndex = 0;
            m_astrRequiredSensors = new string[8];
            for (int k = 0; k < 8; k++)
                m_astrRequiredSensors[k] = null;
        }
    }
}
