using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalroVan;
using EasySense_Software;
using EasySenseStart.Tests;
using Xunit;

namespace EasySenseGraphEdit.Tests
{
    /// <summary>E14 of EasySense (002): the edit and display tools on an opened graph, from its menus and toolbar.</summary>
    public class EasySenseGraphEditTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>Clicks the mode's menu item of that slot.</summary>
        static void Menu(MainFrame mf, ModeBase.Menu nItem)
        {
            ToolStripMenuItem[] items = (ToolStripMenuItem[])EasySense.Field(EasySense.Mode(mf), "m_amenuItems");
            Assert.NotNull(items[(int)nItem]);
            items[(int)nItem].PerformClick();
        }

        /// <summary>Opens a .sid of readings t = 0..6 s: Temp = 2t and, with two channels, Light = 10 + t.</summary>
        static MainFrame OpenLine(bool bTwoChannels = false)
        {
            MainFrame mf = EasySense.Home();
            string[] sid = EasySense.Sid.Take(10).Select(l => l.Replace("%%datasize,3,2", "%%datasize,7," + (bTwoChannels ? 3 : 2))
                                                            .Replace("%%maxmin,1,2,0", "%%maxmin,1,6,0").Replace("%%maxmin,2,30,20", "%%maxmin,2,12,0")).ToArray();
            if (bTwoChannels)
                sid = sid.Take(8).Concat(new[] { "%%fieldname,3,Light", "%%fieldunits,3,lux", "%%maxmin,3,20,10" }).Concat(sid.Skip(8)).ToArray();
            sid = sid.Concat(Enumerable.Range(0, 7).Select(t => t + "," + 2 * t + (bTwoChannels ? "," + (10 + t) : ""))).ToArray();
            Assert.True((bool)EasySense.Call(mf, "GeneralOpen", EasySense.Write("line.sid", sid)));
            return mf;
        }

        // Edit > Selection wizard: readings 3 to 6 with "use selection" ticked leave the graph
        // those four (Temp = 4..10) and Edit > Use previous selection brings back all seven;
        // readings 2 to 3 chosen in the wizard are kept by Edit > Use selection, which is there
        // before any selection has been used (Use previous selection is not).
        [Fact]
        public void SelectionWizardAndUseSelectionKeepTheRange()
        {
            MainFrame mf = OpenLine();
            ToolStripMenuItem[] items = (ToolStripMenuItem[])EasySense.Field(EasySense.Mode(mf), "m_amenuItems");
            System.Collections.Generic.List<string> seen = EasySense.Answer(DialogResult.OK, f =>
            {
                Control<NumericUpDown>(f, "m_nudStart").Value = 3;
                Control<NumericUpDown>(f, "m_nudEnd").Value = 6;
                Control<CheckBox>(f, "m_cbUse").Checked = true;
            });
            Menu(mf, ModeBase.Menu.ESelWizard);
            Assert.StartsWith("DialogSelection", seen.Single());
            Assert.Equal(new[] { "Temp C: 4 6 8 10" }, EasySense.Channels());
            Assert.True(items[(int)ModeBase.Menu.EPreviousSel].Enabled);
            Menu(mf, ModeBase.Menu.EPreviousSel);
            Assert.Equal(new[] { "Temp C: 0 2 4 6 8 10 12" }, EasySense.Channels());

            Assert.False(items[(int)ModeBase.Menu.EPreviousSel].Enabled);
            Assert.True(items[(int)ModeBase.Menu.EUseSel].Enabled);
            EasySense.Answer(DialogResult.OK, f =>
            {
                Control<NumericUpDown>(f, "m_nudStart").Value = 2;
                Control<NumericUpDown>(f, "m_nudEnd").Value = 3;
            });
            Menu(mf, ModeBase.Menu.ESelWizard);
            Assert.Equal(new[] { "Temp C: 0 2 4 6 8 10 12" }, EasySense.Channels());
            Menu(mf, ModeBase.Menu.EUseSel);
            Assert.Equal(new[] { "Temp C: 2 4" }, EasySense.Channels());
        }

