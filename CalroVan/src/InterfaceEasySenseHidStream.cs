using System;
using System.Threading;
using JalreNex;

namespace CalroVan
{
	/// <summary>
	/// A stream of readings from the logger on the open port of an InterfaceEasySense, used for
	/// fast real-time logging: the logger samples by itself at the interval and sends each sample
	/// as it is taken, instead of being asked with AS each time.
	///
	/// Start: A W mask interval-hi interval-lo 0 0 cs. mask has one bit per channel; the interval
	/// is packed as in the BD setup (top nibble 0 = µs, 1 = ms, 2 = s, then a 12-bit count). The
	/// logger answers SACK, then sends one frame per sample: 'D', two bytes (big-endian) for each
	/// channel of the mask in ascending order, and the byte sum of the frame as its last byte.
	/// Stop: A Q 0 0 0 0 0 cs (abort); the logger stops sending and answers SACK.
	/// </summary>
	public class InterfaceEasySenseHidStream : IDisposable
	{
		private InterfaceEasySense m_ies;
		private byte[] m_buf = new byte[64];
		private int m_nMask;
		private int[] m_anLatest = new int[8];
		private bool m_bRunning = false;
		private bool m_bHaveSample = false;

		public InterfaceEasySenseHidStream(InterfaceBase ifBase)
		{
			m_ies = (InterfaceEasySense)ifBase;
		}

		public void SetupHidLogStream(TimeSpan tsInterval)
		{
			Start(0xff, tsInterval);
		}

		public void ChangeSampleInterval(TimeSpan tsInterval)
		{
			StopStream();
			Start(m_nMask, tsInterval);
		}

		public void StopStream()
		{
			if(!m_bRunning)
				return;
			m_bRunning = false;
			MakeCommand(m_buf, 'A', 'Q', 0, 0, 0);
			m_ies.Serial(m_ies.SerialHandle, m_buf, 8, 0);
			// Samples already on their way and the SACK are dropped.
			Thread.Sleep(50);
			Win32.PurgeComm(m_ies.SerialHandle, Win32.PURGE_RXCLEAR);
		}

		public void Dispose()
		{
			StopStream();
		}

		/// <summary>
		/// Sends the start command for the channels of nMask; true when the logger acknowledged.
		/// </summary>
		internal bool Start(int nMask, TimeSpan tsInterval)
		{
			m_nMask = nMask & 0xff;
			// Interval packed as in the BD setup block.
			long lngPacket = tsInterval.Ticks / 10;
			if(lngPacket >= 1000)
			{
				if(lngPacket < 1000 * 1000)
					lngPacket = (lngPacket / 1000) | 0x1000;
				else
					lngPacket = (lngPacket / (1000 * 1000)) | 0x2000;
			}
			MakeCommand(m_buf, 'A', 'W', (byte)m_nMask, (byte)(lngPacket / 0x100), (byte)(lngPacket % 0x100));
			Win32.PurgeComm(m_ies.SerialHandle, Win32.PURGE_RXCLEAR);
			if(!m_ies.Serial(m_ies.SerialHandle, m_buf, 8, 5))
				return false;
			if(m_buf[0] != 'S' || m_buf[1] != 'A' || m_buf[2] != 'C' || m_buf[3] != 'K')
				return false;
			m_bRunning = true;
			return true;
		}

		internal int NumChannels
		{
			get
			{
				int n = 0;
				for(int i = 0; i < 8; i++)
					if((m_nMask & (1 << i)) != 0) n++;
				return n;
			}
		}

		private int FrameSize
		{
			get { return 1 + 2 * NumChannels + 1; }
		}

		/// <summary>
		/// Reads one sample if a whole one has arrived: bNew tells whether one had. The raw values
		/// go to their channel's index (0 to 7). False on a broken frame or a comms error.
		/// </summary>
		internal bool ReadNext(out int[] anRaw, out bool bNew)
		{
			uint nWaiting;
			anRaw = m_anLatest;
			bNew = false;
			m_ies.RAW_HowManyCharsInReceiveBuf(out nWaiting);
			if(nWaiting < FrameSize)
				return true;
			if(!ReadFrame())
				return false;
			bNew = true;
			return true;
		}

		/// <summary>
		/// The newest sample: every whole sample waiting is read and the last is kept. With none
		/// waiting the last one read stays the newest; before the first, it is awaited within the
		/// port's timeouts.
		/// </summary>
		internal bool ReadLatest(out int[] anRaw)
		{
			uint nWaiting;
			anRaw = m_anLatest;
			m_ies.RAW_HowManyCharsInReceiveBuf(out nWaiting);
			int nFrames = (int)nWaiting / FrameSize;
			if(nFrames == 0)
			{
				if(m_bHaveSample)
					return true;
				nFrames = 1;
			}
			for(int i = 0; i < nFrames; i++)
				if(!ReadFrame())
					return false;
			return true;
		}

		private bool ReadFrame()
		{
			int nSize = FrameSize;
			if(!m_ies.Serial(m_ies.SerialHandle, m_buf, 0, nSize))
				return false;
			byte cs = 0;
			for(int i = 0; i < nSize - 1; i++)
				cs += m_buf[i];
			if(m_buf[0] != 'D' || cs != m_buf[nSize - 1])
				return false;
			int n = 1;
			for(int i = 0; i < 8; i++)
			{
				if((m_nMask & (1 << i)) != 0)
				{
					m_anLatest[i] = m_buf[n] * 256 + m_buf[n + 1];
					n += 2;
				}
			}
			m_bHaveSample = true;
			return true;
		}

		internal static void MakeCommand(byte[] buf, char c0, char c1, byte a2, byte a3, byte a4)
		{
			buf[0] = (byte)c0;
			buf[1] = (byte)c1;
			buf[2] = a2;
			buf[3] = a3;
			buf[4] = a4;
			buf[5] = 0;
			buf[6] = 0;
			buf[7] = 0;
			for(int i = 0; i < 7; i++)
				buf[7] += buf[i];
		}
	}
}
