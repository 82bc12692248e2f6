// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the soft keyboard of Windows CE: there is no
// soft keyboard here, so it only keeps whether it is shown and where it would be, a strip along the
// bottom of the primary screen. The device has one panel, so every instance shares that state.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        const int PanelHeight = 80;
        static bool s_bEnabled;

        public bool Enabled
        {
            get { return s_bEnabled; }
            set { s_bEnabled = value; }
        }

        public Rectangle Bounds
        {
            get
            {
                Rectangle screen = Screen.PrimaryScreen.Bounds;
                return new Rectangle(screen.Left, screen.Bottom - PanelHeight, screen.Width, PanelHeight);
            }
        }
    }
}
