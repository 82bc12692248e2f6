/*
 * Restores a graph mode from a comma-separated setup or data file, one record at a time, and
 * refreshes the views once loading ends. LoadData takes each record's ID and parameter array. It
 * writes the values into DS, the trigger fields or the graph and table views. Header records add
 * channels, and "AD" rows fill channel data at m_nDataLoadIndex, which advances once per row.
 * PostOpen runs after the records and acts on the file type: for setups it checks connected
 * sensors against the required sensor names, then repopulates the views. MergeSSLFile reads a
 * second file itself and appends its channels beside the existing ones, and the save menu handlers
 * set m_bSaveSetupData before handing off to the parent's save handlers.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Globalization;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
    public partial class Mode_GraphBase:ModeBase
    {
        /// <summary>
        /// IDs are matched case-insensitively, and each branch returns once its record is handled,
        /// so an unknown ID changes nothing. Every numeric field goes through the invariant
        /// culture, and a malformed number throws from Parse back to the caller. Values in strP are
        /// positional, so a record with too few parameters throws IndexOutOfRangeException.
        /// </summary>
        public override void LoadData(String strID, String[] strP)
        {
            if (String.Compare(strID, "Datamode", true) == 0)
            {
                // The interval in strP[1] is parsed before the mode name is checked, so an
                // unrecognised mode name still needs a valid integer there but then calls nothing.
                int nInterval = int.Parse(strP[1], CultureInfo.InvariantCulture);
                if (strP[0] == "Continuous") DS.NewData(DS.DataModeType.Continuous, nInterval);
                else if (strP[0] == "Discrete") DS.NewData(DS.DataModeType.Discrete, nInterval);
                else if (strP[0] == "Timestamp") DS.NewData(DS.DataModeType.Timestamp, nInterval);
                return;
            }
            if (String.Compare(strID, "Override", true) == 0)
            {
                DS.Override_PassLoadString(strP);
                return;
            }
            if (String.Compare(strID, "ChanSensorName", true) == 0)
            {
                // The channel name maps to an index, and an index at or past the end of
                // m_astrRequiredSensors is ignored rather than written.
                int nChanIdx = DS.GetINTCHAN(strP[0]);
                if (nChanIdx < m_astrRequiredSensors.Length) m_astrRequiredSensors[nChanIdx] = strP[1];
                return;
            }
            if (String.Compare(strID, "Interval", true) == 0)
            {
                // The value is a raw TimeSpan tick count, where one tick is 100 ns: "10000000"
                // gives one second.
                DS.tsInterval = new TimeSpan(long.Parse(strP[0], NumberStyles.Number, CultureInfo.InvariantCulture));
                return;
            }
            if (String.Compare(strID, "NumGraphs", true) == 0)
            {
                m_graphical.NumGraphs = int.Parse(strP[0], CultureInfo.InvariantCulture);
                return;
            }
            if (String.Compare(strID, "MaxDisplayReading", true) == 0)
            {
                DS.nMaxDisplayReading = int.Parse(strP[0], CultureInfo.InvariantCulture);
                // ResetTimeFormat follows the new maximum so the time display picks up the changed
                // limit.
                DS.ResetTimeFormat();
                return;
            }
            if (String.Compare(strID, "MaxDisplayTime", true) == 0)
            {
                // The value is stored as ticks, as for Interval, and the time format is reset just
                // as it is for MaxDisplayReading.
                DS.tsMaxDisplayTime = new TimeSpan(long.Parse(strP[0], NumberStyles.Number, CultureInfo.InvariantCulture));
                DS.ResetTimeFormat();
                return;
            }
            if (String.Compare(strID, "StartTime", true) == 0)
            {
                // strP[0] is HHMMSS; for example "143005" gives 14:30:05. strP[1] is DDMM followed
                // by a year of two or four digits.
                int nHour = int.Parse(strP[0].Substring(0, 2), CultureInfo.InvariantCulture);
                int nMin = int.Parse(strP[0].Substring(2, 2), CultureInfo.InvariantCulture);
                int nSec = int.Parse(strP[0].Substring(4, 2), CultureInfo.InvariantCulture);
                int nDay = int.Parse(strP[1].Substring(0, 2), CultureInfo.InvariantCulture);
                int nMonth = int.Parse(strP[1].Substring(2, 2), CultureInfo.InvariantCulture);
                int nYear;
                // A year field longer than six characters is read as four digits; otherwise the
                // two-digit value yy becomes 2000 + yy.
                if (strP[1].Length > 6) nYear = int.Parse(strP[1].Substring(4, 4), CultureInfo.InvariantCulture);
                else nYear = int.Parse(strP[1].Substring(4, 2), CultureInfo.InvariantCulture) + 2000;
                // The DateTime constructor throws ArgumentOutOfRangeException for out-of-range
                // fields such as month 13.
                DS.dtStartTime = new DateTime(nYear, nMonth, nDay, nHour, nMin, nSec);
                return;
            }
            if (String.Compare(strID, "GraphLineBar", true) == 0)
            {
                // Any value other than "Bar", compared case-insensitively, selects Line.
                if (String.Compare(strP[0], "Bar", true) == 0) DS.nGraphLine = DS.GraphLineType.Bar;
                else DS.nGraphLine = DS.GraphLineType.Line;
                return;
            }
            if (String.Compare(strID, "GraphLinethickness", true) == 0)
            {
                DS.nGraphLineThickness = int.Parse(strP[0], CultureInfo.InvariantCulture);
                return;
            }
            if (String.Compare(strID, "GraphCrossSize", true) == 0)
            {
                DS.nGraphCrossSize = int.Parse(strP[0], CultureInfo.InvariantCulture);
                return;
            }
            if (String.Compare(strID, "GraphAxis", true) == 0)
            {
                // A value that is neither "Reading" nor "Time" selects the Sensor axis.
                if (String.Compare(strP[0], "Reading", true) == 0) DS.nGraphAxis = DS.GraphAxisType.Reading;
                else if (String.Compare(strP[0], "Time", true) == 0) DS.nGraphAxis = DS.GraphAxisType.Time;
                else DS.nGraphAxis = DS.GraphAxisType.Sensor;
                return;
            }
            if (String.Compare(strID, "ShowGrid", true) == 0)
            {
                // Both the numbers 0 and 1 and the names None, Coarse and Fine are accepted; any
                // other value leaves the grid setting unchanged.
                if (String.Compare(strP[0], "0", true) == 0) DS.nGraphGrid = DS.GraphGridType.None;
                else if (String.Compare(strP[0], "1", true) == 0) DS.nGraphGrid = DS.GraphGridType.Coarse;
                else if (String.Compare(strP[0], "None", true) == 0) DS.nGraphGrid = DS.GraphGridType.None;
                else if (String.Compare(strP[0], "Coarse", true) == 0) DS.nGraphGrid = DS.GraphGridType.Coarse;
                else if (String.Compare(strP[0], "Fine", true) == 0) DS.nGraphGrid = DS.GraphGridType.Fine;
                return;
            }
            if (String.Compare(strID, "Title", true) == 0)
            {
                // One title string is applied to every graph.
                m_graphical.SetAllTitles(strP[0]);
                return;
            }
            if (String.Compare(strID, "Trigger_Level", true) == 0)
            {
                m_fTriggerLevel = float.Parse(strP[0], CultureInfo.InvariantCulture);
                return;
            }
            if (String.Compare(strID, "Trigger_Time", true) == 0)
            {
                // Same HHMMSS and DDMMYY layout as StartTime, but the year is always read as two
                // digits plus 2000, and only the first six characters of strP[1] are used.
                int n_hr = int.Parse(strP[0].Substring(0, 2), CultureInfo.InvariantCulture);
                int n_min = int.Parse(strP[0].Substring(2, 2), CultureInfo.InvariantCulture);
                int n_sec = int.Parse(strP[0].Substring(4, 2), CultureInfo.InvariantCulture);
                int n_day = int.Parse(strP[1].Substring(0, 2), CultureInfo.InvariantCulture);
                int n_month = int.Parse(strP[1].Substring(2, 2), CultureInfo.InvariantCulture);
                int n_year = 2000 + int.Parse(strP[1].Substring(4, 2), CultureInfo.InvariantCulture);
                m_dtTriggerTime = new DateTime(n_year, n_month, n_day, n_hr, n_min, n_sec);
                return;
            }
            if (String.Compare(strID, "Trigger_On", true) == 0)
            {
                // Unlike the ID, these names are matched case-sensitively, and an unmatched value
                // leaves the previous trigger setting in place.
                switch (strP[0])
                {
                    case "None": m_nTriggerOn = InterfaceBase.TriggerOnType.None; break;
                    case "EnterPressed": m_nTriggerOn = InterfaceBase.TriggerOnType.EnterPressed; break;
                    case "Time": m_nTriggerOn = InterfaceBase.TriggerOnType.Time; break;
                    case "Analogue": m_nTriggerOn = InterfaceBase.TriggerOnType.Analogue; break;
                    case "Digital": m_nTriggerOn = InterfaceBase.TriggerOnType.Digital; break;
                }
                return;
            }
            if (String.Compare(strID, "Trigger_CompAnalogue", true) == 0)
            {
                // Same case-sensitive mapping as Trigger_On, applied to the analogue comparison.
                switch (strP[0])
                {
                    case "Higher": m_nTriggerComparisonAnalogue = InterfaceBase.TriggerComparisonType.Higher; break;
                    case "Lower": m_nTriggerComparisonAnalogue = InterfaceBase.TriggerComparisonType.Lower; break;
                    case "RisingEdge": m_nTriggerComparisonAnalogue = InterfaceBase.TriggerComparisonType.RisingEdge; break;
                    case "FallingEdge": m_nTriggerComparisonAnalogue = InterfaceBase.TriggerComparisonType.FallingEdge; break;
                }
                return;
            }
            if (String.Compare(strID, "Trigger_CompDigital", true) == 0)
            {
                // Same mapping as the analogue comparison, but kept in a separate field for the
                // digital trigger.
                switch (strP[0])
                {
                    case "Higher": m_nTriggerComparisonDigital = InterfaceBase.TriggerComparisonType.Higher; break;
                    case "Lower": m_nTriggerComparisonDigital = InterfaceBase.TriggerComparisonType.Lower; break;
                    case "RisingEdge": m_nTriggerComparisonDigital = InterfaceBase.TriggerComparisonType.RisingEdge; break;
                    case "FallingEdge": m_nTriggerComparisonDigital = InterfaceBase.TriggerComparisonType.FallingEdge; break;
                }
                return;
            }
            if (String.Compare(strID, "Trigger_AnalogueChannel", true) == 0)
            {
                m_nTriggerAnalogueChannel = int.Parse(strP[0], CultureInfo.InvariantCulture);
                return;
            }
            if (String.Compare(strID, "Trigger_DigitalChannel", true) == 0)
            {
                // Only "A" and "B" are recognised; anything else keeps the current channel.
                switch (strP[0])
                {
                    case "A": m_nTriggerDigitalChannel = InterfaceBase.TriggerDigitalChannelType.A; break;
                    case "B": m_nTriggerDigitalChannel = InterfaceBase.TriggerDigitalChannelType.B; break;
                }
                return;
            }
            if (String.Compare(strID, "Trigger_PreTriggerPosition", true) == 0)
            {
                // Pre-trigger positions are stored only for the five listed names; other values
                // are ignored.
                switch (strP[0])
                {
                    case "N_0PC": m_nTriggerPrePosition = InterfaceBase.TriggerPrePositionType.N_0PC; break;
                    case "N_25PC": m_nTriggerPrePosition = InterfaceBase.TriggerPrePositionType.N_25PC; break;
                    case "N_50PC": m_nTriggerPrePosition = InterfaceBase.TriggerPrePositionType.N_50PC; break;
                    case "N_75PC": m_nTriggerPrePosition = InterfaceBase.TriggerPrePositionType.N_75PC; break;
                    case "N_100PC": m_nTriggerPrePosition = InterfaceBase.TriggerPrePositionType.N_100PC; break;
                }
                return;
            }
            if (String.Compare(strID, "NumSamplesToTake", true) == 0)
            {
                m_nSetupNumSamples = int.Parse(strP[0], CultureInfo.InvariantCulture);
                return;
            }
            if (String.Compare(strID, "IntersampleTime", true) == 0)
            {
                // There are 10,000 ticks per millisecond, so the minimum in ms is scaled to ticks.
                // For example, a 50 ms minimum is 500,000 ticks, and a 200,000-tick (20 ms)
                // interval sets remote logging on. An interval equal to the minimum counts as not
                // remote.
                m_tsSetupIntersample = new TimeSpan(long.Parse(strP[0], NumberStyles.Number, CultureInfo.InvariantCulture));
                int nMin = m_Parent.m_if.GetCapabilities().nMinIntersampleTimeForRealTimeInMs;
                if (m_tsSetupIntersample.Ticks < (nMin * 10000))
                {
                    m_bLoggingIsRemote = true;
                }
                else
                {
                    m_bLoggingIsRemote = false;
                }
                return;
            }
            if (String.Compare(strID, "SplitterPosition", true) == 0)
            {
                // The percentage is clamped to 0–100 and applied to the current panel width: 25 on
                // an 800-pixel panel gives a split at 200. The result depends on the panel width
                // at load time.
                float fpc = float.Parse(strP[0], CultureInfo.InvariantCulture);
                if (fpc < 0) fpc = 0f;
                if (fpc > 100) fpc = 100f;
                m_splitter.SplitPosition = (int)(m_panelSub.Width * (fpc / 100f));
                return;
            }
            if (String.Compare(strID, "OverlayMode", true) == 0)
            {
                // Any nonzero integer turns overlay mode on.
                if (int.Parse(strP[0], CultureInfo.InvariantCulture) == 0)
                {
                    m_bOverlayMode = false;
                }
                else
                {
                    m_bOverlayMode = true;
                }
                return;
            }
            if (String.Compare(strID, "PreFunc", true) == 0)
            {
                // strP[0] names the function type; the new object then parses the whole array
                // itself. Functions are appended in file order, so repeated PreFunc records
                // accumulate rather than replace.
                DialogFunctionHandler dlgh = new DialogFunctionHandler();
                FunctionBase fn = dlgh.ReturnNewFunction(strP[0]);
                fn.SetLoadString(strP);
                DS.alPreFunctions.Add(fn);
                return;
            }
            if (String.Compare(strID, "GraphParam", true) == 0)
            {
                m_graphical.SetLoadString(strP);
                return;
            }
            if (String.Compare(strID, "TableParam", true) == 0)
            {
                m_dlv.SetLoadString(strP);
                return;
            }
            if (String.Compare(strID, "HeaderMk2", true) == 0)
            {
                // Setting the flag makes later plain Header records be skipped. This stops
                // duplicate channels only when the HeaderMk2 record comes before Header in the
                // file.
                m_bMk2HdrFound = true;
                InterfaceBase.SensorClass sc = (InterfaceBase.SensorClass)int.Parse(strP[9], CultureInfo.InvariantCulture);
                // Fields 1–3 are strings, 4–7 floats, 8 an integer and 9 the sensor class number.
                DS.AppendChannelFull(strP[1], strP[2], strP[3], float.Parse(strP[4], CultureInfo.InvariantCulture), float.Parse(strP[5], CultureInfo.InvariantCulture), float.Parse(strP[6], CultureInfo.InvariantCulture), float.Parse(strP[7], CultureInfo.InvariantCulture), int.Parse(strP[8], CultureInfo.InvariantCulture), sc);
                return;
            }
            if (String.Compare(strID, "Header", true) == 0 && !m_bMk2HdrFound)
            {
                InterfaceBase.SensorClass sc = (InterfaceBase.SensorClass)int.Parse(strP[8], CultureInfo.InvariantCulture);
                // The plain header has one fewer field: strP[1] fills both of the first two string
                // arguments, and the rest shift down by one index.
                DS.AppendChannelFull(strP[1], strP[1], strP[2], float.Parse(strP[3], CultureInfo.InvariantCulture), float.Parse(strP[4], CultureInfo.InvariantCulture), float.Parse(strP[5], CultureInfo.InvariantCulture), float.Parse(strP[6], CultureInfo.InvariantCulture), int.Parse(strP[7], CultureInfo.InvariantCulture), sc);
                return;
            }
            if (String.Compare(strID, "AD", true) == 0)
            {
                int nOffset;
                // Timestamp rows carry a timestamp in column 0 (as SaveData writes them), so the
                // readings start at column 1. Other modes start the readings at column 0.
                if (DS.nDataMode == DS.DataModeType.Timestamp) nOffset = 1;
                else nOffset = 0;
                // The timestamp goes into the same row slot as the readings that follow.
                if (DS.nDataMode == DS.DataModeType.Timestamp) DS.atsTimeStamps[m_nDataLoadIndex] = new TimeSpan(long.Parse(strP[0], NumberStyles.Number, CultureInfo.InvariantCulture));
                // Channel i reads column i + nOffset. An empty cell becomes NaN, and nDataSize is
                // raised only by non-NaN values. So if rows 0–4 are loaded and row 4 is blank,
                // nDataSize stays 4.
                for (int i = 0; i < DS.NumChannels; i++)
                {
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[i];
                    float fVal;
                    if (strP[i + nOffset] == "") fVal = float.NaN;
                    else fVal = float.Parse(strP[i + nOffset], CultureInfo.InvariantCulture);
                    ci.fData[m_nDataLoadIndex] = fVal;
                    if (!float.IsNaN(fVal))
                    {
                        ci.nDataSize = m_nDataLoadIndex + 1;
                    }
                    // The changed entry is stored back in the list so the nDataSize update is kept
                    // even when ChannelInfo is a value type.
                    DS.alChannelInfo[i] = ci;
                }
                // The column after the last reading holds an optional row comment; an empty cell
                // leaves the comment slot untouched.
                if (strP[DS.NumChannels + nOffset] != "")
                {
                    DS.astrComments[m_nDataLoadIndex] = strP[DS.NumChannels + nOffset];
                }
                // The row index is only ever incremented here, so each AD record fills the next
                // row.
                m_nDataLoadIndex++;
            }
        }

        /// <summary>
        /// Called after all records of a file have gone through LoadData; it finishes the load
        /// according to the kind of file opened.
        /// </summary>
        public override void PostOpen(OpenFileType nFileType)
        {
            switch (nFileType)
            {
                case OpenFileType.Setup:
                    // Rereads the connected sensors and compares the first eight required names
                    // with them. On a mismatch it lists each differing channel and offers Retry or
                    // Cancel. Retry waits 1.25 s and checks again. The loop ends when all names
                    // match or the user cancels, so loading goes on either way.
                    while (true)
                    {
                        m_Parent.Wizard_ReadSensorDetails();
                        string strError = MT.LU("MM_S7") + "\n";
                        bool bToReport = false;
                        for (int i = 0; i < 8; i++)
                        {
                            if (m_astrRequiredSensors[i] != null)
                            {
                                if (m_astrRequiredSensors[i] != m_Parent.m_wd[i].strName)
                                {
                                    strError += "\n";
                                    strError += string.Format(MT.LU("MM_S8"), i + 1, m_Parent.m_wd[i].strName, m_astrRequiredSensors[i]);
                                    bToReport = true;
                                }
                            }
                        }
                        if (!bToReport) break;
                        strError += "\n\n";
                        strError += MT.LU("MM_S9");
                        DialogResult drResults = RTLHelp.RTLMessageBoxShow(strError, MT.LU("MM_S12"), MessageBoxButtons.RetryCancel);
                        if (drResults == DialogResult.Cancel) break;
                        System.Threading.Thread.Sleep(1250);
                    }
                    // Channels with no required sensor name in the setup are deselected, bounded
                    // by the length of m_wd.
                    for (int i = 0; i < m_astrRequiredSensors.Length; i++)
                    {
                        if (m_astrRequiredSensors[i] == null)
                        {
                            if (m_Parent.m_wd.Length > i) m_Parent.m_wd[i].bSelected = false;
                        }
                    }

                    // A setup with no channels gets a fresh all-visible channel set; otherwise the
                    // views are rebuilt from the channels the file defined.
                    if (DS.NumChannels == 0)
                    {
                        SetupNewChannels(NewSetupAction.All_Channels_Visible, NewSetupActionP2.Normal);
                    }
                    else
                    {
                        m_dlv.Repopulate(true);
                        m_topDisplay.Repopulate();
                        m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
                        m_Parent.CentrePanelInvalidate(true);
                    }
                    // Both the graph and the table get their PostOpen call after the repopulation
                    // in either branch.
                    m_graphical.PostOpen();
                    m_dlv.PostOpen();
                    break;

                case OpenFileType.OldSSLSetup:
                    break;

                case OpenFileType.OldSSLData:
                case OpenFileType.Retrieve:
                    m_dlv.Repopulate(true);
                    m_topDisplay.Repopulate();
                    // When the graph is plotted against reading and the interface capability name
                    // matches either of two specific values, the graph repopulates with
                    // FindFirstNegative instead of Normal.
                    if ((DS.nGraphAxis == DS.GraphAxisType.Reading) && ((m_Parent.m_if.GetCapabilities().strName == "EasySense_Q3") || (m_Parent.m_if.GetCapabilities().strName == "EasySense_Q5")))
                    {
                        m_graphical.Repopulate(true, ViewGraphical.RepopType.FindFirstNegative);
                    }
                    else
                    {
                        m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
                    }
                    m_Parent.CentrePanelInvalidate(true);
                    break;

                case OpenFileType.Data:
                    // Data files apply the same channel deselection as setups, but without the
                    // sensor check.
                    for (int i = 0; i < m_astrRequiredSensors.Length; i++)
                    {
                        if (m_astrRequiredSensors[i] == null)
                        {
                            if (m_Parent.m_wd.Length > i) m_Parent.m_wd[i].bSelected = false;
                        }
                    }
                    m_dlv.Repopulate(true);
                    m_topDisplay.Repopulate();
                    m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
                    m_graphical.PostOpen();
                    m_dlv.PostOpen();
                    m_Parent.CentrePanelInvalidate(true);
                    break;
            }
        }

        /// <summary>
        /// Appends the channels and readings of another file to the data already loaded. ProgMode
        /// must start with "Graph", Datamode must be Continuous, and the Interval tick count must
        /// equal DS.tsInterval. Any failed check shows a message, and the break leaves the read
        /// loop at once.
        /// </summary>
        private void MergeSSLFile(string strFilename)
        {
            PreOpen();

            String strLine;
            int nOrigNumChannels = 0;
            int nFirstDataMode = 0;
            int nFirstInterval = 0;
            int nNewSize = 0;
            string[] DataTxt;
            String strID;

            using (CommaFileReader cfr = new CommaFileReader(CommaFileReader.FileType.CommaFile, strFilename))
            {
                while (cfr.Peek() >= 0)
                {
                    cfr.ReadStringParameters(out strID, out DataTxt, out strLine);

                    if (strID != null)
                    {
                        if (String.Compare(strID, "ProgMode", true) == 0)
                        {
                            if (DataTxt[0].Substring(0, 5) != "Graph")
                            {
                                RTLHelp.RTLMessageBoxShow(MT.LU("MRGREM_S4"));
                                break;
                            }
                        }
                        else if (String.Compare(strID, "Datamode", true) == 0)
                        {
                            if (DataTxt[0] != "Continuous")
                            {
                                RTLHelp.RTLMessageBoxShow(MT.LU("MRGREM_S4"));
                                break;
                            }
                            // The Datamode interval is kept for the Interval record, so Datamode
                            // has to come before Interval in the file.
                            nFirstInterval = int.Parse(DataTxt[1], CultureInfo.InvariantCulture);
                        }
                        else if (String.Compare(strID, "Interval", true) == 0)
                        {
                            long lData = long.Parse(DataTxt[0], NumberStyles.Number, CultureInfo.InvariantCulture);
                            if (lData != DS.tsInterval.Ticks)
                            {
                                RTLHelp.RTLMessageBoxShow(MT.LU("MRGREM_S5"));
                                break;
                            }
                            // nOrigNumChannels is captured here, so headers read after this record
                            // become new channels at indices from nOrigNumChannels upward.
                            nNewSize = DS.CheckExistingBigEnough(nFirstInterval);
                            nOrigNumChannels = DS.NumChannels;
                        }
                        else if (String.Compare(strID, "HeaderMk2", true) == 0)
                        {
                            m_bMk2HdrFound = true;
                            InterfaceBase.SensorClass sc = (InterfaceBase.SensorClass)int.Parse(DataTxt[9], CultureInfo.InvariantCulture);
                            DS.AppendChannelFull(DataTxt[1], DataTxt[2], DataTxt[3], float.Parse(DataTxt[4], CultureInfo.InvariantCulture), float.Parse(DataTxt[5], CultureInfo.InvariantCulture), float.Parse(DataTxt[6], CultureInfo.InvariantCulture), float.Parse(DataTxt[7], CultureInfo.InvariantCulture), int.Parse(DataTxt[8], CultureInfo.InvariantCulture), sc);
                        }
                        else if (String.Compare(strID, "Header", true) == 0 && !m_bMk2HdrFound)
                        {
                            InterfaceBase.SensorClass sc = (InterfaceBase.SensorClass)int.Parse(DataTxt[8], CultureInfo.InvariantCulture);
                            DS.AppendChannelFull(DataTxt[1], DataTxt[1], DataTxt[2], float.Parse(DataTxt[3], CultureInfo.InvariantCulture), float.Parse(DataTxt[4], CultureInfo.InvariantCulture), float.Parse(DataTxt[5], CultureInfo.InvariantCulture), float.Parse(DataTxt[6], CultureInfo.InvariantCulture), int.Parse(DataTxt[7], CultureInfo.InvariantCulture), sc);
                        }
                        else if (String.Compare(strID, "AD", true) == 0)
                        {
                            // i2 counts columns from 0 while i walks only the new channels. With
                            // three existing and two new channels, channels 3 and 4 read columns 0
                            // and 1.
                            int nArrayPointer = 0;
                            int i2 = nArrayPointer;
                            for (int i = nOrigNumChannels; i < DS.NumChannels; i++)
                            {
                                ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[i];
                                float fVal;
                                if (DataTxt[i2] == "") fVal = float.NaN;
                                else fVal = float.Parse(DataTxt[i2], CultureInfo.InvariantCulture);
                                // Rows are written at m_nDataLoadIndex, and the same NaN and
                                // nDataSize rules apply as in LoadData.
                                ci.fData[m_nDataLoadIndex] = fVal;
                                if (!float.IsNaN(fVal))
                                {
                                    ci.nDataSize = m_nDataLoadIndex + 1;
                                }
                                DS.alChannelInfo[i] = ci;
                                i2++;
                            }
                            m_nDataLoadIndex++;
                        }
                    }
                }
            }
            // The graph is resized and the views refreshed only when the Interval check returned a
            // nonzero size. A merge stopped before that record leaves nNewSize at 0 and refreshes
            // nothing.
            if (nNewSize != 0)
            {
                ResizeFinishedGraph();
                PostOpen(OpenFileType.Retrieve);
            }
        }

        /// <summary>
        /// If any channel holds data, asks whether to include setup data: Yes includes it, No
        /// leaves it out, and Cancel aborts the save. With no data the flag is cleared without
        /// asking. The parent handler then does the saving.
        /// </summary>
        public void menuLocalWRSave_Click(object sender, System.EventArgs e)
        {
            if (DS.GetMaxChannelSize() != 0)
            {
                DialogResult res = RTLHelp.RTLMessageBoxShow(MT.LU("SAVEWR_E1B"), MT.LU("SAVEWR_E1H"), MessageBoxButtons.YesNoCancel);
                if (res == DialogResult.Cancel) return;
                if (res == DialogResult.Yes) m_bSaveSetupData = true;
                else m_bSaveSetupData = false;
            }
            else m_bSaveSetupData = false;
            m_Parent.menuWRSave_Click(sender, e);
        }

        /// <summary>
        /// A normal save always includes setup data.
        /// </summary>
        public void menuLocalSave_Click(object sender, System.EventArgs e)
        {
            m_bSaveSetupData = true;
            m_Parent.menuSave_Click(sender, e);
        }

        /// <summary>
        /// Save As also always includes setup data before deferring to the parent.
        /// </summary>
        public void menuLocalSaveAs_Click(object sender, System.EventArgs e)
        {
            m_bSaveSetupData = true;
            m_Parent.menuSaveAs_Click(sender, e);
        }
    }
}
