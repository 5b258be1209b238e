/*
 * Watches local WMI configuration-change and power-management events and turns them into device
 * added/removed and power-state notifications. A configuration change starts the DeviceMoniter
 * thread once, gated by IsCallMade. Timer ticks then call GetChangedDeviceName, which re-runs
 * DeviceManager detection and compares names against a snapshot to find one changed device.
 * RaiseDeviceEvent fires DeviceAdded (10008) or DeviceRemoved (10009) asynchronously, waits about
 * eleven seconds, and then clears IsCallMade so the next change can start a new cycle. Power
 * events are forwarded synchronously. The EventArrived handlers are attached only by
 * hooktoWatcherEvents.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Forms;
using System.Management;
using System.Threading;
using CyreZo;


namespace CyreZo
{
    /// <summary>
    /// Monitors System (including the USB devices)
    /// </summary>
      class SystemMonitor
        {
        public const int DEVICE_ARRIVED = 1;
        public const int DEVICE_DETECTED = 2;
        public const int DEVICE_REMOVED = 3;
        DeviceMoniter devMonitor;
        /// <summary>
        /// Built once during type initialization through the private constructor and exposed
        /// through Instance.
        /// </summary>
        private static readonly SystemMonitor instance = new SystemMonitor();
        /// <summary>
        /// If USB device's arrival or departure is detected, this event is fired
        /// 10008 for device arrival and 10009 for device removal
        /// </summary>
        public event ActivityOccurredDelegate DeviceAdded;
        public event ActivityOccurredDelegate DeviceRemoved;
        /// <summary>
        /// Raised synchronously on the WMI event thread, unlike the device events, so handlers can
        /// set the ref cancel flag.
        /// </summary>
        public event PowerStateChangedDelegate PowerStateChanged;

        static BugsHandler logger;
        DeviceManager devManager;
        private bool blnIsTimerRunning = false;
        ManagementObjectCollection moCollection;
        ManagementObjectSearcher moSearcher;
        /// <summary>
        /// Set to 10009 or 10008 by GetChangedDeviceName and read right after by OnTimedEvent; when
        /// the device count is unchanged, it keeps its previous value.
        /// </summary>
        int eventType;
        public bool isEventCritical = false;
        bool isCallMade = false;
        /// <summary>
        /// While true, timer ticks skip detection entirely; OnTimedEvent checks it both before and
        /// after the comparison.
        /// </summary>
        public bool isCallOtherThanTimerMade;
        bool isFirstCall;
        public string strDeviceName = "";

        bool blnDeviceDetected = false;
        bool blnDeviceRemoved = false;
        bool blnFirstNotificationCompleted = false;
        int intDeviceDetectionCode;
        string[] strDeviceNameSplitted;

        /// <summary>
        /// holds the Old Device collection
        /// </summary>
        ArrayList arrOldDeviceCollection;

        System.Timers.Timer objTimer;
        /// <summary>
        /// Counts timer ticks across threads; it is reset when the timer run ends on its fifth
        /// tick.
        /// </summary>
        int iDeviceTimerCount = 0;

        private SystemMonitor()
        {
            try
            {
                // Caches the singletons that EventArrived, logging and GetChangedDeviceName use
                // later.
                devMonitor = DeviceMoniter.Instance;
                isCallMade = false;
                logger = BugsHandler.Instance;

                devManager = DeviceManager.Instance;

                //Creating the EventWatcher for device arrival and departure notification
                watcher = new ManagementEventWatcher();
                watcherAdapterArrival = new ManagementEventWatcher();
                watcherAdapterDeparture = new ManagementEventWatcher();

                //create query and ManagementScope for device arrival / departure  notification
                watcher.Query = new EventQuery("SELECT * FROM Win32_SystemConfigurationChangeEvent");
                watcher.Scope = new ManagementScope("\\\\localhost\\root\\CIMV2");

                //register a handler for Stopped event!
                watcher.Stopped += new StoppedEventHandler(Stopped);

                //create query for power state (suspend / resume) notification
                watcherPowerManagement = new ManagementEventWatcher();
                watcherPowerManagement.Query = new EventQuery("SELECT * FROM Win32_PowerManagementEvent");
                watcherPowerManagement.Scope = new ManagementScope("\\\\localhost\\root\\CIMV2");
                watcherPowerManagement.Start();


                //Start the EventWatcher
                watcher.Start();

                //Start the EventWatcher
                
                watcherAdapterArrival.Start();
                watcherAdapterDeparture.Start();

                isEventCritical = false;

                strDeviceName = "";
            }
            catch (Exception eGen)
            {
                // A failure part-way is logged and the singleton still exists, so watchers created
                // after the failing step stay null.
                BugsHandler.Instance.Log(eGen, "CyreZo");
            }

        }

        public static SystemMonitor Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Represents the currently attached devices
        /// </summary>
        public ArrayList OldDeviceCollection
        {
            get
            {
                return arrOldDeviceCollection;
            }
            set
            {
                arrOldDeviceCollection = value;
            }
        }

        public bool IsCallMade
        {
            get
            {
                return isCallMade;
            }
            set
            {
                isCallMade = value;
            }
        }

        /// <summary>
        /// Used to Fire DeviceActivityOccured Event
        /// </summary>
        /// <param name="code">Encapsulates Device Code</param>
        /// <param name="message">Contains Name of Device</param>
        private void onDeviceAdded(int code, string message)
        {
            // BeginInvoke runs the handlers on a thread-pool thread so the caller does not wait;
            // with no subscribers nothing happens.
            if (DeviceAdded != null)
                DeviceAdded.BeginInvoke(code, message, null, null);
        }

        /// <summary>
        /// Used to Fire DeviceActivityOccured Event
        /// </summary>
        /// <param name="code">Encapsulates Device Code</param>
        /// <param name="message">Contains Name of Device</param>
        private void onDeviceRemoved(int code, string message)
        {
            if (DeviceRemoved != null)
                DeviceRemoved.BeginInvoke(code, message, null, null);
        }


        /// <summary>
        /// To Fire PowerStateChange Event
        /// </summary>
        /// <param name="code">Power Code</param>
        /// <param name="message">Any additional info</param>
        /// <param name="cancel">Bool value</param>
        private void onPowerStateChanged(int code, string message, ref bool cancel)
        {
            if (PowerStateChanged != null)
                PowerStateChanged(code, message, ref cancel);
        }

        /// <summary>
        /// This method hooks to the ManagementEventWatcher events
        /// </summary>
        internal void hooktoWatcherEvents()
        {
            try
            {

                // Removing before adding keeps one subscription per handler even if this method is
                // called repeatedly.
                watcherAdapterArrival.EventArrived -= new EventArrivedEventHandler(AdapterArrived_EventArrived);
                watcherAdapterArrival.EventArrived += new EventArrivedEventHandler(AdapterArrived_EventArrived);

                watcherAdapterDeparture.EventArrived -= new EventArrivedEventHandler(AdapterRemoved_EventArrived);
                watcherAdapterDeparture.EventArrived += new EventArrivedEventHandler(AdapterRemoved_EventArrived);

                watcher.EventArrived -= new EventArrivedEventHandler(EventArrived);
                watcher.EventArrived += new EventArrivedEventHandler(EventArrived);

                watcherPowerManagement.EventArrived -= new EventArrivedEventHandler(PowerManagement_EventArrived);
                watcherPowerManagement.EventArrived += new EventArrivedEventHandler(PowerManagement_EventArrived);

            }
            catch (Exception eGen)
            {
            }


        }

        /// <summary>
        /// For Timer control
        /// </summary>
        /// <param name="sender">Object that had fired the event</param>
        /// <param name="e">ElapsedEventArgs</param>
        private void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            // Increment returns the new value, so ticks 1 to 4 compare device lists and tick 5
            // resets the count and disables the timer; a found change stops it earlier.
            if (Interlocked.Increment(ref iDeviceTimerCount) >= 5)
            {
                iDeviceTimerCount = 0;
                objTimer.Enabled = false;
            }
            else
            {
                // System.Timers.Timer can raise Elapsed on several pool threads at once, so the
                // lock keeps comparisons from overlapping.
                lock (this)
                {
                    if (!isCallOtherThanTimerMade)
                    {
                        strDeviceName = "";
                        strDeviceName = GetChangedDeviceName();
                        if (strDeviceName.Trim() != "")
                        {
                            // Rechecked because the public flag can be set while
                            // GetChangedDeviceName re-detects devices.
                            if (!isCallOtherThanTimerMade)
                                RaiseDeviceEvent(strDeviceName, eventType);
                            objTimer.Enabled = false;
                            BugsHandler.Instance.Log(LogInfoLevel.Info, "Device Notification Timer Stopped", "CyreZo");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Device arrival event handling method
        /// </summary>
        public void EventArrived(object sender, EventArrivedEventArgs args)
        {
            
            string strDevice = "";
            int intCode = 0 ;
            try
            {
                // Pumps pending window messages on the calling thread before handling the event.
                Application.DoEvents();

                //get the event name
                ManagementBaseObject mgEvent = args.NewEvent;

                // Only the first configuration change after a reset starts the DeviceMoniter
                // thread; later ones are ignored until RaiseDeviceEvent sets IsCallMade back to
                // false.
                if (!IsCallMade)
                {
                    devMonitor.StartThread();
                    IsCallMade = true;
                }
            }
            catch (Exception eArrived)
            {
                logger.Log(eArrived, false);
            }
            finally
            {

            }
        }

      
        public void RaiseDeviceEvent(string strDevice, int Code)
        {
            int i = 0;
            // Any code other than 10008 or 10009 raises no event but still goes through the wait
            // and the reset below.
            if (Code == 10008)
                onDeviceAdded(Code, strDevice);
            else if (Code == 10009)
                onDeviceRemoved(Code, strDevice);


            // i runs from 0 to 10, giving eleven 1000 ms sleeps (about 11 seconds) with messages
            // pumped. IsCallMade stays true throughout, so configuration changes in that window
            // start nothing.
            while (i <= 10)
            {
                i++;
                Application.DoEvents();
                Thread.Sleep(1000);
            }

            IsCallMade = false;
        }

        ManagementEventWatcher watcher;
        ManagementEventWatcher watcherAdapterArrival;
        ManagementEventWatcher watcherAdapterDeparture;
        ManagementEventWatcher watcherConfigurationChange;
        ManagementEventWatcher watcherPowerManagement;


        public void AdapterArrived_EventArrived(object sender, EventArrivedEventArgs args)
        {

        }

        public void AdapterRemoved_EventArrived(object sender, EventArrivedEventArgs args)
        {

        }

        /// <summary>
        /// Power management event handling method: the code is the event's EventType
        /// (4 when a suspend starts)
        /// </summary>
        public void PowerManagement_EventArrived(object sender, EventArrivedEventArgs args)
        {
            bool cancel = false;
            try
            {
                // A failure reading or converting EventType is logged, and no event is raised.
                onPowerStateChanged(Convert.ToInt32(args.NewEvent["EventType"]), "Power state changed", ref cancel);
            }
            catch (Exception ePower)
            {
                logger.Log(ePower, false);
            }
        }

        public void Stopped(object sender, StoppedEventArgs args)
        {
            try
            {
                logger.Log("Watcher stopped!");
                // Stopping the main watcher's siblings and itself ends all configuration
                // notifications; the power watcher keeps running.
                watcherAdapterArrival.Stop();
                watcherAdapterDeparture.Stop();
                watcher.Stop();

                SetToNull();
            }
            catch (Exception eStopped)
            {
                logger.Log(eStopped, false);
            }
            finally
            {

            }

        }

        private void SetToNull()
        {
            logger.Log("Disposing EventWatchers");
            // Only the two adapter watchers are dropped; watcher and watcherPowerManagement keep
            // their references.
            watcherAdapterArrival = null;
            watcherAdapterDeparture = null;
        }


        string GetChangedDeviceName()
        {
            ArrayList activeDevicesTemp;
            // The list is held locked while it is snapshotted, cleared and refilled, so other code
            // that locks it cannot see a half-built list.
            lock (devManager.Devices)
            {
                string ret = "";
                // A shallow copy of the previous device list, used as the baseline for the
                // comparison.
                activeDevicesTemp = (ArrayList)devManager.Devices.Clone();

                devManager.Devices.Clear();
                //Now  get the devices once more for comparision
                devManager.DetectDevices();
                BugsHandler.Instance.Log(LogInfoLevel.Info, "New Device Count = " + devManager.Devices.Count.ToString(), "CyreZo");

                // Fewer devices now means a removal. Each old device starts count at 1 and adds
                // one per current device with a different name. Example: old {A,B,C}, new {A,C}:
                // for B, count = 1+2 = 3 = 2+1, so B is reported.
                if (activeDevicesTemp.Count > devManager.Devices.Count)
                {
                    foreach (HardwareDevice hw in activeDevicesTemp)
                    {
                        int count = 1;

                        foreach (HardwareDevice hw1 in devManager.Devices)
                        {
                            if (hw.Name != hw1.Name)
                                count++;
                        }
                        // True only when no current device shares the name. If several match, the
                        // last one in old-list order wins. Duplicate names can leave ret empty:
                        // old {A,A}, new {A} gives count 1, not 2.
                        if (count == devManager.Devices.Count + 1)
                        {
                            ret = hw.Name;
                            eventType = 10009;
                        }
                    }
                }
                else if (activeDevicesTemp.Count < devManager.Devices.Count)
                {
                    // More devices now means an arrival; this mirrors the removal search with the
                    // lists swapped.
                    foreach (HardwareDevice hw in devManager.Devices)
                    {
                        int count = 1;

                        foreach (HardwareDevice hw1 in activeDevicesTemp)
                        {
                            if (hw1.Name != hw.Name)
                                count++;
                        }
                        if (count == activeDevicesTemp.Count + 1)
                        {
                            ret = hw.Name;
                            eventType = 10008;
                        }
                    }
                }
                else
                    return ret;


                //Now update your own list for future comparisions

                if (ret != "")
                {
                    // When a name is found, both lists become copies of the pre-detection
                    // snapshot, not of the fresh detection. Otherwise Devices keeps what
                    // DetectDevices produced.
                    devManager.Devices = (ArrayList)activeDevicesTemp.Clone();

                    OldDeviceCollection = (ArrayList)activeDevicesTemp.Clone();
                }
                return ret;
            }
        }



    }
}
