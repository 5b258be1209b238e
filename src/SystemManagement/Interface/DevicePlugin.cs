using System;

namespace CyreZo.Interfaces
{
	/// <summary>
	/// The contract of a vendor plugin assembly: its plugin works the device selected for it.
	/// Plugin assemblies derive from it with a public parameterless constructor.
	/// </summary>
	public abstract class DevicePlugin
	{
		private string pluginID = Guid.NewGuid().ToString();
		private HardwareDevice selectedDevice;

		/// <summary>
		/// Identifies this plugin instance.
		/// </summary>
		public string PluginID
		{
			get{return pluginID;}
		}

		/// <summary>
		/// The device the plugin works.
		/// </summary>
		public HardwareDevice SelectedDevice
		{
			get{return selectedDevice;}
			set{selectedDevice = value;}
		}

		public abstract void OpenDevice();

		public abstract bool CloseDevice();
	}
}
