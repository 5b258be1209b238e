/*
 * Drives the plugins manager end to end by rewriting the WMI data file and appending lines to the
 * device-events file, then waits on the recorded manager events or the log. Each test begins with
 * Machine.Start, which resets the shared singletons, so the tests rely on running one at a time.
 * The plugIn helper wraps the usual setup, and waitForTheMonitor waits for the monitor to go idle.
 */
using System;
using System.IO;
using System.Threading;
using CyreZo.CommonInterfaces;
using VendorPlugin;
using Xunit;

namespace CyreZo.Tests
{
	/// <summary>
	/// Device and power notifications, driven through the stand-ins' files as a user would.
	/// The monitor polls every 3 s after a first wait of 5 s, and holds 11 s after a device,
	/// perhaps the last test's: the first event of a test may take that long and 7 s more.
	/// </summary>
	public class DeviceEventsTests
	{
		/// <summary>
		/// Appending this element to the WMI data adds a new instance of that class for a polling
		/// watcher to find.
		/// </summary>
		private const string ConfigurationChange = "<Win32_SystemConfigurationChangeEvent/>";

		/// <summary>
		/// Waits until the monitor has done with its last device.
		/// </summary>
		private static void waitForTheMonitor()
		{
			// This polls once a second for up to 30 s, well past the 11 s hold, and fails if the
			// monitor is still busy.
			for(int i = 0; i < 30 && SystemMonitor.Instance.IsCallMade; i++)
				Thread.Sleep(1000);
			Assert.False(SystemMonitor.Instance.IsCallMade);
		}

		/// <summary>
		/// Plugs the device in beside a LAN adapter whose plugins are loaded.
		/// </summary>
		private static PluginsManager plugIn(string device, string name)
		{
			// Only the LAN adapter is present when the plugins load, so the device under test
			// arrives later as a change.
			PluginsManager manager = Machine.Start(Machine.LanAdapter);
			manager.LoadPlugins();
			manager.StartDeviceMonitorThread();
			// The device is written into the WMI data before its insertion (code 1) is reported,
			// so the report never names a device the data lacks.
			Machine.SetDevices(Machine.LanAdapter + device);
			Machine.Report(1, name);
			return manager;
		}

		[Fact]
		public void PluggingInAListedCardAddsItAndLoadPluginsLoadsItsPlugins()
		{
			PluginsManager manager = PluginsManager.Instance;
			ActivityOccurredDelegate other = delegate(int code, string message) {};
			try
			{
				// The lock is released before waiting for AddDeviceCompleted.
				lock(DeviceManager.Instance)// holds the add in DeviceManager.ProcessDeviceAdd
				{
					plugIn(Machine.SierraCard, "Sierra Wireless AirCard 3G Modem");
					// This handler is attached while the add is held and detached in finally, so
					// later tests see only the recorder's handler.
					manager.AddDeviceCompleted += other;
					// The 40 s covers the monitor's 5 s first wait, an 11 s hold and 7 s more (23
					// s), with margin.
					Assert.True(Machine.Events.WaitFor("AddDeviceStarted Sierra Wireless AirCard 3G Modem", 40));
					Assert.Equal(PluginsManagerActState.DeviceInstallStarted, manager.State);
				}
				Assert.True(Machine.Events.WaitFor("AddDeviceCompleted", 10));
			}
			finally
			{
				manager.AddDeviceCompleted -= other;
			}
			Assert.Equal(PluginsManagerActState.Inactive, manager.State);
			// After the add completes, a second LoadPlugins makes the card's plugin the active
			// GPRS plugin, with the card as its selected device.
			manager.LoadPlugins();
			Assert.Equal("Sierra Wireless AirCard 3G Modem", manager.NetworkPlugins.GetActivePlugin(NetworkType.GPRS).SelectedDevice.Name);
		}

		[Fact]
		public void UnpluggingAListedDeviceClosesAndRemovesThePluginsItOwns()
		{
			PluginsManager manager = Machine.Start(Machine.WirelessAdapter + Machine.SierraCard);
			manager.LoadPlugins();
			// The wireless adapter is the only network adapter present, so this is its plugin. It
			// is opened so the removal can be seen to close it.
			StandInPlugin plugin = (StandInPlugin)manager.NetworkPlugins.GetActivePlugin(NetworkType.NetworkAdapter);
			plugin.OpenDevice();
			manager.StartDeviceMonitorThread();

			Machine.SetDevices(Machine.SierraCard);
			// The removal report carries only the leading part of the adapter's WMI Name, and the
			// WMI data now lists only the card.
			Machine.Report(0, "Intel(R) PRO/Wireless 2200BG");

			Assert.True(Machine.Events.WaitFor("RemoveDeviceCompleted", 40));
			// RemoveDeviceStarted must already be recorded once the removal completed, so 5 s is
			// only a margin.
			Assert.True(Machine.Events.WaitFor("RemoveDeviceStarted Intel(R) PRO/Wireless 2200BG", 5));
			Assert.False(plugin.IsOpen);
			// PluginsTable.Remove drops a network type once its last reference goes, while the
			// card's GPRS entry stays.
			Assert.False(manager.NetworkPlugins.Contains(NetworkType.NetworkAdapter));
			Assert.True(manager.NetworkPlugins.Contains(NetworkType.GPRS));
			Assert.Equal("Sierra Wireless AirCard 3G Modem", ((HardwareDevice)Assert.Single(DeviceManager.Instance.Devices)).Name);
			Assert.Equal(0, Machine.Events.Count("StopSMSThread"));
		}

