using System.Windows.Forms;
using System.Net.Sockets;
using EasySense_Software.SocketExtensions;
using System.Collections;
using System;
using System.Text;
using System.IO;

/*
 * This class handles connecting to a known shared logger.
 */

namespace EasySense_Software
{
    /// <summary>
    /// Reads frames from a shared logger on the UI timer. Each frame is an 8-byte big-endian
    /// length, which counts itself, followed by a response byte and then the payload.
    /// </summary>
    static public class SSClient
    {
        static private bool             m_bStarted;
        static private Timer            m_timer;
        static private TcpClient        m_tcpClient;
        static private NetworkStream    m_nws;
        static private MainFrame        m_Parent;
        static private byte[]           _BytesLeft;
        static private bool             _InEvent;


        /// <summary>
        /// Default constructor - for this class it does all the construction stuff.
        /// </summary>
        static SSClient()
        {
            m_bStarted    = false;
            m_timer       = new Timer();
            // 10 ms ticks keep latency low. Invoke blocks each tick until the UI has handled every
            // packet.
            m_timer.Interval = 10;   // Allow a quick turn around for the SimpleShare device
            m_timer.Tick += new System.EventHandler(m_timer_Tick);
            m_tcpClient   = null;
            m_nws         = null;
            m_Parent      = null;
            _BytesLeft    = null;
            _InEvent      = false;
        }

        /// <summary>
        /// This is the first function that needs to be called before we can go anywhere with this class.
        /// We use this class to pass back state changes.
        /// </summary>
        /// <param name="parent"></param>
        static public void SetParent(MainFrame parent)
        {
            m_Parent = parent;
        }

        /// <summary>
        /// This is the function that gets things started off when we know we can start to run.
        /// </summary>
        static public void Start(TcpClient tcpClient)
        {
            m_bStarted   = true;
            m_tcpClient  = tcpClient;
            m_nws        = m_tcpClient.GetStream();
            m_timer.Start();
        }

        /// <summary>
        /// Simply stop what we are doing.
        /// </summary>
        static public void Stop()
        {
            m_timer.Stop();
            m_bStarted = false;

            if (m_nws != null)
            {
                m_nws.Close();
                m_nws = null;
            }
            if (m_tcpClient != null)
            {
                m_tcpClient.Close();
                m_tcpClient = null;
            }
        }

        /// <summary>
        /// Return whether we're in this state or not.
        /// </summary>
        static public bool Started { get { return m_bStarted; } }

        /// <summary>
        /// Handle incoming data
        /// Incoming can be many frames at one time.
        /// </summary>
        static private void m_timer_Tick(object sender, EventArgs e)
        {
            // There might be a slow connection on this link - we don't want to get totally behind.
            if (_InEvent)
                return;
            // Timer ticks run on the UI thread, but Invoke and Write can still re-enter this
            // handler, so this flag skips any tick that overlaps one still running.
            _InEvent = true;
            try
            {

            // Test the socket has not been disconnected - send a close if so.
            if (!m_tcpClient.Client.IsSocketConnected())
            {
                m_timer.Stop();
                // BeginInvoke does not wait, so the close can run after this tick has returned.
                m_Parent.BeginInvoke(m_Parent.m_DoSSClient_Close);
                _InEvent = false;
                return;
            }

            int    nBytesAvailable = m_tcpClient.Available;

            if (nBytesAvailable == 0)
            {
                _InEvent = false;
                return;
            }

            int     nLeftOverSize = 0;
            if (_BytesLeft != null)
                nLeftOverSize = _BytesLeft.Length;

            // Bytes held back from the last tick come first, followed by the new data. For
            // example, 5 held bytes plus 20 available gives a 25-byte buffer with the new data
            // read in at offset 5.
            byte[]    BytesReceived = new byte[nLeftOverSize + nBytesAvailable];
            if (_BytesLeft != null)
            {
                Array.Copy(_BytesLeft, 0, BytesReceived, 0, nLeftOverSize);
                _BytesLeft = null;
            }

            m_nws.Read(BytesReceived, nLeftOverSize, nBytesAvailable);

            // Extract the packets.
            ArrayList    alPackets = ParseFrameIntoPackets(BytesReceived);

            foreach (byte[] Packet in alPackets)
            {
                // Invoke blocks until the UI has handled the packet, so packets are handled in the
                // order they arrive.
                m_Parent.Invoke(m_Parent.m_DoSSClient_Event, new object[] { Packet });

                if (Packet[8] != 0) // byte[0..7] is 64-bit length, and byte[8] is the response.
                {
                    // A nonzero response byte tells the sender to wait for "Done". A write error
                    // is ignored, and the dropped link is picked up on a later tick.
                    byte[]     b = UTF8Encoding.UTF8.GetBytes("Done");
                    try { m_nws.Write(b, 0, b.Length); } catch (IOException) { }
                }
            }
            }
            finally
            {
                _InEvent = false;
            }
        }

        static private ArrayList ParseFrameIntoPackets(byte[] BytesReceived)
        {
            // Extract the packets.
            ArrayList   alPackets = new ArrayList();
            // A partial frame at the end is copied into _BytesLeft so the next tick can finish it.
            long        position = 0;
            byte[]      nLengthBuffer = new byte[8];
            long        nLength = 0;

            try
            {
                while (position < BytesReceived.Length)
                {
                    // Extract the overall length.
                    if (position + 8 > BytesReceived.Length)
                    {
                        // There are not enough available bytes here to get the length of this packet.
                        _BytesLeft = new byte[BytesReceived.Length - position];
                        Array.Copy(BytesReceived, position, _BytesLeft, 0, BytesReceived.Length - position);
                        break;
                    }

                    // Extract the first 8 UINT64 bytes at the start of this packet.
                    Array.Copy(BytesReceived, position, nLengthBuffer, 0, 8);
                    // The length arrives big-endian and BitConverter reads little-endian here,
                    // hence the reverse. For example, 00 00 00 00 00 00 00 0C gives 12.
                    Array.Reverse(nLengthBuffer);
                    nLength = BitConverter.ToInt64(nLengthBuffer, 0);

                    // A packet holds at least the 8 length bytes and the response byte.
                    if (nLength < 9)
                        break;

                    // Is there enough length left to read this packet completely?
                    if (nLength > BytesReceived.Length - position)
                    {
                        _BytesLeft = new byte[BytesReceived.Length - position];
                        Array.Copy(BytesReceived, position, _BytesLeft, 0, BytesReceived.Length - position);
                        break;
                    }

                    // Extract it.
                    byte[]     tmp = new byte[nLength];

                    Array.Copy(BytesReceived, position, tmp, 0, nLength);

                    alPackets.Add(tmp);

                    position += nLength;
                }

                return alPackets;
            }
            catch
            {
                // Return what we have so far.
                return alPackets;
            }
        }

        /// <summary>
        /// Test whether the underlying object is has gone this connection on us.
        /// This code was derived from various websites and forums, but specifically:
        /// 
        /// http://www.indigorose.com/forums/threads/97428-C-IsConnected-Function-For-Sockets
        /// </summary>
        /// <returns></returns>
        static private bool IsConnected()
        {
            if (m_tcpClient.Connected == false)
                return false;

            if ((m_tcpClient.Client.Poll(0, SelectMode.SelectWrite)) && (!m_tcpClient.Client.Poll(0, SelectMode.SelectError)))
                return true;
            return false;
        }
    }
}
