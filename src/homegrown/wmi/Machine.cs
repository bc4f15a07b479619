/*
 * Reports facts about the host machine: CPU speed from the registry, memory figures from WMI
 * queries made through WMIUtil, the OS caption and service pack, installed .NET Framework folders
 * with their mscorlib versions, and restart or shutdown through the shutdown command. Most values
 * are cached in static fields, where zero or null means "not loaded yet", so a lookup that yields
 * zero or null runs again on the next access. The OS properties depend on getOS being called
 * first, because getOS is what sets noWMI when WMI is unavailable.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using homegrown.text;
using System.Management;
using homegrown.util;
using Microsoft.Win32;
namespace homegrown.wmi
{
	public class Machine
	{
		public Machine()
		{
		}
		/// <summary>
		/// Reads the ~MHz value of processor 0 once. A missing key, a missing value or any
		/// exception (the catch also swallows a failed cast) leaves the cache at 0, so the registry
		/// is read again on the next access.
		/// </summary>
		public static int CPUSpeed
		{
			get
			{
				if (cpuSpeed == 0)
				{
					try
					{
						RegistryKey RyKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0");
						if (RyKey != null)
						{
							cpuSpeed = (int) RyKey.GetValue("~MHz", 0);
						}
					}
					catch{}
				}
				return cpuSpeed;
			}
		}
		/// <summary>
		/// Takes the first row of Win32_ComputerSystem and caches the result once it is nonzero.
		/// Unlike CPUSpeed, exceptions from the query are not caught here.
		/// </summary>
		public static ulong TotalPhysicalRAM
		{
			get
			{
				if (ram == 0)
				{
					ManagementObjectCollection.ManagementObjectEnumerator moe = WMIUtil.QueryWMI("SELECT * From Win32_ComputerSystem").GetEnumerator();
					if (moe.MoveNext())
					{
						ManagementObject machineInfo = (ManagementObject) moe.Current;
						ram = (ulong) WMIUtil.GetWMIProperty(machineInfo, "TotalPhysicalMemory", 0);
					}
				}
				return ram;
			}
		}
		/// <summary>
		/// Not cached: every access runs a new query, and 0 is returned when no row comes back.
		/// </summary>
		public static ulong TotalVirtualRAM
		{
			get
			{
				ManagementObjectCollection.ManagementObjectEnumerator moe = WMIUtil.QueryWMI("SELECT * From Win32_OperatingSystem").GetEnumerator();
				if (moe.MoveNext())
				{
					ManagementObject machineInfo = (ManagementObject) moe.Current;
					return (ulong) WMIUtil.GetWMIProperty(machineInfo, "TotalVirtualMemorySize", 0);
				}
				else
				{
					return 0;
				}
			}
		}
		/// <summary>
		/// Not cached. WMI reports FreePhysicalMemory in kilobytes, whereas TotalPhysicalRAM is in
		/// bytes, so divide the total by 1024 before comparing the two.
		/// </summary>
		public static ulong AvailablePhysicalRAM
		{
			get
			{
				ManagementObjectCollection.ManagementObjectEnumerator moe = WMIUtil.QueryWMI("SELECT * From Win32_OperatingSystem").GetEnumerator();
				if (moe.MoveNext())
				{
					ManagementObject machineInfo = (ManagementObject) moe.Current;
					return (ulong) WMIUtil.GetWMIProperty(machineInfo, "FreePhysicalMemory", 0);
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Reads the file version of the assembly that holds System.Int32, which is the core
		/// library of the runtime the process is running on, and formats it as
		/// major.minor.build.private.
		/// </summary>
		public static string GetCurrentFrameworkVersion()
		{
			FileVersionInfo fv = FileVersionInfo.GetVersionInfo(typeof(Int32).Assembly.Location);
			return string.Format("{0}.{1}.{2}.{3}", fv.FileMajorPart, fv.FileMinorPart, fv.FileBuildPart, fv.FilePrivatePart);
		}
		
		/// <summary>
		/// This queries CIM_OperatingSystem rather than Win32_OperatingSystem. The value is not
		/// cached, and 0 is returned when no row comes back.
		/// </summary>
		public static ulong AvailableVirtualRAM
		{
			get
			{
				ManagementObjectCollection.ManagementObjectEnumerator moe = WMIUtil.QueryWMI("SELECT * From CIM_OperatingSystem").GetEnumerator();
				if (moe.MoveNext())
				{
					ManagementObject os = (ManagementObject) moe.Current;
					
					return (ulong) WMIUtil.GetWMIProperty(os, "FreeVirtualMemory", 0);
				}
				else
				{
					return 0;
				}
			}
		}
		
		/// <summary>
		/// -f forces running applications to close and -t 0 removes the delay. Process.Start
		/// returns at once and does not wait for the command to finish.
		/// </summary>
		public static void Restart()
		{
			Process.Start("shutdown", "-f -r -t 0");
		}
		
		public static void ShutDown()
		{
			Process.Start("shutdown", "-f -s -t 0");
		}
		
		/// <summary>
		/// The OS object is cached for the life of the process. It stays null, and is re-queried,
		/// only if the query returned no rows; where WMI is missing it is not queried again.
		/// </summary>
		private static ManagementObject getOS()
		{
			// Only NotImplementedException is caught here, so any other WMI failure propagates to
			// the property that called getOS.
			if (os == null && !noWMI)
			{
				try
				{
					ManagementObjectCollection.ManagementObjectEnumerator moe = WMIUtil.QueryWMI("SELECT * From Win32_OperatingSystem").GetEnumerator();
					if (moe.MoveNext())
					{
						os = (ManagementObject) moe.Current;
					}
				}
				catch (NotImplementedException)
				{
					// No WMI here (Mono): the OS answers come from Environment.OSVersion.
					noWMI = true;
				}
			}
			return os;
		}
		public static string OSVersion
		{
			get
			{
				// The first operand calls getOS, which may set noWMI, so the else-if below sees
				// the updated flag during the same call. When WMI is present but returns no row,
				// both branches are skipped, null is returned, and the next call tries again.
				if (osVersion == null && getOS() != null)
				{
					osVersion = (string) WMIUtil.GetWMIProperty(getOS(), "Caption", "Unknown");
				}
				else if (osVersion == null && noWMI)
				{
					osVersion = Environment.OSVersion.VersionString;
				}
				
				return osVersion;
				
			}
		}
		public static string OSServicePack
		{
			get
			{
				// The default "" counts as a loaded value, so an OS without a service pack is not
				// queried again. Only a null result is retried.
				if (osServicePack == null && getOS() != null)
				{
					osServicePack = (string) WMIUtil.GetWMIProperty(getOS(), "CSDVersion", "");
				}
				else if (osServicePack == null && noWMI)
				{
					osServicePack = Environment.OSVersion.ServicePack;
				}
				
				return osServicePack;
			}
		}
		public static string OSRoot
		{
			get
			{
				// If SystemRoot is not set, null is cached, so the variable is looked up again on
				// every access.
				if (osRoot == null)
				{
					osRoot = Environment.GetEnvironmentVariable("SystemRoot");
				}
				
				return osRoot;
			}
		}
		
		private static string getFrameWorkString(string directory)
		{
			StringBuilder asm = new StringBuilder();
			asm.Append(".Net Framework ");
			// LastIndexOf keeps the backslash, so a directory ending in "\v1" gives ".Net
			// Framework \v1\mscorlib=" followed by the version or by "not found".
			asm.Append(directory.Substring(directory.LastIndexOf("\\")));
			asm.Append("\\mscorlib=");
			string corePath = string.Format("{0}\\mscorlib.dll", directory);
			
			if (File.Exists(corePath))
			{
			    FileVersionInfo fv = FileVersionInfo.GetVersionInfo(corePath);
			    asm.Append(string.Format("{0}.{1}.{2}.{3}", fv.FileMajorPart, fv.FileMinorPart, fv.FileBuildPart, fv.FilePrivatePart));
			}
			else
			{
				asm.Append("not found");
			}
			
			return asm.ToString();
			
		}
		
		public static StringList Frameworks
		{
			get
			{
				// The list is built once for the life of the process. A Framework folder with no
				// subfolders yields a list whose only entry is "No .Net Framework found".
				if (frameWorks == null)
				{
					frameWorks = new StringList(true);
					
					string[] dirs = Directory.GetDirectories(string.Format("{0}\\Microsoft.NET\\Framework", OSRoot));
					if (dirs == null || dirs.Length == 0)
					{
						frameWorks.Add("No .Net Framework found");
					}
					
					foreach(string dir in dirs)
					{
						frameWorks.Add(getFrameWorkString(dir));
					}
				}
				
				return frameWorks;
			}
		}
		
		/// <summary>
		/// These caches use null or 0 as the "not loaded" marker, and noWMI stays true once it has
		/// been set.
		/// </summary>
		private static string osVersion = null;
		private static string osRoot = null;
		private static string osServicePack = null;
		private static ManagementObject os = null;
		private static bool noWMI = false;
		private static ulong ram = 0;
		private static StringList frameWorks = null;
		private static int cpuSpeed = 0;
	}
}
