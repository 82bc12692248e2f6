/*
 * Drives the graph modes: selection changes from the data list view or the graphical view go to
 * UpdateAllSelections, which works out one value per channel for the top display according to
 * DS.nAnalysisMode, writes the toolbar status text, and then brings the list view and the graph in
 * line. Both views and the top display read and write the shared DS data store, so a change made
 * in one place shows up in the others. Mode_GraphEasyLog starts with a continuous data set of 1001
 * readings 30 ms apart and rebuilds it each time its setup wizard is accepted.
 * Mode_GraphJustDisplay copies the meters readings into a timestamped data set, shows it, and
 * hides the Start, Stop and New buttons.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using JalreNex;
using System.Diagnostics;
using System.Text;
using System.IO.Compression;
using CalroVan;

namespace EasySense_Software
{
    // Mode_GraphBase ==========================================================
    // ========================================================================
    public partial class Mode_GraphBase : ModeBase
    {
        /// <summary>
        /// Passed to SetupNewChannels to choose whether channel visibility is kept or reset, and
        /// whether the setup is a normal one or a snapshot copy.
        /// </summary>
        protected enum NewSetupAction { Keep_Current_Channel_Selection, All_Channels_Visible }
        protected enum NewSetupActionP2 { Normal, SnapShotCopy }

        private struct StreamRealTimeParameters
        {
            public int nUpdateReadingLimit;
            public int nUpdateReadingCount;
            public int nUpdateHeaderLimit;
            public int nUpdateHeaderCount;
            public TimeSpan tsStreamInterval;
            // Trigger information
            public bool bActuallyEasyLogging;
            public TriggerState nTriggerState;
            public float fTriggerLevel;
            public InterfaceBase.TriggerOnType nTriggerOn;
            public InterfaceBase.TriggerComparisonType nTriggerComparisonAnalogue;
            public int nTriggerAnalogueChannel;
            public bool bTestHigher;
        };
        private enum TriggerState { Stage1, Stage2, Triggered };

        /// <summary>
        /// e.nP0 is the selected reading index, and -1 means nothing is selected. The index is
        /// saved in DS.nLastAnalysisSelection so the later switch, and any code that reads it
        /// afterwards, sees the same selection.
        /// </summary>
        protected void UpdateAllSelections(object sender, EventArgsGeneralUse e)
        {
            int nSelection = e.nP0;
            DS.nLastAnalysisSelection = nSelection;
            int c;
            ChannelInfo ci;
            float f;
            // In Values, Gradient and Interval modes each channel first shows its raw reading at
            // the selection. Gradient mode overwrites these values further down.
            if (DS.nAnalysisMode == DS.AnalysisModeType.Values || DS.nAnalysisMode == DS.AnalysisModeType.Gradient || DS.nAnalysisMode == DS.AnalysisModeType.Interval)
            {
                for (c = 0; c < DS.NumChannels; c++)
                {
                    ci = (ChannelInfo)DS.alChannelInfo[c];
                    f = Single.NaN;
                    if (nSelection != -1)
                    {
                        // Channels can hold different numbers of readings. For example, selection
                        // 50 on a channel with nDataSize 40 leaves NaN, so that channel shows no
                        // value.
                        if (nSelection < ci.nDataSize)
                        {
                            f = ci.fData[nSelection];
                        }
                    }
                    m_topDisplay.SetData(c, f);
                }
            }

            long lNum;
            switch (DS.nAnalysisMode)
            {
                case DS.AnalysisModeType.Values:
                    {
                        StringBuilder sb = new StringBuilder();
                        if (DS.nLastAnalysisSelection < 0)
                        {
                            sb.Append(MT.LU("VALUE_S2"));
                        }
                        else
                        {
                            TimeSpan ts;
                            // The time of a reading depends on the data mode. Continuous data uses
                            // interval × index, so 30 ms × 10 gives 300 ms. Timestamp data reads
                            // the stored stamp, and any other mode uses zero.
                            if (DS.nDataMode == DS.DataModeType.Continuous)
                            {
                                ts = new TimeSpan(DS.tsInterval.Ticks * nSelection);
                            }
                            else if (DS.nDataMode == DS.DataModeType.Timestamp)
                            {
                                ts = DS.atsTimeStamps[nSelection];
                            }
                            else
                            {
                                ts = new TimeSpan(0);
                            }
                            string s = string.Format(MT.LU("VALUE_S1"), DS.TimeString(ts), "");
                            sb.Append(s);
                        }

                        m_Parent.SetToolbarStatusText(sb.ToString());
                        break;
                    }
                case DS.AnalysisModeType.Gradient:
                    // Gradient mode needs a real point. A selection of -1 or one past the end is
                    // moved to the last reading of the longest channel, and both the stored
                    // selection and the local copy are updated.
                    if (DS.nLastAnalysisSelection < 0 || DS.nLastAnalysisSelection >= DS.GetMaxChannelSize())
                    {
                        DS.nLastAnalysisSelection = DS.GetMaxChannelSize() - 1;
                        nSelection = DS.nLastAnalysisSelection;
                    }
                    StringBuilder sbb = new StringBuilder();
                    TimeSpan tss;
                    if (DS.nDataMode == DS.DataModeType.Continuous)
                    {
                        tss = new TimeSpan(DS.tsInterval.Ticks * nSelection);
                    }
                    else if (DS.nDataMode == DS.DataModeType.Timestamp)
                    {
                        tss = DS.atsTimeStamps[nSelection];
                    }
                    else
                    {
                        tss = new TimeSpan(0);
                    }
                    sbb.AppendFormat(CultureInfo.CurrentCulture, MT.LU("GRAD_S2"), DS.TimeString(tss), "");
                    m_Parent.SetToolbarStatusText(sbb.ToString());

                    for (c = 0; c < DS.NumChannels; c++)
                    {
                        ci = (ChannelInfo)DS.alChannelInfo[c];
                        // Central difference over two readings on each side. The point needs
                        // indices nSelection-2 and nSelection+2 inside the channel, otherwise the
                        // gradient is NaN.
                        if (nSelection >= 2 && nSelection < ci.nDataSize - 2)
                        {
                            float fYm1 = ci.fData[nSelection - 2];
                            float fYp1 = ci.fData[nSelection + 2];
                            // If either end reading is missing the gradient is NaN, and the stored
                            // end values from the previous gradient are left as they were.
                            if (Single.IsNaN(fYm1) || Single.IsNaN(fYp1))
                            {
                                ci.fGradient = Single.NaN;
                            }
                            else
                            {
                                long lnsecs;
                                float fSecsM1, fSecsP1;
                                if (DS.nDataMode == DS.DataModeType.Continuous)
                                {
                                    lnsecs = DS.tsInterval.Ticks * (nSelection - 2);
                                }
                                else if (DS.nDataMode == DS.DataModeType.Timestamp)
                                {
                                    lnsecs = DS.atsTimeStamps[nSelection - 2].Ticks;
                                }
                                else
                                {
                                    lnsecs = 0;
                                }
                                // TimeSpan ticks are 100 ns, so dividing by 10,000,000 gives
                                // seconds.
                                fSecsM1 = (float)(lnsecs / 10000000.0);
                                if (DS.nDataMode == DS.DataModeType.Continuous)
                                {
                                    lnsecs = DS.tsInterval.Ticks * (nSelection + 2);
                                }
                                else if (DS.nDataMode == DS.DataModeType.Timestamp)
                                {
                                    lnsecs = DS.atsTimeStamps[nSelection + 2].Ticks;
                                }
                                else
                                {
                                    lnsecs = 0;
                                }
                                fSecsP1 = (float)(lnsecs / 10000000.0);
                                // Example for continuous data at 30 ms with selection 10: readings
                                // 8 and 12 sit at 0.24 s and 0.36 s. Values 1.0 and 1.6 give (1.6
                                // − 1.0) / 0.12 = 5 units per second. In the fallback data mode
                                // both times are zero, so the division has a zero denominator.
                                ci.fGradient = (fYp1 - fYm1) / (fSecsP1 - fSecsM1);
                                ci.fGradYm1 = fYm1;
                                ci.fGradYp1 = fYp1;
                            }
                        }
                        else
                        {
                            ci.fGradient = Single.NaN;
                        }
                        // Writing ci back into the list keeps the new gradient and end values in
                        // the stored entry, which matters if ChannelInfo is a value type.
                        DS.alChannelInfo[c] = ci;
                        m_topDisplay.SetData(c, ci.fGradient);
                    }
                    break;
                case DS.AnalysisModeType.Interval:
                    StringBuilder sbc = new StringBuilder();
                    int nSelPtFirst = -1;
                    int nSelPtLast = -1;
                    // Interval mode only needs the first and last selected readings. Unselected
                    // gaps between them are ignored when the span is measured.
                    for (int i = 0; i < DS.abSelections.Length; i++)
                    {
                        if (DS.abSelections[i])
                        {
                            nSelPtFirst = i;
                            break;
                        }
                    }
                    for (int i = DS.abSelections.Length - 1; i >= 0; i--)
                    {
                        if (DS.abSelections[i])
                        {
                            nSelPtLast = i;
                            break;
                        }
                    }

                    // No reading is selected, so the status bar shows the prompt text instead of
                    // times.
                    if (nSelPtFirst == -1)
                    {
                        sbc.Append(MT.LU("INTVL_S2"));
                    }
                    else
                    {
                        TimeSpan tsF;
                        if (DS.nDataMode == DS.DataModeType.Continuous)
                        {
                            tsF = new TimeSpan(DS.tsInterval.Ticks * nSelPtFirst);
                        }
                        else if (DS.nDataMode == DS.DataModeType.Timestamp)
                        {
                            tsF = DS.atsTimeStamps[nSelPtFirst];
                        }
                        else
                        {
                            tsF = new TimeSpan(0);
                        }
                        TimeSpan tsL;
                        if (DS.nDataMode == DS.DataModeType.Continuous)
                        {
                            tsL = new TimeSpan(DS.tsInterval.Ticks * nSelPtLast);
                        }
                        else if (DS.nDataMode == DS.DataModeType.Timestamp)
                        {
                            tsL = DS.atsTimeStamps[nSelPtLast];
                        }
                        else
                        {
                            tsL = new TimeSpan(0);
                        }
                        // Example for continuous data at 30 ms: first index 5 and last index 25
                        // give 150 ms and 750 ms, an interval of 600 ms shown as relative time.
                        TimeSpan tsI = tsL - tsF;

                        sbc.AppendFormat(CultureInfo.CurrentCulture, MT.LU("INTVL_S1"), DS.TimeString(tsF), DS.TimeString(tsL), DS.TimeStringRelative(tsI));
                    }
                    m_Parent.SetToolbarStatusText(sbc.ToString());
                    break;
                case DS.AnalysisModeType.Area:
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat(CultureInfo.CurrentCulture, MT.LU("AREA_S2"));
                        m_Parent.SetToolbarStatusText(sb.ToString());

                        // Area mode ignores the single selection index. For each channel it adds
                        // up trapezoids over every pair of neighbouring selected readings.
                        for (c = 0; c < DS.NumChannels; c++)
                        {
                            ci = (ChannelInfo)DS.alChannelInfo[c];
                            float fCalculated = 0;
                            for (int i = 0; i < DS.abSelections.Length - 1; i++)
                            {
                                // Both ends of a step must be selected, so an unselected reading
                                // splits the area and its neighbouring steps add nothing.
                                if (DS.abSelections[i] && DS.abSelections[i + 1])
                                {
                                    float fIn = (DS.GetChannelData(c, i) + DS.GetChannelData(c, i + 1)) / 2;
                                    float fTimeDiffSecs;
                                    if (DS.nDataMode == DS.DataModeType.Continuous)
                                    {
                                        // In continuous mode this difference is always one
                                        // interval. Timestamp data can have uneven steps, so it
                                        // subtracts the real stamps.
                                        lNum = DS.tsInterval.Ticks * (i + 1) - DS.tsInterval.Ticks * i;
                                    }
                                    else if (DS.nDataMode == DS.DataModeType.Timestamp)
                                    {
                                        lNum = DS.atsTimeStamps[i + 1].Ticks - DS.atsTimeStamps[i].Ticks;
                                    }
                                    else
                                    {
                                        lNum = 0;
                                    }
                                    fTimeDiffSecs = (float)(lNum / 10000000.0);
                                    // Example: readings 2 and 4 with 0.03 s between them add 3 ×
                                    // 0.03 = 0.09.
                                    fCalculated += fTimeDiffSecs * fIn;
                                }
                            }
                            m_topDisplay.SetData(c, fCalculated);
                        }
                        break;
                    }
                case DS.AnalysisModeType.Difference:
                    m_Parent.SetToolbarStatusText(MT.LU("DIF_S4"));
                    for (c = 0; c < DS.NumChannels; c++)
                    {
                        ci = (ChannelInfo)DS.alChannelInfo[c];
                        float fVal1;
                        // Difference mode shows the value at the selection minus the value at
                        // DS.nDifferenceIndex. If either index is -1 the NaN carries through and
                        // no value is shown.
                        if (DS.nDifferenceIndex != -1)
                        {
                            fVal1 = DS.GetChannelData(c, DS.nDifferenceIndex);
                        }
                        else
                        {
                            fVal1 = Single.NaN;
                        }
                        float fVal2;
                        if (nSelection == -1)
                        {
                            fVal2 = Single.NaN;
                        }
                        else
                        {
                            fVal2 = DS.GetChannelData(c, nSelection);
                        }
                        m_topDisplay.SetData(c, fVal2 - fVal1);
                    }
                    break;
                case DS.AnalysisModeType.None:
                    break;
            }
            // When the change came from the list view, or from this class, the list view is not
            // told again. Any other source makes the list view update and scroll to the selection.
            // The graph is always told at the end.
            if (sender != m_dlv && sender != this)
            {
                m_dlv.UpdateSelection();
                m_dlv.EnsureVisibleOrUnselect(nSelection);
            }
            m_graphical.UpdateSelection();
        }

        // ************************************************************************
        // Actions that could result from something happening in the datalist view
        private void m_dlv_OnSelectionHasChangedHandler(object sender, EventArgsGeneralUse e)
        {
            // Analysis values are only computed against a time axis. With a sensor-against-sensor
            // axis the selection is not processed.
            if (DS.nGraphAxis == DS.GraphAxisType.Sensor) { return; }
            UpdateAllSelections(sender, e);
        }
        // Actions that could result from something happening in the graphical view
        private void m_graphical_SelectionHasChanged(object sender, EventArgsGeneralUse e)
        {
            if (DS.nGraphAxis == DS.GraphAxisType.Sensor) { return; }
            UpdateAllSelections(sender, e);
        }
        // Actions that could result from something happening in the graphical view
        private void m_graphical_SomethingHappening(object sender, EventArgsGeneralUse e)
        {
            // nP0 carries the kind of graph interaction. The other fields of e are only used by
            // the debug, best fit and sensor display cases, which read or pass on all of e.
            ViewGraphical.SomethingHappeningEventType nType = (ViewGraphical.SomethingHappeningEventType)e.nP0;
            switch (nType)
            {
                case ViewGraphical.SomethingHappeningEventType.Debug:
                    string s = string.Format("nP0={0} nP1={1} nP2={2} nP3={3} nP4={4}", e.nP0, e.nP1, e.nP2, e.nP3, e.nP4);
                    m_Parent.SetStatusText(s);
                    break;
                case ViewGraphical.SomethingHappeningEventType.ToSelection:
                    m_Parent.SetStatusText("");
                    break;
                case ViewGraphical.SomethingHappeningEventType.ToTextPoint:
                    m_Parent.SetStatusText(MT.LU("TEXT_S1"));
                    break;
                case ViewGraphical.SomethingHappeningEventType.ToTextBox:
                    m_Parent.SetStatusText(MT.LU("TEXT_S2"));
                    break;
                case ViewGraphical.SomethingHappeningEventType.ToTextMove:
                    m_Parent.SetStatusText(MT.LU("TEXT_S3"));
                    break;
                case ViewGraphical.SomethingHappeningEventType.ToPredict:
                    m_Parent.SetStatusText(MT.LU("PREDICT_S1"));
                    break;
                case ViewGraphical.SomethingHappeningEventType.ToZoom:
                    m_Parent.SetStatusText(MT.LU("ZOOM_S1"));
                    break;
                // Manual best fit runs as a sequence: choose the first point, then the second
                // point, then finish. Moving an end point uses its own to-do and done pair, and
                // the done step calls DoManualBestFit with true.
                case ViewGraphical.SomethingHappeningEventType.ToBestFitPt1:
                    ManualBestFitPt1ToDo();
                    break;
                case ViewGraphical.SomethingHappeningEventType.ToBestFitPt2:
                    ManualBestFitPt1Done();
                    break;
                case ViewGraphical.SomethingHappeningEventType.ToBestFitDone:
                    DoManualBestFit(e, false);
                    break;
                case ViewGraphical.SomethingHappeningEventType.ToBestFitEndMove:
                    ManualBestFitMoveEndPointToDo();
                    break;
                case ViewGraphical.SomethingHappeningEventType.ToBestFitMoveDone:
                    DoManualBestFit(e, true);
                    break;
                case ViewGraphical.SomethingHappeningEventType.BestFitDeleted:
                    BestFitDelete(e);
                    break;
                case ViewGraphical.SomethingHappeningEventType.DifferenceFirstPoint:
                    DifferenceFirstPointSelected();
                    break;
                case ViewGraphical.SomethingHappeningEventType.SensorVSensorPleaseDisplay:
                    Values_SensorVSensorDisplay(e);
                    break;
            }
        }

        // ************************************************************************
        private void m_graphical_ChangeTimeFormatEvent(object sender, EventArgs e)
        {
            // Each call moves the time format one step: NotSet → Absolute → Elapsed_InSeconds →
            // Elapsed_Formatted. Elapsed_Formatted matches no branch and stays as it is. Both
            // views are then redrawn with the new time text.
            if (DS.nTimeFormat == DS.TimeFormat.NotSet)
            {
                DS.nTimeFormat = DS.TimeFormat.Absolute;
            }
            else if (DS.nTimeFormat == DS.TimeFormat.Absolute)
            {
                DS.nTimeFormat = DS.TimeFormat.Elapsed_InSeconds;
            }
            else if (DS.nTimeFormat == DS.TimeFormat.Elapsed_InSeconds)
            {
                DS.nTimeFormat = DS.TimeFormat.Elapsed_Formatted;
            }
            DS.ResetTimeFormat();
            m_graphical.Invalidate(true);
            m_dlv.ResetTimeColumnText();
            m_dlv.Invalidate(true);
        }

    }   // EOClass Mode_GraphBase
    // Mode_GraphEasyLog ==========================================================
    // ========================================================================
    public class Mode_GraphEasyLog : Mode_GraphBase
    {
        /// <summary>
        /// Lets DoWizard skip the wizard once when the interface says it should not be shown. After
        /// that, and after a file is opened, later calls show it.
        /// </summary>
        private bool m_bWizardSkipped;

        public Mode_GraphEasyLog(MainFrame parent)
            : base(parent)
        {
            DS.nProgMode = DS.ProgramModeType.Graph_EasyLog;
            // 1001 readings at 30 ms give a maximum display time of 1000 × 30 ms = 30 s. The
            // display limits use the last index, which is one less than the count.
            m_nSetupNumSamples = 1001;
            m_tsSetupIntersample = new TimeSpan(0, 0, 0, 0, 30);

            DS.NewData(DS.DataModeType.Continuous, m_nSetupNumSamples);
            DS.nMaxDisplayReading = m_nSetupNumSamples - 1;
            DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
            DS.ResetTimeFormat();
            DS.tsInterval = m_tsSetupIntersample;
            m_bWizardSkipped = false;
        }

        public override void DoWizard()
        {
            // No wizard is shown while SSClient reports that it has started.
            if (SSClient.Started) { return; }
            InterfaceBase.Capabilities caps = m_Parent.m_if.GetCapabilities();

            // See if desired to skip the wizard
            if (!caps.bShowEasyLogWizard && !m_bWizardSkipped)
            {
                m_bWizardSkipped = true;
                return;
            }
            // Stops when CheckDirtyAndSave returns false, so unsaved data is not thrown away by
            // the rebuild below.
            if (m_Parent.CheckDirtyAndSave() == false) { return; }

            DialogGraphicalWizard dgw = new DialogGraphicalWizard(DialogGraphicalWizard.WizardScreens.Sensors, DialogGraphicalWizard.WizardMode.RealTime, caps.bHasTriggerOnEnter, caps.bSupportsPreTrigger, caps.bHasTriggerOnTime, caps.bHasTriggerOnDigital, caps.nMaxNumSamples);
            // Sensor redetection and range changes inside the wizard are handled by MainFrame,
            // which also fills in the sensor details before the dialog is shown.
            dgw.Redetect += new DialogGraphicalWizard.RedetectEventHandler(m_Parent.Wizard_Redetect);
            dgw.RangeChange += new DialogGraphicalWizard.RangeChangeEventHandler(m_Parent.Wizard_RangeChange);
            m_Parent.Wizard_SetSensorDetailsAndState(dgw);
            if (dgw.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // These are cleared before the channel selection is read and the data rebuilt, so
                // the new channels start with default scale and offset and no functions.
                DS.alPreFunctions.Clear();  // As soon as 'OK' is pressed it clears the functions
                DS.Override_Clear();        // Clear the override system - so this is the default scale, offset after wizard OK pressed
                m_Parent.Wizard_GetSelectionState(dgw);

                // Rebuilds the same continuous 1001 × 30 ms layout as the constructor. Then every
                // channel is made visible and the graph drops its old data.
                DS.NewData(DS.DataModeType.Continuous, m_nSetupNumSamples);
                m_Parent.SetFormTitle();
                DS.nMaxDisplayReading = m_nSetupNumSamples - 1;
                DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
                DS.ResetTimeFormat();
                DS.tsInterval = m_tsSetupIntersample;
                SetupNewChannels(Mode_GraphBase.NewSetupAction.All_Channels_Visible, Mode_GraphBase.NewSetupActionP2.Normal);
                m_graphical.ClearAllDataAfterNew();
            }
        }

        public override void PostOpen(OpenFileType nFileType)
        {
            // The base open runs first. Setting the flag afterwards means a later DoWizard call
            // shows the wizard instead of using up the one-time skip.
            base.PostOpen(nFileType);
            m_bWizardSkipped = true;
        }
    }   // EOClass Mode_GraphEasyLog

    // Mode_GraphJustDisplay ==========================================================
    // ========================================================================
    public class Mode_GraphJustDisplay : Mode_GraphBase
    {
        /// <summary>
        /// Set only by ReadMetersData, so the back-to-meters button appears only once meters data
        /// has been loaded.
        /// </summary>
        private bool m_bDisplayBackButton;
        public Mode_GraphJustDisplay(MainFrame parent)
            : base(parent)
        {
            DS.nProgMode = DS.ProgramModeType.Graph_DisplayOnly;
            m_bDisplayBackButton = false;

            // 201 readings at 50 ms give a maximum display time of 200 × 50 ms = 10 s until
            // ReadMetersData replaces them.
            m_nSetupNumSamples = 201;
            m_tsSetupIntersample = new TimeSpan(0, 0, 0, 0, 50);

            DS.NewData(DS.DataModeType.Timestamp, m_nSetupNumSamples);
            DS.nMaxDisplayReading = m_nSetupNumSamples - 1;
            DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
            DS.ResetTimeFormat();
        }
        public override void MakeThisMenu()
        {
            base.MakeThisMenu();
        }
        public override void GetToolBarState(ToolStrip ts, ref bool[] abVisible, ref bool[] abEnabled, ref bool[] abChecked)
        {
            base.GetToolBarState(ts, ref abVisible, ref abEnabled, ref abChecked);
            int c = 0;
            // c follows the position of each toolbar item, so the flag arrays line up with
            // ts.Items. Start, Stop and New are hidden in this mode whatever the base class
            // decided.
            foreach (ToolStripButton ti in ts.Items)
            {
                if (ti == m_Parent.m_tsbBackToMeters && m_bDisplayBackButton == true) { abVisible[c] = true; }
                if (ti == m_Parent.m_tsbStart || ti == m_Parent.m_tsbStop || ti == m_Parent.m_tsbNew) { abVisible[c] = false; }
                c++;
            }
        }
        /// <summary>
        /// Display-only mode has no setup wizard, so this override does nothing.
        /// </summary>
        public override void DoWizard()
        {
        }

        public void ReadMetersData()
        {
            // The reading count comes from the first meters channel and is used for every channel,
            // so there must be at least one meters channel.
            ChannelInfo ci = (ChannelInfo)DS.alMetersChannelInfo[0];
            int nSamples = ci.nDataSize;
            DS.NewData(DS.DataModeType.Timestamp, nSamples);
            int c;
            for (c = 0; c < DS.alMetersChannelInfo.Count; c++)
            {
                ci = (ChannelInfo)DS.alMetersChannelInfo[c];
                // AppendChannel adds a channel with the meters metadata, and the matching new
                // entry is then given the meters readings.
                DS.AppendChannel(ci.strName, ci.strUnits, ci.fMin, ci.fMax, ci.nDps, ci.nSensorClass);
                ChannelInfo cj = (ChannelInfo)DS.alChannelInfo[c];
                // Arrays are reference types, so this channel and the meters channel share one
                // data array rather than holding copies.
                cj.fData = ci.fData;
                cj.nDataSize = nSamples;
                DS.alChannelInfo[c] = cj;
            }
            TimeSpan ts = new TimeSpan(0);
            // Timestamps are rebuilt at the fixed meters interval from zero. For example, a 2 s
            // interval gives 0 s, 2 s, 4 s and so on.
            for (int i = 0; i < nSamples; i++)
            {
                DS.atsTimeStamps[i] = ts;
                ts += DS.tsMetersInterval;
            }
            DS.dtStartTime = DS.dtMetersStartTime;
            DS.nMaxDisplayReading = nSamples - 1;
            // The display range covers all the copied readings: (count − 1) × meters interval.
            DS.tsMaxDisplayTime = new TimeSpan((nSamples - 1) * DS.tsMetersInterval.Ticks);
            DS.ResetTimeFormat();

            // The copied data counts as unsaved, and the back button is turned on before the
            // toolbar state is refreshed so GetToolBarState can show it.
            DS.bDirty = true;
            m_bDisplayBackButton = true;
            m_Parent.SetToolbarAndMenuState();
            // Every view is rebuilt from the new data set, and the graph is then redrawn.
            m_dlv.Repopulate(true);
            m_topDisplay.Repopulate();
            m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
            m_graphical.Invalidate(true);
        }

    }   // EOClass Mode_GraphJustDisplay
}   // EONamespace EasySense_Software
