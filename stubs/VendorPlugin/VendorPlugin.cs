// Stand-in for the vendor plugin assemblies that the default plugins map names
// (CTW002.Dll to CTW013.Dll): they are other products. The build copies this one
// assembly into plugins/ under each of those names.
using System;
using CyreZo;
using CyreZo.Interfaces;

namespace VendorPlugin
{
	/// <summary>
	/// Opens and closes its selected device, and remembers whether it is open.
	/// </summary>
	public class StandInPlugin : DevicePlugin
	{
		private bool isOpen;

		public bool IsOpen
		{
			get{return isOpen;}
		}

		public override void OpenDevice()
		{
			isOpen = true;
			BugsHandler.Instance.Log(LogInfoLevel.NORMAL, "Opened " + SelectedDevice.Name, "VendorPlugin");
		}

		public override bool CloseDevice()
		{
			isOpen = false;
			BugsHandler.Instance.Log(LogInfoLevel.NORMAL, "Closed " + SelectedDevice.Name, "VendorPlugin");
			return true;
		}
	}
}
