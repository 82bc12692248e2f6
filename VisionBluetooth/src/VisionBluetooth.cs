using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CalroVan;

namespace VisionBluetooth
{
	public class VisionBluetooth : System.Windows.Forms.Form
	{
		const string FULL_REGISTRY_LOCATION = @"HKEY_LOCAL_MACHINE\Software\MIRORIA\Wifi Software\Current Version";
		const string WIFI_REGISTRY_LOCATION = @"Software\MIRORIA\Wifi Software\Current Version";
		const string SERVER_NAME = "ServerName";
		const int	WATCHDOG_INTERVAL = 5000;
		const int	PACKET_STACK_SIZE = 256;
		const int	MAX_SAMPLE_COUNT = 5001;
		const float	VERSION_NUMBER = 1.05f;
		const int	MAX_PAYLOAD_SIZE = 20;
		const int	SAMPLE_REPLY_LENGTH = 19;
		const int	ADVERT_DATA_LENGTH = 31;

		private System.Windows.Forms.Timer			_LaunchTimer;
		private System.Threading.Timer				_WatchdogTimer;
		private TimerCallback						_WatchdogCallback;
		private bool								_WatchdogRunning = false;
		private BlueToothPort						_BtPort;
		private PIC									_PicPort;
		private Label								_NameLabel;
		private bool								_Advertising;
		private string								_DeviceName;
		private MIRORIAPacket[]							_MIRORIAPacketStack;
		private BluetoothStatusDelegate				_BluetoothStatus;
		private QueueManager						_JobQueue;
		private System.Windows.Forms.Timer			_JobTimer;
		private SampleManager						_SampledData;
		private short								_ChannelsToLogMask;
		private short								_NoOfChannels;
		private ulong								_IntervalTimeAsTicks;
		private bool								_IsLogging;
		private int									_TimerLock;
		private uint								_TimerHandle;
		private Win32TimingFunctions.TIMECALLBACK	_MutltiTimerCallback;
		private System.Threading.Timer				_ThreadTimer;
		private TimerCallback						_ThreadTimerCallback;
		private Thread								_OperationThread1;
		private Thread								_OperationThread2;
		private FastLog								_FastLog;
		private bool								_ExpectingHeader;
		private System.Windows.Forms.Timer			_HeaderTimeout;
		private LoggingMode							_LoggingMode;
		private string[]							_UserFilesList;

		private byte[]	MIRORIA_NONACK_SERVICE_UUID = new byte[] {84, 122, 114, 84, 1, 114, 45, 145, 42, 78, 187, 206, 146, 89, 33, 102};
		private string	_UserDirectory = @"\DataFlash\User Files\Data Files";

		private System.Windows.Forms.PictureBox BackgroundPicturebox;
		private System.Windows.Forms.Button ExitButton;
		private System.Windows.Forms.Button SettingsButton;
		private System.Windows.Forms.PictureBox ConnectedPictureBox;
		private System.Windows.Forms.PictureBox DisconnectedPictureBox;
		private System.Windows.Forms.PictureBox LinkPictureBox;
		private System.ComponentModel.IContainer components = null;

		#region Setup/Shutdown Methods
		
		public VisionBluetooth()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			SetupVariables();

			// Setup the manual drawing events.  This ensures that the label draws correctly over the background picture.
			this.BackgroundPicturebox.Paint += new PaintEventHandler(this.BackgroundPicturebox_Paint);

			// Start the watchdog so that we can keep the CE device awake.
			StartWatchdog(WATCHDOG_INTERVAL);
		}

		private void SetupVariables()
		{
			Font TheFont = new Font("Tahoma", 11, FontStyle.Bold);
			_NameLabel = new Label();
			_NameLabel.Location = new Point(3, 150);
			_NameLabel.Size = new Size(249, 50);
			_NameLabel.TextAlign = ContentAlignment.TopCenter;
			_NameLabel.Font = TheFont;
			_NameLabel.ForeColor = Color.White;
			_NameLabel.Text = "";
			_NameLabel.Visible = true;

			_BtPort = new BlueToothPort();
			_PicPort = new PIC(this);

			_MIRORIAPacketStack = new MIRORIAPacket[PACKET_STACK_SIZE];

			_DeviceName = "VISION BT";

			_BluetoothStatus = new BluetoothStatusDelegate(this.SetStatus);
			
			_BtPort.CentralConnected += new BlueToothPort.CentralConnectedHandler(this.CentralConnected); 
			_BtPort.CentralDisconnected += new BlueToothPort.CentralDisconnectedHandler(this.CentralDisconnected); 
			_BtPort.DataPacketsReceived += new BlueToothPort.DataPacketReceivedHandler(this.DataPacketsReceived);

			_JobQueue = new QueueManager();

			_JobTimer = new System.Windows.Forms.Timer();
			_JobTimer.Tick += new EventHandler(this.JobTimer_Tick);
			_JobTimer.Interval = 10;
			_JobTimer.Enabled = true;

			_ExpectingHeader = false;
			_LoggingMode = LoggingMode.Stopped;
		}

		private void VisionBluetooth_Load(object sender, System.EventArgs e)
		{
			_LaunchTimer = new System.Windows.Forms.Timer();
			_LaunchTimer.Tick += new EventHandler(this.LaunchTimer_Tick);
			_LaunchTimer.Interval = 200;
			_LaunchTimer.Enabled = true;
		}

		private void LaunchTimer_Tick(object sender, System.EventArgs e)
		{
			_LaunchTimer.Enabled = false;
			InitialiseModule(); 
		}

