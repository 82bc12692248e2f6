/*
 * Dialog for entering an enterprise user name and password. It turns the soft input panel on while
 * open and, on closing, turns it back off only if it was off before.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace VisionWifi
{
    public partial class PasswordEapDialog : Form
    {
        private bool _IpWasEnabled;
        private InputPanel _Ip;

        public PasswordEapDialog()
        {
            InitializeComponent();
            _Ip = new InputPanel();
            // Saved before enabling, so the Closing handler can restore it.
            _IpWasEnabled = _Ip.Enabled;
            _Ip.Enabled = true;

            UserTextbox.Focus();
        }


        private void PasswordEapDialog_Closing(object sender, CancelEventArgs e)
        {
            if (!_IpWasEnabled)
                _Ip.Enabled = false;
        }
    }
}