		[Fact]
		public void ARemovalAfterThatOfAnUnsupportedDeviceCompletes()
		{
			PluginsManager manager = Machine.Start(Machine.LanAdapter + Machine.DialupModem);
			manager.LoadPlugins();
			// The manager's hooks are attached again before the next device event is raised
			// directly on SystemMonitor.
			manager.UnloadPlugins(NetworkType.LAN, "Realtek RTL8139 Family PCI Fast Ethernet NIC");
			Assert.True(Machine.Events.WaitFor("DeviceUnSupportedRemoved", 10));
			manager.hookToPublicEvents();

			// as the monitor does for a listed card that the device list lacks; holds 11 s
			SystemMonitor.Instance.RaiseDeviceEvent("Sierra Wireless AirCard 3G Modem", 10009);

			Assert.True(Machine.Events.WaitFor("RemoveDeviceCompleted", 10));
		}

		[Fact]
		public void AfterADeviceTheMonitorWaitsForWmiToAnnounceTheNextChange()
		{
			PluginsManager manager = Machine.Start(Machine.Sierra580 + Machine.SierraCard);
			manager.LoadPlugins();
			manager.StartDeviceMonitorThread();
			Machine.SetDevices(Machine.SierraCard);
			Machine.Report(0, "Sierra Wireless AirCard 580 Modem");
			// Removing one of two present cards (code 0) is expected to end with StopSMSThread
			// True.
			Assert.True(Machine.Events.WaitFor("RemoveDeviceCompleted", 40));
			Assert.True(Machine.Events.WaitFor("StopSMSThread True", 10));
			waitForTheMonitor();

			// A not-installed report (code 2) is not acted on within 8 s. Only the
			// configuration-change instance lets DeviceNotInstalled through.
			Machine.Report(2, "Acme HSPA Modem");
			Assert.False(Machine.Events.WaitFor("DeviceNotInstalled", 8));
			Machine.SetDevices(Machine.SierraCard + ConfigurationChange);

			Assert.True(Machine.Events.WaitFor("DeviceNotInstalled Acme HSPA Modem not selected.", 10));
		}

		[Fact]
		public void PluggingInAnUnsupportedCardWarnsAndTheMonitorGoesOn()
		{
			plugIn(Machine.UnlistedCard, "Acme HSPA Modem");

			// The unlisted card draws a warning instead of an add. The later code-2 report shows
			// the monitor kept running.
			Assert.True(Machine.Events.WaitFor("DeviceUnSupported Acme HSPA Modem Not Supported. Please Unplug", 40));
			Machine.Report(2, "Acme EVDO Modem");
			Assert.True(Machine.Events.WaitFor("DeviceNotInstalled Acme EVDO Modem not selected.", 10));
			Assert.Equal(0, Machine.Events.Count("AddDeviceStarted"));
		}

		[Fact]
		public void AStoppedMonitorStartsAgain()
		{
			PluginsManager manager = Machine.Start("");
			manager.StartDeviceMonitorThread();
			// The log length before the report, so the searches below see only text written during
			// this test.
			int logged = File.ReadAllText(Machine.Log).Length;
			Machine.Report(1, "Acme HSPA Modem");
			// This polls every 100 ms, up to 40 s, for the monitor to log the report.
			for(int i = 0; i < 400 && File.ReadAllText(Machine.Log).IndexOf("Changed Device Name!! Acme HSPA Modem", logged) < 0; i++)
				Thread.Sleep(100);
			Thread.Sleep(6000);// stopped while it waits 7 s to warn of the unsupported card
			DeviceMoniter.Instance.StopThread();
			Assert.Contains("Thread terminated normally", File.ReadAllText(Machine.Log).Substring(logged));

			// After a stop, a restarted monitor must still handle a new report within 20 s.
			manager.StartDeviceMonitorThread();
			Machine.Report(2, "Acme EVDO Modem");

			Assert.True(Machine.Events.WaitFor("DeviceNotInstalled Acme EVDO Modem not selected.", 20));
		}

		[Fact]
		public void APowerManagementEventReachesTheCallerUntilThePluginsAreUnloaded()
		{
			PluginsManager manager = Machine.Start("");
			// ManagementEventWatcher.Start throws with this message when it has no query, and the
			// manager is expected to log it.
			Assert.Contains("Invalid query", File.ReadAllText(Machine.Log));// the adapter watchers have none
			string suspend = "<Win32_PowerManagementEvent EventType=\"4\"/>";

			// Each rewrite holds one more suspend element than before, because a watcher raises
			// events only for instances beyond the count it last saw: 1, then 2, then 3.
			Machine.SetDevices(suspend);
			Assert.True(Machine.Events.WaitFor("PowerStateChanged 4", 5));

			Machine.Events.Clear();
			manager.UnloadPlugins();
			Machine.SetDevices(suspend + suspend);
			// After UnloadPlugins, the second instance brings no PowerStateChanged to the recorder
			// within 4 s. hookToPublicEvents restores delivery for the third.
			Assert.False(Machine.Events.WaitFor("PowerStateChanged", 4));

			manager.hookToPublicEvents();
			Machine.SetDevices(suspend + suspend + suspend);
			Assert.True(Machine.Events.WaitFor("PowerStateChanged 4", 5));
		}
	}
}
