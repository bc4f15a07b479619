using System.Management;

namespace homegrown.util
{
	/// <summary>
	/// Runs WMI queries and reads properties of their results.
	/// </summary>
	public static class WMIUtil
	{
		public static ManagementObjectCollection QueryWMI(string query)
		{
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
			{
				return searcher.Get();
			}
		}

		/// <summary>
		/// The property's value, or defaultValue if it is null or the object has no such property.
		/// </summary>
		public static object GetWMIProperty(ManagementBaseObject o, string name, object defaultValue)
		{
			try
			{
				return o[name] ?? defaultValue;
			}
			catch (ManagementException)
			{
				return defaultValue;
			}
		}
	}
}
