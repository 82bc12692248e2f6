using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace VisionBluetooth
{
	/// <summary>
	/// A fast log set up by the central (BD and its setup block): the PIC streams the samples through
	/// visionpic.dll while the PIC port is closed; the central then reads the header (BA) and the samples
	/// of each channel (CA..CH).
	/// </summary>
	class FastLog
	{
		private const int SETUP_BLOCK_LENGTH = 23;
		private const int LOG_HEADER_LENGTH = 26;
		private const int BLOCK_SIZE = 512;			// bytes per VisionStreamRead, 256 samples.

		[DllImport("visionpic.dll")]
		private unsafe static extern bool VisionStreamStart(byte* pCommand, int dwCmdLen, int dwBlockSize);

		[DllImport("visionpic.dll")]
		private static extern bool VisionStreamStop();

		[DllImport("visionpic.dll")]
		private unsafe static extern bool VisionStreamRead(ushort* pBuffer);

		[DllImport("launchpad.dll")]
		private static extern bool visionPicReset();

		public delegate void FastLogFinishedHandler(object sender, EventArgs e);
		public event FastLogFinishedHandler FastLogFinished;

		private byte[] _SetupBlock;
		private List<int> _Channels = new List<int>();
		private int _SamplesPerChannel;
		private List<ushort> _Samples = new List<ushort>();	// one sample of each logged channel in turn.
		private Thread _LogThread;
		private volatile bool _Cancelled;
		private bool _SendSackOnFinish;

		public bool LogWasCancelled
		{
			get { return _Cancelled; }
		}

		public bool SendSackOnFinish
		{
			get { return _SendSackOnFinish; }
		}

		/// <summary>
		/// Reads the setup block: 0-5 start date and time (BCD), 15-16 interval (unit nibble and 12 bits),
		/// 19 channel mask, 20-21 samples per channel, 22 checksum of bytes 0-21.
		/// </summary>
		public bool ParseHeader(byte[] Payload)
		{
			if (Payload.Length < SETUP_BLOCK_LENGTH)
				return false;

			byte Sum = 0;
			for (int ctr = 0; ctr < SETUP_BLOCK_LENGTH - 1; ctr++)
				Sum += Payload[ctr];
			if (Sum != Payload[SETUP_BLOCK_LENGTH - 1])
				return false;

			_SetupBlock = new byte[SETUP_BLOCK_LENGTH];
			Array.Copy(Payload, _SetupBlock, SETUP_BLOCK_LENGTH);

			_Channels.Clear();
			for (int Channel = 0; Channel < 8; Channel++)
			{
				if ((_SetupBlock[19] & (1 << Channel)) != 0)
					_Channels.Add(Channel);
			}
			_SamplesPerChannel = _SetupBlock[20] * 256 + _SetupBlock[21];

			return _Channels.Count > 0 && _SamplesPerChannel > 0;
		}

		public void Start(PIC Pic)
		{
			_Cancelled = false;
			_SendSackOnFinish = false;
			lock (_Samples)
				_Samples.Clear();

			_LogThread = new Thread(new ThreadStart(LogThreadProc));
			_LogThread.Start();
		}

		public void Cancel()
		{
			_Cancelled = true;
			if (_LogThread != null && _LogThread != Thread.CurrentThread)
				_LogThread.Join();
		}

		private unsafe void LogThreadProc()
		{
			if (_SetupBlock != null && _Channels.Count > 0)
			{
				// Stream command: AW, channel mask, interval as set up, checksum.
				byte[] Command = new byte[8];
				Command[0] = (byte)'A';
				Command[1] = (byte)'W';
				Command[2] = _SetupBlock[19];
				Command[3] = _SetupBlock[15];
				Command[4] = _SetupBlock[16];
				for (int ctr = 0; ctr < 7; ctr++)
					Command[7] += Command[ctr];

				bool Started;
				fixed (byte* Pointer = Command)
					Started = VisionStreamStart(Pointer, Command.Length, BLOCK_SIZE);

				int Wanted = _SamplesPerChannel * _Channels.Count;
				ushort[] Block = new ushort[BLOCK_SIZE / 2];
				while (Started && !_Cancelled && _Samples.Count < Wanted)
				{
					bool Read;
					fixed (ushort* Pointer = Block)
						Read = VisionStreamRead(Pointer);
					if (!Read)
						break;

					lock (_Samples)
					{
						for (int ctr = 0; ctr < Block.Length && _Samples.Count < Wanted; ctr++)
							_Samples.Add(Block[ctr]);
					}
				}

				VisionStreamStop();
				visionPicReset();
				_SendSackOnFinish = Started && _Samples.Count == Wanted;
			}

			if (FastLogFinished != null)
				FastLogFinished(this, EventArgs.Empty);
		}

		/// <summary>
		/// The BA reply: 'S', 1-6 start date and time (BCD), 13 type (continuous), 16-17 interval,
		/// 20 channel mask, 23-24 samples per channel logged, 25 checksum of bytes 0-24.
		/// </summary>
		public byte[] GetLogHeader()
		{
			byte[] Header = new byte[LOG_HEADER_LENGTH];
			Header[0] = (byte)'S';
			if (_SetupBlock != null)
			{
				Array.Copy(_SetupBlock, 0, Header, 1, 6);
				Header[16] = _SetupBlock[15];
				Header[17] = _SetupBlock[16];
				Header[20] = _SetupBlock[19];
			}
			int Logged = SamplesLogged();
			Header[23] = (byte)(Logged / 256);
			Header[24] = (byte)(Logged % 256);
			for (int ctr = 0; ctr < LOG_HEADER_LENGTH - 1; ctr++)
				Header[LOG_HEADER_LENGTH - 1] += Header[ctr];
			return Header;
		}

		/// <summary>
		/// Samples First..Last of a channel (0 = A), as far as they were logged; none if the channel was
		/// not logged.
		/// </summary>
		public ushort[] GetSamplesForChannel(int Channel, int First, int Last)
		{
			int Index = _Channels.IndexOf(Channel);
			if (Index < 0)
				return new ushort[0];

			lock (_Samples)
			{
				int End = Math.Min(Last, SamplesLogged() - 1);
				ushort[] Result = new ushort[Math.Max(0, End - First + 1)];
				for (int Sample = First; Sample <= End; Sample++)
					Result[Sample - First] = _Samples[Sample * _Channels.Count + Index];
				return Result;
			}
		}

		private int SamplesLogged()
		{
			if (_Channels.Count == 0)
				return 0;
			lock (_Samples)
				return _Samples.Count / _Channels.Count;
		}
	}
}
