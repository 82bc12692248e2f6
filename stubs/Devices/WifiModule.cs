// Stand-in for the WiFi module on the handheld's "COM5:": an AT-command modem. The "N" module talks
// at 115200 baud, the "B" module at 9600, "none" never answers; at another baud rate than its own it
// hears only noise and stays silent. It echoes what it hears until ATE0.
// It joins the networks of its list (Networks) with the key it was given, serves TCP on 127.0.0.1 for
// each server the program starts, and passes each client's bytes both ways:
//   AT+WS                   scan: "bssid,ssid,channel,type,rssi,security" per network, then OK
//   AT+WWPA=<passphrase>    WPA key;  AT+WWEP<n>=<key>  WEP key n
//   AT+WEAPCONF=<outer>,<inner>,<user>,<password>  enterprise login
//   AT+WEAP=<type>,<size>   then <size> raw bytes: certificate 0 CA, 1 client, 2 client key
//   AT+WA=<ssid>            join: "IP <address>", OK; ERROR for an unknown network or a wrong key
//   AT+NSTCP=<port>         TCP server: "CONNECT <cid>", OK. A client then gives
//                           "CONNECT <server cid> <client cid> <ip> <port>", its bytes come as
//                           ESC Z <cid> <4-digit length> <bytes>, and its end as "DISCONNECT <cid>"
//   ESC Z <cid> <4-digit length> <bytes>  from the program: bytes to that client
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Devices
{
    public class WifiModule : SerialDevice
    {
        public class Network
        {
            public string Bssid, Ssid, Security, User, Key;
            public int Channel;
            public Network(string bssid, string ssid, int channel, string security, string user, string key)
            {
                Bssid = bssid; Ssid = ssid; Channel = channel; Security = security; User = user; Key = key;
            }
        }

        /// <summary>The networks in reach; a WEP key is good at any key index.</summary>
        public readonly List<Network> Networks = new List<Network>
        {
            new Network("00:1a:2b:3c:4d:01", "Lab", 6, "WPA2-PSK", "", "lab-pass-1"),
            new Network("00:1a:2b:3c:4d:02", "Office", 11, "WEP", "", "12345"),
            new Network("00:1a:2b:3c:4d:03", "Campus", 1, "WPA2-ENTERPRISE", "student", "campus-pass"),
            new Network("00:1a:2b:3c:4d:04", "Guest", 3, "NONE", "", ""),
        };

        readonly uint m_Baud;
        readonly StringBuilder m_Line = new StringBuilder();
        bool m_Echo = true;
        string m_Passphrase = "", m_WepKey = "", m_EapUser = "", m_EapPassword = "";
        readonly Dictionary<int, byte[]> m_Certificates = new Dictionary<int, byte[]>();
        // raw bytes being collected after AT+WEAP or ESC Z, and what they are for
        List<byte> m_Raw;
        int m_RawLength;
        Action<byte[]> m_RawDone;
        List<byte> m_Escape;
        readonly object m_Lock = new object();
        readonly Dictionary<char, TcpListener> m_Servers = new Dictionary<char, TcpListener>();
        readonly Dictionary<char, TcpClient> m_Clients = new Dictionary<char, TcpClient>();
        readonly Dictionary<int, string> m_ServerAddresses = new Dictionary<int, string>();

        /// <summary>The network joined with AT+WA, or null.</summary>
        public string JoinedSsid { get; private set; }

        /// <param name="kind">"N", "B" or "none"</param>
        public WifiModule(string kind)
        {
            m_Baud = kind == "N" ? 115200u : kind == "B" ? 9600u : 0u;
        }

        /// <summary>Where a TCP client reaches the server the program started on this port (null before).</summary>
        public string ServerAddress(int port)
        {
            lock (m_Lock)
                return m_ServerAddresses.ContainsKey(port) ? m_ServerAddresses[port] : null;
        }

        /// <summary>The certificate of the given type (0 CA, 1 client, 2 key) last received, or null.</summary>
        public byte[] Certificate(int type)
        {
            lock (m_Lock)
                return m_Certificates.ContainsKey(type) ? m_Certificates[type] : null;
        }

        protected override void OnOpen()
        {
            m_Echo = true;
            m_Line.Length = 0;
            m_Raw = null;
            m_Escape = null;
        }

        protected override void OnClose()
        {
            Leave();
        }

        protected override void OnData(byte[] data)
        {
            if (m_Baud == 0 || BaudRate != m_Baud)
                return;
            if (m_Echo)
                Send(data);
            foreach (byte b in data)
                Take(b);
        }

        void Take(byte b)
        {
            if (m_Raw != null)
            {
                m_Raw.Add(b);
                if (m_Raw.Count == m_RawLength)
                {
                    byte[] raw = m_Raw.ToArray();
                    m_Raw = null;
                    m_RawDone(raw);
                }
                return;
            }
            if (m_Escape != null || b == 0x1B)
            {
                if (m_Escape == null)
                    m_Escape = new List<byte>();
                m_Escape.Add(b);
                if (m_Escape.Count == 2 && b != 'Z')
                    m_Escape = null;
                else if (m_Escape.Count == 7)
                {
                    char cid = (char)m_Escape[2];
                    string digits = Encoding.ASCII.GetString(m_Escape.GetRange(3, 4).ToArray());
                    int length;
                    m_Escape = null;
                    if (int.TryParse(digits, out length))
                        ReadRaw(length, bytes => ToClient(cid, bytes));
                }
                return;
            }
            if (b == '\n')
                return;
            if (b != '\r')
            {
                m_Line.Append((char)b);
                return;
            }
            string line = m_Line.ToString().Trim();
            m_Line.Length = 0;
            if (line.Length > 0)
            {
                string reply = Command(line);
                if (reply != null)
                    Reply(reply);
            }
        }

        void ReadRaw(int length, Action<byte[]> done)
        {
            if (length == 0)
            {
                done(new byte[0]);
                return;
            }
            m_Raw = new List<byte>();
            m_RawLength = length;
            m_RawDone = done;
        }

        /// <summary>Answers one command line; null when the answer comes later.</summary>
        string Command(string line)
        {
            int equals = line.IndexOf('=');
            string name = (equals < 0 ? line : line.Substring(0, equals)).ToUpperInvariant();
            string value = equals < 0 ? "" : line.Substring(equals + 1);
            switch (name)
            {
                case "AT": return "OK";
                case "ATE0": m_Echo = false; return "OK";
                case "ATE1": m_Echo = true; return "OK";
                case "ATV1": return "OK";
                case "AT+WS": return Scan();
                case "AT+WWPA": m_Passphrase = value; return "OK";
                case "AT+WEAPCONF":
                {
                    string[] fields = value.Split(new char[] { ',' }, 4);
                    if (fields.Length < 4)
                        return "ERROR";
                    m_EapUser = fields[2];
                    m_EapPassword = fields[3];
                    return "OK";
                }
                case "AT+WEAP":
                {
                    string[] fields = value.Split(',');
                    int type, size;
                    if (fields.Length < 2 || !int.TryParse(fields[0], out type) || !int.TryParse(fields[1], out size) || size < 0)
                        return "ERROR";
                    ReadRaw(size, bytes => { lock (m_Lock) m_Certificates[type] = bytes; Reply("OK"); });
                    return null;
                }
                case "AT+WA": return Join(value);
                case "AT+NSTCP": return StartServer(value);
            }
            if (name.StartsWith("AT+WWEP") && name.Length == 8 && name[7] >= '1' && name[7] <= '4')
            {
                m_WepKey = value;
                return "OK";
            }
            return "ERROR";
        }

        string Scan()
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < Networks.Count; i++)
            {
                Network n = Networks[i];
                // signal strength falls off with each network further down the list
                text.AppendFormat("{0},{1},{2},INFRA,{3},{4}\r\n", n.Bssid, n.Ssid, n.Channel, -40 - 9 * i, n.Security);
            }
            return text + "OK";
        }

        string Join(string ssid)
        {
            Leave();
            Network n = Networks.Find(x => x.Ssid == ssid);
            if (n == null)
                return "ERROR";
            bool keyOk;
            if (n.Security == "NONE")
                keyOk = true;
            else if (n.Security == "WEP")
                keyOk = m_WepKey == n.Key;
            else if (n.Security.EndsWith("ENTERPRISE"))
                keyOk = m_EapUser == n.User && m_EapPassword == n.Key;
            else
                keyOk = m_Passphrase == n.Key;
            if (!keyOk)
                return "ERROR";
            JoinedSsid = ssid;
            return "IP 127.0.0.1\r\nOK";
        }

        /// <summary>Leaves the network: servers and clients close.</summary>
        void Leave()
        {
            lock (m_Lock)
            {
                foreach (TcpListener listener in m_Servers.Values)
                    listener.Stop();
                foreach (TcpClient client in m_Clients.Values)
                    client.Close();
                m_Servers.Clear();
                m_Clients.Clear();
                m_ServerAddresses.Clear();
                JoinedSsid = null;
            }
        }

        char FreeCid()
        {
            foreach (char cid in "0123456789abcdef")
                if (!m_Servers.ContainsKey(cid) && !m_Clients.ContainsKey(cid))
                    return cid;
            return '\0';
        }

        string StartServer(string value)
        {
            int port;
            if (JoinedSsid == null || !int.TryParse(value, out port))
                return "ERROR";
            TcpListener listener;
            char cid;
            lock (m_Lock)
            {
                cid = FreeCid();
                if (cid == '\0')
                    return "ERROR";
                listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                m_Servers[cid] = listener;
                m_ServerAddresses[port] = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            Console.WriteLine("server " + port + " listens at " + m_ServerAddresses[port]);
            Thread thread = new Thread(() => Accept(cid, listener));
            thread.IsBackground = true;
            thread.Start();
            return "CONNECT " + cid + "\r\nOK";
        }

        void Accept(char server, TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    char cid;
                    lock (m_Lock)
                    {
                        cid = FreeCid();
                        if (cid == '\0')
                        {
                            client.Close();
                            continue;
                        }
                        m_Clients[cid] = client;
                    }
                    IPEndPoint remote = (IPEndPoint)client.Client.RemoteEndPoint;
                    Reply("CONNECT " + server + " " + cid + " " + remote.Address + " " + remote.Port);
                    Thread thread = new Thread(() => FromClient(cid, client));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception) { }
        }

        void FromClient(char cid, TcpClient client)
        {
            byte[] buffer = new byte[1400];
            try
            {
                NetworkStream stream = client.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] frame = new byte[7 + n];
                    Encoding.ASCII.GetBytes("\x1bZ" + cid + n.ToString("D4")).CopyTo(frame, 0);
                    Array.Copy(buffer, 0, frame, 7, n);
                    Send(frame);
                }
            }
            catch (Exception) { }
            bool known;
            lock (m_Lock)
            {
                known = m_Clients.ContainsKey(cid) && m_Clients[cid] == client;
                if (known)
                    m_Clients.Remove(cid);
            }
            client.Close();
            if (known)
                Reply("DISCONNECT " + cid);
        }

        void ToClient(char cid, byte[] bytes)
        {
            TcpClient client;
            lock (m_Lock)
                m_Clients.TryGetValue(cid, out client);
            if (client == null)
                return;
            try { client.GetStream().Write(bytes, 0, bytes.Length); }
            catch (Exception) { }
        }

        void Reply(string text)
        {
            Send(Encoding.ASCII.GetBytes("\r\n" + text + "\r\n"));
        }
    }
}