        // Edit > Delete (toolbar Delete) on readings 2 and 3 chosen with the wizard, answered
        // Yes: the two are gone from the timestamped data and the others keep their times.
        [Fact]
        public void DeleteRemovesTheSelectedReadings()
        {
            MainFrame mf = OpenLine();
            EasySense.Answer(DialogResult.OK, f =>
            {
                Control<NumericUpDown>(f, "m_nudStart").Value = 2;
                Control<NumericUpDown>(f, "m_nudEnd").Value = 3;
            });
            Menu(mf, ModeBase.Menu.ESelWizard);
            System.Collections.Generic.List<string> seen = EasySense.Answer(DialogResult.Yes);
            mf.m_tsbDelete.PerformClick();
            Assert.Single(seen);
            Assert.Equal(new[] { "Temp C: 0 6 8 10 12" }, EasySense.Channels());
            Assert.Equal(new[] { 0.0, 3, 4, 5, 6 }, DS.atsTimeStamps.Take(5).Select(ts => ts.TotalSeconds));
        }

        // Edit > Erase data set during Analysis > Area: the first of two sets chosen and confirmed
        // leaves the second, and the readout above it names it.
        [Fact]
        public void EraseDataSetRemovesTheChosenSet()
        {
            MainFrame mf = OpenLine(true);
            Menu(mf, ModeBase.Menu.AArea);
            System.Collections.Generic.List<string> seen2 = null;
            System.Collections.Generic.List<string> seen = EasySense.Answer(DialogResult.OK, f =>
            {
                Control<ComboBox>(f, "m_cb").SelectedIndex = 0;
                seen2 = EasySense.Answer(DialogResult.Yes);
            });
            Menu(mf, ModeBase.Menu.EEraseDataSet);
            Assert.StartsWith("DialogEraseSet", seen.Single());
            Assert.Single(seen2);
            Assert.Equal(new[] { "Light lux: 10 11 12 13 14 15 16" }, EasySense.Channels());
            Control topDisplay = (Control)EasySense.Field(EasySense.Mode(mf), "m_topDisplay");
            Assert.Equal(new[] { "1) Light (lux)" }, topDisplay.Controls.Cast<Control>().Select(c => c.Text));
        }

        // Settings > Overlay (toolbar Overlay): a second EasyLog run adds its own channels beside
        // the first run's, which keep their readings, and stops by itself when it has as many
        // readings as the first.
        [Fact]
        public void OverlayAddsTheSecondRunBesideTheFirst()
        {
            MainFrame mf = EasySense.Home();
            EasySense.Answer(DialogResult.OK);
            EasySense.Call(mf, "ChangeToEasyLog");
            Log(mf, 2000);
            string[] first = EasySense.Channels();
            int nFirst = ((ChannelInfo)DS.alChannelInfo[0]).nDataSize;
            mf.m_tsbOverlay.PerformClick();
            mf.m_tsbStart.PerformClick();
            EasySense.Pump(() => !DS.bRunning, 3000 + 1000 * nFirst);
            string[] both = EasySense.Channels();
            Assert.False(DS.bRunning);
            Assert.Equal(2 * first.Length, both.Length);
            Assert.Equal(first, both.Take(first.Length));
            Assert.Equal(nFirst, ((ChannelInfo)DS.alChannelInfo[first.Length]).nDataSize);
        }

