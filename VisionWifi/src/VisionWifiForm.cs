using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace VisionWifi
{
	/// <summary>
	/// The WiFi bridge of the handheld: it joins the chosen network through the WiFi module, keeps
	/// the clients that connect (the first is the controller, the others are viewers), and streams a
	/// fast log from the PIC to them when the controller asks for one.
	/// </summary>
	public class VisionWifi : System.Windows.Forms.Form
	{
		const string	MODULE_PORT = @"COM5:";
		const uint		MODULE_BAUD_RATE = 115200;
		const int		FAST_LOG_BLOCK_SIZE = 512;

		private System.Windows.Forms.Timer	_LaunchTimer;
		private System.Windows.Forms.Timer	_FastLogTimer;
		private Wifi						_Wifi;
		private PIC							_PicPort;
		private TcpConnections				_Connections;
		private FastLogThread				_FastLog;
		private WiFiSetup					_Setup;
		private NetworkDetails[]			_SavedNetworks;
		private ArrayList					_ScannedNetworks;
		private ArrayList					_ListedNetworks;
		private Hashtable					_LeftOvers;
		private int							_WepKeyIndex;

		private System.Windows.Forms.Label NameLabel;
		private System.Windows.Forms.Label StatusLabel;
		private System.Windows.Forms.Label ClientsLabel;
		private System.Windows.Forms.ListBox NetworksListbox;
		private System.Windows.Forms.Button ConnectButton;
		private System.Windows.Forms.Button ExitButton;
		private System.ComponentModel.IContainer components = null;

		#region Setup/Shutdown Methods

		public VisionWifi()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			SetupVariables();
		}

		private void SetupVariables()
		{
			_Wifi = new Wifi();
			_PicPort = new PIC(this);
			_Connections = new TcpConnections();
			_Setup = new WiFiSetup();
			_ScannedNetworks = new ArrayList();
			_ListedNetworks = new ArrayList();
			_LeftOvers = new Hashtable();

			_Wifi.ClientConnected += new Wifi.ClientConnectedHandler(this.ClientConnected);
			_Wifi.ClientDisconnected += new Wifi.ClientDisconnectedHandler(this.ClientDisconnected);
			_Wifi.DataReceived += new Wifi.DataReceivedHandler(this.DataReceived);

			_FastLogTimer = new System.Windows.Forms.Timer();
			_FastLogTimer.Tick += new EventHandler(this.FastLogTimer_Tick);
			_FastLogTimer.Interval = 20;

			LoadSettings();
		}

		private void VisionWifi_Load(object sender, System.EventArgs e)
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

		private void InitialiseModule()		// Called after the main form has been shown, so that messages can be displayed.
		{
			StatusLabel.Text = "Initialising";
			StatusLabel.Refresh();

			if (!_Wifi.Open(MODULE_PORT, MODULE_BAUD_RATE))
			{
				StatusLabel.Text = "WiFi module not found";
				return;
			}

			_ScannedNetworks = _Wifi.Scan();
			ListNetworks();

			// Join the network used last time with its saved key.
			NetworkDetails Last = _SavedNetworks[_Setup.LastNetworkIndex];
			if (Last != null && Last.SSID == GetKey(Constants.LAST_SSID))
				Connect(Last);
			else
				StatusLabel.Text = "Choose a network";
		}

		/// <summary>
		/// Joins the network with the key it holds, then starts the server for the clients.
		/// </summary>
		private void Connect(NetworkDetails Network)
		{
			StopFastLog();
			_Connections.Reset();
			ShowClients();

			_Setup.SelectedNetworkDetails = Network;
			_Setup.SelectedNetworkPassword = Network.Password;
			_Setup.EapUserName = Network.Username;
			_Setup.EAPInnerType = (Constants.EAPInnerType)Network.EAPInnerIndex;
			_Setup.EAPOuterType = (Constants.EAPOuterType)Network.EAPOuterIndex;
			_Setup.CACertPath = Network.CACert;
			_Setup.ClientCertPath = Network.ClientCert;
			_Setup.ClientKeyPath = Network.ClientKey;
			Network.CACertBytes = ReadCertificate(_Setup.CACertPath);
			Network.ClientCertBytes = ReadCertificate(_Setup.ClientCertPath);
			Network.ClientKeyBytes = ReadCertificate(_Setup.ClientKeyPath);

			StatusLabel.Text = "Joining " + Network.SSID;
			StatusLabel.Refresh();
			if (!_Wifi.Join(_Setup, _WepKeyIndex))
			{
				StatusLabel.Text = "Could not join " + Network.SSID;
				return;
			}

			int Port = _Connections.GetNextFreePort();
			if (!_Wifi.StartServer(Port))
			{
				StatusLabel.Text = "Joined " + Network.SSID + ", no server";
				return;
			}
			StatusLabel.Text = "Joined " + Network.SSID + "  " + _Wifi.IpAddress + ":" + Port;
		}

		private static byte[] ReadCertificate(string FileName)
		{
			if (FileName == null || FileName == "" || !File.Exists(FileName))
				return null;
			return File.ReadAllBytes(FileName);
		}

		/// <summary>
		/// Keeps a certificate picked from the USB disk in the certificates folder beside the program,
		/// and gives the kept file's path.
		/// </summary>
		private static string KeepCertificate(string FileName)
		{
			if (FileName == null || FileName == "" || !File.Exists(FileName))
				return FileName;
			string Kept = Path.Combine(Constants.GetCertsDirectory(), Path.GetFileName(FileName));
			if (Kept != FileName)
			{
				Directory.CreateDirectory(Constants.GetCertsDirectory());
				File.Copy(FileName, Kept, true);
			}
			return Kept;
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

		#region Settings

		/// <summary>
		/// Reads the logger name, the saved networks and the last network used from the registry.
		/// </summary>
		private void LoadSettings()
		{
			Constants.InitRegistryKeys();

			string Name = GetKey(Constants.SERVER_NAME);
			if (Name != null)
				_Setup.LoggerName = Name;
			NameLabel.Text = _Setup.LoggerName;

			string Index = GetKey(Constants.LAST_NETWORK_INDEX);
			if (Index != null)
				_Setup.LastNetworkIndex = int.Parse(Index);
			string WepKeyIndex = GetKey(Constants.WEP_KEY_INDEX);
			_WepKeyIndex = WepKeyIndex != null ? int.Parse(WepKeyIndex) : 1;

			_SavedNetworks = new NetworkDetails[Constants.MAX_WIFI_NETWORKS];
			for (int i = 0; i < Constants.MAX_WIFI_NETWORKS; i++)
			{
				string Ssid = GetNetworkKey(i, 0);
				if (Ssid == null || Ssid == "")
					continue;
				_SavedNetworks[i] = new NetworkDetails(Ssid, GetNetworkKey(i, 1), GetNetworkKey(i, 2),
					GetNetworkKey(i, 3), GetNetworkKey(i, 4), GetNetworkKey(i, 5), GetNetworkKey(i, 6),
					GetNetworkKey(i, 7), int.Parse(GetNetworkKey(i, 8)), int.Parse(GetNetworkKey(i, 9)));
			}
		}

		/// <summary>
		/// Saves the network in its slot (the one with the same SSID, else the first free one, else
		/// the one after the last used) and makes it the last network.
		/// </summary>
		private void SaveNetwork(NetworkDetails Network)
		{
			int Slot = -1;
			for (int i = 0; i < Constants.MAX_WIFI_NETWORKS && Slot == -1; i++)
			{
				if (_SavedNetworks[i] != null && _SavedNetworks[i].SSID == Network.SSID)
					Slot = i;
			}
			for (int i = 0; i < Constants.MAX_WIFI_NETWORKS && Slot == -1; i++)
			{
				if (_SavedNetworks[i] == null)
					Slot = i;
			}
			if (Slot == -1)
				Slot = (_Setup.LastNetworkIndex + 1) % Constants.MAX_WIFI_NETWORKS;

			string[] Values = { Network.SSID, Network.Type, Network.Encryption, Network.Username, Network.Password,
								Network.CACert, Network.ClientCert, Network.ClientKey,
								Network.EAPInnerIndex.ToString(), Network.EAPOuterIndex.ToString() };
			for (int Field = 0; Field < Constants.NETWORK_FIELDS_NO; Field++)
				SetKey(Constants.NETWORK_KEYS[Slot * Constants.NETWORK_FIELDS_NO + Field], Values[Field] == null ? "" : Values[Field]);

			_SavedNetworks[Slot] = Network;
			_Setup.LastNetworkIndex = Slot;
			SetKey(Constants.LAST_NETWORK_INDEX, Slot.ToString());
			SetKey(Constants.LAST_SSID, Network.SSID);
		}

		private static string GetNetworkKey(int Network, int Field)
		{
			return GetKey(Constants.NETWORK_KEYS[Network * Constants.NETWORK_FIELDS_NO + Field]);
		}

		private static string GetKey(string Key)
		{
			try
			{
				return (string)Registry.GetValue(Constants.FULL_REGISTRY_LOCATION, Key, null);
			}
			catch
			{
				return null;
			}
		}

		private static void SetKey(string Key, string Value)
		{
			try
			{
				Registry.SetValue(Constants.FULL_REGISTRY_LOCATION, Key, Value, RegistryValueKind.String);
			}
			catch
			{
			}
		}

		#endregion

		#region Networks

		/// <summary>
		/// Lists the saved networks, then the networks of the scan that are not saved.
		/// </summary>
		private void ListNetworks()
		{
			NetworksListbox.Items.Clear();
			_ListedNetworks.Clear();
			foreach (NetworkDetails Saved in _SavedNetworks)
			{
				if (Saved == null)
					continue;
				_ListedNetworks.Add(Saved);
				NetworksListbox.Items.Add(Saved.SSID + "  (" + Saved.Encryption + ", saved)");
			}
			foreach (NetworkDetails Scanned in _ScannedNetworks)
			{
				bool IsSaved = false;
				foreach (NetworkDetails Saved in _SavedNetworks)
				{
					if (Saved != null && Saved.SSID == Scanned.SSID)
						IsSaved = true;
				}
				if (IsSaved)
					continue;
				_ListedNetworks.Add(Scanned);
				NetworksListbox.Items.Add(Scanned.SSID + "  (" + Scanned.Encryption + ")");
			}
		}

		/// <summary>
		/// Asks for the key of the network: none for an open network, the user and password and then
		/// the certificates for an enterprise network, else the password (with the key index for WEP).
		/// The dialogs write into the copy of the network they are given; false when one is cancelled.
		/// </summary>
		private bool AskForKey(NetworkDetails Network)
		{
			if (Network.Encryption == Constants.NO_ENCRYPTION)
				return true;

			if (Network.Encryption.ToUpper().EndsWith("ENTERPRISE"))
			{
				PasswordEapDialog Login = new PasswordEapDialog();
				Login.UserTextbox.Text = Network.Username;
				Login.PasswordTextbox.Text = Network.Password;
				if (Login.ShowDialog() != DialogResult.OK)
					return false;
				Network.Username = Login.UserTextbox.Text;
				Network.Password = Login.PasswordTextbox.Text;

				CertsDialog Certs = new CertsDialog(Network);
				if (Certs.ShowDialog() != DialogResult.OK)
					return false;
				Network.CACert = KeepCertificate(Network.CACert);
				Network.ClientCert = KeepCertificate(Network.ClientCert);
				Network.ClientKey = KeepCertificate(Network.ClientKey);
				return true;
			}

			bool Wep = Network.Encryption == Constants.WEP_ENCRYPTION;
			PasswordDialog Dlg = new PasswordDialog(Wep ? PasswordDialog.EncryptionType.WEP : PasswordDialog.EncryptionType.NON_WEP);
			Dlg.PassphraseTextbox.Text = Network.Password;
			Dlg.WepKeyTextbox.Text = _WepKeyIndex.ToString();
			if (Dlg.ShowDialog() != DialogResult.OK)
				return false;
			Network.Password = Dlg.PassphraseTextbox.Text;
			if (Wep)
			{
				_WepKeyIndex = int.Parse(Dlg.WepKeyTextbox.Text);
				SetKey(Constants.WEP_KEY_INDEX, _WepKeyIndex.ToString());
			}
			return true;
		}

		#endregion

		#region Clients

		// The module's reports come on its reader thread; they are handled on the form's thread.
		private void ClientConnected(object sender, TcpEventArgs e)
		{
			this.BeginInvoke(new Wifi.ClientConnectedHandler(this.AddClient), new object[] { sender, e });
		}

		private void ClientDisconnected(object sender, TcpEventArgs e)
		{
			this.BeginInvoke(new Wifi.ClientDisconnectedHandler(this.RemoveClient), new object[] { sender, e });
		}

		private void DataReceived(object sender, WifiFrameDetails e)
		{
			this.BeginInvoke(new Wifi.DataReceivedHandler(this.ParseData), new object[] { sender, e });
		}

		private void AddClient(object sender, TcpEventArgs e)
		{
			_Connections.Add(_Wifi.ServerCid, e.ClientCid, e.ClientAddress);
			ShowClients();
		}

		private void RemoveClient(object sender, TcpEventArgs e)
		{
			bool WasController = _Connections.ServerHasController && _Connections.GetControllerIp() == e.ClientAddress;
			_Connections.Remove(e.ClientCid);
			_LeftOvers.Remove(e.ClientCid);
			if (WasController)
				StopFastLog();
			ShowClients();
		}

		private void ShowClients()
		{
			if (!_Connections.ServerHasController)
				ClientsLabel.Text = "No controller";
			else
				ClientsLabel.Text = "Controller " + _Connections.GetControllerIp() + ", " +
					_Connections.GetViewerCIDS().Length + " viewer(s)" + (_FastLog != null ? ", fast log running" : "");
		}

		/// <summary>
		/// Unpacks the client's MiroriaPacket frames (a frame cut short waits for the rest) and obeys
		/// the controller's: AW channel-mask interval-high interval-low starts a fast log, AQ stops it.
		/// Viewers only watch.
		/// </summary>
		private void ParseData(object sender, WifiFrameDetails e)
		{
			byte[] Data = e.Data;
			byte[] Kept = (byte[])_LeftOvers[e.Cid];
			if (Kept != null)
			{
				Data = new byte[Kept.Length + e.Data.Length];
				Kept.CopyTo(Data, 0);
				e.Data.CopyTo(Data, Kept.Length);
			}
			byte[] LeftOver = null;
			ArrayList Packets = MiroriaPacket.FormatRecieved(Data, ref LeftOver);
			_LeftOvers[e.Cid] = LeftOver;

			if (e.Cid != _Connections.GetClientCidFromIp(_Connections.GetControllerIp()))
				return;
			foreach (byte[] Packet in Packets)
			{
				if (Packet.Length >= 5 && Packet[0] == 'A' && Packet[1] == 'W')
					StartFastLog(Packet);
				else if (Packet.Length >= 2 && Packet[0] == 'A' && Packet[1] == 'Q')
					StopFastLog();
			}
		}

		#endregion

		#region Fast log

		private void StartFastLog(byte[] Packet)
		{
			StopFastLog();

			// The interval as the PIC has it: a 12-bit count, and in the high nibble the unit
			// (0 microseconds, 1 milliseconds, 2 seconds); 100 ns ticks for FastLogThread.
			ulong IntervalTimeAsTicks = (ulong)((Packet[3] & 0x0F) * 256 + Packet[4]);
			if ((Packet[3] >> 4) == 0)
				IntervalTimeAsTicks = IntervalTimeAsTicks * 10;
			else if ((Packet[3] >> 4) == 1)
				IntervalTimeAsTicks = IntervalTimeAsTicks * 10000;
			else if ((Packet[3] >> 4) == 2)
				IntervalTimeAsTicks = IntervalTimeAsTicks * 10000000;

			_FastLog = new FastLogThread(this, _PicPort);
			_FastLog.SetupNewLogAndStart(IntervalTimeAsTicks, Packet[2], FAST_LOG_BLOCK_SIZE);
			_FastLogTimer.Enabled = true;
			ShowClients();
		}

		private void StopFastLog()
		{
			if (_FastLog == null)
				return;
			_FastLog.StopLogging();
			SendBlocks();
			_FastLogTimer.Enabled = false;
			_FastLog = null;
			ShowClients();
		}

		private void FastLogTimer_Tick(object sender, System.EventArgs e)
		{
			SendBlocks();
		}

		/// <summary>
		/// Sends each block the fast log has read, as one MiroriaPacket frame of 16-bit samples (low
		/// byte first), to the controller and the viewers.
		/// </summary>
		private void SendBlocks()
		{
			ushort[] Block;
			while ((Block = _FastLog.GetNextData()) != null)
			{
				byte[] Samples = new byte[Block.Length * 2];
				Buffer.BlockCopy(Block, 0, Samples, 0, Samples.Length);
				byte[] Frame = MiroriaPacket.FormatForTransfer(Samples);

				if (_Connections.ServerHasController)
					_Wifi.Send(_Connections.GetClientCidFromIp(_Connections.GetControllerIp()), Frame);
				foreach (string Cid in _Connections.GetViewerCIDS())
					_Wifi.Send(Cid, Frame);
			}
		}

		#endregion

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.NameLabel = new System.Windows.Forms.Label();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.ClientsLabel = new System.Windows.Forms.Label();
			this.NetworksListbox = new System.Windows.Forms.ListBox();
			this.ConnectButton = new System.Windows.Forms.Button();
			this.ExitButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// NameLabel
			// 
			this.NameLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.NameLabel.Location = new System.Drawing.Point(12, 8);
			this.NameLabel.Name = "NameLabel";
			this.NameLabel.Size = new System.Drawing.Size(456, 22);
			this.NameLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// StatusLabel
			// 
			this.StatusLabel.Location = new System.Drawing.Point(12, 34);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(456, 20);
			// 
			// NetworksListbox
			// 
			this.NetworksListbox.Location = new System.Drawing.Point(12, 58);
			this.NetworksListbox.Name = "NetworksListbox";
			this.NetworksListbox.Size = new System.Drawing.Size(456, 140);
			this.NetworksListbox.TabIndex = 1;
			// 
			// ClientsLabel
			// 
			this.ClientsLabel.Location = new System.Drawing.Point(12, 206);
			this.ClientsLabel.Name = "ClientsLabel";
			this.ClientsLabel.Size = new System.Drawing.Size(456, 20);
			this.ClientsLabel.Text = "No controller";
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
			// ConnectButton
			// 
			this.ConnectButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.ConnectButton.Location = new System.Drawing.Point(142, 239);
			this.ConnectButton.Name = "ConnectButton";
			this.ConnectButton.Size = new System.Drawing.Size(72, 20);
			this.ConnectButton.TabIndex = 18;
			this.ConnectButton.Text = "Connect";
			this.ConnectButton.Click += new System.EventHandler(this.ConnectButton_Click);
			// 
			// VisionWifi
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(480, 272);
			this.ControlBox = false;
			this.Controls.Add(this.NameLabel);
			this.Controls.Add(this.StatusLabel);
			this.Controls.Add(this.NetworksListbox);
			this.Controls.Add(this.ClientsLabel);
			this.Controls.Add(this.ExitButton);
			this.Controls.Add(this.ConnectButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VisionWifi";
			this.Text = "VisionWifi";
			this.Load += new System.EventHandler(this.VisionWifi_Load);
			this.ResumeLayout(false);
		}

		#endregion

		#region Buttonpress methods

		private void ConnectButton_Click(object sender, System.EventArgs e)
		{
			if (NetworksListbox.SelectedIndex < 0)
				return;

			// The dialogs work on a copy, so a cancelled one leaves the listed network as it was.
			NetworkDetails Chosen = (NetworkDetails)((NetworkDetails)_ListedNetworks[NetworksListbox.SelectedIndex]).Clone();
			if (!AskForKey(Chosen))
				return;

			SaveNetwork(Chosen);
			ListNetworks();
			Connect(Chosen);
		}

		private void ExitButton_Click(object sender, System.EventArgs e)
		{
			StopFastLog();

			_Wifi.Close();

			_PicPort.ClosePort();

			Close();
		}
		#endregion
	}
}
