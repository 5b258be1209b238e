using System;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using CyreZo.Interfaces;
using CyreZo.CommonInterfaces;

namespace CyreZo
{
	/// <summary>
	/// Represents management activities for plugins and devices.
	/// </summary>
	public class PluginsManager
	{
		/// <summary>
		/// Created at type initialisation. The constructor subscribes to device and power events,
		/// so first use of Instance starts receiving them.
		/// </summary>
		private static readonly PluginsManager instance = new PluginsManager();
		/// <summary>
		/// Limits the unsupported-card found and removed notices to one until it is reset.
		/// </summary>
		private bool UnsupportedCardCallMade = false;//Resolution for Bug# 494
		private  string pathOfPlugins;
		private  PluginsTable networkPlugins;
		private  PluginsManagerActState actState;
		private  PluginsMapper mapper;
		private  DeviceManager devManager;
		private  SystemMonitor sysMonitor;
		private BugsHandler bugHandler;// Handles bugs in class, using "BugsHandler.Log()"
		private bool ispluginloaded;//To get exact state of device
		private bool isdeviceactivated;//For Device Activation
		private bool isUnsupportedDeviceRemoved;
		/// <summary>
		/// Event fires when plugins loading starts
		/// </summary>
		public event ActivityOccurredDelegate LoadPluginsStarted;

		/// <summary>
		/// Event fires when plugins loading completes
		/// </summary>
		public event ActivityOccurredDelegate LoadPluginsCompleted;

		/// <summary>
		/// Event fires when adding new device starts
		/// </summary>
		public event ActivityOccurredDelegate AddDeviceStarted;

		/// <summary>
		/// Event fires when adding new device process completes
		/// </summary>
		public event ActivityOccurredDelegate AddDeviceCompleted;

		/// <summary>
		/// Event fires when removal of device starts
		/// </summary>
		public event ActivityOccurredDelegate RemoveDeviceStarted;

		/// <summary>
		///  Event fires when removal of device process completes
		/// </summary>
		public event ActivityOccurredDelegate RemoveDeviceCompleted;

		/// <summary>
		///  Event fires when computers power state ie suspend / hibernate initiates
		/// </summary>
		public event PowerStateChangedDelegate PowerStateChanged;

		/// <summary>
		///  Event fires when loaded plugins are unloaded
		/// </summary>
		public event PluginsRemovedDelegate PluginsRemoved;

		/// <summary>
		///  Event fires when unsupported device is added to system
		/// </summary>
        public event DeviceUnsupportedDelegate DeviceUnSupported;
		
		/// <summary>
		///  Event fires when unsupported device is removed from system
		/// </summary>
		public event DeviceUnsupportedDelegate DeviceUnSupportedRemoved;

		/// <summary>
		///  Event fires when added device is not selected in cellular wizard
		/// </summary>
		public event DeviceNotInstalledDelegate DeviceNotInstalled;

		/// <summary>
		/// Event fires when device is removed from system and not selected in cellular wizard
		/// </summary>
		public event StopSMSThreadsDelegate StopSMSThread;

		private string deviceName = null;

		//bug 1938
		private string arrivedDeviceName = null;

		#region SingleTon Members

		/// <summary>
		///  Constructor for Plugin manager class
		/// </summary>
		private PluginsManager()
		{
			// The singletons are fetched before any handler is attached, because the handlers use
			// them.
			actState = PluginsManagerActState.Inactive;
			networkPlugins = PluginsTable.Instance;
			mapper = PluginsMapper.Instance;
			bugHandler = BugsHandler.Instance;
			devManager = DeviceManager.Instance;
		

			devManager.AddDeviceCompleted +=
				new ActivityOccurredDelegate(onInternalAddDeviceCompleted);

			devManager.RemoveDeviceCompleted +=
				new ActivityOccurredDelegate(onInternalRemoveDeviceCompleted);

			sysMonitor = SystemMonitor.Instance;
			sysMonitor.hooktoWatcherEvents();

			sysMonitor.DeviceAdded +=
				new ActivityOccurredDelegate(onInternalAddDeviceStarted);

			sysMonitor.DeviceRemoved +=
				new ActivityOccurredDelegate(onInternalRemoveDeviceStarted);
			sysMonitor.PowerStateChanged +=
				new PowerStateChangedDelegate(onInternalPowerStateChanged);
			UnsupportedCardCallMade = this.ispluginloaded = false;
			this.isdeviceactivated = false;
		}

		#endregion

		#region Public Properties


		/*Method:define the property PathOfPlugins
		 return PluginsPath value*/
		public string PathOfPlugins { get{return pathOfPlugins;} set{pathOfPlugins = value;} }


		/// <summary>
		/// To set/retrieve the the arrived device name
		/// </summary>
		public string ArrivedDeviceName
		{
			// Written by mapEntryWithPlugin when a plugin is created and by UnloadDevicePlugins
			// before closing a device.
			get { return arrivedDeviceName; }
			set { arrivedDeviceName = value; }
		}

		/// <summary>
		/// Get's  currently  active  instance  of  plugin  manager.
		/// </summary>
		public static PluginsManager Instance
		{
			get
			{
				return instance;
			}
		}



		/// <summary>
		/// Get  state  of  the  plugin  manager.
		/// </summary>
		public PluginsManagerActState State
		{
			get
			{
				return actState;
			}
		}

		/// <summary>
		/// Get's the instance of the table of loaded plugins.
		/// </summary>
		public PluginsTable NetworkPlugins
		{
			get
			{
				return networkPlugins;
			}
		}

		/// <summary>
		/// Get's machine's network adapter ID.
		/// </summary>
		public string MachineId
		{
			get
			{
				return devManager.MachineID;
			}
		}

		/// <summary>
		/// Gets the instance of plugin mapper.
		/// </summary>
		public PluginsMapper Mapper
		{
			get
			{
				return mapper;
			}
		}

		//For Device Activation
		public bool IsDeviceActivated
		{
			get
			{
				return this.isdeviceactivated;
			}

			set
			{
				this.isdeviceactivated = value;


			}
		}

