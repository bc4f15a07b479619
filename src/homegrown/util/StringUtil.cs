using System;
using System.Security.Cryptography;
using System.Text;
using homegrown.text;

namespace homegrown.util
{
	/// <summary>
	/// String helpers; conversions go through StringConverter, with a default where it would throw.
	/// </summary>
	public static class StringUtil
	{
		public static bool IsEmpty(this string s)
		{
			return StringConverter.IsEmpty(s);
		}

		/// <summary>
		/// A hash of the string that is the same on every run and every machine (the first four
		/// bytes of its UTF-8 MD5), so it can key names in lists and in serialized data.
		/// </summary>
		public static int Get11Hashcode(string s)
		{
			using (MD5 md5 = MD5.Create())
			{
				return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(s)), 0);
			}
		}

		public static int ToInt32(string s)
		{
			return StringConverter.ToInt32(s);
		}

		public static int ToInt32(string s, int defaultValue)
		{
			try
			{
				return IsEmpty(s) ? defaultValue : StringConverter.ToInt32(s);
			}
			catch (StringConverterException)
			{
				return defaultValue;
			}
		}

		public static double ToDouble(string s, double defaultValue)
		{
			try
			{
				return IsEmpty(s) ? defaultValue : StringConverter.ToDouble(s);
			}
			catch (StringConverterException)
			{
				return defaultValue;
			}
		}

		public static bool ToBool(string s, bool defaultValue)
		{
			try
			{
				return IsEmpty(s) ? defaultValue : StringConverter.ToBool(s);
			}
			catch (StringConverterException)
			{
				return defaultValue;
			}
		}

		public static string FromInt(int v, int digits)
		{
			return StringConverter.FromInt(v, digits);
		}

		/// <summary>
		/// The text between the first start mark at or after startIndex and the next end mark, or
		/// null if either is missing.
		/// </summary>
		public static string GetStringBetween(string s, string start, string end, int startIndex)
		{
			int from = s.IndexOf(start, startIndex, StringComparison.Ordinal);
			if (from < 0)
				return null;
			from += start.Length;
			int to = s.IndexOf(end, from, StringComparison.Ordinal);
			if (to < 0)
				return null;
			return s.Substring(from, to - from);
		}

		public static string GetStringBetween(string s, string start, string end)
		{
			return GetStringBetween(s, start, end, 0);
		}

		/// <summary>
		/// Every text between a start mark and the following end mark, in order.
		/// </summary>
		public static StringList GetStringsBetween(string s, string start, string end)
		{
			StringList result = new StringList();
			int index = 0;
			string found;
			while ((found = GetStringBetween(s, start, end, index)) != null)
			{
				result.Add(found);
				index = s.IndexOf(start, index, StringComparison.Ordinal) + start.Length + found.Length + end.Length;
			}
			return result;
		}

		/// <summary>
		/// Splits "Type, Assembly" into its parts; assemblyName is null when no assembly is named.
		/// </summary>
		public static void SplitFQTypeName(string fqName, out string assemblyName, out string typeName)
		{
			int comma = fqName.IndexOf(',');
			if (comma < 0)
			{
				assemblyName = null;
				typeName = fqName.Trim();
				return;
			}
			typeName = fqName.Substring(0, comma).Trim();
			assemblyName = fqName.Substring(comma + 1).Trim();
		}
	}
}
