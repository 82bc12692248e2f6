using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EasySense_Software;
using EasySenseStart.Tests;
using Xunit;

namespace EasySensePrint.Tests
{
    /// <summary>
    /// E18 of EasySense (002): print preview, page setup and print, through the main window and
    /// the CUPS queue EasySenseFile that .ci/run sets up (it writes each job to
    /// /tmp/easysense-print.ps).
    /// </summary>
    public class EasySensePrintTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        const string PrintFile = "/tmp/easysense-print.ps";

        // 0..4 s: 27.5, 24, 20.5, 23, 26 C, the lowest at 2 s
        static readonly string[] Valley = EasySense.Sid.Take(10).Select(l => l.Replace("%%datasize,3,2", "%%datasize,5,2")
                                                                     .Replace("%%maxmin,1,2,0", "%%maxmin,1,4,0"))
                                          .Concat(new[] { "0,27.5", "1,24.0", "2,20.5", "3,23.0", "4,26.0" }).ToArray();

        /// <summary>Runs a File > Print item of the current mode.</summary>
        static void MenuItem(MainFrame mf, string strHandler)
        {
            object mode = EasySense.Mode(mf);
            MethodInfo mi = null;
            for (Type t = mode.GetType(); mi == null; t = t.BaseType)
                mi = t.GetMethod(strHandler, Any | BindingFlags.DeclaredOnly);
            mi.Invoke(mode, mi.GetParameters().Length == 1 ? new object[] { null } : new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// The page the preview window shows for a File > Print > preview item, upright (the
        /// program prints landscape).
        /// </summary>
        static Bitmap Preview(MainFrame mf, string strHandler)
        {
            Bitmap page = null;
            EasySense.Answer(DialogResult.Cancel, f =>
            {
                PrintPreviewControl ppc = f.Controls.OfType<PrintPreviewControl>().Single();
                EasySense.Pump(() => typeof(PrintPreviewControl).GetField("page_infos", Any).GetValue(ppc) != null, 5000);
                PreviewPageInfo[] pages = (PreviewPageInfo[])typeof(PrintPreviewControl).GetField("page_infos", Any).GetValue(ppc);
                page = new Bitmap(pages[0].Image);
            });
            MenuItem(mf, strHandler);
            Assert.NotNull(page);
            if (page.Height > page.Width)
                page.RotateFlip(RotateFlipType.Rotate270FlipNone);
            return page;
        }

        static int Count(Bitmap bmp, Func<Color, bool> match)
        {
            int n = 0;
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    if (match(bmp.GetPixel(x, y)))
                        n++;
            return n;
        }

        static bool Red(Color c) { return c.R > 200 && c.G < 80 && c.B < 80; }

        // E18: the preview shows the page each mode draws: the graph's trace with its lowest
        // point (2 s of 0..4 s) in the middle of the page; the table a line of text for its
        // header and one per reading; the meters' reading (red digits); the pictogram's bars in
        // the three sensors' colours.
        [Fact]
        public void PreviewShowsThePageEachModeDraws()
        {
            MainFrame mf = EasySense.Home();
            Assert.True((bool)EasySense.Call(mf, "GeneralOpen", EasySense.Write("valley.sid", Valley)));

            Bitmap graph = Preview(mf, "menuPrintPreviewGraph_Click");
            Assert.True(graph.Width > graph.Height);
            int nLowest = 0, xLowest = 0;
            for (int y = 0; y < graph.Height; y++)
                for (int x = 0; x < graph.Width; x++)
                    if (Red(graph.GetPixel(x, y)) && y >= nLowest)
                    {
                        nLowest = y;
                        xLowest = x;
                    }
            Assert.InRange(xLowest, graph.Width * 3 / 8, graph.Width * 5 / 8);

            Bitmap table = Preview(mf, "menuPrintPreviewTable_Click");
            int nLines = 0;
            bool bInk = false;
            for (int y = 0; y < table.Height; y++)
            {
                bool bRow = false;
                for (int x = 0; x < table.Width && !bRow; x++)
                    bRow = table.GetPixel(x, y).GetBrightness() < 0.5f;
                if (bRow && !bInk)
                    nLines++;
                bInk = bRow;
            }
            Assert.Equal(1 + 5, nLines);

            EasySense.Home();
            EasySense.Call(mf, "ChangeToPictogram");
            EasySense.Pump(() => false, 2000);
            mf.m_tsbStore.PerformClick();
            EasySense.Pump(() => false, 500);
            mf.m_tsbStop.PerformClick();
            MenuItem(mf, "menuBarGraph_Click");
            Bitmap bars = Preview(mf, "menuPrintPreview_Click");
            // the stand-in's sensors follow sines a quarter turn apart, so at most one of them can
            // be at the bottom of its scale (a bar of no length) when the snapshot is stored
            int[] anBars = { Count(bars, Red), Count(bars, c => c.B > 200 && c.R < 80 && c.G < 80),
                             Count(bars, c => c.G > 180 && c.R < 80 && c.B < 80) };
            Assert.True(anBars.Count(n => n > 500) >= 2, "red, blue, green: " + string.Join(", ", anBars));

            EasySense.Home();
            EasySense.Call(mf, "ChangeToMeters");
            EasySense.Pump(() => false, 1500);
            Bitmap meters = Preview(mf, "menuPrintPreview_Click");
            mf.m_tsbStop.PerformClick();
            Assert.True(Count(meters, Red) > 2000, "meters");
        }

        // E18: Page setup shows the printer's paper sizes; Print (after a preview, which leaves
        // its own print controller on the document) reaches the queue, which writes the page to
        // its file: one landscape A4 page with the trace through the five readings and the
        // time axis' last label (4000 ms) under its last point.
        [Fact]
        public void PrintReachesTheQueuesFile()
        {
            MainFrame mf = EasySense.Home();
            Assert.True((bool)EasySense.Call(mf, "GeneralOpen", EasySense.Write("valley.sid", Valley)));
            string[] astrSizes = null;
            EasySense.Answer(DialogResult.Cancel, f => astrSizes = f.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<ComboBox>())
                                                                  .Single(c => c.Name == "combobox_size").Items.Cast<string>().ToArray());
            MenuItem(mf, "menuPageSetup_Click");
            Assert.Equal(new[] { "A4", "US Letter" }, astrSizes);

            Preview(mf, "menuPrintPreviewGraph_Click");
            File.Delete(PrintFile);
            EasySense.Answer(DialogResult.OK);
            MenuItem(mf, "menuPrintGraph_Click");
            EasySense.Pump(() => File.Exists(PrintFile) && File.ReadAllText(PrintFile).Contains("%%EOF"), 10000);
            string strPage = File.ReadAllText(PrintFile);
            Assert.Contains("%%Pages: 1\n", strPage);
            Assert.Contains("%%DocumentMedia: 297x210mm 841 595", strPage);

            // the trace: the last path drawn in red
            string strTrace = strPage.Substring(strPage.LastIndexOf("1 0 0 rg"));
            float[][] points = Regex.Matches(strTrace.Substring(0, strTrace.IndexOf(" S ")).Replace("\n", " "), @"([\d.]+)\s+([\d.]+) [ml]\b")
                                    .Cast<Match>().Select(m => new[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
                                                                       float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) }).ToArray();
            Assert.Equal(5, points.Length);
            float[] afReadings = { 27.5f, 24f, 20.5f, 23f, 26f };
            for (int i = 1; i < 5; i++)
            {
                Assert.True(points[i][0] > points[i - 1][0]);
                Assert.Equal(afReadings[i] < afReadings[i - 1], points[i][1] > points[i - 1][1]);   // y runs down the page
            }
            Match last = Regex.Match(strPage, @"([\d.]+) ([\d.]+) Tm\s+/\S+ 1 Tf\s+\(4000\)Tj");
            Assert.True(last.Success);
            Assert.InRange(float.Parse(last.Groups[1].Value, CultureInfo.InvariantCulture), points[4][0] - 30, points[4][0]);
        }
    }
}
