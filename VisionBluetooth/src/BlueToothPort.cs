using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

namespace VisionBluetooth
{
	/// <summary>
	/// The serial port of the Bluegiga module ("COM6:"). Commands go out one at a time and each waits for
	/// its response packet; events from the module (connection, disconnection, attribute values written
	/// by the central) are raised in the order received on a thread of their own, so that a handler may
	/// send commands itself.
	/// </summary>
	class BlueToothPort : BGBase
	{
		[DllImport("coredll.dll", SetLastError = true)]
		private static extern IntPtr CreateFile(string filename, uint access, uint sharemode, uint security_attributes,
			uint creation, uint flags, uint template);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr hFile);

		private const uint GENERIC_READ = 0x80000000;
		private const uint GENERIC_WRITE = 0x40000000;
		private const uint OPEN_EXISTING = 3;
		private const int INVALID_HANDLE_VALUE = -1;
		private const byte NOPARITY = 0;
		private const byte ONESTOPBIT = 0;
		private const uint PURGE_TXCLEAR = 0x0004;
		private const uint PURGE_RXCLEAR = 0x0008;
		private const int RESPONSE_TIMEOUT = 1000;		// ms a command waits for its response packet.

		public delegate void CentralConnectedHandler(object sender, EventArgs e);
		public delegate void CentralDisconnectedHandler(object sender, EventArgs e);
		public delegate void DataPacketReceivedHandler(object sender, MIRORIAPacketEventArgs e);

		public event CentralConnectedHandler CentralConnected;
		public event CentralDisconnectedHandler CentralDisconnected;
		public event DataPacketReceivedHandler DataPacketsReceived;

		private IntPtr _Handle = new IntPtr(INVALID_HANDLE_VALUE);
		private Thread _ReadThread;
		private volatile bool _Reading;
		private object _CommandLock = new object();
		private Queue _Responses = new Queue();
		private Queue _Events = new Queue();
		private int _CentralHandle;
		private bool _CentralIsConnected;

		public int CentralHandle
		{
			get { return _CentralHandle; }
		}

		public BlueToothPort()
		{
			BGCommands.BTPort = this;

			Thread EventThread = new Thread(new ThreadStart(EventThreadProc));
			EventThread.IsBackground = true;
			EventThread.Start();
		}

		public bool Open(string Port, uint Baud)
		{
			Close();

			_Handle = CreateFile(Port, GENERIC_READ | GENERIC_WRITE, 0, 0, OPEN_EXISTING, 0, 0);
			if (_Handle.ToInt32() == INVALID_HANDLE_VALUE)
				return false;

			PIC.DCB Dcb = new PIC.DCB();
			Dcb.DCBlength = Marshal.SizeOf(Dcb);
			PIC.GetCommState(_Handle, ref Dcb);
			Dcb.BaudRate = Baud;
			Dcb.fBinary = 1;
			Dcb.ByteSize = 8;
			Dcb.Parity = NOPARITY;
			Dcb.StopBits = ONESTOPBIT;

			PIC.COMMTIMEOUTS Timeouts = new PIC.COMMTIMEOUTS();
			Timeouts.ReadIntervalTimeout = 10;			// a read returns what has come once the line goes quiet,
			Timeouts.ReadTotalTimeoutConstant = 50;		// or after 50 ms, so the read thread can be stopped.
			Timeouts.WriteTotalTimeoutConstant = 100;

			if (!PIC.SetCommState(_Handle, ref Dcb) || !PIC.SetCommTimeouts(_Handle, ref Timeouts))
			{
				CloseHandle(_Handle);
				_Handle = new IntPtr(INVALID_HANDLE_VALUE);
				return false;
			}
			PIC.PurgeComm(_Handle, PURGE_TXCLEAR | PURGE_RXCLEAR);

			lock (_Responses)
				_Responses.Clear();
			_Reading = true;
			_ReadThread = new Thread(new ThreadStart(ReadThreadProc));
			_ReadThread.IsBackground = true;
			_ReadThread.Start();
			return true;
		}

		public void Close()
		{
			if (_Handle.ToInt32() == INVALID_HANDLE_VALUE)
				return;

			_Reading = false;
			if (_ReadThread != null && _ReadThread != Thread.CurrentThread)
				_ReadThread.Join();
			_ReadThread = null;

			CloseHandle(_Handle);
			_Handle = new IntPtr(INVALID_HANDLE_VALUE);
		}

