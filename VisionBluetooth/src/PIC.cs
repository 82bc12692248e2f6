/*
 * Declares the Windows CE serial-port API from coredll, with its constants and its DCB, COMSTAT
 * and COMMTIMEOUTS structures, and wraps a CalroVan interface for a VisionBluetooth parent. The
 * constructor builds an InterfaceHandler from two empty strings and an empty list of interface
 * types, then asks it for a new interface. That interface is kept in a field, exposed read-only
 * through Interface and closed by ClosePort. It must exist before ClosePort is called, and the
 * constructor creates it.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CalroVan;

namespace VisionBluetooth
{
	public class PIC
	{
		#region Functions
		/// <summary>
		/// These imports come from coredll, the Windows CE core library. CreateFile opens the port
		/// by name and returns INVALID_HANDLE_VALUE (-1) if it fails.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
		private static extern IntPtr CreateFile(string filename, uint access, uint sharemode, uint security_attributes,
			uint creation, uint flags, uint template);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern int GetLastError();

		[DllImport("coredll", SetLastError = true)]
		public static extern bool SetCommTimeouts(IntPtr hFile, ref COMMTIMEOUTS lpCommTimeouts);

		[DllImport("coredll", SetLastError = true)]
		public static extern bool GetCommState(IntPtr hFile, ref DCB lpDCB);

		[DllImport("coredll", SetLastError = true)]
		public static extern bool SetCommState(IntPtr hFile, ref DCB lpDCB);

		[DllImport("coredll", SetLastError = true)]
		public static extern bool PurgeComm(IntPtr hFile, uint dwFlags);

		[DllImport("coredll", SetLastError = true)]
		public static extern unsafe bool WriteFile(IntPtr hFile, byte* lpBuffer, uint nNumberOfBytesToWrite,
			out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

		/// <summary>
		/// ReadFile and WriteFile take raw byte pointers, so callers must pin their buffer in an
		/// unsafe block and keep the count within its length.
		/// </summary>
		[DllImport("coredll", SetLastError = true)]
		public static extern unsafe bool ReadFile(IntPtr hFile, byte* lpBuffer, uint nNumberOfBytesToRead,
			out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

		[DllImport("coredll", SetLastError = true)]
		public static extern bool ClearCommError(IntPtr hFile, ref uint lpErrors, ref COMSTAT lpStat);
		#endregion

		#region Constants
		/// <summary>
		/// These are the standard Win32 values. The access flags are combined with OR, as in
		/// GENERIC_READ | GENERIC_WRITE, to open a port for both directions.
		/// </summary>
		private const uint GENERIC_READ = 0x80000000;
		private const uint GENERIC_WRITE = 0x40000000;
		private const uint ERROR_SUCCESS = 0;
		private const uint OPEN_EXISTING = 3;
		private const int INVALID_HANDLE_VALUE = -1;
		private const uint DTR_CONTROL_DISABLE = 0x00000000;
		private const uint RTS_CONTROL_DISABLE = 0x00000000;
		private const uint DTR_CONTROL_ENABLE = 0x00000001;
		private const uint RTS_CONTROL_ENABLE = 0x00000001;
		private const byte NOPARITY = 0;
		private const byte TWOSTOPBITS = 2;
		private const uint PURGE_TXCLEAR = 0x0004;
		private const uint PURGE_RXCLEAR = 0x0008;
		/// <summary>
		/// On Windows CE, serial device names end with a colon.
		/// </summary>
		private const string _PortName = "COM4:";
		#endregion

		#region Structures
		/// <summary>
		/// Mirrors the Win32 device control block. Single-bit and two-bit options are packed into
		/// Flags and read or written through the properties below, so field order and sizes decide
		/// how SetCommState interprets it.
		/// </summary>
		public struct DCB
		{
			public int DCBlength;
			public uint BaudRate;
			public uint Flags;
			public ushort wReserved;
			public ushort XonLim;
			public ushort XoffLim;
			public byte ByteSize;
			public byte Parity;
			public byte StopBits;
			public sbyte XonChar;
			public sbyte XoffChar;
			public sbyte ErrorChar;
			public sbyte EofChar;
			public sbyte EvtChar;
			public ushort wReserved1;

			public uint fBinary
			{
				get { return (Flags & 0x01); }
				// Precedence makes this (Flags & ~mask) | value, so only the target bit changes.
				// The value is not masked, so it must be 0 or 1 or it spills into neighbouring
				// bits.
				set { Flags = Flags & ~((uint)0x01) | value; }
			}

			public uint fParity
			{
				get { return (Flags >> 1) & 0x01; }
				set { Flags = Flags & ~((uint)0x01 << 1) | value << 1; }
			}

			public uint fOutxCtsFlow
			{
				get { return (Flags >> 2) & 0x01; }
				set { Flags = Flags & ~((uint)0x01 << 2) | value << 2; }
			}

			public uint fOutxDsrFlow
			{
				get { return (Flags >> 3) & 0x01; }
				set { Flags = Flags & ~((uint)0x01 << 3) | value << 3; }
			}

			/// <summary>
			/// This is a two-bit field at bits 4 and 5. Setting DTR_CONTROL_ENABLE (1) clears 0x30
			/// and ORs in 0x10, and reading it back gives (0x10 &gt;&gt; 4) &amp; 3 = 1.
			/// </summary>
			public uint fDtrControl
			{
				get { return (Flags >> 4) & 0x03; }
				set { Flags = Flags & ~((uint)0x03 << 4) | value << 4; }
			}

			public uint fDsrSensitivity
			{
				get { return (Flags >> 6) & 0x01; }
				set { Flags = Flags & ~((uint)0x01 << 6) | value << 6; }
			}

			public uint fTXContinueOnXoff
			{
				get { return (Flags >> 7) & 0x01; }
				set { Flags = Flags & ~((uint)0x01 << 7) | value << 7; }
			}

			public uint fOutX
			{
				get { return (Flags >> 8) & 0x01; }
				set { Flags = Flags & ~((uint)0x01 << 8) | value << 8; }
			}

			public uint fInX
			{
				get { return (Flags >> 9) & 0x01; }
				set { Flags = Flags & ~((uint)0x01 << 9) | value << 9; }
			}

			public uint fErrorChar
			{
				get { return (Flags >> 10) & 0x01; }
				set { Flags = Flags & ~((uint)0x01 << 10) | value << 10; }
			}

			public uint fNull
			{
				get { return (Flags >> 11) & 0x01; }
				set { Flags = Flags & ~((uint)0x01 << 11) | value << 11; }
			}

			/// <summary>
			/// This is a two-bit field at bits 12 and 13. A value of 1 sets 0x1000.
			/// </summary>
			public uint fRtsControl
			{
				get { return (Flags >> 12) & 0x03; }
				set { Flags = Flags & ~((uint)0x03 << 12) | value << 12; }
			}

			public uint fAbortOnError
			{
				get { return (Flags >> 14) & 0x01; }
				set { Flags = Flags & ~((uint)0x01 << 14) | value << 14; }
			}
		}

		/// <summary>
		/// Filled by ClearCommError. cbInQue and cbOutQue give the bytes still queued for reading
		/// and writing. Each hold flag has its own backing field rather than a bit in Flags.
		/// </summary>
		public struct COMSTAT
		{
			public uint Flags;
			public uint cbInQue;
			public uint cbOutQue;

			private uint d;

			public uint fCtsHold
			{
				get { return d; }
				set { d = value; }
			}

			private uint f;

			public uint fDsrHold
			{
				get { return f; }
				set { f = value; }
			}

			private uint h;

			public uint fEof
			{
				get { return h; }
				set { h = value; }
			}

			private uint i;

			public uint fOffSent
			{
				get { return i; }
				set { i = value; }
			}

			private uint j;

			public uint fRlsHold
			{
				get { return j; }
				set { j = value; }
			}

			private uint k;

			public uint fTxim
			{
				get { return k; }
				set { k = value; }
			}

			private uint l;

			public uint fXoffHold
			{
				get { return l; }
				set { l = value; }
			}
		}

		/// <summary>
		/// Under Win32 rules these timeouts are in milliseconds.
		/// </summary>
		public struct COMMTIMEOUTS
		{
			public int ReadIntervalTimeout;
			public int ReadTotalTimeoutMultiplier;
			public int ReadTotalTimeoutConstant;
			public int WriteTotalTimeoutMultiplier;
			public int WriteTotalTimeoutConstant;
		}
		#endregion

		/// <summary>
		/// Set by the constructor and released through ClosePort.
		/// </summary>
		private CalroVan.InterfaceHandler _Handler;
		private CalroVan.InterfaceBase _Interface;
		private byte[] _Buffer;
		private VisionBluetooth _Parent;

		public CalroVan.InterfaceBase Interface
		{
			get { return (_Interface); }
		}

		/// <summary>
		/// The parent is stored and a 1024-byte buffer is allocated.
		/// </summary>
		public PIC(VisionBluetooth Parent)
		{
			_Parent = Parent;
			_Buffer = new byte[1024];
			CalroVan.InterfaceHandler.InterfaceTypes[] Args = new InterfaceHandler.InterfaceTypes[0];
			_Handler = new CalroVan.InterfaceHandler("", "", Args);
			_Interface = _Handler.NewInterface();
		}

		/// <summary>
		/// Closes the interface created in the constructor.
		/// </summary>
		public void ClosePort()
		{
			_Interface.Close();
		}
	}
}
