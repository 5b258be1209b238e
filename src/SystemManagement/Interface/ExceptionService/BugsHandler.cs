/*
 * Declares callback delegate types and a log-level enum, and provides one shared logger that
 * appends lines to CyreZo.log in the application's base directory. Every public Log overload maps
 * its arguments to a level name, a source and a message, then hands them to the private write
 * method. Write locks the logger instance, so concurrent callers append whole lines one at a time.
 */
using System;
using System.IO;

namespace CyreZo
{
          public delegate void DeviceNotInstalledDelegate(string Message);
          public delegate void DeviceUnsupportedDelegate(string Message);
          public delegate void PluginsRemovedDelegate(string Message);

  public delegate void StopSMSThreadsDelegate(bool blnStop);

	public delegate void ActivityOccurredDelegate(int code, string message);
	public delegate void PowerStateChangedDelegate(int code, string message, ref bool cancel);

	public enum LogInfoLevel
	{
		Info,
		Debug,
		NORMAL
	}

	/// <summary>
	/// Appends time-stamped lines to the log file beside the program.
	/// </summary>
	public class BugsHandler
	{
		private static readonly BugsHandler instance = new BugsHandler();
		private string logFile;

		private BugsHandler()
		{
			logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyreZo.log");
		}

		public static BugsHandler Instance
		{
			get
			{
				return instance;
			}
		}

		public void Log(LogInfoLevel level, string message, string source)
		{
			write(level.ToString(), source, message);
		}

		public void Log(Exception e, string source)
		{
			write("Error", source, e.ToString());
		}

		/// <summary>
		/// The flag picks Critical or Error, and the source is empty, so a line reads like
		/// "Critical : ...".
		/// </summary>
		public void Log(Exception e, bool isCritical)
		{
			write(isCritical ? "Critical" : "Error", "", e.ToString());
		}

		public void Log(string message)
		{
			write(LogInfoLevel.Info.ToString(), "", message);
		}

		private void write(string level, string source, string message)
		{
			lock(this)
			{
				try
				{
					// An IOException silently drops that line, while any other exception reaches
					// the caller.
					File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")
						+ " " + level + " " + source + ": " + message + Environment.NewLine);
				}
				catch(IOException)
				{
				}
			}
		}
	}
}
