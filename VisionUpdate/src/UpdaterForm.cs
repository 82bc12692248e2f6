/*
 * Checks a USB disk for PIC firmware, operating system and application updates, then applies the
 * chosen ones in a fixed sequence. OnLoad reads title.txt for the target versions and reads the
 * PIC code file, then sets m_bPicUpdate, m_bOsUpdate and m_bAppUpdate. The button resets
 * m_ActionIndex and posts DoNextAction, which moves through steps 0 to 3. Each step either posts
 * the next step at once or hands work to a worker thread that posts it when done. Worker threads
 * reach the controls only through delegates passed to Invoke, so the UI thread must stay free
 * while they run. m_bFail, set by the PIC step, makes the later steps skip and leads to the
 * failure message at the end.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using CalroVan;
using JalreNex;

namespace VisionUpdate
{
    public class UpdaterForm : Form
    {

        //....................................
        [StructLayout(LayoutKind.Sequential)]
        private class SYSTEM_POWER_STATUS_EX2
        {
            /// <summary>
            /// CheckDcIn treats only the value 1 as powered. With sequential layout the field order
            /// and sizes here decide where the native call writes each value.
            /// </summary>
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public UInt32 BatteryLifeTime;
            public UInt32 BatteryFullLifeTime;
            public byte Reserved2;
            public byte BackupBatteryFlag;
            public byte BackupBatteryLifePercent;
            public byte Reserved3;
            public UInt32 BackupBatteryLifeTime;
            public UInt32 BackupBatteryFullLifeTime;
            public UInt32 BatteryVoltage;
            public UInt32 BatteryCurrent;
            public UInt32 BatteryAverageCurrent;
            public UInt32 BatteryAverageInterval;
            public UInt32 BatterymAHourConsumed;
            public UInt32 BatteryTemperature;
            public UInt32 BackupBatteryVoltage;
            /// <summary>
            /// Last field; adding or removing any field changes Marshal.SizeOf, which CheckDcIn
            /// both passes as the length and compares with the return value.
            /// </summary>
            public byte BatteryChemistry;
            //--------
            public SYSTEM_POWER_STATUS_EX2()
            {
                // Every field starts at zero, so if the native call does not fill the structure,
                // ACLineStatus reads as 0 (not plugged in).
                ACLineStatus = 0;
                BatteryFlag = 0;
                BatteryLifePercent = 0;
                Reserved1 = 0;
                BatteryLifeTime = 0;
                BatteryFullLifeTime = 0;
                Reserved2 = 0;
                BackupBatteryFlag = 0;
                BackupBatteryLifePercent = 0;
                Reserved3 = 0;
                BackupBatteryLifeTime = 0;
                BackupBatteryFullLifeTime = 0;
                BatteryVoltage = 0;
                BatteryCurrent = 0;
                BatteryAverageCurrent = 0;
                BatteryAverageInterval = 0;
                BatterymAHourConsumed = 0;
                BatteryTemperature = 0;
                BackupBatteryVoltage = 0;
                BatteryChemistry = 0;
            }
        }

        /// <summary>
        /// The sign of nCount selects the action in AppUpdateProgress: -1 steps the bar, any lower
        /// value sets a new maximum, and zero or above enlarges the maximum.
        /// </summary>
        private delegate void AppUpdateDelegate(int nCount);
        private delegate void DirDeleteDelegate();
        private delegate void OSUpdateDelegate();
        private delegate void OsVerifyDelegate();
        /// <summary>
        /// Besides a bar position, nPos carries the codes -1, -2 and -3 that PICUpdateProgress
        /// handles separately.
        /// </summary>
        private delegate void PICUpdateDelegate(int nPos);

        /// <summary>
        /// CheckDcIn counts the call as successful only when the returned value equals
        /// Marshal.SizeOf of the structure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        private static extern UInt32 GetSystemPowerStatusEx2(
            SYSTEM_POWER_STATUS_EX2 lpSystemPowerStatus,
            UInt32 dwLen, bool fUpdate);

        //....................................

        [System.Runtime.InteropServices.DllImport("launchpad.dll", EntryPoint = "lpVerifyRecoveryOS")]
        public unsafe static extern bool lpVerifyRecoveryOS(String FileName, Int32* pdwBytesVerified);

        //....................................
        // Definitions
        public const UInt32 ERROR_SUCCESS = 0;
        /// <summary>
        /// Passed as cbData with a single Int32 value, so only DWORD values are written through
        /// RegSetValueEx.
        /// </summary>
        public const Int32 INT32_BYTE_SIZE = 4;
        /// <summary>
        /// When this folder exists, UpgradeOs calls DisableRamDisk before starting the upgrade
        /// program.
        /// </summary>
        public const String RAMDISK = @"\DataDrive";

        /// <summary>
        /// DisableRamDisk opens keys with 0 for both ulOptions and samDesired and treats any result
        /// other than ERROR_SUCCESS as failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
        public static extern Int32 RegOpenKeyEx(UIntPtr hKey, string lpSubKey, Int32 ulOptions,
            Int32 samDesired, out UIntPtr hkResult);

        /// <summary>
        /// lpData is a ref Int32, so the call receives the address of one 32-bit value and cbData
        /// must be 4.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegSetValueEx", SetLastError = true)]
        public static extern Int32 RegSetValueEx(UIntPtr hKey, string lpValueName, IntPtr dwReserved,
            RegistryValueKind dwType, ref Int32 lpData, Int32 cbData);

        /// <summary>
        /// This overload returns a DWORD result through ref Int32; the next one, bound to advapi32,
        /// returns data through a raw IntPtr buffer instead.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegQueryValueEx", SetLastError = true)]
        public static extern Int32 RegQueryValueEx(UIntPtr hKey, String lpValueName, IntPtr dwReserved,
            ref RegistryValueKind dwType, ref Int32 lpData, ref Int32 cbData);

        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", SetLastError = true)]
        public extern static int RegQueryValueEx(UIntPtr hKey, String lpValueName, int lpReserved,
            out UInt32 lpType, IntPtr lpData, out UInt32 lpcbData);

        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
        public static extern Int32 RegCloseKey(UIntPtr hKey);

        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "GetLastError", SetLastError = true)]
        public static extern Int32 GetLastError();


        /// <summary>
        /// Predefined root key handle passed as hKey to RegOpenKeyEx in DisableRamDisk.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);

        //....................................
        private System.Windows.Forms.Label lblUpdate;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.ProgressBar pbProgress;
        private System.Windows.Forms.Label lblStatus;
        private Label label1;

        /// <summary>
        /// Created in OnLoad and shared by GetPicFirmwareVers and PIC_ThreadProc; PIC_ThreadProc
        /// casts m_if to InterfaceEasySense, so any other interface type would throw
        /// InvalidCastException there.
        /// </summary>
        public InterfaceHandler m_ih;
        public InterfaceBase m_if;

        /// <summary>
        /// Holds every line of Vision.qug that starts with 'L', in file order; its Count sets the
        /// progress maximum and the number of packets sent to the PIC.
        /// </summary>
        private ArrayList m_alCode;
        /// <summary>
        /// Parsed as hexadecimal from the 'C' line and compared with the four-byte checksum the PIC
        /// returns after the 'LA' command.
        /// </summary>
        private Int64 m_nChecksum;


        private Thread m_threadPIC = null;
        private PICUpdateDelegate m_picUpdateProgress;

        //________________________________________//

        private Thread _BackupOsVerify = null;
        /// <summary>
        /// Set by VerifyRecoveryOs and run on its own thread so the polling loop can step the
        /// progress bar meanwhile.
        /// </summary>
        private OsVerifyDelegate _OsVerifyProgress;
        private Boolean _BackupOsVerified = false;
        /// <summary>
        /// Verify_ThreadProc sets _BackupOsVerified before this flag on every path, so the result
        /// is ready once VerifyRecoveryOs sees it true.
        /// </summary>
        private Boolean _VerifyFinished = false;

        private Thread m_threadApp = null;
        private AppUpdateDelegate m_appUpdateProgress;
        private DirDeleteDelegate m_dirDelProgress;
        private OSUpdateDelegate m_OsUpdateProgress;

        private Boolean _UpdateToc = false;
        /// <summary>
        /// Both sizes are computed in UpdateOS; m_nOsFolderSize is never reset there, so it
        /// accumulates across calls.
        /// </summary>
        private Int64 m_nLpUpdateSize;
        private Int64 m_nOsFolderSize;
        /// <summary>
        /// Counted in m_tmrMisc ticks: at 500 ms per tick, 120 ticks is 60 seconds, after which
        /// UpgradeOs shows its reset message once but keeps waiting.
        /// </summary>
        private int _UpgradeTimeOut = 120; //in timer ticks
        /// <summary>
        /// 600 ticks at 500 ms is 300 seconds before UpdateOS stops waiting and calls
        /// Vision.lpReset.
        /// </summary>
        private int m_nOsTimeout = 600; //in timer ticks
        /// <summary>
        /// 180 ticks at 500 ms is 90 seconds before InstallRecoveryOs kills the upgrade process.
        /// </summary>
        private int m_nRecOsTimeout = 180; //in timer ticks
        /// <summary>
        /// Incremented by m_tmrOsTimeout_Tick and reset to 0 just before each external program
        /// starts, so every timeout counts from its own start.
        /// </summary>
        private int m_nTimeElapse = 0;

        /// <summary>
        /// Selects the step DoNextAction runs: 0 PIC, 1 OS, 2 applications, 3 finish. Each case
        /// increments it before starting work, so a re-posted call always runs the following step.
        /// </summary>
        private Int32 m_ActionIndex;
        /// <summary>
        /// Posted with BeginInvoke so each step starts from the message queue; this lets a worker
        /// thread hand control back without calling the UI directly.
        /// </summary>
        public JalreNex.MethodInvoker m_DoNextAction;
        /// <summary>
        /// Chooses between Vision.lpReset and Close at the end of a successful run; set once the
        /// PIC step has started, whatever its outcome.
        /// </summary>
        private Boolean m_bResetVision=false;
        /// <summary>
        /// OnClosing refuses to close the form while this is true; set by button1_Click and cleared
        /// in step 3.
        /// </summary>
        private Boolean m_bUpdateInProgress=false;

        //____________________________________//

        private string m_strUpdateTitle;

        /// <summary>
        /// Hold whole title.txt lines until CheckOsUpdate and CheckPicUpdate strip them up to and
        /// including '=' in place.
        /// </summary>
        private String _OsUpdateVers;
        private String _PicUpdateVers;

        /// <summary>
        /// Once true, DoNextAction skips the OS and application steps and step 3 reports failure.
        /// </summary>
        private Boolean m_bFail = false;

        /// <summary>
        /// Static initializers run in textual order, so strUSB must stay above the paths built from
        /// it or they would start from null.
        /// </summary>
        private static String strUSB = @"\USB Disk";
        private static String strOSDir = strUSB + @"\Updates\OS";
        private static String strPICDir = strUSB + @"\Updates\PIC";
        private static String strAppDir = strUSB + @"\Updates\App";
        private static String strRecOsDir = strUSB + @"\Updates\Recovery";
        /// <summary>
        /// The installed and update copies of the applications list, merged by CheckAndUpdateToc.
        /// </summary>
        private static String _TargetAppsToc = @"\DataFlash\Vision\Apps.txt";
        private static String _SourceAppsToc = strAppDir + @"\Vision\Apps.txt";

        /// <summary>
        /// Set in OnLoad from the folders on the USB disk; all stay false when the disk is absent.
        /// </summary>
        private Boolean m_bPicUpdate = false;
        private Boolean m_bAppUpdate = false;
        private Boolean m_bOsUpdate = false;

        /// <summary>
        /// Each of UpdateApp, UpgradeOs, InstallRecoveryOs and UpdateOS creates a new timer here
        /// with its own Tick handler, then disables and disposes it when finished.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrMisc;
 
        /// <summary>
        /// Tick period for m_tmrMisc; all tick-based timeouts above are multiples of it.
        /// </summary>
        private static Int32 m_nTimerInterval = 500; //msec

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The progress delegates are created once here so worker threads can pass them to Invoke
        /// without allocating them each time.
        /// </summary>
        public UpdaterForm()
        {
            InitializeComponent();
            this.WindowState = FormWindowState.Maximized;

            _OsVerifyProgress = new OsVerifyDelegate(OsVerifyProgress);
            m_OsUpdateProgress = new OSUpdateDelegate(OsUpdateProgress);

            m_picUpdateProgress = new PICUpdateDelegate(PICUpdateProgress);
            m_appUpdateProgress = new AppUpdateDelegate(AppUpdateProgress);
            m_dirDelProgress = new DirDeleteDelegate(DirDelProgress);

            // Shown only while an update runs; button1_Click makes it visible and step 3 hides it
            // again.
            lblStatus.Visible = false;
            // Delegate and Timer for sequencing the actions necesaary to perform the upgrade
            m_DoNextAction = new JalreNex.MethodInvoker(DoNextAction);

        }

        /// <summary>
        /// Disposes designer-created components only on an explicit dispose, then lets the base
        /// Form release the rest.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null)
                components.Dispose();
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblUpdate = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.lblProgress = new System.Windows.Forms.Label();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblUpdate
            // 
            this.lblUpdate.Location = new System.Drawing.Point(14, 13);
            this.lblUpdate.Name = "lblUpdate";
            this.lblUpdate.Size = new System.Drawing.Size(427, 20);
            this.lblUpdate.Text = "Update: ";
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(102, 149);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(257, 54);
            this.button1.TabIndex = 4;
            this.button1.Text = "Start Update";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblProgress
            // 
            this.lblProgress.Location = new System.Drawing.Point(24, 80);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(71, 20);
            this.lblProgress.Text = "Progress:";
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pbProgress
            // 
            this.pbProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pbProgress.Location = new System.Drawing.Point(24, 104);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(417, 23);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(94, 80);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(357, 20);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(14, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(427, 20);
            this.label1.Text = "Warning: Vision may restart several times during update.";
            // 
            // UpdaterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(461, 221);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.lblUpdate);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdaterForm";
            this.Text = "Vision Update";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Order matters: GetUpdateInfo must fill _PicUpdateVers and _OsUpdateVers before
        /// CheckPicUpdate and CheckOsUpdate read them, and m_if must exist before CheckPicUpdate
        /// queries the PIC.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            GetUpdateInfo();
            lblUpdate.Text += m_strUpdateTitle;

            // The directory of the assembly's CodeBase is passed to InterfaceHandler, whereas
            // GetUpdateInfo uses the assembly Location.
            string strExeDir = System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);

            ArrayList ar = new ArrayList();

            // The empty ArrayList converts to an empty InterfaceTypes array, so no interface types
            // are passed to the handler.
            m_ih = new InterfaceHandler("0", strExeDir, (CalroVan.InterfaceHandler.InterfaceTypes[])
                ar.ToArray(typeof(CalroVan.InterfaceHandler.InterfaceTypes)));

            // Selects the interface without showing a dialogue before NewInterface creates it.
            m_ih.SelectInterface(CalroVan.InterfaceHandler.ShowDialogue.FALSE);
            m_if = m_ih.NewInterface();

            // Without the USB disk the start button stays disabled and every update flag stays
            // false.
            if (System.IO.Directory.Exists(strUSB))
            {
                if (System.IO.Directory.Exists(strPICDir))
                {
                    // CheckPicUpdate also returns true when the PIC version cannot be read, so an
                    // unreachable PIC still schedules an update.
                    if (CheckPicUpdate())
                        m_bPicUpdate = true;
                    else 
                        m_bPicUpdate = false;
                }
                else
                    m_bPicUpdate = false;


                // The application update depends only on the folder existing; its contents are not
                // checked here.
                if (System.IO.Directory.Exists(strAppDir))
                    m_bAppUpdate = true;
                else
                    m_bAppUpdate = false;


                if (System.IO.Directory.Exists(strOSDir))
                {
                    if (CheckOsUpdate())
                        m_bOsUpdate = true;
                    else
                        m_bOsUpdate = false;
                }
                else
                    m_bOsUpdate = false;
            }
            else button1.Enabled = false;

            // Here the result only shows a warning; button1_Click checks again and refuses to
            // start without DC power.
            CheckDcIn();

            // m_alCode and m_nChecksum are set only when this file exists, whether or not a PIC
            // update was chosen.
            String strPic = System.IO.Path.Combine(strPICDir, "Vision.qug");
            if (System.IO.File.Exists(strPic))
            {
                System.IO.FileStream fs = new System.IO.FileStream(strPic,
                    System.IO.FileMode.Open);

                using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                {
                    ReadInFile(sr);
                }

                fs.Close();
            }

            base.OnLoad (e);
        }

        /// <summary>
        /// Cancelling the close keeps the form alive while worker threads still Invoke its
        /// delegates.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
             if (m_bUpdateInProgress)
                e.Cancel = true;
           
             base.OnClosing(e);
        }

        /// <summary>
        /// Returns true only when the PIC answers with 'S','V' and a non-zero version byte. The
        /// interface stays open on return, and CheckPicUpdate closes it on every path.
        /// </summary>
        private bool GetPicFirmwareVers(out String Version)
        {
            byte[] Buf = new byte[256];
            Version = "";
            bool bOk = false;
            try
            {
                // An exception from OpenInitial counts the same as a false result, and the caller
                // treats both as an update being needed.
                bOk = m_if.OpenInitial();
            }
            catch
            {
                return false;
            }

            if (!bOk) return false;
		
            // Same eight-byte command frame as the bootloader commands in PIC_ThreadProc.
            Buf[0] = (byte)'A';
            Buf[1] = (byte)'A';
            Buf[2] = (byte)0;
            Buf[3] = (byte)0;
            Buf[4] = (byte)0;
            Buf[5] = (byte)0;
            Buf[6] = (byte)0;
            Buf[7] = (byte)0x82;
            // The reply is read back into Buf, which is why the checks below read Buf rather than
            // a separate buffer.
            bOk = m_if.RAW_Serial(Buf, 8, 5); // wait 5 seconds
		
            if (!bOk) return false;
            // Any reply not starting with 'S','V' is treated as no version.
            if (Buf[0] != 'S') return false;
            if (Buf[1] != 'V') return false;

            // Buf[3] holds the version: with the top bit set the low seven bits are a development
            // number, so 0x85 gives "Dev 5"; otherwise the high nibble is major and low nibble
            // minor, so 0x17 (23) gives "1.7". Zero means no version.
            UInt32 nTemp = Buf[3];
            if (nTemp > 0)
            {
                if ((nTemp & 0x80) > 0)
                    Version = String.Format("Dev {0}", nTemp & 0x7f);
                else
                    Version = String.Format("{0}.{1}", nTemp / 16, nTemp & 0xf);
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Returns true when an update is needed: the PIC version is unreadable, title.txt gave no
        /// PicVersion, or the target version does not contain the current one. Example:
        /// "qsUpdate.PicVersion=1.7" becomes "1.7"; a PIC reporting "1.7" is found in it, so the
        /// method returns false.
        /// </summary>
        private bool CheckPicUpdate()
        {
            String strPicCurVers="";
	        //....... Check this unit's PIC FW Version ................
	        if (!GetPicFirmwareVers(out strPicCurVers))
            { 
                m_if.Close(); 
                return true; 
            }

            if (_PicUpdateVers == null || _PicUpdateVers == "")
            {
                m_if.Close(); 
                return true; 
            }

            // With no '=' IndexOf gives -1, Remove(0, 0) removes nothing, and the whole line is
            // kept.
            int nIndex = _PicUpdateVers.IndexOf('=');
            _PicUpdateVers = _PicUpdateVers.Remove(0, nIndex + 1);

            // A containment test, not equality: any target string that includes the current
            // version text counts as already current.
            if (_PicUpdateVers.IndexOf(strPicCurVers) != -1)
            {
                m_if.Close();
                return false;
            }
            else
            {
                m_if.Close();
                return true;
            }      
        }

        /// <summary>
        /// Returns true only when the native call succeeds and reports ACLineStatus 1; a failed
        /// call leaves the status at 0, so it shows the message and returns false.
        /// </summary>
        private bool CheckDcIn()
        {
            Byte acInStatus = 0;
            SYSTEM_POWER_STATUS_EX2 PowerStatus = new SYSTEM_POWER_STATUS_EX2();

            // The call counts as successful only when its return value equals the structure size.
            if ((int)GetSystemPowerStatusEx2(PowerStatus, (UInt32)Marshal.SizeOf(PowerStatus), false) == (int)Marshal.SizeOf(PowerStatus))
            {
                acInStatus = PowerStatus.ACLineStatus; //0 =not plugged in, 1=plugged in, 255 = unknown
            }

            // 0 and 255 both fail this test, so an unknown status also asks for DC power.
            if (acInStatus != 1)
            {
                MessageBox.Show("Please connect DC power to Vision", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                return false;
            }
            return true;

        }

        /// <summary>
        /// Reads the Ident Desc registry value and keeps the text after its first '.'. Returns
        /// false only when that text is "A00" or "A01", and true when the value is missing, empty
        /// or has no dot. Example: "name.A01" becomes "A01" and returns false.
        /// </summary>
        private bool CheckRecoveryOs()
        {
            
            string lpIdentInfo = (string)(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Ident", "Desc", ""));
            if (lpIdentInfo == null)
                return true;
            if (lpIdentInfo == "")
                return true;

            // Only the first '.' splits the value, so "x.y.A01" keeps "y.A01" and returns true.
            int nIndex = lpIdentInfo.IndexOf('.');
            if (nIndex == -1)
                return true;
            lpIdentInfo = lpIdentInfo.Remove(0, nIndex + 1);

            if (lpIdentInfo == "A00" || lpIdentInfo == "A01")
                return false;
    
            return true;
        }

        /// <summary>
        /// Returns false when title.txt gave no OsVersion line or when Ident Desc already contains
        /// the target version. It returns true when Desc is missing or empty. Example:
        /// "qsUpdate.OsVersion=mxs28x-1.19" becomes "mxs28x-1.19", and a Desc containing that text
        /// returns false.
        /// </summary>
        private bool CheckOsUpdate()
        {
            if (_OsUpdateVers == null || _OsUpdateVers == "")
                return false;

            // Registry.GetValue returns null when the key does not exist and the default "" when
            // only the value is missing; both lead to an update.
            string lpIdentInfo = (string)(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Ident", "Desc", ""));
            if (lpIdentInfo == null)
                return true;
            if (lpIdentInfo == "")
                return true;

            // Strips _OsUpdateVers in place through the first '=', so a second call would cut it
            // again.
            int nIndex = _OsUpdateVers.IndexOf('=');
            _OsUpdateVers = _OsUpdateVers.Remove(0, nIndex + 1);

            if (lpIdentInfo.IndexOf(_OsUpdateVers) != -1)
                    return false;

            return true;
        }

        /// <summary>
        /// DC power is checked again here because OnLoad only warns. The button is disabled so a
        /// second click cannot restart the sequence.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {

            if (!CheckDcIn())
                return;

             button1.Enabled = false;
             lblStatus.Visible = true;

            // reset index and start next action
            m_ActionIndex = 0;
            // BeginInvoke only queues the call, so m_bUpdateInProgress below is set before step 0
            // runs on this same UI thread.
            this.BeginInvoke(m_DoNextAction);
            
            m_bUpdateInProgress=true;

        }

        /// <summary>
        /// State machine over m_ActionIndex. Step 0 hands the PIC update to a worker thread, which
        /// posts the next step. Step 1 runs UpgradeOs on the UI thread and posts straight after it.
        /// Step 2 hands the application copy to a worker that posts step 3. Step 3 restores the
        /// controls and reports.
        /// </summary>
        private void DoNextAction()
        {
            switch (m_ActionIndex)
            {
                case 0:
                    // Incrementing before the work means a later re-post from the worker lands on
                    // the next case rather than repeating this one.
                    ++m_ActionIndex;
                    if (m_bPicUpdate && !m_bFail)
                    {
                        UpdatePIC_AP();
                        // Set whenever the PIC step starts, even if it later fails; the failure
                        // path in step 3 calls Vision.lpReset anyway.
                        m_bResetVision = true;
                    }
                    else 
                        this.BeginInvoke(m_DoNextAction);
                    break;
                case 1:
                    ++m_ActionIndex;
                    if (m_bOsUpdate && !m_bFail)
                    {
                        UpgradeOs();
                    }
                    this.BeginInvoke(m_DoNextAction);   // UpgradeOs queues nothing itself
                    break;
                case 2:
                    ++m_ActionIndex;
                    // Lets the UI repaint after the OS step, which ran on this thread, before the
                    // application step starts.
                    System.Windows.Forms.Application.DoEvents();
                    if (m_bAppUpdate && !m_bFail)
                    {
                        UpdateApp();
                    }
                    else this.BeginInvoke(m_DoNextAction);
                    break;
                case 3: 
                    // Forces the bar to full whatever the last step left in it.
                    pbProgress.Value = pbProgress.Maximum;
                    lblStatus.Visible = false;
                    button1.Enabled = true;
                    m_bUpdateInProgress = false;
                    System.Windows.Forms.Application.DoEvents();

                    // On failure Vision.lpReset is called after the message without checking
                    // m_bResetVision.
                    if (m_bFail)
                    {
                        MessageBox.Show("The Vision failed to update", "Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        Vision.lpReset();
                        break;
                    }
                    else
                    {
                        MessageBox.Show("Press the OK button to restart the Vision", "Update Complete", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }
                    // update successful
                    if (m_bResetVision)
                        Vision.lpReset();
                    else
                        Close();
                    break;
            }

        }

        /// <summary>
        /// Runs the "vis" program in the PIC folder with the PICPROG argument and waits at most 3 ×
        /// 60 × 1000 = 180000 ms for it to end.
        /// </summary>
        private void UpdatePIC_DSP()
        {

            System.Diagnostics.Process process = null;


            String strApp = System.IO.Path.Combine(strPICDir, "vis");

            // execute application
            process = System.Diagnostics.Process.Start(strApp, "PICPROG");

            // Wait for specified amount of time for process to end
            bool ok = process.WaitForExit(3 * 60 * 1000); // 3 minutes

            // ExitCode is read whether or not WaitForExit returned true.
            bool bOk = process.ExitCode != 0;
            
        }

        /// <summary>
        /// Returns straight after starting the worker, so the UI thread is free to run the Invoke
        /// calls PIC_ThreadProc makes.
        /// </summary>
        private void UpdatePIC_AP()
        {
            lblStatus.Text = "Software Update....Step 1 of 3";
            lblStatus.Refresh();
            // PIC_Thread wraps PIC_ThreadProc so exactly one next-step post happens whether the
            // update succeeds or fails.
            m_threadPIC = new Thread(new ThreadStart(PIC_Thread));
            m_threadPIC.Start();
        }

        private void PIC_Thread()
        {
            m_bFail = true;     // cleared by PIC_ThreadProc once the PIC has taken the new code
            PIC_ThreadProc();
            // PIC_ThreadProc already posted the next step on success and cleared m_bFail, so this
            // post covers only the failure returns.
            if (m_bFail)
                this.BeginInvoke(m_DoNextAction);
        }

        /// <summary>
        /// Reads title.txt next to the executable and keeps the last line containing each of
        /// "Title", "PicVersion" and "OsVersion"; one line can match several keys. Only the title
        /// is cut after '=' here. A missing file leaves the title empty and both version fields
        /// null.
        /// </summary>
        private void GetUpdateInfo()
        {
            // Uses the assembly Location, whereas OnLoad uses CodeBase for the interface handler.
            string strExeDir = System.IO.Path.GetDirectoryName(
                 System.Reflection.Assembly.GetExecutingAssembly().Location);


            strExeDir += @"\title.txt";

            // With no title file, CheckPicUpdate and CheckOsUpdate see null versions, so the PIC
            // update is scheduled and the OS update is not.
            if (!System.IO.File.Exists(strExeDir))
            {
                m_strUpdateTitle = "";
                return;
            }

            //qsUpdate.Title=WTSO Update
            //qsUpdate.PicVersion=1.7
            //qsUpdate.OsVersion=mxs28x-1.19

            String TitleLine = "";
            System.IO.FileStream fs = new System.IO.FileStream(strExeDir, System.IO.FileMode.Open);
            using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
            {
                // The loop ends on a null line or when Peek reports no more characters, so a final
                // empty line is never read.
                do
                {
                    TitleLine = sr.ReadLine();
                    if (TitleLine == null)
                        break;

                    if (TitleLine == "")
                        continue;

                    // Substring matches, not key comparison, so any line containing these words
                    // anywhere is taken.
                    if (TitleLine.IndexOf("Title") != -1) 
                        m_strUpdateTitle = TitleLine;
                    
                    if (TitleLine.IndexOf("PicVersion") != -1) 
                        _PicUpdateVers = TitleLine;
                    
                    if (TitleLine.IndexOf("OsVersion") != -1) 
                        _OsUpdateVers = TitleLine;

                } while (sr.Peek() >= 0);

                fs.Close();

                // "qsUpdate.Title=WTSO Update" becomes "WTSO Update", which OnLoad appends to
                // "Update: ".
                if (m_strUpdateTitle != null && m_strUpdateTitle.Length > 0)
                {
                    int nIndex = m_strUpdateTitle.IndexOf('=');
                    if (nIndex != -1)
                        m_strUpdateTitle = m_strUpdateTitle.Remove(0, nIndex + 1);
                }
            }
        }

        /// <summary>
        /// Builds m_alCode and m_nChecksum from the PIC code file. Lines starting with 'C' give the
        /// checksum and lines starting with 'L' are stored whole; others are ignored. A file
        /// without a 'C' line leaves m_nChecksum at its previous value.
        /// </summary>
        private void ReadInFile(System.IO.StreamReader sr)
        {
      
            m_alCode = new ArrayList();

           do
            {
                string strLine = sr.ReadLine();
                if (strLine == null)
                    break;

                strLine.Trim();
                if (strLine == "")
                    continue;

                // Indexing the first character is reached only for non-empty lines because the
                // empty check above skips them.
                if (strLine[0] == 'C')
                {
                    // Drops the first two characters, then everything up to and including the
                    // first 'x' in either case. Example: "C:0x1A2B" becomes "0x1A2B", then "1A2B",
                    // which parses as 6699.
                    strLine = strLine.Substring(2);
                    int nPos = strLine.IndexOf("x", StringComparison.InvariantCultureIgnoreCase);
                    if (nPos >= 0)
                        strLine = strLine.Substring(nPos + 1);
                    // Convert.ToInt64 with base 16 throws FormatException for text that is not
                    // hexadecimal, which would stop OnLoad.
                    m_nChecksum = Convert.ToInt64(strLine, 16);
                }
                else if (strLine[0] == 'L')
                {
                    // Stored with the leading 'L' and sent to the PIC byte for byte, so the file's
                    // text is the packet content.
                    m_alCode.Add(strLine);
                }

            } while (sr.Peek() >= 0);
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. Code -1 does nothing and -2 returns at once. Code
        /// -3 sets the maximum to the number of code lines and clears the bar, and any other value
        /// becomes the bar position, so 0 clears it.
        /// </summary>
        private void PICUpdateProgress(int nPos)
        {
            if (nPos == -1)
            {

            }
            else if (nPos == -2)
            {
                return;
            }
            else if (nPos == -3)
            {
                // m_alCode is null when Vision.qug was missing, so this step needs the file loaded
                // by OnLoad.
                pbProgress.Maximum = m_alCode.Count;
                pbProgress.Value = 0;
            }
            else
                pbProgress.Value = nPos;
        }

        /// <summary>
        /// Runs the bootloader protocol on a worker thread. Each command is an eight-byte frame:
        /// 'L', a command character, argument bytes, and Buf[7] as the byte sum of the first seven.
        /// Order: enter update mode (L1), erase (LB, expects BF), reset addresses (L5, expects
        /// BACK), announce program (LC, expects BLT), L4, then one L6 header and data packet per
        /// code line, L8, LA checksum check, LE. Every failure path resets the bar, closes m_if,
        /// calls Vision.visionPicReset and returns with m_bFail still true.
        /// </summary>
        private void PIC_ThreadProc()
        {
            Thread.Sleep(100);
            Byte[] Buf = new byte[256];


            Boolean bOk;
            Int32 ch, i;
            UInt32 ulCh;
            string strLstLine;
            Int32 nLen;
            Int64 nChkons;
            Boolean bAbort = false;

            this.Invoke(m_picUpdateProgress, -1);
            // Repeats only while the PIC answers 'S','N','A','K'; a failed call, 'B','A','C','K'
            // or any other reply ends the loop.
            while (true)
            {
                // Called at the start of every attempt, before the bootloader is opened.
                Vision.visionPicReset();		// Get PIC into boot code

                // Returns with m_bFail still true, so PIC_Thread posts the next step.
                bOk = ((InterfaceEasySense)m_if).OpenBootloader();
                if (!bOk)
                    return;
		
                Buf[0] = (byte)'L'; Buf[1] = (byte)'1'; //  enter update bootloader mode
                Buf[2] = (byte)0; Buf[3] = (byte)0; Buf[4] = (byte)0; Buf[5] = (byte)0; Buf[6] = (byte)0; Buf[7] = (byte)0;
                // Byte addition wraps modulo 256. For L1 the sum is 'L' (76) + '1' (49) = 125;
                // bytes 2 to 6 are zero.
                for (ch = 0; ch < 7; ch++)
                {
                    Buf[7] += Buf[ch];
                }
                bOk = m_if.RAW_Serial(Buf, 8, 5);
		
                if (!bOk) break;
                // Breaks with bOk still true, the only way past the check below.
                if (Buf[0] == 'B' && Buf[1] == 'A' && Buf[2] == 'C' && Buf[3] == 'K') break;

                // Any reply other than SNAK or BACK ends the attempt with bOk false.
                if (Buf[0] != 'S' || Buf[1] != 'N' || Buf[2] != 'A' || Buf[3] != 'K')
                {
                    bOk = false;
                    break;
                }
                ((InterfaceEasySense)m_if).GoIntoFirmwareUpdateMode();
                // Closed so the next attempt can open the bootloader again after the reset.
                m_if.Close();
            }

            // Reached after a failed exchange or a reply that was neither BACK nor SNAK.
            if (!bOk)
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset();
                return;
            }

            // Code -2 makes PICUpdateProgress return without changes.
            this.Invoke(m_picUpdateProgress, -2);

            // Sum for this frame is 'L' (76) + 'B' (66) = 142.
            Buf[0] = (byte)'L'; Buf[1] = (byte)'B';	//  erase flash
            Buf[2] = (byte)0; Buf[3] = (byte)0; Buf[4] = (byte)0; Buf[5] = (byte)0; Buf[6] = (byte)0; Buf[7] = (byte)0;
            for (ch = 0; ch < 7; ch++)
            {
                Buf[7] += Buf[ch];
            }
            bOk = m_if.RAW_Serial(Buf, 8, 5);
            if (!bOk)
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset();
                return;
            }


            // Only the first two reply bytes are checked for this command.
            if (Buf[0] != 'B' || Buf[1] != 'F')
            {
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset();
                return;
            }

            // Sent below with a wait of 0, and the reply is collected by polling the receive
            // buffer.
            Buf[0] = (byte)'L'; Buf[1] = (byte)'5';	//  reset flash addresses
            Buf[2] = (byte)0; Buf[3] = (byte)0; Buf[4] = (byte)0; Buf[5] = (byte)0; Buf[6] = (byte)0; Buf[7] = (byte)0;
            for (ch = 0; ch < 7; ch++)
            {
                Buf[7] += Buf[ch];
            }
			
            // Only the send result is checked here; the answer is read after the loop below.
            bOk = m_if.RAW_Serial(Buf, 8, 0);
            if (!bOk)
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset();
                return;
            }

            // Checks up to 11 times (i from 0 to 10), sleeping one second after each check that
            // finds fewer than 5 bytes, so about 11 seconds at most.
            for (i = 0; i <= 10; i++)
            {
                ulCh = 0;
                ((InterfaceEasySense)m_if).RAW_HowManyCharsInReceiveBuf(out ulCh);
                if (ulCh >= 5) break;
                Thread.Sleep(1000); // We should be receiving back the reset addresses command response
            }
		
            // i reaches 11 only when no check found 5 bytes.
            if (i > 10)
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset();
                return;
            }

		
            // A zero-length send with a 5 second wait reads the pending reply into Buf; it is
            // checked for BACK only when this call returns true.
            if (m_if.RAW_Serial(Buf, 0, 5))
            {
                if (Buf[0] != 'B' || Buf[1] != 'A' || Buf[2] != 'C' || Buf[3] != 'K')
                {
                    this.Invoke(m_picUpdateProgress, 0);
                    m_if.Close();
                    Vision.visionPicReset();
                    return;
                }
            }

            // Only the first three reply bytes are compared, expecting B, L, T.
            Buf[0] = (byte)'L'; Buf[1] = (byte)'C';	//  about to send program
            Buf[2] = (byte)0; Buf[3] = (byte)0; Buf[4] = (byte)0; Buf[5] = (byte)0; Buf[6] = (byte)0; Buf[7] = (byte)0;
            for (ch = 0; ch < 7; ch++)
            {
                Buf[7] += Buf[ch];
            }
            bOk = m_if.RAW_Serial(Buf, 8, 5);
            if (!bOk)
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset();
                return;
            }

            // Any other reply stops the update before any code is sent.
            if (Buf[0] != 'B' || Buf[1] != 'L' || Buf[2] != 'T')
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close(); 
                Vision.visionPicReset(); 
                return; 
            }

            // Two replies are accepted here, as the existing comments on the check below describe.
            Buf[0] = (byte)'L'; Buf[1] = (byte)'4';	//  turn off erase progress packets
            Buf[2] = (byte)0; Buf[3] = (byte)0; Buf[4] = (byte)0; Buf[5] = (byte)0; Buf[6] = (byte)0; Buf[7] = (byte)0;
            for (ch = 0; ch < 7; ch++)
            {
                Buf[7] += Buf[ch];
            }
            bOk = m_if.RAW_Serial(Buf, 8, 5);
            if (!bOk)
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset();
                return;
            }

            // Either reply counts as success; anything else aborts.
            if (!((Buf[0] == 'B' && Buf[1] == 'S' && Buf[2] == 'T' && Buf[3] == 'R') ||	//  Command closed correctly
                    (Buf[0] == 'B' && Buf[1] == 'A' && Buf[2] == 'C' && Buf[3] == 'K')))	//  Old style command, respond with backwards compatible ACK
            {
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset();
                return;
            }

            // Code -3 sets the bar maximum to m_alCode.Count before the first packet.
            this.Invoke(m_picUpdateProgress, -3);

            // Each line takes two exchanges: an L6 header carrying the packet length, then the
            // line bytes followed by one sum byte. Any failure sets bAbort and leaves the loop.
            for (i = 0; i < m_alCode.Count; i++)
            {
                strLstLine = (string)m_alCode[i];

                Buf[0] = (byte)'L'; Buf[1] = (byte)'6'; //  begin writing the packet
                // Buf[2] is nLen + 1 as one byte, so a 5-character line sends 6; the data packet
                // below writes Buf[nLen] in a 256-byte buffer, so a line may hold at most 255
                // characters.
                Buf[2] = (byte)(strLstLine.Length + 1); Buf[3] = (byte)0; Buf[4] = (byte)0; Buf[5] = (byte)0; Buf[6] = (byte)0; Buf[7] = (byte)0;
                for (ch = 0; ch < 7; ch++)
                {
                    Buf[7] += Buf[ch];
                }
                bOk = m_if.RAW_Serial(Buf, 8, 5);
                if (!bOk)
                { 
                    bAbort = true;
                    break;
                }

                // The header must be acknowledged with BACK before the data is sent.
                if (Buf[0] != 'B' || Buf[1] != 'A' || Buf[2] != 'C' || Buf[3] != 'K')
                { 
                    bAbort = true;
                    break;
                }

                // Each character is cast to a byte, keeping its low eight bits. Example "L01": 76
                // + 48 + 49 = 173 goes into Buf[3] and four bytes are sent.
                nLen = strLstLine.Length;
                for (Buf[nLen] = 0, ch = 0; ch < nLen; ch++)
                {
                    Buf[ch] = (byte)strLstLine[ch];
                    Buf[nLen] += Buf[ch];	//  checksum
                }
                // Sent with a wait of 0; the acknowledgement is collected by polling below.
                bOk = m_if.RAW_Serial(Buf, nLen + 1, 0);
                if (!bOk) { bAbort = true; break; }

                // Up to 51 checks 100 ms apart, about 5 seconds, for at least 5 bytes.
                for (ch = 0; ch <= 50; ++ch)
                {
                    ulCh = 0;
                    ((InterfaceEasySense)m_if).RAW_HowManyCharsInReceiveBuf(out ulCh);

                    if (ulCh >= 5)
                        break;
                    else
                        Thread.Sleep(100);
                }

                // ch is 51 only when no check found 5 bytes.
                if (ch > 50)
                { bAbort = true; break; }


                // The reply to a data packet must be BSTR; it is compared only when the read
                // succeeds.
                if (m_if.RAW_Serial(Buf, 0, 5))
                {
                    if (Buf[0] != 'B' || Buf[1] != 'S' || Buf[2] != 'T' || Buf[3] != 'R')
                    { 
                        bAbort = true;
                        break;
                    }
                }

                // Reports the index of the line just written, so the bar reaches Count - 1 here.
                this.Invoke(m_picUpdateProgress, i);
            }

            // An abort sends L8 and ignores its reply before the usual cleanup, leaving m_bFail
            // true.
            if (bAbort)
            {
                Buf[0] = (byte)'L'; Buf[1] = (byte)'8';
                Buf[2] = (byte)0; Buf[3] = (byte)0; Buf[4] = (byte)0; Buf[5] = (byte)0; Buf[6] = (byte)0; Buf[7] = (byte)0;
                for (ch = 0; ch < 7; ch++)
                {
                    Buf[7] += Buf[ch];
                }
                // The result is not checked because the update has already failed.
                m_if.RAW_Serial(Buf, 8, 5);

                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset();
                return;
            }


            // After the last line this L8 must be acknowledged with BACK before the checksum
            // check.
            Buf[0] = (byte)'L'; Buf[1] = (byte)'8'; //  about to send program
            Buf[2] = (byte)0; Buf[3] = (byte)0; Buf[4] = (byte)0; Buf[5] = (byte)0; Buf[6] = (byte)0; Buf[7] = (byte)0;
            for (ch = 0; ch < 7; ch++)
            {
                Buf[7] += Buf[ch];
            }
            bOk = m_if.RAW_Serial(Buf, 8, 5);
            if (!bOk)
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close(); 
                Vision.visionPicReset(); 
                return; 
            }

            // A reply other than BACK stops before the checksum request.
            if (Buf[0] != 'B' || Buf[1] != 'A' || Buf[2] != 'C' || Buf[3] != 'K')
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close(); 
                Vision.visionPicReset(); 
                return; 
            }

		
            // LA waits 7 seconds, longer than the others, and must answer 'B','V' followed by four
            // checksum bytes.
            Buf[0] = (byte)'L'; Buf[1] = (byte)'A'; //  about to send program
            Buf[2] = (byte)0; Buf[3] = (byte)0; Buf[4] = (byte)0; Buf[5] = (byte)0; Buf[6] = (byte)0; Buf[7] = (byte)0;
            for (ch = 0; ch < 7; ch++)
            {
                Buf[7] += Buf[ch];
            }
            // The reply overwrites Buf, so bytes 2 to 5 read below come from the PIC.
            bOk = m_if.RAW_Serial(Buf, 8, 7);
            if (!bOk)
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close(); 
                Vision.visionPicReset(); 
                return;
            }
            // Only the two leading bytes are checked before the checksum bytes are used.
            if (Buf[0] != 'B' || Buf[1] != 'V')
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close(); 
                Vision.visionPicReset(); 
                return; 
            }

            // Big-endian: bytes 0x00, 0x01, 0x1A, 0x2B give 0x00011A2B (72235).
            nChkons =
                (((Int64)Buf[2]) << 24) +
                (((Int64)Buf[3]) << 16) +
                (((Int64)Buf[4]) << 8) +
                (((Int64)Buf[5]) & 0xFF);
		
            // Must equal the value parsed from the 'C' line of Vision.qug, or the update counts as
            // failed.
            if (nChkons != m_nChecksum)
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset(); 
                return; 
            }

            // Only the send result of LE is checked; its reply is not compared.
            Buf[0] = (byte)'L'; Buf[1] = (byte)'E'; //  about to send program
            Buf[2] = (byte)0; Buf[3] = (byte)0; Buf[4] = (byte)0; Buf[5] = (byte)0; Buf[6] = (byte)0; Buf[7] = (byte)0;
            for (ch = 0; ch < 7; ch++)
            {
                Buf[7] += Buf[ch];
            }
            bOk = m_if.RAW_Serial(Buf, 8, 5);
            if (!bOk)
            { 
                this.Invoke(m_picUpdateProgress, 0);
                m_if.Close();
                Vision.visionPicReset();
                return; 
            }

            // Success cleanup matches the failure cleanup, except that m_bFail is cleared.
            this.Invoke(m_picUpdateProgress, 0);
            m_if.Close();
            Vision.visionPicReset();
            // Cleared before the post so PIC_Thread sees false and does not post the next step a
            // second time.
            m_bFail = false;
            this.BeginInvoke(m_DoNextAction);

        }

        /// <summary>
        /// Starts a timer that cycles the bar every 500 ms and a worker that copies the
        /// applications; the worker disables the timer and posts the last step.
        /// </summary>
        private void UpdateApp()
        {

            lblStatus.Text = "Software Update....Step 3 of 3";
            lblStatus.Refresh();

            pbProgress.Value = 0;
            // DirDelProgress cycles the bar between 0 and this maximum.
            pbProgress.Maximum = 50;
            pbProgress.Refresh();

            m_tmrMisc = new System.Windows.Forms.Timer();
            // Timer is used to advance progress bar periodically
            m_tmrMisc.Interval = m_nTimerInterval;
            // A Windows Forms timer fires on the UI thread, so the tick handler's Invoke runs on
            // that same thread.
            m_tmrMisc.Tick += new EventHandler(m_tmrDirDel_Tick);

            m_tmrMisc.Enabled = true;

            // The copy runs off the UI thread so the timer can keep the bar moving.
            m_threadApp = new Thread(new ThreadStart(App_ThreadProc));
            m_threadApp.Start();
        }

        /// <summary>
        /// Example: -30 clears the bar and sets its maximum to 30; 5 raises the maximum by 5; -1
        /// advances the bar by one.
        /// </summary>
        private void AppUpdateProgress(int nCount)
        {
            if (nCount == -1)
                pbProgress.Value += 1;
            else if (nCount < -1)
            {
                pbProgress.Value = 0;
                // Any code below -1 is negated, so -30 gives a maximum of 30.
                pbProgress.Maximum = nCount * -1;
            }
            else
                pbProgress.Maximum += nCount;

        }

        /// <summary>
        /// Runs every 500 ms while m_tmrMisc is enabled during the application step.
        /// </summary>
        private void m_tmrDirDel_Tick(Object sender, EventArgs e)
        {
            this.Invoke(m_dirDelProgress);

        }

        /// <summary>
        /// At the maximum the bar goes back to 0, so it cycles as a busy indicator instead of
        /// showing real progress.
        /// </summary>
        private void DirDelProgress()
        {
            if (pbProgress.Value >= pbProgress.Maximum)
                pbProgress.Value = 0;
            else
                pbProgress.Value += 1;
        }

        /// <summary>
        /// For every folder under the update App folder it builds a fresh copy named with "New",
        /// moves the installed folder aside as "Backup", renames the fresh copy into place, then
        /// deletes the backup. A missing folder is skipped only for DirectoryNotFoundException;
        /// other I/O errors end the worker before the next step is posted.
        /// </summary>
        private void App_ThreadProc()
        {

            // Each subfolder name is one application to install.
            string[] astrApps = System.IO.Directory.GetDirectories(strAppDir);
            string[] astrNames = new string[astrApps.Length];
            int nCount = 0;

            foreach (string strApp in astrApps)
            {
                // Drops the folder prefix and one separator: "\USB Disk\Updates\App\Vision"
                // becomes "Vision".
                astrNames[nCount++] = strApp.Substring(strAppDir.Length+1);
            }

            // Targets share this drive root: for an application "X", the folders are X, XNew and
            // XBackup.
            string strDrive = @"\DataFlash";
            foreach (string strApp in astrNames)
            {
                // generate new dir path with extension New
                String strNewDir =System.IO.Path.Combine(strDrive, strApp+"New");
                
                // remove any trace of previous new dir
                try
                {
                    // Clears any folder left over from an earlier run, because RecursiveCopy
                    // cannot overwrite existing files.
                    System.IO.Directory.Delete(strNewDir, true);
                }
                catch (System.IO.DirectoryNotFoundException)
                {	/* nothing to do */	}

                //create a new  dir
                System.IO.Directory.CreateDirectory(strNewDir);

                //Copy all files from updates dir to new dir
                RecursiveCopy(System.IO.Path.Combine(strAppDir, strApp), strNewDir);

                // rename current dir to old dir 
                String strCurDir = System.IO.Path.Combine(strDrive, strApp);
                String strOldDir = System.IO.Path.Combine(strDrive, strApp+"Backup");
                // first delete any left-over old dir
                try
                {
                    // Directory.Move fails when the target exists, so an old backup must go first.
                    System.IO.Directory.Delete(strOldDir, true);
                }
                catch (System.IO.DirectoryNotFoundException)
                { /* nothing to do */ }

                // rename cur dir to old dir
                try
                {
                    // An application not yet installed has no current folder; the exception is
                    // caught and the copy simply becomes the installed folder.
                    System.IO.Directory.Move(strCurDir, strOldDir);
                }
                catch (System.IO.DirectoryNotFoundException)
                { /* nothing to do */ }

                // rename new dir to cur dir
                strCurDir = System.IO.Path.Combine(strDrive, strApp + "New");
                String strNewDir1 = System.IO.Path.Combine(strDrive, strApp);
                try
                {
                    // After this step the installed folder holds only the files copied from the
                    // update.
                    System.IO.Directory.Move(strCurDir, strNewDir1);
                }
                catch (System.IO.DirectoryNotFoundException)
                { /* nothing to do */ }

                // remove old dir
                strCurDir = System.IO.Path.Combine(strDrive, strApp + "Backup");
                try
                {
                    m_tmrMisc.Enabled = true; // progress bar on
                    System.IO.Directory.Delete(strCurDir, true);
                }
                catch (System.IO.DirectoryNotFoundException)
                { /* nothing to do */ }
            }

            // Stops the bar before disposing the timer and posting step 3.
            m_tmrMisc.Enabled = false;
            m_tmrMisc.Dispose();

            // Posts step 3 only after every application is processed.
            this.BeginInvoke(m_DoNextAction);

        }

        /// <summary>
        /// Copies all files and subdirectories of the src dir
        /// into the dest dir
        /// </summary>
        /// <param name="strSourceDir"></param>
        /// <param name="strDestDir"></param>
        private void RecursiveCopy(String strSourceDir, String strDestDir)
        {
            // Each file name is found by dropping the source path and one separator. File.Copy
            // does not overwrite, so the destination must not already hold a file of that name.
            String[] astrFiles = System.IO.Directory.GetFiles(strSourceDir);

            foreach (String strSrcFile in astrFiles)
            {
                // get file only name
                String strFile = strSrcFile.Substring(strSourceDir.Length + 1);
                // reconstruct path in Flash card
                String strDestFile = System.IO.Path.Combine(strDestDir, strFile);
                // copy file
                System.IO.File.Copy(strSrcFile, strDestFile);
            }

            // Now copy any subdirectories
            string[] astrSubDirs = System.IO.Directory.GetDirectories(strSourceDir);
            // Each subfolder is created and then filled by a recursive call, so the whole source
            // tree is copied depth first.
            foreach (String strSrcSubDir in astrSubDirs)
            {
                // get subdir own name
                String strSubDir = strSrcSubDir.Substring(strSourceDir.Length + 1);
                // reconstruct path in Flash card
                String strDestSubDir = System.IO.Path.Combine(strDestDir, strSubDir);

                //create a new  dir
                System.IO.Directory.CreateDirectory(strDestSubDir);

                //Copy all files from updates dir to new dir
                RecursiveCopy(strSrcSubDir, strDestSubDir);
 
            }
        }


        /// <summary>
        /// Adds to the installed applications list every name from the update list not already in
        /// it, in update-list order, and writes the result to a new temporary file returned through
        /// UpdatedTocFile. Returns false when the installed list is missing or cannot be read, or
        /// when the temporary file cannot be opened. A name that appears twice in the update list
        /// is added once.
        /// </summary>
        private bool CheckAndUpdateToc(out String UpdatedTocFile)
        {
            UpdatedTocFile = "";

            String[] astrCurrentFiles = new String[0];
            // Without an installed list nothing is merged and UpdatedTocFile stays empty.
            if (!System.IO.File.Exists(_TargetAppsToc)) return false;

            String[] astrSourceFiles = new String[0];

            Boolean bHasUpdateToc = false;
            Boolean bSourceHasBeenRead = false;
            // read update toc (source)
            if (System.IO.File.Exists(_SourceAppsToc))
                bHasUpdateToc = true;
                
            // A missing or unreadable update list is skipped, and the installed list is written
            // out unchanged.
            if (false == ReadToc(_TargetAppsToc, out astrCurrentFiles))
                return false;

            // update source list if it exists
            if (bHasUpdateToc)
            {
                if (ReadToc(_SourceAppsToc, out astrSourceFiles))
                    bSourceHasBeenRead = true;
            }
            // make sure that all files in source are present in current, and if not, add them
            if (bHasUpdateToc && bSourceHasBeenRead)
            {

                Boolean bIsFound = false;
                String fileName = "";
                // Linear search per name; each addition grows the array by one element through
                // ResizeStringArray.
                for (int nCount = 0; nCount < astrSourceFiles.Length; ++nCount)
                {
 
                    bIsFound = false;
                    fileName = astrSourceFiles[nCount];
                    for (int nIndex = 0; nIndex < astrCurrentFiles.Length; ++nIndex)
                    {
                        if (astrCurrentFiles[nIndex] == fileName)
                        {
                            bIsFound = true;
                            break;
                        }
                    }

                    if (!bIsFound)
                    {

                        // The array grows before the assignment, so the new name always lands in
                        // the last slot.
                        ResizeStringArray(ref astrCurrentFiles, astrCurrentFiles.Length + 1);
                        astrCurrentFiles[astrCurrentFiles.Length - 1] = fileName;
                    }
                }
            } // eof update by source and completed additions if new names were found


            // create temp file for new Apps TOC
            UpdatedTocFile = System.IO.Path.GetTempFileName();

            // Path.GetTempFileName creates an empty file, so this check normally passes.
            if (!System.IO.File.Exists(UpdatedTocFile)) return true; // nothing to do

            System.IO.FileStream f;
            try
            {
                // OpenOrCreate opens the empty temporary file, and setting the position to the end
                // means writing starts after any content it has.
                f = new System.IO.FileStream(UpdatedTocFile, System.IO.FileMode.OpenOrCreate);
            }
            catch
            {
                return false;
            }
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(f))
            {
                // write "Current" to file
                f.Position = f.Length;
                for (int nCount = 0; nCount < astrCurrentFiles.Length; ++nCount)
                    sw.WriteLine(astrCurrentFiles[nCount]);

                sw.Close();
            }
            return true;
        }

        /// <summary>
        /// Makes a new array of the same element type and copies the first min(old, new) entries.
        /// Growing leaves the new slots null and shrinking drops the tail, e.g. 3 to 2 keeps the
        /// first two.
        /// </summary>
        private static void ResizeStringArray(ref string[] a, int newSize)
        {
            // The element type is read from the array at run time, so the cast below matches it
            // for string arrays.
            Array newArray = Array.CreateInstance(a.GetType().GetElementType(), newSize);
            int copySize = Math.Min(a.Length, newSize);
            if (copySize > 0)
            {
                Array.Copy(a, newArray, copySize);
            }

            a = (String[])newArray;
        }

        /// <summary>
        /// Returns true once the file opens, even if every line is empty, in which case FileList is
        /// empty. Returns false when the file is missing or opening it throws.
        /// </summary>
        private Boolean ReadToc(String FullFileName, out String[] FileList)
        {
            FileList = new String[0];

            // FileList is already an empty array, so callers get a non-null list even when this
            // returns false.
            if (!System.IO.File.Exists(FullFileName)) return false;

            System.IO.FileStream f;
            try
            {
                f = new System.IO.FileStream(FullFileName, System.IO.FileMode.Open);
            }
            catch
            {
                return false;
            }

            String strAppLeafName = "";
            using (System.IO.StreamReader sr = new System.IO.StreamReader(f))
            {
                do
                {
                    strAppLeafName = sr.ReadLine();
                    // Empty lines are skipped; other lines, including ones that are only spaces,
                    // are kept as they are.
                    if (strAppLeafName != null && strAppLeafName != "")
                    {
                        ResizeStringArray(ref FileList, FileList.Length + 1);
                        FileList[FileList.Length - 1] = strAppLeafName;
                    }
                } while (sr.Peek() >= 0);
            }
            return true;
        }

        /// <summary>
        /// Any exception from the existence check counts as no RAM disk.
        /// </summary>
        public bool CheckForRamDisk()
        {
            try
            {
                if (System.IO.Directory.Exists(RAMDISK))
                    return true;
       
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes AutoMount 0 under the LpRamDisk profile key, then Flags 0x04 under the RamDisk
        /// driver key. Only when every registry step succeeds does it delete \DataFlash\Vision and
        /// call Vision.lpReset. Each step runs only if all earlier ones succeeded.
        /// </summary>
        public bool DisableRamDisk()
        {
            UIntPtr hKey;
            // ERROR_SUCCESS is 0, so any non-zero status stops the remaining steps.
            Boolean bok = (ERROR_SUCCESS == RegOpenKeyEx(HKEY_LOCAL_MACHINE, @"System\StorageManager\Profiles\LpRamDisk",
                                  0, 0, out hKey));
            if (bok)
            {
                Int32 value = 0;
                bok = (ERROR_SUCCESS == RegSetValueEx(hKey, "AutoMount", System.IntPtr.Zero, RegistryValueKind.DWord, ref value, INT32_BYTE_SIZE));
                RegCloseKey(hKey);
            }

            if (bok)
            {
                bok = (ERROR_SUCCESS == RegOpenKeyEx(HKEY_LOCAL_MACHINE, @"Drivers\BuiltIn\RamDisk",
                      0, 0, out hKey));
            }

            if (bok)
            {
                // The value is written as a four-byte DWORD through INT32_BYTE_SIZE.
                Int32 value = 0x04;

                bok = (ERROR_SUCCESS == RegSetValueEx(hKey, "Flags", System.IntPtr.Zero, RegistryValueKind.DWord, ref value, INT32_BYTE_SIZE));
            }


            if (bok)
            {
                // The folder and everything under it is removed before Vision.lpReset is called.
                string strFlashRam = @"\DataFlash\Vision";
                if (System.IO.Directory.Exists(strFlashRam))
                    System.IO.Directory.Delete(strFlashRam, true);

                Vision.lpReset();
            }

            // Returns false on every path, so the result says nothing about success; UpgradeOs
            // ignores it.
            return false;
        }


        /// <summary>
        /// Runs on the UI thread in step 1. A timer counts ticks in m_nTimeElapse while the loop
        /// pumps messages with DoEvents so ticks and repaints happen. The loop waits until the
        /// upgrade program exits, with no upper limit. Returns true when the exit code is non-zero;
        /// DoNextAction ignores the result.
        /// </summary>
        private bool UpgradeOs()
        {
            bool bTimeOut = false;
            lblStatus.Text = "Software Update....Step 2 of 3";
            lblStatus.Refresh();
            
            m_tmrMisc = new System.Windows.Forms.Timer();
            m_tmrMisc.Interval = m_nTimerInterval;
            m_tmrMisc.Tick += new EventHandler(m_tmrOsTimeout_Tick);
            m_tmrMisc.Enabled = true;

            pbProgress.Maximum = 100;

            // Runs before the upgrade program starts, and DisableRamDisk calls Vision.lpReset when
            // all its registry steps succeed.
            if (CheckForRamDisk())
                DisableRamDisk();

            System.Diagnostics.Process process = null;

            m_nTimeElapse = 0;
            // The program is taken from the Recovery folder, not the OS folder checked in OnLoad.
            String strApp = System.IO.Path.Combine(strRecOsDir, "lpupgradeA02.exe");
            
            // execute application
            process = System.Diagnostics.Process.Start(strApp, "");

            // Polls about every 500 ms; m_tmrMisc ticks only because DoEvents processes its
            // messages.
            while (!process.HasExited)
            {
                // bTimeOut makes the message appear once, after more than 120 ticks (60 seconds),
                // and the wait then continues.
                if (m_nTimeElapse > _UpgradeTimeOut && !bTimeOut)
                {
                    bTimeOut = true;
                    MessageBox.Show("Please reset Vision by holding the power button for 6 seconds and restart.");
                }

                this.Invoke(m_OsUpdateProgress);
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(500);
            }

            m_tmrMisc.Enabled = false;
            m_tmrMisc.Dispose();

            // Reached only after the loop sees the process exit, so HasExited is true here.
            if (!process.HasExited)
            {
                process.Kill();
                return false;
            }
            else
                return (process.HasExited ? process.ExitCode != 0 : false);

        }

        /// <summary>
        /// Same wait as UpgradeOs but limited to m_nRecOsTimeout ticks (180, about 90 seconds); a
        /// process still running then is killed and the method returns false. Otherwise it returns
        /// true for a non-zero exit code.
        /// </summary>
        private bool InstallRecoveryOs()
        {
            lblStatus.Text = "Installing backup OS - Unit will reboot automatically";
            lblStatus.Refresh();

            m_tmrMisc = new System.Windows.Forms.Timer();
            m_tmrMisc.Interval = m_nTimerInterval;
            m_tmrMisc.Tick += new EventHandler(m_tmrOsTimeout_Tick);
            m_tmrMisc.Enabled = true;

            pbProgress.Maximum = 100;

            System.Diagnostics.Process process = null;

            m_nTimeElapse = 0;
            String strApp = System.IO.Path.Combine(strRecOsDir, "lpupgradeA02.exe");

            // execute application
            process = System.Diagnostics.Process.Start(strApp, "");

            // Stops at exit or timeout, whichever comes first.
            while (!process.HasExited && m_nTimeElapse < m_nRecOsTimeout)
            {
                this.Invoke(m_OsUpdateProgress);
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(500);
            }

            m_tmrMisc.Enabled = false;
            m_tmrMisc.Dispose();

            // True only when the tick limit ended the loop.
            if (!process.HasExited)
            {
                process.Kill();
                return false;
            }
            else
                return (process.HasExited ? process.ExitCode != 0 : false);

        }
        //---------------------------------------------

        private bool VerifyRecoveryOs()
        {
            // Starts Verify_ThreadProc and waits on the calling thread, stepping the bar by 10
            // every 500 ms until the worker finishes. If the recovery image is not verified and
            // the Recovery folder exists, it runs InstallRecoveryOs. Returns false in every case.
            lblStatus.Text = "Verifying the recovery OS - Please wait";
            lblStatus.Refresh();


            _VerifyFinished = false;

            pbProgress.Maximum = 100;
            _BackupOsVerify = new Thread(new ThreadStart(Verify_ThreadProc));
            _BackupOsVerify.Start();

            // The worker sets _VerifyFinished on all three of its exits, including the catch, so
            // this loop always ends once the worker returns.
            while (!_VerifyFinished)
            {
                this.Invoke(_OsVerifyProgress);
                System.Threading.Thread.Sleep(500);
            }

            // Checked only after _VerifyFinished, when the worker has written the result.
            if (!_BackupOsVerified)
            { 
                if (System.IO.Directory.Exists(strRecOsDir))
                {
                    InstallRecoveryOs();
                }
            }

            return false;
        }

        /// <summary>
        /// Verifies Recovery\NK.bin through lpVerifyRecoveryOS. Any exception from the native call,
        /// such as a missing DLL or entry point, counts as not verified.
        /// </summary>
        private unsafe void Verify_ThreadProc()
        {
            Int32 nBytesVerified = 0;
            String strFile = System.IO.Path.Combine(strRecOsDir, "NK.bin");
            // With no image file the result is not verified, which still lets VerifyRecoveryOs try
            // InstallRecoveryOs.
            if (!System.IO.File.Exists(strFile))
            {
                _BackupOsVerified = false;
                _VerifyFinished = true;
                return;
            }

            try
            {
                // The byte count is written through a pointer to this local, which is why the
                // method is unsafe; the count is not used afterwards.
                if (false != lpVerifyRecoveryOS(strFile, &nBytesVerified))
                {
                    _BackupOsVerified = true;
                    _VerifyFinished = true;
                    return;
                }
            }
            catch { }

            // Reached when the call returned false or threw.
            _BackupOsVerified = false;
            _VerifyFinished = true;
        }

        /// <summary>
        /// Steps by 10 and wraps at the maximum: from 0 with a maximum of 100 it goes 10, 20, …
        /// 100, then back to 0.
        /// </summary>
        private void OsVerifyProgress()
        {
            if (pbProgress.Value >= pbProgress.Maximum)
                pbProgress.Value = 0;
            else
                pbProgress.Value += 10;
        }

        //----------------------------------------------
        private bool UpdateOS()
        {
            // Sums the sizes of the files in the OS folder minus lpupdate.exe, runs lpUpdate with
            // QUIET, and waits up to m_nOsTimeout ticks (600, about 5 minutes). On timeout it
            // calls Vision.lpReset and returns false; otherwise it returns true for a non-zero
            // exit code.
            lblStatus.Text = "Updating OS - Unit will reboot automatically.";
            lblStatus.Refresh();

            m_tmrMisc = new System.Windows.Forms.Timer();
            m_tmrMisc.Interval = m_nTimerInterval;
            m_tmrMisc.Tick += new EventHandler(m_tmrOsTimeout_Tick);
            m_tmrMisc.Enabled = true;

            // Only files directly in the OS folder are counted, not subfolders.
            String[] astrXipFiles = System.IO.Directory.GetFiles(strOSDir);
            foreach (String strXipFile in astrXipFiles)
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(strXipFile);
                m_nOsFolderSize += fi.Length;
            }

            
            // FileInfo.Length throws FileNotFoundException if lpupdate.exe is missing, ending the
            // method before the program starts.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(System.IO.Path.Combine(strOSDir, "lpupdate.exe"));
            m_nLpUpdateSize = fileInfo.Length;
            // Example: files totalling 30 MB including a 1 MB lpupdate.exe leave 29 MB.
            m_nOsFolderSize -= m_nLpUpdateSize;
            pbProgress.Maximum = 100;

            System.Diagnostics.Process process = null;

            m_nTimeElapse = 0;
            String strApp = System.IO.Path.Combine(strOSDir, "lpUpdate");

            // execute application
            process = System.Diagnostics.Process.Start(strApp, "QUIET");

            // Polls about every 500 ms, pumping messages so the timer can advance m_nTimeElapse.
            while (!process.HasExited && m_nTimeElapse < m_nOsTimeout)
            {
                this.Invoke(m_OsUpdateProgress);
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(500);
            }

            m_tmrMisc.Enabled = false;
            m_tmrMisc.Dispose();

            // True only when the tick limit ended the loop while the program still ran.
            if (!process.HasExited)
            {
                Vision.lpReset();
                return false;
            }
            else
                return (process.HasExited ? process.ExitCode != 0 : false);

        }
        
        /// <summary>
        /// Advances by one and wraps to 0 at the maximum, so the bar cycles while an external
        /// program runs.
        /// </summary>
        private void OsUpdateProgress()
        {
            if (pbProgress.Value >= pbProgress.Maximum)
                pbProgress.Value = 0;
            else
                pbProgress.Value += 1;

        }

        /// <summary>
        /// Each 500 ms tick adds one, so the OS timeouts above are in half-second units.
        /// </summary>
        private void m_tmrOsTimeout_Tick(object sender, EventArgs e)
        {
            m_nTimeElapse++;
        }

    }
}
