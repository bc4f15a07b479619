/*
 * Exposes string helpers to XSLT: backslash-escaping of single or double quotes, bounded
 * substrings, replacement and searching.
 */
using homegrown.util;

namespace homegrown.xml.xsl
{
	public class StringExtensionObject
	{
		public const string DefaultNamespaceUri = "urn:bm5web-string";

		public string escapeSingleQuotes( string s )
		{
			return s.Replace( "'", "\\'" );
		}
		
		public string escapeDoubleQuotes( string s )
		{
			return s.Replace( "\"", "\\\"" );
		}

		public string subString( string s, int start, int length) {
			if (s.Length < start)
				return "";

			// A range that runs past the end gives an empty string instead of an exception; for
			// example, length 5, start 3 and length 4 gives empty, since 7 > 5.
			if (s.Length < start + length)
				return "";

			return s.Substring(start, length);
		}

		public string replace(string s, string oldValue, string newValue) {
			// A null string is passed back as null rather than throwing.
			if (s == null)
				return s;

			return s.Replace(oldValue, newValue);
		}
		public int indexOf(string s, string key, int startIndex) {
			if (StringUtil.IsEmpty(s) || StringUtil.IsEmpty(key))
				return -1;

			return s.IndexOf(key, startIndex);
		}
	}
}
