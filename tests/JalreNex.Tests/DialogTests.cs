/*
 * Tests the CE-style dialogs: the print and password dialogs are driven by a callback that runs
 * once the dialog shows, reads its state and clicks its button so ShowDialog returns. Other tests
 * check how the soft keyboard panel moves a dialog, and the right-to-left and text overrides. Each
 * test loads the message strings it needs first, as the dialogs take their texts from that table.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Xunit;

namespace JalreNex.Tests
{
    /// <summary>
    /// Same collection as the device tests, so these never run alongside them over shared
    /// environment variables.
    /// </summary>
    [Collection("JalreNex")]
    public class DialogTests
    {
        /// <summary>
        /// Searches nested controls too; Single throws on zero or several matches, failing the
        /// test.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        // L2: the CE print dialog, a MIRORIA_Dialog with its texts from the message table, opens
        // with the document's settings and writes the user's choice back into it.
        [Fact]
        public void PrintDialogSetsTheDocument()
        {
            // Keys and texts alternate: each even entry is a key, the next one its text.
            MT.InitialiseMessageStringsFromProgram(new[] {
                "DLG_PRNTV_TITLE", "Print", "DLG_PRNTV_S1", "OK", "DLG_PRNTV_S2", "Cancel",
                "DLG_PRNTV_S3", "Orientation", "DLG_PRNTV_S4", "Portrait", "DLG_PRNTV_S5", "Landscape",
                "DLG_PRNTV_S6", "Colour", "DLG_PRNTV_S7", "Monochrome", "DLG_PRNTV_S8", "Colour" });
            PrintDocument doc = new PrintDocument();
            bool portraitShown = false, colourShown = false;
            string title = null, landscape = null;
            using (PrintDialog dlg = new PrintDialog())
            {
                dlg.Document = doc;
                // Registered before ShowDialog; the callback records what the dialog opened with,
                // then picks the second and fourth buttons and clicks button1, which ends the
                // dialog with OK.
                Setup.WhenShown<PrintDialog>(d =>
                {
                    title = d.Text;
                    landscape = Find<RadioButton>(d, "radioButton2").Text;
                    portraitShown = Find<RadioButton>(d, "radioButton1").Checked;
                    colourShown = Find<RadioButton>(d, "radioButton3").Checked;
                    Find<RadioButton>(d, "radioButton2").Checked = true;
                    Find<RadioButton>(d, "radioButton4").Checked = true;
                    Find<Button>(d, "button1").PerformClick();
                });
                Assert.Equal(DialogResult.OK, dlg.ShowDialog());
            }
            Assert.Equal("Print", title);
            Assert.Equal("Landscape", landscape);
            Assert.True(portraitShown);
            Assert.True(colourShown);
            // The choice made in the callback comes back on the document as orientation 2 and
            // colour 1.
            Assert.Equal(2, doc._dm.dmOrientation);
            Assert.Equal(1, doc._dm.dmColor);
        }

        // The calibration password dialog shows the soft keyboard while it is open and leaves it as
        // it found it.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PasswordDialogLeavesTheKeyboardAsFound(bool shownBefore)
        {
            MT.InitialiseMessageStringsFromProgram(new[] {
                "DLG_CALIBPASS_TITLE", "Calibration", "DLG_CALIBPASS_S1", "Password", "DLG_CALIBPASS_S2", "OK" });
            // The keyboard state read through this instance is the one the dialog changes.
            InputPanel ip = new InputPanel();
            ip.Enabled = shownBefore;
            bool shownWhileOpen = false;
            using (DialogPassword dlg = new DialogPassword())
            {
                Setup.WhenShown<DialogPassword>(d =>
                {
                    shownWhileOpen = ip.Enabled;
                    Find<TextBox>(d, "PasswordTextbox").Text = "1234";
                    Find<Button>(d, "OkButton").PerformClick();
                });
                Assert.Equal(DialogResult.OK, dlg.ShowDialog());
                Assert.Equal("1234", dlg.EnteredPassword);
                Assert.Equal("Calibration", dlg.Text);
            }
            Assert.True(shownWhileOpen);
            Assert.Equal(shownBefore, ip.Enabled);
            // Hides the keyboard again so the next case starts from the same state.
            ip.Enabled = false;
        }

        // Without a keyboard unit the dialog shows the soft keyboard and moves up above it; closing
        // puts the keyboard away. With a keyboard it stays centred and no panel shows.
        [Theory]
        [InlineData("0", true)]
        [InlineData("1", false)]
        public void InputPanelMovesTheDialogUp(string keyboard, bool panel)
        {
            // With "0" the panel is expected to show, with "1" it is not.
            Environment.SetEnvironmentVariable("STUB_KEYBOARD", keyboard);
            InputPanel ip = new InputPanel();
            using (MIRORIA_Dialog dlg = new MIRORIA_Dialog())
            {
                dlg.m_bUseInputPanel = true;
                // Manual placement and half the screen height leave the dialog's own logic as the
                // only thing moving it, with room to fit above the panel.
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Height = Screen.PrimaryScreen.Bounds.Height / 2;
                dlg.Show();
                Application.DoEvents();
                Assert.Equal(panel, ip.Enabled);
                // Centred means, for a 600-pixel screen, a 300-pixel dialog at top 150.
                if (panel)
                    Assert.True(dlg.Bottom <= ip.Bounds.Top);
                else
                    Assert.Equal((Screen.PrimaryScreen.Bounds.Height - dlg.Height) / 2, dlg.Top);
                dlg.Close();
            }
            // Closing hides the keyboard in both cases.
            Assert.False(ip.Enabled);
            Environment.SetEnvironmentVariable("STUB_KEYBOARD", null);
        }

        // Right-to-left: every window of the dialog gets the RTL layout style on top of its own;
        // a combo box gets its text as an item.
        [Fact]
        public void ChangeToRtlAndLanguageOverride()
        {
            MT.InitialiseMessageStringsFromProgram(new[] { "T", "Title", "C", "Choice" });
            using (MIRORIA_Dialog dlg = new MIRORIA_Dialog())
            {
                Button b = new Button();
                ComboBox combo = new ComboBox();
                dlg.Controls.Add(b);
                dlg.Controls.Add(combo);
                // Sets the dialog's title from key T and gives the combo box the text of key C as
                // its one item.
                dlg.SetLanguageOverride(new MIRORIA_Dialog.MessageSetting(dlg, "T"), new MIRORIA_Dialog.MessageSetting(combo, "C"));
                Assert.Equal("Title", dlg.Text);
                Assert.Equal(new object[] { "Choice" }, combo.Items.Cast<object>());

                // Gives the button an existing style of 0x200 so the test can see the RTL style is
                // added to it, not put in its place.
                Vision.SetWindowLong(b.Handle, -20, 0x200);
                dlg.ChangeToRTL(dlg);
                // 0x00400200 is 0x00400000 ORed with the button's 0x200; the dialog reads
                // 0x00400000 alone.
                Assert.Equal(0x00400200, Vision.GetWindowLong(b.Handle, -20));
                Assert.Equal(0x00400000, Vision.GetWindowLong(dlg.Handle, -20));
            }
        }
    }
}