		private void BackgroundPicturebox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			DrawLabelOnPictureBox(_NameLabel, this.BackgroundPicturebox, e.Graphics);
		}

		private void DrawLabelOnPictureBox(Label ThisLabel, PictureBox Target, Graphics g)
		{
			Point Offset;
			Offset = Target.Location;

			Rectangle ThisLabelBounds = ThisLabel.Bounds;
			ThisLabelBounds.X = ThisLabelBounds.X - Target.Location.X;
			ThisLabelBounds.Y = ThisLabelBounds.Y - Target.Location.Y;
			
			if (ThisLabel.TextAlign == ContentAlignment.TopLeft)
			{
				g.DrawString(ThisLabel.Text, ThisLabel.Font, new SolidBrush(ThisLabel.ForeColor), ThisLabelBounds);
			}
			else if (ThisLabel.TextAlign == ContentAlignment.TopCenter)
			{
				SizeF sz = g.MeasureString(ThisLabel.Text, ThisLabel.Font);
				int XPos = ThisLabel.Width/2 - (int)sz.Width/2;
				XPos = XPos - Target.Location.X;
				Rectangle rect = new Rectangle(XPos, ThisLabel.Top, (int)sz.Width, ThisLabel.Height);
				g.DrawString(ThisLabel.Text, ThisLabel.Font, new SolidBrush(ThisLabel.ForeColor), rect);
			}
			else if (ThisLabel.TextAlign == ContentAlignment.TopRight)
			{
				SizeF sz = g.MeasureString(ThisLabel.Text, ThisLabel.Font);
				int XPos = ThisLabel.Width - (int)sz.Width + ThisLabel.Left;
				XPos = XPos - Target.Location.X;
				Rectangle rect = new Rectangle(XPos, ThisLabel.Top, (int)sz.Width, (int)sz.Height);
				g.DrawString(ThisLabel.Text, ThisLabel.Font, new SolidBrush(ThisLabel.ForeColor), rect);
			}
		}

		private void StartWatchdog(int Interval)
		{
			_WatchdogCallback = new TimerCallback(Watchdog_Tick);
			_WatchdogTimer = new System.Threading.Timer(_WatchdogCallback, null, Interval, Interval);
			_WatchdogRunning = true;
		}

		private void StopWatchdog()
		{
			try
			{
				_WatchdogTimer.Change(-1, -1);
				_WatchdogRunning = false;
			}
			catch
			{
				_WatchdogRunning = false;
			}
		}

		private void Watchdog_Tick(object StateInfo)
		{
			lpSystemActivity();  
		}

		private void InitialiseModule()		// Called after the main form has been shown.  Since MessageBoxes can't be displayed in
			// the forms load function, we have to do this....
		{
			// Setup the connection status, show the module is being initialised.
			this.Invoke(_BluetoothStatus, new object[] {BluetoothStatus.Initialising});
			
			// Open the port.
			if (!_PicPort.Interface.Open())
				return;
	
			// Detect the module.
			if (!DetectModule())
			{
				Close();
			}

			// Make sure the Bluegiga module is in a known state.
			if (!BGCommands.System_Reset())
				return;

			_BtPort.Close();
			Thread.Sleep(1000);
			if (!_BtPort.Open(@"COM6:", (uint)115200))		// there is a physical delay in the module between the UART
				// detecting an incoming character and PIC starting to pass it through.
			{
				return;
			}

			if (!BGCommands.Security_SetBondable(false))	// Iphone sample code recommends this is configured before anything.
				return;

			if (!BGCommands.Persistent_EraseAll())			// Clear the GATT database in the module.
				return;

			if (!BGCommands.System_Reset())					// Reset the module to ensure the GATT database writes are committed to the module.
				return;

			_BtPort.Close();
			Thread.Sleep(1000);
			if (!_BtPort.Open(@"COM6:", (uint)115200))		// there is a physical delay in the module between the UART
				// detecting an incoming character and PIC starting to pass it through.
			{
				return;
			}

			if (!BGCommands.Hardware_SetTxPower(15))		// highest allowed level is 15.
				return;
			
			// Get the name to display from the registry.  If there is nothing stored in the
			// registry for the server name, use a name generator routine to create a name
			// and store the generated name in the registry.
			string	Name = GetLoggerName();

			// Set the name and start advertising and handling connections.
			if (!SetLoggerName(Name))
			{
				return;
			}

		}

		private bool DetectModule()
		{
			while (true)
			{
				// Open the port first.
				if (!_BtPort.Open(@"COM6:", (uint)115200))
					return false;

				// Send a "HELLO" command, which is a default zero length payload command supported by all modules.
				if (BGCommands.System_Hello())
				{
					break;		// We have found the module, so we can exit this loop.
				}
				_BtPort.Close();

				// Module detection failed, show the user a dialog that prompts them to insert the module.
				InsertDialog Dlg = new InsertDialog();
				DialogResult Result;
				Result = Dlg.ShowDialog();
				ForceQuickRefresh();
				
				if (Result == DialogResult.Cancel)
					return false;
			}

			return true;
		}

		private void ForceQuickRefresh()
		{
			// Make sure the initialising message is displayed, otherwise we spend a long
			// time at the start with a blank face.
			this.Invalidate();
			
			int ctr;
			for (ctr = 0; ctr < 100; ctr++)		
				Application.DoEvents();
		}

		private void SetStatus(BluetoothStatus Status)
		{
			switch (Status)
			{
				case BluetoothStatus.Initialising:
				{
					SetAdvertisingStatus(false);
					SetConnectionStatus(false);
					break;
				}
				case BluetoothStatus.Advertising:
				{
					SetAdvertisingStatus(true);
					SetConnectionStatus(false);
					break;
				}
				case BluetoothStatus.Connected:
				{
					SetAdvertisingStatus(true);
					SetConnectionStatus(true);
					break;
				}
			}
		}
		
		private void SetAdvertisingStatus(bool Advertising)
		{
			if (!Advertising)
			{
				this.ConnectedPictureBox.Visible = false;
				this.ConnectedPictureBox.SendToBack();
				this.DisconnectedPictureBox.BringToFront();
				this.DisconnectedPictureBox.Visible = true;
			}
			else
			{
				this.DisconnectedPictureBox.Visible = false;
				this.DisconnectedPictureBox.SendToBack();
				this.ConnectedPictureBox.BringToFront();
				this.ConnectedPictureBox.Visible = true;
			}
		}

		private void SetConnectionStatus(bool Connected)
		{
			if (!Connected)
				LinkPictureBox.Visible = false;
			else
				LinkPictureBox.Visible = true;
		}

		private void DisplayLoggerName(string Name)
		{
			_NameLabel.Text = Name;
			this.BackgroundPicturebox.Invalidate();
		}

		private string GetLoggerName()
		{
			string	Name = "";
			
			Name = GetKey(SERVER_NAME);
			if (Name == null)
			{
				Name = GetDefaultLoggerName();
				SetKey(SERVER_NAME, Name);
			}

			return Name;
		}

		private string GetDefaultLoggerName()
		{
			// Get the directory in which the running application is located.
			string SaveDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);  
			
			// Construct the filename of the list of names.
			string FileName = System.IO.Path.Combine(SaveDirectory, "LoggerNames.txt");

			if (!System.IO.File.Exists(FileName))
			{
			}
			else
			{
				string			Line;
				ArrayList		NameList = new ArrayList();

				// Get the available default names;
				System.IO.StreamReader sr = new System.IO.StreamReader(FileName);
				try
				{
					while ((Line = sr.ReadLine()) != null)
					{
						NameList.Add(Line);
					}
				}
				finally
				{
					sr.Close();
				}

				// Select a random name from the list, together with a random number, and return the result.
				Random rnd = new Random();
				int		RandomLocation = rnd.Next(0, NameList.Count);
				string	Result = (string)NameList[RandomLocation];
				
				int		RandomSuffix = rnd.Next(1, 99);
				Result = Result + " " + RandomSuffix.ToString();
				
				return Result;
			}

			return "Franklin 0";
		}

		private bool ReadNameFromModule(out string Name)
		{
			Name = "";
			
			// To get the name, we do an AttributeDatabase_Read command from module memory holding the local name.
			byte[] Response;
			if (!BGCommands.AttributeDatabase_Read(3, 0, out Response))
				return false;

			Name = System.Text.Encoding.ASCII.GetString(Response, 0, Response.Length);

			return true;
		}

		private bool WriteNameToModule(string Name)
		{
			// To validate our stored name in the module, we do an AttributeDatabase_Write command to set the system memory into the module.
			byte[] Buffer = System.Text.Encoding.ASCII.GetBytes(Name);
			if (!BGCommands.AttributeDatabase_Write(3, 0, Buffer))
				return false;

			return true;
		}

		private bool SetLoggerName(string Name)
		{
			// First stop advertising so as to avoid a conflict with dynamic name setup.
			if (!StopAdvertising())
				return false;
			
			// Now write the user supplied name to the module.  Name was set by the user and read via the settings dialog.
			if (!WriteNameToModule(Name))
				return false;

			// Validate the internal name against the registry/file, and adjust the storage if required.
			string	CurrentName = GetKey(SERVER_NAME);
			if (CurrentName != Name)
				SetKey(SERVER_NAME, Name);
			
			// Make a display update.
			DisplayLoggerName(Name);

			// Restart advertising.
			if (!StartAdvertising())
				return false;

			return true;
		}

		private static string GetKey(string Key)
		{
			try
			{
				return (string)Registry.GetValue(FULL_REGISTRY_LOCATION, Key, null);
			}
			catch
			{
				return null;
			}
		}

		private static void SetKey(string Key, string Value)
		{
			if (Value != null)
			{
				try
				{
					Registry.SetValue(FULL_REGISTRY_LOCATION, Key, Value, RegistryValueKind.String);
				}
				catch
				{
				}
			}
			else
			{
				try
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey(WIFI_REGISTRY_LOCATION, true);
					key.DeleteValue(Key);
					key.Close();
				}
				catch
				{
				}
			}
		}

		private bool StartAdvertising()
			// Sets the module to advertise, and hang about until a connection is made.
		{
			// The following timings were copied from the Iphone sample code supplied by Bluegiga.
			if (!BGCommands.Gap_SetAdvertiseParameters(	0x00000200,    // interval min
					   									0x00000200,    // interval max
														BGBase.AdvertChannelMask.Channels_All))
				return false;

			// Setup the advertising data (the service UUID).
			if (!SetupAdvertisementData())
				return false;

			// Setup the scan response data (name, time, and level).
			if (!SetupScanResponseData())
				return false;

			// Set the module as connectable and discoverable.
			if (!BGCommands.Gap_SetMode(BGBase.GapDiscoverMode.UserData_Discoverable,
											  BGBase.GapConnectMode.Undirected_Connectable))
				return false;

			// All done.
			this.Invoke(_BluetoothStatus, new object[] {BluetoothStatus.Advertising});
			return true;
		}

		private bool StopAdvertising()
		{
			if (!BGCommands.Gap_SetMode(BGBase.GapDiscoverMode.Non_Discoverable,
											  BGBase.GapConnectMode.Non_Connectable))
				return false;

			this.Invoke(_BluetoothStatus, new object[] {BluetoothStatus.Initialising});
			return true;
		}

		private bool SetupAdvertisementData()
		{
			byte[]	AdvertData = new byte[32];

			AdvertData[0] = ADVERT_DATA_LENGTH;	// 2 Bytes for EIR
			AdvertData[1] = 0x02;
			AdvertData[2] = 0x01;				// NOTE : this might be wrong, but it was copied from Bluegiga's iphone sample code.
			AdvertData[3] = 0x06;
			AdvertData[4] = (byte)(1 + MIRORIA_NONACK_SERVICE_UUID.Length);		// 1 byte for identifier, n for GUID payload.
			AdvertData[5] = 0x06;				// Type dependent on start point GUID = 128 bits, hence 0x06 (16 bit: 0x03.  32 bit: 0x05, 128 bit: 0x06).

			// Add the service UUID to the advertising data.
			int ctr = 6;
			for (int j = 0; j < MIRORIA_NONACK_SERVICE_UUID.Length; j++)
			{
				AdvertData[ctr++] = MIRORIA_NONACK_SERVICE_UUID[j];
			}

			// Pad the array with zeros.
			for (int j = ctr; j < ADVERT_DATA_LENGTH; j++)				// Pad!
			{
				AdvertData[j] = 0;
			}

			// Send the configuration to the module.
			if (!BGCommands.Gap_SetAdvertiseData(BGCommands.AdvertDataType.Advertisement, AdvertData))
				return false;

			return true;
		}

		private bool SetupScanResponseData()
		{
			string	Name = GetLoggerName();
			char[]	Data = Name.ToCharArray(); 

			byte[]	ScanData = new byte[32];

			ScanData[0] = ADVERT_DATA_LENGTH;	// 2 Bytes for EIR
			ScanData[1] = 0x02;
			ScanData[2] = 0x0A;
			ScanData[3] = 0x03;
			ScanData[4] = (byte)(1 + Name.Length);			// 1 byte for identifier, n for GUID payload.
			ScanData[5] = 0x09;					// Type = Shortened Name
			int ctr = 6;
			for (int j = 0; j < Data.Length; j++)
			{
				ScanData[ctr++] = (byte)Data[j];
			}

			// Pad the array with zeros.
			for (int j = ctr; j < ADVERT_DATA_LENGTH; j++)				// Pad!
			{
				ScanData[j] = 0;
			}

			// Send the configuration to the module.
			if (!BGCommands.Gap_SetAdvertiseData(BGCommands.AdvertDataType.ScanResponse, ScanData))
				return false;

			return true;
		}

		private void CentralConnected(object sender, EventArgs e)
		{
			this.Invoke(_BluetoothStatus, new object[] {BluetoothStatus.Connected});
		}

		private void CentralDisconnected(object sender, EventArgs e)
		{
			if (_IsLogging)
				StopLogging();

			_Advertising = false;
			if (!StartAdvertising())
			{
				this.Invoke(_BluetoothStatus, new object[] {BluetoothStatus.Initialising});
				return;
			}
		}

		private void DataPacketsReceived(object sender, MIRORIAPacketEventArgs e)
		{
			MIRORIAFragment	RxFragment = new MIRORIAFragment();
			
			RxFragment.ParseFragment(e.Data);

			MIRORIAPacket	TheirStoredPacket = _MIRORIAPacketStack[RxFragment.PacketID];
			if (TheirStoredPacket == null)
				TheirStoredPacket = new MIRORIAPacket();

			if (!TheirStoredPacket.AddFragment(RxFragment))
				return;

			if (TheirStoredPacket.FullPacket)
			{
				// All fragments received, put the completed packet into the job queue and free up the slot in the MIRORIAPacket stack.
				_JobQueue.AddPacket(TheirStoredPacket);
				_MIRORIAPacketStack[RxFragment.PacketID] = null;
			}
			else
			{
				// Store the packet until it is complete.
				_MIRORIAPacketStack[RxFragment.PacketID] = TheirStoredPacket;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		#endregion

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisionBluetooth));
			this.BackgroundPicturebox = new System.Windows.Forms.PictureBox();
			this.ExitButton = new System.Windows.Forms.Button();
			this.SettingsButton = new System.Windows.Forms.Button();
			this.ConnectedPictureBox = new System.Windows.Forms.PictureBox();
			this.DisconnectedPictureBox = new System.Windows.Forms.PictureBox();
			this.LinkPictureBox = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// BackgroundPicturebox
			// 
			this.BackgroundPicturebox.Image = ((System.Drawing.Image)(resources.GetObject("BackgroundPicturebox.Image")));
			this.BackgroundPicturebox.Location = new System.Drawing.Point(0, 0);
			this.BackgroundPicturebox.Name = "BackgroundPicturebox";
			this.BackgroundPicturebox.Size = new System.Drawing.Size(480, 272);
			// 
			// ExitButton
			// 
			this.ExitButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.ExitButton.Location = new System.Drawing.Point(36, 239);
			this.ExitButton.Name = "ExitButton";
			this.ExitButton.Size = new System.Drawing.Size(72, 20);
			this.ExitButton.TabIndex = 17;
			this.ExitButton.Text = "Exit";
			this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
			// 
			// SettingsButton
			// 
			this.SettingsButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.SettingsButton.Location = new System.Drawing.Point(142, 239);
			this.SettingsButton.Name = "SettingsButton";
			this.SettingsButton.Size = new System.Drawing.Size(72, 20);
			this.SettingsButton.TabIndex = 18;
			this.SettingsButton.Text = "Settings";
			this.SettingsButton.Click += new System.EventHandler(this.SettingsButton_Click);
			// 
			// ConnectedPictureBox
			// 
			this.ConnectedPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("ConnectedPictureBox.Image")));
			this.ConnectedPictureBox.Location = new System.Drawing.Point(368, 8);
			this.ConnectedPictureBox.Name = "ConnectedPictureBox";
			this.ConnectedPictureBox.Size = new System.Drawing.Size(26, 26);
			// 
			// DisconnectedPictureBox
			// 
			this.DisconnectedPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("DisconnectedPictureBox.Image")));
			this.DisconnectedPictureBox.Location = new System.Drawing.Point(368, 8);
			this.DisconnectedPictureBox.Name = "DisconnectedPictureBox";
			this.DisconnectedPictureBox.Size = new System.Drawing.Size(26, 26);
			// 
			// LinkPictureBox
			// 
			this.LinkPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("LinkPictureBox.Image")));
			this.LinkPictureBox.Location = new System.Drawing.Point(333, 8);
			this.LinkPictureBox.Name = "LinkPictureBox";
			this.LinkPictureBox.Size = new System.Drawing.Size(26, 26);
			this.LinkPictureBox.Visible = false;
			// 
			// VisionBluetooth
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(480, 272);
			this.ControlBox = false;
			this.Controls.Add(this.LinkPictureBox);
			this.Controls.Add(this.DisconnectedPictureBox);
			this.Controls.Add(this.ConnectedPictureBox);
			this.Controls.Add(this.ExitButton);
			this.Controls.Add(this.SettingsButton);
			this.Controls.Add(this.BackgroundPicturebox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VisionBluetooth";
			this.Text = "Form1";
			this.Load += new System.EventHandler(this.VisionBluetooth_Load);
			this.ResumeLayout(false);
		}

		#endregion

		#region Buttonpress methods

		private void SettingsButton_Click(object sender, System.EventArgs e)
		{
			// Build the name displayed on the dialog.
			SettingsDialog	Dlg = new SettingsDialog();
			Dlg.LoggerName = GetLoggerName();
			
			if (Dlg.ShowDialog() == DialogResult.OK)
			{
				// Set the new name. It will be automatically imposed on both the module and any stored locations.
				SetLoggerName(Dlg.LoggerName);
			}
		}
		
		private void ExitButton_Click(object sender, System.EventArgs e)
		{
			StopWatchdog();
			if (_IsLogging)
				StopLogging();
			
			_JobTimer.Enabled = false;
			
			BGCommands.System_Reset();
		
			_BtPort.Close();
			
			_PicPort.ClosePort();
			
			Close();
		}
		#endregion
		
		#region Job timer and job handlers

		private void JobTimer_Tick(object sender, System.EventArgs e)
		{
			MIRORIAPacket	RxPacket = _JobQueue.GetPacket();
			if (RxPacket != null)
				ParsePacket(RxPacket);
		}
		#endregion

		#region Parser
		
		private void ParsePacket(MIRORIAPacket RxPacket)
		{
			if (_ExpectingHeader)
			{
				// We're expecting a header packet.  Send the packet to the header decoder.
				DoBD(RxPacket);
				return;
			}

			byte BufferID;
			BufferID = RxPacket.Payload[0];
			switch(BufferID)
			{
				case 0x41:		// 'A'.  Command set.
					BufferID = RxPacket.Payload[1];
					switch (BufferID)
					{
						case 0x41:
						{
							DoAA(RxPacket);
							break;
						}
						case 0x47:
						{
							DoAG(RxPacket);
							break;
						}
						case 0x59:
						{
							DoAY();
							break;
						}
						case 0x4a:
						{
							DoAJ(RxPacket);
							break;
						}
						case 0x51:
						{
							DoAQ(RxPacket);
							break;
						}
						case 0x52:
						{
							break;
						}
						case 0x53:
						{
							DoAS(RxPacket);
							break;
						}
						case 0x57:
						{
							DoAW(RxPacket);
							break;
						}
						case 0x58:
						{
							break;
						}
					}
					break;
				case 0x42:		// 'B'.  Command set.
					BufferID = RxPacket.Payload[1];
					switch (BufferID)
					{
						case 0x41:
						{
							DoBA(RxPacket);
							break;
						}
						case 0x43:
						{
							DoBC(RxPacket);
							break;
						}
						case 0x44:
						{
							DoBD(RxPacket);
							break;
						}
						case 0x46:
						{
							DoBF(RxPacket);
							break;
						}
						case 0x47:
						{
							DoBG(RxPacket);
							break;
						}
						case 0x48:
						{
							DoBH(RxPacket);
							break;
						}
						case 0x4a:
						{
							DoBJ(RxPacket);
							break;
						}
					}
					break;
				case 0x43:		// 'C'.  Command set.
					BufferID = RxPacket.Payload[1];
					switch (BufferID)
					{
						case 0x41:
						case 0x42:
						case 0x43:
						case 0x44:
						case 0x45:
						case 0x46:
						case 0x47:
						case 0x48:
						{
							DoCx(RxPacket);
							break;
						}
					}
					break;
				case 0x44:		// 'D'.  Command set.
					BufferID = RxPacket.Payload[1];
					switch (BufferID)
					{
						case 0x41:
						{
							DoDA(RxPacket);
							break;
						}
						case 0x42:
						{
							DoDB(RxPacket);
							break;
						}
						case 0x43:
						{
							DoDC(RxPacket);
							break;
						}
						case 0x44:
						{
							DoDD(RxPacket);
							break;
						}
					}
					break;
				case 0x45:		// 'E'.  Command set.
					BufferID = RxPacket.Payload[1];
					switch (BufferID)
					{
						case 0x41:
						{
							DoEA(RxPacket);
							break;
						}
					}
					break;
				case 0x56:		// 'V'.  Command set.
					BufferID = RxPacket.Payload[1];
					switch (BufferID)
					{
						case 0x41:
						{
							DoVA(RxPacket);
							break;
						}
						case 0x48:
						{
							DoVH(RxPacket);
							break;
						}
						case 0x4c:
						{
							DoVL(RxPacket);
							break;
						}
						case 0x54:
						{
							DoVT(RxPacket);
							break;
						}
					}
					break;
				default:
				{
					DoSNAK(RxPacket);
					break;
				}
			}
			
		}

		private void DoAA(MIRORIAPacket RxPacket)		// Poll PIC status.
		{
			System.Diagnostics.Debug.WriteLine("Received AA command");
			
			byte[] TxBytes = new byte[8];
			TxBytes[0] = (byte)'A';
			TxBytes[1] = (byte)'A';
			TxBytes[2] = 0;
			TxBytes[3] = 0;
			TxBytes[4] = 0;
			TxBytes[5] = 0;
			TxBytes[6] = 0;
			TxBytes[7] = 0;
			
			int ctr;
			for (ctr = 0; ctr < 7; ctr++)
				TxBytes[7] += TxBytes[ctr];

			// Send command to PIC
			if (!_PicPort.Interface.RAW_Serial(TxBytes, 8, 5))
				return;

			TxBytes[2] = 0x20;			// Set the response length.  These values are copied from earlier code
			int ResponseLength = 10;	// and are not sure why they are the correct ones, but we have to return 10 bytes for
			TxBytes[3] = (byte)ResponseLength; // this command.

			byte[] TempBytes = new byte[5];
			Array.Copy(TxBytes, TempBytes, 5);
			TempBytes[4] = 0;
			for (ctr = 0; ctr < 4; ctr++)		// process byte actually written
				TempBytes[4] += TempBytes[ctr];
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(TempBytes, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;

			System.Diagnostics.Debug.WriteLine("Sent response to AA command");
		}

		private void DoAG(MIRORIAPacket RxPacket)		
		{
			byte[]		ResponseData;

			if (!StartTiming())
				ResponseData = MakeSNAK();
			else
				ResponseData = MakeSACK();

			MIRORIAPacket	TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoAJ(MIRORIAPacket RxPacket)	// Read Calibration Table
		{
			byte[]	Response = null;

			int Channel = RxPacket.Payload[3];
			
			if (!ReadCalibrationTable(Channel, 255, out Response))
				return;

			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(Response, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoAQ(MIRORIAPacket RxPacket)	// Stop Data Collection Task
		{
			// Stop logging, doesn't matter if we weren't logging.  Request is ignored if we're not logging.
			StopLogging();

			// Construct a response.
			byte[] ResponseData = MakeSACK();

			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoAS(MIRORIAPacket RxPacket)	// Sample All Channels
		{
			byte[] TxBytes = new byte[SAMPLE_REPLY_LENGTH];
			TxBytes[0] = (byte)'A';
			TxBytes[1] = (byte)'S';
			TxBytes[2] = 0;
			TxBytes[3] = 0;
			TxBytes[4] = 0;
			TxBytes[5] = 0;
			TxBytes[6] = 0;
			TxBytes[7] = 0;

			int ctr;
			for (ctr = 0; ctr < 7; ctr++)
				TxBytes[7] += TxBytes[ctr];

			// Send command to PIC	
			if (!_PicPort.Interface.RAW_Serial(TxBytes, 8, SAMPLE_REPLY_LENGTH))
				return;

			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(TxBytes, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoAW(MIRORIAPacket RxPacket)	// Configure and Start Real Time Logging
		{
			_ChannelsToLogMask = RxPacket.Payload[2];
			int SelectMask = 0x01;
			_NoOfChannels = 0;
			
			int ctr;
			for (ctr = 0; ctr < 8; ctr++)
			{
				if ((_ChannelsToLogMask & SelectMask) > 0)
					_NoOfChannels++;
				
				SelectMask <<= 1;
			}

			short IntervalByte = RxPacket.Payload[3];
			
			_IntervalTimeAsTicks = (ulong)((IntervalByte & 0x0F)*256);
			_IntervalTimeAsTicks += RxPacket.Payload[4];

			if ((IntervalByte >> 4) == 0)
			{
				_IntervalTimeAsTicks = _IntervalTimeAsTicks * 10;
			}
			else if ((IntervalByte >> 4) == 1)
			{
				_IntervalTimeAsTicks = _IntervalTimeAsTicks * 10000;
			}
			else if ((IntervalByte >> 4) == 2)
			{
				_IntervalTimeAsTicks = _IntervalTimeAsTicks * 10000000;
			}

			if (_IntervalTimeAsTicks < 200000)
			{
				byte[] ResponseData = MakeSNAK();
				MIRORIAPacket TxPacket = new MIRORIAPacket();
				TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

				SendDataPacket(TxPacket);
			}
			else
				StartRealTimeLogging();							// MIRORIA: This may result in an invalid first sample as it takes the
		}															// first sample after the functions on what may or may not be a thread
																	// boundary.  Worst case is the logger is set for, say, 0.2secs and takes
																	// 0.1 seconds to perform all the functions up to this point.

		private void DoAY()		// Disconnect the central.
		{
			BGCommands.DisconnectCentral();
		}

		private bool ReadCalibrationTable(int Channel, int Set, out byte[] Response)
		{
			byte[] TxBytes = new byte[1024];
			
			Response = null;
			
			TxBytes[0] = (byte)'A';
			TxBytes[1] = (byte)'J';
			TxBytes[2] = (byte)Set;
			TxBytes[3] = (byte)Channel;
			TxBytes[4] = 1;
			TxBytes[5] = 0;
			TxBytes[6] = 0;
			TxBytes[7] = 0;

			int ctr;
			for (ctr = 0; ctr < 7; ctr++)
				TxBytes[7] += TxBytes[ctr];

			// Send command to PIC	
			if (!_PicPort.Interface.RAW_Serial(TxBytes, 8, 4))
				return false;

			if (!CheckResponseOkay(TxBytes))
				return false;

			// Obtain the response length.
			byte[] Controls = new byte[4];
			for (ctr = 0; ctr < Controls.Length; ctr++)
				Controls[ctr] = TxBytes[ctr];

			// Obtain the number of bytes after the fourth.
			if (!_PicPort.Interface.RAW_Serial(TxBytes, 0, Controls[2] - 3))
				return false;

			Response = new byte[Controls[2] + 1];
			Response[0] = Controls[0];
			Response[1] = Controls[1];
			Response[2] = Controls[2];
			Response[3] = Controls[3];
			for (ctr = 0; ctr < Controls[2] - 3; ctr++)
				Response[ctr+4] = TxBytes[ctr];
			
			return true;
		}

		private void DoBA(MIRORIAPacket RxPacket)		// Stop data collection and read header data.
		{
			byte[] ResponseData;
			
			if (_FastLog == null)
				ResponseData = MakeSNAK();
			else
				ResponseData = _FastLog.GetLogHeader();
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);
			
			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoBC(MIRORIAPacket RxPacket)	// Get the current status
		{
			bool	DcPower = CheckDcPower();
			int		BatteryLevel = CheckBatteryLevel();
			
			// Construct an Status (Reply Version "S") byte array to return.
			byte[]	ResponseData = new byte[3];
						
			ResponseData[0] = (byte)'S';
			ResponseData[1] = (byte)BatteryLevel;
			if (DcPower)
			{
				ResponseData[1] |= 0x80;
			}
			
			// Reserved.
			ResponseData[2] = 0;
			
			// Compute checksum and patch.
			int ctr;
			for (ctr = 0; ctr < ResponseData.Length-1; ctr++)				// process byte actually written
				ResponseData[ResponseData.Length-1] += ResponseData[ctr];
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoBD(MIRORIAPacket RxPacket)	// Start fast logging
		{
			byte[]	ReturnData = new byte[5];
			
			if (!_ExpectingHeader)
			{
				_FastLog = new FastLog();

				// We were't expecting a header because we want to start a fast log.  Set up the timer and the flag.
				_ExpectingHeader = true;
				
				// Set up a header timeout so we can abandon fastlogging if we don't get a header packet back.
				_HeaderTimeout = new System.Windows.Forms.Timer();
				_HeaderTimeout.Tick += new EventHandler(this.HeaderTimeout);
				_HeaderTimeout.Interval = 2000;	
				_HeaderTimeout.Enabled = true;

				ReturnData = MakeSWDN();
				
				MIRORIAPacket TxPacket = new MIRORIAPacket();
				TxPacket.FormatForTransfer(ReturnData, RxPacket.PacketID);

				if (!SendDataPacket(TxPacket))
					return;
			}
			else
			{
				// We were expecting a header, turn off the expectation and set up flags appropriately.
				_HeaderTimeout.Enabled = false;
				_ExpectingHeader = false;
				
				// Setup the fastlog instance.
				if (!_FastLog.ParseHeader(RxPacket.Payload))
					ReturnData = MakeSNAK();
				else
					ReturnData = MakeSACK();

				_FastLog.FastLogFinished += new FastLog.FastLogFinishedHandler(this.FastLogFinished);
				
				MIRORIAPacket TxPacket = new MIRORIAPacket();
				TxPacket.FormatForTransfer(ReturnData, RxPacket.PacketID);

				if (!SendDataPacket(TxPacket))
					return;

				// When logging, we shouldn't be talking to the module.
				_PicPort.Interface.Close();
				_FastLog.Start(_PicPort);

				_LoggingMode = LoggingMode.Fast;
			}
		}
 
		private void DoBF(MIRORIAPacket RxPacket)	// Set system date
		{
			// Get current time.
			SYSTEMTIME SystemTime = new SYSTEMTIME();
			GetSystemTime(ref SystemTime);

			// Modify the elements we want changed.
			int Year = Tools.ConvertFromBcd(RxPacket.Payload[2]) + 2000;
			int Month = Tools.ConvertFromBcd(RxPacket.Payload[3]);
			int Day = Tools.ConvertFromBcd(RxPacket.Payload[4]);

			SystemTime.wYear = (short)Year;
			SystemTime.wMonth = (short)Month;
			SystemTime.wDay = (short)Day;

			// Set new time
			SetSystemTime(ref SystemTime);

			byte[] ResponseData = MakeSACK();

			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoBG(MIRORIAPacket RxPacket)	// Set system time
		{
			// Get current time.
			SYSTEMTIME SystemTime = new SYSTEMTIME();
			GetSystemTime(ref SystemTime);
			
			// Modify the elements we want changed.
			int Hour = Tools.ConvertFromBcd(RxPacket.Payload[2]);
			int Minute = Tools.ConvertFromBcd(RxPacket.Payload[3]);
			int Second = Tools.ConvertFromBcd(RxPacket.Payload[4]);

			SystemTime.wHour = (short)Hour;
			SystemTime.wMinute = (short)Minute;
			SystemTime.wSecond = (short)Second;
			
			// Set new time
			SetSystemTime(ref SystemTime);

			byte[] ResponseData = MakeSACK();
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}
		
		private void DoBH(MIRORIAPacket RxPacket)	// Perform stock take
		{
			// Stock take returns an SRSP.  SRSP( 0x01 ) has to be supported, but other variants are permitted.  We only support sending 1 logger, so don't support any more than that.
			
			byte[] ResponseData = new byte[5];
			ResponseData[0] = (byte)'S';
			ResponseData[1] = (byte)'R';
			ResponseData[2] = (byte)1;
			ResponseData[3] = 0;
			ResponseData[4] = 0;
			
			for (int ctr = 0; ctr < 4; ctr++)				// process byte actually written
				ResponseData[4] += ResponseData[ctr];
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}
		
		private void DoBJ(MIRORIAPacket RxPacket)	// Abort Data Offload
		{
			// Construct a response.
			byte[] ResponseData = MakeSACK();
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoCx(MIRORIAPacket RxPacket)	// Get data from FastLog instance.
		{
			byte[] ResponseData;

			if (_FastLog == null)
				ResponseData = MakeSNAK();
			else
			{
				// Parse the packet
				int Channel = RxPacket.Payload[1] - 0x41;
				int FirstSampleNumber = 256 * RxPacket.Payload[3] + RxPacket.Payload[4];
				int LastSampleNumber = 256 * RxPacket.Payload[5] + RxPacket.Payload[6];

				int BytesToRead = ((LastSampleNumber - FirstSampleNumber) + 1) * 2;

				ResponseData = new byte[BytesToRead + 2];
				
				// Get data from fast log instance and format.
				ushort[] ChannelSamples = _FastLog.GetSamplesForChannel(Channel, FirstSampleNumber, LastSampleNumber);

				int ctr = 0;
				ResponseData[ctr++] = (byte)'S';
				for (int j = 0; j < ChannelSamples.Length; j++)
				{
					ResponseData[ctr++] = (byte)(ChannelSamples[j]/256);
					ResponseData[ctr++] = (byte)(ChannelSamples[j]%256);
				}
				ResponseData[ctr] = 0;

				for (int j = 0; j < ctr; j++)
					ResponseData[ctr] += ResponseData[j];
			}

			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}
	
		private void DoDA(MIRORIAPacket RxPacket)		// Calculate user offset
		{
			// Acknowledge receipt.
			byte[] TxBytes = new byte[8];
			TxBytes[0] = (byte)'D';
			TxBytes[1] = (byte)'A';
			TxBytes[2] = RxPacket.Payload[2];
			TxBytes[3] = RxPacket.Payload[3];
			TxBytes[4] = 0;
			TxBytes[5] = 0;
			TxBytes[6] = 0;
			TxBytes[7] = 0;

			int ctr;
			for (ctr = 0; ctr < 7; ctr++)
				TxBytes[7] += TxBytes[ctr];

			// Send command to PIC	
			if (!_PicPort.Interface.RAW_Serial(TxBytes, 8, 5))
				return;

			byte[]	ResponseBytes = new byte[5];
			Array.Copy(TxBytes, 0, ResponseBytes, 0, 5);
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseBytes, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoDB(MIRORIAPacket RxPacket)		// Calculate rm
		{
			// Acknowledge receipt.
			byte[] TxBytes = new byte[8];
			TxBytes[0] = (byte)'D';
			TxBytes[1] = (byte)'B';
			TxBytes[2] = RxPacket.Payload[2];
			TxBytes[3] = RxPacket.Payload[3];
			TxBytes[4] = 0;
			TxBytes[5] = 0;
			TxBytes[6] = 0;
			TxBytes[7] = 0;

			int ctr;
			for (ctr = 0; ctr < 7; ctr++)
				TxBytes[7] += TxBytes[ctr];

			// Send command to PIC	
			if (!_PicPort.Interface.RAW_Serial(TxBytes, 8, 5))
				return;

			byte[]	ResponseBytes = new byte[5];
			Array.Copy(TxBytes, 0, ResponseBytes, 0, 5);
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseBytes, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoDC(MIRORIAPacket RxPacket)		// Low level access DC array 1
		{
			// Based on earlier code.
			byte[] TxBytes = new byte[32];
			TxBytes[0] = (byte)'D';
			TxBytes[1] = (byte)'C';
			TxBytes[2] = RxPacket.Payload[2];
			TxBytes[3] = 0;
			TxBytes[4] = 0;
			TxBytes[5] = 0;
			TxBytes[6] = 0;
			TxBytes[7] = 0;

			int ctr;
			for (ctr = 0; ctr < 7; ctr++)
				TxBytes[7] += TxBytes[ctr];

			// Send command to PIC	
			if (!_PicPort.Interface.RAW_Serial(TxBytes, 8, 4))
				return;
			
			byte Reserved = TxBytes[0];
			byte FirstByte = TxBytes[1];
			byte Dataarray = TxBytes[2];
			byte Reserved2 = TxBytes[3];
			int ReplyLength = (int)TxBytes[2];

			if (!_PicPort.Interface.RAW_Serial(TxBytes, 0, ReplyLength - 3))
				return;

			byte[] ResponseBytes = new byte[ReplyLength + 1];
			ResponseBytes[0] = Reserved;
			ResponseBytes[1] = FirstByte;
			ResponseBytes[2] = Dataarray;
			ResponseBytes[3] = Reserved2;
			Array.Copy(TxBytes, 0, ResponseBytes, 4, ReplyLength - 3);

			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseBytes, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;			
		}

		private void DoDD(MIRORIAPacket RxPacket)		// Low level access DD array 2
		{
			// Based on earlier code.
			byte[] TxBytes = new byte[32];
			TxBytes[0] = (byte)'D';
			TxBytes[1] = (byte)'D';
			TxBytes[2] = RxPacket.Payload[2];
			TxBytes[3] = RxPacket.Payload[3];
			TxBytes[4] = 0;
			TxBytes[5] = 0;
			TxBytes[6] = 0;
			TxBytes[7] = 0;

			int ctr;
			for (ctr = 0; ctr < 7; ctr++)
				TxBytes[7] += TxBytes[ctr];

			// Send command to PIC	
			if (!_PicPort.Interface.RAW_Serial(TxBytes, 8, 4))
				return;
			
			byte Reserved = TxBytes[0];
			byte FirstByte = TxBytes[1];
			byte Dataarray = TxBytes[2];
			byte Reserved2 = TxBytes[3];
			int ReplyLength = (int)TxBytes[2];
			if (!_PicPort.Interface.RAW_Serial(TxBytes, 0, ReplyLength - 3))
				return;
			
			byte[] ResponseBytes = new byte[ReplyLength + 1];
			ResponseBytes[0] = Reserved;
			ResponseBytes[1] = FirstByte;
			ResponseBytes[2] = Dataarray;
			ResponseBytes[3] = Reserved2;
			Array.Copy(TxBytes, 0, ResponseBytes, 4, ReplyLength - 3);
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseBytes, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}
		
		private void DoEA(MIRORIAPacket RxPacket)		// Get provisioning data (We don't do this request).
		{
			// Construct a response.
			byte[] ResponseData = MakeSACK();
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoVA(MIRORIAPacket RxPacket)		// Get user file name by index
		{
			string	Response = "";
			
			int		FileIndex = RxPacket.Payload[2];
			if (_UserFilesList != null)
			{
				if (FileIndex >= _UserFilesList.Length)
					Response = "";
				else
				{
					string	FullFileName = _UserFilesList[FileIndex];
					Response = System.IO.Path.GetFileName(FullFileName);
				}
			}

			byte[] ResponseData = System.Text.Encoding.UTF8.GetBytes(Response);

			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}
		
		private void DoVH(MIRORIAPacket RxPacket)		// Get count of user files available
		{
			int FileCount;
			
			if (System.IO.Directory.Exists(_UserDirectory))
			{
				string[] FullFilesList = GetSslDirectoryList(_UserDirectory);

				Array.Sort(FullFilesList);
				
				if (FullFilesList.Length > 255)
				{
					// A Vision Logger can't represent more than 255 files, so make sure we don't attempt to list more than that!
					FileCount = 255;
					_UserFilesList = new string[255];
					Array.Copy(FullFilesList, 0, _UserFilesList, 0, 255);
				}
				else
				{
					FileCount = FullFilesList.Length;
					_UserFilesList = new string[FileCount];
					Array.Copy(FullFilesList, 0, _UserFilesList, 0, FileCount);
				}
			}
			else
				FileCount = 0;

			byte[] ResponseData = new byte[5];
			ResponseData[0] = (byte)'S';
			ResponseData[1] = (byte)'V';
			ResponseData[2] = (byte)(FileCount);
			ResponseData[3] = 0;
			ResponseData[4] = 0;
			
			int ctr;
			for (ctr = 0; ctr < 4; ctr++)				// process byte actually written 
				ResponseData[4] += ResponseData[ctr];

			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}
	
		private void DoVL(MIRORIAPacket RxPacket)		// Get length of user file by index
		{
			long	Length = 0;
			
			int		FileIndex = RxPacket.Payload[2];
			if (_UserFilesList != null)
			{
				if (FileIndex < _UserFilesList.Length)
				{
					System.IO.FileInfo	ThisFileInfo = new System.IO.FileInfo(_UserFilesList[FileIndex]);
					Length = ThisFileInfo.Length;
				}
			}
			
			byte[] ResponseData = new byte[5];
			ResponseData[0] = (byte)'S';
			ResponseData[1] = (byte)'V';
			ResponseData[2] = (byte)(Length/256);
			ResponseData[3] = (byte)(Length%256);
			ResponseData[4] = 0;

			for (int ctr = 0; ctr < 4; ctr++)				// process byte actually written
				ResponseData[4] += ResponseData[ctr];

			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoSNAK(MIRORIAPacket RxPacket)
		{
			// Construct a response.
			byte[] ResponseData = MakeSNAK();
			
			MIRORIAPacket TxPacket = new MIRORIAPacket();
			TxPacket.FormatForTransfer(ResponseData, RxPacket.PacketID);

			if (!SendDataPacket(TxPacket))
				return;
		}

		private void DoVT(MIRORIAPacket RxPacket)		// Download user file.
		{
			// Parse the packet
			int		FileIndex = RxPacket.Payload[2];
			int		FirstOffset = RxPacket.Payload[3] * 256 + RxPacket.Payload[4];
			int		LastOffset = RxPacket.Payload[5] * 256 + RxPacket.Payload[6];
			int		BytesToRead = LastOffset - FirstOffset + 1;
			
			if (_UserFilesList != null)
			{
				if ((FileIndex >= _UserFilesList.Length) || (BytesToRead <= 0))
				{
					DoSNAK(RxPacket);
					return;
				}

				// Read the file.
				string	FileName = _UserFilesList[FileIndex];
				byte[]	FileData = FileToByteArray(FileName);
				if (FirstOffset >= FileData.Length)
				{
					DoSNAK(RxPacket);
					return;
				}
				if (BytesToRead > FileData.Length - FirstOffset)
					BytesToRead = FileData.Length - FirstOffset;

				byte[]	ReturnData = new byte[BytesToRead];
				Array.Copy(FileData, FirstOffset, ReturnData, 0, BytesToRead);
				
				MIRORIAPacket TxPacket = new MIRORIAPacket();
				TxPacket.FormatForTransfer(ReturnData, RxPacket.PacketID);

				if (!SendDataPacket(TxPacket))
					return;
			}
		}

		private byte[] FileToByteArray(string FilePath)
		{
			byte[] buffer = null;
			System.IO.FileStream fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			System.IO.BinaryReader br = new System.IO.BinaryReader(fs);
			long numBytes = new System.IO.FileInfo(FilePath).Length;
			buffer = br.ReadBytes((int)numBytes);
			
			fs.Close();
			
			return buffer;
		}
		
		private string[] GetSslDirectoryList(string DirectoryPath)
		{
			// Get all the files in the directory.
			string[] Result = System.IO.Directory.GetFiles(DirectoryPath);

			// Now remove anything not ending in .ssl.  Hence leaving only valid log files.
			ArrayList LogFiles = new ArrayList();
			
			foreach (string Filename in Result)
			{
				if (Filename.EndsWith(".ssl") || Filename.EndsWith(".SSL"))
					LogFiles.Add(Filename);
			}
			
			return (string[])LogFiles.ToArray(typeof(string));
		}

		private bool SendDataPacket(MIRORIAPacket Packet)
		{
			foreach (MIRORIAFragment Fragment in Packet.Fragments)
			{
				if (!BGCommands.AttributeDatabase_Send(15, Fragment.RawBytes))
					return false;
			}
			return true;
		}

		private bool CheckResponseOkay(byte[] Buffer)
		{
			if ((Buffer[0] == 'S') && (Buffer[1] == 'N') && (Buffer[2] == 'A') && (Buffer[3] == 'K'))
			{
				// Flush the response buffer with 1 byte.
	            _PicPort.Interface.RAW_Serial(Buffer, 0, 1);

				return false;
			}
			
			if ((Buffer[0] == 'S') && (Buffer[1] == 'C') && (Buffer[2] == 'K') && (Buffer[3] == 'S'))
			{
				// Flush the response buffer with 1 byte.
	            _PicPort.Interface.RAW_Serial(Buffer, 0, 1);

				return false;
			}
				
			if ((Buffer[0] == 'S') && (Buffer[1] == 'I') && (Buffer[2] == 'N') && (Buffer[3] == 'V'))
			{
				// Flush the response buffer with 1 byte.
	            _PicPort.Interface.RAW_Serial(Buffer, 0, 1);

				return false;
			}
				
			if ((Buffer[0] == 'S') && (Buffer[1] == 'I') && (Buffer[2] == 'N') && (Buffer[3] == 'M'))
			{
				// Flush the response buffer with 1 byte.
	            _PicPort.Interface.RAW_Serial(Buffer, 0, 1);

				return false;
			}
				
			if ((Buffer[0] == 'S') && (Buffer[1] == 'D') && (Buffer[2] == 'S') && (Buffer[3] == 'O'))
			{
				// Flush the response buffer with 1 byte.
	            _PicPort.Interface.RAW_Serial(Buffer, 0, 1);

				return false;
			}
				
			return true;
		}

		private byte[] MakeSNAK()
		{
			byte[] AckBytes = new byte[5];
			AckBytes[0] = (byte)'S';
			AckBytes[1] = (byte)'N';
			AckBytes[2] = (byte)'A';
			AckBytes[3] = (byte)'K';
			AckBytes[4] = 0;

			// Checksum the packet.
			int	ctr;
			for(ctr = 0; ctr < 4; ctr++)				// process byte actually written
				AckBytes[4] += AckBytes[ctr];
			
			return AckBytes;
		}

		private byte[] MakeSACK()
		{
			byte[] NakBytes = new byte[5];
			NakBytes[0] = (byte)'S';
			NakBytes[1] = (byte)'A';
			NakBytes[2] = (byte)'C';
			NakBytes[3] = (byte)'K';
			NakBytes[4] = 0;

			int	ctr;
			for(ctr = 0; ctr < 4; ctr++)				// process byte actually written
				NakBytes[4] += NakBytes[ctr];
			
			return NakBytes;
		}
	
		private byte[] MakeSWDN()
		{
			byte[] WDNBytes = new byte[5];
			WDNBytes[0] = (byte)'S';
			WDNBytes[1] = (byte)'W';
			WDNBytes[2] = (byte)'D';
			WDNBytes[3] = (byte)'N';
			WDNBytes[4] = 0;

			int ctr;
			for(ctr = 0; ctr < 4; ctr++)				// process byte actually written
				WDNBytes[4] += WDNBytes[ctr];
			
			return WDNBytes;
		}

		#endregion
		
		#region Supporting methods

		private enum BluetoothStatus
		{
			Initialising,
			Advertising,
			Connected
		}
		private delegate void BluetoothStatusDelegate(BluetoothStatus Status);

		private enum LoggingMode
		{
			Stopped,
			RealTime,
			Fast,
			Timing
		}

		public sealed class Win32TimingFunctions
		{
			[DllImport("mmtimer.dll")]
			public static extern uint timeSetEvent(uint uDelay, uint uResolution, TIMECALLBACK lpFunction, IntPtr dwUser, EVENT_TYPE uFlags);

			[DllImport("mmtimer.dll")]
			public static extern uint timeKillEvent(uint uTimerID);

			[DllImport("mmtimer.dll")]
			public static extern uint timeBeginPeriod(uint uPeriod);

			[DllImport("mmtimer.dll")]
			public static extern uint timeEndPeriod(uint uPeriod);

			public enum CALLBACK_TYPE : uint
			{
				TIME_CALLBACK_FUNCTION = 0x0000,
				TIME_CALLBACK_EVENT_SET = 0x0010,
				TIME_CALLBACK_EVENT_PULSE = 0x0020
			}

			public enum EVENT_TYPE : uint
			{
				TIME_ONESHOT = 0,
				TIME_PERIODIC = 1
			}

			public delegate void TIMECALLBACK(uint wTimerID, uint msg, uint dwUser, uint dw1, uint dw2);

			public struct TIMECAPS
			{
				public uint wPeriodMin;
				public uint wPeriodMax;
			}
		}
		#endregion

		#region Real time sampling and logging

		/// <summary>
		/// Stop all REAL TIME logging
		/// </summary>
		private void StopLogging()		// Ensures we are stopped correctly.  If we weren't logging in the first place, don't sweat it.
		{
			switch(_LoggingMode)
			{
				case LoggingMode.Stopped:
					break;
				case LoggingMode.RealTime:
					StopRealTimeLogging();
					break;
				case LoggingMode.Fast:
					StopFastLogging();
					break;
				case LoggingMode.Timing:
					StopTiming();
					break;
			}

			_LoggingMode = LoggingMode.Stopped;
		}

		/// <summary>
		/// START REAL TIME LOGGING PROCEDURE.
		/// </summary>
		private void StartRealTimeLogging()
		{
			_SampledData = new SampleManager();
			
			_OperationThread1 = new Thread(new ThreadStart(RealTimeLogThreadProc));
			_OperationThread1.Start();
			
			// At 250ms the timer functions aren't accurate enough, so we use a thread to go above this.  However to resolve a lot
			// of timing issues, we take a sample here as the timer will start NEXT time around.
			SampleAndStore();

			if (_IntervalTimeAsTicks < 5000000)
			{
				// Setup a Multimedia Timer to manually perform a sample on the correct timing.  These only work at intervals of less than 0.5 seconds.
				// However 0.5 seconds is too long as the device can idle anyway, so use this for intervals of less than 0.5 seconds.
				uint	Period = (uint)(_IntervalTimeAsTicks / 10000);
				
				_MutltiTimerCallback = new Win32TimingFunctions.TIMECALLBACK(SampleTimerCallback);

				_TimerLock = 0;
				_TimerHandle = Win32TimingFunctions.timeSetEvent(Period,
																0,						// this means time to execute the call as close to the period as possible
																_MutltiTimerCallback,
																IntPtr.Zero,
																Win32TimingFunctions.EVENT_TYPE.TIME_PERIODIC);
			}
			else
			{
				// Otherwise we are slow enough that thread timers can do the job accurately enough.
				_ThreadTimerCallback = new TimerCallback(SampleTimerCallback);
				_TimerLock = 0;
				int		TimerPeriod = (int)(_IntervalTimeAsTicks / 10000);
				_ThreadTimer = new System.Threading.Timer(_ThreadTimerCallback, null, TimerPeriod, TimerPeriod);
			}

			_LoggingMode = LoggingMode.RealTime;
		}

		/// <summary>
		/// Stop real time logging (timers and threads shutdown properly).
		/// </summary>
		private void StopRealTimeLogging()
		{
			// Set flag to make sure threads stop doing things.
			_IsLogging = false;

			// Kill timers, takes care of correct cleanup according to MSMM Timer functions.
			Win32TimingFunctions.timeKillEvent(_TimerHandle);
			if (_ThreadTimer != null)
				_ThreadTimer.Change(-1, -1);					// Stop thread timer causing a callback.

			// Wait for threads to kill themselves.
			if (_OperationThread1 != null)
				_OperationThread1.Join();
			_OperationThread1 = null;
		}

		private void SampleTimerCallback(uint TimerId, uint Msg, uint User, uint Dw1, uint Dw2)
		{
			SampleAndStore();
		}

		private void SampleTimerCallback(Object StateInfo)
		{
			SampleAndStore();
		}

		private void SampleAndStore()
		{
			// This function is concurrent with the timing and typically is called every 250ms by a Windows timer.
			byte[] Sample;
			
			if (!TakeSample(out Sample))
				return;

			_SampledData.AddSample(Sample);
		}
		
		private bool TakeSample(out byte[] Sample)
		{
			// Take a sample from the PIC and return it in the format we want to push over Bluetooth.
			
			Sample = null;

			byte[] TxBytes = new byte[SAMPLE_REPLY_LENGTH];
			TxBytes[0] = (byte)'A';
			TxBytes[1] = (byte)'S';
			TxBytes[2] = 0;
			TxBytes[3] = 0;
			TxBytes[4] = 0;
			TxBytes[5] = 0;
			TxBytes[6] = 0;
			TxBytes[7] = 148;		   // checksum of the command bytes.

			// Send command to PIC	
			if (!_PicPort.Interface.RAW_Serial(TxBytes, 8, SAMPLE_REPLY_LENGTH))
				return false;

			// We have to strip the unnecessary information from the reply.
			Sample = new byte[16];
			Array.Copy(TxBytes, 2, Sample, 0, 16);

			return true;
		}

		private void RealTimeLogThreadProc()
		{
			_IsLogging = true;
			int				StoreIdx = 0;
			byte			SeqNum = 0;

			while (_IsLogging)
			{

				System.Threading.Thread.Sleep(5);
				byte[] Sample = _SampledData.GetSample(StoreIdx);
				if (Sample != null)
				{
					MIRORIAPacket TxPacket = new MIRORIAPacket();
					TxPacket.FormatForTransfer(Sample, SeqNum);

					if (!SendDataPacket(TxPacket))
						return;
					StoreIdx++;
					SeqNum++;
					if (StoreIdx == MAX_SAMPLE_COUNT)
					{
						// Strictly speaking we can delete these, don't need to,  but need to LOCK the data collection in Sample Manager instance.
						_SampledData.RemoveSamples(0, StoreIdx);
						StoreIdx = 0;
					}
				}
			}
		}
		#endregion
		
		#region Fast logging

		private void FastLogFinished(object sender, EventArgs e)
		{
			// NOTE: Don't stop the logging and free up the object here.  We need it to persist until the next start message, so that a retransfer of
			// the log data can occur if required.
			
			if (_FastLog == null)
				return;

			_PicPort.Interface.Open();

			if (_FastLog.LogWasCancelled)
				return;

			if (_FastLog.SendSackOnFinish)
			{
				byte[] TxData = MakeSACK();
			
				MIRORIAPacket TxPacket = new MIRORIAPacket();
				TxPacket.FormatForTransfer(TxData, 0);

				if (!SendDataPacket(TxPacket))
					return;
			}
		}

		private void HeaderTimeout(object sender, EventArgs e)
		{
			_HeaderTimeout.Enabled = false;
			_ExpectingHeader = false;
		}

		private void StopFastLogging()
		{
			if (_FastLog != null)
				_FastLog.Cancel();
		}
		#endregion

		#region Event timing

		private bool StartTiming()
		{
			// First start the timer.
			if (!_PicPort.Interface.Timing_Start())
				return false;

			// Start threads to manage the timing data.  Both use the flag and the store, so set them up first.
			_IsLogging = true;
			_SampledData = new SampleManager();

			_OperationThread1 = new Thread(new ThreadStart(RxEdgeThreadProc));
			_OperationThread1.Start();
			
			_OperationThread2 = new Thread(new ThreadStart(TxEdgeThreadProc));
			_OperationThread2.Start();

			_LoggingMode = LoggingMode.Timing;
			return true;
		}

		private void StopTiming()
		{
			_PicPort.Interface.Timing_Stop();
			
			// Set flag to make sure threads stop doing things.
			_IsLogging = false;

			// Wait for threads to kill themselves.
			_OperationThread1.Join();
			_OperationThread2.Join();
		}
		
		private void RxEdgeThreadProc()
		{
			while (_IsLogging)
			{
				// Get a timing edge, with timestamp.
				bool	EdgeAvailable;
				byte	RxEdgeType;
				double	RxTimestamp;

				if (!_PicPort.Interface.Timing_ReadEdge(out EdgeAvailable, out RxEdgeType, out RxTimestamp))
					_IsLogging = false;

				if (EdgeAvailable)
				{
					// Format it for the bluetooth payload
					byte[]	TxData = new byte[5];
					TxData[0] = RxEdgeType;
					Array.Copy(FormatTimestamp(RxTimestamp), 0, TxData, 1, 4);

					_SampledData.AddSample(TxData);
				}

				Thread.Sleep(1);
			}

		}

		private void TxEdgeThreadProc()
		{
			int				StoreIdx = 0;
			byte			SeqNum = 0;

			while (_IsLogging)
			{
				byte[] Edge = _SampledData.GetSample(StoreIdx);
				if (Edge != null)
				{
					MIRORIAPacket TxPacket = new MIRORIAPacket();
					TxPacket.FormatForTransfer(Edge, SeqNum);

					if (!SendDataPacket(TxPacket))
						return;
					StoreIdx++;
					SeqNum++;
				}

				System.Threading.Thread.Sleep(1);
			}

		}

		/// <summary>
		/// Reformats the timestamp into the bytes expected to be output as the timestamp in the Transmitted MIRORIAPacket.
		/// </summary>
		/// <param name="Timestamp">Timestamp from Capture.  (Granularity to 500ns).</param>
		/// <returns>4 bytes ready for sending (Granularity to 4us).</returns>
		private byte[] FormatTimestamp(double Timestamp)
		{
			uint	TempTimestamp = (uint)(Timestamp / 4e-6);

			byte[]	Result = new byte[4];
			
			uint	Q4, Q3, Q2, Q1;
			Q4 = TempTimestamp / 0x1000000;
			TempTimestamp -= Q4 * 0x1000000;
			Result[0] = (byte)Q4;
			
			Q3 = TempTimestamp / 0x10000;
			TempTimestamp -= Q3 * 0x10000;
			Result[1] = (byte)Q3;
			
			Q2 = TempTimestamp / 0x100;
			TempTimestamp -= Q2 * 0x100;
			Result[2] = (byte)Q2;
			
			Q1 = TempTimestamp;
			Result[3] = (byte)Q1;

			return Result;
		}
		#endregion

		#region AC Detection
		
		[DllImport("coredll.dll")]
		static extern void GetSystemTime(ref SYSTEMTIME lpSystemTime);

		[DllImport("coredll.dll", SetLastError = true)]	// Allows us to set the CE time.
		public static extern bool SetSystemTime(ref SYSTEMTIME lpSystemTime);

		[StructLayout(LayoutKind.Sequential)]
		public struct SYSTEMTIME
		{
			public short wYear;
			public short wMonth;
			public short wDayOfWeek;
			public short wDay;
			public short wHour;
			public short wMinute;
			public short wSecond;
			public short wMilliseconds;

		};

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern int GetTickCount();


		[DllImport("launchpad.dll")]	// Launch Librarian call that gets the CE device to stop turning itself off.
		public static extern bool lpSystemActivity();

		[StructLayout(LayoutKind.Sequential)]	// Used to support ReadPowerStatus.
		// NOTE THIS IS NOT PUBLIC, deliberately only accessible within the module.
		private class SYSTEM_POWER_STATUS_EX2
		{
			public byte ACLineStatus;
			public byte BatteryFlag;
			public byte BatteryLifePercent;
		    public byte Reserved1;
		    public uint BatteryLifeTime;
		    public uint BatteryFullLifeTime;
		    public byte Reserved2;       // field 7: microsoft say this is there to align the next fields with 8-byte boundary.
		    public byte BackupBatteryFlag;
		    public byte BackupBatteryLifePercent;
		    public byte Reserved3;       // field 10:microsoft say this is there to align the next fields with 8-byte boundary.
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

			public SYSTEM_POWER_STATUS_EX2()
		    {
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
		};
		
		[DllImport("coredll.dll")]		// coredll is a system dll which contains common items.  In this case, part of the CE Device API.
		private static extern uint GetSystemPowerStatusEx2(SYSTEM_POWER_STATUS_EX2 lpSystemPowerStatus, uint dwLen, bool fUpdate);


		#endregion

		#region Battery and DC detection

		private bool CheckDcPower()
		{
			// Uses the coredll to get the status of the power supply.
			byte ACLineStatus = 0;
			SYSTEM_POWER_STATUS_EX2 SystemPowerStatus = new SYSTEM_POWER_STATUS_EX2();

			if (GetSystemPowerStatusEx2(SystemPowerStatus, (uint)System.Runtime.InteropServices.Marshal.SizeOf(SystemPowerStatus), false) ==
				System.Runtime.InteropServices.Marshal.SizeOf(SystemPowerStatus))
			{
				ACLineStatus = (byte)SystemPowerStatus.ACLineStatus;
			}
			
			if (ACLineStatus == (byte)ACLineState.Online)
				return true;
			else
				return false;
		}

		private int CheckBatteryLevel()
		{
			// We'll return an integer in BCD so that it can be used as the payload of the Status Reply.
			int		BatteryStatus = 0;
			
			uint	BatteryVoltage80;
			uint	BatteryVoltage60;
			uint	BatteryVoltage40;
			uint	BatteryVoltage20;
			uint	BatteryVoltageFull;

			// These are ADC values taken from the corresponding battery percentages, and hacked to have 55mV subtracted in the battery circuit
			// Inverse of the PIC ADC conversion, since we get the BatteryVoltage record from the OS in volts.
			// Effectively these are ADC values at the relevant battery percentage.
			BatteryVoltage20 = 3600;		// NOTE: Previous code only uses 5 of these and skips the 20% thresh. 
			BatteryVoltage40 = 3661;
			BatteryVoltage60 = 3750;
			BatteryVoltage80 = 3813; 
			BatteryVoltageFull = 3937;

 			SYSTEM_POWER_STATUS_EX2 SystemPowerStatus = new SYSTEM_POWER_STATUS_EX2();
			if (GetSystemPowerStatusEx2(SystemPowerStatus, (uint)System.Runtime.InteropServices.Marshal.SizeOf(SystemPowerStatus), false) ==
				System.Runtime.InteropServices.Marshal.SizeOf(SystemPowerStatus))
			{
				// This does a reverse ADC conversion, from the level in volts.  The BatteryVoltage in the struct is in volts.

				uint	BatteryLevel = SystemPowerStatus.BatteryVoltage;
				
				BatteryLevel += 55;		// Patch so that the reverse ADC conversion doesn't screw up.

				if (BatteryLevel >= BatteryVoltageFull)
					BatteryStatus = 100;
				else if ((BatteryLevel < BatteryVoltageFull) && (BatteryLevel >= BatteryVoltage80))
					BatteryStatus = 80;
				else if ((BatteryLevel < BatteryVoltage80) && (BatteryLevel >= BatteryVoltage60))
					BatteryStatus = 60;
				else if ((BatteryLevel < BatteryVoltage60) && (BatteryLevel >= BatteryVoltage40))
					BatteryStatus = 40;
				else if ((BatteryLevel < BatteryVoltage40) && (BatteryLevel >= BatteryVoltage20))
					BatteryStatus = 20;
				else if (BatteryLevel <= BatteryVoltage20)
					BatteryStatus = 0;
			}
			
			return BatteryStatus;
		}
		#endregion
	}
}
