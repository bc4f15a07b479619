/*
 * Typed list of Element wrappers built on CollectionBase. AddList over an XmlNodeList wraps only
 * XmlElement nodes, so its Count can be lower than the node list's.
 */
using System.Collections;
using System.Xml;

namespace homegrown.xml
{
	public class ElementList : CollectionBase
	{
		#region ctors
		public ElementList(){}
		public ElementList(XmlNodeList nl)
		{
			AddList(nl);
		}
		#endregion

		public void Add(Element e)
		{
			List.Add(e);
		}

		public void Remove(Element e)
		{
			List.Remove(e);
		}

		public Element this[int index]
		{
			get
			{
				return (Element)List[index];
			}
		}

		public void AddList(ElementList el)
		{
			for(int i = 0; i < el.Count; i++)
			{Add(el[i]);}
		}

		public void AddList(XmlNodeList nl)
		{
			for(int i = 0; i < nl.Count; i++)
			{
				XmlNode n = nl[i];
				if (n is XmlElement)
				{Add(new Element((XmlElement)nl[i]));}
			}
		}
	}
}
