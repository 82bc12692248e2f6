using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Stubs.Devices;
using TestSupport;
using Xunit;

namespace VisionWifi.Tests
{
    // The program's form, run in the test host against the WiFi module stand-in on "COM5:"; the
    // tests share the registry and the module port setting, so they run one at a time.
    public class VisionWifiTests : IDisposable
    {
        static readonly string Log;
        readonly WifiModule m_Module = new WifiModule("N");
        global::VisionWifi.VisionWifi m_Form;

        static VisionWifiTests()
        {
            string folder = Run.NewFolder();
            Log = Path.Combine(folder, "stub.log");
            // Mono keeps its registry under MONO_REGISTRY_PATH, so every test run gets a registry
            // of its own in the new folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            Environment.SetEnvironmentVariable("STUB_LOG", Log);
        }

        public VisionWifiTests()
        {
            // Passing false means a missing key is not an error; each test starts with no saved
            // networks, which the "saved" entry in W2 depends on.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\MIRORIA\Wifi Software", false);
            m_Module.Start(0);
            Environment.SetEnvironmentVariable("STUB_COM5", m_Module.Address);
        }

        public void Dispose()
        {
            // The form is closed the way a user would close it; this is skipped when a test never
            // started it or it was already closed.
            if (m_Form != null && !m_Form.IsDisposed)
                ((Button)Find("ExitButton")).PerformClick();
            m_Module.Dispose();
        }

        Control Find(string name)
        {
            // Searches nested controls too and takes the first match, so a missing name throws
            // instead of returning null.
            return m_Form.Controls.Find(name, true)[0];
        }

        static void Pump(Func<bool> done)
        {
            // Everything runs on the test thread, so waiting must keep calling DoEvents or the
            // form's events and timers would never run; 15 s is the limit.
            DateTime deadline = DateTime.Now.AddSeconds(15);
            while (!done())
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        void Start()
        {
            m_Form = new global::VisionWifi.VisionWifi();
            m_Form.Show();
            // The status shows empty, "Initialising" and "Joining..." texts during start-up; once
            // it shows anything else, scanning and any rejoin from the registry are done.
            Pump(() => Find("StatusLabel").Text != "" && Find("StatusLabel").Text != "Initialising" &&
                       !Find("StatusLabel").Text.StartsWith("Joining"));
        }

        /// <summary>Picks the network in the list and presses Connect, answering the password dialog.</summary>
        void Choose(string ssid, string password)
        {
            ListBox list = (ListBox)Find("NetworksListbox");
            // Items look like "Lab  (WPA2-PSK)", so matching the name plus a space keeps "Lab"
            // from matching a longer name; with no match FindIndex gives -1 and the selection is
            // cleared.
            list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(s => s.StartsWith(ssid + " "));
            // PerformClick does not return while the modal dialog is open, so the answer has to
            // come from a timer that ticks inside the dialog's own message loop.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                PasswordDialog dialog = Application.OpenForms.OfType<PasswordDialog>().FirstOrDefault();
                if (dialog == null || !dialog.Visible)
                    return;
                // Stopped before answering so later ticks leave any following dialog alone.
                timer.Stop();
                dialog.PassphraseTextbox.Text = password;
                dialog.DialogResult = DialogResult.OK;
            };
            timer.Start();
            ((Button)Find("ConnectButton")).PerformClick();
            timer.Dispose();
        }

