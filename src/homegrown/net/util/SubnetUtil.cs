using System;
using System.Net;

namespace homegrown.net.util
{
	/// <summary>
	/// Utility class for managing subnet addresses. Subnet addresses comes in the
	/// format: a.b.c.d/netmask.bitcount
	/// (for example: 192.168.1.0/24).
	/// </summary>
	public class SubnetUtil {
		/// <summary>
		/// Given an IP string and a subnet string, determines if the IP string
		/// may be located in the subnet.
		/// </summary>
		/// <param name="ip">The IP address</param>
		/// <param name="subnetString">The subnet address</param>
		/// <returns>True if the IP string may be located in the subnet string -
		/// false if it is definitly not in the subnet or if there were problems
		/// determining this.</returns>
		public static bool Match(string ip, string subnetString) {
			byte[] subnet = null;
			byte[] netmask = null;
			bool result = false;
			try {
				parse(subnetString, out subnet, out netmask);
				result = match(ip, subnet, netmask);
			} catch {
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Given an IP string and a subnet byte array and a netmask byte array
		/// compares whether the IP string is in the subnet.
		/// </summary>
		/// <param name="ip"></param>
		/// <param name="subnet"></param>
		/// <param name="netmask"></param>
		/// <returns>True if the IP string is in the subnet subnet - false
		/// if it is definitly not in the subnet or if there were problems
		/// determining this.</returns>
		private static bool match(
			string ip, byte[] subnet, byte[] netmask) {
			bool result = true;
			try {
				byte[] realbits = IPAddress.Parse(ip).GetAddressBytes();
				// Loops over the address's own byte count. An IPv6 address against a 4-byte mask
				// runs past the mask and ends up false through the catch.
				for(int i = 0; i < realbits.Length && result != false; i++) {
					result = ((realbits[i] & netmask[i]) == (subnet[i] & netmask[i]));
				}
			} catch {
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Utility method for parsing a subnet string into the subnet byte array
		/// and the netmask byte array.
		/// </summary>
		/// <param name="subnetString">The subnet string to parse.</param>
		/// <param name="subnet">The subnet as byte array expressed in
		/// network byte order.</param>
		/// <param name="netmask">The netmask as byte array expressed in
		/// network byte order.</param>
		private static void parse(
			string subnetString, out byte[] subnet, out byte[] netmask) {
			string [] parts = subnetString.Split('/');
			subnet = IPAddress.Parse(parts[0]).GetAddressBytes();
			if (parts.Length > 1) {
				netmask = parseNetmask(parts[1]);
			} else {
				// With no "/" part the mask is all ones, so only that exact IPv4 address matches.
				netmask = new byte[4];
				netmask[0]= 255;
				netmask[1]= 255;
				netmask[2]= 255;
				netmask[3]= 255;
			}
		}

		/// <summary>
		/// Utility method for parsing netmask bits.
		/// </summary>
		/// <param name="netmask">The netmask string to parse
		/// (either bit or decimal expression).</param>
		/// <returns>The byte array version of the netmask in network byte order.
		/// </returns>
		private static byte[] parseNetmask(string netmask) {
			if (netmask.IndexOf(".") > 0) {
				return IPAddress.Parse(netmask).GetAddressBytes();
			} else {
				int bitCount = Int32.Parse(netmask);
				// Shifts of 32 or more are special-cased because C# masks a uint shift count to 5
				// bits, so >> 32 would act as >> 0. For example /24: ~(0xffffffff >> 24) =
				// 0xffffff00 → 255.255.255.0.
				uint bits = bitCount >= 32 ? 0xffffffff : ~(0xffffffff >> bitCount);
				byte[] res = new byte[4];
				res[0] = (byte)(bits >> 24);
				res[1] = (byte)(bits >> 16);
				res[2] = (byte)(bits >> 8);
				res[3] = (byte)bits;
				return res;
			}
		}
	}
}
