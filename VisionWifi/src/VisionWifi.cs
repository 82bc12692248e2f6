/*
 * Streams fast-log data blocks from the device through native DLL calls on a background thread,
 * and provides a dialog that edits a network's EAP authentication choices and certificate file
 * paths. SetupNewLogAndStart builds an 8-byte command, allocates the read buffer and the block
 * queue, and starts FastLogThreadProc. That thread closes the PIC interface, starts the stream,
 * and queues a copy of the buffer after every read until StopLogging clears the running flag and
 * joins it. Callers drain the queued blocks oldest-first through GetNextData. CertsDialog writes
 * each edit straight into the NetworkDetails it was given and hands that same object back through
 * UpdatedDetails.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;

using JalreNex;

namespace VisionWifi
{
    /// <summary>
    /// Runs one streaming session at a time; SetupNewLogAndStart must be called before StopLogging,
    /// which otherwise joins a null thread.
    /// </summary>
    public class FastLogThread
    {
        private VisionWifi _Parent;
        private PIC _Pic;
        /// <summary>
        /// Holds microseconds at first, then is overwritten with the encoded interval that goes
        /// into command bytes 3 and 4.
        /// </summary>
        private ulong _IntervalInMicroseconds;
        private int _BlockSize;
        private int _ChannelsToLog;
        /// <summary>
        /// Static, so every instance shares it, and each SetupNewLogAndStart replaces it.
        /// </summary>
        private static ushort[] _VisionBuffer;
        /// <summary>
        /// Eight bytes: 'A', 'W', channel count, encoded interval high byte, low byte, two zero
        /// bytes, then a checksum of the first seven.
        /// </summary>
        private byte[] _Command;
        private int _BufferLength;
        private bool _ThreadRunning = false;
        /// <summary>
        /// Set when VisionStreamStart fails, so the read loop never runs.
        /// </summary>
        private bool _CommsError = false;
        private Thread _FastLogThread;
        /// <summary>
        /// FIFO of copied blocks, shared by the logging thread and GetNextData under its SyncRoot
        /// lock.
        /// </summary>
        private ArrayList _BufferedData;

        private CalroVan.InterfaceBase.TriggerOnType _TriggerSource; // either auto, digital or analogue
        private CalroVan.InterfaceBase.TriggerDigitalChannelType _DigitalTriggerSource; //trigger source (digital only)
        private CalroVan.InterfaceBase.TriggerPrePositionType _PreTrigger; //amount of data to be included from before

        private DateTime _StartTime;
        private int _SamplesHoldIndex;
        private int _PreTriggerIndex;

        private CalroVan.InterfaceBase.TriggerComparisonType _Comparison; //rising or falling for analogue trigger
        private int _AnalogTriggerChannel; //channel to use for analogue trigger
        private int _LogsToTake;	//number to log (including the trigger)

        private float _AnalogTriggerValue;
        private int _AdcTriggerValue;

        // firmware echos the commmand back with this number.  This should be used to verify correct
        // connection is being used if more than 1 loggerhead is connected to the device.
        private int Handle;
        private TimeSpan _Interval;
        private bool _Triggered;
        private bool _CauseTrigger;
        private bool _TriggerWait1;
        private bool _LoggingFinished;
        private bool _LoggingAborted;
        private VLTestType _TriggerRoutine1;
        private VLTestType _TriggerRoutine2;
        private Thread _LoggingThread = null;
        private ushort[,] _RawData;
        private int _StartReading;
        public event RemoteLogFinishedHandler RemoteLogFinishedEvent;
        public event RemoteLogTriggeredHandler RemoteLogTriggeredEvent;

        public ushort[,] RawData
        {
            get
            {
                return _RawData;
            }
        }

        public int StartReading
        {
            get
            {
                return _StartReading;
            }
        }

        public void AbortLogging()
        {
            _LoggingAborted = true;
        }

        /// <summary>
        /// Takes a pointer to the command bytes, their count, and the block size in bytes.
        /// </summary>
        [DllImport("visionpic.dll")]
        public unsafe static extern bool VisionStreamStart(byte* pCommand, int dwCmdLen, int dwBlockSize);

        [DllImport("visionpic.dll")]
        public static extern bool VisionStreamStop();

        /// <summary>
        /// Fills the caller's buffer, which is sized to BlockSize/2 ushorts, that is BlockSize
        /// bytes.
        /// </summary>
        [DllImport("visionpic.dll")]
        public unsafe static extern bool VisionStreamRead(ushort* pBuffer);

        [DllImport("launchpad.dll")]
        public static extern bool visionPicReset( );


        /// <summary>
        /// Delegate used to pass information to the main logger when a triggered 
        /// remote logging has been set.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void RemoteLogFinishedHandler(object sender, LoggingEventArgs e);
        public delegate void RemoteLogTriggeredHandler(object sender, LoggingEventArgs e);
        private enum VLTestType
        {
            AnalogueHigh,
            AnalogueLow
        }

        public FastLogThread(VisionWifi parent, PIC Pic)
        {
            _Parent = parent;
            _Pic = Pic;
        }

        /// <summary>
        /// Interval arrives in 100 ns ticks, so dividing by 10 gives microseconds. Example: 5 ms is
        /// 50000 ticks, which gives 5000 us. That falls in the millisecond band, so it becomes 5
        /// with bit 12 set, 4101, and is sent as bytes 16 and 5.
        /// </summary>
        public void SetupNewLogAndStart(ulong IntervalTimeAsTicks, int ChannelsToLog, int BlockSize )
        {
            _IntervalInMicroseconds = IntervalTimeAsTicks / 10;
            _ChannelsToLog = ChannelsToLog;

            _Command = new byte[8];
            _Command[0] = (byte)'A';
            _Command[1] = (byte)'W';
            _Command[2] = (byte)_ChannelsToLog;

            // Below 1000 us the raw microsecond count is sent with bits 12 and 13 clear.
            if ( _IntervalInMicroseconds < 1000 )
            {
            }
            else if ( _IntervalInMicroseconds < 1000000 )
            {
                // Integer division truncates, so 1500 us is sent as 1 ms.
                _IntervalInMicroseconds = _IntervalInMicroseconds / 1000;
                _IntervalInMicroseconds |= ( 1 << 12 );
            }
            else
            {
                // Example: 2 s gives 2000000 us, which becomes 2 with bit 13 set, 8194, sent as
                // bytes 32 and 2.
                _IntervalInMicroseconds = _IntervalInMicroseconds / 1000000;
                _IntervalInMicroseconds |= ( 1 << 13 );
            }

            _Command[3] = (byte)( _IntervalInMicroseconds / 256 );
            _Command[4] = (byte)( _IntervalInMicroseconds % 256 );
            _Command[5] = 0;
            _Command[6] = 0;
            _Command[7] = 0;
            // Byte addition wraps modulo 256; byte 7 starts at zero, so it ends as the sum of
            // bytes 0 to 6. With 4 channels and 5 ms this is 65+87+4+16+5 = 177.
            for ( int count = 0; count < 7; count++ )
                _Command[7] += _Command[count];

            _BufferLength = _Command.Length;

            _BlockSize = BlockSize;
            // BlockSize is in bytes and is halved to count ushorts; an odd size drops the last
            // byte.
            _VisionBuffer = new ushort[ _BlockSize/2 ];

            // A fresh queue discards any blocks left from an earlier session.
            _BufferedData = new ArrayList();

            _FastLogThread = new Thread( new ThreadStart( FastLogThreadProc ) );
            _FastLogThread.Priority = ThreadPriority.Highest;
            _ThreadRunning = true;
            _FastLogThread.Start();
        }

        /// <summary>
        /// Runs on the high-priority thread; stop and reset at the end run whether or not the
        /// stream started.
        /// </summary>
        unsafe private void FastLogThreadProc()
        {
            // we need to close the comms port before we can use it from the visionpic.dll
            _Pic.Interface.Close();

            bool started = true;
            // Pinning keeps the command array from moving while native code holds the pointer.
            fixed( byte *cmd = _Command )
            {
                if( !VisionStreamStart( cmd, _BufferLength, _BlockSize ) )
                {
                    _CommsError = true;
                    started = false; // Dont continue submitting log requests...
                }
            }

            if( started )
            {
                // _ThreadRunning is set before the thread starts, so a StopLogging that runs
                // before this point ends the loop straight away.
                while( _ThreadRunning )
                {
                    fixed( ushort *buf = _VisionBuffer )
                        VisionStreamRead( buf ); // discard blocks until a complete block is received

                    // Make a copy of the buffer for storage
                    ushort[] temp = new ushort[ _VisionBuffer.Length ];
                    // The same buffer is refilled by the next read, so queuing it directly would
                    // make every queued entry the latest block.
                    _VisionBuffer.CopyTo( temp, 0 );

                    // Same lock as GetNextData, so a consumer never sees the list mid-change.
                    lock( _BufferedData.SyncRoot )
                    {
                        _BufferedData.Add( temp );
                    }
                }
            }

            // Reached after the loop ends or after a failed start, releasing the stream and
            // resetting through the second DLL.
            VisionStreamStop();
            visionPicReset();
            Thread.Sleep( 1 );
        }

        /// <summary>
        /// The loop checks the flag only between reads, so Join returns after the current read and
        /// copy finish.
        /// </summary>
        public void StopLogging()
        {
            _ThreadRunning = false;
            _FastLogThread.Join();
        }

        /// <summary>
        /// Returns the oldest queued block, or null when none is waiting. Blocks queued before
        /// StopLogging stay available after it.
        /// </summary>
        public ushort[] GetNextData()
        {
            ushort[] ret = null;

            lock( _BufferedData.SyncRoot )
            {
                if( _BufferedData.Count > 0 )
                {
                    ret = (ushort[])_BufferedData[0];
                    _BufferedData.RemoveAt( 0 );
                }
            }

            return ret;
        }

        /// <summary>
        /// Compares an ADC reading with _AdcTriggerValue. With a threshold of 2000, a reading of
        /// 2000 passes AnalogueHigh and fails AnalogueLow.
        /// </summary>
        private bool VLTestTrigger( VLTestType nTest, int nTestADC )
        {
            switch ( nTest )
            {
                case VLTestType.AnalogueHigh: return ( nTestADC >= _AdcTriggerValue );
                case VLTestType.AnalogueLow: return ( nTestADC < _AdcTriggerValue );
                default: return true;
            }
        }
    }

    /// <summary>
    /// Carries one result code to the finished and triggered handlers.
    /// </summary>
    public class LoggingEventArgs
    {
        private LogResultCode _LogResultCode;

        public LoggingEventArgs(LogResultCode Result)
        {
            _LogResultCode = Result;
        }

        public LogResultCode ResultCode
        {
            get
            {
                return _LogResultCode;
            }
        }
        public enum LogResultCode
        {
            Triggered,
            Logged,
            Stopped,
            CommsError
        }
    }
    public class CertsDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Matched against the combo boxes' Tag strings to tell inner from outer in one shared
        /// handler.
        /// </summary>
        private string INNER_AUTH = "1";
        private string OUTER_AUTH = "2";
        /// <summary>
        /// Each value matches one button's Tag, so the two shared click handlers can tell which
        /// panel was clicked.
        /// </summary>
        private const string CA_CERT_ADD = "1";
        private const string CA_CERT_REMOVE = "2";
        private const string CLIENT_CERT_ADD = "3";
        private const string CLIENT_CERT_REMOVE = "4";
        private const string CLIENT_KEY_ADD = "5";
        private const string CLIENT_KEY_REMOVE = "6";
        private MainMenu mainMenu1;
        private Button OkButton;
        private Button CACertAddButton;
        private Panel CACertPanel;
        private Panel ClientCertPanel;
        private Panel ClientKeyPanel;
        private Label CACertTitle;
        private Button CACertRemoveButton;
        private Label CACertLabel;
        private Label ClientCertLabel;
        private Label ClientCertTitle;
        private Label ClientKeyLabel;
        private Label ClientKeyTitle;
        private Button ClientCertRemoveButton;
        private Button ClientCertAddButton;
        private Button ClientKeyRemoveButton;
        private Button ClientKeyAddButton;
        private Button CancelButton;
        private Panel AuthenticationPanel;
        private Label OuterAuthenticationLabel;
        private Label InnerAuthenticatinLabel;
        private ComboBox InnerAuthCombobox;
        private ComboBox OuterAuthCombobox;

        private Pen _PanelPen;
        /// <summary>
        /// The caller's object; edits are applied to it as controls change, before OK or Cancel is
        /// pressed.
        /// </summary>
        private NetworkDetails _SelectedNetwork;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.OkButton = new System.Windows.Forms.Button();
            this.CACertAddButton = new System.Windows.Forms.Button();
            this.CACertPanel = new System.Windows.Forms.Panel();
            this.CACertLabel = new System.Windows.Forms.Label();
            this.CACertRemoveButton = new System.Windows.Forms.Button();
            this.CACertTitle = new System.Windows.Forms.Label();
            this.ClientCertPanel = new System.Windows.Forms.Panel();
            this.ClientCertRemoveButton = new System.Windows.Forms.Button();
            this.ClientCertAddButton = new System.Windows.Forms.Button();
            this.ClientCertLabel = new System.Windows.Forms.Label();
            this.ClientCertTitle = new System.Windows.Forms.Label();
            this.ClientKeyPanel = new System.Windows.Forms.Panel();
            this.ClientKeyRemoveButton = new System.Windows.Forms.Button();
            this.ClientKeyAddButton = new System.Windows.Forms.Button();
            this.ClientKeyLabel = new System.Windows.Forms.Label();
            this.ClientKeyTitle = new System.Windows.Forms.Label();
            this.CancelButton = new System.Windows.Forms.Button();
            this.AuthenticationPanel = new System.Windows.Forms.Panel();
            this.OuterAuthCombobox = new System.Windows.Forms.ComboBox();
            this.InnerAuthCombobox = new System.Windows.Forms.ComboBox();
            this.OuterAuthenticationLabel = new System.Windows.Forms.Label();
            this.InnerAuthenticatinLabel = new System.Windows.Forms.Label();
            this.CACertPanel.SuspendLayout();
            this.ClientCertPanel.SuspendLayout();
            this.ClientKeyPanel.SuspendLayout();
            this.AuthenticationPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // OkButton
            // 
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.OkButton.Location = new System.Drawing.Point(151, 219);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(72, 20);
            this.OkButton.TabIndex = 0;
            this.OkButton.Text = "OK";
            // 
            // CACertAddButton
            // 
            this.CACertAddButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.CACertAddButton.Location = new System.Drawing.Point(286, 24);
            this.CACertAddButton.Name = "CACertAddButton";
            this.CACertAddButton.Size = new System.Drawing.Size(72, 20);
            this.CACertAddButton.TabIndex = 1;
            this.CACertAddButton.Tag = "1";
            this.CACertAddButton.Text = "Add";
            // 
            // CACertPanel
            // 
            this.CACertPanel.Controls.Add(this.CACertLabel);
            this.CACertPanel.Controls.Add(this.CACertRemoveButton);
            this.CACertPanel.Controls.Add(this.CACertTitle);
            this.CACertPanel.Controls.Add(this.CACertAddButton);
            this.CACertPanel.Location = new System.Drawing.Point(12, 57);
            this.CACertPanel.Name = "CACertPanel";
            this.CACertPanel.Size = new System.Drawing.Size(452, 50);
            // 
            // CACertLabel
            // 
            this.CACertLabel.BackColor = System.Drawing.SystemColors.Window;
            this.CACertLabel.Location = new System.Drawing.Point(19, 23);
            this.CACertLabel.Name = "CACertLabel";
            this.CACertLabel.Size = new System.Drawing.Size(246, 20);
            this.CACertLabel.Text = "None";
            // 
            // CACertRemoveButton
            // 
            this.CACertRemoveButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.CACertRemoveButton.Location = new System.Drawing.Point(367, 24);
            this.CACertRemoveButton.Name = "CACertRemoveButton";
            this.CACertRemoveButton.Size = new System.Drawing.Size(72, 20);
            this.CACertRemoveButton.TabIndex = 4;
            this.CACertRemoveButton.Tag = "2";
            this.CACertRemoveButton.Text = "Remove";
            // 
            // CACertTitle
            // 
            this.CACertTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.CACertTitle.Location = new System.Drawing.Point(19, 4);
            this.CACertTitle.Name = "CACertTitle";
            this.CACertTitle.Size = new System.Drawing.Size(246, 20);
            this.CACertTitle.Text = "CA Certificate";
            // 
            // ClientCertPanel
            // 
            this.ClientCertPanel.Controls.Add(this.ClientCertRemoveButton);
            this.ClientCertPanel.Controls.Add(this.ClientCertAddButton);
            this.ClientCertPanel.Controls.Add(this.ClientCertLabel);
            this.ClientCertPanel.Controls.Add(this.ClientCertTitle);
            this.ClientCertPanel.Location = new System.Drawing.Point(12, 111);
            this.ClientCertPanel.Name = "ClientCertPanel";
            this.ClientCertPanel.Size = new System.Drawing.Size(452, 50);
            // 
            // ClientCertRemoveButton
            // 
            this.ClientCertRemoveButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.ClientCertRemoveButton.Location = new System.Drawing.Point(367, 22);
            this.ClientCertRemoveButton.Name = "ClientCertRemoveButton";
            this.ClientCertRemoveButton.Size = new System.Drawing.Size(72, 20);
            this.ClientCertRemoveButton.TabIndex = 5;
            this.ClientCertRemoveButton.Tag = "4";
            this.ClientCertRemoveButton.Text = "Remove";
            // 
            // ClientCertAddButton
            // 
            this.ClientCertAddButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.ClientCertAddButton.Location = new System.Drawing.Point(286, 22);
            this.ClientCertAddButton.Name = "ClientCertAddButton";
            this.ClientCertAddButton.Size = new System.Drawing.Size(72, 20);
            this.ClientCertAddButton.TabIndex = 4;
            this.ClientCertAddButton.Tag = "3";
            this.ClientCertAddButton.Text = "Add";
            // 
            // ClientCertLabel
            // 
            this.ClientCertLabel.BackColor = System.Drawing.SystemColors.Window;
            this.ClientCertLabel.Location = new System.Drawing.Point(19, 22);
            this.ClientCertLabel.Name = "ClientCertLabel";
            this.ClientCertLabel.Size = new System.Drawing.Size(246, 20);
            this.ClientCertLabel.Text = "None";
            // 
            // ClientCertTitle
            // 
            this.ClientCertTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.ClientCertTitle.Location = new System.Drawing.Point(19, 3);
            this.ClientCertTitle.Name = "ClientCertTitle";
            this.ClientCertTitle.Size = new System.Drawing.Size(246, 20);
            this.ClientCertTitle.Text = "Client Certificate";
            // 
            // ClientKeyPanel
            // 
            this.ClientKeyPanel.Controls.Add(this.ClientKeyRemoveButton);
            this.ClientKeyPanel.Controls.Add(this.ClientKeyAddButton);
            this.ClientKeyPanel.Controls.Add(this.ClientKeyLabel);
            this.ClientKeyPanel.Controls.Add(this.ClientKeyTitle);
            this.ClientKeyPanel.Location = new System.Drawing.Point(12, 164);
            this.ClientKeyPanel.Name = "ClientKeyPanel";
            this.ClientKeyPanel.Size = new System.Drawing.Size(452, 50);
            // 
            // ClientKeyRemoveButton
            // 
            this.ClientKeyRemoveButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.ClientKeyRemoveButton.Location = new System.Drawing.Point(367, 21);
            this.ClientKeyRemoveButton.Name = "ClientKeyRemoveButton";
            this.ClientKeyRemoveButton.Size = new System.Drawing.Size(72, 20);
            this.ClientKeyRemoveButton.TabIndex = 5;
            this.ClientKeyRemoveButton.Tag = "6";
            this.ClientKeyRemoveButton.Text = "Remove";
            // 
            // ClientKeyAddButton
            // 
            this.ClientKeyAddButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.ClientKeyAddButton.Location = new System.Drawing.Point(286, 21);
            this.ClientKeyAddButton.Name = "ClientKeyAddButton";
            this.ClientKeyAddButton.Size = new System.Drawing.Size(72, 20);
            this.ClientKeyAddButton.TabIndex = 4;
            this.ClientKeyAddButton.Tag = "5";
            this.ClientKeyAddButton.Text = "Add";
            // 
            // ClientKeyLabel
            // 
            this.ClientKeyLabel.BackColor = System.Drawing.SystemColors.Window;
            this.ClientKeyLabel.Location = new System.Drawing.Point(18, 21);
            this.ClientKeyLabel.Name = "ClientKeyLabel";
            this.ClientKeyLabel.Size = new System.Drawing.Size(246, 20);
            this.ClientKeyLabel.Text = "None";
            // 
            // ClientKeyTitle
            // 
            this.ClientKeyTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.ClientKeyTitle.Location = new System.Drawing.Point(18, 2);
            this.ClientKeyTitle.Name = "ClientKeyTitle";
            this.ClientKeyTitle.Size = new System.Drawing.Size(246, 20);
            this.ClientKeyTitle.Text = "Client Key";
            // 
            // CancelButton
            // 
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.CancelButton.Location = new System.Drawing.Point(246, 219);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(72, 20);
            this.CancelButton.TabIndex = 3;
            this.CancelButton.Text = "Cancel";
            // 
            // AuthenticationPanel
            // 
            this.AuthenticationPanel.Controls.Add(this.OuterAuthCombobox);
            this.AuthenticationPanel.Controls.Add(this.InnerAuthCombobox);
            this.AuthenticationPanel.Controls.Add(this.OuterAuthenticationLabel);
            this.AuthenticationPanel.Controls.Add(this.InnerAuthenticatinLabel);
            this.AuthenticationPanel.Location = new System.Drawing.Point(12, 4);
            this.AuthenticationPanel.Name = "AuthenticationPanel";
            this.AuthenticationPanel.Size = new System.Drawing.Size(452, 50);
            // 
            // OuterAuthCombobox
            // 
            this.OuterAuthCombobox.Location = new System.Drawing.Point(238, 21);
            this.OuterAuthCombobox.Name = "OuterAuthCombobox";
            this.OuterAuthCombobox.Size = new System.Drawing.Size(147, 23);
            this.OuterAuthCombobox.TabIndex = 3;
            this.OuterAuthCombobox.Tag = "2";
            // 
            // InnerAuthCombobox
            // 
            this.InnerAuthCombobox.Location = new System.Drawing.Point(19, 21);
            this.InnerAuthCombobox.Name = "InnerAuthCombobox";
            this.InnerAuthCombobox.Size = new System.Drawing.Size(147, 23);
            this.InnerAuthCombobox.TabIndex = 2;
            this.InnerAuthCombobox.Tag = "1";
            // 
            // OuterAuthenticationLabel
            // 
            this.OuterAuthenticationLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.OuterAuthenticationLabel.Location = new System.Drawing.Point(238, 3);
            this.OuterAuthenticationLabel.Name = "OuterAuthenticationLabel";
            this.OuterAuthenticationLabel.Size = new System.Drawing.Size(191, 20);
            this.OuterAuthenticationLabel.Text = "OuterAuthentication";
            // 
            // InnerAuthenticatinLabel
            // 
            this.InnerAuthenticatinLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.InnerAuthenticatinLabel.Location = new System.Drawing.Point(19, 3);
            this.InnerAuthenticatinLabel.Name = "InnerAuthenticatinLabel";
            this.InnerAuthenticatinLabel.Size = new System.Drawing.Size(207, 20);
            this.InnerAuthenticatinLabel.Text = "Inner Authentication";
            // 
            // CertsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(478, 247);
            this.ControlBox = false;
            this.Controls.Add(this.AuthenticationPanel);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.ClientKeyPanel);
            this.Controls.Add(this.ClientCertPanel);
            this.Controls.Add(this.CACertPanel);
            this.Controls.Add(this.OkButton);
            this.Name = "CertsDialog";
            this.Text = "Certificates";
            this.CACertPanel.ResumeLayout(false);
            this.ClientCertPanel.ResumeLayout(false);
            this.ClientKeyPanel.ResumeLayout(false);
            this.AuthenticationPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Returns the same reference passed to the constructor, now holding any edits.
        /// </summary>
        public NetworkDetails UpdatedDetails
        {
            get
            {
                return _SelectedNetwork;
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must come first because InitControls uses the controls it creates.
        /// </summary>
        public CertsDialog( NetworkDetails SelectedNetwork )
        {
            InitializeComponent();
            _SelectedNetwork = SelectedNetwork;

            InitControls();
        }

        /// <summary>
        /// The handlers are attached before the selections are set, so setting SelectedIndex fires
        /// Authentication_SelectedIndexChanged, which writes the index back. A stored -1 therefore
        /// becomes 0 in the network details.
        /// </summary>
        private void InitControls()
        {

            _PanelPen = new Pen( Color.Black );
            _PanelPen.Width = 3;

            AuthenticationPanel.Paint += new PaintEventHandler( Panel_Paint );
            CACertPanel.Paint += new PaintEventHandler( Panel_Paint );
            ClientCertPanel.Paint += new PaintEventHandler( Panel_Paint );
            ClientKeyPanel.Paint += new PaintEventHandler( Panel_Paint );

            //attach to events, since file selection could be USB, is better to attach 1 event
            //and use the tag property to determine which control caused the event
            CACertAddButton.Click += new EventHandler( CertAddButton_Click );
            ClientCertAddButton.Click += new EventHandler( CertAddButton_Click );
            ClientKeyAddButton.Click += new EventHandler( CertAddButton_Click );


            CACertRemoveButton.Click += new EventHandler( CertRemoveButton_Click );
            ClientCertRemoveButton.Click += new EventHandler( CertRemoveButton_Click );
            ClientKeyRemoveButton.Click += new EventHandler( CertRemoveButton_Click );

            InnerAuthCombobox.SelectedIndexChanged += new EventHandler( Authentication_SelectedIndexChanged );
            OuterAuthCombobox.SelectedIndexChanged += new EventHandler( Authentication_SelectedIndexChanged );

            //load authentication values
            foreach ( string s in Constants.EAPInnerStrings )
                InnerAuthCombobox.Items.Add( s );

            // -1 means no method chosen, so the first list entry is shown.
            if ( _SelectedNetwork.EAPInnerIndex == -1 )
                InnerAuthCombobox.SelectedIndex = 0;
            else
                InnerAuthCombobox.SelectedIndex = _SelectedNetwork.EAPInnerIndex;


            foreach ( string s in Constants.EAPOuterStrings )
                OuterAuthCombobox.Items.Add( s );

            if ( _SelectedNetwork.EAPOuterIndex == -1 )
                OuterAuthCombobox.SelectedIndex = 0;
            else
                OuterAuthCombobox.SelectedIndex = _SelectedNetwork.EAPOuterIndex;


            // Shows only the file name without path or extension, so "\USB Disk\ca.der" displays
            // as "ca". Null and empty both show "None".
            if ( _SelectedNetwork.CACert != null && _SelectedNetwork.CACert != "" )
                CACertLabel.Text = Path.GetFileNameWithoutExtension( _SelectedNetwork.CACert );
            else
                CACertLabel.Text = "None";

            if ( _SelectedNetwork.ClientCert != null && _SelectedNetwork.ClientCert != "" )
                ClientCertLabel.Text = Path.GetFileNameWithoutExtension( _SelectedNetwork.ClientCert );
            else
                ClientCertLabel.Text = "None";

            if ( _SelectedNetwork.ClientKey != null && _SelectedNetwork.ClientKey != "" )
                ClientKeyLabel.Text = Path.GetFileNameWithoutExtension( _SelectedNetwork.ClientKey );
            else
                ClientKeyLabel.Text = "None";

        }

        /// <summary>
        /// Draws a border with the 3-pixel black pen. Subtracting 1 keeps the right and bottom
        /// edges inside the client area.
        /// </summary>
        private void Panel_Paint( object sender, PaintEventArgs e )
        {
            Panel p = (Panel)sender;
            e.Graphics.DrawRectangle( _PanelPen,
                p.ClientRectangle.X, p.ClientRectangle.Y,
                p.ClientRectangle.Width - 1, p.ClientRectangle.Height - 1 );
        }
        /// <summary>
        /// Shared by all three Add buttons. Files are picked only from the USB Disk folder. If that
        /// folder is missing, or the dialog is not confirmed with OK, nothing changes.
        /// </summary>
        private void CertAddButton_Click( object sender, EventArgs e )
        {
            FileDialog fileDialog = new FileDialog();
            fileDialog.Title = "Select Certificate";
            fileDialog.Filter = "Certificate File|*.der";
            fileDialog.FilterIndex = 1;
            string Usb = "\\USB Disk";
            if ( Directory.Exists( Usb ) )
                fileDialog.InitialDirectory = Usb;
            else
            {
                MessageBox.Show( "USB disk not found" );
                return;
            }
            if ( fileDialog.ShowDialog() != DialogResult.OK )
                return;

            string Filename = fileDialog.FileName;
            Button senderButton = sender as Button;

            // The Tag is cast to string, so == compares text and is matched against the add
            // constants.
            if ( (string)senderButton.Tag == CA_CERT_ADD )
            {
                CACertLabel.Text = Path.GetFileNameWithoutExtension( Filename );
                _SelectedNetwork.CACert = Filename;
            }

            else if ( (string)senderButton.Tag == CLIENT_CERT_ADD )
            {
                ClientCertLabel.Text = Path.GetFileNameWithoutExtension( Filename );
                _SelectedNetwork.ClientCert = Filename;
            }
            else if ( (string)senderButton.Tag == CLIENT_KEY_ADD )
            {
                ClientKeyLabel.Text = Path.GetFileNameWithoutExtension( Filename );
                _SelectedNetwork.ClientKey = Filename;
            }
        }

        /// <summary>
        /// Sets the path to an empty string, which InitControls treats the same as null and
        /// displays as "None".
        /// </summary>
        private void CertRemoveButton_Click( object sender, EventArgs e )
        {
            Button senderButton = sender as Button;

            if ( (string)senderButton.Tag == CA_CERT_REMOVE )
            {
                CACertLabel.Text = "None";
                _SelectedNetwork.CACert = "";
            }

            else if ( (string)senderButton.Tag == CLIENT_CERT_REMOVE )
            {
                ClientCertLabel.Text = "None";
                _SelectedNetwork.ClientCert = "";
            }
            else if ( (string)senderButton.Tag == CLIENT_KEY_REMOVE )
            {
                ClientKeyLabel.Text = "None";
                _SelectedNetwork.ClientKey = "";
            }
        }

        /// <summary>
        /// Routes on the sender's Tag but reads the index from the named combo box that the Tag
        /// identifies.
        /// </summary>
        private void Authentication_SelectedIndexChanged( object sender, EventArgs e )
        {
            ComboBox c = sender as ComboBox;

            if ( (string)c.Tag == INNER_AUTH )
                _SelectedNetwork.EAPInnerIndex = InnerAuthCombobox.SelectedIndex;

            else if ( (string)c.Tag == OUTER_AUTH )
                _SelectedNetwork.EAPOuterIndex = OuterAuthCombobox.SelectedIndex;
        }

    }  
}
