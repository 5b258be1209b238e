/*
 * Keeps the map from devices and network types to plugin files in memory, and writes and reads it
 * as PluginsMap.xml in a folder passed to each call. One shared PluginsMapper owns a single
 * PersistentPluginsMapEntries list. LoadPluginsMap replaces the list's contents from the file,
 * SavePluginsMap writes them back, and UnloadPluginsMap empties it. Lookups on the list find
 * entries that name a device by its descriptive name or its name, or find the generic "*"/"*"
 * entry of a network type. The activity-state enum is only declared here.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace CyreZo.CommonInterfaces
{
	public enum PluginsManagerActState
	{
		Inactive,
		DetectingDevices,
		LoadingMappings,
		DeviceInstallStarted,
		DeviceRemoveStarted,
		ReleasingAll
	}

	/// <summary>
	/// Names the plugin that serves a network type for a device; "*" for both
	/// names makes it the generic plugin of that network type.
	/// </summary>
	public class PersistentPluginsMapEntry
	{
		private NetworkType networkTypeOfPlugin;
		private string deviceDescriptiveName;
		private string deviceName;
		private string pluginPath;
		private string pluginName;
		private int priority;

		public PersistentPluginsMapEntry(NetworkType networkType, string deviceDescriptiveName,
			string deviceName, string pluginPath, string pluginName, int priority)
		{
			this.networkTypeOfPlugin = networkType;
			this.deviceDescriptiveName = deviceDescriptiveName;
			this.deviceName = deviceName;
			this.pluginPath = pluginPath;
			this.pluginName = pluginName;
			this.priority = priority;
		}

		public NetworkType NetworkTypeOfPlugin
		{
			get{return networkTypeOfPlugin;}
		}

		public string DeviceDescriptiveName
		{
			get{return deviceDescriptiveName;}
		}

		public string DeviceName
		{
			get{return deviceName;}
		}

		public string PluginPath
		{
			get{return pluginPath;}
		}

		public string PluginName
		{
			get{return pluginName;}
		}

		public int Priority
		{
			get{return priority;}
		}

		/// <summary>
		/// True when the entry names the device by its descriptive name or its name.
		/// </summary>
		internal bool NamesDevice(string descriptiveName, string name)
		{
			// A field holding "*" never matches here, so generic entries stay out of device
			// lookups. For example, an entry with DeviceName "*" and DeviceDescriptiveName "A"
			// matches any device whose descriptive name is "A", whatever its name.
			return (deviceDescriptiveName != "*" && deviceDescriptiveName == descriptiveName)
				|| (deviceName != "*" && deviceName == name);
		}
	}

	public class PersistentPluginsMapEntries : CollectionBase
	{
		public void Add(PersistentPluginsMapEntry entry)
		{
			List.Add(entry);
		}

		public int CountEntriesForDevice(string descriptiveName, string name)
		{
			return FindEntriesForDevice(descriptiveName, name).Count;
		}

		public PersistentPluginsMapEntry FindEntryForDevice(string descriptiveName, string name)
		{
			ArrayList entries = FindEntriesForDevice(descriptiveName, name);
			// This is the first match in list order, which is file order after a load. Priority
			// plays no part, and null means no entry names the device.
			return entries.Count > 0 ? (PersistentPluginsMapEntry)entries[0] : null;
		}

		public ArrayList FindEntriesForDevice(string descriptiveName, string name)
		{
			ArrayList entries = new ArrayList();
			foreach(PersistentPluginsMapEntry entry in List)
				if(entry.NamesDevice(descriptiveName, name))
					entries.Add(entry);
			return entries;
		}

		/// <summary>
		/// Returns the generic entry of the network type, or null.
		/// </summary>
		public PersistentPluginsMapEntry FindEntryForNetwork(NetworkType networkType)
		{
			// If the map holds several generic entries of the type, the first one wins.
			foreach(PersistentPluginsMapEntry entry in List)
				if(entry.NetworkTypeOfPlugin == networkType && entry.DeviceDescriptiveName == "*"
					&& entry.DeviceName == "*")
					return entry;
			return null;
		}
	}

	/// <summary>
	/// Keeps the plugins map in PluginsMap.xml in the plugins folder.
	/// </summary>
	public class PluginsMapper
	{
		private const string MapFileName = "PluginsMap.xml";
		private static readonly PluginsMapper instance = new PluginsMapper();
		private PersistentPluginsMapEntries mapEntries = new PersistentPluginsMapEntries();

		private PluginsMapper()
		{
		}

		public static PluginsMapper Instance
		{
			get
			{
				return instance;
			}
		}

		public PersistentPluginsMapEntries MapEntries
		{
			get{return mapEntries;}
		}

		public void SavePluginsMap(string folder)
		{
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement("PluginsMap");
			XmlElement element;
			document.AppendChild(root);
			foreach(PersistentPluginsMapEntry entry in mapEntries)
			{
				element = document.CreateElement("Entry");
				element.SetAttribute("NetworkType", entry.NetworkTypeOfPlugin.ToString());
				element.SetAttribute("DeviceDescriptiveName", entry.DeviceDescriptiveName);
				element.SetAttribute("DeviceName", entry.DeviceName);
				element.SetAttribute("PluginPath", entry.PluginPath);
				element.SetAttribute("PluginName", entry.PluginName);
				element.SetAttribute("Priority", entry.Priority.ToString());
				root.AppendChild(element);
			}
			// Save overwrites any existing file. Priority is written in decimal so LoadPluginsMap
			// can parse it back.
			document.Save(Path.Combine(folder, MapFileName));
		}

		public void LoadPluginsMap(string folder)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.Load(Path.Combine(folder, MapFileName));
			// Clearing comes after Load, so a missing or malformed file throws and keeps the
			// entries already held. A bad NetworkType or Priority value throws midway and keeps
			// only the entries parsed before it.
			mapEntries.Clear();
			// Only direct Entry children of the root are read. A missing attribute reads as an
			// empty string, which Int32.Parse and Enum.Parse reject.
			foreach(XmlElement element in document.DocumentElement.SelectNodes("Entry"))
				mapEntries.Add(new PersistentPluginsMapEntry(
					(NetworkType)Enum.Parse(typeof(NetworkType), element.GetAttribute("NetworkType")),
					element.GetAttribute("DeviceDescriptiveName"), element.GetAttribute("DeviceName"),
					element.GetAttribute("PluginPath"), element.GetAttribute("PluginName"),
					Int32.Parse(element.GetAttribute("Priority"))));
		}

		public void UnloadPluginsMap()
		{
			mapEntries.Clear();
		}
	}
}