        TcpClient Client(string localAddress)
        {
            TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Parse(localAddress), 0));
            string[] server = m_Module.ServerAddress(8000).Split(':');
            client.Connect(server[0], int.Parse(server[1]));
            return client;
        }

        static byte[] Frame(params byte[] payload)
        {
            // The header is the payload length as 8 bytes in the host's byte order: the 5-byte AW
            // payload gives a 13-byte frame and the 2-byte AQ payload a 10-byte one, matching the
            // counts written below.
            return BitConverter.GetBytes((ulong)payload.Length).Concat(payload).ToArray();
        }

        /// <summary>Reads one MiroriaPacket frame (8-byte length, then the payload) while the form runs.</summary>
        static byte[] ReadFrame(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            byte[] head = Read(stream, 8);
            return Read(stream, (int)BitConverter.ToUInt64(head, 0));
        }

        static byte[] Read(NetworkStream stream, int count)
        {
            byte[] data = new byte[count];
            int done = 0;
            Pump(() =>
            {
                // Reads only what has arrived, so Pump keeps the form running between pieces; done
                // lives in the closure and carries over between calls.
                while (done < count && stream.DataAvailable)
                    done += stream.Read(data, done, count - done);
                return done == count;
            });
            return data;
        }

        // W1: the start opens the module and lists the networks in reach.
        [Fact]
        public void StartListsTheNetworksInReach()
        {
            Start();
            Assert.Equal("Choose a network", Find("StatusLabel").Text);
            // Names and security types are separated by two spaces.
            Assert.Equal(new[] { "Lab  (WPA2-PSK)", "Office  (WEP)", "Campus  (WPA2-ENTERPRISE)", "Guest  (NONE)" },
                ((ListBox)Find("NetworksListbox")).Items.Cast<string>());
        }

        // W2: the chosen network and its password reach the module and the registry, and the next
        // start joins it again from what the registry kept.
        [Fact]
        public void ChosenNetworkIsJoinedSavedAndJoinedAgainAtTheNextStart()
        {
            Start();
            Choose("Lab", "lab-pass-1");
            // The status joins the network name and the module's server address.
            Assert.Equal("Joined Lab  127.0.0.1:8000", Find("StatusLabel").Text);
            Assert.Equal("Lab", m_Module.JoinedSsid);
            const string key = @"HKEY_LOCAL_MACHINE\Software\MIRORIA\Wifi Software\Current Version";
            Assert.Equal("Lab", Registry.GetValue(key, "NET00_SSID", null));
            Assert.Equal("lab-pass-1", Registry.GetValue(key, "NET00_PASSWORD", null));
            Assert.Equal("WPA2-PSK", Registry.GetValue(key, "NET00_ENCRYPTION", null));

            ((Button)Find("ExitButton")).PerformClick();
            // A new form on the same module and registry; with the NET00 values kept, it rejoins
            // Lab without Choose being called.
            Start();
            Assert.Equal("Lab", m_Module.JoinedSsid);
            Assert.Equal("Lab  (WPA2-PSK, saved)", ((ListBox)Find("NetworksListbox")).Items[0]);
        }

        // W2: an enterprise network's CA certificate, in a folder of the USB disk, is picked through
        // the file dialog (the folder listed by its own name), kept and sent to the module.
        [Fact]
        public void CertificateInAUsbDiskFolderIsPickedAndSent()
        {
            Directory.CreateDirectory("/USB Disk/Wifi Certificates");
            // The unique contents prove the bytes the module holds came from this file.
            File.WriteAllText("/USB Disk/Wifi Certificates/campus-ca.der", "CA " + Guid.NewGuid());
            Start();
            ListBox list = (ListBox)Find("NetworksListbox");
            list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(s => s.StartsWith("Campus "));
            bool added = false;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // The last visible form other than the main one is the dialog currently waiting
                // for an answer.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != m_Form);
                if (dialog is PasswordEapDialog)
                {
                    ((PasswordEapDialog)dialog).UserTextbox.Text = "student";
                    ((PasswordEapDialog)dialog).PasswordTextbox.Text = "campus-pass";
                    dialog.DialogResult = DialogResult.OK;
                }
                else if (dialog is CertsDialog && !added)
                {
                    added = true;
                    // BeginInvoke posts the click so this tick returns before the file dialog
                    // opens modally from it; added makes the next CertsDialog tick press OK
                    // instead of adding again.
                    dialog.BeginInvoke((MethodInvoker)((Button)dialog.Controls.Find("CACertAddButton", true)[0]).PerformClick);
                }
                else if (dialog is CertsDialog)
                    dialog.DialogResult = DialogResult.OK;
                else if (dialog is FileDialog)
                {
                    FileDialog files = (FileDialog)dialog;
                    // The folder is looked up among the children of the first root node by its own
                    // name.
                    files.tvDir.SelectedNode = files.tvDir.Nodes[0].Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == "Wifi Certificates");
                    ((ListBox)files.Controls.Find("lbFiles", true)[0]).SelectedItem = "campus-ca.der";
                    files.DialogResult = DialogResult.OK;
                }
            };
            timer.Start();
            ((Button)Find("ConnectButton")).PerformClick();
            timer.Dispose();

            Assert.Equal("Campus", m_Module.JoinedSsid);
            // Certificate slot 0 must hold exactly the file's bytes.
            Assert.Equal(File.ReadAllBytes("/USB Disk/Wifi Certificates/campus-ca.der"), m_Module.Certificate(0));
        }

        /// <summary>
        /// A password other than the one that joins Lab in W2 leaves the module unjoined, and the
        /// status reports the failure.
        /// </summary>
        [Fact]
        public void WrongPasswordDoesNotJoin()
        {
            Start();
            Choose("Lab", "guess");
            Assert.Null(m_Module.JoinedSsid);
            Assert.Equal("Could not join Lab", Find("StatusLabel").Text);
        }

        // W3: the first client is the controller, a second one a viewer; the controller leaving
        // promotes nobody.
        [Fact]
        public void FirstClientControlsAndTheSecondViews()
        {
            Start();
            // Guest has no encryption, so an empty password is given.
            Choose("Guest", "");
            using (TcpClient controller = Client("127.0.0.1"))
            using (TcpClient viewer = Client("127.0.0.2"))
            {
                Pump(() => Find("ClientsLabel").Text == "Controller 127.0.0.1, 1 viewer(s)");
                controller.Close();
                // The remaining viewer is not promoted when the controller closes.
                Pump(() => Find("ClientsLabel").Text == "No controller");
            }
        }

        // W4: the controller's AW starts a fast log from the PIC stream, whose blocks reach the
        // controller and the viewer; AQ stops it.
        [Fact]
        public void FastLogStreamsSamplesToControllerAndViewer()
        {
            Start();
            Choose("Guest", "");
            using (TcpClient controller = Client("127.0.0.1"))
            using (TcpClient viewer = Client("127.0.0.2"))
            {
                Pump(() => Find("ClientsLabel").Text.EndsWith("1 viewer(s)"));
                controller.GetStream().Write(Frame((byte)'A', (byte)'W', 0x01, 0x10, 0x01), 0, 13);   // channel 1, 1 ms

                byte[] block = ReadFrame(controller);
                // 512 bytes are 256 16-bit samples, the block size the stub log records below.
                Assert.Equal(512, block.Length);
                // the stand-in's 1 s triangle wave: sample n at n ms
                for (int n = 0; n < 256; n++)
                    Assert.Equal(n * 1000 * 4095 / 500000, BitConverter.ToUInt16(block, 2 * n));
                // The viewer receives the same block as the controller.
                Assert.Equal(block, ReadFrame(viewer));

                controller.GetStream().Write(Frame((byte)'A', (byte)'Q'), 0, 10);
                Pump(() => !Find("ClientsLabel").Text.Contains("fast log"));
            }
            Assert.Contains("VisionStreamStart mask 01 interval 1000us block 512", File.ReadAllLines(Log));
            Assert.Contains("VisionStreamStop", File.ReadAllLines(Log));
        }

        // MiroriaPacket framing: a viewer's command is not obeyed, and a frame or a header that
        // comes in two pieces is put together.
        [Fact]
        public void OnlyTheControllersFramesAreObeyedEvenWhenSplit()
        {
            Start();
            Choose("Guest", "");
            using (TcpClient controller = Client("127.0.0.1"))
            using (TcpClient viewer = Client("127.0.0.2"))
            {
                Pump(() => Find("ClientsLabel").Text.EndsWith("1 viewer(s)"));
                byte[] start = Frame((byte)'A', (byte)'W', 0x01, 0x10, 0x01);
                viewer.GetStream().Write(start, 0, start.Length);
                // A fixed 500 ms pause gives the form time to act on the viewer's frame before
                // checking that it did not.
                DateTime wait = DateTime.Now.AddMilliseconds(500);
                Pump(() => DateTime.Now > wait);
                Assert.DoesNotContain("fast log", Find("ClientsLabel").Text);

                // The first 10 bytes are the whole header plus 2 payload bytes; the last 3 follow
                // after a pause, and a 512-byte block proves the frame was put together.
                controller.GetStream().Write(start, 0, 10);
                wait = DateTime.Now.AddMilliseconds(300);
                Pump(() => DateTime.Now > wait);
                controller.GetStream().Write(start, 10, start.Length - 10);
                Assert.Equal(512, ReadFrame(controller).Length);

                // a header cut short, alone and after a whole frame, waits for its rest
                byte[] stop = Frame((byte)'A', (byte)'Q');
                // Only 5 of the 8 header bytes, so the length itself is incomplete.
                controller.GetStream().Write(stop, 0, 5);
                wait = DateTime.Now.AddMilliseconds(300);
                Pump(() => DateTime.Now > wait);
                controller.GetStream().Write(stop, 5, stop.Length - 5);
                Pump(() => !Find("ClientsLabel").Text.Contains("fast log"));
                // A whole AW frame followed by 3 header bytes of AQ in one write: the form must
                // start the log and keep those 3 bytes until the rest arrives.
                controller.GetStream().Write(start.Concat(stop.Take(3)).ToArray(), 0, start.Length + 3);
                Pump(() => Find("ClientsLabel").Text.Contains("fast log"));
                controller.GetStream().Write(stop, 3, stop.Length - 3);
                Pump(() => !Find("ClientsLabel").Text.Contains("fast log"));
            }
        }
    }
}
