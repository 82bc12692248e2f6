/*
 * Writes the graph mode's settings and readings as key=value lines, rebuilds settings from a
 * legacy file whose second line packs each option into one character, recalculates display limits
 * after an edit, and handles list, comment and splitter events. SaveData writes in a fixed order:
 * data mode, extra DS lines, display options, trigger settings, setup values, layout, the graph
 * and list controls' own lines, pre-functions and sensor names. Only when m_bSaveSetupData is set
 * does it go on to channel headers and readings. ReadOldFile sets its fields from the header
 * before calling DS.NewData and SetupNewChannels, so those calls see the decoded sample count and
 * intersample time. All of these share the DS data store, m_graphical and m_dlv.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using JalreNex;
using System.Globalization;
using CalroVan;

namespace EasySense_Software
{
    public partial class Mode_GraphBase : ModeBase
    {
        //--------------
        // File saving 
        //--------------
        public override void SaveData(StreamWriter sw)
        {
            // Reused scratch string for each line written below.
            string strTemp;

            // Section header, then key=value lines, all formatted with invariant culture so
            // decimals use '.' whatever the machine's locale.
            sw.WriteLine("[Graphical]");

            // Save datamode
            if (DS.nDataMode == DS.DataModeType.Continuous)
            {
                // The mode name is followed by the max channel size, for example
                // "Datamode=Continuous,1001". Only Continuous also writes Interval, in 100 ns
                // ticks, so a 0.1 s interval is saved as "Interval=1000000".
                strTemp = String.Format(CultureInfo.InvariantCulture, "Datamode=Continuous,{0}", DS.m_nMaxChannelSize);
                sw.WriteLine(strTemp);

                // Save interval
                strTemp = String.Format(CultureInfo.InvariantCulture, "Interval={0}", DS.tsInterval.Ticks);
                sw.WriteLine(strTemp);

            }
            else if (DS.nDataMode == DS.DataModeType.Discrete)
            {
                strTemp = String.Format(CultureInfo.InvariantCulture, "Datamode=Discrete,{0}", DS.m_nMaxChannelSize);
                sw.WriteLine(strTemp);
            }
            else
            {
                // Any mode that is neither Continuous nor Discrete is saved as Timestamp.
                strTemp = String.Format(CultureInfo.InvariantCulture, "Datamode=Timestamp,{0}", DS.m_nMaxChannelSize);
                sw.WriteLine(strTemp);
            }
            // Save the parts of DS which are special for this mode 
            ArrayList al;
            // DS supplies its own mode-specific lines, and they are written verbatim ahead of the
            // display settings.
            DS.Override_GetSaveArray(out al);
            foreach (string s in al)
            {
                sw.WriteLine(s);
            }

            sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "NumGraphs={0}", m_graphical.NumGraphs));
            sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "MaxDisplayReading={0}", DS.nMaxDisplayReading));
            // MaxDisplayTime is stored as ticks, like Interval.
            sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "MaxDisplayTime={0}", DS.tsMaxDisplayTime.Ticks));

            // The start time is packed as hhmmss, then a comma, then two-digit day and month and a
            // four-digit year. For example, 9:05:30 gives "090530" before the comma.
            strTemp = String.Format(CultureInfo.InvariantCulture, "StartTime={0:D2}{1:D2}{2:D2},{3:D2}{4:D2}{5:D4}",
                DS.dtStartTime.Hour, DS.dtStartTime.Minute, DS.dtStartTime.Second,
                DS.dtStartTime.Day, DS.dtStartTime.Month, DS.dtStartTime.Year);
            sw.WriteLine(strTemp);

            // Only Bar is saved as Bar, and every other line type is saved as Line.
            if (DS.nGraphLine == DS.GraphLineType.Bar)
            {
                strTemp = String.Format(CultureInfo.InvariantCulture, "GraphLineBar=Bar");
            }
            else
            {
                strTemp = String.Format(CultureInfo.InvariantCulture, "GraphLineBar=Line");
            }
            sw.WriteLine(strTemp);

            strTemp = String.Format(CultureInfo.InvariantCulture, "GraphLinethickness={0}", DS.nGraphLineThickness);
            sw.WriteLine(strTemp);

            strTemp = String.Format(CultureInfo.InvariantCulture, "GraphCrossSize={0}", DS.nGraphCrossSize);
            sw.WriteLine(strTemp);

            // Any axis type other than Reading or Time is saved as Sensor.
            if (DS.nGraphAxis == DS.GraphAxisType.Reading)
            {
                strTemp = String.Format(CultureInfo.InvariantCulture, "GraphAxis=Reading");
            }
            else if (DS.nGraphAxis == DS.GraphAxisType.Time)
            {
                strTemp = String.Format(CultureInfo.InvariantCulture, "GraphAxis=Time");
            }
            else
            {
                strTemp = String.Format(CultureInfo.InvariantCulture, "GraphAxis=Sensor");
            }
            sw.WriteLine(strTemp);

            // The grid type is written by name: None, Coarse or Fine.
            switch (DS.nGraphGrid)
            {
                case DS.GraphGridType.None:
                    strTemp = "None";
                    break;
                case DS.GraphGridType.Coarse:
                    strTemp = "Coarse";
                    break;
                case DS.GraphGridType.Fine:
                    strTemp = "Fine";
                    break;
            }
            sw.WriteLine("ShowGrid=" + strTemp);

            sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "Trigger_Level={0}", m_fTriggerLevel));
            // Uses the same hhmmss,ddmm layout as StartTime, but the year is formatted D2. D2 is
            // only a minimum width, so a four-digit year is still written in full.
            strTemp = String.Format(CultureInfo.InvariantCulture, "Trigger_Time={0:D2}{1:D2}{2:D2},{3:D2}{4:D2}{5:D2}",
                m_dtTriggerTime.Hour, m_dtTriggerTime.Minute, m_dtTriggerTime.Second,
                m_dtTriggerTime.Day, m_dtTriggerTime.Month, m_dtTriggerTime.Year);
            sw.WriteLine(strTemp);

            // Each trigger enum below is saved as the text of its own member name, so the stored
            // text matches the enum member's name.
            switch (m_nTriggerOn)
            {
                case InterfaceBase.TriggerOnType.None:
                    strTemp = "None";
                    break;
                case InterfaceBase.TriggerOnType.EnterPressed:
                    strTemp = "EnterPressed";
                    break;
                case InterfaceBase.TriggerOnType.Time:
                    strTemp = "Time";
                    break;
                case InterfaceBase.TriggerOnType.Analogue:
                    strTemp = "Analogue";
                    break;
                case InterfaceBase.TriggerOnType.Digital:
                    strTemp = "Digital";
                    break;
            }
            sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "Trigger_On={0}", strTemp));

            // Analogue and digital comparisons are saved separately, although ReadOldFile sets
            // both from a single character.
            switch (m_nTriggerComparisonAnalogue)
            {
                case InterfaceBase.TriggerComparisonType.Higher:
                    strTemp = "Higher";
                    break;
                case InterfaceBase.TriggerComparisonType.Lower:
                    strTemp = "Lower";
                    break;
                case InterfaceBase.TriggerComparisonType.RisingEdge:
                    strTemp = "RisingEdge";
                    break;
                case InterfaceBase.TriggerComparisonType.FallingEdge:
                    strTemp = "FallingEdge";
                    break;
            }
            sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "Trigger_CompAnalogue={0}", strTemp));

            switch (m_nTriggerComparisonDigital)
            {
                case InterfaceBase.TriggerComparisonType.Higher:
                    strTemp = "Higher";
                    break;
                case InterfaceBase.TriggerComparisonType.Lower:
                    strTemp = "Lower";
                    break;
                case InterfaceBase.TriggerComparisonType.RisingEdge:
                    strTemp = "RisingEdge";
                    break;
                case InterfaceBase.TriggerComparisonType.FallingEdge:
                    strTemp = "FallingEdge";
                    break;
            }
            sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "Trigger_CompDigital={0}", strTemp));

            // The analogue trigger channel is saved as a numeric index, and the digital channel as
            // the letter A or B.
            strTemp = String.Format(CultureInfo.InvariantCulture, "Trigger_AnalogueChannel={0}", m_nTriggerAnalogueChannel);
            sw.WriteLine(strTemp);

            switch (m_nTriggerDigitalChannel)
            {
                case InterfaceBase.TriggerDigitalChannelType.A:
                    strTemp = "A";
                    break;
                case InterfaceBase.TriggerDigitalChannelType.B:
                    strTemp = "B";
                    break;
            }
            sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "Trigger_DigitalChannel={0}", strTemp));

            // The pre-trigger position is saved by name, from N_0PC to N_100PC.
            switch (m_nTriggerPrePosition)
            {
                case InterfaceBase.TriggerPrePositionType.N_0PC:
                    strTemp = "N_0PC";
                    break;
                case InterfaceBase.TriggerPrePositionType.N_25PC:
                    strTemp = "N_25PC";
                    break;
                case InterfaceBase.TriggerPrePositionType.N_50PC:
                    strTemp = "N_50PC";
                    break;
                case InterfaceBase.TriggerPrePositionType.N_75PC:
                    strTemp = "N_75PC";
                    break;
                case InterfaceBase.TriggerPrePositionType.N_100PC:
                    strTemp = "N_100PC";
                    break;
            }
            sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "Trigger_PreTriggerPosition={0}", strTemp));

            // Save the setup parameters
            strTemp = String.Format(CultureInfo.InvariantCulture, "NumSamplesToTake={0}", m_nSetupNumSamples);
            sw.WriteLine(strTemp);
            // The intersample time is saved in ticks, matching Interval and MaxDisplayTime.
            strTemp = String.Format(CultureInfo.InvariantCulture, "IntersampleTime={0}", m_tsSetupIntersample.Ticks);
            sw.WriteLine(strTemp);

            // Overlay mode is saved as 1 or 0 rather than true or false.
            if (m_bOverlayMode == true)
            {
                strTemp = "1";
            }
            else
            {
                strTemp = "0";
            }
            sw.WriteLine("OverlayMode=" + strTemp);

            float fFrac;
            // A hidden table saves 0. Otherwise the value is the splitter position as a percentage
            // of m_panelSub's width.
            if (!TableShown)
            {
                fFrac = 0;
            }
            else
            {
                // Casting to float before the multiply avoids integer division. For example, 310
                // px of 1200 px gives 25.833 rather than 25.
                fFrac = (float)m_splitter.SplitPosition * 100 / m_panelSub.Width;
            }
            strTemp = String.Format(CultureInfo.InvariantCulture, "SplitterPosition={0}", fFrac);
            sw.WriteLine(strTemp);

            string[] strArray;
            // The graph control and the list view each provide their own lines, which are written
            // unchanged.
            m_graphical.GetSaveStringArray(out strArray);
            foreach (string s in strArray)
            {
                sw.WriteLine(s);
            }

            m_dlv.GetSaveStringArray(out strArray);
            foreach (string s in strArray)
            {
                sw.WriteLine(s);
            }
            
            // One PreFunc line per pre-function, in list order.
            foreach (FunctionBase e in DS.alPreFunctions)
            {
                e.GetSaveString(out strTemp);
                sw.WriteLine("PreFunc=" + strTemp);
            }

            // Sensor names are saved only outside Timing mode, for each slot that has a sensor and
            // is selected. For example, slot 2 named X gives "ChanSensorName=INTCHAN2,X".
            if (DS.nProgMode != DS.ProgramModeType.Timing)
            {
                for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
                {
                    if ((m_Parent.m_wd[i].bIsNoSensor == false) && (m_Parent.m_wd[i].bSelected))
                    {
                        strTemp = String.Format(CultureInfo.InvariantCulture, "ChanSensorName=INTCHAN{0},{1}", i, m_Parent.m_wd[i].strName);
                        sw.WriteLine(strTemp);
                    }
                }
            }

            // When m_bSaveSetupData is false, the file ends here with settings only, and channel
            // headers and readings are left out.
            if (!m_bSaveSetupData)
                return;

            // Save the header info for each channel
            for (int ii = 0; ii < DS.NumChannels; ii++)
            {
                // HeaderMk2 holds index, name, default name, units, min, max, default min, default
                // max, nDps and the sensor class as an int.
                strTemp = String.Format(CultureInfo.InvariantCulture, "HeaderMk2={0},{1},{2},{3},{4},{5},{6},{7},{8},{9}",
                    ii, ((ChannelInfo)DS.alChannelInfo[ii]).strName, ((ChannelInfo)DS.alChannelInfo[ii]).strDefaultName, ((ChannelInfo)DS.alChannelInfo[ii]).strUnits, ((ChannelInfo)DS.alChannelInfo[ii]).fMin, ((ChannelInfo)DS.alChannelInfo[ii]).fMax,
                    ((ChannelInfo)DS.alChannelInfo[ii]).fDefaultMin, ((ChannelInfo)DS.alChannelInfo[ii]).fDefaultMax,
                    ((ChannelInfo)DS.alChannelInfo[ii]).nDps, (int)(((ChannelInfo)DS.alChannelInfo[ii]).nSensorClass));
                sw.WriteLine(strTemp);

                // save backwards compatible format too
                strTemp = String.Format(CultureInfo.InvariantCulture, "Header={0},{1},{2},{3},{4},{5},{6},{7},{8}",
                    ii, ((ChannelInfo)DS.alChannelInfo[ii]).strName, ((ChannelInfo)DS.alChannelInfo[ii]).strUnits, ((ChannelInfo)DS.alChannelInfo[ii]).fMin, ((ChannelInfo)DS.alChannelInfo[ii]).fMax, ((ChannelInfo)DS.alChannelInfo[ii]).fDefaultMin,
                    ((ChannelInfo)DS.alChannelInfo[ii]).fDefaultMax, ((ChannelInfo)DS.alChannelInfo[ii]).nDps, (int)(((ChannelInfo)DS.alChannelInfo[ii]).nSensorClass));
                // The plain Header line carries the same fields without the default name and is
                // written for every channel straight after HeaderMk2.
                sw.WriteLine(strTemp);
            }

            // Write data to file
            int[] anNumReadingsForCh = new int[DS.NumChannels];
            // Finds the longest channel by nDataSize. Rows are written up to that count, so
            // shorter channels are padded with empty fields.
            int nMaxNumReadings = 0;
            for (int ii = 0; ii < DS.NumChannels; ii++)
            {
                anNumReadingsForCh[ii] = ((ChannelInfo)DS.alChannelInfo[ii]).nDataSize;
                if (anNumReadingsForCh[ii] > nMaxNumReadings)
                {
                    nMaxNumReadings = anNumReadingsForCh[ii];
                }
            }
            StringBuilder sb = new StringBuilder();

            // One AD= line per reading index. In Timestamp mode, the row starts with that
            // reading's timestamp ticks.
            for (int i = 0; i < nMaxNumReadings; i++)
            {
                // Clears the builder so each row starts empty without a new allocation.
                sb.Length = 0;
                sb.Append("AD=");
                if (DS.nDataMode == DS.DataModeType.Timestamp)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", DS.atsTimeStamps[i].Ticks);
                }

                for (int j = 0; j < DS.NumChannels; j++)
                {
                    float fTemp;
                    // Readings past a channel's own size are treated as NaN. Any NaN value is
                    // written as an empty field, but its comma is still added so columns stay
                    // aligned. For example, with two channels where the second has ended, the row
                    // is "AD=1.5,," followed by any comment.
                    if (i < anNumReadingsForCh[j])
                    {
                        fTemp = DS.GetChannelData(j, i);
                    }
                    else
                    {
                        fTemp = float.NaN;
                    }
                    if (!float.IsNaN(fTemp))
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", fTemp);
                    }
                    sb.Append(",");
                }
                // The comment for reading i is appended after the last comma, and a null comment
                // leaves the field empty.
                if (DS.astrComments[i] != null)
                {
                    sb.Append(DS.astrComments[i]);
                }
                sw.WriteLine(sb.ToString());
            }
        }

        //--------------------
        // Reading a old file
        //--------------------
        public override void ReadOldFile(string strFileName)
        {
            #region
            // the old format does not record sensor and sample rates
            // so we can assume they are the same as currently set

            string strHeader = null;
            // Only the second line of the file is kept, and the first is skipped. If the file has
            // fewer than two lines, strHeader stays null and the first Substring call below
            // throws. Characters 2, 3 and 5 to 12 each encode one setting, so a header shorter
            // than 13 characters also throws. A letter matching no case leaves that setting as it
            // was.
            using (StreamReader sr = new StreamReader(strFileName))
            {
                if (sr.Peek() >= 0)
                {
                    sr.ReadLine();
                }
                if (sr.Peek() >= 0)
                {
                    strHeader = sr.ReadLine();
                }
            }

            // first check the what the data is
            if (strHeader.Substring(2, 1) == "A")
            {
                DS.nGraphLine = DS.GraphLineType.Line;
                // Code A also zeroes the line thickness, while B and C keep the current thickness.
                DS.nGraphLineThickness = 0;
            }
            else if (strHeader.Substring(2, 1) == "B")
            {
                DS.nGraphLine = DS.GraphLineType.Line;
            }
            else if (strHeader.Substring(2, 1) == "C")
            {
                DS.nGraphLine = DS.GraphLineType.Bar;
            }

            if (strHeader.Substring(3, 1) == "A")
            {
                DS.nGraphAxis = DS.GraphAxisType.Time;
            }
            else if (strHeader.Substring(3, 1) == "B")
            {
                DS.nGraphAxis = DS.GraphAxisType.Reading;
            }
            else if (strHeader.Substring(3, 1) == "C")
            {
                DS.nGraphAxis = DS.GraphAxisType.Sensor;
            }

            if (strHeader.Substring(5, 1) == "A")
            {
                // Only A turns overlay on, and any other letter leaves m_bOverlayMode unchanged
                // rather than clearing it.
                m_bOverlayMode = true;
            }

            // Lower-case codes give short intersample times with a fixed 1001 samples. Upper-case
            // codes pair an intersample time with a total duration in seconds, and the sample
            // count is duration / intersample + 1 so both end points are included. For example, H
            // is 20,000,000 ticks, or 2 s, so 1200 / 2 + 1 = 601 samples. An unknown code leaves
            // both values unchanged.
            switch (strHeader.Substring(6, 1))
            {
                case "a":
                    m_tsSetupIntersample = new TimeSpan(350);	// ps timespan = 100ns = 1 tick
                    m_nSetupNumSamples = 1001;
                    break;
                case "b":
                    m_tsSetupIntersample = new TimeSpan(500);
                    m_nSetupNumSamples = 1001;
                    break;
                case "c":
                    m_tsSetupIntersample = new TimeSpan(1000);
                    m_nSetupNumSamples = 1001;
                    break;
                case "d":
                    m_tsSetupIntersample = new TimeSpan(2000);	// = 0.0002s
                    m_nSetupNumSamples = 1001;
                    break;
                case "e":
                    m_tsSetupIntersample = new TimeSpan(5000);
                    m_nSetupNumSamples = 1001;
                    break;
                case "f":
                    m_tsSetupIntersample = new TimeSpan(10000);
                    m_nSetupNumSamples = 1001;
                    break;
                case "g":
                    m_tsSetupIntersample = new TimeSpan(20000);
                    m_nSetupNumSamples = 1001;
                    break;
                case "h":
                    m_tsSetupIntersample = new TimeSpan(50000);	// = 0.005s
                    m_nSetupNumSamples = 1001;
                    break;

                case "A":
                    m_tsSetupIntersample = new TimeSpan(500000);	// = 0.05s
                    m_nSetupNumSamples = (int)(10.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "B":
                    m_tsSetupIntersample = new TimeSpan(500000);
                    m_nSetupNumSamples = (int)(20.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "C":
                    m_tsSetupIntersample = new TimeSpan(5 * 100000);
                    m_nSetupNumSamples = (int)(30.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "D":
                    m_tsSetupIntersample = new TimeSpan(1000000);	// = 0.1 second intersample
                    m_nSetupNumSamples = (int)(60.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "E":
                    m_tsSetupIntersample = new TimeSpan(2 * 1000000);
                    m_nSetupNumSamples = (int)(120.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "F":
                    m_tsSetupIntersample = new TimeSpan(10 * 1000000);
                    m_nSetupNumSamples = (int)(300.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "G":
                    m_tsSetupIntersample = new TimeSpan(10 * 1000000);
                    m_nSetupNumSamples = (int)(600.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;

                case "H":
                    m_tsSetupIntersample = new TimeSpan(20 * 1000000);	// = 2 second intersample
                    m_nSetupNumSamples = (int)(1200.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;

                case "I":
                    m_tsSetupIntersample = new TimeSpan(20 * 1000000);
                    m_nSetupNumSamples = (int)(1800.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "J":
                    m_tsSetupIntersample = new TimeSpan(10 * 10000000);
                    m_nSetupNumSamples = (int)(3600.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "K":
                    m_tsSetupIntersample = new TimeSpan(10 * 10000000);
                    m_nSetupNumSamples = (int)(7200.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "L":
                    m_tsSetupIntersample = new TimeSpan(60 * 10000000);
                    m_nSetupNumSamples = (int)(18000.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;

                case "M":
                    m_tsSetupIntersample = new TimeSpan(60 * 10000000);
                    m_nSetupNumSamples = (int)(28800.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "N":
                    m_tsSetupIntersample = new TimeSpan(60 * 10000000);
                    m_nSetupNumSamples = (int)(43200.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;

                case "O":
                    m_tsSetupIntersample = new TimeSpan(120 * 10000000);
                    m_nSetupNumSamples = (int)(86400.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;

                case "P":
                    // The 600L literal makes the product long. 600 * 10000000 is 6,000,000,000,
                    // which exceeds the int range.
                    m_tsSetupIntersample = new TimeSpan(600L * 10000000);
                    m_nSetupNumSamples = (int)(172800.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "Q":
                    m_tsSetupIntersample = new TimeSpan(600L * 10000000);
                    m_nSetupNumSamples = (int)(259200.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "R":
                    m_tsSetupIntersample = new TimeSpan(600L * 10000000);
                    m_nSetupNumSamples = (int)(432000.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;

                case "S":
                    // 18,000,000,000 ticks is 1800 s, so code S gives 604800 / 1800 + 1 = 337
                    // samples.
                    m_tsSetupIntersample = new TimeSpan(18000000000);
                    m_nSetupNumSamples = (int)(604800.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "T":
                    m_tsSetupIntersample = new TimeSpan(18000000000);
                    m_nSetupNumSamples = (int)(1209600.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
                case "U":
                    m_tsSetupIntersample = new TimeSpan(18000000000);
                    m_nSetupNumSamples = (int)(1728000.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;

                case "V":
                    // 36,000,000,000 ticks is 3600 s, so code V gives 2678400 / 3600 + 1 = 745
                    // samples.
                    m_tsSetupIntersample = new TimeSpan(36000000000);
                    m_nSetupNumSamples = (int)(2678400.0 / m_tsSetupIntersample.TotalSeconds) + 1;
                    break;
            }

            // Sets the trigger source from character 7, leaving m_nTriggerOn unchanged for any
            // other letter.
            if (strHeader.Substring(7, 1) == "A")
            {
                m_nTriggerOn = InterfaceBase.TriggerOnType.EnterPressed;
            }
            else if (strHeader.Substring(7, 1) == "B")
            {
                m_nTriggerOn = InterfaceBase.TriggerOnType.Time;
            }
            else if (strHeader.Substring(7, 1) == "C")
            {
                m_nTriggerOn = InterfaceBase.TriggerOnType.Analogue;
            }
            else if (strHeader.Substring(7, 1) == "D")
            {
                m_nTriggerOn = InterfaceBase.TriggerOnType.Digital;
            }

            // One character sets both the analogue and the digital comparison to the same value. A
            // means Lower and B means Higher.
            if (strHeader.Substring(8, 1) == "A")
            {
                m_nTriggerComparisonAnalogue = InterfaceBase.TriggerComparisonType.Lower;
                m_nTriggerComparisonDigital = InterfaceBase.TriggerComparisonType.Lower;
            }
            else if (strHeader.Substring(8, 1) == "B")
            {
                m_nTriggerComparisonAnalogue = InterfaceBase.TriggerComparisonType.Higher;
                m_nTriggerComparisonDigital = InterfaceBase.TriggerComparisonType.Higher;
            }
            else if (strHeader.Substring(8, 1) == "C")
            {
                m_nTriggerComparisonAnalogue = InterfaceBase.TriggerComparisonType.RisingEdge;
                m_nTriggerComparisonDigital = InterfaceBase.TriggerComparisonType.RisingEdge;
            }
            else if (strHeader.Substring(8, 1) == "D")
            {
                m_nTriggerComparisonAnalogue = InterfaceBase.TriggerComparisonType.FallingEdge;
                m_nTriggerComparisonDigital = InterfaceBase.TriggerComparisonType.FallingEdge;
            }

            // The channel is the letter's offset from 'A', so 'A' gives 0 and 'C' gives 2.
            m_nTriggerAnalogueChannel = strHeader[9] - 'A';

            // Only A gives a coarse grid, and anything else gives None, so this path never
            // produces a Fine grid.
            if (strHeader.Substring(10, 1) == "A")
            {
                DS.nGraphGrid = DS.GraphGridType.Coarse;
            }
            else
            {
                DS.nGraphGrid = DS.GraphGridType.None;
            }

            // Runs after the rate switch, so B to E override the sample count derived from
            // character 6. Other letters keep that derived count.
            if (strHeader[11] == 'B')
            {
                m_nSetupNumSamples = 1001;
            }
            else if (strHeader[11] == 'C')
            {
                m_nSetupNumSamples = 2001;
            }
            else if (strHeader[11] == 'D')
            {
                m_nSetupNumSamples = 3001;
            }
            else if (strHeader[11] == 'E')
            {
                m_nSetupNumSamples = 4001;
            }

            // U to Y map to pre-trigger positions of 0 to 100 percent in steps of 25.
            if (strHeader[12] == 'U')
            {
                m_nTriggerPrePosition = InterfaceBase.TriggerPrePositionType.N_0PC;
            }
            else if (strHeader[12] == 'V')
            {
                m_nTriggerPrePosition = InterfaceBase.TriggerPrePositionType.N_25PC;
            }
            else if (strHeader[12] == 'W')
            {
                m_nTriggerPrePosition = InterfaceBase.TriggerPrePositionType.N_50PC;
            }
            else if (strHeader[12] == 'X')
            {
                m_nTriggerPrePosition = InterfaceBase.TriggerPrePositionType.N_75PC;
            }
            else if (strHeader[12] == 'Y')
            {
                m_nTriggerPrePosition = InterfaceBase.TriggerPrePositionType.N_100PC;
            }

            #endregion
            // get the default minimum intersample time
            int nMinIntersampleTimeForRealTimeInMs = m_Parent.m_if.GetCapabilities().nMinIntersampleTimeForRealTimeInMs;

            // setup graph data structures
            DS.NewData(DS.DataModeType.Continuous, m_nSetupNumSamples);
            // The display spans the last reading index and (n - 1) intervals. For example, 601
            // samples at 2 s gives a max reading of 600 and a display time of 1200 s.
            DS.nMaxDisplayReading = m_nSetupNumSamples - 1;
            DS.tsMaxDisplayTime = new TimeSpan((m_nSetupNumSamples - 1) * m_tsSetupIntersample.Ticks);
            DS.ResetTimeFormat();

            // interface setup
            DS.tsInterval = new TimeSpan(m_tsSetupIntersample.Ticks);
            // The capability is in milliseconds, so it is multiplied by 10000 to compare in ticks.
            // For example, a 10 ms minimum is 100,000 ticks. Code d at 2000 ticks is below that
            // and marks logging as remote, while code A at 500,000 ticks does not.
            if (m_tsSetupIntersample.Ticks < nMinIntersampleTimeForRealTimeInMs * 10000)
            {
                m_bLoggingIsRemote = true;
            }
            else
            {
                m_bLoggingIsRemote = false;
            }

            // other stuff
            SetupNewChannels(NewSetupAction.All_Channels_Visible, NewSetupActionP2.Normal);
        }

        /// <summary>
        /// Recomputes nMaxDisplayReading and tsMaxDisplayTime from the longest channel, then calls
        /// ResetTimeFormat. With no readings it returns without changing anything. A single reading
        /// is treated as two so the display spans at least one step.
        /// </summary>
        protected void ResizeFinishedGraph()
        {
            // recalculate and consolidate res and time limits after an edit

            int nMaxCS = DS.GetMaxChannelSize();
            if (nMaxCS == 0)
            {
                return;
            }
            
            if (nMaxCS == 1)	// stops nMaxCS-1 below being 0
            {
                nMaxCS = 2;
            }
            
            if (DS.nDataMode == DS.DataModeType.Discrete)
            {
                DS.nMaxDisplayReading = nMaxCS - 1;
                DS.ResetTimeFormat();
            }
            else if (DS.nDataMode == DS.DataModeType.Timestamp)
            {
                DS.nMaxDisplayReading = nMaxCS - 1;

                // In Timestamp mode, the display time is the timestamp at index nMaxCS - 1 rounded
                // up to whole seconds. For example, 12.3 s becomes 13 s, which is 130,000,000
                // ticks.
                TimeSpan ts = DS.atsTimeStamps[nMaxCS - 1];
                double d = ts.TotalSeconds;
                long l = (long)(Math.Ceiling(d)) * 10000000;
                ts = new TimeSpan(l);
                DS.tsMaxDisplayTime = ts;
                DS.ResetTimeFormat();
            }
            else		// continuous
            {
                DS.nMaxDisplayReading = nMaxCS - 1;
                // calc the time displayed by multiplying the nMaxCS by the interval
                TimeSpan tsTimeDisplay = new TimeSpan((nMaxCS - 1) * DS.tsInterval.Ticks);

                // round up the value to nearest integer if s worth 2s
                double d = tsTimeDisplay.TotalSeconds;
                // In continuous mode, the span is rounded up at a precision matching its size:
                // whole seconds from 2 s, tenths from 0.2 s, and so on down to 10 microseconds
                // below 0.2 ms. For example, 3.5 s becomes 4 s, and 0.73 s becomes Ceiling(7.3) /
                // 10 = 0.8 s, or 8,000,000 ticks.
                if (d >= 2)
                {
                    d = Math.Ceiling(d) * 10000000;
                    long l = (long)d;
                    tsTimeDisplay = new TimeSpan(l);
                }
                else if (d >= 0.2)
                {
                    d = Math.Ceiling(d * 10) / 10 * 10000000;
                    long l = (long)d;
                    tsTimeDisplay = new TimeSpan(l);
                }
                else if (d >= 0.02)
                {
                    d = Math.Ceiling(d * 100) / 100 * 10000000;
                    long l = (long)d;
                    tsTimeDisplay = new TimeSpan(l);
                }
                else if (d >= 0.002)
                {
                    d = Math.Ceiling(d * 1000) / 1000 * 10000000;
                    long l = (long)d;
                    tsTimeDisplay = new TimeSpan(l);
                }
                else if (d >= 0.0002)
                {
                    d = Math.Ceiling(d * 10000) / 10000 * 10000000;
                    long l = (long)d;
                    tsTimeDisplay = new TimeSpan(l);
                }
                else
                {
                    d = Math.Ceiling(d * 100000) / 100000 * 10000000;
                    long l = (long)d;
                    tsTimeDisplay = new TimeSpan(l);
                }

                DS.tsMaxDisplayTime = tsTimeDisplay;
                DS.ResetTimeFormat();
            }
        }

        /// <summary>
        /// Opens a comment editor for the focused list row. The row index is used directly as the
        /// reading index into astrComments. It does nothing if the list view reports it has already
        /// handled the double click.
        /// </summary>
        private void m_dlv_DoubleClick(object sender, System.EventArgs e)
        {
            if (m_dlv.m_bDoubleClickHandled == true)
            {
                return;
            }
            ListViewItem lvi = m_dlv.FocusedItem;
            int nChan = lvi.Index;

            DialogEditString des = new DialogEditString(MT.LU("COMMENT_S1"));
            des.strText = DS.astrComments[nChan];

            if (des.ShowDialog() == DialogResult.OK)
            {
                // The comment is stored only when the dialog returns OK, so cancelling keeps the
                // old text. After storing it, focus is reapplied to the row.
                DS.astrComments[nChan] = des.strText;
                lvi.Focused = false;
                lvi.Focused = true;
            }
        }

        /// <summary>
        /// The list asks for a redraw, so the graph and its child controls are invalidated.
        /// </summary>
        private void m_dlv_NeedARedraw(object sender, System.EventArgs e)
        {
            m_graphical.Invalidate(true);
        }

        /// <summary>
        /// Moving the main splitter refreshes the parent's toolbar and menu state and repaints the
        /// graph. SaveData also reads this splitter's position.
        /// </summary>
        private void m_splitter_SplitterMoved(object sender, SplitterEventArgs e)
        {
            m_Parent.SetToolbarAndMenuState();
            m_graphical.Invalidate(true);
        }

        /// <summary>
        /// The top splitter only repaints the graph and does not touch toolbar or menu state.
        /// </summary>
        private void m_splitterTop_SplitterMoved(object sender, SplitterEventArgs e)
        {
            m_graphical.Invalidate(true);
        }

    }
}
