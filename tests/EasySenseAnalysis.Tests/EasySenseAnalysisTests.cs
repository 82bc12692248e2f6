using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EasySense_Software;
using EasySenseStart.Tests;
using JalreNex;
using Xunit;

namespace EasySenseAnalysis.Tests
{
    /// <summary>
    /// E14 analysis tools of EasySense (002) on an opened .sid graph, from the program's menus,
    /// toolbar and graph context menu, with the mouse on the graph as a user moves it: values,
    /// interval, difference, smoothing, best fit and prediction.
    /// </summary>
    public class EasySenseAnalysisTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>Opens a one-channel .sid of Temp read each second (t = 0, 1, ...).</summary>
        static MainFrame Open(params float[] afTemp)
        {
            MainFrame mf = EasySense.Home();
            string[] sid =
            {
                "%%identifier,SID", "%%datasize," + afTemp.Length + ",2",
                "%%fieldname,1,Time", "%%fieldunits,1,Seconds", "%%maxmin,1," + (afTemp.Length - 1) + ",0",
                "%%fieldname,2,Temp", "%%fieldunits,2,C", "%%maxmin,2," + afTemp.Max() + ",-4",
                "%%starttime,101500", "%%startdate,240115",
            };
            sid = sid.Concat(afTemp.Select((f, t) => t + "," + f.ToString(System.Globalization.CultureInfo.InvariantCulture))).ToArray();
            Assert.True((bool)EasySense.Call(mf, "GeneralOpen", EasySense.Write("e14.sid", sid)));
            EasySense.Pump(() => false, 300);
            return mf;
        }

        static MainFrame OpenLine()
        {
            return Open(Enumerable.Range(0, 11).Select(t => 2f * t).ToArray());     // y = 2t
        }

        static ToolStripMenuItem MenuItem(MainFrame mf, ModeBase.Menu item)
        {
            return ((ToolStripMenuItem[])EasySense.Field(EasySense.Mode(mf), "m_amenuItems"))[(int)item];
        }

        /// <summary>The (first) graph of the mode's graph view.</summary>
        static Control Graph(MainFrame mf)
        {
            return ((Control)EasySense.Field(EasySense.Mode(mf), "m_graphical")).Controls[0];
        }

        /// <summary>The pixel of the graph at t seconds and value v of channel 0.</summary>
        static System.Drawing.Point At(Control graph, float t, float v)
        {
            System.Drawing.Rectangle r = (System.Drawing.Rectangle)EasySense.Field(graph, "m_rectGraphArea");
            long l = ((TimeSpan)EasySense.Field(graph, "m_tsZoomXLeft")).Ticks, h = ((TimeSpan)EasySense.Field(graph, "m_tsZoomXRight")).Ticks;
            float fMin = ((float[])EasySense.Field(graph, "m_fMinY"))[0], fMax = ((float[])EasySense.Field(graph, "m_fMaxY"))[0];
            return new System.Drawing.Point((int)Math.Round(r.Left + (t * 1e7 - l) * r.Width / (h - l)),
                                            (int)Math.Round(r.Bottom - (v - fMin) * r.Height / (fMax - fMin)));
        }

        /// <summary>The mouse as Windows Forms reports it to the graph (down, move or up).</summary>
        static void Mouse(Control graph, string strWhat, System.Drawing.Point pt, MouseButtons button = MouseButtons.Left)
        {
            typeof(Control).GetMethod("OnMouse" + strWhat, Any).Invoke(graph, new object[] { new MouseEventArgs(button, 1, pt.X, pt.Y, 0) });
            EasySense.Pump(() => false, 50);
        }

        /// <summary>Paints the graph as a repaint of its window does (an exception comes out here).</summary>
        static void Paint(Control graph)
        {
            using (System.Drawing.Graphics g = graph.CreateGraphics())
                typeof(Control).GetMethod("OnPaint", Any).Invoke(graph, new object[] { new PaintEventArgs(g, graph.ClientRectangle) });
        }

        static void Click(Control graph, System.Drawing.Point pt)
        {
            Mouse(graph, "Down", pt);
            Mouse(graph, "Up", pt);
        }

        /// <summary>The value a readout above the graph shows for a channel.</summary>
        static float TopDisplay(MainFrame mf, int nChannel)
        {
            ArrayList al = (ArrayList)EasySense.Field(EasySense.Field(EasySense.Mode(mf), "m_topDisplay"), "m_alSections");
            return (float)EasySense.Field(al[nChannel], "m_fData");
        }

        static string Time(int nSeconds)
        {
            return DS.TimeString(new TimeSpan(0, 0, nSeconds));
        }

        static T Find<T>(Control c, Func<T, bool> which) where T : Control
        {
            foreach (Control child in c.Controls)
            {
                if (child is T && which((T)child))
                    return (T)child;
                T found = Find(child, which);
                if (found != null)
                    return found;
            }
            return null;
        }

