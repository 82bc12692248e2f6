/*
 * Starts the launcher: it picks the language folder under a fixed application path, loads the
 * launcher's message strings from that folder and runs the main form. If the message file cannot
 * be loaded, it shows a plain message and exits.
 */
using System.Windows.Forms;
using VisionLaunch.Properties;
using VisionLaunch ;


namespace VisionLaunch
{
    static class Program
    {
        public static int _ExitCode = 0 ;
        static private int Main()
        {

            string strApp = @"\DataFlash\Vision";

            Language.Init(strApp);

            try
            {
                MT.InitialiseMessageStrings(MessageID.m_ID, Language.GetObjectLocation("launcher_message.txt"));
            }
            catch
            {
                MessageBox.Show("Could not find translation file");
                return _ExitCode;
            }

           Application.Run(new VisionLaunch());

            return _ExitCode ;
        }
    }
}
