using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EasySense_Software;
using EasySenseStart.Tests;
using TestSupport;
using Xunit;

namespace EasySenseShare.Tests
{
    /// <summary>
    /// E20 from the viewer's side: EasySense's main window finds a computer that shares its logger
    /// in DialogAvailableDevices, views it (SSButton, SSClient) and follows the frames that
    /// computer sends, made the way SSServer makes them (SSSerialise).
    /// </summary>
    public class EasySenseShareTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// The computer that shares its logger: answers discovery where the viewer asks (AppConfig
        /// ShareDiscoveryAddress) as SSLocalLoggerRedirect does ('0': another computer, not a
        /// logger), takes the viewer's link and sends it frames; a frame that asks for an answer
        /// must get "Done" back, as SSServer waits for.
        /// </summary>
        sealed class Sharer : IDisposable
        {
            readonly UdpClient m_udp;
            readonly TcpListener m_tcp;
            TcpClient m_viewer;

            public Sharer(string strName)
            {
                m_tcp = new TcpListener(IPAddress.Loopback, 0);
                m_tcp.Start();
                m_udp = new UdpClient(new IPEndPoint(SSAddresses.Discovery()[0], 8888));
                int nPort = ((IPEndPoint)m_tcp.LocalEndpoint).Port;
                new Thread(() =>
                {
                    IPEndPoint ipe = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        while (true)
                        {
                            string str = Encoding.ASCII.GetString(m_udp.Receive(ref ipe));
                            string strReply = str == "MIRORIA0" ? "DHG1\0" + "0\0" + "127.0.0.1\0" + strName + "\0" + (char)32 + (char)16
                                            : str == "MIRORIA2" ? "DHG3\0" + "127.0.0.1\0" + nPort + "\0" + "0" : null;
                            if (strReply != null)
                                m_udp.Send(Encoding.ASCII.GetBytes(strReply), strReply.Length, ipe);
                        }
                    }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                }) { IsBackground = true }.Start();
            }

            public void Send(byte[] abFrame)
            {
                if (m_viewer == null)
                    m_viewer = m_tcp.AcceptTcpClient();
                m_viewer.GetStream().Write(abFrame, 0, abFrame.Length);
                if (abFrame[8] == 0)
                    return;
                EasySense.Pump(() => m_viewer.Available >= 4, 5000);
                byte[] ab = new byte[4];
                Assert.Equal(4, m_viewer.GetStream().Read(ab, 0, 4));
                Assert.Equal("Done", Encoding.ASCII.GetString(ab));
            }