		/// <summary>
		///  Event handler released when system monitor informes of new device 
		///	 connected through AddDeviceStarted() public event.
		/// </summary>
		private void onInternalAddDeviceStarted(int code, string message)
		{
			try
			{
				// Device add, removal, load and unload all lock this instance, so they never
				// interleave.
				Monitor.Enter(this);
				bugHandler.Log(LogInfoLevel.NORMAL, "Internal Device Add :" + message, "CyreZo");
				
				// The state is set before listeners are notified, so they read
				// DeviceInstallStarted.
				actState = PluginsManagerActState.DeviceInstallStarted;
				onAddDeviceStarted(code, message);
				
				devManager.ProcessDeviceAdd();
			}
			catch (Exception e)
			{
				
				// A bare throw keeps the original stack trace.
				throw;
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		///  Event handler released when system monitor informes of new device 
		///	 is removed through RemoveDeviceStarted() public event.
		/// </summary>
		private void onInternalRemoveDeviceStarted(int code, string message)
		{
			try
			{
				Monitor.Enter(this);
				actState = PluginsManagerActState.DeviceRemoveStarted;
				onRemoveDeviceStarted(code, message);
				devManager.ProcessDeviceRemove();

			}
			catch(Exception e)
			{
				throw;
			}
			finally
			{
				Monitor.Exit(this);
			}
			
		}

		/// <summary>
		///  Event handler released when system monitor informes of device 
		///	 power state changed through PowerStateChanged() public event.
		/// </summary>
		private void onInternalPowerStateChanged(int code, string message
			, ref bool cancel)
		{
			try
			{
				Monitor.Enter(this);
				onPowerStateChanged(code, message, ref cancel);
			}
			catch(Exception e)
			{
				throw;
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		private void onInternalAddDeviceCompleted(int code, string message)
		{
			try
			{
				// The state is reset under the lock. Listeners are notified in the finally, after
				// release, even if the reset throws.
				Monitor.Enter(this);
				actState = PluginsManagerActState.Inactive;
			}
			catch(Exception e)
			{
				throw;
			}
			finally
			{
				Monitor.Exit(this);
				onAddDeviceCompleted(code, message);
			}
		}
		private void onInternalRemoveDeviceCompleted(int code, string message)
		{
			try
			{
				Monitor.Enter(this);				
				actState = PluginsManagerActState.Inactive;
			}
			catch(Exception e)
			{
				throw;
			}
			finally
			{
				Monitor.Exit(this);
				onRemoveDeviceCompleted(code, message);
			}
		}
		#endregion

		#region Call back trigger methods

		/// <summary>
		/// Invokes call back delegates to push LoadPluginsStarted() event.
		/// </summary>
		private void onLoadPluginsStarted(int code, string message)
		{
			// A multicast delegate's BeginInvoke only accepts a single target, so each subscriber
			// is started separately on the thread pool. Subscriber exceptions never reach this
			// method, and the handlers run in no fixed order. The same pattern is used by every
			// notifier in this class.
			if(LoadPluginsStarted != null)
				foreach(ActivityOccurredDelegate del in 
							 LoadPluginsStarted.GetInvocationList())
					del.BeginInvoke(code, message, null, null);
		}

		/// <summary>
		/// Invokes call back delegates to push LoadPluginsCompleted() event.
		/// </summary>
		private void onLoadPluginsCompleted(int code, string message)
		{
			if(LoadPluginsCompleted != null)
				foreach(ActivityOccurredDelegate del in 
							 LoadPluginsCompleted.GetInvocationList())
					del.BeginInvoke(code, message, null, null);
		}
		/// <summary>
		/// Invokes call back delegates to push AddDeviceCompleted() event.
		/// </summary>
		private void onAddDeviceCompleted(int code, string message)
		{
			if(AddDeviceCompleted != null)
				foreach(ActivityOccurredDelegate del in 
							 AddDeviceCompleted.GetInvocationList())
					del.BeginInvoke(code, message, null, null);
		}

		/// <summary>
		/// Invokes call back delegates to push RemoveDeviceCompleted() event.
		/// </summary>
		private void onRemoveDeviceCompleted(int code, string message)
		{

		}
		/// <summary>
		/// Invokes call back delegates to push AddDeviceStarted() event.
		/// </summary>
		private void onAddDeviceStarted(int code, string message)
		{
			if(AddDeviceStarted != null)
			{
				foreach(ActivityOccurredDelegate del in 
							 AddDeviceStarted.GetInvocationList())
					del.BeginInvoke(code, message, null, null);
				bugHandler.Log(LogInfoLevel.NORMAL, "Activity Occured Delegate:"+message, "CyreZo");
			}
		}

		//To un map plugins when device removed
		private void onRemoveDeviceStarted(int code, string message)
		{
			if(RemoveDeviceStarted != null)
			{
				foreach(ActivityOccurredDelegate del in 
					RemoveDeviceStarted.GetInvocationList())
					del.BeginInvoke(code, message, null, null);
			}

			// The device list is updated before RemoveDeviceCompleted is raised, so subscribers
			// that rebuild from the list see it without the removed device. Monitor is reentrant,
			// so this lock succeeds while onInternalRemoveDeviceStarted already holds it on the
			// same thread.
			lock(this)
			{
				RemoveDeviceFromDeviceList(message);
			}
			//This function is moved up in the above lines
			//So that events called by system monitor 
			//gets recreated with new updated devices list.	
			
			if (this.isUnsupportedDeviceRemoved)
				return;
			else
			{
				lock(this)
				{
					// The system monitor's device name is cleared only when there is at least one
					// RemoveDeviceCompleted subscriber.
					if(RemoveDeviceCompleted != null)
					{
						foreach(ActivityOccurredDelegate del in 
							RemoveDeviceCompleted.GetInvocationList())
							del.BeginInvoke(code, message, null, null);

						//Bug id:1306
						//Setting systemmonitors devicename to null so that the activity occured event
						//which occurs next time(after device replugin) will be called as it is
						//checked in sysmonitor for making the call of activity occured.
						SystemMonitor.Instance.strDeviceName = "";
					}
				}
			}
		
		}

		/// <summary>
		/// Invokes call back delegates to push PowerStateChanged() event.
		/// </summary>
		private void onPowerStateChanged(int code, string message
			, ref bool cancel)
		{
			// Raised synchronously rather than through BeginInvoke, so every handler has run
			// before this returns and the cancel value they set flows back to the system monitor
			// through the ref chain. Each handler sees the value left by the one before it.
			if(PowerStateChanged != null)
				PowerStateChanged(code, message, ref cancel);
		}

		private HardwareDevice getHardwareDevice(string strDeviceName)
		{
			int i;
			HardwareDevice objHardwareDevice = null;
			// Matches on either Name or DescriptiveName, detecting devices first when the list is
			// empty.
			lock(devManager.Devices)
			{
				if(devManager.Devices.Count == 0)
					devManager.DetectDevices(); 
				for(i = 0; i < devManager.Devices.Count; i++)
				{
					objHardwareDevice = (HardwareDevice) devManager.Devices[i];
					if(objHardwareDevice.Name == strDeviceName || 
						objHardwareDevice.DescriptiveName == strDeviceName)
					{
						break;
					}
				}
			}
			return objHardwareDevice;
		}

		/// <summary>
		/// To remove an existing device from device collection.
		/// And removing our plugins that uses this device.
		/// </summary>
		/// <param name="deviceName"> Name of the device</param>
		private void RemoveDeviceFromDeviceList(string deviceName)
		{
			int i;
			HardwareDevice objHardwareDevice;
			string[] devName;
			lock(devManager.Devices)
			{
				// Only the first space-separated word of the reported name is used, and any device
				// whose Name contains it matches. Example: "Acme Modem #2" matches on "Acme". An
				// empty name yields "", which IndexOf finds at position 0 in every name, so the
				// first device matches.
				devName= deviceName.Split(new char[]{' '});
				// With an empty list, the monitor's previous snapshot is adopted as the device
				// list so the departed device can still be found.
				if(devManager.Devices.Count == 0 && this.sysMonitor.OldDeviceCollection != null)
					devManager.Devices = this.sysMonitor.OldDeviceCollection;
				// Both flags are reset per removal so the unsupported-card removal event can be
				// raised again for this device.
				this.UnsupportedCardCallMade = false;//Bug 851
				this.isUnsupportedDeviceRemoved = false;

				for(i = 0; i < devManager.Devices.Count; i++)
				{
					objHardwareDevice = (HardwareDevice) devManager.Devices[i];
					if(devName!=null && objHardwareDevice.Name.IndexOf(devName[0])>=0 )
					{
						devManager.Devices.RemoveAt(i);
						// This assigns the parameter, which hides the deviceName field, replacing
						// the short reported name with the full listed name.
						deviceName = objHardwareDevice.Name;
	 					// SMS threads are stopped and plugins unloaded only for devices listed in
	 					// supportDriver.xml. Unlisted devices only get the removal notice.
	 					if (!this.CheckForUnsupportedCardRemoval(deviceName))
						{

							// SMS threads are told to stop before the device's plugins are closed.
							if(objHardwareDevice.SupportedNetworks.IsSupported(NetworkType.GPRS))
										onRemoveSMSThread(true);

							this.UnloadDevicePlugins(objHardwareDevice);

							
						}
						// After every match the list is rebuilt from a fresh detection, so it
						// holds only what is still attached.
						devManager.Devices.Clear();
						devManager.DetectDevices();
					}
				}
			}
		}
		private void RemoveDeviceFromDeviceList2(string deviceName)
		{
			int i;
			HardwareDevice objHardwareDevice;
			string[] devName;
			lock(devManager.Devices)
			{
				devName= deviceName.Split(new char[]{' '});
				if(devManager.Devices.Count == 0 && this.sysMonitor.OldDeviceCollection != null)
					devManager.Devices = this.sysMonitor.OldDeviceCollection;

				this.UnsupportedCardCallMade = false;

				for(i = 0; i < devManager.Devices.Count; i++)
				{
					objHardwareDevice = (HardwareDevice) devManager.Devices[i];
					
					if(devName!= null && objHardwareDevice.Name.IndexOf(devName[0])>=0)
					{
						// Post-decrement means the loop's i++ revisits the same index, which now
						// holds the next element. Example: removing index 2 of 5 checks the former
						// index 3 next. Unlike RemoveDeviceFromDeviceList, every match is removed
						// and no re-detection happens.
						devManager.Devices.RemoveAt(i--);
						deviceName = objHardwareDevice.Name;
	 					if (!this.CheckForUnsupportedCardRemoval(deviceName))
						{

							if(objHardwareDevice.SupportedNetworks.IsSupported(NetworkType.GPRS))
								onRemoveSMSThread(true);
						
							this.UnloadDevicePlugins(objHardwareDevice);
						}
					}
				}
			}
		}

		/// <summary>
		/// To unload number of plugins that uses the removed device.
		/// </summary>
		/// <param name="device">removed device</param>
		private void UnloadDevicePlugins(HardwareDevice device)
		{
			int i,j;
			DevicePlugin plugin, RefPlugin;
			PluginRefType prt;
			// i is a position inside each network type's plugin collection, and j walks every
			// NetworkType name. Each access is guarded by i being below that network type's
			// collection Count.
			string [] NetworkTypeStrings = Enum.GetNames(typeof(NetworkType));

			plugin = null;
			PluginRefType temp=new PluginRefType(false,null,0,"");
			// The deviceName field records the device already closed. With it, CloseDevice runs
			// once even when the same device backs plugins under several network types, and the
			// later network types only remove their reference.
			deviceName = "";
			try
			{
				for(i = 0; i < networkPlugins.Count; i++)
				{
					plugin = null;
					bool result=false;
				
					for(j = 0; j < NetworkTypeStrings.Length; j++)
						if(device.SupportedNetworks.IsSupported((NetworkType)Enum.Parse(typeof(NetworkType),NetworkTypeStrings[j])))
						{
							if (networkPlugins.Contains((NetworkType)
								Enum.Parse(typeof(NetworkType), NetworkTypeStrings[j],
								true)) && i < networkPlugins[(NetworkType)
								Enum.Parse(typeof(NetworkType), NetworkTypeStrings[j],
								true)].Count)
							{
							
								prt = networkPlugins[(NetworkType)Enum.Parse(typeof(NetworkType),
								NetworkTypeStrings[j], true)][i];
										
								plugin = prt.RefToPlugin;
								if(plugin != null)
								{
									// Case where this network type holds a single plugin. It is
									// skipped when the selected device name carries both
									// upper-cased tokens. Otherwise it is closed and removed only
									// if it belongs to the removed device.
									if(networkPlugins[(NetworkType)Enum.Parse(typeof(NetworkType),
										NetworkTypeStrings[j], true)].Count ==  1)
									{
										if(prt.RefToPlugin.SelectedDevice.Name.ToUpper().
											IndexOf("FUSION") >= 0 &&
											prt.RefToPlugin.SelectedDevice.Name.ToUpper().
											IndexOf("WIRELESS") >= 0)
										{
											continue;
										}
										else if(device.Name ==
											prt.RefToPlugin.SelectedDevice.Name)
										{
											lock(this)
											{
												if(deviceName !=
													prt.RefToPlugin.SelectedDevice.Name)
												{
													deviceName =
														prt.RefToPlugin.SelectedDevice.Name;
													ArrivedDeviceName =
														 prt.RefToPlugin.SelectedDevice.Name;
													BugsHandler.Instance.Log
														(LogInfoLevel.NORMAL,
														"Calling Close Device.."+deviceName,
														"CyreZo");
														
													result = plugin.CloseDevice();
														
													BugsHandler.Instance.Log
														(LogInfoLevel.NORMAL,
														"Close Device result.." + result,
														"CyreZo");
												}
											}

											lock(this)
											{
												BugsHandler.Instance.Log
													(LogInfoLevel.NORMAL,
													"Removing Plugin.."+deviceName,
													"CyreZo");
													networkPlugins.Remove((NetworkType)Enum.Parse
														(typeof(NetworkType),NetworkTypeStrings[j],
														true), prt);
											}
										}
									}
									else if(prt.RefToPlugin.SelectedDevice.Name.
										IndexOf("Sony") > 0)
									{
										lock(this)
										{
											if(prt.Priority == 0)
											{
												result = plugin.CloseDevice();
											}
										}
										lock(this)
										{
											networkPlugins.Remove((NetworkType)Enum.Parse
												(typeof(NetworkType),NetworkTypeStrings[j],
												true), prt);
										}
										lock(this)
										{
											for ( int k=0; k <
												networkPlugins[(NetworkType)
												Enum.Parse(typeof(NetworkType),
												NetworkTypeStrings[j],
												true)].Count; k++ )
											{
												temp =
													networkPlugins[(NetworkType)
													Enum.Parse(typeof(NetworkType),
													NetworkTypeStrings[j],
													true)][k];
												if( temp.RefToPlugin.SelectedDevice.Name.
													IndexOf("Intel") > 0 )
												{
													break;
												}
											}
											networkPlugins.SetActivePlugin(
												(NetworkType)Enum.Parse(typeof(NetworkType),
												NetworkTypeStrings[j],
												true), temp.RefToPlugin.PluginID );
											RefPlugin = networkPlugins.GetActivePlugin(
												(NetworkType)Enum.Parse(typeof(NetworkType),
												NetworkTypeStrings[j],	true) );
											RefPlugin.OpenDevice();
										}
									}
									else if(prt.RefToPlugin.SelectedDevice.Name.
										IndexOf("Fusion") > 0)
									{
										lock(this)
										{
											if(prt.Priority == 0)
											{
												result = plugin.CloseDevice();
											}
										}
										lock(this)
										{
											networkPlugins.Remove((NetworkType)Enum.Parse
												(typeof(NetworkType),NetworkTypeStrings[j],
												true), prt);
										}
										lock(this)
										{

											for ( int k=0; k <
												networkPlugins[(NetworkType)
												Enum.Parse(typeof(NetworkType),
												NetworkTypeStrings[j],
												true)].Count; k++ )
											{
												temp =
													networkPlugins[(NetworkType)
													Enum.Parse(typeof(NetworkType),
													NetworkTypeStrings[j],
													true)][k];
												if( temp.RefToPlugin.SelectedDevice.Name.
													IndexOf("Intel") > 0 )
												{
													break;
												}
											}
											networkPlugins.SetActivePlugin(
												(NetworkType)Enum.Parse(typeof(NetworkType),
												NetworkTypeStrings[j],
												true), temp.RefToPlugin.PluginID );
											RefPlugin = networkPlugins.GetActivePlugin(
												(NetworkType)Enum.Parse(typeof(NetworkType),
												NetworkTypeStrings[j],	true) );
											RefPlugin.OpenDevice();
										}
									}
									else if(prt.RefToPlugin.SelectedDevice.Name.
										IndexOf("Novatel") > 0)
									{
										lock(this)
										{
											if(prt.Priority == 0)
											{
												result = plugin.CloseDevice();
											}
										}
										lock(this)
										{
											networkPlugins.Remove((NetworkType)Enum.Parse
												(typeof(NetworkType),NetworkTypeStrings[j],
												true), prt);
										}
										lock(this)
										{
											for ( int k=0; k <
												networkPlugins[(NetworkType)
												Enum.Parse(typeof(NetworkType),
												NetworkTypeStrings[j],
												true)].Count; k++ )
											{
												temp =
													networkPlugins[(NetworkType)
													Enum.Parse(typeof(NetworkType),
													NetworkTypeStrings[j],
													true)][k];
												if( temp.RefToPlugin.SelectedDevice.Name.
													IndexOf("Intel") > 0 )
												{
													break;
												}
											}
											networkPlugins.SetActivePlugin(
												(NetworkType)Enum.Parse(typeof(NetworkType),
												NetworkTypeStrings[j],
												true), temp.RefToPlugin.PluginID );
											RefPlugin = networkPlugins.GetActivePlugin(
												(NetworkType)Enum.Parse(typeof(NetworkType),
												NetworkTypeStrings[j],	true) );
											RefPlugin.OpenDevice();
										}
									}
									else 
									{
										if(deviceName != null &&
											!(deviceName.IndexOf("Sony") >= 0 ||
											deviceName.IndexOf("Fusion") >= 0 ||
											deviceName.IndexOf("Novatel") >= 0))
										{
											deviceName = null;
											return;
										}
										//For Sony device
										//Bug id:494
										if (deviceName != null)
										{
											if(deviceName.IndexOf("Sony") !=
												prt.RefToPlugin.SelectedDevice.
												Name.IndexOf("Sony") ||
												deviceName.IndexOf("Fusion") !=
												prt.RefToPlugin.SelectedDevice.
												Name.IndexOf("Fusion") ||
												deviceName.IndexOf("Novatel") !=
												prt.RefToPlugin.SelectedDevice.
												Name.IndexOf("Novatel"))
											{

											deviceName = null;
											return;
											}
										}
										else
										{
											//Bug id:494
											lock(this)
											{
												result = plugin.CloseDevice();
											}
											//to fix the bug with id:494
											//before deleting the plugin for the particular network
											//i am first closing it and then deleting by the coding given below through
											//which plugin of that device only is deleted but not other plugins.
											lock(this)
											{
												networkPlugins.Remove((NetworkType)Enum.Parse
													(typeof(NetworkType),NetworkTypeStrings[j],
													true), prt);
											}
										}	
									}
								}
							}
						}
				}
			}
			catch(Exception e)
			{
				// Any exception ends the unload for all remaining network types and is only
				// logged.
				BugsHandler.Instance.Log(e,"CyreZo");
			}
		}

		/// <summary>
		///  Calls system management class to detect devices attached to system. Theses devices
		///	 will later get's mapped with plugins.
		/// </summary>
		private void detectDevices()
		{
			try
			{
				// LoadPlugins resets this state to Inactive in its finally.
				actState = PluginsManagerActState.DetectingDevices;
				devManager.DetectDevices();
			}
			catch(Exception err)
			{
				throw;
			}
		}


		/// <summary>
		///  Maps entry with plugins.
		/// </summary>
		private void mapEntryWithPlugin(HardwareDevice device,
			PersistentPluginsMapEntry entry)
		{
			Assembly asmPlugin;
			DevicePlugin plugin;
			PluginRefType tmpReference;
			bool refAdded = false, active = false;
			int i;
			int count=0;//Added for bug id:478

			plugin = null;
			try
			{
				Type[] types;
				// Path.Combine returns entry.PluginPath unchanged when it is absolute.
				string filePath = Path.Combine(pathOfPlugins,
					entry.PluginPath);
				bugHandler.Log(LogInfoLevel.NORMAL,"Loading Plugins from : " + filePath, "CyreZo");
				// For descriptive names containing either of these two tokens, an instance loaded
				// for the same file is reused whatever its priority. This lets one plugin instance
				// serve several map entries of different network types. Other devices reuse an
				// instance only when both file path and priority match.
				if(device.DescriptiveName.ToUpper().IndexOf("FUSION") >= 0 ||
					device.DescriptiveName.ToUpper().IndexOf("NOVATEL") >= 0)
					tmpReference = networkPlugins.GetExistingPlugin(filePath);
				else
					tmpReference = networkPlugins.GetExistingPlugin(filePath,
					entry.Priority);
				if(tmpReference.RefToPlugin != null)
				{
					BugsHandler.Instance.Log(LogInfoLevel.NORMAL,"Plugin already loaded, reusing instance...","CyreZo");
					plugin = tmpReference.RefToPlugin;
				}
				else
					plugin = null;
				if(plugin == null)
				{
				//Loading the plugin asembly
					asmPlugin = Assembly.LoadFrom(filePath);
					types = asmPlugin.GetTypes();
					// The first type deriving from DevicePlugin is instantiated. IsSubclassOf
					// excludes DevicePlugin itself. If GetTypes fails it throws
					// ReflectionTypeLoadException, which is wrapped below.
					for(i = 0; i < types.Length; i++)
						if(types[i].IsSubclassOf(typeof(DevicePlugin)))
							break;
					if(i < types.Length)
					{
						plugin = (DevicePlugin) asmPlugin.CreateInstance(
									types[i].FullName);
						// Only a freshly created instance is bound to this device. A reused
						// instance keeps the device it was first given.
						plugin.SelectedDevice = device;
						ArrivedDeviceName = device.Name;
						bugHandler.Log(LogInfoLevel.NORMAL,"Arrived Device Name = " + ArrivedDeviceName,"CyreZo");
					}
				}
				// The indexer yields null for a network type not yet in the table, and the first
				// reference added is active.
				if(networkPlugins[entry.NetworkTypeOfPlugin  ] ==  null)
				{
					networkPlugins.Add(entry.NetworkTypeOfPlugin, 
						new PluginsRefCollection());
					refAdded = true;
				}
				if(refAdded == true)
				{
					tmpReference = new PluginRefType(true, plugin, entry.Priority, filePath);
					networkPlugins[entry.NetworkTypeOfPlugin].Add(tmpReference);

				}
				else
				{
					// A lower Priority number wins. Every existing reference with a larger number
					// is marked inactive, and the changed reference is stored back into its slot.
					for(i = 0;
						i < networkPlugins[entry.NetworkTypeOfPlugin].Count;
						i++)
							if(networkPlugins[entry.NetworkTypeOfPlugin][i].Priority 
								> entry.Priority)
							{
								BugsHandler.Instance.Log(LogInfoLevel.NORMAL, "Changing Active to other device", "CyreZo");
								tmpReference = networkPlugins[entry.NetworkTypeOfPlugin][i];
								tmpReference.Active = false;
								networkPlugins[entry.NetworkTypeOfPlugin][i] = 
									tmpReference;
								count++;
							}
					// The new reference is active only if every existing reference had a strictly
					// larger Priority number. Example: existing priorities 3 and 8 with a new
					// entry of 2 gives count 2, which equals Count 2, so it is active. A new entry
					// of 5 gives count 1, so it is inactive, but the 8 has still been demoted. An
					// equal priority is never counted.
					if(count ==  networkPlugins[entry.NetworkTypeOfPlugin].Count)
						active = true;
					tmpReference = new PluginRefType(active, plugin, entry.Priority,
						filePath);
					// At most one reference per selected device name is kept in a network type. If
					// one already exists it is made active through SetActivePlugin and the new
					// reference is dropped. The demotions above have already been applied either
					// way.
					if(!checkForEntryinPluginsTable(entry.NetworkTypeOfPlugin,
						tmpReference))
						networkPlugins[entry.NetworkTypeOfPlugin].Add(tmpReference);
				}
			}
			catch(Exception ex)
			{
				// Every failure surfaces as ZMException code 10000. mapDevicePlugins catches and
				// logs each one, so one bad plugin does not stop the others.
				throw new ZMException(10000, "Unable to instantiate plugin.", ex);
			}
		}
		private bool checkForEntryinPluginsTable(NetworkType key,
			PluginRefType refOfPlugin)
		{
			bool isExists = false;
			if(networkPlugins.Contains(key))
			{	
				if(networkPlugins[key].Count > 0)
				{
					for(int i = 0; i < networkPlugins[key].Count; i++)
						if(networkPlugins[key][i].RefToPlugin.SelectedDevice.Name ==
							refOfPlugin.RefToPlugin.SelectedDevice.Name)
						{
							isExists = true;
							if(!networkPlugins[key][i].Active)
								networkPlugins.SetActivePlugin(key,
									networkPlugins[key][i].RefToPlugin.PluginID);
							break;
						}
				}
			}
			return isExists;
		}
		/// <summary>
		///  Maps device attached to plugins.
		/// </summary>
		private void mapDevicePlugins()
		{
			try
			{
				actState = PluginsManagerActState.LoadingMappings;
				PersistentPluginsMapEntries entries;
				PersistentPluginsMapEntry entry;
				string[] networkTypeStrings;
				int i, count;
				ArrayList entriesList;
				bool IsSupported;
				lock(devManager.Devices)
				{
					// Detection runs only on an empty list. If still empty, the method returns
					// before loading the map, and the finally still unloads it.
					if(devManager.Devices.Count == 0)
						devManager.DetectDevices();
					
					if(devManager.Devices.Count == 0)
						return; 
					// MapEntries is valid only between this load and UnloadPluginsMap in the
					// finally.
					mapper.LoadPluginsMap(pathOfPlugins);
					entries = mapper.MapEntries;

					// Reset so the unsupported-card event can fire once per mapping pass.
					this.UnsupportedCardCallMade = false;//Bug 851

					foreach(HardwareDevice hd in devManager.Devices)
					{
						try
						{
							// The flag is false when the device is to be mapped. Network adapters
							// always are. Other devices are mapped only when
							// CheckForUnsupportedCard returns false, which means they are listed
							// or bypassed.
							IsSupported = true;
							if(hd is NetworkAdapter)
								IsSupported = false;
							else
								IsSupported = CheckForUnsupportedCard(hd);

							if(!IsSupported)
							{
								count = entries.CountEntriesForDevice(hd.DescriptiveName
									, hd.Name);


								// With at most one device-specific entry, that entry is used.
								// Otherwise the device gets the generic entry of each network type
								// it supports, so it may receive one plugin per type.
								if(count == 1 || count == 0)
								{
									entry = entries.FindEntryForDevice(hd.DescriptiveName
										, hd.Name);
									
									if(entry == null)
									{
										bugHandler.Log(LogInfoLevel.NORMAL,"Map Entry Null for "+ hd.DescriptiveName + hd.Name,"CyreZo");
										networkTypeStrings = 
											Enum.GetNames(typeof(NetworkType));
										for(i = 0; i < networkTypeStrings.Length; i++)
											if(hd.SupportedNetworks.
												IsSupported((NetworkType)Enum.Parse(typeof(NetworkType),
												networkTypeStrings[i], true)))
											{
												entry = entries.FindEntryForNetwork(
													(NetworkType)Enum.Parse(typeof(NetworkType),
													networkTypeStrings[i], true));
												if(entry != null)
												{
													try
													{
														bugHandler.Log(LogInfoLevel.NORMAL,"Mapping entry with Plugin mapentry=null","CyreZo");
														this.mapEntryWithPlugin(hd, entry);
													}
													catch(Exception e)
													{
														BugsHandler.Instance.Log(e,"CyreZo");
													}
												}
											}
									}
									else
									{
										try
										{
											this.mapEntryWithPlugin(hd, entry);
										}
										catch(Exception e)
										{
											BugsHandler.Instance.Log(e,"CyreZo");
										}
									}
								
								}
								else if(count > 1)
								{
									bugHandler.Log(LogInfoLevel.NORMAL,"When Entries are more than 1","CyreZo");
									entriesList = entries.FindEntriesForDevice
										(hd.DescriptiveName, hd.Name);
									if(entriesList != null)
									{
										bugHandler.Log(LogInfoLevel.NORMAL,"MapEntyr Count = " + entriesList.Count,"CyreZo");
										for(int k = 0; k < entriesList.Count; k++)
										{
											entry = (PersistentPluginsMapEntry) entriesList[k];
											if(entry == null)
											{
												bugHandler.Log(LogInfoLevel.NORMAL,"No specific entry found","CyreZo");
												networkTypeStrings = 
													Enum.GetNames(typeof(NetworkType));
												for(i = 0; i < networkTypeStrings.Length; i++)
													if(hd.SupportedNetworks.
														IsSupported((NetworkType)Enum.Parse(
														typeof(NetworkType),networkTypeStrings[i],
														true)))
													{
														entry = entries.FindEntryForNetwork
															((NetworkType) Enum.Parse(
															typeof(NetworkType),
															networkTypeStrings[i], true));
														if(entry != null)
														{
															try
															{
																bugHandler.Log(LogInfoLevel.NORMAL,"Mapping entry with Plugin intemntry >1","CyreZo");
																this.mapEntryWithPlugin(hd, entry);
															}
															catch(Exception e)
															{
																BugsHandler.Instance.Log(e,"CyreZo");
															}
														}
													}
											}
											else
											{
												try
												{
													bugHandler.Log(LogInfoLevel.NORMAL,"Final call for Map Entry","CyreZo");
													this.mapEntryWithPlugin(hd, entry);
												}
												catch(Exception e)
												{
													BugsHandler.Instance.Log(e,"CyreZo");
												}
											}
										}
									}
								
								}
							}
						}
						catch(Exception e)
						{
							BugsHandler.Instance.Log(e,"CyreZo");
						}
					}
				}
			
			}
			catch(Exception err)
			{
				throw;
			}
			finally
			{
				mapper.UnloadPluginsMap();
			}
		}

		/// <summary>
		///  Pushes PluginsRemoved delegate to informe that plugins are removed.
		/// </summary>
		private void onPluginsUnLoaded()
		{
			if(PluginsRemoved != null)
			{
				foreach(PluginsRemovedDelegate del in 
							 PluginsRemoved.GetInvocationList())
					del.BeginInvoke("Plugins Unloaded", null, null);
			}
		}

		/// <summary>
		/// Pushes event indicating that an Unsupported device is Found.
		/// </summary>
		private void onUnsupportedDeviceFound(string Message)
		{
			try
			{
				if(DeviceUnSupported != null)
				{
					foreach(DeviceUnsupportedDelegate del in 
							 DeviceUnSupported.GetInvocationList())
						del.BeginInvoke(Message + " Not Supported. Please Unplug", null, null);
				}
			}
			catch (Exception e)
			{
			}
			finally
			{
				// Runs even with no subscribers, so the monitor's critical flag is always cleared
				// once the notice is dispatched.
				this.sysMonitor.isEventCritical = false;
			}
		}

		/// <summary>
		/// Pushes event indicating that an Unsupported device is Found.
		/// </summary>
		/// <param name="cardName">Name of the Device</param>
		/// <param name="eventType">0=System Hardware Event,1=Extra Manual Event</param>
		/// <returns></returns>
		public bool CheckForUnsupportedCard(string cardName, int eventType)
		{
			XmlDocument xmlDocument;
			XmlElement rootElement;
			XmlNode childNode;
			bool isUnsupported = false;
			int intIndex = 0;
			try
			{
				// To work in Application Mode and Unit Test Mode
				xmlDocument = new XmlDocument();
				// No external DTDs or entities are fetched while loading supportDriver.xml.
				xmlDocument.XmlResolver = null;
				// The file is read from the application directory on every call. If it is missing
				// or invalid, the exception is caught and the card is reported unsupported.
				xmlDocument.Load(Path.Combine(Application.StartupPath,
					"supportDriver.xml"));
				rootElement = xmlDocument.DocumentElement;

				// Name normalisation before lookup. "Acme Modem - Packet Scheduler Miniport"
				// becomes "Acme Modem", and "Acme Modem #2" becomes "Acme Modem". The lookup is an
				// exact, case-sensitive match on DevIDString.
				cardName = cardName.Replace(" - Packet Scheduler Miniport", "");
				if (cardName.ToLower().IndexOf("modem primary port") >= 0)
					cardName = cardName.Replace(" Modem Primary Port", "");

				if (cardName.IndexOf(" #") != -1)
					cardName = cardName.Replace(cardName.Substring
						(cardName.IndexOf(" #"), cardName.Length -
					cardName.IndexOf(" #")), "");


				childNode = rootElement.SelectSingleNode("//Device[@DevIDString=\""
					+ cardName + "\"]");
				if(childNode == null)
					isUnsupported = true;

				if(isUnsupported)
				{

					// Seven one-second sleeps make an unlisted card block the caller for about 7
					// s. DoEvents keeps the Windows Forms queue pumping, so other queued messages,
					// including re-entrant ones, run meanwhile.
					for(; intIndex < 7; intIndex++)
					{
						Application.DoEvents();
						Thread.Sleep(1000);
					}

					//0=System Hardware Event,1=Extra Manual Event
					if(eventType == 1)
					{
						onUnsupportedDeviceFound(cardName);
						UnsupportedCardCallMade = true;
					}

				}
			}
			catch(Exception e)
			{
				BugsHandler.Instance.Log(e,"CyreZo");
				isUnsupported = true;
			}

			return isUnsupported;
		}

		/// <summary>
		/// Pushes event indicating that an Unsupported device is Found.
		/// </summary>
		/// <param name="hardwareDevice">The hardware device to check</param>
		private bool CheckForUnsupportedCard(HardwareDevice hardwareDevice)
		{
			XmlDocument xmlDocument;
			XmlElement rootElement;
			XmlNode childNode;
			bool isUnsupported = false;
			int intIndex = 0;
			string strDevice = "";
			
			try
			{
				// LAN adapters and dial-up PC card modems are treated as supported without reading
				// the file.
				if((hardwareDevice is NetworkAdapter) && hardwareDevice.SupportedNetworks.IsSupported(NetworkType.LAN))
					return false;

				if((hardwareDevice is PCCardModem) && hardwareDevice.SupportedNetworks.IsSupported(NetworkType.Dialup))
					return false;

				// To work in Application Mode and Unit Test Mode
				xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(Path.Combine(Application.StartupPath,
					"supportDriver.xml"));
				rootElement = xmlDocument.DocumentElement;

				strDevice  = hardwareDevice.Name.Replace(" - Packet Scheduler Miniport", "");
				// On this path the name is rebuilt from the original, so the packet scheduler
				// suffix is not stripped.
				if (hardwareDevice.Name.ToLower().IndexOf("modem primary port") >= 0)
					strDevice = hardwareDevice.Name.Replace(" Modem Primary Port", "");
				if (strDevice.IndexOf(" #")>=0)
					strDevice = strDevice.Replace(strDevice.Substring
						(strDevice.IndexOf(" #"), strDevice.Length -
						strDevice.IndexOf(" #")), "");
						
				childNode = rootElement.SelectSingleNode("//Device[@DevIDString=\""
						  + strDevice + "\"]");
				if(childNode == null)
						isUnsupported = true;

	
				if(isUnsupported)
				{

					for(; intIndex < 7; intIndex++)
					{
						Application.DoEvents();
						Thread.Sleep(1000);
					}

					// The notice is raised once until mapDevicePlugins or
					// RemoveDeviceFromDeviceList resets the flag.
					if(!UnsupportedCardCallMade)//Added: "if" condition for Bug id:478
					{
						onUnsupportedDeviceFound(strDevice);
						UnsupportedCardCallMade = true;
					}

				}
			}
			catch(Exception e)
			{
				BugsHandler.Instance.Log(e,"CyreZo");
				isUnsupported = true;
			}

			return isUnsupported;
		}

		/// <summary>
		/// Pushes event indicating that an Unsupported device is Removed.
		/// </summary>
		private void onUnsupportedDeviceRemoved(string Message)
		{
			try
			{
				if(DeviceUnSupportedRemoved != null)
				{
                    foreach (DeviceUnsupportedDelegate del in
                                DeviceUnSupportedRemoved.GetInvocationList())
                        del.BeginInvoke(Message + " Un Plugged.", null, null);
				}
			}
			catch (Exception e)
			{
			}
			finally
			{
				this.sysMonitor.isEventCritical = false;
			}
		}

		/// <summary>
		/// Pushes event indicating that , the hardware device is found but which is not selected in cellular setup.
		/// </summary>
		internal void onUnInstalledDeviceFound(string Message)
		{
			try
			{
                // There is no subscriber check. With no subscribers, the null event throws, the
                // empty catch absorbs it, and the finally still clears isEventCritical.
                foreach (DeviceNotInstalledDelegate del in
                            DeviceNotInstalled.GetInvocationList())
                    del.BeginInvoke(Message + " not selected. Please select it from" + Environment.NewLine + "Settings->Cellular Settings-> Change Device.", null, null);
			}
			catch (Exception e)
			{
			}
			finally
			{
				this.sysMonitor.isEventCritical = false;
			}
		}

		/// <summary>
		/// Pushes the delegate to suspend SMS monitoring thread...
		/// </summary>
		/// <param name="blnStop">Boolean value indicatign whether the thread should be stoped or not</param>
		private void onRemoveSMSThread(bool blnStop)
		{
			try
			{
				if(StopSMSThread != null)
				{
					foreach(StopSMSThreadsDelegate del in 
						StopSMSThread.GetInvocationList())
						del.BeginInvoke(blnStop,null,null);
				}
			}
			catch (Exception e)
			{
			}
		}
		/// <summary>
		/// Pushes event indicating that an Unsupported device is Removed.
		/// </summary>
		/// <param name="DeviceName">Name of removed device</param>
		internal bool CheckForUnsupportedCardRemoval(string DeviceName)
		{
			this.isUnsupportedDeviceRemoved = false;
			XmlDocument xmlDocument;
			XmlNode childNode;
			
			try
			{
				// To work in Application Mode and Unit Test Mode
				xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(Path.Combine(Application.StartupPath,
					"supportDriver.xml"));
					
				// The name is cut just after the model token. The added lengths are 6, 7 and 4
				// characters. Example: "X 2200BG Net" has the token at index 2, so Substring(0, 8)
				// gives "X 2200BG". The second case keeps three characters past its token. If
				// fewer remain, Substring throws, and the method returns false. A token at
				// position 0 is not cut (> 0).
				if (DeviceName.IndexOf("2200BG") > 0)
					DeviceName = DeviceName.Substring(0, DeviceName.IndexOf("2200BG") + 6);
				else if (DeviceName.IndexOf("2195") > 0)
					DeviceName = DeviceName.Substring(0, DeviceName.IndexOf("2195") + 7);
				else if (DeviceName.IndexOf("2100") > 0)
					DeviceName = DeviceName.Substring(0, DeviceName.IndexOf("2100") + 4);

				string strChkDevName = DeviceName.Replace(" - Packet Scheduler Miniport", "");
				if (DeviceName.ToLower().IndexOf("modem primary port") >= 0)
					strChkDevName = DeviceName.Replace(" Modem Primary Port", "");
				if (strChkDevName.IndexOf(" #")>=0)
					strChkDevName = strChkDevName.Replace(strChkDevName.Substring
					(strChkDevName.IndexOf(" #"), strChkDevName.Length - strChkDevName.IndexOf(" #")), "");
						
				// This query quotes the name with apostrophes, while the other checks use double
				// quotes.
				childNode = xmlDocument.DocumentElement.SelectSingleNode("//Device[@DevIDString='"
					+ strChkDevName + "']");

				if(childNode == null)
					this.isUnsupportedDeviceRemoved = true;

				if(this.isUnsupportedDeviceRemoved && !UnsupportedCardCallMade)
				{
					onUnsupportedDeviceRemoved(DeviceName);
					UnsupportedCardCallMade = true;
				}
			}
			catch(Exception e)
			{
				BugsHandler.Instance.Log(e,"CyreZo");
			}
			// Any failure leaves the flag false, so the device is handled as supported and its
			// plugins are unloaded.
			return this.isUnsupportedDeviceRemoved;
		}

		/// <summary>
		///  Create default map for plugins
		/// </summary>
		public void CreateDefaultPluginsMap()
		{
			// The map entries are saved to pathOfPlugins at the end, so PathOfPlugins is set
			// before this runs.
			mapper = PluginsMapper.Instance;
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.NetworkAdapter, "*", "*",
				"CTW006.Dll", "NDISPlugin", 2));

			// Added : Novatel EVDO XV ...And other Novatel dual mode cards changed From Intel[C]
			// to Novatel[C] to fix Bug id:1398
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"Novatel Wireless UMTS", "Novatel Wireless UMTS",
				"CTW002.Dll", "Novatel",8));
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"Sierra Wireless AirCard EDGE Modem", 
				"Sierra Wireless AirCard EDGE Modem", "CTW004.Dll",
				"Sierra775", 1));
		

 
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"Sierra Wireless AirCard GPRS Modem", 
				"Sierra Wireless AirCard GPRS Modem", "CTW004.Dll",
				"Sierra750", 2));
			//Bug id:1713, Added to fix Sony/Sony  Dual mode cards naming issue
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"Sony Ericsson GC79 Wireless Modem", 
				"Sony Ericsson GC79 Wireless Modem", "CTW005.Dll",
				"SonyEricsson", 3));
			//Bug id:1713, Added to fix Sony/Sony  Dual mode cards naming issue

			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"Sony Ericsson GC75 Wireless Modem", 
				"Sony Ericsson GC75 Wireless Modem", "CTW005.Dll",
				"SonyEricsson", 9));
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"Sony Ericsson GC85 EGPRS Modem", 
				"Sony Ericsson GC89 EGPRS Modem", "CTW005.Dll",
				"SonyEricsson", 6));
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"GPRS+Wireless LAN Modem", "GPRS+Wireless LAN Modem", "CTW007.Dll",
				"Lightspeed", 4));


			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"WCM Modem [GSM]", "WCM Modem", "CTW009.Dll",
				"OptionStdPlugin", 5));

			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"Fusion UMTS GPRS WLAN - 3G Modem", "Fusion UMTS GPRS WLAN - 3G Modem",
				"CTW011.Dll", "FusionPlugin", 7));

			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"Fusion UMTS GPRS - 3G Modem", "*",
				"CTW011.Dll", "FusionPlugin", 8));

			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"GlobeTrotter 3G+ Modem Interface", "*",
				"CTW011.Dll", "FusionPlugin", 9));
			
			// This entry is added only for that edition and OEM combination. The Bluetooth one
			// below uses the same condition.
			if (AppDataHandler.Instance.CriticalDetails.Edition == ZMEdition.Space && AppDataHandler.Instance.CriticalDetails.OEMFlag == OEMCard.TreoBlazer)
                mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS,
                    "Bluetooth Modem", "Bluetooth DUN Modem",
                    "CTW012.Dll", "TreoPlugin", 0));

			// added to fix the bug 1857
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"Sierra Wireless AirCard 3G Modem", 
				"Sierra Wireless AirCard 3G Modem", "CTW004.Dll",
				"Sierra850", 10));

			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.GPRS, 
				"GT EDGE Wireless WAN Adapter", "GT EDGE Wireless WAN Adapter",
				"CTW013.Dll", "OptionEdgePlugin", 9));
			
			if (AppDataHandler.Instance.CriticalDetails.Edition == ZMEdition.Space && AppDataHandler.Instance.CriticalDetails.OEMFlag == OEMCard.TreoBlazer)
                mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.Bluetooth,
                    "Bluetooth Modem", "Bluetooth DUN Modem",
                    "CTW012.Dll", "TreoPlugin", 0));

			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.Bluetooth, 
				"GT EDGE Wireless Modem", "GT EDGE Wireless Modem",
				"CTW013.Dll", "OptionEdgePlugin", 9));
		
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.Bluetooth, 
				"Sierra Wireless AirCard 3G Modem", 
				"Sierra Wireless AirCard 3G Modem", "CTW004.Dll",
				"Sierra850", 10));

			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.NDIS, 
				"Novatel Wireless UMTS", "Novatel Wireless UMTS",
				"CTW002.Dll", "Novatel",0));

			//added 4/6/2006 :FUSION:Plugin needs to loaded as NDIS plugin,-Support added for this.
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.NDIS, 
				"Fusion UMTS GPRS WLAN - 3G Modem", "*",
				"CTW011.Dll", "FusionPlugin", 2));
			//added 12/20/2005 for new card GlobeTrotter 3G+ User Interface
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.NDIS, 
				"GlobeTrotter 3G+ Modem Interface", "*",
				"CTW011.Dll", "FusionPlugin", 5));
			//--Remove dependency on Fusion as NDIS Plugin and Add as GPRS Plugin
			//--Not removed for now because this may effect Linspeed,for testing purpose
			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.NDIS, 
				"Fusion UMTS GPRS - 3G Modem", "*",
				"CTW011.Dll", "FusionPlugin", 3));

			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.NDIS, 
				"Sierra Wireless AirCard 3G Modem", "Sierra Wireless AirCard 3G Modem",
				"CTW004.Dll", "Sierra850", 4));

			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.Dialup, "*", "*",
				"CTW003.Dll", "Dialup", 0));

			mapper.MapEntries.Add(new PersistentPluginsMapEntry(NetworkType.LAN, "*", "*",
				"CTW008.Dll", "LANPlugin", 0));

			mapper.SavePluginsMap(pathOfPlugins);
		}

		/// <summary>
		/// Method which start DeviceMonitor thread as a daemon
		/// </summary>
		public void StartDeviceMonitorThread()
		{
			DeviceMoniter.Instance.StartThread();
		}

		
		/// <summary>
		/// Method which start RegisterWindowThread 
		/// </summary>
		public void StartRegisterWindowThread()
		{
			DeviceMoniter.Instance.StartRegisterWindowThread();
		}

		
		///<Summary> 
		///  Releases the device monitor instance.
		///</Summary>
		public void DeInitializeDeviceMonitor()
		{
			DeviceMoniter.Instance = null;
		}
		/// <summary>
		/// Loads the plugin manager, detecting device present on system 
		///	and loading plugins.
		/// </summary>
		public void LoadPlugins()
		{
			try
			{
				// Loading is serialised with device events, which take the same lock.
				Monitor.Enter(this);
				onLoadPluginsStarted(0, "Detecting devices plugins.");

				detectDevices();
				onLoadPluginsStarted(0, "Mapping devices plugins.");

				mapDevicePlugins();
				// Set only when detection and mapping both finish without throwing.
				ispluginloaded = true;//To get exact state of device
					
			}
			catch
			{
				throw;
			}
			finally
			{
				// The state is reset and the lock released before LoadPluginsCompleted, which is
				// raised even when loading failed.
				actState = PluginsManagerActState.Inactive;
				Monitor.Exit(this);
				onLoadPluginsCompleted(0,
					"Detection and mapping of device plugins completed.");
			}
		}

		/// <summary>
		/// Releases the plugins and device and cleans all other resources.
		/// </summary>
		public void UnloadPlugins()
		{
			try
			{
				Monitor.Enter(this);
				actState = PluginsManagerActState.ReleasingAll;

				// Removing a freshly constructed delegate works because delegates compare equal on
				// target and method. Until hookToPublicEvents runs, no device or power events
				// reach this manager.
				sysMonitor.DeviceAdded -= 
					new ActivityOccurredDelegate(onInternalAddDeviceStarted);
				sysMonitor.DeviceRemoved -=
					new ActivityOccurredDelegate(onInternalRemoveDeviceStarted);
				sysMonitor.PowerStateChanged -=
					new PowerStateChangedDelegate(onInternalPowerStateChanged);

				devManager.AddDeviceCompleted -= 
					new ActivityOccurredDelegate(onInternalAddDeviceCompleted);
				devManager.RemoveDeviceCompleted -= 
					new ActivityOccurredDelegate(onInternalRemoveDeviceCompleted);
				
				mapper.UnloadPluginsMap();

				// The table is emptied before PluginsRemoved is raised.
				networkPlugins.Clear();
				onPluginsUnLoaded();
				
			}
			catch (Exception e)
			{
				throw;
			}
			finally
			{
				actState = PluginsManagerActState.Inactive;
				Monitor.Exit(this);
			}
		}
		
		/// <summary>
		/// Releases the plugins, device and cleans all other resources for removing devices .
		/// </summary>
		//To use the new Function which has more parameters
		public void UnloadPlugins(NetworkType m_networkType, string deviceName)
		{
			// Unlike UnloadPlugins(), the plugin table is not cleared. Only plugins of the named
			// device are unloaded, but all event handlers are still unhooked.
			try
			{
				Monitor.Enter(this);
				actState = PluginsManagerActState.ReleasingAll;

				sysMonitor.DeviceAdded -= 
					new ActivityOccurredDelegate(onInternalAddDeviceStarted);
				sysMonitor.DeviceRemoved -=
					new ActivityOccurredDelegate(onInternalRemoveDeviceStarted);
				sysMonitor.PowerStateChanged -=
					new PowerStateChangedDelegate(onInternalPowerStateChanged);

				devManager.AddDeviceCompleted -= 
					new ActivityOccurredDelegate(onInternalAddDeviceCompleted);
				devManager.RemoveDeviceCompleted -= 
					new ActivityOccurredDelegate(onInternalRemoveDeviceCompleted);

				//Pass the deviceName to Remove it from device list.
				RemoveDeviceFromDeviceList2(deviceName);

				//if OnPluginsUnLoaded moved into some condition before
				//u change it,please check for down lined activity/events.
				onPluginsUnLoaded();
				
			}
			catch (Exception e)
			{
				throw;
			}
			finally
			{
				actState = PluginsManagerActState.Inactive;
				Monitor.Exit(this);
			}
		}


		#endregion Public Methods

		public void hookToPublicEvents()
		{
			// Each -= before += leaves exactly one subscription whether or not one existed, so
			// this can be called repeatedly, for example after UnloadPlugins.
			devManager.AddDeviceCompleted -=
				new ActivityOccurredDelegate
				(onInternalAddDeviceCompleted);


			devManager.AddDeviceCompleted += 
				new ActivityOccurredDelegate
				(onInternalAddDeviceCompleted);

			devManager.RemoveDeviceCompleted -=
				new ActivityOccurredDelegate
				(onInternalRemoveDeviceCompleted);

			devManager.RemoveDeviceCompleted +=
				new ActivityOccurredDelegate
				(onInternalRemoveDeviceCompleted);

		
			sysMonitor.DeviceAdded -=
				new ActivityOccurredDelegate
				(onInternalAddDeviceStarted);


			sysMonitor.DeviceAdded +=
				new ActivityOccurredDelegate
				(onInternalAddDeviceStarted);

			sysMonitor.DeviceRemoved -=
				new ActivityOccurredDelegate
				(onInternalRemoveDeviceStarted);

			sysMonitor.DeviceRemoved +=
				new ActivityOccurredDelegate
				(onInternalRemoveDeviceStarted);

			sysMonitor.PowerStateChanged -=
				new PowerStateChangedDelegate
				(onInternalPowerStateChanged);

			sysMonitor.PowerStateChanged +=
				new PowerStateChangedDelegate
				(onInternalPowerStateChanged);

			bugHandler.Log(LogInfoLevel.NORMAL, "Device Call variable RESET...", "CyreZo");
		}
	}
}