        // Values (toolbar): the pointer over t = 5 s of y = 2t shows 10 above the graph and the
        // time in the status box.
        [Fact]
        public void ValuesShowTheReadingUnderThePointer()
        {
            MainFrame mf = OpenLine();
            Control graph = Graph(mf);
            mf.m_tsbValues.PerformClick();
            Assert.Equal(DS.AnalysisModeType.Values, DS.nAnalysisMode);
            Assert.True(mf.m_tsbValues.Checked);
            Mouse(graph, "Move", At(graph, 5, 10));
            Assert.Equal(10f, TopDisplay(mf, 0));
            Assert.Equal(string.Format(MT.LU("VALUE_S1"), Time(5), ""), mf.m_tstbStatus.Text);
            Assert.True(mf.m_tstbStatus.Visible && mf.m_tsStatus.Top >= mf.m_tsMain.Bottom, "the status box in its own row");
            mf.m_tsbValues.PerformClick();
            Assert.Equal(DS.AnalysisModeType.None, DS.nAnalysisMode);
        }

        // Interval (Analysis menu): pressing at t = 2 s and dragging to t = 7 s gives an interval
        // of 5 s.
        [Fact]
        public void IntervalBetweenTwoPointsDraggedOnTheGraph()
        {
            MainFrame mf = OpenLine();
            Control graph = Graph(mf);
            MenuItem(mf, ModeBase.Menu.AInterval).PerformClick();
            Assert.Equal(DS.AnalysisModeType.Interval, DS.nAnalysisMode);
            Mouse(graph, "Down", At(graph, 2, 4));
            EasySense.Pump(() => false, 300);             // held: the drag starts
            Mouse(graph, "Move", At(graph, 7, 14));
            Mouse(graph, "Up", At(graph, 7, 14));
            Assert.Equal(string.Format(MT.LU("INTVL_S1"), Time(2), Time(7), DS.TimeStringRelative(new TimeSpan(0, 0, 5))), mf.m_tstbStatus.Text);
            MenuItem(mf, ModeBase.Menu.AInterval).PerformClick();
        }

        // Difference (toolbar, nothing selected): the graph waits for the first point (and can be
        // repainted meanwhile), the first click picks the reference point (t = 2 s, 4), the second
        // (t = 7 s, 14) shows 14 - 4 = 10.
        [Fact]
        public void DifferenceBetweenTwoClickedPoints()
        {
            MainFrame mf = OpenLine();
            Control graph = Graph(mf);
            mf.m_tsbDifference.PerformClick();
            Assert.Equal(MT.LU("DIF_S5"), mf.m_tstbStatus.Text);
            Paint(graph);
            Click(graph, At(graph, 2, 4));
            Assert.Equal(2, DS.nDifferenceIndex);
            Click(graph, At(graph, 7, 14));
            Assert.Equal(10f, TopDisplay(mf, 0));
            mf.m_tsbDifference.PerformClick();
            Assert.Equal(DS.AnalysisModeType.None, DS.nAnalysisMode);
        }

        // Smoothing (Tools menu): one level is one 5-point average, so a single spike of 10 at
        // t = 5 s becomes 2 at t = 3..7 s; back to none restores the readings.
        [Fact]
        public void SmoothingAveragesOverFivePointsAndComesOff()
        {
            MainFrame mf = Open(0, 0, 0, 0, 0, 10, 0, 0, 0, 0, 0);
            float[] af = null, afAfter = null;
            EasySense.AnswerDialog<DialogSmooth>(f =>
            {
                TrackBar tb = Find<TrackBar>(f, c => true);
                tb.Value = 1;
                ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[0];
                af = ci.fData.Take(ci.nDataSize).ToArray();
                tb.Value = 0;
                afAfter = ci.fData.Take(ci.nDataSize).ToArray();
                f.DialogResult = DialogResult.OK;
            });
            MenuItem(mf, ModeBase.Menu.TSmoothing).PerformClick();
            Assert.Equal(new float[] { 0, 0, 0, 2, 2, 2, 2, 2, 0, 0, 0 }, af);
            Assert.Equal(new float[] { 0, 0, 0, 0, 0, 10, 0, 0, 0, 0, 0 }, afAfter);
            Assert.Equal(0, ((ChannelInfo)DS.alChannelInfo[0]).nSmooth);
        }

