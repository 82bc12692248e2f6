// Stand-in base for a device on a serial port of the handheld: it listens on 127.0.0.1 for the
// native coredll stand-in (stubs/native/coredll/serial.c), which connects when the program opens the
// port whose setting STUB_COMn names this listener. It unpacks the frames the port sends (data, baud
// rate, escape functions) and sends back plain bytes.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.Devices
{
    public abstract class SerialDevice : IDisposable
    {
        TcpListener m_Listener;
        Stream m_Stream;
        readonly object m_SendLock = new object();

        /// <summary>The baud rate the program last set on the port (0 before SetCommState).</summary>
        public uint BaudRate { get; private set; }

        /// <summary>Listens on 127.0.0.1 at the given port (0 picks a free one); returns the port.</summary>
        public int Start(int port)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Thread thread = new Thread(AcceptLoop);
            thread.IsBackground = true;
            thread.Start();
            return ((IPEndPoint)m_Listener.LocalEndpoint).Port;
        }

        /// <summary>The value of STUB_COMn that reaches this device.</summary>
        public string Address
        {
            get { return "127.0.0.1:" + ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_Listener.AcceptTcpClient();
                    client.NoDelay = true;
                    Serve(client);
                }
            }
            catch (Exception) { }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                m_Stream = client.GetStream();
                BaudRate = 0;
                OnOpen();
                byte[] head = new byte[5];
                try
                {
                    while (ReadExactly(head, 5))
                    {
                        int length = BitConverter.ToInt32(head, 1);
                        byte[] payload = new byte[length];
                        if (!ReadExactly(payload, length))
                            break;
                        switch ((char)head[0])
                        {
                            case 'D': OnData(payload); break;
                            case 'B': BaudRate = BitConverter.ToUInt32(payload, 0); break;
                            case 'E': OnEscape(BitConverter.ToUInt32(payload, 0)); break;
                        }
                    }
                }
                catch (IOException) { }
                OnClose();
                m_Stream = null;
            }
        }

        bool ReadExactly(byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = m_Stream.Read(buffer, done, count - done);
                if (n <= 0)
                    return false;
                done += n;
            }
            return true;
        }

        /// <summary>Sends bytes to the program, as the device's transmit line would.</summary>
        protected void Send(byte[] data)
        {
            Stream stream = m_Stream;
            if (stream == null)
                return;
            lock (m_SendLock)
            {
                try { stream.Write(data, 0, data.Length); }
                catch (IOException) { }
            }
        }

        protected virtual void OnOpen() { }
        protected virtual void OnClose() { }
        protected abstract void OnData(byte[] data);
        protected virtual void OnEscape(uint function) { }

        public void Dispose()
        {
            if (m_Listener != null)
                m_Listener.Stop();
        }
    }
}
