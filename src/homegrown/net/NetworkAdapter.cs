/*
 * Wraps one network adapter found through WMI: each Win32_NetworkAdapterSetting association yields
 * an instance whose Init follows the association's Element and Setting paths to the adapter object
 * and its configuration object. Getters read single properties from those two objects on first use
 * and cache them, so values reflect the moment they were first read. SetDhcp, SetDns and SetStatic
 * call WMI methods on the configuration object and then rerun Init, which clears part of the cache
 * and queries both objects again. GetNetworkAdapters keeps one static list of these instances.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Management;
using homegrown.util;

namespace homegrown.net
{
	public class NetworkAdapter
	{
		#region network adapters
		/// <summary>
		/// The list is shared by all callers. It is built on the first call and rebuilt only when
		/// refresh is true, so later calls return the same adapter objects with their cached
		/// values.
		/// </summary>
		private static NetworkAdapterList networkAdapters;
		public static NetworkAdapterList GetNetworkAdapters(bool refresh)
		{
			if (networkAdapters == null || refresh)
			{
				networkAdapters = new NetworkAdapterList();
				foreach (ManagementObject mo in WMIUtil.QueryWMI("SELECT * From Win32_NetworkAdapterSetting"))
				{
					networkAdapters.Add(new NetworkAdapter(mo));
				}
			}
			
			return networkAdapters;
		}
		#endregion

		#region adapter info

		/// <summary>
		/// Holds the Win32_NetworkAdapter object found by Init; the getters from Type through
		/// ProductName read from it.
		/// </summary>
		private ManagementObject adapterInfo;
		
		private string name;
		private string caption;
		private string description;
		private string macAddress;
		private string manufacturer;
		private string productName;
		private uint index;
		private string[] ip;
		private bool ipEnabledChecked;
		private bool ipEnabled;
		private string[] subnet;

		/// <summary>
		/// Unknown also means "not yet read", so a value that fails to parse or parses to Unknown
		/// is looked up again on every get.
		/// </summary>
		private NetworkAdapterType type = NetworkAdapterType.Unknown;
		private NetworkAdapterState state = NetworkAdapterState.Unknown;
		
		public NetworkAdapterType Type
		{
			get 
			{
				if (type == NetworkAdapterType.Unknown && adapterInfo != null)
				{
					try
					{
						string typeId = WMIUtil.GetWMIProperty(adapterInfo, "AdapterTypeID", "-1").ToString();
						// Enum.Parse accepts a numeric string, so an id with no named member still
						// yields that raw value instead of failing.
						type = (NetworkAdapterType)Enum.Parse(typeof(NetworkAdapterType), typeId, true);
					}
					catch {}
				}
				return type; 
			}
		}
		
		public NetworkAdapterState State
		{
			get 
			{ 
				if (state == NetworkAdapterState.Unknown && adapterInfo != null)
				{
					try
					{
						string stateId = WMIUtil.GetWMIProperty(adapterInfo, "NetConnectionStatus", "-1").ToString();
						state = (NetworkAdapterState)Enum.Parse(typeof(NetworkAdapterState), stateId, true);
					}
					catch {}
				}
				return state; 
			}
		}
		
		/// <summary>
		/// Like the other string getters, null means not read yet: the value is fetched once and
		/// cached, and InitConfig does not clear it.
		/// </summary>
		public string Name
		{
			get 
			{
				if (name == null &&	adapterInfo != null)
				{
					name = (string)WMIUtil.GetWMIProperty(adapterInfo, "Name", null);
				}
				return name; 
			}
		}
		
		public string Caption
		{
			get 
			{
				if (caption == null && adapterInfo != null)
				{
					caption = (string)WMIUtil.GetWMIProperty(adapterInfo, "Caption", null);
				}
				return caption; 
			}
		}
		
		public uint Index
		{
			get 
			{ 
				// Zero is the unread marker, so an adapter whose WMI index really is 0 is queried
				// again on each get.
				if (index == 0 && adapterInfo != null)
				{
					index = (uint)WMIUtil.GetWMIProperty(adapterInfo, "Index", null);
				}
				return index;
			}
		}
		
		public string Description
		{
			get 
			{
				if (description == null && adapterInfo != null)
				{
					description = (string)WMIUtil.GetWMIProperty(adapterInfo, "Description", null);
				}
				return description; 
			}
		}
		
		public string MacAddress
		{
			get 
			{
				if (macAddress == null && adapterInfo != null)
				{
					macAddress = (string)WMIUtil.GetWMIProperty(adapterInfo, "MACAddress", null);
				}
				return macAddress; 
			}
		}
		
		public string Manufacturer
		{
			get 
			{ 
				if (manufacturer == null && adapterInfo != null)
				{
					manufacturer = (string)WMIUtil.GetWMIProperty(adapterInfo, "Manufacturer", null);
				}
				return manufacturer;
			}
		}
		
		public string ProductName
		{
			get 
			{
				if (productName == null && adapterInfo != null)
				{
					productName = (string)WMIUtil.GetWMIProperty(adapterInfo, "ProductName", null);
				}
				return productName; 
			}
		}
		
		
#endregion

		#region adapter config

		private string configName;
		private string dataBasePath;
		private string[] defaultGateway;
		private bool dhcpEnabled;
		private bool dhcpEnabledChecked;
		private string dhcpServer;
		private string dnsDomain;
		private string[] dnsServer;
		
		/// <summary>
		/// Holds the Win32_NetworkAdapterConfiguration object found by Init; every getter in this
		/// region and every Set method uses it.
		/// </summary>
		private ManagementObject configInfo;

		/// <summary>
		/// Caches the whole IPAddress array but returns only its first entry, or "" when the array
		/// is null or empty; DefaultGateWay and SubNet follow the same pattern.
		/// </summary>
		public string IpAddresses
		{
			get
			{
				if (ip == null
						&& configInfo != null)
				{
					ip = (string[])WMIUtil.GetWMIProperty(configInfo, "IPAddress", null);
				}
				if (ip == null || ip.Length <= 0)
				{
					return "";
				}
				else
				{
					return ip[0];
				}
			}
		}
		
		public bool IpEnabled
		{
			get 
			{ 
				// A separate checked flag is needed because false is both the default and a real
				// answer; DhcpEnabled works the same way.
				if (!ipEnabledChecked
						&& configInfo != null)
				{
					ipEnabled = (bool)WMIUtil.GetWMIProperty(configInfo, "IPEnabled", null);
					ipEnabledChecked = true;
				}
				return ipEnabled;
			}
		}
		
		public string DefaultGateWay
		{
			get
			{
				if (defaultGateway == null
						&& configInfo != null)
				{
					defaultGateway = (string[])WMIUtil.GetWMIProperty(configInfo, "DefaultIPGateway", null);
				}
				if (defaultGateway == null || defaultGateway.Length <= 0)
				{
					return "";
				}
				else
				{
					return defaultGateway[0];
				}
			}
		}
		
		public string SubNet
		{
			get
			{
				if (subnet == null
						&& configInfo != null)
				{
					subnet = (string[])WMIUtil.GetWMIProperty(configInfo, "IPSubnet", null);
				}
				if (subnet == null || subnet.Length <= 0)
				{
					return "";
				}
				else
				{
					return subnet[0];
				}
			}
		}
		
		public string ConfigName
		{
			get
			{
				if (configName == null
						&& configInfo != null)
				{
					configName = (string)WMIUtil.GetWMIProperty(configInfo, "Caption", null);
				}
				return configName; 
			}
		}
		
		public string DataBasePath
		{
			get
			{
				if (dataBasePath == null
						&& configInfo != null)
				{
					dataBasePath = (string)WMIUtil.GetWMIProperty(configInfo, "DatabasePath", null);
				}
				return dataBasePath; 
			}
		}
		
		public bool DhcpEnabled
		{
			get
			{
				if (!dhcpEnabledChecked
						&& configInfo != null)
				{
					dhcpEnabled = (bool)WMIUtil.GetWMIProperty(configInfo, "DHCPEnabled", null);
					dhcpEnabledChecked = true;
				}
				return dhcpEnabled; 
			}
		}
		
		public string DhcpServer
		{
			get
			{
				if (dhcpServer == null
						&& configInfo != null)
				{
					dhcpServer = (string)WMIUtil.GetWMIProperty(configInfo, "DHCPServer", null);
				}
				return dhcpServer; 
			}
		}

		public string[] DnsServer
		{
			get
			{
				if (dnsServer == null
						&& configInfo != null)
				{
					dnsServer = (string[])WMIUtil.GetWMIProperty(configInfo, "DNSServerSearchOrder", null);
				}
				return dnsServer; 
			}
		}
		
		public string DnsDomain
		{
			get
			{
				if (dnsDomain == null
						&& configInfo != null)
				{
					dnsDomain = (string)WMIUtil.GetWMIProperty(configInfo, "DNSDomain", null);
				}
				return dnsDomain; 
			}
		}
		
		
#endregion
		public override String ToString()
		{
			return Name;
		}
		
		#region adapter actions
		//Enable net device
		private void Enable()
		{
			if (adapterInfo != null)
			{
				adapterInfo.InvokeMethod("Enable", null);
			}
		}
		//Disable net device
		private void Disable()
		{
			if (adapterInfo != null)
			{
				adapterInfo.InvokeMethod("Disable", null); 
			}
		}
		
		/// <summary>
		/// Switches the adapter to DHCP and renews the lease, allowing each call 90 seconds (0
		/// days, 0 h, 1 min, 30 s). Init then queries the objects again so that getters read fresh
		/// values. This needs Init to have found configInfo.
		/// </summary>
		public void SetDhcp()
		{
			ManagementBaseObject setIP = configInfo.GetMethodParameters("EnableDHCP");
			configInfo.InvokeMethod("EnableDHCP", setIP, new InvokeMethodOptions(null, new TimeSpan(0,0,1,30)));
			setIP = configInfo.GetMethodParameters("RenewDHCPLease");
			configInfo.InvokeMethod("RenewDHCPLease", setIP, new InvokeMethodOptions(null, new TimeSpan(0,0,1,30)));
			Init();
		}
		
		/// <summary>
		/// Replaces the DNS server search order with dns as given, then reruns Init.
		/// </summary>
		public void SetDns(string[] dns)
		{
			ManagementBaseObject setDNS = configInfo.GetMethodParameters("SetDNSServerSearchOrder");
			setDNS["DNSServerSearchOrder"] = dns;
			configInfo.InvokeMethod("SetDNSServerSearchOrder", setDNS, null);
			Init();
		}
		
		/// <summary>
		/// Sets one address and mask through EnableStatic, then one default gateway through
		/// SetGateways; each array holds a single entry.
		/// </summary>
		public void SetStatic(string ip, string subnet, string standardGateway)
		{
			ManagementBaseObject setIP = configInfo.GetMethodParameters("EnableStatic");
			setIP["IPAddress"] = new String[]{ip};
			setIP["SubnetMask"] = new String[]{subnet};
			configInfo.InvokeMethod("EnableStatic", setIP, null);

			setIP = configInfo.GetMethodParameters("SetGateways");
			setIP["DefaultIPGateway"] = new String[]{standardGateway};
			configInfo.InvokeMethod("SetGateways", setIP, null);
			Init();
		}
#endregion

	#region init info
		/// <summary>
		/// Clears only IP, subnet, gateway, DNS server, DNS domain and the two checked flags;
		/// configName, dataBasePath, dhcpServer and all adapter-info fields keep their cached
		/// values.
		/// </summary>
		private void InitConfig()
		{
			dhcpEnabledChecked = false;
			ipEnabledChecked = false;
			ip = null;
			subnet = null;
			dnsServer = null;
			defaultGateway = null;
			dnsDomain = null;
		}
		
		private void Init()
		{
			InitConfig();
			
			if (setting != null)
			{
				// Element holds a WMI object path ending in a key such as
				// Win32_NetworkAdapter.DeviceID="1". The text after the last '.', DeviceID="1",
				// becomes the WHERE clause.
				string whereClause = WMIUtil.GetWMIProperty(setting, "Element", null).ToString();
				whereClause = whereClause.Substring(whereClause.LastIndexOf(".") + 1);
			
				
				// Only the first match is kept. If none matches, adapterInfo keeps its earlier
				// value, which is null on the first Init.
				foreach (ManagementObject mo in WMIUtil.QueryWMI(string.Format("SELECT * FROM Win32_NetworkAdapter WHERE {0}", whereClause)))
				{
					adapterInfo = mo;
					break;
				}
			
			
				// Setting is turned into a key clause by the same step, this time pointing at the
				// configuration object.
				whereClause = WMIUtil.GetWMIProperty(setting, "Setting", null).ToString();
				whereClause = whereClause.Substring(whereClause.LastIndexOf(".") + 1);
			
				foreach (ManagementObject mo in WMIUtil.QueryWMI(string.Format("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE {0}", whereClause)))
				{
					configInfo = mo;
					break;
				}
			}
		}
#endregion
		
		/// <summary>
		/// Holds the Win32_NetworkAdapterSetting association this adapter was built from; Init
		/// reads it, so the constructor must assign it first.
		/// </summary>
		private ManagementObject setting;
		
		public NetworkAdapter(ManagementObject setting)
		{
			this.setting = setting;
			Init();
		}
	}
}
