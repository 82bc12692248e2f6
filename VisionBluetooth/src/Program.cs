using System;
using System.Windows.Forms;

namespace VisionBluetooth
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // The form's message loop runs until the form closes, and this is the whole lifetime
            // of the application.
            Application.Run(new VisionBluetooth());
        }
    }
}
