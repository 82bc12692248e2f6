using System;
using System.Windows.Forms;


namespace VisionUpdate
{
    /// <summary>
    /// Entry point; the process exit code is m_nReboot, which the caller reads to decide whether to
    /// reboot.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 리부팅 여부 확인 
        /// </summary>
        public static int m_nReboot = 0;

        /// <summary>
        /// Visioin 업데이트 
        /// </summary>
        [MTAThread]
        static int Main()
        {
            m_nReboot = 0;

            {
                // Blocks until the form closes; anything the form sets in m_nReboot before then
                // becomes the exit code.
                Application.Run(new UpdaterForm());
                return m_nReboot;
            }
        }
    }
}
