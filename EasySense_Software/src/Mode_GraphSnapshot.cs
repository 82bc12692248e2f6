/*
 * Runs a snapshot graph mode. While running, the interface is polled every half second only to
 * refresh the live readings, and a stored sample is taken each time the user clicks the graph
 * area. Start checks the interface and chooses one of three paths: a fresh graph, continuing kept
 * data, or overlaying new channels on an existing graph. It then opens the interface and starts
 * the poll timer, and Stop reverses these steps and tidies the finished graph. Axis limits in the
 * shared DS store grow in steps of ten as samples arrive. When a server runs, setup, samples and
 * live readings go to clients, and the SSClient handlers rebuild the views from data a server
 * sends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Printing;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
    public class Mode_GraphSnapshot : Mode_GraphBase
    {
       /// <summary>
       /// True only for a run started in overlay mode while data already existed; new samples then
       /// keep the overlaid graph's timestamps instead of writing their own.
       /// </summary>
       private bool m_bActuallyOverlaying;
       /// <summary>
       /// Sample count of the overlaid graph, recorded at Start; clicks at indexes below it keep
       /// the existing timestamp, clicks at or beyond it stamp the current time.
       /// </summary>
       private int m_nNumExistingSamples;
       /// <summary>
       /// Half-second poll timer created on each Start and disabled and dropped in Stop; its ticks
       /// refresh live readings but never store a sample.
       /// </summary>
       System.Windows.Forms.Timer m_timerSS;

       /// <summary>
       /// Lets DoWizard return early on its first call for interfaces whose capabilities do not ask
       /// for the wizard.
       /// </summary>
       bool m_bWizardSkipped;

        public Mode_GraphSnapshot(MainFrame parent)
            : base(parent)
        {
            // Snapshot defaults: clicks on the graph area are routed to the sample-taking handler,
            // the graph draws bars against reading number, and the data set is sized for 1000
            // samples.
            DS.nProgMode = DS.ProgramModeType.Graph_Snapshot;

            m_graphical.ClickOnGraphArea += new ViewGraphical.ClickOnGraphAreaEventHandler(m_graphical_ClickOnGraphArea);

            DS.nGraphLine = DS.GraphLineType.Bar;
            DS.nGraphAxis = DS.GraphAxisType.Reading;

            // The data list is given a third of the parent's client width, measured once at
            // construction.
            m_dlv.Width = m_Parent.ClientRectangle.Width / 3;

            m_nSetupNumSamples = 1000;

            DS.NewData(DS.DataModeType.Timestamp, m_nSetupNumSamples);

            // Initial axis extents are readings 0 to 9 and ten seconds; the data handlers only
            // widen them, in steps of ten.
            DS.nMaxDisplayReading = 9;
            DS.tsMaxDisplayTime = new TimeSpan(0,0,0,10,0);
            DS.ResetTimeFormat();

            // Has the wizard been skipped?
            m_bWizardSkipped = false;
        }

        public override void MakeThisMenu()
        {
            MakeGeneralTopMenus();

            // remove.
            if (m_amenuItems[23] != null)
            {
                m_amenuItems[0].DropDownItems.Remove(m_amenuItems[23]);
                m_amenuItems[23] = null;
            }

            // remove.
            if (m_amenuItems[24] != null)
            {
                m_amenuItems[0].DropDownItems.Remove(m_amenuItems[24]);
                m_amenuItems[24] = null;
            }

            // Slot 6 is left out of the top-level menu in this mode.
            m_msMain = new MenuStrip();
            m_msMain.Items.Add(m_amenuItems[0]);// file
            m_msMain.Items.Add(m_amenuItems[1]);// edit
            m_msMain.Items.Add(m_amenuItems[2]);// view
            m_msMain.Items.Add(m_amenuItems[3]);// data
            m_msMain.Items.Add(m_amenuItems[4]);// analysis
            m_msMain.Items.Add(m_amenuItems[5]);// options
            m_msMain.Items.Add(m_amenuItems[7]);// help

            BaseAddLevelMenuItemAndRemovedDuplicateSeparators();
        }

        public override void DoWizard()
        {
            InterfaceBase.Capabilities capIFace = m_Parent.m_if.GetCapabilities();

            // For an interface that hides the wizard, the first call only sets the flag and
            // returns, so the wizard appears from the second call on; interfaces that show it
            // never skip.
            if ((capIFace.bShowEasyLogWizard == false) && (m_bWizardSkipped == false))
            {
                m_bWizardSkipped = true;
                return;
            }

            // Unsaved data must be resolved first; a cancel leaves the current graph untouched.
            if (m_Parent.CheckDirtyAndSave() == false)
                return;

            // Opens on the sensors screen in real-time mode, with trigger options and the sample
            // limit taken from the interface's reported capabilities.
            DialogGraphicalWizard wiz = new DialogGraphicalWizard(DialogGraphicalWizard.WizardScreens.Sensors,
                                                                  DialogGraphicalWizard.WizardMode.RealTime,
                                                                  capIFace.bHasTriggerOnEnter,
                                                                  capIFace.bSupportsPreTrigger,
                                                                  capIFace.bHasTriggerOnTime,
                                                                  capIFace.bHasTriggerOnDigital,
                                                                  capIFace.nMaxNumSamples);
            wiz.Redetect += new DialogGraphicalWizard.RedetectEventHandler(m_Parent.Wizard_Redetect);
            wiz.RangeChange += new DialogGraphicalWizard.RangeChangeEventHandler(m_Parent.Wizard_RangeChange);
            m_Parent.Wizard_SetSensorDetailsAndState(wiz);

            // Cancelling changes nothing. On OK, pre-functions and overrides are dropped before
            // the selection is read back. A new 1001-slot timestamp data set is then made, and the
            // axes return to their defaults before the channels are rebuilt and the graph cleared.
            if (wiz.ShowDialog() == DialogResult.OK)
            {
                DS.alPreFunctions.Clear();
                DS.Override_Clear();
                m_Parent.Wizard_GetSelectionState(wiz);

                DS.NewData(DS.DataModeType.Timestamp, 1001);

                m_Parent.SetFormTitle();

                DS.nMaxDisplayReading = 9;
                DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, 10, 0);
                DS.ResetTimeFormat();

                SetupNewChannels(NewSetupAction.All_Channels_Visible,NewSetupActionP2.Normal);

                m_graphical.ClearAllDataAfterNew();
            }
        }

        /// <summary>
        /// Rebuilds the whole view from a setup sent by a server. The axes are first reset to 0..9
        /// readings and ten seconds, then grown to fit the data already received, and then the
        /// list, top display and graph are all repopulated.
        /// </summary>
        protected override void SSClient_NewGraphSetup(SSSerialise.NewGraphSampleSetup NGSS, SSSerialise.NewGraphChannel[] aChannels)
        {
            base.SSClient_NewGraphSetup(NGSS, aChannels);
            DS.nMaxDisplayReading = 9;
            DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, 10, 0);
            DS.ResetTimeFormat();
            m_nNumSamplesTaken = DS.GetMaxChannelSize();

            if (m_nNumSamplesTaken > 0)
            {
                // remove one-n-empty type rounding
                int num = m_nNumSamplesTaken - 1;
                // x axis
                if (num > DS.nMaxDisplayReading)
                {
                    // Rounds the last index up to the next multiple of ten minus one: for 23
                    // samples num is 22, (22 + 10) / 10 = 3.2 truncates to 3, and 3 * 10 - 1 gives
                    // 29, so readings 0 to 29 are shown.
                    DS.nMaxDisplayReading = ((int)((float)(num + 10) / 10) * 10) - 1;
                    DS.ResetTimeFormat();
                }
                // again, but t axis, and without extra space for reading sample point width.
                if (DS.atsTimeStamps[num].Ticks > DS.tsMaxDisplayTime.Ticks)
                {
                    // Dividing ticks by ten million gives seconds; adding ten and truncating to
                    // tens leaves headroom, so a last timestamp of 12.4 s gives 22.4 / 10
                    // truncated to 2, times 10, a 20-second axis.
                    int secs = ((int)(((float)(DS.atsTimeStamps[num].Ticks / 10000000f) + 10) / 10)) * 10;
                    DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, secs, 0);
                    DS.ResetTimeFormat();
                }
            }

            bool bResetGridSize = true;

            // Update data lists.
            m_dlv.Repopulate(bResetGridSize);

            // Update top display.
            m_topDisplay.Repopulate();

            // Redraw the graphical display from scratch.
            if (DS.nGraphAxis == DS.GraphAxisType.Reading)
            {
                // On the reading axis, two interfaces matched by name are repopulated with
                // FindFirstNegative; every other interface, and the time axis, uses Normal.
                if ((m_Parent.m_if.GetCapabilities().strName == "EasySense_Q3")
                || (m_Parent.m_if.GetCapabilities().strName == "EasySense_Q5"))
                {
                    m_graphical.Repopulate(bResetGridSize, ViewGraphical.RepopType.FindFirstNegative);
                }
                else
                {
                    m_graphical.Repopulate(bResetGridSize, ViewGraphical.RepopType.Normal);
                }
            }
            else
            {
                m_graphical.Repopulate(bResetGridSize, ViewGraphical.RepopType.Normal);
            }

            m_Parent.CentrePanelInvalidate(true);
        }

        /// <summary>
        /// Fits the axes to data appended by a server in the same way as after a setup, but without
        /// resetting them first, so a batch arriving later never shrinks the axes.
        /// </summary>
        protected override void SSClient_NewGraphData(SSSerialise.NewGraphData NGD)
        {
            base.SSClient_NewGraphData(NGD);

            m_nNumSamplesTaken = DS.GetMaxChannelSize();

            if (m_nNumSamplesTaken > 0)
            {
                // remove one-n-empty type rounding
                int num = m_nNumSamplesTaken - 1;
                // x axis
                if (num > DS.nMaxDisplayReading)
                {
                    DS.nMaxDisplayReading = ((int)((float)(num + 10) / 10) * 10) - 1;
                    DS.ResetTimeFormat();
                }
                // again, but t axis, and without extra space for reading sample point width.
                if (DS.atsTimeStamps[num].Ticks > DS.tsMaxDisplayTime.Ticks)
                {
                    int secs = ((int)(((float)(DS.atsTimeStamps[num].Ticks / 10000000f) + 10) / 10)) * 10;
                    DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, secs, 0);
                    DS.ResetTimeFormat();
                }
            }

            bool bResetGridSize = true;

            // Update data lists.
            m_dlv.Repopulate(bResetGridSize);

            // Update top display.
            m_topDisplay.Repopulate();

            // Redraw the graphical display from scratch.
            if (DS.nGraphAxis == DS.GraphAxisType.Reading)
            {
                if ((m_Parent.m_if.GetCapabilities().strName == "EasySense_Q3")
                || (m_Parent.m_if.GetCapabilities().strName == "EasySense_Q5"))
                {
                    m_graphical.Repopulate(bResetGridSize, ViewGraphical.RepopType.FindFirstNegative);
                }
                else
                {
                    m_graphical.Repopulate(bResetGridSize, ViewGraphical.RepopType.Normal);
                }
            }
            else
            {
                m_graphical.Repopulate(bResetGridSize, ViewGraphical.RepopType.Normal);
            }

            m_Parent.CentrePanelInvalidate(true);
        }

        /// <summary>
        /// Handles the server's end of data as a stop: the finished graph is resized first, then
        /// the axes are fitted and every view rebuilt.
        /// </summary>
        protected override void SSClient_NewGraphDataEnd()
        {
            // The end of the data implies a stop.
            ResizeFinishedGraph();

            m_nNumSamplesTaken = DS.GetMaxChannelSize();

            if (m_nNumSamplesTaken > 0)
            {
                // included because we're on the end. (if it's a regular stop)
                int num = m_nNumSamplesTaken;

                // x axis
                if (num > DS.nMaxDisplayReading)
                {
                    // Uses the sample count rather than the last index, so the axis fits one more
                    // position: 10 samples give 10 > 9 and (20 / 10) * 10 - 1 = 19, where the last
                    // index 9 would leave the axis at 9.
                    DS.nMaxDisplayReading = ((int)((float)(num + 10) / 10) * 10) - 1;
                    DS.ResetTimeFormat();
                }
                // again, but t axis, and without extra space for reading sample point width.
                if (DS.atsTimeStamps[num].Ticks > DS.tsMaxDisplayTime.Ticks)
                {
                    int secs = ((int)(((float)(DS.atsTimeStamps[num].Ticks / 10000000f) + 10) / 10)) * 10;
                    DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, secs, 0);
                    DS.ResetTimeFormat();
                }
            }

            bool bResetGridSize = true;

            // Update data lists.
            m_dlv.Repopulate(bResetGridSize);

            // Update top display.
            m_topDisplay.Repopulate();

            // Redraw the graphical display from scratch.
            if (DS.nGraphAxis == DS.GraphAxisType.Reading)
            {
                if ((m_Parent.m_if.GetCapabilities().strName == "EasySense_Q3")
                || (m_Parent.m_if.GetCapabilities().strName == "EasySense_Q5"))
                {
                    m_graphical.Repopulate(bResetGridSize, ViewGraphical.RepopType.FindFirstNegative);
                }
                else
                {
                    m_graphical.Repopulate(bResetGridSize, ViewGraphical.RepopType.Normal);
                }
            }
            else
            {
                m_graphical.Repopulate(bResetGridSize, ViewGraphical.RepopType.Normal);
            }

            m_Parent.CentrePanelInvalidate(true);
        }

        /// <summary>
        /// Applies one sample sent by the server. The message is dropped whole if its readings are
        /// missing or fewer than the channels. It is also dropped if its index falls outside the
        /// timestamp array or any channel's data array, so no channel is half-written.
        /// </summary>
        protected override void SSClient_NewGraphSnapshotPoint(SSSerialise.NewGraphSnapshotPoint NGSSP)
        {
            if ((NGSSP.Data == null)
                || (NGSSP.Data.Length < DS.alChannelInfo.Count)
                || (NGSSP.SamplePointIndex < 0)
                || (NGSSP.SamplePointIndex >= DS.atsTimeStamps.Length))
            {
                return;
            }
            foreach (ChannelInfo ciCheck in DS.alChannelInfo)
            {
                if ((ciCheck.fData == null) || (NGSSP.SamplePointIndex >= ciCheck.fData.Length))
                {
                    return;
                }
            }

            // Save readings.
            int nChannel = 0;
            float fReading;
            foreach (ChannelInfo ciChannel in DS.alChannelInfo)
            {
                // Readings are matched by position, so Data[n] belongs to the n-th channel in
                // alChannelInfo.
                fReading = NGSSP.Data[nChannel];

                // Assign data.
                ciChannel.fData[NGSSP.SamplePointIndex] = fReading;
                // A NaN reading is still stored but does not extend the channel's size; a real
                // reading at index 7 raises nDataSize to at least 8 and never lowers it.
                if (float.IsNaN(fReading) == false)
                {
                    if (NGSSP.SamplePointIndex >= ciChannel.nDataSize)
                    {
                        ciChannel.nDataSize = NGSSP.SamplePointIndex + 1;
                    }
                }

                nChannel++;
            }

            {
                bool bXChanged = false;
                bool bTChanged = false;
                // The axis checks use the count left by the previous message. The count is then
                // set from the received index rather than incremented, so samples arriving out of
                // order still leave it one past the latest index.
                if (m_nNumSamplesTaken > DS.nMaxDisplayReading)
                {
                    DS.nMaxDisplayReading = ((int)((float)(m_nNumSamplesTaken + 10) / 10) * 10) - 1;
                    DS.ResetTimeFormat();
                    bXChanged = true;
                }

                // The range test guards the timestamp read, because the count comes from an
                // earlier message and may sit at the end of the array.
                if ((m_nNumSamplesTaken >= 0)
                    && (m_nNumSamplesTaken < DS.atsTimeStamps.Length)
                    && (DS.atsTimeStamps[m_nNumSamplesTaken].Ticks > DS.tsMaxDisplayTime.Ticks))
                {
                    int secs = ((int)(((float)(DS.atsTimeStamps[m_nNumSamplesTaken].Ticks / 10000000f) + 10) / 10)) * 10;
                    DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, secs, 0);
                    DS.ResetTimeFormat();
                    bTChanged = true;
                }

                m_nNumSamplesTaken = NGSSP.SamplePointIndex + 1;

                // We can't actually add a point safely when the axis changes.
                // So trigger the paint event to calc loads of points.
                if ((bXChanged) && (DS.nGraphAxis == DS.GraphAxisType.Reading))
                {
                    // Only a change to the axis currently shown forces the full rebuild; a change
                    // to the hidden axis still appends a single point.
                    m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
                    m_graphical.Invalidate(true);
                }
                else if ((bTChanged) && (DS.nGraphAxis == DS.GraphAxisType.Time))
                {
                    m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
                    m_graphical.Invalidate(true);
                }
                else
                {
                    m_graphical.AddNewPoint();
                }
                // The data list gets the new row appended and scrolled into view whichever graph
                // path ran.
                m_dlv.AddNewPoint();
                m_dlv.AddNewPoint_EnsureVisible();

                // Statistics are recomputed over all data on every sample, and the graph is
                // invalidated to show them.
                if (DS.bShowStatistics == true)
                {
                    CalcStatistics();
                    m_graphical.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Takes one stored sample per click. Each mapped channel is read at index
        /// m_nNumSamplesTaken, then pre-functions run and the time is stamped. The sample goes to
        /// clients, the axes grow and the views refresh, and the run stops when the count reaches
        /// the target. Clicks are ignored in test mode.
        /// </summary>
        private void m_graphical_ClickOnGraphArea(object sender, EventArgs e)
        {
            if (m_bInTestMode == true)
            {
                return;
            }

            // A failed read stops the whole run, not just this sample.
            if (m_Parent.m_if.ReadAllChannels() == false)
            {
                Stop();
                return;
            }

            DS.bDirty = true;

            // Query values.
            int nChannel;
            int nIndex;
            for (nChannel = 0; nChannel < DS.nNumberInterfaceSensorsPossible; nChannel++)
            {
                // anChannelMap turns an interface sensor number into a channel index; a negative
                // entry marks an unselected sensor, which is skipped.
                nIndex = DS.anChannelMap[nChannel];
                if (nIndex >= 0)
                {
                    float fValue = 0.0f;
                    if (m_Parent.m_if.GetAnalogueCalibratedValue(nChannel, out fValue) == false)
                    {
                        Stop();
                        return;
                    }


                    ChannelInfo ciChannel = (ChannelInfo)(DS.alChannelInfo[nIndex]);
                    // The value goes into the slot at the current count and nDataSize rises by
                    // one, so mapped channels grow in step with the count.
                    ciChannel.fData[m_nNumSamplesTaken] = fValue;
                    ciChannel.nDataSize++;
                    DS.alChannelInfo[nIndex] = ciChannel;
                }
            }

            // Pre-functions run for this index only after every sensor value has been stored.
            PreFunctionDoSample(m_nNumSamplesTaken);

            // When overlaying, positions below the overlaid sample count keep the old graph's
            // timestamps, so new readings line up with old ones; beyond it, and in normal runs,
            // the time since start is recorded.
            if (m_bActuallyOverlaying == false)
                DS.atsTimeStamps[m_nNumSamplesTaken] = DateTime.Now - DS.dtStartTime;
            else if (m_nNumSamplesTaken >= m_nNumExistingSamples)
                DS.atsTimeStamps[m_nNumSamplesTaken] = DateTime.Now - DS.dtStartTime;

            if (SSServer.ServerStarted == true)
            {
                float[] readings = new float[DS.NumChannels];
                int nCount = 0;
                // Index of the first channel flagged as updating, or -1 if none is, sent with the
                // sample.
                int asIndex = -1;
                foreach (ChannelInfo ci in DS.alChannelInfo)
                {
                    if (asIndex < 0)
                        if (ci.bUpdating == true)
                            asIndex = nCount;

                    // a graph point does exist..
                    // would be better to also compare timestamps..
                    if (m_nNumSamplesTaken < ci.nDataSize)
                    {
                        // A channel with no point at this index is sent as NaN, which a receiving
                        // client stores without extending that channel's size.
                        readings[nCount] = ci.fData[m_nNumSamplesTaken];
                    }
                    else
                    {
                        readings[nCount] = float.NaN;
                    }

                    nCount++;
                }

                SSSerialise.NewGraphSnapshotPoint NGSSP = new SSSerialise.NewGraphSnapshotPoint(m_nNumSamplesTaken, asIndex, DS.atsTimeStamps[m_nNumSamplesTaken], readings);
                SSServer.NotifyClients(SSSerialise.SeGraphSnapshotSample(NGSSP));
            }

            {
                bool bXChanged = false;
                bool bTChanged = false;
                // Axis sizing uses the index being written, before the increment: a click at index
                // 10 gives (20 / 10) * 10 - 1 = 19.
                if (m_nNumSamplesTaken > DS.nMaxDisplayReading)
                {
                    DS.nMaxDisplayReading = ((int)((float)(m_nNumSamplesTaken + 10) / 10) * 10) - 1;
                    DS.ResetTimeFormat();
                    bXChanged = true;
                }

                if (DS.atsTimeStamps[m_nNumSamplesTaken].Ticks > DS.tsMaxDisplayTime.Ticks)
                {
                    int secs = ((int)(((float)(DS.atsTimeStamps[m_nNumSamplesTaken].Ticks / 10000000f) + 10) / 10)) * 10;
                    DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, secs, 0);
                    DS.ResetTimeFormat();
                    bTChanged = true;
                }

                // The count moves past the new sample before the views refresh, so the code below
                // reads it at m_nNumSamplesTaken - 1, and the completion test compares the new
                // count with the target.
                m_nNumSamplesTaken++;

                // We can't actually add a point safely when the axis changes.
                // So trigger the paint event to calc loads of points.
                if ((bXChanged) && (DS.nGraphAxis == DS.GraphAxisType.Reading))
                {
                    m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
                    m_graphical.Invalidate(true);
                }
                else if ((bTChanged) && (DS.nGraphAxis == DS.GraphAxisType.Time))
                {
                    m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
                    m_graphical.Invalidate(true);
                }
                else
                {
                    m_graphical.AddNewPoint();
                }

                // Add new point to list, and ensure visible.
                m_dlv.AddNewPoint();
                m_dlv.AddNewPoint_EnsureVisible();

                // Change top display.
                for (nChannel = 0; nChannel < DS.nNumberInterfaceSensorsPossible; nChannel++)
                {
                    // The top display shows each mapped channel's value just stored, not a fresh
                    // reading.
                    nIndex = DS.anChannelMap[nChannel];
                    if (nIndex >= 0)
                    {
                        ChannelInfo ciChannel = (ChannelInfo)(DS.alChannelInfo[nIndex]);
                        m_topDisplay.SetData(nIndex, ciChannel.fData[m_nNumSamplesTaken - 1]);
                    }
                }
                // Each pre-function's destination channel also has its just-stored value shown.
                for (int nLog = 0; nLog < DS.alPreFunctions.Count; nLog++)
                {
                    FunctionBase fb = (FunctionBase)DS.alPreFunctions[nLog];
                    int nChan = fb.nDestinationChannel;
                    ChannelInfo ciChannel = (ChannelInfo)(DS.alChannelInfo[nChan]);
                    m_topDisplay.SetData(nChan, ciChannel.fData[m_nNumSamplesTaken - 1]);
                }

                // Recalc statistics.
                if (DS.bShowStatistics == true)
                {
                    CalcStatistics();
                    m_graphical.Invalidate(true);
                }

                // Check if we're complete.
                if (m_nNumSamplesTaken == m_nNumSamplesToTake)
                    Stop();
            }
        }

        /// <summary>
        /// Starts a run. Every early return before the interface is opened leaves it closed and the
        /// mode not running.
        /// </summary>
        protected override void Start()
        {
            if (m_bInTestMode)
            {
                DoTestModeStop();
            }
            // An interface name of "init" means none has been initialised, checked before any data
            // is touched.
            if (m_Parent.m_strInterfaceName == "init") // a snapshot specific error: the interface has not been initialised
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S4"));
                return;
            }
            // A run needs at least one channel to record into.
            if (DS.NumChannels == 0)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S1"));
                return;
            }

            DS.nAnalysisMode = DS.AnalysisModeType.None;
            

            // The largest existing channel size decides both whether overlay is possible and
            // whether to offer keeping data.
            int oldsize = DS.GetMaxChannelSize();

            m_bActuallyOverlaying = false;
            // Overlay needs both the mode and existing data; with an empty graph, an overlay
            // request becomes a normal fresh start.
            if (m_bOverlayMode && (oldsize > 0)) // overlay has been requested, and there is something to overlay with
            {
                m_bActuallyOverlaying = true;
            }

            if (m_bActuallyOverlaying == false)
            {
                // from the interfaces perspective we are creating brand new graph.
                // but if there is some existing data lying about, just get rid without
                // telling the user, unless they don't want that.
                bool bWantKeepData = false;
                // The question appears only when data exists. Answering No, or having no data,
                // clears channels and comments, rebuilds the selected channels empty, resets axes,
                // count and target, and sets a new start time.
                if ((oldsize > 0) &&
                    (System.Windows.Forms.DialogResult.Yes == RTLHelp.RTLMessageBoxShow(MT.LU("SSSTART_E1B"),
                                                                                       MT.LU("SSSTART_E1H"),
                                                                                       System.Windows.Forms.MessageBoxButtons.YesNo,
                                                                                       System.Windows.Forms.MessageBoxIcon.Question)))
                {
                    bWantKeepData = true;
                }
                if (bWantKeepData == false)
                {

                    // Unsaved data must be resolved before clearing; a cancel aborts the start.
                    if (m_Parent.CheckDirtyAndSave() == false)
                        return;

                    DS.alChannelInfo.Clear();
                    for (int i = 0; i < DS.astrComments.Length; i++) { DS.astrComments[i] = null; }

                    SetupNewChannels(NewSetupAction.Keep_Current_Channel_Selection, NewSetupActionP2.Normal); // don't preserve the graph data

                    DS.nMaxDisplayReading = 9;
                    DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, 10, 0);
                    DS.ResetTimeFormat();

                    m_nNumSamplesTaken = 0;
                    m_nNumSamplesToTake = m_nSetupNumSamples;

                    m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
                    m_graphical.Invalidate(true);

                    // The start time set next is truncated to whole seconds: integer division of
                    // ticks by ten million drops the fraction, so 42.7 s past the minute becomes
                    // 42 s.
                    m_dlv.ClearDataButKeepHeaders();

                    // for EasyView Timestamp
                    // can be equal to: .Date.Ticks
                    // But make it so that it only measures to the nearset second.
                    DS.dtStartTime = new DateTime((DateTime.Now.Ticks / 10000000) * (10000000));

                }
                else
                {
                    // count the up'ters.
                    int nUpdatingChannels = 0;
                    // Keeping data: channels still flagged as updating are counted, and the
                    // mapping below places the selected sensors on the last of those indexes.
                    for (int i = 0; i < DS.NumChannels; i++)
                    {
                        ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[i];
                        if (ci.bUpdating == true)
                        {
                            nUpdatingChannels++;
                        }
                    }

                    // number that will be update..
                    int nCount = 0;
                    for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
                    {
                        if (m_Parent.m_wd[i].bSelected == true)
                        {
                            // Example: with 5 channels, 2 of them updating, and sensors 1 and 3
                            // selected, sensor 1 maps to 5 - 2 + 0 = 3 and sensor 3 to 4.
                            DS.anChannelMap[i] = DS.NumChannels - nUpdatingChannels + nCount;
                            nCount++;
                        }
                        else
                        {
                            DS.anChannelMap[i] = -1;
                        }
                    }
                    // Each pre-function adds one to the count, so selected sensors plus
                    // pre-functions must equal the updating channels or the start is refused.
                    for (int i = 0; i < DS.alPreFunctions.Count; i++)
                    {
                        FunctionBase f = (FunctionBase)DS.alPreFunctions[i];
                        nCount++;
                    }

                    if (nCount != nUpdatingChannels)
                    {
                        RTLHelp.RTLMessageBoxShow(MT.LU("SSSTART_E2B"),
                                                  MT.LU("SSSTART_E2H"), // title
                                                  MessageBoxButtons.OK,
                                                  MessageBoxIcon.Error);
                        return;
                    }

                    // what number should we compare all reading with.
                    int nFirst = -1;
                    // The first mapped channel's size is the resume point; counting continues from
                    // there toward the setup target.
                    for (int i = 0; i < DS.anChannelMap.Length; i++)
                    {
                        if (DS.anChannelMap[i] != -1)
                        {
                            nFirst = DS.anChannelMap[i];
                            break;
                        }
                    }

                    ChannelInfo ciFirst = (ChannelInfo)DS.alChannelInfo[nFirst];

                    m_nNumSamplesTaken = ciFirst.nDataSize;
                    m_nNumSamplesToTake = m_nSetupNumSamples;
                }
            }
            else
            {
                // from the interface's perspective this is effectively the same as the graphical raw, create new channels
                m_nNumSamplesToTake = oldsize;

                // But telling the interface this a overlay, cannot be hidden.
                for (int i = 0; i < DS.NumChannels; i++)
                {
                    // Existing channels are marked not updating so they stay fixed while
                    // SnapShotCopy sets up the channels that receive the overlay.
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[i];
                    ci.bUpdating = false;
                    DS.alChannelInfo[i] = ci;
                }

                // call setup
                // starting
                SetupNewChannels(NewSetupAction.Keep_Current_Channel_Selection, NewSetupActionP2.SnapShotCopy);

                // The overlay target is the existing graph's size, and the count restarts at zero
                // so clicks walk through the existing timestamps.
                m_nNumExistingSamples = oldsize;
                m_nNumSamplesTaken = 0; // but the user can press start right away
            }


            // An open failure returns with nothing to close; the later failures close the
            // interface again before returning.
            if (m_Parent.m_if.Open() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S2"));
                return;
            }

            if (m_Parent.Wizard_IsInterfaceStillSame() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S4"));
                m_Parent.m_if.Close();
                return;
            }

            if (m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.SensorEasyLog) == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S2"));
                m_Parent.m_if.Close();
                return;
            }

            
            m_Parent.SetStatusText(MT.LU("START_S5"));

            // Start.
            PreFunctionInit();
            // The running state is set only after every check has passed, and the toolbar and
            // menus are updated from it.
            DS.bRunning = true;
            m_Parent.SetToolbarAndMenuState();
            m_Parent.SetDocumentTitleToTime();

            // Clients get the setup and all current data before logging starts; the local logger
            // redirect stays paused until Stop resumes it.
            if (SSServer.ServerStarted == true)
            {
                SSServer_SendNewSetup(SSServer.ToClients.All);
                SSGraphModeSendNewData(SSServer.ToClients.All);
                SSGraphModeStartLogging(SSSerialise.StartLoggingType.RealTime);
                SSLocalLoggerRedirect.Pause();
            }

            // Keep awake!
            KeepAwake.Start();

            // A new timer is made on each start, and Stop disables it and drops the reference.
            m_timerSS = new System.Windows.Forms.Timer();
            m_timerSS.Tick += new EventHandler(m_timerSS_Tick);
            m_timerSS.Interval = 500;
            m_timerSS.Enabled = true;
        }

        /// <summary>
        /// Ends a run: the poll timer is released, the interface is put back in viewing mode and
        /// closed, and the graph is tidied.
        /// </summary>
        protected override void Stop()
        {
            // We no longer need to prevent PC going to sleep.
            KeepAwake.Stop();

            m_timerSS.Enabled = false;
            m_timerSS = null;

            DS.bRunning = false;
            m_Parent.SetToolbarAndMenuState();

            // The interface is switched back to viewing mode before it is closed.
            m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.EasySenseViewing);
            m_Parent.m_if.Close();

            bool bDoRedraw = false;
            bool bDoResize = false;

            // Every pre-function gets its stop modifications, since the loop does not break; any
            // that reports a change requests a redraw.
            foreach (FunctionBase fb in DS.alPreFunctions)
            {
                if (fb.DoStopModifications() == true)
                {
                    bDoRedraw = true;
                }
            }

            // Any pre-function with automatic min/max forces a full repopulate rather than just a
            // redraw.
            foreach (FunctionBase fb in DS.alPreFunctions)
            {
                if (fb.bAutoMinMax == true)
                {
                    bDoResize = true;
                }
            }

            // Recalc statistics.
            if (DS.bShowStatistics == true)
            {
                CalcStatistics();
                bDoRedraw = true;
            }

            // variable buffer
            if (m_nNumSamplesToTake != DS.GetMaxChannelSize())
            {
                // When the data size differs from the planned count, the graph is resized to the
                // data and fully repopulated.
                ResizeFinishedGraph();
                bDoResize = true;
            }

            // A resize means repopulate and invalidate; a redraw alone only invalidates.
            if ((bDoRedraw == true) || (bDoResize == true))
            {
                if (bDoResize == true)
                {
                    m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
                }
                m_graphical.Invalidate(true);
            }

            // Live readings on every channel are cleared to NaN.
            for (int i = 0; i < DS.NumChannels; i++)
            {
                m_topDisplay.SetData(i, float.NaN);
            }
            m_Parent.SetStatusText("");
            if ( SSServer.ServerStarted == true )
            {
                SSGraphModeStopLogging();
                SSLocalLoggerRedirect.Resume();
            }
        }

        /// <summary>
        /// Live poll only: each mapped sensor's value goes to the top display and to clients as a
        /// header update, while nothing is stored and the count stays unchanged.
        /// </summary>
        private void m_timerSS_Tick(object sender, EventArgs e)
        {
            if (m_Parent.m_if.ReadAllChannels() == false)
            {
                Stop();
                return;
            }

            // Readings start as NaN, so any channel no sensor maps to is sent as NaN.
            float[] readings = new float[DS.NumChannels];
            for (int cnt = 0; cnt < readings.Length; cnt++) readings[cnt] = float.NaN;

            // Query values.
            int nChannel;
            int nIndex;
            for (nChannel = 0; nChannel < DS.nNumberInterfaceSensorsPossible; nChannel++)
            {
                nIndex = DS.anChannelMap[nChannel];
                if (nIndex >= 0)
                {
                    float fValue = 0.0f;
                    if (m_Parent.m_if.GetAnalogueCalibratedValue(nChannel, out fValue) == false)
                    {
                        // A failed read stops the run partway through the loop; values already
                        // shown stay until Stop clears them to NaN.
                        Stop();
                        return;
                    }

                    // Change top display.
                    m_topDisplay.SetData(nIndex, fValue);
                    readings[nIndex] = fValue;
                }
            }

            // Now notify of new readings
            if (SSServer.ServerStarted == true)
            {
                SSServer.NotifyClients(SSSerialise.SeGraphUpdateHeader(readings));
            }
        }
    }
}
