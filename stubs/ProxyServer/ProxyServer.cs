// Stand-in for MIRORIA_ProxyServer.ProxyServer, the maker's own local service that hands a
// logger on this PC to the program as a "local" logger. No such service exists here: this plain
// stand-in keeps the service state and the list of loggers it has been told about, so the
// program's start, stop and clear calls run as they would with the service present.
using System.Collections.Generic;

namespace MIRORIA_ProxyServer
{
    public class ProxyServer
    {
        bool m_bRunning;
        readonly List<string> m_alLoggers = new List<string>();

        public bool ServiceRunning
        {
            get { return m_bRunning; }
        }

        public void StartService()
        {
            m_bRunning = true;
        }

        public void StopService()
        {
            m_bRunning = false;
            m_alLoggers.Clear();
        }

        public void ClearLoggerList()
        {
            m_alLoggers.Clear();
        }
    }
}
