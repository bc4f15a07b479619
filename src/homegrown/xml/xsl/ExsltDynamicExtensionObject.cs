using System.Xml.XPath; 
using System.Xml.Xsl; 

namespace homegrown.xml.xsl
{
	/// <summary> 
	/// Extension object that exposes EXSLT dynamic extension functionality to 
	/// users of the Framework. This Class can be used from Xsl to dynamic evaluation of XPath expressions. 
	/// </summary> 

	public class ExsltDynamicExtensionObject
	{ 
		/// <summary>
		/// XPath text is evaluated at run time from the current node of the context.
		/// </summary>
		public XPathNodeIterator evaluate(XPathNodeIterator context , string xpath) 
		{ 
			context.MoveNext();
			return context.Current.Select(xpath);
		} 
	}
}
