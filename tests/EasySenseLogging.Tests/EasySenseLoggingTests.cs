using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalroVan;
using EasySense_Software;
using EasySenseStart.Tests;
using Stubs.Devices;
using Xunit;

namespace EasySenseLogging.Tests
{
    /// <summary>
    /// E3 (pre-trigger), E13 (merge retrieve) and E21 (interface, sensor configuration) of
    /// EasySense (002) through its main window and the logger stand-in.
    /// </summary>
    public class EasySenseLoggingTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>The text of the next message box, closed with OK; read it after the call.</summary>
        static Func<string> MessageBoxText()
        {
            string text = null;
            EasySense.Answer(DialogResult.OK, f => text = (string)f.GetType().GetField("msgbox_text", Any).GetValue(f));
            return () => text;
        }

        /// <summary>
        /// Points COM4: at another logger and re-selects it with File > Interface; the
        /// returned action goes back to the shared logger.
        /// </summary>
        static Action UseLogger(MainFrame mf, LoggerDevice logger)
        {
            Environment.SetEnvironmentVariable("STUB_COM4", logger.Address);
            mf.menuSelInt_Click(null, EventArgs.Empty);
            return delegate
            {
                EasySense.Home();
                Environment.SetEnvironmentVariable("STUB_COM4", EasySense.Logger.Address);
                mf.menuSelInt_Click(null, EventArgs.Empty);
                logger.Dispose();
            };
        }

        // E3: a timebase log at 10 ms (below the logger's 20 ms real-time minimum, so the
        // logger's stream is logged on its own thread) with a trigger on the temperature
        // (50 + 48 sin(2 pi s / 10) C) rising through 50 C and a pre-trigger of 25 %: of the
        // 200 readings the first 50 are from before the crossing (below 50 C), the 51st is the
        // first at or above it.
        [Fact]
        public void TimebasePreTriggerKeepsTheReadingsBeforeTheCrossing()
        {
            MainFrame mf = EasySense.Home();
            LoggerDevice e3l = new LoggerDevice("E3L", 0x21);
            e3l.Start(0);
            Action back = UseLogger(mf, e3l);
            try
            {
                EasySense.Answer(DialogResult.OK, f =>
                {
                    Sensors(f);
                    ((RadioButton)EasySense.Field(f, "m_rbAdvanced")).Checked = true;
                    InterfaceBase.AdvancedII[] aii = (InterfaceBase.AdvancedII[])EasySense.Field(f, "m_aii");
                    ((ComboBox)EasySense.Field(f, "m_cbIntersample")).SelectedIndex = Array.FindIndex(aii, ii => ii.tsIntersample == TimeSpan.FromMilliseconds(10));
                    ((NumericUpDown)EasySense.Field(f, "m_nudSamples")).Value = 200;
                    ComboBox on = (ComboBox)EasySense.Field(f, "m_cbTriggerOn");
                    on.SelectedIndex = on.Items.IndexOf(JalreNex.MT.LU("DLG_GRW_P4_S5"));
                    ((ComboBox)EasySense.Field(f, "m_cbAnaChannel")).SelectedIndex = 0;
                    ((ComboBox)EasySense.Field(f, "m_cbAnaComparison")).SelectedIndex = 2;     // rising through
                    ((TextBox)EasySense.Field(f, "m_tbAnaValue")).Text = 50f.ToString();
                    ((ComboBox)EasySense.Field(f, "m_cbPreTrigger")).SelectedIndex = 1;         // 25 %
                    for (int i = 0; i < 2; i++)
                        ((Button)EasySense.Field(f, "m_btnNext")).PerformClick();
                    ((Button)EasySense.Field(f, "m_btnFinish")).PerformClick();
                });
                EasySense.Call(mf, "ChangeToGraphTimebase");
                Assert.Equal("EasySense_E3L", mf.m_if.GetCapabilities().strName);
                // at least a second of readings below the level before the next crossing
                if ((DateTime.Now - DateTime.Today).TotalSeconds % 10 > 8.5)
                    EasySense.Pump(() => false, 2000);
                mf.m_tsbStart.PerformClick();
                Assert.True(DS.bRunning);
                EasySense.Pump(() => !DS.bRunning, 20000);
                Assert.False(DS.bRunning);
                ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[0];
                Assert.Equal(200, ci.nDataSize);
                Assert.All(ci.fData.Take(50), f => Assert.True(f < 50f, string.Join(" ", ci.fData.Take(60))));
                Assert.InRange(ci.fData[50], 50f, 60f);
                Assert.Equal(TimeSpan.FromMilliseconds(10), DS.tsInterval);
            }
            finally
            {
                back();
            }
        }

        /// <summary>Ticks the logger's three sensors on the wizard's first page.</summary>
        static void Sensors(Form wizard)
        {
            CheckedListBox clb = (CheckedListBox)EasySense.Field(wizard, "m_clbSensors");
            for (int i = 0; i < clb.Items.Count; i++)
                clb.SetItemChecked(i, i < 3);
        }

