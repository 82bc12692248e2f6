using System;

namespace VisionBluetooth
{
	/// <summary>
	/// The value a central wrote to the module: one MIRORIA fragment.
	/// </summary>
	public class MIRORIAPacketEventArgs : EventArgs
	{
		private byte[] _Data;

		public byte[] Data
		{
			get { return _Data; }
		}

		public MIRORIAPacketEventArgs(byte[] Data)
		{
			_Data = Data;
		}
	}
}