            public void Dispose()
            {
                m_udp.Close();
                m_tcp.Stop();
                if (m_viewer != null)
                    m_viewer.Close();
            }
        }

        /// <summary>
        /// The main window at its home screen views the sharer: the connection item, the sharer
        /// picked in the device list once the scan is over. Then runs the test and leaves the link.
        /// </summary>
        static void Viewing(Action<MainFrame, Sharer> test)
        {
            MainFrame mf = EasySense.Home();        // reads AppConfig first: the sharer answers at its address
            using (Sharer sharer = new Sharer("Lab PC"))
            {
                try
                {
                    EasySense.Answer(DialogResult.OK, f =>
                    {
                        ListBox lb = (ListBox)EasySense.Field(f, "listBox1");
                        Button ok = (Button)EasySense.Field(f, "button1");
                        EasySense.Pump(() => lb.Items.Count > 0 && ok.Enabled, 5000);
                        lb.SelectedIndex = 0;
                    });
                    mf.menuConnect_Click(null, EventArgs.Empty);
                    Assert.Equal("Viewing (Lab PC)", mf.m_tsmiConnection.Text);
                    test(mf, sharer);
                }
                finally
                {
                    SSClient.Stop();
                    SSButton.SetState(mf.m_if);
                }
            }
        }

        // E20: the viewer follows the sharer into EasyLog, shows its graph set-up and takes the
        // readings logged there; its graph is drawn before the readings come, so that each new
        // point is drawn into it (it stayed blank: Mono invalidated the mode's panels, not the
        // graph inside them)
        [Fact]
        public void ViewerFollowsModeChangeAndGetsData()
        {
            Viewing((mf, sharer) =>
            {
                sharer.Send(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_EasyLog));
                Assert.IsType<Mode_GraphEasyLog>(EasySense.Mode(mf));
                SSSerialise.NewGraphChannel[] ach =
                {
                    new SSSerialise.NewGraphChannel("Temperature", "C", 0, 110, 1, (CalroVan.InterfaceBase.SensorClass)3),
                    new SSSerialise.NewGraphChannel("Light", "lux", 0, 1000, 0, (CalroVan.InterfaceBase.SensorClass)5),
                };
                sharer.Send(SSSerialise.SeNewGraphSetup(new SSSerialise.NewGraphSampleSetup(DS.DataModeType.Continuous, 100, TimeSpan.FromMilliseconds(100)), ach));
                EasySense.Pump(() => false, 500);
                Control graph = ((Control)EasySense.Field(EasySense.Mode(mf), "m_graphical")).Controls[0];
                Assert.NotEqual(Rectangle.Empty, (Rectangle)EasySense.Field(graph, "m_rectGraphArea"));

                sharer.Send(SSSerialise.SeGraphStartLogging(SSSerialise.StartLoggingType.RealTime));
                for (int i = 0; i < 4; i++)
                    sharer.Send(SSSerialise.SeGraphNewSamplePoint(new SSSerialise.NewGraphSamplePoint(i, 0, new float[] { 20 + i, 500 - 10 * i })));
                EasySense.Pump(() => ((ChannelInfo)DS.alChannelInfo[0]).nDataSize == 4, 3000);
                Assert.Equal(new[] { "Temperature C: 20 21 22 23", "Light lux: 500 490 480 470" }, EasySense.Channels());
                Assert.False(mf.m_tsbStart.Enabled);     // logging is the sharer's

                // back home with the sharer: the viewer's home screen starts no mode of its own
                sharer.Send(SSSerialise.SeNewMode(SSSerialise.NewMode.Home));
                Control home = (Control)EasySense.Field(EasySense.Mode(mf), "m_nodata");
                Assert.False(((Button[])EasySense.Field(home, "m_abtn"))[(int)ViewNoData.ResultType.EasyLog].Enabled);
            });
        }

        // a viewer follows the sharer into a mode without opening a logger of its own (without
        // one, the open ended the program: "No logger found", then the device reset)
        [Fact]
        public void ViewerOpensNoLoggerOfItsOwn()
        {
            string strLog = Path.Combine(Run.NewFolder(), "stub.log");
            string strWas = Environment.GetEnvironmentVariable("STUB_LOG");
            Viewing((mf, sharer) =>
            {
                Environment.SetEnvironmentVariable("STUB_LOG", strLog);     // the serial stand-in notes each open
                System.Collections.Generic.List<string> dialogs = new System.Collections.Generic.List<string>();
                System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
                t.Interval = 200;
                t.Tick += delegate                       // none is expected: each one shown is noted and closed
                {
                    foreach (Form f in Application.OpenForms)
                        if (!(f is MainFrame) && f.Visible && f.TopLevel)
                        {
                            dialogs.Add(f.Text);
                            f.Close();
                            return;
                        }
                };
                t.Start();
                try
                {
                    sharer.Send(SSSerialise.SeNewMode(SSSerialise.NewMode.Graph_EasyLog));
                    sharer.Send(SSSerialise.SeNewMode(SSSerialise.NewMode.Meters));
                    sharer.Send(SSSerialise.SeNewMode(SSSerialise.NewMode.Pictogram));
                    sharer.Send(SSSerialise.SeNewMode(SSSerialise.NewMode.Timing));
                    Assert.IsType<Mode_Timing>(EasySense.Mode(mf));
                }
                finally
                {
                    t.Stop();
                    Environment.SetEnvironmentVariable("STUB_LOG", strWas);
                }
                Assert.Empty(dialogs);
                Assert.DoesNotContain(File.Exists(strLog) ? File.ReadAllLines(strLog) : new string[0], l => l.StartsWith("CreateFile"));
            });
        }

        // the viewer's meter shows the sensor the sharer sends in its caption: the details come
        // after the section is shown, and Mono drew the caption it had at first ("2) ()")
        [Fact]
        public void ViewerMeterCaptionShowsSensor()
        {
            Viewing((mf, sharer) =>
            {
                sharer.Send(SSSerialise.SeNewMode(SSSerialise.NewMode.Meters));
                sharer.Send(SSSerialise.SeMetersNewSection(new SSSerialise.NewMeterSection(0, 3, false, 1)));
                EasySense.Pump(() => false, 500);
                SSSerialise.MeterChannelData[] amcd = new SSSerialise.MeterChannelData[8];
                for (int i = 0; i < amcd.Length; i++)
                    amcd[i] = new SSSerialise.MeterChannelData(i == 1 ? "Light" : "No Sensor", i == 1 ? "lux" : "%", 0,
                        (CalroVan.InterfaceBase.SensorClass)5, 412, 0, 1000, 400, 420, i != 1);
                sharer.Send(SSSerialise.SeMetersChannelData(amcd));
                EasySense.Pump(() => false, 500);
                Form section = ((ViewSectionBase[])EasySense.Field(EasySense.Mode(mf), "m_Sections"))[0];
                Assert.Equal("2) Light (lux)", section.Text);
                // the caption on the screen is the one a fresh showing of the section draws
                Bitmap bmpShown = Caption(section);
                section.Hide();
                section.Show();
                EasySense.Pump(() => false, 500);
                Bitmap bmpFresh = Caption(section);
                for (int x = 0; x < bmpFresh.Width; x++)
                    for (int y = 0; y < bmpFresh.Height; y++)
                        Assert.Equal(bmpFresh.GetPixel(x, y), bmpShown.GetPixel(x, y));
            });
        }

        /// <summary>A viewer's end of the link to SSServer: counts the frames, answers those that ask.</summary>
        sealed class Link : IDisposable
        {
            readonly TcpClient m_tcp = new TcpClient();
            public int Frames;
            public bool Closed;

            public Link()
            {
                m_tcp.Connect(IPAddress.Loopback, 9000);
                new Thread(() =>
                {
                    NetworkStream ns = m_tcp.GetStream();
                    byte[] ab = new byte[65536];
                    try
                    {
                        while (Read(ns, ab, 8))
                        {
                            int nLength = ab[6] * 256 + ab[7];
                            if (!Read(ns, ab, nLength - 8))
                                break;
                            if (ab[0] != 0)            // byte 8 of the frame: answer wanted
                                ns.Write(Encoding.ASCII.GetBytes("Done"), 0, 4);
                            Frames++;
                        }
                    }
                    catch (IOException) { }
                    catch (ObjectDisposedException) { }
                    Closed = true;
                }) { IsBackground = true }.Start();
            }

            static bool Read(NetworkStream ns, byte[] ab, int nCount)
            {
                for (int n = 0; n < nCount; )
                {
                    int nGot = ns.Read(ab, n, nCount - n);
                    if (nGot <= 0)
                        return false;
                    n += nGot;
                }
                return true;
            }

            public void Dispose()
            {
                m_tcp.Close();
            }
        }

        // a second viewer joining the sharer's meters leaves the first one linked: the server
        // judged every viewer by the answer to the new viewer's frames, and the first one, last
        // sent readings that ask for none, was dropped
        [Fact]
        public void SecondViewerLeavesFirstLinked()
        {
            MainFrame mf = EasySense.Home();
            SSServer.Start();
            try
            {
                EasySense.Call(mf, "ChangeToMeters");      // readings to the viewers every 0.5 s
                using (Link first = new Link())
                {
                    EasySense.Pump(() => first.Frames > 3, 5000);
                    Link second = new Link();
                    EasySense.Pump(() => second.Frames > 3, 5000);
                    second.Dispose();
                    int nFrames = first.Frames;
                    EasySense.Pump(() => first.Frames > nFrames + 1, 3000);
                    Assert.False(first.Closed);
                    Assert.True(first.Frames > nFrames + 1);
                }
            }
            finally
            {
                mf.menuHome_Click(null, EventArgs.Empty);
                SSServer.Stop();
            }
        }

        static Bitmap Caption(Form section)
        {
            Rectangle r = section.Parent.RectangleToScreen(section.Bounds);
            Bitmap bmp = new Bitmap(r.Width, section.Bounds.Height - section.ClientSize.Height);
            using (Graphics g = Graphics.FromImage(bmp))
                g.CopyFromScreen(r.X, r.Y, 0, 0, bmp.Size);
            return bmp;
        }
    }
}
