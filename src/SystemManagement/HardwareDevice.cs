/*
 * Models attached devices and the networks each one supports. Each HardwareDevice owns a name, a
 * display name and its own NetworkSupport table. The table keeps one flag per NetworkType and
 * reports false for any type never set. DevicesUtil fills these from WMI and marks one network per
 * device.
 */
using System;
using System.Collections;

namespace CyreZo
{
	public enum NetworkType
	{
		GPRS,
		EDGE,
		UMTS,
		Ev_Do,
		EVDO_alwaysOn,
		WLAN,
		LAN,
		NetworkAdapter,
		Bluetooth,
		NDIS,
		Dialup
	}

	/// <summary>
	/// Records which networks a device supports.
	/// </summary>
	public class NetworkSupport
	{
		private Hashtable support = new Hashtable();

		public void setSupport(NetworkType network, bool isSupported)
		{
			// Setting a type again overwrites its flag, and false can be stored explicitly.
			support[network] = isSupported;
		}

		public bool IsSupported(NetworkType network)
		{
			// A type never set is reported as unsupported, and its missing value is never cast.
			return support.Contains(network) && (bool)support[network];
		}
	}

	/// <summary>
	/// A device attached to the machine.
	/// </summary>
	public abstract class HardwareDevice
	{
		private string name = "";
		private string descriptiveName = "";
		private NetworkSupport supportedNetworks = new NetworkSupport();

		public string Name
		{
			get{return name;}
			set{name = value;}
		}

		public string DescriptiveName
		{
			get{return descriptiveName;}
			set{descriptiveName = value;}
		}

		public NetworkSupport SupportedNetworks
		{
			get{return supportedNetworks;}
		}
	}

	public class NetworkAdapter : HardwareDevice
	{
	}

	public class PCCardModem : HardwareDevice
	{
	}
}
