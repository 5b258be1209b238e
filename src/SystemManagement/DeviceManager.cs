/*
 * Keeps one shared device list. DetectDevices fills it from network adapter and modem detection,
 * removes entries by substrings of their descriptive names, then sets which network types each
 * remaining device supports, judged by its name. The static constructor creates the single
 * instance exposed through Instance, and DetectDevices holds a lock on that instance for its whole
 * run. MachineID is fetched on first read and cached. ProcessDeviceAdd and ProcessDeviceRemove
 * wait for that same lock, then raise their completion events asynchronously with code 0.
 */
using System;
using System.Collections;
using System.Management;

namespace CyreZo
{
	internal class DeviceManager
	{
		private DeviceManager()
		{
			devices = new ArrayList();
			// An empty ID means it has not been fetched yet, and the MachineID getter uses this to
			// decide when to query.
			machineID = "";
		}
		static DeviceManager()
		{
			instance = new DeviceManager();
		}
		public static DeviceManager Instance
		{get{return instance;}}
		/// <summary>
		/// The setter swaps the list that DetectDevices hands to the detectors and prunes, so the
		/// next detection works on the replaced list.
		/// </summary>
		public ArrayList Devices
		{get{return devices;}
			set{devices = value;}}
		public string  MachineID
		{
			get
			{
				// Queries only while nothing is cached. If the query throws, the error is logged
				// and the ID stays empty, so this read returns an empty string and the next read
				// tries again.
				if(machineID.Length == 0)
				{
					try
					{
						machineID = DevicesUtil.GetMachineId();
					}
					catch(Exception e)
					{
                        BugsHandler.Instance.Log(e,"CyreZo");
					}	
				}
				return machineID;
			}
		}
		/// <summary>
		/// Both events are raised through BeginInvoke, so handlers run on a thread-pool thread and
		/// the raising method does not wait for them.
		/// </summary>
		public event ActivityOccurredDelegate AddDeviceCompleted;
		public event ActivityOccurredDelegate RemoveDeviceCompleted;
		private void onAddDeviceCompleted(int code,string message)
		{
			if(AddDeviceCompleted != null)
				AddDeviceCompleted.BeginInvoke(code,message,null,null);
		}
		private void onRemoveDeviceCompleted(int code,string message)
		{
			if(RemoveDeviceCompleted != null)
				RemoveDeviceCompleted.BeginInvoke(code,message,null,null);
		}
		public void DetectDevices()
		{
			try
			{
				lock(this)
				{
					HardwareDevice dev;
					int count;
					// Set when an adapter name contains both vendor words checked below, in any
					// casing. The cleanup uses it to drop another vendor's wireless LAN adapter.
					bool isInternalCardExists = false;
					try
					{
						DevicesUtil.DetectNetworkAdapters(devices);
						isInternalCardExists = false;
						count = 0;
						// Scans the whole list, not only newly detected adapters, so entries
						// already present before this call also count.
						while(count < devices.Count)
						{
							dev = (HardwareDevice)devices[count++];
							if(dev.DescriptiveName.ToLower().IndexOf("intel") >=0 
								&& dev.DescriptiveName.ToLower().IndexOf("wireless") >=0
								)
							{
								BugsHandler.Instance.Log(LogInfoLevel.Debug,"Internal card exists","CyreZo");
								isInternalCardExists = true;
							}
						}
					}
					catch(Exception e)
					{
						BugsHandler.Instance.Log(e,"CyreZo");
					}
					// Modem detection has its own try block, so a failure during adapter detection
					// or the flag scan doesn't stop modems from being detected.
					try
					{
						DevicesUtil.DetectModems(devices);
					}
					catch(Exception e)
					{
						BugsHandler.Instance.Log(e,"CyreZo");
					}
					BugsHandler.Instance.Log(LogInfoLevel.Debug,"Total detected devices : "+ devices.Count.ToString(),"CyreZo");

                    #region Clean list.
					// After every removal, count goes back to 0 and the scan restarts, because
					// Remove shifts later items down one index. For example, in [A,B,C] removing B
					// leaves [A,C], and the scan rereads A and then C instead of skipping C.
					count = 0;
					while(count < devices.Count)
					{
                        dev = (HardwareDevice)devices[count++];
                        BugsHandler.Instance.Log(LogInfoLevel.Debug, "Detected : " + dev.DescriptiveName, "CyreZo");
                        if (dev is NetworkAdapter)
                        {
                            // These substring tests are case-sensitive, so a name with "wan" in
                            // lower case stays. A name that matches any of them but also contains
                            // the word checked next, in any casing, is kept.
                            if (
                            (dev.DescriptiveName.IndexOf("VPN") >= 0)
                            || (dev.DescriptiveName.IndexOf("WAN") >= 0)
                            || (dev.DescriptiveName.IndexOf("Bluetooth") >= 0)
                            || (dev.DescriptiveName.IndexOf("GPRS") >= 0)
                            || (dev.DescriptiveName.IndexOf("EDGE") >= 0)
                            || (dev.DescriptiveName.IndexOf("1394") >= 0)
                            || (dev.DescriptiveName.IndexOf("MAC") >= 0)
                            )
                                if (dev.DescriptiveName.ToUpper().IndexOf("FUSION") < 0)
                                {
                                    devices.Remove(dev);
                                    count = 0;
                                }
                            // Applies only when the flag above is set, so this wireless LAN
                            // adapter is removed only when the other vendor's wireless card is
                            // present.
                            if (isInternalCardExists &&
                                dev.DescriptiveName.ToLower().IndexOf("sony") >= 0
                                && dev.DescriptiveName.ToLower().IndexOf("wireless lan") >= 0)
                            {
                                BugsHandler.Instance.Log(LogInfoLevel.Debug, "removing sony" + dev.DescriptiveName, "CyreZo");
                                devices.Remove(dev);
                                count = 0;
                            }
                        }
                        else if (dev is PCCardModem)
                            if (
                                (dev.DescriptiveName.IndexOf("Bluetooth") >= 0)
                                || (dev.DescriptiveName.ToLower().IndexOf("juniper") >= 0)
                                )
                            {
                                // The first word is matched as written and the second in lower
                                // case. A matching modem is removed and the scan restarts as
                                // above.
                                devices.Remove(dev);
                                count = 0;
                            }
					}
                    #endregion
				
                    #region network settings for devices
				  
					// Settings are chosen from Name, not DescriptiveName, and the first matching
					// branch wins. A more specific name must therefore be tested before a shorter
					// one it contains, as the model-numbered modem is ahead of its family's
					// general test; swapping them would give that model the general settings.
					for (int i=0;i<devices.Count;i++)
					{
						dev = (HardwareDevice)devices[i];
						if(dev is PCCardModem)
						{
							if(dev.Name.IndexOf("Novatel Wireless")>-1)
							{
								// Each branch sets only the network types it names, and any other
								// type keeps whatever support the device already had.
								dev.SupportedNetworks.setSupport(NetworkType.GPRS ,false);//false
								dev.SupportedNetworks.setSupport(NetworkType.EDGE,true);//true
								dev.SupportedNetworks.setSupport(NetworkType.UMTS,true);

							}
							else if(dev.Name.IndexOf("Sierra Wireless AirCard 580 Modem")>-1)
								dev.SupportedNetworks.setSupport(NetworkType.Ev_Do,false);//false
							else if(dev.Name.IndexOf("Sierra Wireless AirCard")>-1)			{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS,false);//false
								dev.SupportedNetworks.setSupport(NetworkType.EDGE,true);//true
								// In the general family branch, names that also contain EDGE
								// additionally get always-on EV-DO support.
								if(dev.Name.IndexOf("EDGE")>-1)
									dev.SupportedNetworks.setSupport(NetworkType.EVDO_alwaysOn,true);//then true
							}
							else if(dev.Name.IndexOf("Sony Ericsson GC79 Wireless Modem")>-1)
							{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS,false);//false
								dev.SupportedNetworks.setSupport(NetworkType.EDGE,true); //true
							}
							else if(dev.Name.IndexOf("Sony Ericsson GC75 Wireless Modem")>-1)
							{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS,false);
								dev.SupportedNetworks.setSupport(NetworkType.EDGE ,true);//true
							}
							else if(dev.Name.IndexOf("Sony Ericsson GC89 EGPRS Modem") >-1)
							{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS, false);//false
								dev.SupportedNetworks.setSupport(NetworkType.EDGE,true);//true
								dev.SupportedNetworks.setSupport(NetworkType.EVDO_alwaysOn,true);//true
							}
							else if(dev.Name.IndexOf("Sony Ericsson GC85 EGPRS Modem") >-1)
							{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS, false);
								dev.SupportedNetworks.setSupport(NetworkType.EDGE,true);//true
								dev.SupportedNetworks.setSupport(NetworkType.EVDO_alwaysOn,true);//true
							}
							else if(dev.Name.IndexOf("GlobeTrotter 3G+ Modem Interface")>-1)
							{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS,false);//false
								dev.SupportedNetworks.setSupport(NetworkType.EDGE,true);//true
								dev.SupportedNetworks.setSupport(NetworkType.UMTS,true); //true
							}
							else if(dev.Name.IndexOf("GPRS+Wireless LAN Modem") >-1)
							{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS,false);//false
								dev.SupportedNetworks.setSupport(NetworkType.EDGE,true); //true
							}
							else if(dev.Name.IndexOf("WCM Modem")>-1)
							{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS ,false);//false
								dev.SupportedNetworks.setSupport(NetworkType.EDGE,true); //true
							}
							else if(dev.Name.IndexOf("Fusion UMTS GPRS WLAN")>-1)
							{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS,false);//false
								dev.SupportedNetworks.setSupport(NetworkType.EDGE,true);//true
								dev.SupportedNetworks.setSupport(NetworkType.WLAN,true); //true
								dev.SupportedNetworks.setSupport(NetworkType.UMTS,true); //true
							}
							else if(dev.Name.IndexOf("Fusion UMTS GPRS - 3G Modem")>-1)
							{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS,false);//false
								dev.SupportedNetworks.setSupport(NetworkType.EDGE ,true);//true
								dev.SupportedNetworks.setSupport(NetworkType.UMTS,true); //true
							}
							else if(dev.Name.IndexOf("GT EDGE")>-1)
							{
								dev.SupportedNetworks.setSupport(NetworkType.GPRS,false);
								dev.SupportedNetworks.setSupport(NetworkType.EDGE,true);//true
								dev.SupportedNetworks.setSupport(NetworkType.EVDO_alwaysOn,true); //true
							}
						}
						else if(dev.Name.IndexOf("Bluetooth") > -1)
						{
							// Reached by any device that is not a PCCardModem and whose Name
							// contains Bluetooth, network adapters included, because this test
							// comes before the NetworkAdapter branch.
							dev.SupportedNetworks.setSupport(NetworkType.GPRS,false);//false
							dev.SupportedNetworks.setSupport(NetworkType.EDGE,true);//true
							dev.SupportedNetworks.setSupport(NetworkType.EVDO_alwaysOn,true);//true
						}
						else if(dev is NetworkAdapter)
							if(dev.Name.IndexOf("Wireless") >= 0 || dev.Name.IndexOf("WLAN") >= 0 || dev.Name.ToUpper().IndexOf("NOKIA") >= 0)
							{
								// Adapters whose Name contains Wireless or WLAN (case-sensitive),
								// or the vendor word in any casing, are marked WLAN-only. Every
								// other adapter becomes LAN-only.
								dev.SupportedNetworks.setSupport(NetworkType.LAN,false);//false
								dev.SupportedNetworks.setSupport(NetworkType.WLAN,true);//true
							}
						    else
							{
                                dev.SupportedNetworks.setSupport(NetworkType.LAN, true);
                                dev.SupportedNetworks.setSupport(NetworkType.WLAN, false);
							}
					}

                    #endregion
				}
			}
			catch(Exception e)
			{
				// Anything the inner try blocks don't catch reaches the caller after the lock is
				// released.
				throw;
			}
		}
		/// <summary>
		/// Blocks until no DetectDevices run holds the instance lock, then the finally block raises
		/// AddDeviceCompleted with code 0.
		/// </summary>
		public void ProcessDeviceAdd() 
        {
            try
            {
                lock (this)
                {
                }
            }
            catch (Exception e)
            {
                throw;
            }
            finally 
            {
                onAddDeviceCompleted(0, "Processing for add device completed.");                
            }
		}	
		/// <summary>
		/// Works like ProcessDeviceAdd, but raises RemoveDeviceCompleted.
		/// </summary>
		public void ProcessDeviceRemove() 
        {
            try
            {
                lock (this)
                {
                }
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                onRemoveDeviceCompleted(0, "Processing for remove device completed.");
            }
		}
		/// <summary>
		/// Set once by the static constructor and has no setter, so every caller shares this object
		/// and its device list.
		/// </summary>
		private static DeviceManager instance;
		private ArrayList devices;
		private string machineID;
	}
}
