// Stand-in for the network side of a WiFi data logger: its discovery on UDP 8888 and the TCP
// link a program opens to it (DialogAvailableDevices in EasySense, 002). The logger's readings
// still come over its serial port (LoggerDevice, STUB_COMn); this part only lets the program
// find the logger on the network and connect to it.
//   "MIRORIA0" -> "DHG1" 0 '0' 0 <address> 0 <name> 0 <battery> <external battery>
//   "MIRORIA2" -> "DHG3" 0 <address> 0 <TCP port> 0 '1'   ('1': a logger, not another PC)
// The TCP link takes connections and reads what comes until the program closes it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Devices
{
    public class NetworkLogger : IDisposable
    {
        readonly IPAddress m_ip;
        readonly string m_strName;
        UdpClient m_udp;
        TcpListener m_tcp;
        volatile bool m_bStop;

        public NetworkLogger(string strAddress, string strName)
        {
            m_ip = IPAddress.Parse(strAddress);
            m_strName = strName;
        }

        /// <summary>Connections taken on the TCP link so far.</summary>
        public int Connections { get; private set; }

        public int TcpPort { get { return ((IPEndPoint)m_tcp.LocalEndpoint).Port; } }

        public void Start()
        {
            m_tcp = new TcpListener(m_ip, 0);
            m_tcp.Start();
            m_udp = new UdpClient(new IPEndPoint(m_ip, 8888));
            new Thread(Discovery) { IsBackground = true }.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            Console.WriteLine("logger " + m_strName + " answers discovery at " + m_ip + ":8888, link at port " + TcpPort);
        }

        void Discovery()
        {
            IPEndPoint ipeFrom = new IPEndPoint(IPAddress.Any, 0);
            while (!m_bStop)
            {
                byte[] ab;
                try { ab = m_udp.Receive(ref ipeFrom); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                string str = Encoding.ASCII.GetString(ab);
                string strReply = null;
                if (str == "MIRORIA0")
                    strReply = "DHG1\0" + "0\0" + m_ip + "\0" + m_strName + "\0" + (char)80 + (char)0;
                else if (str == "MIRORIA2")
                    strReply = "DHG3\0" + m_ip + "\0" + TcpPort + "\0" + "1";
                if (strReply != null)
                {
                    byte[] abReply = Encoding.ASCII.GetBytes(strReply);
                    m_udp.Send(abReply, abReply.Length, ipeFrom);
                }
            }
        }

        void Accept()
        {
            while (!m_bStop)
            {
                TcpClient client;
                try { client = m_tcp.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                Connections++;
                new Thread(() =>
                {
                    byte[] ab = new byte[256];
                    try
                    {
                        using (client)
                            while (client.GetStream().Read(ab, 0, ab.Length) > 0) { }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }
        }

        public void Dispose()
        {
            m_bStop = true;
            m_udp.Close();
            m_tcp.Stop();
        }
    }
}
