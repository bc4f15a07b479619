/*
 * XmlTextWriter that writes no XML declaration and drops xmlns:xsd and xmlns:xsi attributes, such
 * as those the framework XmlSerializer adds to the root element.
 */
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace homegrown.xml.serialization
{
	public class LightXmlTextWriter : XmlTextWriter
	{
		/// <summary>
		/// Set when one of those attributes starts. Text written before the matching
		/// WriteEndAttribute is discarded, and that end call clears the flag.
		/// </summary>
		private bool _skip = false;
		public LightXmlTextWriter(TextWriter tw) : base(tw) {}
		public LightXmlTextWriter(System.IO.Stream s, Encoding encoding) : base(s, encoding){}
		public LightXmlTextWriter(string filename, Encoding encoding) : base(filename, encoding){}
		
		public override void WriteStartDocument(){}
		
		public override void WriteStartAttribute(string prefix, string localName, string ns)
		{
			if (prefix == "xmlns")
			{
				if (localName == "xsd" || localName == "xsi")
				{
					_skip = true;
					return;
				}
			}
			base.WriteStartAttribute(prefix, localName, ns);
		}

		public override void WriteString(string text)
		{
			if (_skip)
			{return;}
			base.WriteString(text);
		}

		public override void WriteEndAttribute()
		{
			if (_skip)
			{
				_skip = false;
				return;
			}
			base.WriteEndAttribute();
		}
	}
}
