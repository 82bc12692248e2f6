using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalroVan;
using EasySense_Software;
using EasySenseStart.Tests;
using Xunit;

namespace EasySenseGraph.Tests
{
    /// <summary>E2-E5, E13, E14, E16 and E21 of EasySense (002) through its main window and the logger stand-in.</summary>
    public class EasySenseGraphTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>The value a readout above the graph shows for a channel.</summary>
        static float TopDisplay(MainFrame mf, int nChannel)
        {
            ArrayList al = (ArrayList)EasySense.Field(EasySense.Field(EasySense.Mode(mf), "m_topDisplay"), "m_alSections");
            return (float)EasySense.Field(al[nChannel], "m_fData");
        }

        /// <summary>Starts a graph mode from the home screen, answering its wizard with Finish (OK).</summary>
        static MainFrame StartMode(string strChangeTo)
        {
            MainFrame mf = EasySense.Home();
            EasySense.Answer(DialogResult.OK);
            EasySense.Call(mf, strChangeTo);
            return mf;
        }

        static void Log(MainFrame mf, int ms)
        {
            mf.m_tsbStart.PerformClick();
            EasySense.Pump(() => false, ms);
            mf.m_tsbStop.PerformClick();
            EasySense.Pump(() => !DS.bRunning, 3000);
        }

        // E2: EasyLog logs the logger's three sensors; the readouts and the graph take its
        // readings (the temperature sensor spans -10..110 C), the title becomes the start time
        // and the data is unsaved.
        [Fact]
        public void EasyLogFillsTheGraphWithTheLoggersReadings()
        {
            MainFrame mf = StartMode("ChangeToEasyLog");
            Assert.IsType<Mode_GraphEasyLog>(EasySense.Mode(mf));
            Log(mf, 3000);
            string[] channels = EasySense.Channels();
            Assert.Equal(3, channels.Length);
            Assert.StartsWith("Temperature C:", channels[0]);
            ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[0];
            Assert.True(ci.nDataSize > 10, channels[0]);
            float[] af = ci.fData.Take(ci.nDataSize).ToArray();
            Assert.All(af, f => Assert.InRange(f, -10f, 110f));
            Assert.True(af.Max() > af.Min());
            Assert.EndsWith(".SSL - " + JalreNex.MT.LU("APP_TITLE"), mf.Text);
            Assert.True(DS.bDirty);
        }

        // E4: each click on the graph area stores one reading of every sensor.
        [Fact]
        public void SnapshotStoresOneReadingPerClick()
        {
            MainFrame mf = StartMode("ChangeToSnapshot");
            Assert.IsType<Mode_GraphSnapshot>(EasySense.Mode(mf));
            mf.m_tsbStart.PerformClick();
            EasySense.Pump(() => false, 500);
            for (int i = 0; i < 3; i++)
            {
                EasySense.CallMode(mf, "m_graphical_ClickOnGraphArea", null, EventArgs.Empty);
                EasySense.Pump(() => false, 300);
            }
            mf.m_tsbStop.PerformClick();
            Assert.Equal(3, ((ChannelInfo)DS.alChannelInfo[0]).nDataSize);
        }
        // E14: on a graph of y = 2t read each second, the gradient at any inner point is 2 per
        // second (centred over two points either side), the area under 0..6 s is 36 (trapezium
        // rule), and the statistics give mean 6 and sample SD sqrt(112/6).
        [Fact]
        public void AnalysisGivesGradientAreaAndStatistics()
        {
            MainFrame mf = EasySense.Home();
            string[] sid = EasySense.Sid.Take(10).Select(l => l.Replace("%%datasize,3,2", "%%datasize,7,2").Replace("%%maxmin,1,2,0", "%%maxmin,1,6,0")
                                                            .Replace("%%maxmin,2,30,20", "%%maxmin,2,12,0")).ToArray();
            sid = sid.Concat(Enumerable.Range(0, 7).Select(t => t + "," + 2 * t)).ToArray();
            Assert.True((bool)EasySense.Call(mf, "GeneralOpen", EasySense.Write("line.sid", sid)));

            DS.nAnalysisMode = DS.AnalysisModeType.Gradient;
            EasySense.CallMode(mf, "UpdateAllSelections", null, new EventArgsGeneralUse { nP0 = 3 });
            Assert.Equal(2f, ((ChannelInfo)DS.alChannelInfo[0]).fGradient);

            DS.nAnalysisMode = DS.AnalysisModeType.Area;
            for (int i = 0; i < DS.abSelections.Length; i++)
                DS.abSelections[i] = i < 7;
            EasySense.CallMode(mf, "UpdateAllSelections", null, new EventArgsGeneralUse { nP0 = 0 });
            Assert.Equal(36f, TopDisplay(mf, 0));
            DS.nAnalysisMode = DS.AnalysisModeType.None;

            DS.bShowStatistics = true;
            EasySense.CallMode(mf, "CalcStatistics");
            DS.bShowStatistics = false;
            ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[0];
            Assert.Equal(0f, ci.fStatsMin);
            Assert.Equal(12f, ci.fStatsMax);
            Assert.Equal(6f, ci.fStatsMean);
            Assert.Equal(Math.Sqrt(112.0 / 6), ci.fStatsSD, 4);
        }