        // Display > Number of graphs, Grid, X axis and Y axis: each opens the display options at
        // its page; two graphs, no grid, readings on the x axis and Temp shown from 0 to 50 are
        // kept by the graph.
        [Fact]
        public void DisplayOptionsAreKept()
        {
            MainFrame mf = OpenLine();
            object graphical = EasySense.Field(EasySense.Mode(mf), "m_graphical");
            EasySense.Answer(DialogResult.OK, f => Control<NumericUpDown>(f, "m_nudGraphs").Value = 2);
            Menu(mf, ModeBase.Menu.DNumberOfGraphs);
            Assert.Equal(2, ((ViewGraphical)graphical).NumGraphs);

            EasySense.Answer(DialogResult.OK, f => ((RadioButton[])EasySense.Field(f, "m_arbGrid"))[(int)DS.GraphGridType.None].Checked = true);
            Menu(mf, ModeBase.Menu.DGridOptions);
            Assert.Equal(DS.GraphGridType.None, DS.nGraphGrid);

            EasySense.Answer(DialogResult.OK, f => ((RadioButton[])EasySense.Field(f, "m_arbAxis"))[1].Checked = true);
            Menu(mf, ModeBase.Menu.DXAxisOptions);
            Assert.Equal(DS.GraphAxisType.Reading, DS.nGraphAxis);

            EasySense.Answer(DialogResult.OK, f =>
            {
                DataGridView dgv = Control<DataGridView>(f, "m_dgvChannels");
                dgv.CurrentCell = dgv.Rows[0].Cells[2];
                dgv.BeginEdit(true);
                dgv.EditingControl.Text = 50f.ToString();
                dgv.EndEdit();
            });
            Menu(mf, ModeBase.Menu.DYAxisOptions);
            ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[0];
            Assert.Equal(50f, ci.fMax);
            Assert.Equal(0f, ci.fMin);

            string strFile = System.IO.Path.Combine(TestSupport.Run.NewFolder(), "options.ssl");
            Type sft = typeof(MainFrame).GetNestedType("SaveFileType", BindingFlags.NonPublic);
            typeof(Mode_GraphBase).GetField("m_bSaveSetupData", Any).SetValue(EasySense.Mode(mf), true);   // as File > Save
            EasySense.Call(mf, "SaveCommon", "data", strFile, Enum.Parse(sft, "DataFile"));
            mf = EasySense.Home();
            Assert.True((bool)EasySense.Call(mf, "GeneralOpen", strFile));
            Assert.Equal(2, ((ViewGraphical)EasySense.Field(EasySense.Mode(mf), "m_graphical")).NumGraphs);
            Assert.Equal(DS.GraphGridType.None, DS.nGraphGrid);
            Assert.Equal(DS.GraphAxisType.Reading, DS.nGraphAxis);
            Assert.Equal(50f, ((ChannelInfo)DS.alChannelInfo[0]).fMax);
        }

        // Display > Show table on a logged EasyLog graph: the first click opens the table beside
        // the graph with a column per sensor and a row per reading (Mono leaves the list of a
        // collapsed table 1 pixel wide, which counted as shown); the second closes it. A click on the
        // graph selects a reading, with the table hidden (Mono's list threw when scrolled) and shown.
        [Fact]
        public void ShowTableShowsTheRows()
        {
            MainFrame mf = EasySense.Home();
            EasySense.Answer(DialogResult.OK);
            EasySense.Call(mf, "ChangeToEasyLog");
            Log(mf, 1500);
            Splitter splitter = (Splitter)EasySense.Field(EasySense.Mode(mf), "m_splitter");
            ListView table = (ListView)EasySense.Field(EasySense.Mode(mf), "m_dlv");
            Assert.InRange(table.Width, 0, 1);
            ClickGraph(mf);
            Menu(mf, ModeBase.Menu.DShowTable);
            EasySense.Pump(() => false, 300);
            Assert.True(splitter.SplitPosition > 0 && table.Width > 0);
            Assert.Equal(((ChannelInfo)DS.alChannelInfo[0]).nDataSize, table.Items.Count);
            ClickGraph(mf);
            Assert.Equal(EasySense.Channels().Select(c => c.Substring(0, c.IndexOf(':'))),
                         table.Columns.Cast<ColumnHeader>().Skip(1).Take(DS.NumChannels).Select(c => c.Text.Replace("(", "").Replace(")", "")));
            Menu(mf, ModeBase.Menu.DShowTable);
            Assert.InRange(table.Width, 0, 1);
        }

        static void Log(MainFrame mf, int ms)
        {
            mf.m_tsbStart.PerformClick();
            EasySense.Pump(() => false, ms);
            mf.m_tsbStop.PerformClick();
            EasySense.Pump(() => !DS.bRunning, 3000);
        }

        /// <summary>A left click in the middle of the first graph's plot: it selects the reading there.</summary>
        static void ClickGraph(MainFrame mf)
        {
            Control graph = EasySense.Descendants(mf).First(c => c is ViewSubGraph);
            System.Drawing.Rectangle plot = (System.Drawing.Rectangle)EasySense.Field(graph, "m_rectGraphArea");
            typeof(Control).GetMethod("OnMouseDown", Any).Invoke(graph, new object[] { new MouseEventArgs(MouseButtons.Left, 1, plot.X + plot.Width / 2, plot.Y + plot.Height / 2, 0) });
            typeof(Control).GetMethod("OnMouseUp", Any).Invoke(graph, new object[] { new MouseEventArgs(MouseButtons.Left, 1, plot.X + plot.Width / 2, plot.Y + plot.Height / 2, 0) });
            Assert.Contains(true, DS.abSelections);
        }

        static T Control<T>(Form f, string strField) where T : Control
        {
            return (T)EasySense.Field(f, strField);
        }
    }
}
