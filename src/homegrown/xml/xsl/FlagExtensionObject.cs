/*
 * Exposes to XSLT a test of whether every bit of flag is set in flags.
 */
namespace homegrown.xml.xsl
{
	public class FlagExtensionObject
	{
		public const string DefaultNamespaceUri = "urn:bm5web-flag";

		public bool containsFlag( int flags, int flag )
		{
			return ( (flags & flag) == flag );
		}
	}
}