        // E13: File > Retrieve lists the logger's stored sets (newest first), the channels
        // recorded are chosen, and the set comes back as a graph; ticking "erase after retrieve"
        // erases it from the logger.
        [Fact]
        public void RetrieveBringsAStoredSetIntoAGraphAndErasesIt()
        {
            MainFrame mf = EasySense.Home();
            int nSets = EasySense.Logger.Sets.Count;
            Stubs.Devices.LoggerDevice.DataSet newest = EasySense.Logger.Sets.OrderBy(s => s.Start).Last();
            System.Collections.Generic.List<string> seen2 = null;
            System.Collections.Generic.List<string> seen = EasySense.Answer(DialogResult.OK, f =>
            {
                foreach (Control c in f.Controls)
                    if (c is CheckBox)
                        ((CheckBox)c).Checked = true;       // erase after retrieve
                seen2 = EasySense.Answer(DialogResult.OK);  // then the channels
            });
            mf.menuRetrieve_Click(null, EventArgs.Empty);
            Assert.StartsWith("DialogRetrieve", seen.Single());
            Assert.StartsWith("DialogChooseChannels", seen2.Single());
            Assert.IsType<Mode_GraphJustDisplay>(EasySense.Mode(mf));
            Assert.Equal(newest.Count, ((ChannelInfo)DS.alChannelInfo[0]).nDataSize);
            Assert.Equal(nSets - 1, EasySense.Logger.Sets.Count);
            Assert.DoesNotContain(newest, EasySense.Logger.Sets);
        }

        // E21: the voltage sensor (channel 3) has two ranges; from the graph wizard (its Range
        // button) the range dialog sets the second on the logger, which reads it back as the
        // current one.
        [Fact]
        public void SensorRangeIsSetAndReadBack()
        {
            MainFrame mf = EasySense.Home();
            string strRange = null;
            try
            {
                EasySense.Answer(DialogResult.OK, wizard =>
                {
                    EasySense.AnswerDialog<DialogSetRange>(f => { f.Controls.OfType<ListBox>().Single().SelectedIndex = 1; f.DialogResult = DialogResult.OK; });
                    mf.Wizard_RangeChange(wizard, new EventArgsGeneralUse { nP0 = 2 });
                    EasySense.AnswerDialog<DialogSetRange>(f => { strRange = (string)f.Controls.OfType<ListBox>().Single().SelectedItem; f.DialogResult = DialogResult.Cancel; });
                    mf.Wizard_RangeChange(wizard, new EventArgsGeneralUse { nP0 = 2 });
                });
                EasySense.Call(mf, "ChangeToEasyLog");
                Assert.Equal(1, EasySense.Logger.Sensors[2].Range);
                Assert.Equal("+/-1000 mV", strRange);
            }
            finally
            {
                EasySense.Logger.Sensors[2].Range = 0;
            }
        }
        // E3: timebase logging with the wizard's defaults logs the sensors at its interval.
        [Fact]
        public void TimebaseLogsTheSensors()
        {
            MainFrame mf = StartMode("ChangeToGraphTimebase");
            Assert.IsType<Mode_GraphTimebase>(EasySense.Mode(mf));
            Log(mf, 3000);
            Assert.True(((ChannelInfo)DS.alChannelInfo[0]).nDataSize > 0, string.Join("|", EasySense.Channels()));
        }

