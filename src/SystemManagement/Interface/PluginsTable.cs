using System;
using System.Collections;

namespace CyreZo.Interfaces
{
	/// <summary>
	/// A loaded plugin with the file it came from, its priority and whether it is
	/// the active one of its network type.
	/// </summary>
	public struct PluginRefType
	{
		private bool active;
		private DevicePlugin refToPlugin;
		private int priority;
		private string path;

		public PluginRefType(bool active, DevicePlugin plugin, int priority, string path)
		{
			this.active = active;
			this.refToPlugin = plugin;
			this.priority = priority;
			this.path = path;
		}

		public bool Active
		{
			get{return active;}
			set{active = value;}
		}

		public DevicePlugin RefToPlugin
		{
			get{return refToPlugin;}
		}

		public int Priority
		{
			get{return priority;}
		}

		public string Path
		{
			get{return path;}
		}
	}

	/// <summary>
	/// The plugins loaded for one network type.
	/// </summary>
	public class PluginsRefCollection : CollectionBase
	{
		public void Add(PluginRefType reference)
		{
			List.Add(reference);
		}

		public PluginRefType this[int index]
		{
			get{return (PluginRefType)List[index];}
			set{List[index] = value;}
		}

		internal void Remove(PluginRefType reference)
		{
			List.Remove(reference);
		}
	}

	/// <summary>
	/// The loaded plugins by network type.
	/// </summary>
	public class PluginsTable
	{
		private static readonly PluginsTable instance = new PluginsTable();
		private Hashtable table = new Hashtable();

		private PluginsTable()
		{
		}

		public static PluginsTable Instance
		{
			get
			{
				return instance;
			}
		}

		public PluginsRefCollection this[NetworkType type]
		{
			get{return (PluginsRefCollection)table[type];}
		}

		/// <summary>
		/// Number of network types that have plugins.
		/// </summary>
		public int Count
		{
			get{return table.Count;}
		}

		public bool Contains(NetworkType type)
		{
			return table.Contains(type);
		}

		public void Add(NetworkType type, PluginsRefCollection references)
		{
			table.Add(type, references);
		}

		public void Clear()
		{
			table.Clear();
		}

		/// <summary>
		/// Drops the reference, and the network type once it holds none.
		/// </summary>
		public void Remove(NetworkType type, PluginRefType reference)
		{
			if(!table.Contains(type))
				return;
			this[type].Remove(reference);
			if(this[type].Count == 0)
				table.Remove(type);
		}

		/// <summary>
		/// Makes the plugin the active one of its network type, and the others inactive.
		/// </summary>
		public void SetActivePlugin(NetworkType type, string pluginID)
		{
			PluginsRefCollection references = this[type];
			PluginRefType reference;
			for(int i = 0; references != null && i < references.Count; i++)
			{
				reference = references[i];
				reference.Active = reference.RefToPlugin != null && reference.RefToPlugin.PluginID == pluginID;
				references[i] = reference;
			}
		}

		public DevicePlugin GetActivePlugin(NetworkType type)
		{
			PluginsRefCollection references = this[type];
			for(int i = 0; references != null && i < references.Count; i++)
				if(references[i].Active)
					return references[i].RefToPlugin;
			return null;
		}

		/// <summary>
		/// Returns the reference already loaded from the file, else an empty one.
		/// </summary>
		public PluginRefType GetExistingPlugin(string path)
		{
			return findPlugin(path, 0, false);
		}

		/// <summary>
		/// Returns the reference already loaded from the file with that priority, else an empty one.
		/// </summary>
		public PluginRefType GetExistingPlugin(string path, int priority)
		{
			return findPlugin(path, priority, true);
		}

		private PluginRefType findPlugin(string path, int priority, bool matchPriority)
		{
			foreach(PluginsRefCollection references in table.Values)
				foreach(PluginRefType reference in references)
					if(reference.RefToPlugin != null && String.Compare(reference.Path, path, true) == 0
						&& (!matchPriority || reference.Priority == priority))
						return reference;
			return new PluginRefType(false, null, 0, "");
		}
	}
}
