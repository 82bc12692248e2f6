using System;
using System.Windows.Forms;
using JalreNex;

namespace VisionWifi
{
    internal static class Program
    {
        /// <summary>
        /// The texts of the message IDs that this program's dialogs look up with MT.LU (FileDialog's
        /// new-folder and delete questions), as ID and text pairs.
        /// </summary>
        private static readonly string[] _Messages =
        {
            "DLG_OPEN_S5", "New Folder",
            "DLG_OPEN_S6", "OK",
            "DLG_OPEN_S7", "Cancel",
            "DLG_OPEN_E1_TITLE", "New Folder",
            "DLG_OPEN_E1_S1", "A folder with this name already exists.",
            "DLG_DELETE_E1_TITLE", "Delete File",
            "DLG_DELETE_E1_S1", "Delete the file",
            "DLG_DELETE_E2_TITLE", "Delete Folder",
            "DLG_DELETE_E2_S1", "Delete the folder",
            "DLG_DELETE_E2_S2", "and everything in it?"
        };

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            MT.InitialiseMessageStringsFromProgram(_Messages);

            // The form's message loop runs until the form closes, and this is the whole lifetime
            // of the application.
            Application.Run(new VisionWifi());
        }
    }
}
