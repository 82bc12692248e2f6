// Stand-in for the WiFi module on the handheld's "COM5:": an AT-command modem. The "N" module talks
// at 115200 baud, the "B" module at 9600, "none" never answers; at another baud rate than its own it
// hears only noise and stays silent. It echoes what it hears until ATE0.
using System.Text;

namespace Stubs.Devices
{
    public class WifiModule : SerialDevice
    {
        readonly uint m_Baud;
        readonly StringBuilder m_Line = new StringBuilder();
        bool m_Echo = true;

        /// <param name="kind">"N", "B" or "none"</param>
        public WifiModule(string kind)
        {
            m_Baud = kind == "N" ? 115200u : kind == "B" ? 9600u : 0u;
        }

        protected override void OnOpen()
        {
            m_Echo = true;
            m_Line.Length = 0;
        }

        protected override void OnData(byte[] data)
        {
            if (m_Baud == 0 || BaudRate != m_Baud)
                return;
            if (m_Echo)
                Send(data);
            foreach (byte b in data)
            {
                if (b == '\n')
                    continue;
                if (b != '\r')
                {
                    m_Line.Append((char)b);
                    continue;
                }
                string command = m_Line.ToString().Trim().ToUpperInvariant();
                m_Line.Length = 0;
                if (command.Length > 0)
                    Reply(Command(command));
            }
        }

        string Command(string command)
        {
            switch (command)
            {
                case "AT": return "OK";
                case "ATE0": m_Echo = false; return "OK";
                case "ATE1": m_Echo = true; return "OK";
                case "ATV1": return "OK";
                default: return "ERROR";
            }
        }

        void Reply(string text)
        {
            Send(Encoding.ASCII.GetBytes("\r\n" + text + "\r\n"));
        }
    }
}
