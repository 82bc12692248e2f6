/*
 * Checks the stubbed EasySense logger against the rules the jobs rest on: piecewise calibration
 * and its inverse, per-model behaviour when a port is opened and its sensor tables are read,
 * streamed real-time readings, and fast logging through the stream. Most tests open a stub device
 * with Open, read channel info before reading values, and close the interface at the end. The stub
 * device is held in a field so that Dispose can release it after each test. Readings drift with
 * time, so expected values are bracketed by the stub's raw value sampled just before and just
 * after the read.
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
    /// The rules the jobs rest on: the calibration, the model branches of the open and of the
    /// calibration tables, and stream-mode fast logging.
    /// </summary>
    [Collection("logger")]
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// The stub logger for the current test; it is null until Open runs, which is why Dispose
        /// checks it.
        /// </summary>
        LoggerDevice m_Device;

        static RuleTests()
        {
            // The keys and texts come in pairs, so "No sensor" is the text for IG_NS_TITLE. They
            // are loaded once, before any test runs.
            MT.InitialiseMessageStringsFromProgram(new[] { "IG_NS_TITLE", "No sensor", "DLG_I_RET_S1", "Retrieve" });
            InterfaceEasySense.ReadInOverrideStrings("EasySenseOverride.txt");
        }

        InterfaceEasySense Open(string model)
        {
            m_Device = new LoggerDevice(model, 0x21);
            m_Device.Start(0);
            // The variable is process-wide and must point COM4 at the stub before NewInterface
            // opens the port. The logger collection keeps these tests from running in parallel, so
            // they cannot overwrite it for each other.
            Environment.SetEnvironmentVariable("STUB_COM4", m_Device.Address);
            InterfaceEasySense ies = (InterfaceEasySense)new InterfaceHandler("0", "", null).NewInterface();
            Assert.True(ies.Open());
            return ies;
        }

        public void Dispose()
        {
            if (m_Device != null)
                m_Device.Dispose();
        }

        [Fact]
        public void CalibratesPiecewiseAndBack()
        {
            // Calibrate and ReverseCalibValue work on the table alone, so this test needs no
            // device.
            InterfaceEasySense ies = new InterfaceEasySense("COM4:", InterfaceHandler.PortType.ComPort);
            // Five points give four steps of (100 - 0) / 4 = 25 units each. The ADC breakpoints
            // are 100, 150, 250, 450 and 850.
            InterfaceBase.SensorCalInfo sci = new InterfaceBase.SensorCalInfo
            {
                fFirst = 0, fLast = 100, nNumCalPoints = 5, nFirstADC = 100, nCalData = new[] { 50, 100, 200, 400 }
            };
            // 175 lies in the second step (150..250), a quarter of the way along, so the result is
            // 25 + 0.25 * 25 = 31.25.
            Assert.Equal(31.25f, ies.Calibrate(175, ref sci));
            // Readings below the first breakpoint clamp to fFirst, and readings above the last
            // clamp to fLast.
            Assert.Equal(0f, ies.Calibrate(20, ref sci));
            Assert.Equal(100f, ies.Calibrate(5000, ref sci));
            Assert.Equal(175, ies.ReverseCalibValue(31.25f, ref sci));
            // 150 is above fLast, so the reverse clamps to the last breakpoint, 850.
            Assert.Equal(850, ies.ReverseCalibValue(150f, ref sci));
        }

        // The Interface model stays at 9600 baud, reads four channels with AI, sends one-byte
        // sensor IDs and scales a channel without a sensor over 12 bits.
        [Fact]
        public void InterfaceModelKeepsItsOwnProtocol()
        {
            InterfaceEasySense ies = Open("Interface");
            Assert.Equal("EasySense_Interface", ies.GetCapabilities().strName);
            Assert.Equal(9600u, m_Device.BaudRate);
            string name, units;
            float min, max, value;
            int dps, id;
            bool noSensor;
            InterfaceBase.SensorClass sc;
            Assert.True(ies.GetAnalogueChannelInfo(0, out name, out units, out min, out max, out dps, out sc, out id, out noSensor));
            Assert.Equal(new object[] { 12, "Temperature" }, new object[] { id, name });
            Assert.True(ies.GetAnalogueChannelInfo(3, out name, out units, out min, out max, out dps, out sc, out id, out noSensor));
            Assert.True(noSensor);
            // 4095 is the 12-bit full scale that a channel without a sensor gets.
            Assert.Equal(4095, ies.m_aSensorCalInfo[3].nCalData[0]);
            DateTime before = DateTime.Now;
            Assert.True(ies.ReadAllChannels());
            DateTime after = DateTime.Now;
            Assert.True(ies.GetAnalogueCalibratedValue(0, out value));
            // The temperature maps raw 0..65532 onto -10..110. For example, raw 32766 gives -10 +
            // 60 = 50.
            float a = -10 + m_Device.Raw(0, before) * 120f / 65532, b = -10 + m_Device.Raw(0, after) * 120f / 65532;
            // The value must lie between the readings at the two instants, with 0.1 of slack.
            Assert.InRange(value, Math.Min(a, b) - 0.1f, Math.Max(a, b) + 0.1f);
            ies.Close();
        }

        // A table with fewer than two calibration points cannot calibrate: it is refused, and the
        // channel gets the placeholder description.
        [Fact]
        public void RefusesATableWithoutSteps()
        {
            InterfaceEasySense ies = Open("Q5p");
            // An empty step list leaves sensor 1 with fewer than two calibration points.
            m_Device.Sensors[1].Steps = new int[0];
            string name, units;
            float min, max;
            int dps, id;
            bool noSensor;
            InterfaceBase.SensorClass sc;
            Assert.False(ies.GetAnalogueChannelInfo(1, out name, out units, out min, out max, out dps, out sc, out id, out noSensor));
            Assert.Equal(new object[] { "", 0f, 100f }, new object[] { name, min, max });
            // Channel 0 still works, so the refusal affects only the channel with the bad table.
            Assert.True(ies.GetAnalogueChannelInfo(0, out name, out units, out min, out max, out dps, out sc, out id, out noSensor));
            ies.Close();
        }

        // Only the models with the extended table learn a sensor's settle time.
        [Theory]
        [InlineData("VisionCE", 20)]
        [InlineData("Q5p", 0)]
        public void ExtendedTablesCarryTheSettleTime(string model, int settle)
        {
            InterfaceEasySense ies = Open(model);
            string name, units;
            float min, max;
            int dps, id;
            bool noSensor;
            InterfaceBase.SensorClass sc;
            Assert.True(ies.GetAnalogueChannelInfo(2, out name, out units, out min, out max, out dps, out sc, out id, out noSensor));
            Assert.Equal("Voltage", name);
            // Q5p reads the table without the extended part and reports a settle time of 0.
            Assert.Equal(settle, ies.GetSettleTime(2));
            ies.Close();
        }

        // Streamed real-time readings: the newest streamed sample is the reading.
        [Fact]
        public void StreamedReadingsAreTheNewestSample()
        {
            InterfaceEasySense ies = Open("Q5p");
            string name, units;
            float min, max, value;
            int dps, id;
            bool noSensor;
            InterfaceBase.SensorClass sc;
            Assert.True(ies.GetAnalogueChannelInfo(0, out name, out units, out min, out max, out dps, out sc, out id, out noSensor));
            using (InterfaceEasySenseHidStream stream = new InterfaceEasySenseHidStream(ies))
            {
                // The stream sends a sample every 50 ms. The 300 ms sleep lets several arrive
                // before the read.
                stream.SetupHidLogStream(TimeSpan.FromMilliseconds(50));
                Thread.Sleep(300);
                // The newest streamed sample can be older than the read call, so the lower bound
                // goes back 120 ms, more than two stream intervals.
                DateTime before = DateTime.Now.AddMilliseconds(-120);
                Assert.True(ies.HidReadAllChannels(stream));
                DateTime after = DateTime.Now;
                Assert.True(ies.GetAnalogueCalibratedValue(0, out value));
                float a = -10 + m_Device.Raw(0, before) * 120f / 65532, b = -10 + m_Device.Raw(0, after) * 120f / 65532;
                Assert.InRange(value, Math.Min(a, b) - 0.1f, Math.Max(a, b) + 0.1f);
                stream.StopStream();
            }
            // Once the stream is stopped and disposed, ordinary polled reads work again.
            Assert.True(ies.ReadAllChannels());
            ies.Close();
        }

        // A logger with the stream command logs fast through the stream: the samples come back
        // calibrated and nothing is stored in the logger.
        [Fact]
        public void StreamModelsLogFastThroughTheStream()
        {
            InterfaceEasySense ies = Open("VisionCE");
            Assert.True(ies.SupportsStreamMode());
            // This count is compared at the end to show that the logger stored no data set.
            int sets = m_Device.Sets.Count;
            AutoResetEvent done = new AutoResetEvent(false);
            DateTime before = DateTime.Now;
            // There is no trigger, a 20 ms interval, and 25 samples. The mask 0x05 selects
            // channels 0 and 2, which is why two channels come back.
            Assert.True(ies.SetupFastScopeScan(InterfaceBase.TriggerOnType.None, DateTime.Now, InterfaceBase.TriggerComparisonType.Higher, 0, 0,
                InterfaceBase.TriggerDigitalChannelType.A, InterfaceBase.TriggerPrePositionType.N_0PC, TimeSpan.FromMilliseconds(20), 0x05, 25,
                InterfaceBase.ScanCommsAction.Scan, done));
            // The event is signalled when the scan ends. The 5 s wait bounds the test if it never
            // does.
            Assert.True(done.WaitOne(5000));
            DateTime after = DateTime.Now;
            bool finished;
            Assert.True(ies.FastAndScopeIsScanFinished(out finished));
            Assert.True(finished);
            int channels, samples, pre;
            bool hasPre;
            TimeSpan interval;
            LastSet.Open(ies, out channels, out samples, out hasPre, out pre, out interval);
            Assert.Equal(new object[] { 2, 25, false }, new object[] { channels, samples, hasPre });
            string name, units;
            float min, max;
            int dps, id;
            InterfaceBase.SensorClass sc;
            // Index 1 of the set is channel 2 of the logger, the Voltage sensor.
            Assert.True(ies.RetrieveDataSet_GetAnalogueChannelInfo(1, out name, out units, out min, out max, out dps, out sc, out id));
            Assert.Equal("Voltage", name);
            float[] values = new float[2];
            float lowest = float.MaxValue, highest = float.MinValue;
            for (int k = 0; k < samples; k++)
            {
                Assert.True(ies.RetrieveDataSet_GetAnalogueSamples(ref values));
                Assert.InRange(values[0], -10f, 110f);
                Assert.InRange(values[1], -10f, 10f);
                lowest = Math.Min(lowest, values[0]);
                highest = Math.Max(highest, values[0]);
            }
            // A spread between the lowest and highest values shows the samples were taken over
            // time, not copied from one reading.
            Assert.True(highest > lowest);
            // After the 25th sample the set is exhausted, and any further read fails.
            Assert.False(ies.RetrieveDataSet_GetAnalogueSamples(ref values));
            Assert.True(ies.RetrieveDataSet_Close());
            Assert.Equal(sets, m_Device.Sets.Count);
            ies.Close();
        }

        // The scope's Auto trigger on a stream logger: a level the temperature (-10..110 C) never
        // reaches, so after its timeout the trigger is forced and the scan aborted, as the scope
        // mode does; the sweep is the readings taken, with the trigger point at the timeout.
        [Fact]
        public void AutoTimeoutGivesTheSweepOfTheReadingsTaken()
        {
            InterfaceEasySense ies = Open("E3L");
            Assert.True(ies.SupportsStreamMode());
            // The trigger waits for channel 0 to reach 200, which the temperature never does. The
            // mask 0x01 selects one channel, and the interval is 1000 ticks, or 0.1 ms.
            Assert.True(ies.SetupFastScopeScan(InterfaceBase.TriggerOnType.TriggerOnChannel, DateTime.Now, InterfaceBase.TriggerComparisonType.GreaterOrEquals, 0, 200,
                InterfaceBase.TriggerDigitalChannelType.A, InterfaceBase.TriggerPrePositionType.N_0PC, TimeSpan.FromTicks(1000), 0x01, 256,
                InterfaceBase.ScanCommsAction.OnlyBreakTheFirst, new AutoResetEvent(false)));
            // The sleep gives the armed scan time before the Auto timeout is forced.
            Thread.Sleep(1000);
            ies.ScopeDoAutoScan();
            Assert.True(ies.FastAndScopeAbortScan());
            int channels, samples, pre;
            bool hasPre;
            TimeSpan interval;
            LastSet.Open(ies, out channels, out samples, out hasPre, out pre, out interval);
            // The timeout can fall during one more reading, so the count may be 256 or 257.
            Assert.InRange(samples, 256, 257);
            // All 256 requested readings come before the trigger point, which is set at the
            // timeout.
            Assert.Equal(256, pre);
            float[] values = new float[1];
            Assert.True(ies.RetrieveDataSet_GetAnalogueSamples(ref values));
            Assert.InRange(values[0], -10f, 110f);
            Assert.True(ies.RetrieveDataSet_Close());
            ies.Close();
        }
    }
}
