/*
 * These tests check how PluginsManager maps network devices to plugins, loads and unloads them,
 * and flags unsupported cards. Each test builds a manager through Machine.Start from a
 * concatenated device string, then drives one manager call. It then checks the plugin table, the
 * event text in Machine.Events, DeviceManager.Instance.Devices or the log file. AppData.xml and
 * supportDriver.xml beside Application.StartupPath are shared with other tests, so they are
 * written, moved or deleted only inside try/finally and put back afterwards.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CyreZo.CommonInterfaces;
using CyreZo.Interfaces;
using VendorPlugin;
using Xunit;

namespace CyreZo.Tests
{
	public class PluginsManagerTests
	{
		/// <summary>
		/// Device names reused as expected values in the owners comparisons and the map counts.
		/// </summary>
		private const string Lan = "Realtek RTL8139 Family PCI Fast Ethernet NIC";
		private const string Sierra = "Sierra Wireless AirCard 3G Modem";

		/// <summary>
		/// The names of the devices whose plugins the table holds for the network type.
		/// </summary>
		private static string owners(PluginsManager manager, NetworkType type)
		{
			PluginsRefCollection references = manager.NetworkPlugins[type];
			string names = "";
			// The null check turns a missing row into an empty string, so a type with no plugins
			// compares equal to "". Two references owned by devices A and B give "A, B".
			for(int i = 0; references != null && i < references.Count; i++)
				names += (names.Length > 0 ? ", " : "") + references[i].RefToPlugin.SelectedDevice.Name;
			return names;
		}

		/// <summary>
		/// With no settings file, an edition without a flag, or flag None, the map has 23 entries.
		/// Only Space with TreoBlazer reaches 25, and the two extra entries are the Bluetooth DUN
		/// modem ones.
		/// </summary>
		[Theory]
		[InlineData(null, 23)]
		[InlineData("<AppData Edition=\"Space\"/>", 23)]
		[InlineData("<AppData Edition=\"Space\" OEMFlag=\"None\"/>", 23)]
		[InlineData("<AppData Edition=\"Space\" OEMFlag=\"TreoBlazer\"/>", 25)]
		public void CreateDefaultPluginsMapWritesTheMapWithTreoEntriesOnlyForSpaceWithTreoBlazer(string appData, int entries)
		{
			PluginsManager manager = Machine.Start("");
			string settings = Path.Combine(Application.StartupPath, "AppData.xml");
			// A null case writes no file, so the manager runs without AppData.xml.
			if(appData != null)
				File.WriteAllText(settings, appData);
			try
			{
				manager.CreateDefaultPluginsMap();
				// Unloading and reading the map back from PathOfPlugins checks what was written to
				// disk rather than the in-memory copy.
				manager.Mapper.UnloadPluginsMap();
				manager.Mapper.LoadPluginsMap(manager.PathOfPlugins);

				Assert.Equal(entries, manager.Mapper.MapEntries.Count);
				// entries - 23 is 0 for the plain cases and 25 - 23 = 2 for TreoBlazer.
				Assert.Equal(entries - 23, manager.Mapper.MapEntries.CountEntriesForDevice("Bluetooth Modem", "Bluetooth DUN Modem"));
				Assert.Equal("CTW008.Dll", manager.Mapper.MapEntries.FindEntryForNetwork(NetworkType.LAN).PluginPath);
				Assert.Equal(3, manager.Mapper.MapEntries.CountEntriesForDevice(Sierra, Sierra));
			}
			finally
			{
				// Deleting a file that was never written does not throw, so this also covers the
				// null case.
				File.Delete(settings);
				manager.Mapper.UnloadPluginsMap();
			}
		}

		[Fact]
		public void LoadPluginsMapsEachDeviceToItsPluginsOnceAndSkipsAnUnsupportedCard()
		{
			// The last device is not on the support list, so loading must skip it and warn.
			PluginsManager manager = Machine.Start(Machine.LanAdapter + Machine.DialupModem + Machine.SierraCard + Machine.UnlistedCard);
			// A do-nothing handler shows that loading works with extra subscribers on both events.
			// It is detached afterwards so it does not leak into later tests.
			ActivityOccurredDelegate other = delegate(int code, string message) {};
			manager.LoadPluginsStarted += other;
			manager.LoadPluginsCompleted += other;
			try
			{
				manager.LoadPlugins();
			}
			finally
			{
				manager.LoadPluginsStarted -= other;
				manager.LoadPluginsCompleted -= other;
			}

			Assert.True(Machine.Events.WaitFor("LoadPluginsCompleted", 10));
			Assert.True(Machine.Events.WaitFor("DeviceUnSupported Acme HSPA Modem Not Supported. Please Unplug", 10));
			Assert.Equal(2, Machine.Events.Count("LoadPluginsStarted"));
			Assert.Equal(Lan, owners(manager, NetworkType.LAN));
			Assert.Equal(Lan, owners(manager, NetworkType.NetworkAdapter));
			Assert.Equal("Standard 56000 bps Modem", owners(manager, NetworkType.Dialup));
			Assert.Equal(Sierra, owners(manager, NetworkType.GPRS));
			Assert.Equal(Sierra, owners(manager, NetworkType.Bluetooth));
			Assert.Equal(Sierra, owners(manager, NetworkType.NDIS));
			// The six rows are LAN, NetworkAdapter, Dialup, GPRS, Bluetooth and NDIS. The unlisted
			// card adds none.
			Assert.Equal(6, manager.NetworkPlugins.Count);
			Assert.Equal(Sierra, manager.NetworkPlugins.GetActivePlugin(NetworkType.GPRS).SelectedDevice.Name);
			// GPRS and Bluetooth share one plugin instance for the Sierra card, while NDIS gets
			// its own.
			Assert.Same(manager.NetworkPlugins.GetActivePlugin(NetworkType.GPRS), manager.NetworkPlugins.GetActivePlugin(NetworkType.Bluetooth));
			Assert.NotSame(manager.NetworkPlugins.GetActivePlugin(NetworkType.GPRS), manager.NetworkPlugins.GetActivePlugin(NetworkType.NDIS));

			// Clearing the events means the next warning must come from the second load.
			Machine.Events.Clear();
			manager.LoadPlugins();

			Assert.True(Machine.Events.WaitFor("DeviceUnSupported Acme HSPA Modem", 10));// warned again, not left for the next test
			Assert.Equal(6, manager.NetworkPlugins.Count);
			Assert.Equal(Sierra, owners(manager, NetworkType.GPRS));
			Assert.Equal(Lan, owners(manager, NetworkType.NetworkAdapter));
			// Reloading keeps four devices rather than adding them again.
			Assert.Equal(4, DeviceManager.Instance.Devices.Count);
		}

		[Fact]
		public void LoadPluginsLogsAnEntryWhosePluginFileIsMissingAndLoadsTheOthers()
		{
			// The name passed is the LAN entry's plugin path from the default map. Only that entry
			// should fail, while NetworkAdapter for the same adapter still loads.
			PluginsManager manager = Machine.Start(Machine.LanAdapter, "CTW008.Dll");

			manager.LoadPlugins();

			Assert.False(manager.NetworkPlugins.Contains(NetworkType.LAN));
			Assert.Equal(Lan, owners(manager, NetworkType.NetworkAdapter));
			Assert.Contains("Unable to instantiate plugin.", File.ReadAllText(Machine.Log));
		}

		[Fact]
		public void CheckForUnsupportedCardTrimsThePortAndInstanceSuffixesAndReportsOnlyManualEvents()
		{
			PluginsManager manager = Machine.Start("");

			// Suffixes such as "#2", "Primary Port" and " - Packet Scheduler Miniport" are
			// trimmed, so these listed cards count as supported.
			Assert.False(manager.CheckForUnsupportedCard("Sierra Wireless AirCard 3G Modem #2", 1));
			Assert.False(manager.CheckForUnsupportedCard("Novatel Wireless UMTS Modem Primary Port", 1));
			Assert.False(manager.CheckForUnsupportedCard("GT EDGE Wireless WAN Adapter - Packet Scheduler Miniport", 1));
			Assert.True(manager.CheckForUnsupportedCard("Acme HSPA Modem", 0));
			Assert.True(manager.CheckForUnsupportedCard("Acme EVDO Modem #3", 1));

			Assert.True(Machine.Events.WaitFor("DeviceUnSupported Acme EVDO Modem Not Supported. Please Unplug", 10));
			// Both unlisted names return true, but only the call passing 1 raises
			// DeviceUnSupported.
			Assert.Equal(1, Machine.Events.Count("DeviceUnSupported"));
		}

		[Fact]
		public void UnloadPluginsEmptiesTheTable()
		{
			PluginsManager manager = Machine.Start(Machine.LanAdapter);
			manager.LoadPlugins();
			// One LAN adapter fills two rows, LAN and NetworkAdapter.
			Assert.Equal(2, manager.NetworkPlugins.Count);

			manager.UnloadPlugins();

			Assert.Equal(0, manager.NetworkPlugins.Count);
			Assert.True(Machine.Events.WaitFor("PluginsRemoved Plugins Unloaded", 10));
		}

		[Fact]
		public void UnloadPluginsOfADeviceClosesAndRemovesThePluginsItOwns()
		{
			PluginsManager manager = Machine.Start(Machine.WirelessAdapter + Machine.SierraCard);
			manager.LoadPlugins();
			// The cast gives access to OpenDevice and IsOpen, so the test can check that unloading
			// closes the plugin.
			StandInPlugin plugin = (StandInPlugin)manager.NetworkPlugins.GetActivePlugin(NetworkType.NetworkAdapter);
			plugin.OpenDevice();

			// Only the wireless adapter's plugins go; the Sierra card's rows must survive.
			manager.UnloadPlugins(NetworkType.NetworkAdapter, "Intel(R) PRO/Wireless 2200BG Network Connection");

			Assert.True(Machine.Events.WaitFor("PluginsRemoved", 10));
			Assert.False(plugin.IsOpen);
			Assert.False(manager.NetworkPlugins.Contains(NetworkType.NetworkAdapter));
			Assert.Equal(Sierra, owners(manager, NetworkType.GPRS));
			Assert.Single(DeviceManager.Instance.Devices);
			Assert.Equal(0, Machine.Events.Count("DeviceUnSupportedRemoved"));
		}

		[Fact]
		public void UnloadPluginsOfAnUnsupportedDeviceKeepsItsPlugins()
		{
			PluginsManager manager = Machine.Start(Machine.LanAdapter);
			manager.LoadPlugins();

			// Here the LAN adapter is reported as an unsupported device being unplugged. Its
			// device entry is dropped, but its plugins stay in the table.
			manager.UnloadPlugins(NetworkType.LAN, Lan);

			Assert.True(Machine.Events.WaitFor("DeviceUnSupportedRemoved " + Lan + " Un Plugged.", 10));
			Assert.Equal(Lan, owners(manager, NetworkType.LAN));
			Assert.Empty(DeviceManager.Instance.Devices);

			// A second call with no devices left must not throw or add anything back.
			manager.UnloadPlugins(NetworkType.LAN, Lan);// none left to remove
			Assert.Empty(DeviceManager.Instance.Devices);
		}

		[Fact]
		public void UnloadPluginsOfADeviceRemovesEachDeviceThatTheFirstWordOfItsNameMatches()
		{
			PluginsManager manager = Machine.Start(Machine.Sierra580 + Machine.SierraCard);
			manager.LoadPlugins();

			// Both devices start with "Sierra", so unloading one name removes both from
			// DeviceManager.
			manager.UnloadPlugins(NetworkType.GPRS, "Sierra Wireless AirCard 580 Modem");

			Assert.True(Machine.Events.WaitFor("PluginsRemoved", 10));
			Assert.Empty(DeviceManager.Instance.Devices);
		}

		[Fact]
		public void WithoutItsSupportListACardIsUnsupported()
		{
			PluginsManager manager = Machine.Start(Machine.LanAdapter + Machine.SierraCard);
			string list = Path.Combine(Application.StartupPath, "supportDriver.xml");
			// Only log text written after this length is searched, so older entries cannot satisfy
			// the assertion.
			int logged = File.ReadAllText(Machine.Log).Length;
			// The list is moved back in finally, so later tests find it even if this one fails.
			File.Move(list, list + ".away");
			try
			{
				Assert.True(manager.CheckForUnsupportedCard(Sierra, 1));
				manager.LoadPlugins();
			}
			finally
			{
				File.Move(list + ".away", list);
			}

			// Without the list the Sierra card gets no GPRS row, yet the LAN adapter still loads.
			Assert.False(manager.NetworkPlugins.Contains(NetworkType.GPRS));
			Assert.Equal(Lan, owners(manager, NetworkType.LAN));
			Assert.Contains("supportDriver.xml", File.ReadAllText(Machine.Log).Substring(logged));
		}

		[Fact]
		public void MachineIdIsTheFirstMacAddressInTheWmiData()
		{
			PluginsManager manager = Machine.Start(Machine.WirelessAdapter + Machine.LanAdapter);

			// The order of the device strings decides which adapter's address comes first in the
			// data.
			Assert.Equal("00:0C:29:3E:5A:71", manager.MachineId);
		}
	}
}