		/// <summary>
		/// Sends one command and returns the next response packet from the module; false when the port is
		/// closed or no response comes within RESPONSE_TIMEOUT.
		/// </summary>
		public bool SendAndReceive(byte[] Command, out BGPacket Response)
		{
			Response = null;
			lock (_CommandLock)
			{
				lock (_Responses)
					_Responses.Clear();

				if (!Write(Command))
					return false;

				lock (_Responses)
				{
					int Deadline = Environment.TickCount + RESPONSE_TIMEOUT;
					while (_Responses.Count == 0)
					{
						int Remaining = Deadline - Environment.TickCount;
						if (Remaining <= 0)
							return false;
						Monitor.Wait(_Responses, Remaining);
					}
					Response = (BGPacket)_Responses.Dequeue();
				}
			}
			return true;
		}

		/// <summary>
		/// Sends a command that has no response (system_reset).
		/// </summary>
		public bool SendOnly(byte[] Command)
		{
			lock (_CommandLock)
				return Write(Command);
		}

		/// <summary>
		/// Sends an attributes_send command, which notifies the central of a new attribute value.
		/// </summary>
		public bool NotifyValue(byte[] Command)
		{
			BGPacket Response;
			return SendAndReceive(Command, out Response);
		}

		private unsafe bool Write(byte[] Data)
		{
			if (_Handle.ToInt32() == INVALID_HANDLE_VALUE)
				return false;

			uint Written;
			fixed (byte* Buffer = Data)
			{
				if (!PIC.WriteFile(_Handle, Buffer, (uint)Data.Length, out Written, IntPtr.Zero))
					return false;
			}
			return Written == Data.Length;
		}

		private unsafe void ReadThreadProc()
		{
			byte[] Buffer = new byte[512];
			byte[] LeftOver = null;

			while (_Reading)
			{
				uint Read;
				bool Success;
				fixed (byte* Pointer = Buffer)
					Success = PIC.ReadFile(_Handle, Pointer, (uint)Buffer.Length, out Read, IntPtr.Zero);
				if (!Success)
					break;
				if (Read == 0)
					continue;

				byte[] RawBytes = new byte[Read];
				Array.Copy(Buffer, RawBytes, (int)Read);
				foreach (BGPacket Packet in BGPacket.SplitBytesIntoPackets(RawBytes, ref LeftOver))
				{
					if (Packet.TheMessageType == MessageType.Event)
					{
						lock (_Events)
						{
							_Events.Enqueue(Packet);
							Monitor.Pulse(_Events);
						}
					}
					else
					{
						lock (_Responses)
						{
							_Responses.Enqueue(Packet);
							Monitor.Pulse(_Responses);
						}
					}
				}
			}
		}

		private void EventThreadProc()
		{
			while (true)
			{
				BGPacket Event;
				lock (_Events)
				{
					while (_Events.Count == 0)
						Monitor.Wait(_Events);
					Event = (BGPacket)_Events.Dequeue();
				}
				HandleEvent(Event);
			}
		}

		private void HandleEvent(BGPacket Event)
		{
			byte[] Payload = Event.ThePayload;

			if (Event.TheClassID == ClassID.Connection && Event.TheCommandID == (int)ConnectionEvents.Status)
			{
				// connection, flags, address (6), address type, interval, timeout, latency, bonding.
				if ((Payload[1] & (int)ConnectionStatusFlags.Connected) == 0 || _CentralIsConnected)
					return;
				_CentralHandle = Payload[0];
				_CentralIsConnected = true;
				if (CentralConnected != null)
					CentralConnected(this, EventArgs.Empty);
			}
			else if (Event.TheClassID == ClassID.Connection && Event.TheCommandID == (int)ConnectionEvents.Disconnected)
			{
				// connection, reason (2).
				_CentralIsConnected = false;
				if (CentralDisconnected != null)
					CentralDisconnected(this, EventArgs.Empty);
			}
			else if (Event.TheClassID == ClassID.AttributeDatabase && Event.TheCommandID == (int)AttributeDatabaseEvents.Value)
			{
				// connection, reason, handle (2), offset (2), value length, value.
				byte[] Value = new byte[Payload[6]];
				Array.Copy(Payload, 7, Value, 0, Value.Length);
				if (DataPacketsReceived != null)
					DataPacketsReceived(this, new MIRORIAPacketEventArgs(Value));
			}
		}
	}
}
