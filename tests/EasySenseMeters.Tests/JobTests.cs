using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EasySense_Software;
using EasySenseStart.Tests;
using Xunit;

namespace EasySenseMeters.Tests
{
    /// <summary>The meters, timing and counting modes from the home screen, with the logger stand-in.</summary>
    [Collection("EasySense")]
    public class JobTests
    {
        // E6: meters read the logger's sensors every 0.5 s into the transfer buffer; Transfer to
        // Graph shows those readings as a graph of the same length.
        [Fact]
        public void MetersReadingsAreTransferredToAGraph()
        {
            MainFrame mf = EasySense.Home();
            EasySense.Call(mf, "ChangeToMeters");
            EasySense.Pump(() => false, 2600);
            Assert.IsType<Mode_Meters>(EasySense.Mode(mf));
            Assert.Equal(3, DS.alMetersChannelInfo.Count);
            ChannelInfo meters = (ChannelInfo)DS.alMetersChannelInfo[0];
            Assert.InRange(meters.nDataSize, 4, 8);
            Assert.All(meters.fData.Take(meters.nDataSize), f => Assert.InRange(f, -10f, 110f));

            mf.menuTransferToGraph_Click(null, System.EventArgs.Empty);
            Assert.IsType<Mode_GraphJustDisplay>(EasySense.Mode(mf));
            ChannelInfo graph = (ChannelInfo)DS.alChannelInfo[0];
            Assert.Equal(meters.nDataSize, graph.nDataSize);
            Assert.Equal(System.TimeSpan.FromMilliseconds(500), DS.atsTimeStamps[1] - DS.atsTimeStamps[0]);
        }

        // E7: the timing wizard's first measurement (time at gate A) fills a row per pass of
        // the stand-in's pendulum: blocked 0.04 s, then 0.044 s. Settings > Change Units to ms
        // gives 40 and 44, and the table's header and the readout above it say ms.
        [Fact]
        public void TimingFillsARowPerPass()
        {
            MainFrame mf = EasySense.Home();
            EasySense.Answer(DialogResult.OK);
            EasySense.Call(mf, "ChangeToTiming");
            Assert.IsType<Mode_Timing>(EasySense.Mode(mf));
            mf.m_tsbStart.PerformClick();
            EasySense.Pump(() => false, 1500);
            mf.m_tsbStop.PerformClick();
            EasySense.Pump(() => !DS.bRunning, 3000);
            ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[0];
            Assert.True(ci.nDataSize >= 2, ci.nDataSize.ToString());
            Assert.Equal(0.04f, ci.fData[0], 3);
            Assert.Equal(0.044f, ci.fData[1], 3);

            int nMs = System.Array.IndexOf(DS.strTimeUnit, "ms");
            EasySense.Answer(DialogResult.OK, f => ((ComboBox[])EasySense.Field(f, "m_acb"))[0].SelectedIndex = nMs);
            EasySense.CallMode(mf, "menuChangeUnits_Click", null, System.EventArgs.Empty);
            ci = (ChannelInfo)DS.alChannelInfo[0];
            Assert.Equal(44f, ci.fData[1], 1);
            ListView table = (ListView)EasySense.Field(EasySense.Mode(mf), "m_dlv");
            Assert.EndsWith("(ms)", table.Columns[1].Text);
            object readout = ((System.Collections.ArrayList)EasySense.Field(EasySense.Field(EasySense.Mode(mf), "m_topDisplay"), "m_alSections"))[0];
            Assert.Equal("ms", EasySense.Field(readout, "m_strUnits"));

            // With the store full (2000 edges), Start again stops at the next edge with a message.
            object mode = EasySense.Mode(mf);
            mode.GetType().GetField("m_nNumRawEdges", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mode, 2000);
            System.Collections.Generic.List<string> seen = EasySense.Answer(DialogResult.OK);
            mf.m_tsbStart.PerformClick();
            EasySense.Pump(() => seen.Count == 1 && !DS.bRunning, 3000);
            Assert.Single(seen);
            Assert.False(DS.bRunning);
        }

