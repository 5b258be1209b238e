using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyreZo.Tests
{
	/// <summary>
	/// The machine as the stand-ins show it to the library: the WMI data, the device-events
	/// file, supportDriver.xml beside the test host, and a plugins folder with its map.
	/// </summary>
	static class Machine
	{
		public const string LanAdapter = "<Win32_NetworkAdapter Name=\"Realtek RTL8139 Family PCI Fast Ethernet NIC\" Description=\"Realtek RTL8139 Family PCI Fast Ethernet NIC\" MACAddress=\"00:0C:29:3E:5A:71\"/>";
		public const string WirelessAdapter = "<Win32_NetworkAdapter Name=\"Intel(R) PRO/Wireless 2200BG Network Connection\" Description=\"Intel(R) PRO/Wireless 2200BG Network Connection\"/>";
		public const string DialupModem = "<Win32_POTSModem Name=\"Standard 56000 bps Modem\" Description=\"Standard 56000 bps Modem\" DeviceType=\"Internal Modem\"/>";
		public const string Sierra580 = "<Win32_POTSModem Name=\"Sierra Wireless AirCard 580 Modem\" Description=\"Sierra Wireless AirCard 580 Modem\" DeviceType=\"PCMCIA Modem\"/>";
		public const string SierraCard = "<Win32_POTSModem Name=\"Sierra Wireless AirCard 3G Modem\" Description=\"Sierra Wireless AirCard 3G Modem\" DeviceType=\"PCMCIA Modem\"/>";
		public const string UnlistedCard = "<Win32_POTSModem Name=\"Acme HSPA Modem\" Description=\"Acme HSPA Modem\" DeviceType=\"PCMCIA Modem\"/>";

		public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine");
		public static readonly string WmiData = Path.Combine(Folder, "wmi.xml");
		public static readonly string DeviceEvents = Path.Combine(Folder, "device-events.txt");
		public static readonly string Log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyreZo.log");
		private static Recorder events;

		static Machine()
		{
			// Leftovers of an earlier run are removed. The WMI data starts with an empty root so
			// the first read finds a document element.
			if(Directory.Exists(Folder))
				Directory.Delete(Folder, true);
			Directory.CreateDirectory(Folder);
			File.WriteAllText(WmiData, "<WMI/>");
			File.WriteAllText(DeviceEvents, "");
			Environment.SetEnvironmentVariable("CYREZO_WMI_DATA", WmiData);
			Environment.SetEnvironmentVariable("CYREZO_DEVICE_EVENTS", DeviceEvents);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "supportDriver.xml"),
				Path.Combine(Application.StartupPath, "supportDriver.xml"), true);
		}

		/// <summary>
		/// The manager's events since the last Start.
		/// </summary>
		public static Recorder Events
		{
			get{return events;}
		}

		/// <summary>
		/// Puts the devices on the machine and gives the manager a fresh start: no plugins
		/// loaded, no devices known, no events recorded, the default map in a plugins folder
		/// that lacks the files named.
		/// </summary>
		public static PluginsManager Start(string devices, params string[] missingPlugins)
		{
			SetDevices(devices);
			// The file is emptied so a report left by the previous test is not read in this one.
			File.WriteAllText(DeviceEvents, "");
			PluginsManager manager = PluginsManager.Instance;
			// Unloading also unhooks the manager's events, so they are hooked again at once.
			manager.UnloadPlugins();
			manager.hookToPublicEvents();
			DeviceManager.Instance.Devices.Clear();
			// One recorder serves the whole run: its handlers sit on the shared manager, and a
			// second recorder would add a second set.
			if(events == null)
				events = new Recorder(manager);
			events.Clear();
			// Each Start gets a new folder, so a file left out for one test is present again for
			// the next, and no file already in use is overwritten.
			string plugins = Path.Combine(Folder, "plugins-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(plugins);
			foreach(string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins")))
				if(Array.IndexOf(missingPlugins, Path.GetFileName(file)) < 0)
					File.Copy(file, Path.Combine(plugins, Path.GetFileName(file)));
			manager.PathOfPlugins = plugins;
			// The map is cleared before, so the default is built from nothing, and after, so none
			// of its entries stay in memory.
			manager.Mapper.UnloadPluginsMap();
			manager.CreateDefaultPluginsMap();
			manager.Mapper.UnloadPluginsMap();
			return manager;
		}

		public static void SetDevices(string devices)
		{
			// The whole file is replaced. The watcher raises only instances past the count it saw,
			// so swapping one device for another, 2 instances to 2, raises nothing.
			File.WriteAllText(WmiData, "<WMI>" + devices + "</WMI>");
		}

		/// <summary>
		/// Has the device notification DLL report a device: 1 inserted, 0 removed, 2 not installed.
		/// </summary>
		public static void Report(int inserted, string deviceName)
		{
			// Each report is one line: the number, a space, then the name.
			File.AppendAllText(DeviceEvents, inserted + " " + deviceName + "\n");
		}
	}

	/// <summary>
	/// Records PluginsManager's events, which it raises on other threads.
	/// </summary>
	class Recorder
	{
		private ArrayList lines = new ArrayList();

		public Recorder(PluginsManager manager)
		{
			manager.LoadPluginsStarted += delegate(int code, string message) { add("LoadPluginsStarted " + message); };
			manager.LoadPluginsCompleted += delegate(int code, string message) { add("LoadPluginsCompleted " + message); };
			manager.AddDeviceStarted += delegate(int code, string message) { add("AddDeviceStarted " + message); };
			manager.AddDeviceCompleted += delegate(int code, string message) { add("AddDeviceCompleted " + message); };
			manager.RemoveDeviceStarted += delegate(int code, string message) { add("RemoveDeviceStarted " + message); };
			manager.RemoveDeviceCompleted += delegate(int code, string message) { add("RemoveDeviceCompleted " + message); };
			manager.PowerStateChanged += delegate(int code, string message, ref bool cancel) { add("PowerStateChanged " + code); };
			manager.PluginsRemoved += delegate(string message) { add("PluginsRemoved " + message); };
			manager.DeviceUnSupported += delegate(string message) { add("DeviceUnSupported " + message); };
			manager.DeviceUnSupportedRemoved += delegate(string message) { add("DeviceUnSupportedRemoved " + message); };
			manager.DeviceNotInstalled += delegate(string message) { add("DeviceNotInstalled " + message); };
			manager.StopSMSThread += delegate(bool stop) { add("StopSMSThread " + stop); };
		}

		public void Clear()
		{
			lock(lines)
				lines.Clear();
		}

		private void add(string line)
		{
			lock(lines)
			{
				lines.Add(line);
				// This wakes any WaitFor blocked in Monitor.Wait on the same list.
				Monitor.PulseAll(lines);
			}
		}

		/// <summary>
		/// Waits until a line that starts with the text has come, at most the seconds given.
		/// </summary>
		public bool WaitFor(string start, int seconds)
		{
			DateTime deadline = DateTime.Now.AddSeconds(seconds);
			lock(lines)
			{
				// The check loops because a wake may bring an unrelated line, and each wait
				// shrinks to the time left.
				while(Count(start) == 0)
				{
					TimeSpan left = deadline - DateTime.Now;
					if(left <= TimeSpan.Zero)
						return false;
					Monitor.Wait(lines, left);
				}
				return true;
			}
		}

		public int Count(string start)
		{
			lock(lines)
			{
				int count = 0;
				foreach(string line in lines)
					if(line.StartsWith(start))
						count++;
				return count;
			}
		}
	}
}