        /// <summary>
        /// Starts timebase logging with the wizard's duration of that interval and number of
        /// readings, and stops it after about three seconds.
        /// </summary>
        static MainFrame LogTimebase(int nIntervalMs, int nReadings)
        {
            MainFrame mf = EasySense.Home();
            EasySense.Answer(DialogResult.OK, f =>
            {
                Sensors(f);
                InterfaceBase.BasicRTI[] abrti = (InterfaceBase.BasicRTI[])EasySense.Field(f, "m_abrti");
                ((RadioButton)EasySense.Field(f, "m_rbBasic")).Checked = true;
                ((ListBox)EasySense.Field(f, "m_lbDurations")).SelectedIndex =
                    Array.FindIndex(abrti, r => r.tsIntersample == TimeSpan.FromMilliseconds(nIntervalMs) && r.nNumSamples == nReadings);
                for (int i = 0; i < 2; i++)
                    ((Button)EasySense.Field(f, "m_btnNext")).PerformClick();
                ((Button)EasySense.Field(f, "m_btnFinish")).PerformClick();
            });
            EasySense.Call(mf, "ChangeToGraphTimebase");
            Assert.Equal(TimeSpan.FromMilliseconds(nIntervalMs), DS.tsInterval);
            mf.m_tsbStart.PerformClick();
            EasySense.Pump(() => false, 3000);
            mf.m_tsbStop.PerformClick();
            EasySense.Pump(() => !DS.bRunning, 3000);
            return mf;
        }

        // E13: Merge retrieve brings the logger's newest stored set (light, read each second,
        // 20 readings) into a graph just logged each second for three seconds (3 or 4
        // readings: the logging timer at 500 ms and more completes its periods): its channel is
        // added after the logged ones, which keep their readings.
        [Fact]
        public void MergeRetrieveAddsAStoredSetToTheOpenGraph()
        {
            MainFrame mf = LogTimebase(1000, 600);
            string[] logged = EasySense.Channels();
            Assert.Equal(3, logged.Length);
            Assert.InRange(((ChannelInfo)DS.alChannelInfo[0]).nDataSize, 3, 4);
            System.Collections.Generic.List<string> seen2 = null;
            System.Collections.Generic.List<string> seen = EasySense.Answer(DialogResult.OK, f => seen2 = EasySense.Answer(DialogResult.OK));
            EasySense.CallMode(mf, "menuMergeRetrieve_Click", null, EventArgs.Empty);
            Assert.StartsWith("DialogRetrieve", seen.Single());
            Assert.StartsWith("DialogChooseChannels", seen2.Single());
            string[] channels = EasySense.Channels();
            Assert.Equal(4, channels.Length);
            Assert.Equal(logged, channels.Take(3));
            Assert.StartsWith("Light lux:", channels[3]);
            Assert.Equal(20, ((ChannelInfo)DS.alChannelInfo[3]).nDataSize);
        }

        // E13: a stored set read at another interval (the 1 s set into a graph logged at
        // 200 ms) is refused and the open graph stays as it was.
        [Fact]
        public void MergeRetrieveRefusesAnotherInterval()
        {
            MainFrame mf = LogTimebase(200, 600);
            string[] logged = EasySense.Channels();
            Func<string> text = null;
            EasySense.Answer(DialogResult.OK, f => EasySense.Answer(DialogResult.OK, c => text = MessageBoxText()));
            EasySense.CallMode(mf, "menuMergeRetrieve_Click", null, EventArgs.Empty);
            Assert.Equal(JalreNex.MT.LU("MRGREM_S5"), text());
            Assert.Equal(logged, EasySense.Channels());
        }

        // E21: File > Interface takes the logger now on the port (the first interface model,
        // which has no sensor configuration) and builds the live mode again with it; Settings >
        // Sensor config then says the logger has none.
        [Fact]
        public void InterfaceReselectsTheLoggerAndRebuildsTheLiveMode()
        {
            MainFrame mf = EasySense.Home();
            EasySense.Answer(DialogResult.OK);
            EasySense.Call(mf, "ChangeToGraphTimebase");
            ModeBase before = EasySense.Mode(mf);
            LoggerDevice other = new LoggerDevice("Interface", 0x21);
            other.Start(0);
            EasySense.Answer(DialogResult.OK);                                  // the new mode's wizard
            Action back = UseLogger(mf, other);
            try
            {
                Assert.IsType<Mode_GraphTimebase>(EasySense.Mode(mf));
                Assert.NotSame(before, EasySense.Mode(mf));
                Func<string> text = MessageBoxText();
                mf.menuSensConf_Click(null, EventArgs.Empty);              // opens the logger first
                Assert.Equal(JalreNex.MT.LU("SCONF_S2"), text());
                Assert.Equal("EasySense_Interface", mf.m_if.GetCapabilities().strName);
            }
            finally
            {
                back();
            }
            Assert.True(mf.m_if.Open());
            Assert.Equal("EasySense_Q5p", mf.m_if.GetCapabilities().strName);
            mf.m_if.Close();
        }

        // E21: with a logger that has sensor configuration, Settings > Sensor config lists its
        // inputs; only the two-range voltage sensor (input 3) can have its range set.
        [Fact]
        public void SensorConfigListsTheLoggersSensors()
        {
            MainFrame mf = EasySense.Home();
            string[] items = null;
            bool[] ranges = null;
            System.Collections.Generic.List<string> seen = EasySense.Answer(DialogResult.OK, f =>
            {
                ListBox lb = f.Controls.OfType<ListBox>().Single();
                Button range = (Button)EasySense.Field(f, "m_btnRange");
                items = lb.Items.Cast<string>().ToArray();
                ranges = new bool[3];
                for (int i = 0; i < 3; i++)
                {
                    lb.SelectedIndex = i;
                    ranges[i] = range.Enabled;
                }
            });
            mf.menuSensConf_Click(null, EventArgs.Empty);
            Assert.StartsWith("DialogSensorConfig", seen.Single());
            Assert.Equal(7, items.Length);
            Assert.Equal(new[] { "1) Temperature", "2) Light", "3) Voltage" }, items.Take(3));
            Assert.Equal(new[] { false, false, true }, ranges);
        }
    }
}
