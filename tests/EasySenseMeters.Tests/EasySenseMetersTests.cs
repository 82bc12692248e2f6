using System.Reflection;
using System.Windows.Forms;
using EasySense_Software;
using JalreNex;
using EasySenseStart.Tests;
using Xunit;
using Param = EasySense_Software.DialogTimingWizard.Param;

namespace EasySenseMeters.Tests
{
    /// <summary>The rules of the timing and pictogram modes, through the program's classes.</summary>
    [Collection("EasySense")]
    public class EasySenseMetersTests
    {
        // E7: the card length is kept in metres and typed in the unit of AppConfig's
        // SmallDistanceEntry (cm,100: 100 cm to the metre), as Mode_Timing.StatesAndGateA.cs shows it
        // (m_fSICLength * afSmallLengthEnteredConv). A card of 10 cm must reach the state
        // machine as 0.1 m, or a speed comes out 10000 times too large. A length that is not a
        // number is refused with the message that asks for a number.
        [Fact]
        public void CardLengthIsTypedInCentimetresAndKeptInMetres()
        {
            EasySense.Ready();
            DS.astrSmallLengthEnteredUnit = new[] { "cm" };
            DS.afSmallLengthEnteredConv = new[] { 100f };
            DS.nSmallLengthEnteredIndex = 0;
            using (DialogTimingWizard dlg = new DialogTimingWizard(DialogTimingWizard.TimingWizardType.Record, 2))
            {
                dlg.fSICCardLength = 0.05f;
                dlg.SetPage4Parameters(0, 0, Param.SICLen, Param.None, Param.None);
                TextBox[] boxes = (TextBox[])typeof(DialogTimingWizard).GetField("m_atbParam", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
                Assert.Equal(5f, float.Parse(boxes[0].Text), 3);

                boxes[0].Text = "ten";
                string strMessage = null;
                EasySense.Answer(DialogResult.OK, f => strMessage = (string)EasySense.Field(f, "msgbox_text"));
                Assert.False((bool)typeof(DialogTimingWizard).GetMethod("SavePage4", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, null));
                Assert.StartsWith(MT.LU("DLG_FH_G3_S7") + ": ", strMessage);

                boxes[0].Text = "10";
                bool ok = (bool)typeof(DialogTimingWizard).GetMethod("SavePage4", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, null);
                Assert.True(ok);
                Assert.Equal(0.1f, dlg.fSICCardLength, 5);
            }
        }

        // E8/E9: a pictogram row is made while the program adds a channel's picture; Mono scales
        // the control inside its InitializeComponent, before the constructor's own lines, and the
        // resize reads the parent's orientation.
        [Fact]
        public void PictogramRowIsMadeForItsParent()
        {
            EasySense.Ready();
            using (ViewPictogram parent = new ViewPictogram(null))
            using (ViewSubPictogram row = new ViewSubPictogram(parent))
            {
                row.Size = new System.Drawing.Size(300, 100);
                Assert.Equal(300, row.Width);
            }
        }
    }
}
