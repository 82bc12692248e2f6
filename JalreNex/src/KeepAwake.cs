using System;
using System.Threading;

namespace JalreNex
{
    /// <summary>
    /// Keeps the device from turning itself off while logging: between Start and Stop it reports
    /// activity to the launch library every 5 s.
    /// </summary>
    public static class KeepAwake
    {
        private const int PERIOD_MS = 5000;
        private static Timer m_timer = null;
        private static object m_lock = new object();

        public static void Start()
        {
            lock (m_lock)
            {
                // A second Start keeps the one timer that runs.
                if (m_timer == null)
                    m_timer = new Timer(new TimerCallback(Tick), null, 0, PERIOD_MS);
            }
        }

        public static void Stop()
        {
            lock (m_lock)
            {
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
            }
        }

        private static void Tick(object state)
        {
            Vision.lpSystemActivity();
        }
    }
}
