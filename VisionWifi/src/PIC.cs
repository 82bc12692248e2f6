using System;
using CalroVan;

namespace VisionWifi
{
	/// <summary>
	/// The handheld's PIC (the logger behind the data logger interface), as in VisionBluetooth: the
	/// interface is created once here, and FastLogThread closes it before it streams through
	/// visionpic.dll.
	/// </summary>
	public class PIC
	{
		private CalroVan.InterfaceHandler _Handler;
		private CalroVan.InterfaceBase _Interface;
		private VisionWifi _Parent;

		public CalroVan.InterfaceBase Interface
		{
			get { return (_Interface); }
		}

		public PIC(VisionWifi Parent)
		{
			_Parent = Parent;
			CalroVan.InterfaceHandler.InterfaceTypes[] Args = new InterfaceHandler.InterfaceTypes[0];
			_Handler = new CalroVan.InterfaceHandler("", "", Args);
			_Interface = _Handler.NewInterface();
		}

		public void ClosePort()
		{
			_Interface.Close();
		}
	}
}
