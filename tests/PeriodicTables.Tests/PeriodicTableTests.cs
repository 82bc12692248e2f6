/*
 * Drives the periodic table program's MainForm and its ElementPanel in-process and checks the
 * built table, the hover zoom, clicks, group colours and two menu items. Private state is read and
 * private handlers are invoked through the two reflection helpers, so the tests depend on member
 * names such as _Size, _Table, _ElementGrow and _Zoom. Each test opens its own form and lets Load
 * run with DoEvents. Mouse moves and timer ticks are then fed in directly rather than waiting for
 * real input or the timer.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Periodic_Table_CE;
using Periodic_Tables;
using Xunit;

namespace PeriodicTables.Tests
{
    /// <summary>The program's own MainForm, loading the Settings.xml shipped beside Periodic_Table_CE.exe.</summary>
    public class PeriodicTableTests
    {
        /// <summary>
        /// The expected fill of Iron's tile, both in the full table bitmap and in the zoomed tile.
        /// </summary>
        static readonly Color Transition = Color.FromArgb(255, 192, 192);

        /// <summary>
        /// GetField searches the object's runtime class, so the private field must be declared
        /// there. A wrong name makes GetField return null, which throws NullReferenceException
        /// here.
        /// </summary>
        static object Field(object obj, string name)
        {
            return obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        /// <summary>
        /// The caller names the type to search: Control for OnMouseMove and OnClick, and
        /// ElementPanel for its private _Zoom_Tick.
        /// </summary>
        static object Call(object obj, Type type, string name, params object[] args)
        {
            return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, args);
        }

        static MainForm Open()
        {
            MainForm form = new MainForm();
            // Show followed by DoEvents lets Load run, and the P1 test shows that this alone
            // builds the table, with no resize.
            form.Show();
            Application.DoEvents();
            return form;
        }

        static ElementPanel Panel(MainForm form)
        {
            return (ElementPanel)Field(form, "elementPanel1");
        }

        // Moves the mouse over the centre of grid cell (col, row) of the panel.
        static void Hover(ElementPanel panel, int col, int row)
        {
            // With a _Size of 40, cell (8, 4) gives the point (340, 180), the middle of Iron's
            // cell.
            int size = (int)Field(panel, "_Size");
            Call(panel, typeof(Control), "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, col * size + size / 2, row * size + size / 2, 0));
        }

        /// <summary>
        /// Counts any near-black pixel, with all three channels under 90, as a sign of drawn text;
        /// the upper bounds are exclusive.
        /// </summary>
        static bool HasDark(Bitmap bmp, int x0, int y0, int x1, int y1)
        {
            for (int x = x0; x < x1; x++)
                for (int y = y0; y < y1; y++)
                {
                    Color c = bmp.GetPixel(x, y);
                    if (c.R < 90 && c.G < 90 && c.B < 90)
                        return true;
                }
            return false;
        }

        // P1: the table is built from Settings.xml at load, without a resize: 118 tiles in their
        // group colours, one per cell.
        [Fact]
        public void LoadBuildsTheColouredTable()
        {
            using (MainForm form = Open())
            {
                ElementPanel panel = Panel(form);
                Assert.Equal(118, panel.Elements.Count);
                Assert.Equal(10, panel.Groups.Count);
                Assert.Equal(25, panel.Labels.Count);
                // Elements are stored in atomic-number order and each is coloured; black would
                // mean no group matched. Each is found again from its own cell, so no two share a
                // cell.
                for (int i = 0; i < panel.Elements.Count; i++)
                {
                    Element ele = panel.Elements[i];
                    Assert.Equal(i + 1, ele.AtomicNo);
                    Assert.NotEqual(Color.Black.ToArgb(), ele.Color.ToArgb());
                    Assert.Same(ele, panel.Elements.Contains(ele.Position.X, ele.Position.Y));
                }
                Element iron = panel.Elements.Contains("Iron");
                Assert.Equal(new Point(8, 4), iron.Position);
                Assert.Equal(55.845f, iron.Weight);

                int size = (int)Field(panel, "_Size");
                Bitmap table = (Bitmap)Field(panel, "_Table");
                // Samples a pixel two in from the left edge of Iron's cell, at mid height, in the
                // prebuilt _Table bitmap.
                Assert.Equal(Transition.ToArgb(), table.GetPixel(8 * size + 2, 4 * size + size / 2).ToArgb());
            }
        }

        // P2: hovering an element grows its tile in three timer steps to 15, showing number,
        // weight, symbol and name.
        [Fact]
        public void HoverGrowsTheTileWithItsTexts()
        {
            using (MainForm form = Open())
            {
                ElementPanel panel = Panel(form);
                int size = (int)Field(panel, "_Size");
                // Hovering an element sets the grow value to 1 and enables _Zoom; the ticks are
                // then called directly.
                Hover(panel, 8, 4);
                Assert.Equal(1, (int)Field(panel, "_ElementGrow"));
                Assert.True(((Timer)Field(panel, "_Zoom")).Enabled);
                int[] steps = new int[4];
                for (int i = 0; i < 4; i++)
                {
                    Call(panel, typeof(ElementPanel), "_Zoom_Tick", panel, EventArgs.Empty);
                    steps[i] = (int)Field(panel, "_ElementGrow");
                }
                // Each tick adds 5 until the value reaches 15: 1 becomes 6 and then 11, then 15
                // rather than 16, and it stays at 15.
                Assert.Equal(new int[] { 6, 11, 15, 15 }, steps);

                Bitmap tile = (Bitmap)Field(panel, "_ImgBitmap");
                int w = size + 60;
                // The zoomed tile is square and 60 pixels wider than a cell.
                Assert.Equal(new Size(w, w), tile.Size);
                Assert.Equal(Transition.ToArgb(), tile.GetPixel(3, w / 2).ToArgb());
                // The number is looked for in the top-left part, the weight in the top-right, the
                // symbol in the middle and the name in the bottom band, each kept off a 3-pixel
                // margin.
                Assert.True(HasDark(tile, 3, 3, w / 2, w / 6), "number");
                Assert.True(HasDark(tile, w / 2, 3, w - 3, w / 6), "weight");
                Assert.True(HasDark(tile, w / 4, w / 3, 3 * w / 4, 2 * w / 3), "symbol");
                Assert.True(HasDark(tile, w / 4, 5 * w / 6, 3 * w / 4, w - 3), "name");
            }
        }

        // A click reports the hovered element; over an empty cell the zoom stops and a click
        // reports nothing.
        [Fact]
        public void ClickReportsOnlyTheHoveredElement()
        {
            using (MainForm form = Open())
            {
                ElementPanel panel = Panel(form);
                Element clicked = null;
                int clicks = 0;
                panel.ElementSelectedClick += delegate(object sender, ElementSelectedEventArgs e) { clicked = e.Element; clicks++; };

                Hover(panel, 8, 4);
                // One tick is enough: the click reports the hovered element before the tile is
                // fully grown.
                Call(panel, typeof(ElementPanel), "_Zoom_Tick", panel, EventArgs.Empty);
                Call(panel, typeof(Control), "OnClick", EventArgs.Empty);
                Assert.Equal("Iron", clicked.Name);

                // Cell (8, 1) holds no element. The grow value goes back to 1, the timer stops,
                // and the next click raises nothing, so the count stays at 1.
                Hover(panel, 8, 1);
                Assert.Equal(1, (int)Field(panel, "_ElementGrow"));
                Assert.False(((Timer)Field(panel, "_Zoom")).Enabled);
                Call(panel, typeof(Control), "OnClick", EventArgs.Empty);
                Assert.Equal(1, clicks);
            }
        }

        // An element takes the colour of the group whose tag (not Name) it names, the last such
        // group winning; with none it is black.
        [Fact]
        public void ElementColourComesFromTheGroupTag()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The document has two A groups and one B whose Name is "A". Looking up "A" matches
            // tags only, so the later A's 7,8,9 wins; "Alpha" appears only as a Name, so it falls
            // to black.
            doc.LoadXml("<xml><Group><A><Name v='Alpha'/><Color v='1,2,3'/></A><B><Name v='A'/><Color v='4,5,6'/></B>"
                + "<A><Name v='Alpha'/><Color v='7,8,9'/></A></Group></xml>");
            // The form is never shown here, so GetElementColor works on the given document alone.
            using (MainForm form = new MainForm())
            {
                Assert.Equal(Color.FromArgb(7, 8, 9), (Color)Call(form, typeof(MainForm), "GetElementColor", doc, "A"));
                Assert.Equal(Color.Black, (Color)Call(form, typeof(MainForm), "GetElementColor", doc, "Alpha"));
            }
        }

        // P3: Help > About opens the About box with the program's name and version.
        [Fact]
        public void HelpAboutShowsNameAndVersion()
        {
            using (MainForm form = Open())
            {
                string texts = null;
                // About opens modally from PerformClick, so this timer, polling every 200 ms,
                // reads and closes it from inside that loop. texts stays null if the box never
                // opens.
                Timer timer = new Timer();
                timer.Interval = 200;
                timer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms)
                        if (open is frmAbout)
                        {
                            timer.Stop();
                            texts = "";
                            // Ends each control's text with '|' so that the asserts can look for
                            // whole texts.
                            foreach (Control c in open.Controls)
                                texts += c.Text + "|";
                            open.Close();
                            return;
                        }
                };
                timer.Start();
                // Help is the second top-level menu, and About is its first item.
                MenuItem help = form.Menu.MenuItems[1];
                help.MenuItems[0].PerformClick();
                timer.Dispose();
                Assert.Contains("Periodic Table|", texts);
                Assert.Contains("Version " + typeof(MainForm).Assembly.GetName().Version + "|", texts);
            }
        }

        // P4: File > Exit closes the main form.
        [Fact]
        public void FileExitClosesTheForm()
        {
            // There is no using here because Exit itself closes and disposes the form, and
            // DoEvents lets that finish.
            MainForm form = Open();
            bool closed = false;
            form.FormClosed += delegate { closed = true; };
            form.Menu.MenuItems[0].MenuItems[0].PerformClick();
            Application.DoEvents();
            Assert.True(closed);
            Assert.True(form.IsDisposed);
        }
    }
}
