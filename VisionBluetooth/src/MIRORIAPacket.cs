using System;
using System.Collections.Generic;

namespace VisionBluetooth
{
	/// <summary>
	/// A command or reply between a central and the logger. It travels in fragments of at most
	/// MAX_FRAGMENT_SIZE bytes: the values the central writes to the module's attribute, and the
	/// notifications the logger sends back. Each fragment is
	/// [PacketID][fragment number, 2 bytes][fragment count, 2 bytes][up to 15 bytes of the payload],
	/// numbers big-endian as in the logger protocol, fragments numbered from 0.
	/// </summary>
	public class MIRORIAPacket
	{
		public const int MAX_FRAGMENT_SIZE = 20;

		private byte _PacketID;
		private byte[] _Payload;
		private MIRORIAFragment[] _Fragments;
		private int _FragmentsReceived;

		public byte PacketID
		{
			get { return _PacketID; }
		}

		public byte[] Payload
		{
			get { return _Payload; }
		}

		public bool FullPacket
		{
			get { return _Fragments != null && _FragmentsReceived == _Fragments.Length; }
		}

		public IEnumerable<MIRORIAFragment> Fragments
		{
			get { return _Fragments; }
		}

		/// <summary>
		/// Splits Data into the fragments of a packet with the given id. Empty data is one fragment with
		/// no payload.
		/// </summary>
		public void FormatForTransfer(byte[] Data, byte PacketID)
		{
			int Size = MAX_FRAGMENT_SIZE - MIRORIAFragment.HEADER_SIZE;
			int Count = Math.Max(1, (Data.Length + Size - 1) / Size);

			_PacketID = PacketID;
			_Payload = Data;
			_Fragments = new MIRORIAFragment[Count];
			for (int Number = 0; Number < Count; Number++)
			{
				int Offset = Number * Size;
				_Fragments[Number] = new MIRORIAFragment(PacketID, Number, Count, Data, Offset, Math.Min(Size, Data.Length - Offset));
			}
			_FragmentsReceived = Count;
		}

		/// <summary>
		/// Takes a received fragment into the packet; false if it does not belong to it (another id or
		/// fragment count, or a number out of range). The payload is put together when the last one
		/// arrives.
		/// </summary>
		public bool AddFragment(MIRORIAFragment Fragment)
		{
			if (Fragment.Count == 0 || Fragment.Number >= Fragment.Count)
				return false;

			if (_Fragments == null)
			{
				_PacketID = Fragment.PacketID;
				_Fragments = new MIRORIAFragment[Fragment.Count];
			}
			else if (Fragment.PacketID != _PacketID || Fragment.Count != _Fragments.Length)
				return false;

			if (_Fragments[Fragment.Number] == null)
				_FragmentsReceived++;
			_Fragments[Fragment.Number] = Fragment;

			if (FullPacket)
			{
				int Length = 0;
				foreach (MIRORIAFragment Part in _Fragments)
					Length += Part.Data.Length;

				_Payload = new byte[Length];
				int Offset = 0;
				foreach (MIRORIAFragment Part in _Fragments)
				{
					Array.Copy(Part.Data, 0, _Payload, Offset, Part.Data.Length);
					Offset += Part.Data.Length;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// One fragment of a MIRORIAPacket, as written to or notified from the module's attribute.
	/// </summary>
	public class MIRORIAFragment
	{
		public const int HEADER_SIZE = 5;

		private byte _PacketID;
		private int _Number;
		private int _Count;
		private byte[] _Data = new byte[0];
		private byte[] _RawBytes;

		public byte PacketID
		{
			get { return _PacketID; }
		}

		public int Number
		{
			get { return _Number; }
		}

		public int Count
		{
			get { return _Count; }
		}

		public byte[] Data
		{
			get { return _Data; }
		}

		public byte[] RawBytes
		{
			get { return _RawBytes; }
		}

		public MIRORIAFragment()
		{
		}

		public MIRORIAFragment(byte PacketID, int Number, int Count, byte[] Source, int Offset, int Length)
		{
			_RawBytes = new byte[HEADER_SIZE + Length];
			_RawBytes[0] = PacketID;
			_RawBytes[1] = (byte)(Number / 256);
			_RawBytes[2] = (byte)(Number % 256);
			_RawBytes[3] = (byte)(Count / 256);
			_RawBytes[4] = (byte)(Count % 256);
			Array.Copy(Source, Offset, _RawBytes, HEADER_SIZE, Length);
			ParseFragment(_RawBytes);
		}

		/// <summary>
		/// Reads a fragment as received; false if it is too short to hold the header.
		/// </summary>
		public bool ParseFragment(byte[] RawBytes)
		{
			if (RawBytes.Length < HEADER_SIZE)
				return false;

			_RawBytes = RawBytes;
			_PacketID = RawBytes[0];
			_Number = RawBytes[1] * 256 + RawBytes[2];
			_Count = RawBytes[3] * 256 + RawBytes[4];
			_Data = new byte[RawBytes.Length - HEADER_SIZE];
			Array.Copy(RawBytes, HEADER_SIZE, _Data, 0, _Data.Length);
			return true;
		}
	}
}
