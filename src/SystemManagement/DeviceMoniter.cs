/*
 * Polls a native library for device change notices on a background thread and passes them to the
 * plugin manager and the system monitor. Creating the instance starts two threads: one calls the
 * native RegisterWindow, the other runs the polling loop. continueThread pauses polling: each
 * reported change clears it, and it is set again when the device is found unsupported or reports
 * code 2. After a supported event, polling therefore stays paused until StartThread runs. Setting
 * shutdownDevice ends the loop, and StopThread uses it to stop the thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading;
using System.Management;
using AppDataHandler;

namespace CyreZo
{
	internal class DeviceMoniter 
	{
		#region fields
		private  BugsHandler bugHandler;
		private  DeviceManager devManager;
		private static Thread 	thrdDeviceMoniter;
		private static Thread   thrdRegisterWindow;
		private ManualResetEvent shutdownDevice;
		private bool continueThread;
		private ArrayList arrlstODVCCollection;
		private int eventType ;
		private bool unsupported;
		private bool uninstalledDevAdded;
		private static DeviceMoniter instance;
		public static DeviceMoniter Instance
		{
			get
			{
				if(instance == null)
					instance = new DeviceMoniter();
				return instance;
			}
			set
			{
				instance = value;
			}
		}
		#endregion		
		static DeviceMoniter()
		{
			instance = new DeviceMoniter();
		}
		private DeviceMoniter()
		{
			bugHandler = BugsHandler.Instance;
			devManager = DeviceManager.Instance;
			// Event code used when a change is raised. The loop overwrites it with 10009 for code
			// 0 and 10008 for code 1.
			eventType = 10010;
			continueThread = true;
			unsupported = false;
			uninstalledDevAdded = false;
			shutdownDevice = new ManualResetEvent(false);
			thrdRegisterWindow = new Thread(new ThreadStart(registerDLLWindow));
			thrdRegisterWindow.Name = "RegisterWindow";
			thrdRegisterWindow.Start();
			thrdDeviceMoniter = new Thread(new ThreadStart(runDeviceMoniterProcesses));
			thrdDeviceMoniter.Start();
		}
		#region dll imports
		[DllImport("DeviceEventWin32.dll",CharSet=CharSet.Auto,SetLastError=true)]
		private static extern void getDeviceName(ref IntPtr deviceName,ref int inserted);

		[DllImport("DeviceEventWin32.dll",CharSet=CharSet.Auto,SetLastError=true)]
		private static extern void RegisterWindow();
		#endregion
		#region p/private methods
		private void start()
		{
			try
			{
				lock(this)
				{
					this.continueThread = true;
				}
			}
			catch(Exception e)
			{
				bugHandler.Log(e,"CyreZo");
			}
		}
		private void stop()
		{
			try
			{
				lock(this)
				{
					this.continueThread = false;
				}
			}
			catch(Exception e)
			{
				bugHandler.Log(e,"CyreZo");
			}		
		}	
		private void registerDLLWindow()
		{
			RegisterWindow();
		}
		private void runDeviceMoniterProcesses()
		{	
			string strDeviceName="";
			int inserted =-1;
			unsupported = true;

			// The outer loop wakes every 5 seconds while polling is paused and exits once
			// shutdownDevice is set. The inner loop polls every 3 seconds while polling is enabled
			// and the event is clear.
			while(true != shutdownDevice.WaitOne(5000,false))
				while(this.continueThread && !shutdownDevice.WaitOne(0,false))
				{
					strDeviceName="";
					inserted = -1;
					// Reset on each poll, so a change with code 2 or an unhandled code is never
					// raised and polling resumes.
					unsupported = true;
					IntPtr ptrDeviceName = IntPtr.Zero;
					getDeviceName(ref ptrDeviceName,ref inserted);
					if(ptrDeviceName != IntPtr.Zero)
						strDeviceName = Marshal.PtrToStringAnsi(ptrDeviceName);
					// The native text is copied into strDeviceName before the pointer is freed.
					Marshal.FreeBSTR(ptrDeviceName);
					if(inserted != -1&& strDeviceName != "")
					{

						// Polling pauses before the change is handled, so the inner loop breaks
						// after this pass unless a branch below calls start().
						stop();
						bugHandler.Log(LogInfoLevel.Debug,"Changed Device Name!! "+strDeviceName +":   "+inserted,"CyreZo");
						if(inserted == 0)
						{
							unsupported = PluginsManager.Instance.CheckForUnsupportedCard(strDeviceName,inserted);
							eventType = 10009;
						}
						else if(inserted == 1)
						{
							unsupported = PluginsManager.Instance.CheckForUnsupportedCard(strDeviceName,inserted);
							eventType = 10008;
						}
						else if(inserted == 2)
						{
							// Code 2 goes to the plugin manager. unsupported stays true, so the
							// change is not raised as an event.
							PluginsManager.Instance.onUnInstalledDeviceFound(strDeviceName);
							start();
						}
						if(!unsupported)
						{
							bugHandler.Log(LogInfoLevel.Debug,"Raising Event for device "+strDeviceName,"CyreZo");
							// Polling stays paused after this; only start(), for example through
							// StartThread, resumes it.
							SystemMonitor.Instance.RaiseDeviceEvent(strDeviceName,eventType);
						}
						else
						{
							bugHandler.Log(LogInfoLevel.Debug,"Resuming Device detection","CyreZo");
							start();
						}
					}
					if(this.continueThread==false)
					{
						break;
					}
					Thread.Sleep(3000);

					if(this.continueThread==false)
					{
						break;
					}
				}
		}

		/// <summary>
		/// Matches by device Name only, treating each list entry and obj as HardwareDevice.
		/// </summary>
		private bool IsContained(ArrayList list, object obj)
		{
			for(int i=0; i<list.Count; i++)
				if(((HardwareDevice)list[i]).Name == ((HardwareDevice)obj).Name)
					return true;
			return false;
		}
		
		private void EndProcess(			System.IAsyncResult iAResult)
		{
		}
		#endregion
		#region p methods
		/// <summary>
		/// Rebuilds the polling thread if it has ended, clearing shutdownDevice first so the new
		/// loop does not exit at once. If the thread is blocked in a wait or sleep, as when paused,
		/// this only re-enables polling.
		/// </summary>
		public void StartThread()
		{
			if(!thrdDeviceMoniter.IsAlive)
			{
				start();
				shutdownDevice.Reset();
				thrdDeviceMoniter = new Thread(new ThreadStart(runDeviceMoniterProcesses));
				thrdDeviceMoniter.Start();
				bugHandler.Log(LogInfoLevel.Debug,"Starting Device Monitor Thread!!!","CyreZo");
			}
			else if(thrdDeviceMoniter.ThreadState == ThreadState.WaitSleepJoin )
			{
				bugHandler.Log(LogInfoLevel.Debug,"Resuming Device Monitor Thread!!!","CyreZo");
				start();
			}
		}
		public void StartRegisterWindowThread()
		{
			// A new RegisterWindow thread starts only when the previous one has stopped or never
			// started, so this method never runs two at once.
			if(thrdRegisterWindow.ThreadState == ThreadState.Stopped || thrdRegisterWindow.ThreadState == ThreadState.Unstarted)
			{
				thrdRegisterWindow = new Thread(new ThreadStart(registerDLLWindow));
				thrdRegisterWindow.Name = "RegisterWindow";
				thrdRegisterWindow.Start();
				bugHandler.Log(LogInfoLevel.Debug,"Starting RegisterWindow Thread!!!","CyreZo");
			}
		}
		public void StopThread()
		{
			try
			{
				if(thrdDeviceMoniter != null)
				{
					// Polling is disabled only when the thread is not in the Running state. Then
					// shutdownDevice is set, and the thread gets 5 seconds to exit before it is
					// aborted and waited on for 5 more.
					if(((thrdDeviceMoniter.ThreadState & ThreadState.Running)== 0))
						stop();
					if((thrdDeviceMoniter.ThreadState & ThreadState.Unstarted) != ThreadState.Unstarted)
					{
						shutdownDevice.Set();
						if(!thrdDeviceMoniter.Join(5000))
						{
							bugHandler.Log(LogInfoLevel.Debug,"Aborting thread...","CyreZo");	
							thrdDeviceMoniter.Abort();
							thrdDeviceMoniter.Join(5000);
						}
						else
							bugHandler.Log(LogInfoLevel.Debug,"Thread terminated normally","CyreZo");	
					}
				}
			}
			catch(Exception e)
			{
				bugHandler.Log(e,"CyreZo");
			}
		}
		public void SuspendThread()
		{
			if(thrdDeviceMoniter != null)
				if(thrdDeviceMoniter.IsAlive == true)
					thrdDeviceMoniter.Suspend();
		}
		public void ResumeThread()
		{
			if(thrdDeviceMoniter != null)
				if(thrdDeviceMoniter.IsAlive == true)
					thrdDeviceMoniter.Resume();
		}
		#endregion
	}
}