        // Best fit (Tools menu): page 2's Y list can be seen; worked out, the line through y = 2t
        // has slope 2, intercept 0 and r² 1; drawn by hand from (2 s, 4) to (8 s, 16) its slope
        // is 2 within a pixel.
        [Fact]
        public void BestFitOfALineThroughY2t()
        {
            MainFrame mf = OpenLine();
            Control graph = Graph(mf);
            DS.alBestFits.Clear();
            EasySense.AnswerDialog<DialogBestFit>(f =>
            {
                ComboBox cbY = (ComboBox)EasySense.Field(f, "m_cbY");     // page 2's list lies over its row's label
                Assert.Same(cbY, cbY.Parent.GetChildAtPoint(new System.Drawing.Point(cbY.Left + 5, cbY.Top + 5)));
                Find<RadioButton>(f, c => c.Text == MT.LU("DLG_BF_P1_S3")).Checked = true;
                Find<Button>(f, c => c.Text == MT.LU("DLG_BF_S3")).PerformClick();
            });
            MenuItem(mf, ModeBase.Menu.TBestFit).PerformClick();
            BestFitInfo bf = (BestFitInfo)DS.alBestFits.Cast<object>().Single();
            Assert.False(bf.bManual);
            Assert.Equal(2f, bf.fM, 4);
            Assert.Equal(0f, bf.fC, 4);
            Assert.Equal(1f, bf.fRR, 4);

            EasySense.AnswerDialog<DialogBestFit>(f => Find<Button>(f, c => c.Text == MT.LU("DLG_BF_S3")).PerformClick());   // draw it myself
            MenuItem(mf, ModeBase.Menu.TBestFit).PerformClick();
            Click(graph, At(graph, 2, 4));
            Mouse(graph, "Move", At(graph, 8, 16));
            Click(graph, At(graph, 8, 16));
            bf = (BestFitInfo)DS.alBestFits[1];
            Assert.True(bf.bManual);
            Assert.Equal(2, bf.nFirstReading);
            Assert.Equal(8, bf.nLastReading);
            Assert.InRange(bf.fM, 1.95f, 2.05f);
            DS.alBestFits.Clear();
        }

        // Prediction (graph menu): clicks at the middle of the graph and at its top right make a
        // prediction kept as fractions of the graph (0.5, 0.5 to 1, 1), saved with the data and
        // read back when the file is opened; Delete Prediction takes it away.
        [Fact]
        public void PredictionIsDrawnKeptAndDeleted()
        {
            MainFrame mf = OpenLine();
            Control graph = Graph(mf);
            System.Drawing.Rectangle r = (System.Drawing.Rectangle)EasySense.Field(graph, "m_rectGraphArea");
            ((ToolStripMenuItem)EasySense.Field(graph, "m_smPredict")).PerformClick();
            Assert.Equal(MT.LU("PREDICT_S1"), mf.m_tsStatusLabel.Text);
            Click(graph, new System.Drawing.Point(r.Left + r.Width / 2, r.Bottom - r.Height / 2));
            Mouse(graph, "Move", new System.Drawing.Point(r.Right - 1, r.Top + 1));
            Click(graph, new System.Drawing.Point(r.Right - 1, r.Top + 1));
            ((ToolStripMenuItem)EasySense.Field(graph, "m_smPredict")).PerformClick();     // prediction off
            ArrayList al = (ArrayList)EasySense.Field(graph, "m_alPredictions");
            Assert.Equal(2, ((ArrayList)al.Cast<object>().Single()).Count);
            float[] af = al.Cast<ArrayList>().Single().Cast<object>().SelectMany(o => new[] { (float)EasySense.Field(o, "fXScale"), (float)EasySense.Field(o, "fYScale") }).ToArray();
            Assert.Equal(new[] { 0.5, 0.5, 1, 1 }, af.Select(f => Math.Round(f, 1)));

            // saved with the data (File > Save writes the graph's lines) and opened again
            string strFile = System.IO.Path.Combine(TestSupport.Run.NewFolder(), "predict.ssl");
            Type sft = typeof(MainFrame).GetNestedType("SaveFileType", BindingFlags.NonPublic);
            typeof(Mode_GraphBase).GetField("m_bSaveSetupData", Any).SetValue(EasySense.Mode(mf), true);
            EasySense.Call(mf, "SaveCommon", "data", strFile, Enum.Parse(sft, "DataFile"));
            Assert.Contains(System.IO.File.ReadAllLines(strFile), l => l.StartsWith("GraphParam=0,Prediction,2,"));
            DS.bDirty = false;
            Assert.True((bool)EasySense.Call(mf, "GeneralOpen", strFile));
            graph = Graph(mf);
            al = (ArrayList)EasySense.Field(graph, "m_alPredictions");
            Assert.Equal(af.Select(f => Math.Round(f, 5)), al.Cast<ArrayList>().Single().Cast<object>().SelectMany(o => new[] { Math.Round((float)EasySense.Field(o, "fXScale"), 5), Math.Round((float)EasySense.Field(o, "fYScale"), 5) }));

            EasySense.AnswerDialog<DialogDeletePrediction>(f => Find<Button>(f, c => c.Text == MT.LU("DLG_DP_S2")).PerformClick());
            ((ToolStripMenuItem)EasySense.Field(graph, "m_smDeletePredict")).PerformClick();
            Assert.Empty(al);
        }
    }
}