        // E3: a timebase trigger on channel 1 (temperature, 50 + 48 sin(2 pi s / 10) C by the
        // stand-in's formula) rising through 50 C: nothing is stored before the next whole ten
        // seconds of the day, where it crosses, and the first reading stored is just above 50.
        [Fact]
        public void TimebaseTriggerStartsLoggingAtTheCrossing()
        {
            MainFrame mf = EasySense.Home();
            EasySense.Answer(DialogResult.OK, f =>
            {
                ComboBox on = (ComboBox)EasySense.Field(f, "m_cbTriggerOn");
                on.SelectedIndex = on.Items.IndexOf(JalreNex.MT.LU("DLG_GRW_P4_S5"));
                ((ComboBox)EasySense.Field(f, "m_cbAnaChannel")).SelectedIndex = 0;
                ((ComboBox)EasySense.Field(f, "m_cbAnaComparison")).SelectedIndex = 2;     // rising through
                ((TextBox)EasySense.Field(f, "m_tbAnaValue")).Text = 50f.ToString();
                for (int i = 0; i < 3; i++)
                    ((Button)EasySense.Field(f, "m_btnNext")).PerformClick();
                ((Button)EasySense.Field(f, "m_btnFinish")).PerformClick();
            });
            EasySense.Call(mf, "ChangeToGraphTimebase");
            if ((DateTime.Now - DateTime.Today).TotalSeconds % 10 > 8)
                EasySense.Pump(() => false, 2500);
            DateTime cross = DateTime.Today.AddSeconds(Math.Ceiling((DateTime.Now - DateTime.Today).TotalSeconds / 10) * 10);
            mf.m_tsbStart.PerformClick();
            ChannelInfo ci = null;
            EasySense.Pump(() => DateTime.Now >= cross.AddMilliseconds(-300));
            int nBefore = ((ChannelInfo)DS.alChannelInfo[0]).nDataSize;
            EasySense.Pump(() => (ci = (ChannelInfo)DS.alChannelInfo[0]).nDataSize > 0, 5000);
            mf.m_tsbStop.PerformClick();
            EasySense.Pump(() => !DS.bRunning, 3000);
            Assert.Equal(0, nBefore);
            Assert.True(ci.nDataSize > 0, string.Join("|", EasySense.Channels()));
            Assert.InRange(ci.fData[0], 50f, 65f);
        }

        // E5: a scope scan brings a trace back from the logger's fast set.
        [Fact]
        public void ScopeBringsATraceEachScan()
        {
            MainFrame mf = StartMode("ChangeToGraphScope");
            Assert.IsType<Mode_GraphScope>(EasySense.Mode(mf));
            mf.m_tsbStart.PerformClick();
            EasySense.Pump(() => DS.NumChannels > 0 && ((ChannelInfo)DS.alChannelInfo[0]).nDataSize > 0, 10000);
            mf.m_tsbStop.PerformClick();
            EasySense.Pump(() => false, 1000);
            Assert.True(((ChannelInfo)DS.alChannelInfo[0]).nDataSize > 0, string.Join("|", EasySense.Channels()));
        }

        // E13: the wizard's remote mode sends the logger its set-up block.
        [Fact]
        public void RemoteSetupReachesTheLogger()
        {
            MainFrame mf = EasySense.Home();
            EasySense.Logger.LastSetup = null;
            System.Collections.Generic.List<string> seen2 = null;
            System.Collections.Generic.List<string> seen = EasySense.Answer(DialogResult.OK, f => seen2 = EasySense.Answer(DialogResult.OK));
            mf.menuSetupRemote_Click(null, EventArgs.Empty);
            Assert.NotNull(EasySense.Logger.LastSetup);
            Assert.Equal(23, EasySense.Logger.LastSetup.Length);
        }
        // E16: an .ssl logged at the same interval, picked by File > Merge file in the folder
        // the program saves to, merges into the graph: its channels are added to the ones shown,
        // with their readings.
        [Fact]
        public void MergedFileAddsItsChannels()
        {
            MainFrame mf = StartMode("ChangeToEasyLog");
            Log(mf, 1500);
            string strFile = System.IO.Path.Combine(TestSupport.Run.NewFolder(), "first.ssl");
            Type sft = typeof(MainFrame).GetNestedType("SaveFileType", BindingFlags.NonPublic);
            typeof(Mode_GraphBase).GetField("m_bSaveSetupData", Any).SetValue(EasySense.Mode(mf), true);   // as File > Save
            EasySense.Call(mf, "SaveCommon", "data", strFile, Enum.Parse(sft, "DataFile"));
            string[] before = EasySense.Channels();
            mf.m_strSaveDataLocation = System.IO.Path.GetDirectoryName(strFile);
            EasySense.Answer(DialogResult.OK, f => EasySense.ChooseFile(f, "first.ssl"));
            EasySense.CallMode(mf, "menuMergeFile_Click", null, EventArgs.Empty);
            string[] after = EasySense.Channels();
            Assert.Equal(2 * before.Length, after.Length);
            Assert.Equal(before[0].Substring(before[0].IndexOf(':')), after[before.Length].Substring(after[before.Length].IndexOf(':')));
        }
    }
}
