// Stand-in for WMI (System.Management), which Mono leaves unimplemented.
// It holds only the members the library calls. The machine's instances come from
// one XML file: the path in the environment variable CYREZO_WMI_DATA, else wmi.xml
// in the current folder. Each element under the root is one instance, its name the
// WMI class and its attributes the properties, e.g.
//   <Win32_POTSModem Name="Sierra Wireless AirCard 3G Modem" DeviceType="PCMCIA Modem"/>
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;

namespace System.Management
{
	public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);
	public delegate void StoppedEventHandler(object sender, StoppedEventArgs e);

	/// <summary>
	/// One WMI instance: its properties read from the attributes of its element.
	/// </summary>
	public class ManagementBaseObject
	{
		private Hashtable properties = new Hashtable();

		internal ManagementBaseObject(XmlElement element)
		{
			foreach(XmlAttribute attribute in element.Attributes)
				properties[attribute.Name] = attribute.Value;
		}

		public object this[string propertyName]
		{
			// An unknown property gives null in this stub, unlike WMI, which throws a
			// ManagementException. Every value here is a string, where WMI gives typed ones.
			get{return properties[propertyName];}
		}
	}

	public class ManagementObject : ManagementBaseObject
	{
		internal ManagementObject(XmlElement element) : base(element)
		{
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private ArrayList objects;

		internal ManagementObjectCollection(ArrayList objects)
		{
			this.objects = objects;
		}

		public IEnumerator GetEnumerator()
		{
			return objects.GetEnumerator();
		}
	}

	public class EventQuery
	{
		private string queryString;

		public EventQuery(string queryString)
		{
			this.queryString = queryString;
		}

		public string QueryString
		{
			get{return queryString;}
		}
	}

	public class ManagementScope
	{
		private string path;

		public ManagementScope(string path)
		{
			this.path = path;
		}
	}

	public class EventArrivedEventArgs : EventArgs
	{
		private ManagementBaseObject newEvent;

		internal EventArrivedEventArgs(ManagementBaseObject newEvent)
		{
			this.newEvent = newEvent;
		}

		public ManagementBaseObject NewEvent
		{
			get{return newEvent;}
		}
	}

	public class StoppedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Reads the instances of a class from the data file.
	/// </summary>
	internal class WmiData
	{
		public static string ClassOf(string query)
		{
			string[] words = query.Split(new char[]{' ', '\t', '\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
			for(int i = 0; i < words.Length - 1; i++)
				if(String.Compare(words[i], "FROM", true) == 0)
					return words[i + 1];
			throw new ArgumentException("No class in query: " + query);
		}

		public static ArrayList Instances(string wmiClass)
		{
			ArrayList instances = new ArrayList();
			string path = Environment.GetEnvironmentVariable("CYREZO_WMI_DATA");
			if(path == null || path.Length == 0)
				path = "wmi.xml";
			if(!File.Exists(path))
				return instances;
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			using(FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				document.Load(stream);
			foreach(XmlNode node in document.DocumentElement.ChildNodes)
				if(node is XmlElement && node.Name == wmiClass)
					instances.Add(new ManagementObject((XmlElement)node));
			return instances;
		}
	}

	public class ManagementObjectSearcher
	{
		private string query;

		public ManagementObjectSearcher(string query)
		{
			this.query = query;
		}

		public ManagementObjectCollection Get()
		{
			// Only the class after FROM is used. A WHERE clause is ignored, unlike WMI, which
			// filters the instances by it.
			return new ManagementObjectCollection(WmiData.Instances(WmiData.ClassOf(query)));
		}
	}

	/// <summary>
	/// Once started, reads the data file about once a second and raises EventArrived
	/// for each instance of its query's class that has appeared since.
	/// </summary>
	public class ManagementEventWatcher
	{
		private EventQuery query;
		private ManagementScope scope;
		private Thread thread;
		private ManualResetEvent stopEvent;
		private int seen;

		public event EventArrivedEventHandler EventArrived;
		public event StoppedEventHandler Stopped;

		public EventQuery Query
		{
			get{return query;}
			set{query = value;}
		}

		public ManagementScope Scope
		{
			get{return scope;}
			set{scope = value;}
		}

		public void Start()
		{
			if(query == null)
				throw new InvalidOperationException("Invalid query");// as WMI answers a watcher without one
			if(thread != null)
				return;
			string wmiClass = WmiData.ClassOf(query.QueryString);
			seen = WmiData.Instances(wmiClass).Count;
			stopEvent = new ManualResetEvent(false);
			thread = new Thread(new ThreadStart(delegate { watch(wmiClass, stopEvent); }));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			if(thread == null)
				return;
			stopEvent.Set();
			thread = null;
			if(Stopped != null)
				Stopped(this, new StoppedEventArgs());
		}

		private void watch(string wmiClass, ManualResetEvent stop)
		{
			while(!stop.WaitOne(1000, false))
			{
				ArrayList instances;
				try
				{
					instances = WmiData.Instances(wmiClass);
				}
				catch(Exception)
				{
					continue;// the file is being written: read it again next time
				}
				for(int i = seen; i < instances.Count && !stop.WaitOne(0, false); i++)
					if(EventArrived != null)
						EventArrived(this, new EventArrivedEventArgs((ManagementBaseObject)instances[i]));
				seen = instances.Count;
			}
		}
	}
}
