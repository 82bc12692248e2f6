using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace VisionWifi
{
	/// <summary>
	/// Driver of the WiFi module on the handheld's UART, an AT-command modem: it scans, joins the
	/// chosen network with its key, runs a TCP server, and passes each client's bytes as ESC Z frames
	/// (ESC 'Z' cid, 4-digit length, bytes). The module reports clients with
	/// "CONNECT server-cid client-cid ip port" and "DISCONNECT cid".
	/// </summary>
	public class Wifi
	{
		public enum ClientModeType
		{
			NONE,
			CONTROLLER,
			VIEWER
		}

		public delegate void ClientConnectedHandler(object sender, TcpEventArgs e);
		public delegate void ClientDisconnectedHandler(object sender, TcpEventArgs e);
		public delegate void DataReceivedHandler(object sender, WifiFrameDetails e);
		public event ClientConnectedHandler ClientConnected;
		public event ClientDisconnectedHandler ClientDisconnected;
		public event DataReceivedHandler DataReceived;

		#region Functions
		[DllImport("coredll.dll", SetLastError = true)]
		private static extern IntPtr CreateFile(string filename, uint access, uint sharemode, uint security_attributes,
			uint creation, uint flags, uint template);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr hFile);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool SetCommTimeouts(IntPtr hFile, ref COMMTIMEOUTS lpCommTimeouts);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool GetCommState(IntPtr hFile, byte[] lpDCB);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool SetCommState(IntPtr hFile, byte[] lpDCB);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool PurgeComm(IntPtr hFile, uint dwFlags);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite,
			out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead,
			out uint lpNumberOfBytesRead, IntPtr lpOverlapped);
		#endregion

		private struct COMMTIMEOUTS
		{
			public int ReadIntervalTimeout;
			public int ReadTotalTimeoutMultiplier;
			public int ReadTotalTimeoutConstant;
			public int WriteTotalTimeoutMultiplier;
			public int WriteTotalTimeoutConstant;
		}

		private const uint GENERIC_READ = 0x80000000;
		private const uint GENERIC_WRITE = 0x40000000;
		private const uint OPEN_EXISTING = 3;
		private const int INVALID_HANDLE_VALUE = -1;
		private const uint PURGE_RXCLEAR = 0x0008;
		private const int DCB_LENGTH = 28;
		private const int COMMAND_TIMEOUT = 5000;
		private const byte ESC = 0x1B;

		private IntPtr _Handle = (IntPtr)INVALID_HANDLE_VALUE;
		private Thread _ReadThread;
		private bool _Reading;
		private ArrayList _Lines = new ArrayList();
		private Hashtable _Clients = new Hashtable();	// client cid -> string[] { ip, port }
		private string _IpAddress = "";
		private string _ServerCid = "";
		private int _ServerPort;

		public string IpAddress
		{
			get { return _IpAddress; }
		}

		public string ServerCid
		{
			get { return _ServerCid; }
		}

		public bool Open(string Port, uint BaudRate)
		{
			_Handle = CreateFile(Port, GENERIC_READ | GENERIC_WRITE, 0, 0, OPEN_EXISTING, 0, 0);
			if (_Handle == (IntPtr)INVALID_HANDLE_VALUE)
				return false;

			// Reads return after 100 ms, or 10 ms after the last byte that came.
			COMMTIMEOUTS cts = new COMMTIMEOUTS();
			cts.ReadIntervalTimeout = 10;
			cts.ReadTotalTimeoutConstant = 100;
			cts.WriteTotalTimeoutMultiplier = 10;
			cts.WriteTotalTimeoutConstant = 500;
			SetCommTimeouts(_Handle, ref cts);

			byte[] Dcb = new byte[DCB_LENGTH];
			GetCommState(_Handle, Dcb);
			BitConverter.GetBytes(DCB_LENGTH).CopyTo(Dcb, 0);
			BitConverter.GetBytes(BaudRate).CopyTo(Dcb, 4);
			Dcb[8] |= 0x01;		// fBinary
			Dcb[18] = 8;		// ByteSize; no parity, one stop bit
			SetCommState(_Handle, Dcb);
			PurgeComm(_Handle, PURGE_RXCLEAR);

			_Reading = true;
			_ReadThread = new Thread(new ThreadStart(ReadThreadProc));
			_ReadThread.IsBackground = true;
			_ReadThread.Start();

			// No echo, text replies, then the module must answer.
			ArrayList Reply;
			SendCommand("ATE0", out Reply);
			SendCommand("ATV1", out Reply);
			if (!SendCommand("AT", out Reply))
			{
				Close();
				return false;
			}
			return true;
		}

		public void Close()
		{
			_Reading = false;
			if (_ReadThread != null)
				_ReadThread.Join();
			_ReadThread = null;
			if (_Handle != (IntPtr)INVALID_HANDLE_VALUE)
				CloseHandle(_Handle);
			_Handle = (IntPtr)INVALID_HANDLE_VALUE;
		}

		/// <summary>
		/// The networks in reach, as NetworkDetails from the module's scan lines
		/// "bssid,ssid,channel,type,rssi,security".
		/// </summary>
		public ArrayList Scan()
		{
			ArrayList Networks = new ArrayList();
			ArrayList Reply;
			if (!SendCommand("AT+WS", out Reply))
				return Networks;
			foreach (string Line in Reply)
			{
				string[] Fields = Line.Split(Constants.COMMA);
				if (Fields.Length < 6)
					continue;
				NetworkDetails Details = new NetworkDetails(Fields[0], Fields[1], Fields[2], Fields[3], Fields[4], Fields[5]);
				if (Details.ParsedOk)
					Networks.Add(Details);
			}
			return Networks;
		}

		/// <summary>
		/// Gives the module the key of the chosen network (WEP key, WPA passphrase, or the enterprise
		/// login and certificates) and joins it. True when the module has joined; IpAddress then holds
		/// its address.
		/// </summary>
		public bool Join(WiFiSetup Setup, int WepKeyIndex)
		{
			NetworkDetails Network = Setup.SelectedNetworkDetails;
			ArrayList Reply;
			_IpAddress = "";
			_ServerCid = "";

			if (Network.Encryption == Constants.WEP_ENCRYPTION)
			{
				if (!SendCommand("AT+WWEP" + WepKeyIndex + "=" + Setup.SelectedNetworkPassword, out Reply))
					return false;
			}
			else if (Network.Encryption.ToUpper().EndsWith("ENTERPRISE"))
			{
				if (!SendCommand("AT+WEAPCONF=" + Constants.EAPOuterValues[(int)Setup.EAPOuterType] + "," +
					Constants.EAPInnerValues[(int)Setup.EAPInnerType] + "," + Setup.EapUserName + "," +
					Setup.SelectedNetworkPassword, out Reply))
					return false;
				if (!SendCertificate(Constants.EAPCertType.CACert, Network.CACertBytes) ||
					!SendCertificate(Constants.EAPCertType.ClientCert, Network.ClientCertBytes) ||
					!SendCertificate(Constants.EAPCertType.ClientKey, Network.ClientKeyBytes))
					return false;
			}
			else if (Network.Encryption != Constants.NO_ENCRYPTION)
			{
				if (!SendCommand("AT+WWPA=" + Setup.SelectedNetworkPassword, out Reply))
					return false;
			}

			if (!SendCommand("AT+WA=" + Network.SSID, out Reply))
				return false;
			foreach (string Line in Reply)
			{
				if (Line.StartsWith("IP "))
					_IpAddress = Line.Substring(3).Trim();
			}
			return true;
		}

		private bool SendCertificate(Constants.EAPCertType Type, byte[] Certificate)
		{
			if (Certificate == null || Certificate.Length == 0)
				return true;
			ArrayList Reply;
			return SendCommand("AT+WEAP=" + (int)Type + "," + Certificate.Length, Certificate, out Reply);
		}

		/// <summary>Starts the TCP server on the port; clients then raise ClientConnected.</summary>
		public bool StartServer(int Port)
		{
			ArrayList Reply;
			if (!SendCommand("AT+NSTCP=" + Port, out Reply))
				return false;
			foreach (string Line in Reply)
			{
				if (Line.StartsWith("CONNECT "))
					_ServerCid = Line.Substring(8).Trim();
			}
			_ServerPort = Port;
			return true;
		}

		/// <summary>Sends bytes to one client.</summary>
		public void Send(string Cid, byte[] Data)
		{
			byte[] Frame = new byte[7 + Data.Length];
			Encoding.ASCII.GetBytes("\x1bZ" + Cid + Data.Length.ToString("D4")).CopyTo(Frame, 0);
			Array.Copy(Data, 0, Frame, 7, Data.Length);
			Write(Frame);
		}

		private bool SendCommand(string Command, out ArrayList Reply)
		{
			return SendCommand(Command, null, out Reply);
		}

		/// <summary>
		/// Sends one command line (and raw bytes after it) and collects the lines of its reply up to
		/// OK (true) or ERROR (false); no answer within COMMAND_TIMEOUT counts as ERROR.
		/// </summary>
		private bool SendCommand(string Command, byte[] Data, out ArrayList Reply)
		{
			Reply = new ArrayList();
			lock (_Lines)
				_Lines.Clear();
			Write(Encoding.ASCII.GetBytes(Command + "\r"));
			if (Data != null)
				Write(Data);

			DateTime Deadline = DateTime.Now.AddMilliseconds(COMMAND_TIMEOUT);
			lock (_Lines)
			{
				while (true)
				{
					while (_Lines.Count > 0)
					{
						string Line = (string)_Lines[0];
						_Lines.RemoveAt(0);
						if (Line == "OK")
							return true;
						if (Line == "ERROR")
							return false;
						Reply.Add(Line);
					}
					TimeSpan Left = Deadline - DateTime.Now;
					if (Left <= TimeSpan.Zero)
						return false;
					Monitor.Wait(_Lines, Left);
				}
			}
		}

		private void Write(byte[] Data)
		{
			uint Written;
			lock (this)
				WriteFile(_Handle, Data, (uint)Data.Length, out Written, IntPtr.Zero);
		}

		/// <summary>
		/// Reads the module's bytes: text lines are replies or client reports, ESC Z frames are a
		/// client's data, handed on whole (with their ESC header) for MiroriaPacket to unpack.
		/// </summary>
		private void ReadThreadProc()
		{
			byte[] Buffer = new byte[1024];
			ArrayList Pending = new ArrayList();
			while (_Reading)
			{
				uint Read;
				if (!ReadFile(_Handle, Buffer, (uint)Buffer.Length, out Read, IntPtr.Zero))
					break;
				for (int i = 0; i < Read; i++)
					Pending.Add(Buffer[i]);

				while (Pending.Count > 0)
				{
					int Used;
					if ((byte)Pending[0] == ESC)
						Used = TakeFrame(Pending);
					else
						Used = TakeLine(Pending);
					if (Used == 0)
						break;
					Pending.RemoveRange(0, Used);
				}
			}
		}

		/// <summary>Takes one ESC Z frame from the start of Pending; 0 while it is not complete.</summary>
		private int TakeFrame(ArrayList Pending)
		{
			if (Pending.Count < 2)
				return 0;
			if ((byte)Pending[1] != 'Z')
				return 2;		// another module escape: nothing for a client
			if (Pending.Count < 7)
				return 0;
			byte[] Header = (byte[])Pending.GetRange(0, 7).ToArray(typeof(byte));
			int Length;
			if (!int.TryParse(Encoding.ASCII.GetString(Header, 3, 4), out Length))
				return 7;
			if (Pending.Count < 7 + Length)
				return 0;

			byte[] Frame = (byte[])Pending.GetRange(0, 7 + Length).ToArray(typeof(byte));
			string Cid = ((char)Header[2]).ToString();
			string[] Client = (string[])_Clients[Cid];
			if (Client != null && DataReceived != null)
				DataReceived(this, new WifiFrameDetails(Cid, Client[1], Client[0], Frame));
			return 7 + Length;
		}

		/// <summary>Takes one text line (up to LF) from the start of Pending; 0 while it is not complete.</summary>
		private int TakeLine(ArrayList Pending)
		{
			int End = Pending.IndexOf((byte)'\n');
			int Escape = Pending.IndexOf(ESC);
			if (Escape > 0 && (End < 0 || Escape < End))
				End = Escape - 1;	// text before a frame
			if (End < 0)
				return 0;
			string Line = Encoding.ASCII.GetString((byte[])Pending.GetRange(0, End + 1).ToArray(typeof(byte))).Trim();
			if (Line.Length > 0)
				HandleLine(Line);
			return End + 1;
		}

		private void HandleLine(string Line)
		{
			string[] Fields = Line.Split(' ');
			if (Fields[0] == "CONNECT" && Fields.Length == 5)
			{
				// a client on our server: CONNECT server-cid client-cid ip port
				_Clients[Fields[2]] = new string[] { Fields[3], Fields[4] };
				if (ClientConnected != null)
					ClientConnected(this, new TcpEventArgs(_ServerPort, _IpAddress, Fields[3], Fields[2], Fields[4]));
			}
			else if (Fields[0] == "DISCONNECT" && Fields.Length == 2)
			{
				string[] Client = (string[])_Clients[Fields[1]];
				_Clients.Remove(Fields[1]);
				if (Client != null && ClientDisconnected != null)
					ClientDisconnected(this, new TcpEventArgs(_ServerPort, _IpAddress, Client[0], Fields[1], Client[1]));
			}
			else
			{
				lock (_Lines)
				{
					_Lines.Add(Line);
					Monitor.PulseAll(_Lines);
				}
			}
		}
	}
}
