using System;
using System.Runtime.InteropServices;

namespace JalreNex
{
    /// <summary>
    /// Calls into the Vision handheld: its launch library (launchpad.dll) and the CE system
    /// (coredll.dll).
    /// </summary>
    public static class Vision
    {
        /// <summary>
        /// The port of the data logger PIC inside the handheld.
        /// </summary>
        public const string ComPort = "COM4:";

        [DllImport("launchpad.dll")]
        public static extern bool IsKeyboardConnected();

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("coredll.dll", EntryPoint = "GetLastError", SetLastError = true)]
        public static extern int GetLastError();

        [DllImport("coredll.dll")]
        public static extern int SetUserDefaultLCID(uint Locale);

        /// <summary>
        /// Launch Librarian call that gets the CE device to stop turning itself off.
        /// </summary>
        [DllImport("launchpad.dll")]
        public static extern bool lpSystemActivity();

        /// <summary>
        /// Restarts the device.
        /// </summary>
        [DllImport("launchpad.dll")]
        public static extern bool lpReset();

        [DllImport("launchpad.dll")]
        public static extern bool visionPicReset();

        /// <summary>
        /// The letter of the handheld's board revision, '?' when it is not known.
        /// </summary>
        [DllImport("launchpad.dll", CharSet = CharSet.Ansi)]
        public static extern char visionPcbRevision();

        [StructLayout(LayoutKind.Sequential)]
        private class SYSTEM_POWER_STATUS_EX2
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public uint BatteryLifeTime;
            public uint BatteryFullLifeTime;
            public byte Reserved2;
            public byte BackupBatteryFlag;
            public byte BackupBatteryLifePercent;
            public byte Reserved3;
            public uint BackupBatteryLifeTime;
            public uint BackupBatteryFullLifeTime;
            public uint BatteryVoltage;
            public uint BatteryCurrent;
            public uint BatteryAverageCurrent;
            public uint BatteryAverageInterval;
            public uint BatterymAHourConsumed;
            public uint BatteryTemperature;
            public uint BackupBatteryVoltage;
            public byte BatteryChemistry;
        }

        [DllImport("coredll.dll")]
        private static extern uint GetSystemPowerStatusEx2([In, Out] SYSTEM_POWER_STATUS_EX2 lpSystemPowerStatus, uint dwLen, bool fUpdate);

        /// <summary>
        /// True when the handheld runs on DC power.
        /// </summary>
        public static bool CheckDcIn()
        {
            byte acInStatus = 0;
            SYSTEM_POWER_STATUS_EX2 PowerStatus = new SYSTEM_POWER_STATUS_EX2();

            if ((int)GetSystemPowerStatusEx2(PowerStatus, (uint)Marshal.SizeOf(PowerStatus), false) == (int)Marshal.SizeOf(PowerStatus))
            {
                acInStatus = PowerStatus.ACLineStatus; //0 =not plugged in, 1=plugged in, 255 = unknown
            }

            return acInStatus == 1;
        }
    }
}
