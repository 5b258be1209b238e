namespace CyreZo
{
          public delegate void DeviceNotInstalledDelegate(string Message);
          public delegate void DeviceUnsupportedDelegate(string Message);
          public delegate void PluginsRemovedDelegate(string Message);

  public delegate void StopSMSThreadsDelegate(bool blnStop);
}
