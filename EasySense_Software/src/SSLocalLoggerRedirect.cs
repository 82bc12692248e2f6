using System.Net;                       // For IPAddress
using System.Net.Sockets;               // For UDP
using System.Collections;               // For ArrayList
using System.Threading;                 // For thread stuff
using System.Text;          // For UTF8Encoding

/*
 * On this public class, we don't do very much, it return immediately and the caller should simple continue.
 * The thread will then send messages over the UDP interface to the list of listeners.
 */

namespace EasySense_Software
{
    /// <summary>
    /// Answers UDP discovery requests on port 8888 of every local IPv4 address from a background
    /// thread; Start and Stop are meant to be called in pairs.
    /// </summary>
    static public class SSLocalLoggerRedirect
    {
        static string  m_strAdvertiseName;
        static bool    m_bStop;
        static Thread  m_thread;
        static bool    m_bPaused;

        /// <summary>
        /// Default constructor for this object.
        /// </summary>
        static SSLocalLoggerRedirect()
        {
            m_thread        = null;
        }

        /// <summary>
        /// This is the first call that must be made after the SetIf function.
        /// </summary>
        static public void Start(string strAdvertiseName)
        {
            m_strAdvertiseName = strAdvertiseName;
            m_bStop            = false;
            m_bPaused          = false;
            // Starting without a Stop first would leave the earlier thread running with no
            // reference left to join it.
            m_thread           = new Thread(ThreadProc);

            m_thread.Start();
        }

        /// <summary>
        /// This is function that shuts down the rest of this thread.
        /// </summary>
        static public void Stop()
        {
            if (m_thread != null)
            {
                m_bStop = true;
                // Blocks until the loop sees m_bStop, which can take up to 250 ms of sleep plus
                // any receive in progress.
                m_thread.Join();
                m_thread = null;
            }
        }

        /// <summary>
        /// Sometimes, we have to do USB communications, and if we are in here, we would get in the way of these communications.
        /// </summary>
        static public void Pause() { m_bPaused = true; }
        /// <summary>
        /// Resume after a pause.
        /// </summary>
        static public void Resume() { m_bPaused = false; }


        static private void ThreadProc()
        {
            IPAddress[]       IPs = SSAddresses.Local();
            ArrayList         alList = new ArrayList();

            foreach (IPAddress ipaLocal in IPs)
            {
                if (ipaLocal.AddressFamily != AddressFamily.InterNetwork)
                    continue;

                alList.Add(ipaLocal);
            }

            UdpClient[]  UDPs = new UdpClient[alList.Count];
            
            for (int i=0; i<UDPs.Length; i++)
            {
                IPAddress         ipaLocal = (IPAddress)alList[i];
                IPEndPoint        ipe = new IPEndPoint(ipaLocal, 8888);

                // Binding fails if another socket already holds port 8888 on that address.
                UDPs[i] = new UdpClient(ipe);
            }

            IPEndPoint       ipepSender = new IPEndPoint(IPAddress.Any, 0);

            while (!m_bStop)
            {
                int              nPacketsRead = 0;

                foreach (UdpClient udp in UDPs)
                {
                    if (udp.Available == 0)
                        continue;

                    nPacketsRead++;
                    byte[]           receiveBytes = udp.Receive(ref ipepSender);
                    string           returnData;

                    // Only 8-byte requests ("MIRORIA0", "MIRORIA2") are answered. A packet that
                    // arrives while paused is read and then thrown away, so it is not handled
                    // after resuming.
                    if (receiveBytes.Length != 8)
                        continue;

                    if (m_bPaused)
                        continue;

                    returnData = Encoding.UTF8.GetString(receiveBytes);

                    SendReply(returnData, udp, ipepSender);
                }

                // Sleeps only when every socket was idle, so a burst of requests is handled
                // without delay.
                if (nPacketsRead == 0)
                    Thread.Sleep(250);
            }

            foreach (UdpClient udp in UDPs)
                udp.Close();
        }

        static private void SendReply(string strRequest, UdpClient udp, IPEndPoint ipepSender)
        {
            // The reply buffer is fixed at 128 bytes. An address plus a long share name can
            // overflow it, which throws on this thread.
            byte[]  b = new byte[128];

            if (strRequest == "MIRORIA0")
            {
                IPEndPoint    ipeServer = (IPEndPoint)udp.Client.LocalEndPoint;
                string        strHost = ipeServer.Address.ToString();

                // "MIRORIA0" reply: header, address, share name and two battery bytes, with each text
                // field ending in a 0 byte. Characters are cut down to one byte each.
                b[0] = (byte)'D';           b[1]  = (byte)'H';          b[2]  = (byte)'G';          b[3]  = (byte)'1';
                b[4] = (byte)0;             b[5]  = (byte)'0';          b[6]  = (byte)0;
                int nIndex = 7;
                for (int i=0; i<strHost.Length; i++)
                    b[nIndex++] = (byte)strHost[i];
                b[nIndex++]  = 0;

                for (int i=0; i<m_strAdvertiseName.Length; i++)
                    b[nIndex++] = (byte)m_strAdvertiseName[i];
                b[nIndex++] = 0;

                b[nIndex++] = 32;   // Just a guess at the current level - read the battery routine for that answer.
                b[nIndex++] = 16;   // External battery%

                // The reply goes back to the address and port the request came from.
                udp.Send(b, nIndex, ipepSender);
            }
            else if (strRequest == "MIRORIA2")
            {
                IPEndPoint    ipeServer = (IPEndPoint)udp.Client.LocalEndPoint;
                string        strHost = ipeServer.Address.ToString();

                // "MIRORIA2" reply: header, then this socket's address, then fixed bytes.
                b[0] = (byte)'D';           b[1]  = (byte)'H';          b[2]  = (byte)'G';          b[3]  = (byte)'3';
                b[4] = (byte)0;
                int nIndex = 5;
                for (int i=0; i<strHost.Length; i++)
                    b[nIndex++] = (byte)strHost[i];
                b[nIndex++]  = 0;
                b[nIndex++] = (byte)'9';    b[nIndex++] = (byte)'0';    b[nIndex++] = (byte)'0';    b[nIndex++] = (byte)'0';
                b[nIndex++] = (byte)0;      b[nIndex++] = (byte)'0';

                udp.Send(b, nIndex, ipepSender);
            }
        }
    }
}
