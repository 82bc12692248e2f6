/*
 * Drives the EasySense logger interface against a LoggerDevice on a local socket, one test per job
 * C1 to C5, each checking what the program reports against what the device holds or was sent.
 * Every test starts with Open, which builds a fresh device, points STUB_COM4 at it and opens the
 * interface through InterfaceHandler. xUnit makes a new class instance for each test and disposes
 * it afterwards, which disposes that test's device. LastSet reads the header of the newest set for
 * the fast-scan check, and ArrayParts cuts slices out of byte arrays so they can be compared
 * whole.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CalroVan;
using JalreNex;
using Stubs.Devices;
using Xunit;

namespace CalroVan.Tests
{
    /// <summary>
    /// The jobs of the logger layer (C1-C5), through InterfaceHandler and InterfaceEasySense as
    /// EasySense uses them, against the logger stand-in on "COM4:" (JalreNex.Vision.ComPort).
    /// </summary>
    [Collection("logger")]
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// Set by Open and disposed by Dispose. Every test shares one xUnit collection, so they run
        /// one at a time; this matters because STUB_COM4 is a process-wide environment variable
        /// that each test repoints at its own device.
        /// </summary>
        LoggerDevice m_Device;

        /// <summary>
        /// A static constructor runs once, before the first test of the class, so these calls are
        /// made a single time for all five tests.
        /// </summary>
        static LoggerTests()
        {
            MT.InitialiseMessageStringsFromProgram(new[] { "IG_NS_TITLE", "No sensor", "DLG_I_RET_S1", "Retrieve" });
            InterfaceEasySense.ReadInOverrideStrings("EasySenseOverride.txt");
        }

        /// <summary>
        /// The firmware byte defaults to 0x21, which C1 reads back as version "2.1" and C5 finds in
        /// the raw reply.
        /// </summary>
        InterfaceEasySense Open(string model, byte firmware = 0x21)
        {
            m_Device = new LoggerDevice(model, firmware);
            m_Device.Start(0);
            // The variable is set before SelectInterface and OpenInitial run, so it already names
            // this test's device when the interface opens its port.
            Environment.SetEnvironmentVariable("STUB_COM4", m_Device.Address);
            InterfaceHandler ih = new InterfaceHandler("0", AppDomain.CurrentDomain.BaseDirectory,
                new[] { InterfaceHandler.InterfaceTypes.EasySense });
            Assert.Equal(DialogResult.OK, ih.SelectInterface(InterfaceHandler.ShowDialogue.No_DontShow));
            InterfaceEasySense ies = (InterfaceEasySense)ih.NewInterface();
            Assert.True(ies.OpenInitial());
            return ies;
        }

        public void Dispose()
        {
            if (m_Device != null)
                m_Device.Dispose();
        }

        // C1: open and identify, with the capabilities of the model, the speed-up and the clock set.
        [Fact]
        public void OpensAndIdentifiesTheLogger()
        {
            InterfaceEasySense ies = Open("Q5p");
            InterfaceBase.Capabilities caps = ies.GetCapabilities();
            Assert.Equal("EasySense_Q5p", caps.strName);
            Assert.Equal(7, caps.nNumChannels);
            Assert.Equal((int)InterfaceEasySense.Model.Q5p, ies.GetUnitType());
            // Shows that the program raised the port speed after identifying the logger: the
            // device records the last baud rate the program set.
            Assert.Equal(38400u, m_Device.BaudRate);
            // The device's clock must have been set to the PC's time, within two seconds.
            Assert.True(Math.Abs((m_Device.Clock - DateTime.Now).TotalSeconds) < 2);
            string model, firmware, serial;
            ies.ReadLoggerString(out model, out firmware);
            Assert.Equal("2.1", firmware);
            Assert.True(ies.ReadSerialString(out serial));
            Assert.Equal("SN14-123456", serial);
            ies.Close();
        }

        // C2: live readings calibrated by the sensors' tables; ranges and their strings.
        [Fact]
        public void ReadsCalibratedLiveValuesAndRanges()
        {
            InterfaceEasySense ies = Open("Q5p");
            string name, units;
            float min, max, value;
            int dps, id;
            bool noSensor;
            InterfaceBase.SensorClass sc;
            Assert.True(ies.GetAnalogueChannelInfo(0, out name, out units, out min, out max, out dps, out sc, out id, out noSensor));
            // Comparing object arrays checks every out value in one assert; the f suffixes matter,
            // since a boxed int or double would not equal the boxed float that min and max hold.
            Assert.Equal(new object[] { "Temperature", "C", -10f, 110f, 1, InterfaceBase.SensorClass.SC01_Temperature, 12, false },
                new object[] { name, units, min, max, dps, sc, id, noSensor });
            Assert.True(ies.GetAnalogueChannelInfo(3, out name, out units, out min, out max, out dps, out sc, out id, out noSensor));
            Assert.Equal(new object[] { "No sensor", "%", 0f, 100f, true }, new object[] { name, units, min, max, noSensor });

            // The reading happens somewhere between these two times, so the expected value is
            // bounded by the device's raw values at both ends.
            DateTime before = DateTime.Now;
            Assert.True(ies.ReadAllChannels());
            DateTime after = DateTime.Now;
            Assert.True(ies.GetAnalogueCalibratedValue(0, out value));
            // The table is linear: four steps of 16383 from -10 to 110.
            float a = -10 + m_Device.Raw(0, before) * 120f / 65532, b = -10 + m_Device.Raw(0, after) * 120f / 65532;
            // Example: a raw value of 16383 gives -10 + 16383 * 120 / 65532 = 20; the 0.1 margin
            // covers rounding.
            Assert.InRange(value, Math.Min(a, b) - 0.1f, Math.Max(a, b) + 0.1f);

            bool configurable;
            int ranges, range;
            string text;
            Assert.True(ies.SensorIsConfigurable(2, out configurable));
            Assert.True(configurable);
            Assert.True(ies.SensorGetNumRanges(2, out ranges));
            Assert.Equal(2, ranges);
            // Range 1 is chosen here, and the range string and the channel's units and limits must
            // all follow it.
            Assert.True(ies.SensorSetCurrentRange(2, 1));
            Assert.True(ies.SensorGetCurrentRange(2, out range));
            Assert.Equal(1, range);
            Assert.True(ies.SensorGetRangeString(2, 1, out text));
            Assert.Equal("+/-1000 mV", text);
            Assert.True(ies.SensorGetGeneralString(2, out text));
            Assert.Equal("Voltage range", text);
            Assert.True(ies.GetAnalogueChannelInfo(2, out name, out units, out min, out max, out dps, out sc, out id, out noSensor));
            Assert.Equal(new object[] { "mV", -1000f, 1000f }, new object[] { units, min, max });
            ies.Close();
        }

        // C3: a remote set-up is accepted as the logger's block; a fast scan ends and its data
        // comes back; a scan is aborted.
        [Fact]
        public void SetsUpRemoteAndFastLogging()
        {
            InterfaceEasySense ies = Open("Q5p");
            DateTime start = new DateTime(2026, 12, 24, 9, 30, 0);
            Assert.True(ies.SetupRemote(InterfaceBase.TriggerOnType.Time, start, InterfaceBase.TriggerComparisonType.Higher, 0, 0,
                InterfaceBase.TriggerDigitalChannelType.A, InterfaceBase.TriggerPrePositionType.N_0PC, TimeSpan.FromSeconds(1), 0x03, 100));
            // The start time appears in the first six bytes as binary-coded decimal, two decimal
            // digits per byte and the year without its century, so 30 minutes is 0x30.
            Assert.Equal(new byte[] { 0x26, 0x12, 0x24, 0x09, 0x30, 0x00, 0x10 }, m_Device.LastSetup.Take(7));
            // Of these bytes, 0x03 is the channel mask passed above and 100 the sample count.
            Assert.Equal(new byte[] { 0x20, 0x01, 0, 0, 0x03, 0, 100 }, m_Device.LastSetup.Skip(15).Take(7));

            // Counted before the scan so that, after opening the newest set with delete and
            // closing it, the stored sets can be shown to be unchanged.
            int sets = m_Device.Sets.Count;
            Assert.True(ies.SetupFastScopeScan(InterfaceBase.TriggerOnType.None, DateTime.Now, InterfaceBase.TriggerComparisonType.Higher, 0, 0,
                InterfaceBase.TriggerDigitalChannelType.A, InterfaceBase.TriggerPrePositionType.N_0PC, TimeSpan.FromMilliseconds(10), 0x01, 50,
                InterfaceBase.ScanCommsAction.Scan, new AutoResetEvent(false)));
            bool finished = false;
            // Up to 100 polls 50 ms apart, about five seconds, while 50 samples at 10 ms take half
            // a second.
            for (int i = 0; i < 100 && !finished; i++)
            {
                Assert.True(ies.FastAndScopeIsScanFinished(out finished));
                Thread.Sleep(50);
            }
            Assert.True(finished);
            int channels, samples, pre;
            bool hasPre;
            TimeSpan interval;
            LastSet.Open(ies, out channels, out samples, out hasPre, out pre, out interval);
            Assert.Equal(new object[] { 1, 50, TimeSpan.FromMilliseconds(10) }, new object[] { channels, samples, interval });
            Assert.True(ies.RetrieveDataSet_Close());
            Assert.Equal(sets, m_Device.Sets.Count);

            // Sixty samples at one second would take a minute, so this scan is still running when
            // it is aborted.
            Assert.True(ies.SetupFastScopeScan(InterfaceBase.TriggerOnType.None, DateTime.Now, InterfaceBase.TriggerComparisonType.Higher, 0, 0,
                InterfaceBase.TriggerDigitalChannelType.A, InterfaceBase.TriggerPrePositionType.N_0PC, TimeSpan.FromSeconds(1), 0x01, 60,
                InterfaceBase.ScanCommsAction.Scan, new AutoResetEvent(false)));
            Assert.True(ies.FastAndScopeAbortScan());
            ies.Close();
        }

        // C4: a stored set is chosen in DialogRetrieve, its channels in DialogChooseChannels, its
        // samples come back calibrated, and it is erased after the retrieve.
        [Fact]
        public void RetrievesAStoredSetAndErasesIt()
        {
            InterfaceEasySense ies = Open("Q5p");
            LoggerDevice.DataSet set = m_Device.Sets[0];
            int dialogs = 0;
            // A Windows Forms timer ticks on the message loop that the modal dialogs run, so it
            // can work the dialogs that RetrieveDataSet_Open shows while that call is blocked;
            // each tick handles at most one dialog and returns.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is DialogRetrieve)
                    {
                        ListView list = (ListView)form.Controls["listView1"];
                        // Row 0 is cleared first so that only set 0 is chosen.
                        list.Items[0].Selected = false;
                        list.Items[1].Selected = true;      // newest first: row 1 is set 0
                        ((CheckBox)form.Controls["checkBox1"]).Checked = true;
                        ((Button)form.Controls["button1"]).PerformClick();
                        dialogs++;
                        return;
                    }
                    if (form is DialogChooseChannels)
                    {
                        ((CheckBox)form.Controls["checkBox2"]).Checked = false;   // leave out the light sensor
                        ((Button)form.Controls["buttonOK"]).PerformClick();
                        dialogs++;
                        return;
                    }
                }
            };
            timer.Start();
            InterfaceBase.RetrieveDataType type;
            bool opened = ies.RetrieveDataSet_Open(out type);
            timer.Stop();
            Assert.True(opened);
            // One pass through each dialog: if either were never found, the count would be lower.
            Assert.Equal(2, dialogs);
            Assert.Equal(InterfaceBase.RetrieveDataType.Continuous, type);

            int channels, samples, pre;
            bool hasPre;
            TimeSpan interval;
            DateTime t0;
            string description;
            Assert.True(ies.RetrieveDataSet_GetAnalogueInfo(out channels, out samples, out hasPre, out pre, out interval, out t0, out description));
            // Two channels because one of three was left out; t0 and the description must match
            // the device's set 0.
            Assert.Equal(new object[] { 2, 300, TimeSpan.FromMilliseconds(200), set.Start, "Cooling water" },
                new object[] { channels, samples, interval, t0, description });
            string name, units;
            float min, max;
            int dps, id;
            InterfaceBase.SensorClass sc;
            Assert.True(ies.RetrieveDataSet_GetAnalogueChannelInfo(1, out name, out units, out min, out max, out dps, out sc, out id));
            // Index 1 of the retrieved set is the logger's channel 2, since the light sensor
            // between them was dropped.
            Assert.Equal(new object[] { "Voltage", 202 }, new object[] { name, id });
            float[] values = new float[2];
            for (int k = 0; k < samples; k++)
            {
                Assert.True(ies.RetrieveDataSet_GetAnalogueSamples(ref values));
                // The time of sample k, for example 200 ms times 5 gives one second after the
                // set's start.
                DateTime t = set.Start + new TimeSpan(interval.Ticks * k);
                Assert.Equal(-10 + m_Device.Raw(0, t) * 120f / 65532, values[0], 3);
                // Channel 2 is scaled over 20 units from -10: raw 0 gives -10 and raw 65535 gives
                // 10.
                Assert.Equal(-10 + m_Device.Raw(2, t) * 20f / 65535, values[1], 3);
            }
            Assert.True(ies.RetrieveDataSet_Close());
            Assert.Single(m_Device.Sets);
            // The set left is the other one, so the retrieved set was the one erased.
            Assert.Equal("Daylight", m_Device.Sets[0].Description);
            ies.Close();
        }

        // C5: light-gate edges with their times; after Timing_Stop the logger answers in step; the
        // raw pass-through.
        [Fact]
        public void ReadsTimingEdgesAndPassesRawFrames()
        {
            InterfaceEasySense ies = Open("Q5p");
            Assert.True(ies.Timing_Start());
            int edges = 0;
            DateTime end = DateTime.Now.AddSeconds(5);
            // Polls every 20 ms until four edges arrive or five seconds pass; the count check
            // after the loop then fails if the time ran out.
            while (edges < 4 && DateTime.Now < end)
            {
                bool found;
                byte data;
                double time;
                Assert.True(ies.Timing_ReadEdge(out found, out data, out time));
                if (!found)
                {
                    Thread.Sleep(20);
                    continue;
                }
                // Edges alternate, the first carrying 1, then 0, then 1, then 0.
                Assert.Equal(edges % 2 == 0 ? 1 : 0, data);
                Assert.Equal(LoggerDevice.EdgeTime(edges), time, 4);
                edges++;
            }
            Assert.Equal(4, edges);
            Assert.True(ies.Timing_Stop());
            Thread.Sleep(1000);     // edges would have come by now, had the PIC reset not stopped the timing

            byte[] frame = { (byte)'A', (byte)'A', 0, 0, 0, 0, 0, 0x82 };
            // The reply overwrites the start of the same buffer.
            Assert.True(ies.RAW_Serial(frame, 8, 5));
            // 0x21 is the firmware byte Open gave the device.
            Assert.Equal(new byte[] { (byte)'S', (byte)'V', 14, 0x21 }, frame.Take(4));
            ies.Close();
        }
    }

    /// <summary>
    /// The caller must close the set with RetrieveDataSet_Close; the start time and description are
    /// read and dropped.
    /// </summary>
    static class LastSet
    {
        /// <summary>Opens the logger's newest set and reads its analogue header.</summary>
        public static void Open(InterfaceEasySense ies, out int channels, out int samples, out bool hasPre, out int pre, out TimeSpan interval)
        {
            InterfaceBase.RetrieveDataType type;
            Assert.True(ies.RetrieveLastDataSetWithDelete_Open(out type));
            DateTime t0;
            string description;
            Assert.True(ies.RetrieveDataSet_GetAnalogueInfo(out channels, out samples, out hasPre, out pre, out interval, out t0, out description));
        }
    }

    /// <summary>
    /// Local Take and Skip on byte arrays give new arrays, which Assert.Equal compares element by
    /// element. Take throws when n exceeds the length; Skip with n past the end asks for a negative
    /// size and throws as well.
    /// </summary>
    static class ArrayParts
    {
        public static byte[] Take(this byte[] a, int n) { byte[] b = new byte[n]; Array.Copy(a, b, n); return b; }
        public static byte[] Skip(this byte[] a, int n) { byte[] b = new byte[a.Length - n]; Array.Copy(a, n, b, 0, b.Length); return b; }
    }
}
