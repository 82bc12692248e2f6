namespace EasySense_Software
{
    using System;
    using System.Collections;
	using System.ComponentModel;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
    using System.Drawing;
    using System.Net;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    public class DialogAvailableDevices : Form
    {
        //Connection Types
        public enum ConnectionType { Failed, ToLogger, ToSoftware };
        public enum DeviceTransportType { WiFi, BLE };

        private BackgroundWorker m_bgwScan;
        private bool m_bCancelRequested;
        private ArrayList m_alPorts;
        private ConcurrentQueue<string> m_cqueueNames;
        private System.Windows.Forms.Timer m_timerDequeue;

        private BackgroundWorker m_bgwConnect;
        private UdpClient m_udpSelected;
        private IPAddress m_ipRemoteServer;
        private ConnectionType m_nConType;
        private string m_strConName;
        private TcpClient m_tcpClient;
        private DeviceTransportType m_DeviceTransport;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;

        public DialogAvailableDevices()
        {

            this.InitializeComponent();

            //Initial Values
            this.m_nConType = ConnectionType.Failed;
            this.m_DeviceTransport = DeviceTransportType.WiFi;

            //Event Handlers
            this.listBox1.DoubleClick += new System.EventHandler(listBox1_DoubleClick);

            //Options
            this.listBox1.Sorted = true;

            //BackgroundWorker for Scanning
            this.m_bgwScan = new BackgroundWorker();
            this.m_bgwScan.DoWork += new DoWorkEventHandler(m_bgwScan_DoWork);
            this.m_bgwScan.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_bgwScan_RunWorkerCompleted);
            this.m_bgwScan.WorkerSupportsCancellation = true;
            this.m_bCancelRequested = false;

            //Misc Values
            this.m_alPorts = new ArrayList();
            this.m_cqueueNames = new ConcurrentQueue<string>();

            //Timer for Dequeing Results
            this.m_timerDequeue = new System.Windows.Forms.Timer();
            // 50 ms ticks keep the list updating while replies arrive.
            this.m_timerDequeue.Interval = 50;
            this.m_timerDequeue.Tick += new EventHandler(m_timerDequeue_Tick);

            //BackgroundWorker for Connecting
            this.m_bgwConnect = new BackgroundWorker();
            this.m_bgwConnect.DoWork += new DoWorkEventHandler(m_bgwConnect_DoWork);
            this.m_bgwConnect.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_bgwConnect_RunWorkerCompleted);
            this.m_bgwConnect.WorkerSupportsCancellation = true;

        }

        protected override void OnLoad(EventArgs e)
        {

            //Call base and refresh
            base.OnLoad(e);
            // Opening the dialog starts a scan straight away.
            this.button3.PerformClick();

        }

        /// <summary>
        /// Values are only meaningful after the connect worker has finished. tcpClient is null
        /// unless a connection was attempted.
        /// </summary>
        public void GetDialogResults(out ConnectionType nConType, out DeviceTransportType DeviceTransport, out TcpClient tcpClient, out string strConName)
        {

            //Copy results
            nConType = this.m_nConType;
            DeviceTransport = this.m_DeviceTransport;
            tcpClient = this.m_tcpClient;
            strConName = this.m_strConName;

        }

        /// <summary>
        /// Sockets from the previous scan are closed before rebinding so each refresh starts with
        /// one fresh socket per local IPv4 address.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)	//Refresh
        {

            //Disable controls and prepare for scanning
            this.button3.Enabled = false;
            this.button1.Enabled = false;
            this.m_bCancelRequested = false;

            //Cleanup previous ports
			foreach(PortDetails p in this.m_alPorts)
				p.UdpClient.Close();
            this.m_alPorts.Clear();

			//Get Local Addresses
			IPAddress[] alAddress = SSAddresses.Local();
			foreach(IPAddress ipLocal in alAddress) {

				//Filter to IPv4 addresses
				if(ipLocal.AddressFamily == AddressFamily.InterNetwork)
				{

					//Bind to any free local port
					IPEndPoint localEPWifi = new IPEndPoint(ipLocal, 0);
					UdpClient udpClientWifi = new UdpClient(localEPWifi);
					PortDetails pdNew = new PortDetails(udpClientWifi);
					this.m_alPorts.Add(pdNew);

				}

			}

			//Synchronously clear
			this.listBox1.Items.Clear();

			//Start Scan Operations
			this.m_bgwScan.RunWorkerAsync();
			this.m_timerDequeue.Start();

        }

        private void m_bgwScan_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            //Basic Reset
            this.button1.Enabled = true;
            this.button3.Enabled = true;

            //If request to close, do so right away
            if(this.m_bCancelRequested) {this.Close();}

        }

		/// <summary>
		/// The worker cannot touch the list box, so names pass through the concurrent queue and are
		/// added here on the UI thread. The timer stops only after the worker is done, so a last
		/// tick drains anything left in the queue.
		/// </summary>
		private void m_timerDequeue_Tick(object sender, EventArgs e)
		{

			//Dequeue talking to queue and update list box control
			string strName;
			while(this.m_cqueueNames.TryDequeue(out strName))
			{

				//Check by name
				if(this.listBox1.Items.Contains(strName) == false)
					//Add to list
					this.listBox1.Items.Add(strName);

			}

			//Stop this timer when scan finishes
			if(this.m_bgwScan.IsBusy == false)
				this.m_timerDequeue.Stop();

		}

		/// <summary>
		/// Closing is deferred while a worker runs. Each worker's completion handler calls Close
		/// again, and that pass reaches the else branch that closes the UDP sockets.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{

			//If busy, pend closing and request cancelling
			if(this.m_bgwScan.IsBusy)
			{

				//Make async call and set request async flag
				e.Cancel = true;
				this.m_bCancelRequested = true;
				this.m_bgwScan.CancelAsync();

			}
			//When connecting, get any responses from the device before closing the UDP sockets
			else if(this.m_bgwConnect.IsBusy)
			{
				e.Cancel = true;
				this.m_bgwConnect.CancelAsync();
				
			}else{

				//Cleanup ports now
				foreach(PortDetails pd in this.m_alPorts)
					pd.UdpClient.Close();

			}

			//Regardless
			base.OnClosing(e);

		}

        /// <summary>
        /// Each of the 3 rounds broadcasts once, then polls 15 times at 20 ms, so a full scan waits
        /// about 3 × 300 ms = 900 ms unless cancelled.
        /// </summary>
        private void m_bgwScan_DoWork(object sender, DoWorkEventArgs e)
        {

			//2+ iterations in case of local network I/O delay
			const int nIterations = 3;
			for(int i = 0 ; i < nIterations ; ++i)
			{

				//Send and retrieve along all ports
				byte[] abBytesWifi = System.Text.Encoding.UTF8.GetBytes("MIRORIA0");
				foreach(IPAddress ipDiscovery in SSAddresses.Discovery())
				{
					IPEndPoint epBroadcastWifi = new IPEndPoint(ipDiscovery, 8888);
					foreach(PortDetails pd in m_alPorts)
						pd.UdpClient.Send(abBytesWifi, abBytesWifi.Length, epBroadcastWifi);
				}

				//Check responses 15 times
				IPEndPoint endpointSource = new IPEndPoint(IPAddress.Any, 0);
				for(int j = 0; j < 15; ++j)
				{

					//Sleep to give time to check responses
					Thread.Sleep(20);

					//Cancelled?
					if (this.m_bgwScan.CancellationPending == true)
					{
						e.Cancel = true;
						return;
					}

					//Parse returns
					foreach(PortDetails pd in m_alPorts)
					{

						//Check for a UDP response from the server
						if(pd.UdpClient.Available != 0)
						{

							//Retrieve the message adding any previous leftover bytes from an incomplete packet
							byte[] abBytes = pd.UdpClient.Receive(ref endpointSource);
							// Leftover bytes from this socket's last incomplete entry are put in
							// front of the new datagram so a split entry parses whole.
							if(pd.abBytesLeft != null)
							{

								//Create new larger array
								byte[] abBytesRecombined = new byte[pd.abBytesLeft.Length + abBytes.Length];

								//Copy previous incomplete packet
								Array.Copy(pd.abBytesLeft, 0, abBytesRecombined, 0, pd.abBytesLeft.Length);

								//Copy new bytes on the end
								Array.Copy(abBytes, 0, abBytesRecombined, pd.abBytesLeft.Length, abBytes.Length);

								//Send recombined
								pd.abBytesLeft = null;
								abBytes = abBytesRecombined;

							}

							//Get Friendly Name and IP of logger
							byte[] abBytesLeft = pd.abBytesLeft;
							ArrayList alServerDetails = this.ParseServerDetails(abBytes, ref abBytesLeft);
							pd.abBytesLeft = abBytesLeft;

							//Add all servers
							foreach(Dictionary<string, string> dictServer in alServerDetails)
							{

								//Enqueue all servers to add to list box, regardless 
								string strAlFriendlyName = dictServer["ServerName"];
								string strAddress = dictServer["ServerAddress"];
								// The prefixed display name is the key shared by the list box and
								// the per-port interface records.
								string strNetworkFriendlyName = this.EncodeDecodeNetworkName(strAlFriendlyName, endpointSource);
								this.m_cqueueNames.Enqueue(strNetworkFriendlyName);

								//Add new IF
								if(pd.GetIFDetailsFromName(strNetworkFriendlyName) == null)
								{
									IFDetails ifNew = new IFDetails(strNetworkFriendlyName, endpointSource.Address);
									pd.AddInterface(ifNew);
								}

							}

						}

					}

			    }

			}

        }

		/// <summary>
		/// Parses one datagram, plus any leftover bytes, into zero or more dictionaries with
		/// "ServerAddress" and "ServerName". Layout per entry: "MIRORIA1", 3 bytes, a NUL-terminated
		/// address, then a NUL-terminated name. The address starts 7 bytes after the header start,
		/// e.g. a header at 0 puts the address at 7.
		/// </summary>
		private ArrayList ParseServerDetails(byte[] UdpBytes, ref byte[] BytesLeft)
		{

			//Goal: Detect multiple servers + addresses after a MIRORIA1 header

			//List of friendly name to search for
			ArrayList alDictionaries = new ArrayList();

			//Scan for each search term start/end index
			int i = 0;
			int nSearchStart = 0;
			int nSearchEnd = -1;
			byte b0 = (byte)0;
			bool bIncomplete = false;
			try
			{
				// A header test near the end can index past the array. The catch below then
				// returns the entries parsed so far and keeps no leftover.
				while(i < (UdpBytes.Length))
				{

					//Found 'MIRORIA1' header
					if(	(UdpBytes[i] == 'D') &&
						(UdpBytes[i + 1] == 'H') &&
						(UdpBytes[i + 2] == 'G') &&
						(UdpBytes[i + 3] == '1'))
					{

						//Parse out address
						nSearchStart = i + 7;
						nSearchEnd = Array.IndexOf<byte>(UdpBytes, b0, nSearchStart);

						//No end?
						if(nSearchEnd == -1) {bIncomplete = true; break;}

						//Copy address
						string strServerAddress = System.Text.Encoding.UTF8.GetString(UdpBytes, nSearchStart, nSearchEnd - nSearchStart);

						//Update names
						nSearchStart = nSearchEnd + 1;
						nSearchEnd = Array.IndexOf<byte>(UdpBytes, b0, nSearchStart);

						//No end?
						if(nSearchEnd == -1) {bIncomplete = true; break;}

						//Copy friendly name
						string strServerName = System.Text.Encoding.UTF8.GetString(UdpBytes, nSearchStart, nSearchEnd - nSearchStart);

						//Add dictionary
						Dictionary<string, string> dictServer = new Dictionary<string, string>();
						dictServer.Add("ServerAddress", strServerAddress);
						dictServer.Add("ServerName", strServerName);
						alDictionaries.Add(dictServer);

						//Next search after addresss
						i = nSearchEnd + 3;

					}else{

						//Search bytes
						++i;

					}

				}

			}catch{

				//Unknown failure
				return alDictionaries;

			}

			//Complete packets leave nothing over
			if(!bIncomplete) {return alDictionaries;}

			//Pull leftover final bytes out to buffer for next time
			BytesLeft = new byte[UdpBytes.Length - i];
			Array.Copy(UdpBytes, i, BytesLeft, 0, UdpBytes.Length - i);
			return alDictionaries;

		}

		private void listBox1_DoubleClick(object sender, EventArgs e)
		{

			//Based on button handler
			this.button1.PerformClick();

		}
		
		private void button1_Click(object sender, EventArgs e)	//OK
		{

            //Make sure we have a valid selection
            if (this.listBox1.SelectedIndex < 0) {return;}

            //Connect to the selected device
            string strDisplayName = (string)this.listBox1.SelectedItem;

			//Find Original Name
			this.m_udpSelected = null;
			foreach(PortDetails pd in this.m_alPorts)
			{

				//Found in this IF?
				IFDetails ifFound = pd.GetIFDetailsFromName(strDisplayName);
				if(ifFound != null) {

					//Found IF with original data
					this.m_udpSelected = pd.UdpClient;
					this.m_ipRemoteServer = ifFound.ipRemoteAddress;
					break;

				}

			}

			//Not found?
			if (this.m_udpSelected == null) {return;}

			//Copy original selection name into member variable
			this.m_strConName = EncodeDecodeNetworkName(strDisplayName, null);

			//Disable controls while connecting
			this.button1.Enabled = false;
			this.button3.Enabled = false;

			//Start connecting to device in the background
			this.m_bgwConnect.RunWorkerAsync();

        }

		private void m_bgwConnect_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{

            //Enable controls
            this.button1.Enabled = true;
            this.button3.Enabled = true;

            //Close dialog on successful connect 
            if (this.m_nConType != ConnectionType.Failed) {this.DialogResult = DialogResult.OK;}
            // Close runs even on failure. DialogResult is OK only when a connection type other
            // than Failed was set.
            this.Close();

		}

		/// <summary>
		/// Sends up to 3 connect requests, each followed by 300 ms of polling. It ends with the
		/// first parsable reply or a socket failure. If nothing arrives, m_nConType stays at its
		/// previous value.
		/// </summary>
		private void m_bgwConnect_DoWork(object sender, DoWorkEventArgs dwe)
		{ 

			//2+ iterations in case of local network I/O delay
			const int nIterations = 3;
			for(int i = 0 ; i < nIterations ; ++i)
			{

				//Send specific UDP connect request
				IPEndPoint epSelected = new IPEndPoint(this.m_ipRemoteServer, 8888);
				byte[] abByteSend = MakeConnectionRequest();
				m_udpSelected.Send(abByteSend, abByteSend.Length, epSelected);

				//Check responses 15 times in 20ms, 300ms total in case of local network I/O delay 
				IPEndPoint endpointSource = new IPEndPoint(IPAddress.Any, 0);
				for(int j = 0; j < 15; ++j)
				{

					//Sleep to give time to check responses
					Thread.Sleep(20);

					//Allow aborting the connection process right away by request
					if (this.m_bgwConnect.CancellationPending == true)
					{
						dwe.Cancel = true;
						return;
					}

					//Check for a UDP response from the device
					if(m_udpSelected.Available != 0)
					{

						//Retrieve the message
						byte[] abBytesUdpReply = m_udpSelected.Receive(ref endpointSource);
						byte[] ab = abBytesUdpReply;
						Dictionary<string, string> dictConResults = ParseConnectionResponse(ab);
						// An unparsable reply stops polling for this round, and the outer loop
						// sends the request again.
						if(dictConResults == null) {break;}

						//Response from the device - make new endpoint with the same local address
						IPEndPoint epLocal = (IPEndPoint)m_udpSelected.Client.LocalEndPoint;
						// Port 0 lets the system pick a free port. Binding to the UDP socket's
						// local address sends the TCP link out through the same interface that
						// received the reply.
						IPEndPoint epLogger = new IPEndPoint(epLocal.Address, 0);

						//Make TCP connection to the logger
						try
						{
							this.m_tcpClient = new TcpClient(epLogger);
							string strTcpAddress = dictConResults["ServerAddress"];
							int nTcpPort = int.Parse(dictConResults["ServerPort"]);
							this.m_tcpClient.Connect(strTcpAddress, nTcpPort);
						}
						catch (SocketException)	//Failed connection to proxy...
						{
							this.m_nConType = ConnectionType.Failed;
							return;
						}

						//Push messages on status (1=Logger, 2=Software)
						string strMode = dictConResults["ClientMode"];
						// Any mode other than "1", including a negative value from a non-digit
						// byte, is treated as a software connection.
						if (strMode == "1") {this.m_nConType = ConnectionType.ToLogger;}
						else {this.m_nConType = ConnectionType.ToSoftware;}
						return; 

					}

				}

			}

		}

		/// <summary>
		/// The request type depends on whether the selected device's address appears in one of this
		/// machine's own socket endpoints. A match is treated as Bluetooth and also sets
		/// m_DeviceTransport.
		/// </summary>
		private byte[] MakeConnectionRequest()
		{

			//Request bytes
			byte[] abBytes = null;

			//Check if this is from the BLE or WiFi address
			bool bBLE = false;
			foreach(PortDetails pd in m_alPorts)
			{
				string strLocal = pd.UdpClient.Client.LocalEndPoint.ToString();
				if(strLocal.Contains(m_ipRemoteServer.ToString())) {bBLE = true; break;}
			}

			//Targeted UDP connection to the logger
			if(bBLE == true)
			{

				//[Target '4'][0]['BLE Target Name']
				abBytes = new byte[5 + this.m_strConName.Length];
				Array.Copy(Encoding.UTF8.GetBytes("MIRORIA4"), 0, abBytes, 0, 4);
				abBytes[4] = 0;
				Array.Copy(Encoding.UTF8.GetBytes(this.m_strConName), 0, abBytes, 5, this.m_strConName.Length);
				this.m_DeviceTransport = DeviceTransportType.BLE;

			}else{

				//['2']
				abBytes = System.Text.Encoding.UTF8.GetBytes("MIRORIA2");
				this.m_DeviceTransport = DeviceTransportType.WiFi;

			}

			return abBytes;

		}

        /// <summary>
        /// With an endpoint it encodes a name by adding a prefix. With null it decodes by removing
        /// the prefix, and returns an empty string if neither prefix is present. Both prefixes are
        /// 11 characters so names line up in the list.
        /// </summary>
        private string EncodeDecodeNetworkName(string LoggerName, IPEndPoint LoggerEndPoint)
        {

            //E.g.: 'Network:   MIRORIA Logger A123' or 'Bluetooth: MIRORIA Logger B234'
            string strName = "";
            string strNetwork = "Network:   ";
            string strBluetooth = "Bluetooth: ";
			bool bBLE = false;

			//Get IP of logger when encoding
			string strRemoteAddress = "";
			if(LoggerEndPoint != null)
				strRemoteAddress = LoggerEndPoint.Address.ToString();

			//LoggerEndPoint absent (i.e.: decoding)
			if(LoggerEndPoint == null)
            {

                //See if we're removing a decorator
                if (LoggerName.Contains(strNetwork))
                {

                    //Remove 'Network:  ' decorator to see logger name
					strName = LoggerName.Substring(strNetwork.Length, LoggerName.Length - strNetwork.Length);

				//See if we're removing a decorator
                }else if (LoggerName.Contains(strBluetooth)){

                    //Remove 'Bluetooth:' decorator to see logger name
                    strName = LoggerName.Substring(strBluetooth.Length, LoggerName.Length - strBluetooth.Length);

                }

            }else{	//LoggerEndPoint present (i.e.: encoding)

                //Check if this is from the BLE or WiFi address
                foreach(PortDetails pd in m_alPorts)
                {
                    string strLocal = pd.UdpClient.Client.LocalEndPoint.ToString();
                    // A reply whose address matches a local socket address is labelled Bluetooth.
                    // Other replies are labelled Network.
                    if(strLocal.Contains(strRemoteAddress)) {bBLE = true; break;}
                }

                //Add some sort of response indicator
                if (bBLE == true) {strName = strBluetooth + LoggerName;}
                else {strName = strNetwork + LoggerName;}

            }

			//Done
            return strName;

        }

		/// <summary>
		/// Returns null when no complete "MIRORIA3" entry is present, and the caller treats null as no
		/// usable reply. If several entries appear, the last one wins. The address starts 5 bytes
		/// after the header start, just past one NUL.
		/// </summary>
		private Dictionary<string, string> ParseConnectionResponse(byte[] UdpBytes)
		{

			//Response is of the form MIRORIA3[0][IP][0][PORT][0][1-MODE 2-SOFTWARE]

			//List of dictionary items to return
			Dictionary<string, string> dictConResults = null;

			//Scan for each search term start/end index
			int i = 0;
			int nSearchStart = 0;
			int nSearchEnd = -1;
			byte b0 = (byte)0;
			try
			{

					//Found 'MIRORIA3' header
				while(i < (UdpBytes.Length))
				{

					if(	(UdpBytes[i] == 'D') &&
						(UdpBytes[i + 1] == 'H') &&
						(UdpBytes[i + 2] == 'G') &&
						(UdpBytes[i + 3] == '3'))
					{

						//Parse out address
						nSearchStart = i + 5;
						nSearchEnd = Array.IndexOf<byte>(UdpBytes, b0, nSearchStart);
						if(nSearchEnd == -1) {return dictConResults;}

						//Copy TCP address for this client + new port
						string strServerAddress = Encoding.UTF8.GetString(UdpBytes, nSearchStart, nSearchEnd - nSearchStart);

						//Update names
						nSearchStart = nSearchEnd + 1;
						nSearchEnd = Array.IndexOf<byte>(UdpBytes, b0, nSearchStart);
						if(nSearchEnd == -1) {return dictConResults;}

						//Copy port
						string strServerPort = Encoding.UTF8.GetString(UdpBytes, nSearchStart, nSearchEnd - nSearchStart);

						//Update names
						nSearchStart = nSearchEnd + 1;
						// Turns an ASCII digit into its value, e.g. '1' (49) gives 1. A missing
						// mode byte throws IndexOutOfRange, which the catch turns into a null
						// result.
						int n = UdpBytes[nSearchStart] - 48;	//Byte to int
						string strClientMode = n.ToString();

						//Add dictionary
						dictConResults = new Dictionary<string, string>();
						dictConResults.Add("ServerAddress", strServerAddress);
						dictConResults.Add("ServerPort", strServerPort);
						dictConResults.Add("ClientMode", strClientMode);

						//Next search after addresss
						i = nSearchStart + 1;

					}else{

						//Search bytes
						++i;

					}

				}

			}catch{

				//Unknown failure
				return dictConResults;

			}

			//Done
			return dictConResults;

		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listBox1
			// 
			this.listBox1.FormattingEnabled = true;
			this.listBox1.Location = new System.Drawing.Point(12, 12);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(358, 264);
			this.listBox1.TabIndex = 6;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(91, 332);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 7;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(217, 332);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 8;
			this.button2.Text = "Cancel";
			this.button2.UseVisualStyleBackColor = true;
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(248, 282);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(122, 23);
			this.button3.TabIndex = 9;
			this.button3.Text = "Refresh";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// DialogAvailableDevices
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(382, 366);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.listBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DialogAvailableDevices";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Available Devices";
			this.ResumeLayout(false);

        }

		/// <summary>
		/// Holds a UDP socket, any unparsed tail of its last datagram, and the devices that
		/// answered on it.
		/// </summary>
		internal class PortDetails
		{

			private UdpClient m_udp;
			private byte[] m_abBytesLeft;
			private ArrayList m_alInterfaces;

			public PortDetails(UdpClient udp)
			{

				//Init
				this.m_udp = udp;
				this.m_abBytesLeft = null;
				this.m_alInterfaces = new ArrayList();

			}

			//Read-Only udp client accessor
			public UdpClient UdpClient
			{

				get
				{
					return this.m_udp;
				}

			}

			//Previous bytes accessors
			public byte[] abBytesLeft
			{

				get
				{
					return this.m_abBytesLeft;
				}

				set
				{
					this.m_abBytesLeft = value;
				}

			}

			public void AddInterface(IFDetails ifNew)
			{

				//Add
				this.m_alInterfaces.Add(ifNew);

			}

			/// <summary>
			/// Returns null when no entry matches, ignoring case.
			/// </summary>
			public IFDetails GetIFDetailsFromName(string strFriendlyName)
			{

				//Try to find
				foreach(IFDetails ifFind in m_alInterfaces)
				{

					//Case-insensitive check
					if(string.Compare(strFriendlyName, ifFind.strFriendlyName, true) == 0)
						return ifFind;

				}

				//Not found
				return null;

			}

		}

		/// <summary>
		/// Pairs a prefixed display name with the address its reply came from.
		/// </summary>
		internal class IFDetails
		{

			private string m_strFriendlyName;
			private IPAddress m_ipAddressRemote;

			public IFDetails(string strFriendlyName, IPAddress ipAddressRemote)
			{

				//Init
				this.m_strFriendlyName = strFriendlyName;
				this.m_ipAddressRemote = ipAddressRemote;

				}

			public string strFriendlyName
			{

				get
				{
					return this.m_strFriendlyName;
				}

			}

			public IPAddress ipRemoteAddress
			{

				get
				{
					return this.m_ipAddressRemote;
				}

			}

		}
	}
}
