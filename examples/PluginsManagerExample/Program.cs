// An example of the connection manager's part: it loads the plugins of the machine's
// devices through PluginsManager, prints what the manager tells it, and listens for
// device and power events for a while.
//   PluginsManagerExample.exe [plugins folder] [seconds to listen]
using System;
using System.IO;
using System.Threading;
using CyreZo;
using CyreZo.Interfaces;

namespace CyreZo.Example
{
	/// <summary>
	/// Subscribes to every manager event before the first load, then reloads and reprints the
	/// plugins each time a device is added, until the listening time runs out.
	/// </summary>
	class Program
	{
		private static PluginsManager manager = PluginsManager.Instance;
		/// <summary>
		/// Auto-reset, so each wait consumes one signal; several additions signalled before a wait
		/// lead to a single reload.
		/// </summary>
		private static AutoResetEvent deviceAdded = new AutoResetEvent(false);

		static void Main(string[] args)
		{
			// An empty first argument falls back to the plugins folder beside the executable, as a
			// missing one does. For example, `"" 30` uses that default folder and listens for 30
			// seconds.
			string plugins = args.Length > 0 && args[0].Length > 0 ? Path.GetFullPath(args[0])
				: Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");
			// Int32.Parse throws on a non-numeric value, and zero or a negative count skips the
			// listening loop entirely.
			int seconds = args.Length > 1 ? Int32.Parse(args[1]) : 60;

			manager.PathOfPlugins = plugins;
			// A default map is created only when PluginsMap.xml is absent from the chosen folder,
			// so an existing map is kept.
			if(!File.Exists(Path.Combine(plugins, "PluginsMap.xml")))
				manager.CreateDefaultPluginsMap();

			// These handlers are attached before LoadPlugins, so the events raised during the
			// first load are printed too.
			manager.LoadPluginsStarted += delegate(int code, string message) { print("LoadPluginsStarted", code, message); };
			manager.LoadPluginsCompleted += delegate(int code, string message) { print("LoadPluginsCompleted", code, message); };
			manager.AddDeviceStarted += delegate(int code, string message) { print("AddDeviceStarted", code, message); };
			manager.AddDeviceCompleted += delegate(int code, string message)
			{
				print("AddDeviceCompleted", code, message);
				deviceAdded.Set();
			};
			manager.RemoveDeviceStarted += delegate(int code, string message) { print("RemoveDeviceStarted", code, message); };
			manager.RemoveDeviceCompleted += delegate(int code, string message) { print("RemoveDeviceCompleted", code, message); };
			// The handler leaves the cancel flag untouched, so it never cancels a power change.
			manager.PowerStateChanged += delegate(int code, string message, ref bool cancel) { print("PowerStateChanged", code, message); };
			manager.PluginsRemoved += delegate(string message) { print("PluginsRemoved", 0, message); };
			manager.DeviceUnSupported += delegate(string message) { print("DeviceUnSupported", 0, message); };
			manager.DeviceUnSupportedRemoved += delegate(string message) { print("DeviceUnSupportedRemoved", 0, message); };
			manager.DeviceNotInstalled += delegate(string message) { print("DeviceNotInstalled", 0, message); };
			manager.StopSMSThread += delegate(bool stop) { print("StopSMSThread", 0, stop.ToString()); };

			manager.LoadPlugins();
			Console.WriteLine("MachineId: " + manager.MachineId);
			printPlugins();

			// The deadline is fixed once, and each wait gets only the time that remains. It is
			// clamped at zero because the clock can pass the deadline after the loop test, and
			// WaitOne throws on a negative timeout other than -1 ms.
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while(DateTime.Now < end)
				if(deviceAdded.WaitOne(end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero, false))
				{
					// Reloading after an added device lets printPlugins list the plugins for it.
					manager.LoadPlugins();
					printPlugins();
				}

			manager.UnloadPlugins();
			// DeviceMoniter's thread would keep the process alive.
			Environment.Exit(0);
		}

		private static void print(string name, int code, string message)
		{
			// For example: "14:05:09 AddDeviceCompleted 0 " followed by the message.
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + name + " " + code + " " + message);
		}

		/// <summary>
		/// Prints the plugins loaded for each network type.
		/// </summary>
		private static void printPlugins()
		{
			PluginRefType reference;
			// Contains is checked before indexing, so network types with no entry are skipped.
			foreach(NetworkType type in Enum.GetValues(typeof(NetworkType)))
				for(int i = 0; manager.NetworkPlugins.Contains(type) && i < manager.NetworkPlugins[type].Count; i++)
				{
					reference = manager.NetworkPlugins[type][i];
					// Prints only the file name, for example "  GPRS: card.dll for Modem, priority
					// 1, active".
					Console.WriteLine("  " + type + ": " + Path.GetFileName(reference.Path) + " for "
						+ reference.RefToPlugin.SelectedDevice.Name + ", priority " + reference.Priority
						+ (reference.Active ? ", active" : ""));
				}
		}
	}
}
