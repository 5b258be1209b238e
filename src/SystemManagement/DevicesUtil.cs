using System;
using System.Collections;
using System.Management;

namespace CyreZo
{
	/// <summary>
	/// Finds the machine's devices through WMI.
	/// </summary>
	internal class DevicesUtil
	{
		/// <summary>
		/// Adds a NetworkAdapter for each Win32_NetworkAdapter not in the list yet.
		/// </summary>
		public static void DetectNetworkAdapters(ArrayList devices)
		{
			foreach(ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter").Get())
				add(devices, new NetworkAdapter(), mo, NetworkType.NetworkAdapter);
		}

		/// <summary>
		/// Adds a PCCardModem for each Win32_POTSModem not in the list yet: a PCMCIA
		/// modem is a cellular card, any other a dial-up modem.
		/// </summary>
		public static void DetectModems(ArrayList devices)
		{
			foreach(ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_POTSModem").Get())
				add(devices, new PCCardModem(), mo,
					(string)mo["DeviceType"] == "PCMCIA Modem" ? NetworkType.GPRS : NetworkType.Dialup);
		}

		/// <summary>
		/// Returns the MAC address of the first network adapter that has one.
		/// </summary>
		public static string GetMachineId()
		{
			foreach(ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter").Get())
				if(mo["MACAddress"] != null && mo["MACAddress"].ToString().Length > 0)
					return mo["MACAddress"].ToString();
			return "";
		}

		/// <summary>
		/// Adds the device that supports the network, unless one of its name is listed.
		/// </summary>
		private static void add(ArrayList devices, HardwareDevice device, ManagementObject mo,
			NetworkType network)
		{
			device.Name = (string)mo["Name"];
			device.DescriptiveName = (string)mo["Description"];
			if(device.Name == null)
				return;
			if(device.DescriptiveName == null)
				device.DescriptiveName = device.Name;
			foreach(HardwareDevice dev in devices)
				if(dev.Name == device.Name)
					return;
			device.SupportedNetworks.setSupport(network, true);
			devices.Add(device);
		}
	}
}
