namespace VisionBluetooth
{
	/// <summary>
	/// ACLineStatus of SYSTEM_POWER_STATUS_EX2.
	/// </summary>
	public enum ACLineState : byte
	{
		Offline = 0,
		Online = 1,
		BackupPower = 2,
		Unknown = 255
	}
}