        // E8: the pictogram mode shows the logger's three sensors live; Store keeps their
        // readings as a snapshot beside the live column. A picture of one's own, chosen in
        // Pictogram options for the first sensor, shows on its stored snapshots after a sort.
        // Home then shows its own menu only.
        [Fact]
        public void PictogramStoresASnapshot()
        {
            MainFrame mf = EasySense.Home();
            PictogramObjects.LocalImagesDirectory = TestSupport.Run.NewFolder();   // LocalPictogramDirectory, found at start
            string strOwn = System.IO.Path.Combine(PictogramObjects.LocalImagesDirectory, "Own.png");
            using (System.Drawing.Bitmap own = new System.Drawing.Bitmap(8, 8))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(own)) g.Clear(System.Drawing.Color.Red);
                own.Save(strOwn, System.Drawing.Imaging.ImageFormat.Png);
            }
            EasySense.Call(mf, "ChangeToPictogram");
            EasySense.Pump(() => false, 1500);
            object mode = EasySense.Mode(mf);
            Assert.IsType<Mode_Pictogram>(mode);
            Assert.Equal(3, (int)EasySense.Field(mode, "_SelectedChannels"));
            mf.m_tsbStore.PerformClick();
            EasySense.Pump(() => false, 1000);
            Assert.Equal(1, (int)EasySense.Field(mode, "_SamplesTaken"));
            mf.m_tsbStore.PerformClick();
            EasySense.Pump(() => false, 1000);
            mf.m_tsbStop.PerformClick();

            EasySense.Answer(DialogResult.OK);
            EasySense.CallMode(mf, "menuSortData_Click", null, System.EventArgs.Empty);
            string[] astrFiles;
            PictogramObjects.GetFileListing(out astrFiles);
            EasySense.Answer(DialogResult.OK, f =>
            {
                ((int[])EasySense.Field(f, "_NewImageIndex"))[0] = System.Array.IndexOf(astrFiles, strOwn);
                f.GetType().GetField("_SensorsChanged", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(f, true);
            });
            EasySense.CallMode(mf, "menuGraphOptions_Click", null, System.EventArgs.Empty);
            ViewPictogram view = (ViewPictogram)EasySense.Field(mode, "_Pictogram");
            foreach (string strName in new[] { "0", "3" })   // the first sensor's two snapshots
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), ((System.Drawing.Bitmap)view.GetPictogramByName(int.Parse(strName)).ChannelImage).GetPixel(4, 4).ToArgb());

            EasySense.Home();
            Assert.Single(mf.Controls.OfType<MenuStrip>());      // the pictogram's menu has gone with it
        }

        // E9: with push switches on inputs A and B, counting takes the stand-in's presses
        // (A, A, B, ...) as edges of both inputs.
        [Fact]
        public void CountingTakesThePresses()
        {
            MainFrame mf = EasySense.Home();
            EasySense.Logger.PlugSwitches();
            EasySense.Call(mf, "ChangeToCounting");
            EasySense.Pump(() => false, 2000);
            object mode = EasySense.Mode(mf);
            Assert.IsType<Mode_Pictogram>(mode);
            Assert.Equal(2, (int)EasySense.Field(mode, "_SelectedChannels"));
            int nEdges = (int)EasySense.Field(mode, "_NumRawEdges");
            Assert.True(nEdges >= 4, nEdges.ToString());
            byte[] data = (byte[])EasySense.Field(mode, "_RawEdgeData");
            Assert.Contains((byte)2, data.Take(nEdges));
            mf.m_tsbStop.PerformClick();

            // The edge that fills the store (2000) stops counting with a message, and so does
            // each Start after it.
            mode.GetType().GetField("_NumRawEdges", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mode, 1999);
            for (int i = 0; i < 2; i++)
            {
                System.Collections.Generic.List<string> seen = EasySense.Answer(DialogResult.OK);
                mf.m_tsbStart.PerformClick();
                EasySense.Pump(() => seen.Count == 1 && !DS.bRunning, 3000);
                Assert.Single(seen);
                Assert.False(DS.bRunning);
            }
        }

        // E9: counting with its one switch on input B is saved, and the file opens again as
        // counting with that channel.
        [Fact]
        public void CountingOnInputBIsSavedAndOpened()
        {
            MainFrame mf = EasySense.Home();
            EasySense.Logger.PlugSwitches();
            Stubs.Devices.LoggerDevice.Sensor a = EasySense.Logger.Sensors[0];
            EasySense.Logger.Sensors[0] = new Stubs.Devices.LoggerDevice.Sensor { Id = 0, Name = "", Units = "" };
            try
            {
                EasySense.Call(mf, "ChangeToCounting");
                EasySense.Pump(() => false, 2000);
                mf.m_tsbStop.PerformClick();
                Assert.Equal(1, (int)EasySense.Field(EasySense.Mode(mf), "_SelectedChannels"));
                string strFile = System.IO.Path.Combine(TestSupport.Run.NewFolder(), "b.ssl");
                EasySense.Answer(DialogResult.OK, f => EasySense.ChooseFile(f, strFile));
                mf.menuSaveAs_Click(null, System.EventArgs.Empty);

                EasySense.Home();
                Assert.True((bool)EasySense.Call(mf, "GeneralOpen", strFile));
                Assert.Equal(DS.ProgramModeType.Counting, DS.nProgMode);
                Assert.Equal(1, DS.NumChannels);
            }
            finally
            {
                EasySense.Logger.Sensors[0] = a;
            }
        }
    }
}
