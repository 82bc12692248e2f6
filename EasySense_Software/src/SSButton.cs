using System.Windows.Forms;
using System.Net.Sockets;

/*
 * This class "runs" the button functionality, it relys on SSClient, SSServer and SSLocalLoggerRedirect.
 */

namespace EasySense_Software
{
    /// <summary>
    /// Static state shared across the whole program; SetParent must be called before SetState or
    /// DoButtonPress, since both use m_Parent.
    /// </summary>
    static public class SSButton
    {
        static MainFrame                         m_Parent;
        enum ButtonState { Local,
                           NotConnected,
                           Controlling,
                           Viewing };
        static ButtonState                       m_bs;
        static bool                              m_bButtonEnabled;
        static string                            m_strShareName;

        /// <summary>
        /// Default constructor
        /// </summary>
        static SSButton()
        {
            m_bButtonEnabled = false;
            m_bs = ButtonState.NotConnected;
        }

        /// <summary>
        /// This should be the first function called before any other calls.
        /// We need access to our "parent" to set the corrent button size.
        /// </summary>
        /// <param name="parent"></param>
        static public void SetParent(MainFrame parent)
        {
            m_Parent = parent;
            
            SetButtonState();
        }

        /// <summary>
        /// Check the "current" connection state in ifBase and set the correct SSButton.m_bs.
        /// Any previous state will get stopped, hopefully.
        /// </summary>
        /// <param name="ifBase"></param>
        static public void SetState(CalroVan.InterfaceBase ifBase)
        {
            // Kill what ever we were doing.
            SSClient.Stop();
            SSServer.Stop();
            SSLocalLoggerRedirect.Stop();

            // Determine the current connection state.
            bool     bUsingLocalInterface, bControlling;

            // The share name is written straight into m_strShareName so the Controlling and
            // Viewing text shows it.
            ifBase.GetLocalConnectState(out bUsingLocalInterface, out bControlling, out m_strShareName);
            // Connected but not through the local interface: a shared logger is in use.
            if (!bUsingLocalInterface)
            {
                if (!bControlling)
                {
                    // We are a viewer of the logger.
                    m_bs              = ButtonState.Viewing;
                    m_bButtonEnabled  = false;
                }
                else
                {
                    // We are controlling the logger.
                    m_bs              = ButtonState.Controlling;
                    m_bButtonEnabled  = false;
                    // Controlling restarts both the server and the UDP advertiser under the same
                    // share name, so other computers can find the logger again.
                    SSServer.Start();
                    SSLocalLoggerRedirect.Start(m_strShareName);
                }
            }
            else
            {
                m_bs              = ButtonState.NotConnected;
                // On the local interface the button stays enabled so the user can start sharing or
                // viewing.
                m_bButtonEnabled  = true;
            }

            SetButtonState();
            m_Parent.RedrawMenuStripForNetworkButton();
        }



        /// <summary>
        /// Shows the device dialog. Returns Cancel if the dialog is cancelled or no connection type
        /// was chosen; in that case everything stays stopped and the state stays NotConnected.
        /// </summary>
        static public DialogResult DoButtonPress(CalroVan.InterfaceBase ifBase)
        {
            // Flush anything that authers us.
            SSClient.Stop();
            SSServer.Stop();
            SSLocalLoggerRedirect.Stop();
            // Clears any earlier logger connection before the user chooses a new one.
            ifBase.GiveValidIp(null);
            m_bs = ButtonState.NotConnected;

            // The menu shows "Not connected" while the modal dialog is open.
            SetButtonState();
            m_Parent.RedrawMenuStripForNetworkButton();

            DialogAvailableDevices    daDevices = new DialogAvailableDevices();
            DialogResult              dr;

            dr = daDevices.ShowDialog();
            if (dr == DialogResult.Cancel)
                return DialogResult.Cancel;

            TcpClient                 tcpLogger;
            DialogAvailableDevices.ConnectionType ct;
            DialogAvailableDevices.DeviceTransportType dtt;
            string strShareName;

            daDevices.GetDialogResults(out ct, out dtt, out tcpLogger, out strShareName);
            m_strShareName = strShareName;
            
            if (ct == DialogAvailableDevices.ConnectionType.Failed)
                return DialogResult.Cancel;

            if (ct == DialogAvailableDevices.ConnectionType.ToLogger)
            {
                // They want to share the logger - make that happen.
                ifBase.GiveValidIp(tcpLogger);
                SSServer.Start();
                AdvertiseLogger(ifBase, dtt, m_strShareName);
                m_bs = ButtonState.Controlling;
            }
            else // ConnectionType.ToSharedLogger
            {
                // They want to use the logger from another computer.
                SSClient.Start(tcpLogger);
                m_bs = ButtonState.Viewing;
            }

            SetButtonState();
            m_Parent.RedrawMenuStripForNetworkButton();
            return DialogResult.OK;
        }

        /// <summary>
        /// Allow us to reset the button.
        /// </summary>
        static public void RefreshState()
        {
            // Does nothing before SetParent, since SetButtonState needs m_Parent.
            if (m_Parent != null)
                SetButtonState();
        }

        /// <summary>
        /// Use the state we're in, to set the button text.
        /// </summary>
        static private void SetButtonState()
        {
            // m_bButtonEnabled is changed only by the constructor and SetState; DoButtonPress
            // leaves it as it was.
            m_Parent.m_tsmiConnection.Enabled = m_bButtonEnabled;

            switch (m_bs)
            {
                case ButtonState.Local:         m_Parent.m_tsmiConnection.Text = "Local Interface";               break;
                case ButtonState.NotConnected:  m_Parent.m_tsmiConnection.Text = "Not connected";                 break;
                case ButtonState.Controlling:   m_Parent.m_tsmiConnection.Text = "Controlling (" + m_strShareName + ")";     break;
                case ButtonState.Viewing:       m_Parent.m_tsmiConnection.Text = "Viewing (" + m_strShareName + ")";         break;
            }
        }

        /// <summary>
        /// Called from the parent on ShutDown, simply make sure all our "child" activity has shutdown.
        /// </summary>
        static public void CloseAll()
        {
            SSClient.Stop();
            SSServer.Stop();
            SSLocalLoggerRedirect.Stop();
        }

        static private void AdvertiseLogger(CalroVan.InterfaceBase ifBase, DialogAvailableDevices.DeviceTransportType TransportType, string LoggerName)
        {
            // A BLE logger is advertised straight away; the WiFi discovery step below applies only
            // to other transports.
            if (TransportType == DialogAvailableDevices.DeviceTransportType.BLE)
            {
                SSLocalLoggerRedirect.Start(LoggerName);
                return;
            }

            // Advertises nothing if the interface cannot be opened.
            if (!ifBase.Open())
                return;

            // Advertises only after the logger's own WiFi discovery has been turned off, so
            // discovery replies come only from this computer.
            if (ifBase.DisableWiFiDiscovery(true))
                SSLocalLoggerRedirect.Start(LoggerName);

            ifBase.Close();
        }
    }
}
