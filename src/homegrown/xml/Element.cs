/*
 * Wraps an XmlElement: most members forward straight to the wrapped node, and the implicit
 * conversion lets an Element be passed wherever an XmlElement is expected. On top of that come
 * text helpers that read and replace only the direct text children. It also offers XPath selection
 * that returns wrapped elements, text strings or lists of either, plus helpers to create, update,
 * remove and import child nodes. The Text getter keeps its result in a field that the setter
 * clears.
 */
using System;
using System.Xml;
using homegrown.text;


namespace homegrown.xml 
{
	 /// <summary>
	/// Eine Klasse von XmlElement 
	/// </summary>

	public class Element{ 

		/// <summary>
		/// The wrapped node. Every forwarding member dereferences it, so a wrapper around null
		/// throws NullReferenceException on first use.
		/// </summary>
		private XmlElement element;		

		public XmlElement XmlElement{

			get{return element;} 
			set {element = value;} 
		}								
		/// <summary>
		/// Maps a null Element to a null XmlElement instead of throwing.
		/// </summary>
		public static implicit operator XmlElement(Element e)
		{
			return (e == null) ? null : e.XmlElement;
		}
		public XmlAttributeCollection Attributes
		{				
			get {return element.Attributes; }
		}
		public string BaseURI
		{ 
			get { return element.BaseURI; }
		}
		public XmlNodeList ChildNodes
		{	 
			get { return element.ChildNodes; }
		}
		public XmlNode FirstChild
		{ 
			get { return element.FirstChild; }
		}
		public bool HasChildNodes
		{ 
			get { return element.HasChildNodes; }
		}
		public string InnerText
		{  
			get { return element.InnerText; } 
			set { element.InnerText = value; }
		}
		public string InnerXml
		{ 
			get { return element.InnerXml; } 
			set { element.InnerXml = value; }
		}
		public bool IsReadOnly
		{  
			get { return element.IsReadOnly; }
		}
		public XmlNode LastChild
		{ 
			get { return element.LastChild; }
		}
		public string LocalName
		{  
			get { return element.LocalName; }
		}
		public string Name
		{  
			get { return element.Name; }
		}
		public string NamespaceURI
		{ 
			get { return element.NamespaceURI; }
		}
		public XmlNode NextSibling
		{  
			get { return element.NextSibling; }
		}
		public XmlNodeType NodeType
		{ 
			get { return element.NodeType; }
		}
		public string OuterXml
		{  
			get { return element.OuterXml; }
		}
		public XmlDocument OwnerDocument
		{  
			get { return element.OwnerDocument; }
		}						
		public XmlNode ParentNode
		{ 
			get { return element.ParentNode; }
		}
		/// <summary>
		/// Builds a new wrapper on every call. With no parent it returns an Element around null
		/// rather than null, and the cast throws InvalidCastException when the parent is the
		/// document node.
		/// </summary>
		public Element ParentElement
		{ 
			get { return new Element((XmlElement)this.ParentNode); }
		}
		public string Prefix
		{ 
			get { return element.Prefix; }
			set { element.Prefix = value; }
		}
		public XmlNode PreviousSibling
		{ 
			get { return element.PreviousSibling; }
		}
		public string Value
		{ 
			get { return element.Value; }
			set { element.Value = value; }	
		}
		
		// ******************** XmlNode ******************************

		public XmlNode AppendChild(XmlNode newChild)
		{ 
			return element.AppendChild(newChild);
		}
		public XmlNode CloneNode(bool deep)
		{ 
			return element.CloneNode(deep); 
		}
		/// <summary>
		/// Same as CloneNode(false): copies the element and its attributes without children.
		/// </summary>
		public XmlNode CloneNode()
		{ 
			return element.CloneNode(false); 
		}
		public string GetNamespaceOfPrefix(string prefix)
		{ 
			return element.GetNamespaceOfPrefix(prefix); 
		}
		public string GetPrefixOfNamespace(string namespaceURI)
		{ 
			return element.GetPrefixOfNamespace(namespaceURI); 
		}
		public XmlNode InsertAfter(XmlNode newChild,XmlNode refChild)
		{ 
			return element.InsertAfter(newChild, refChild); 
		}
		public XmlNode InsertBefore(XmlNode newChild,XmlNode refChild)
		{ 
			return element.InsertBefore(newChild, refChild); 
		}
		public void Normalize()
		{ 
			element.Normalize();
		}
		public XmlNode PrependChild(XmlNode newChild)
		{ 
			return element.PrependChild(newChild); 
		}	
		public XmlNode RemoveChild(XmlNode oldChild)
		{ 
			return element.RemoveChild(oldChild);
		}
		public XmlNode ReplaceChild(XmlNode newChild, XmlNode oldChild)
		{ 
			return element.ReplaceChild(newChild, oldChild); 
		}
		public XmlNodeList SelectNodes(string xpath)
		{ 
			return element.SelectNodes(xpath); 
		}
		public XmlNodeList SelectNodes(string xpath,XmlNamespaceManager xnsman)
		{ 
			return element.SelectNodes(xpath,xnsman); 
		}
		public XmlNode SelectSingleNode(string xpath)
		{ 
			return element.SelectSingleNode(xpath); 
		}
		public XmlNode SelectSingleNode(string xpath,XmlNamespaceManager xnsman)
		{ 
			return element.SelectSingleNode(xpath,xnsman);
		}
		public void WriteContentTo(XmlWriter w)
		{ 
			element.WriteContentTo(w); 
		}
		public void WriteTo(XmlWriter w)
		{ 
			element.WriteTo(w); 
		}

		// ******************** XmlElement ******************************
		public bool HasAttributes
		{ 
			get { return element.HasAttributes; }
		}
		public bool IsEmpty
		{ 
			get { return element.IsEmpty; } 
		}

		public string GetAttribute(string name)
		{ 	
			return element.GetAttribute(name);
		}
		
		public string GetAttribute(string localName,string namespaceURI)
		{ 
			return element.GetAttribute(localName,namespaceURI); 
		}

		public XmlAttribute GetAttributeNode(string name)
		{ 
			return element.GetAttributeNode(name); 
		}

		public XmlAttribute GetAttributeNode(string localName,string namespaceURI)
		{ 
			return element.GetAttributeNode(localName,namespaceURI); 
		}

		public XmlNodeList GetElementsByTagName(string name)
		{ 
			return element.GetElementsByTagName(name); 
		}

		public XmlNodeList GetElementsByTagName(string localName ,string namespaceURI)
		{ 
			return element.GetElementsByTagName(localName,namespaceURI); 
		}

		public bool HasAttribute(string name)
		{ 
			return element.HasAttribute(name); 
		}

		public bool HasAttribute(string localName,string namespaceURI)
		{ 
			return element.HasAttribute(localName,namespaceURI); 
		}

		public void RemoveAll()
		{ 
			element.RemoveAll(); 
		}
		public void RemoveAllAttributes()
		{ 
			element.RemoveAllAttributes(); 
		}

		public void RemoveAttribute(string name)
		{ 
			element.RemoveAttribute(name); 
		}
		public void RemoveAttribute(string localName,string namespaceURI)
		{ 
			element.RemoveAttribute(localName,namespaceURI); 
		}
		public XmlNode RemoveAttributeAt(int index)
		{ 
			return element.RemoveAttributeAt(index); 
		}
		public XmlAttribute RemoveAttributeNode(XmlAttribute oldAttribute)
		{ 
			return element.RemoveAttributeNode(oldAttribute); 
		}
		public XmlAttribute RemoveAttributeNode(string localName,string namespaceURI)
		{ 
			return element.RemoveAttributeNode(localName,namespaceURI); 
		}
		public void SetAttribute(string name,string value)
		{ 
			element.SetAttribute(name,value); 
		}
		public void RemoveAttributeNode(string localName, string namespaceURI, string value)
		{ 
			element.SetAttribute(localName, namespaceURI, value);       
		}
		public void SetAttributeNode(XmlAttribute newAttribute)
		{ 
			element.SetAttributeNode(newAttribute); 
		}
		public void SetAttributeNode(string localName,string namespaceURI)
		{ 
			element.SetAttributeNode(localName,namespaceURI); 
		}

		/// <summary>
		/// Cache for Text; the empty string means not yet computed.
		/// </summary>
		private string text = "";				
		public string Text
		{
			get
			{
				// An element with no direct text produces an empty result, so it is scanned again
				// on every call.
				if (this.text == "")
				{
					// Only direct Text children are joined, not CDATA, whitespace or text inside
					// child elements: for <a>x<b>y</b>z</a> the result is xz.
					for (int i = 0; i < element.ChildNodes.Count; ++i)
					{
						if (element.ChildNodes.Item(i).NodeType == XmlNodeType.Text)
						{
							this.text += element.ChildNodes.Item(i).Value;
						}
					}
				}
				return this.text;
			}

			set
			{
				// The index moves on only when a child is kept, because removing one shifts the
				// later children down to index i.
				for (int i = 0; i < element.ChildNodes.Count; )
				{
					if (element.ChildNodes.Item(i).NodeType == XmlNodeType.Text)
					{
						element.RemoveChild(element.ChildNodes.Item(i));
					}
					else
					{
						i++;
					}
				}
				this.text = "";

				// The new text goes after any remaining child elements: setting q on <a>x<b/>z</a>
				// gives <a><b/>q</a>. OwnerDocument must not be null.
				element.AppendChild(element.OwnerDocument.CreateTextNode(value));
			}
		}
		
		/// <summary>
		/// Ordinal comparison of the two Text values; e must not be null.
		/// </summary>
		public bool TextMatches(Element e)
		{
			return this.Text.Equals(e.Text);
		}

		/// <summary>
		/// Returns null when the texts match. Otherwise it returns a new element with this
		/// element's name carrying e's text; CreateElement does not insert it, so the result is
		/// detached from any tree.
		/// </summary>
		public Element DiffElement(Element e)
		{
			if (!this.TextMatches(e))
			{
				Element result = new Element(element.OwnerDocument.CreateElement(this.Name));
				result.Text = e.Text;
				return result;
			}
			return null;
		}
		
		public Element(XmlElement e)
		{
			this.element = e;
		}

		/// <summary>
		/// Null means no match, which callers can tell apart from a matching element with empty
		/// text.
		/// </summary>
		public string SelectText(string xpath)
		{
			Element e = this.SelectElement(xpath);
			if (e == null)
			{
				return null;
			}
			else {
				return e.Text;
			}
		}

		public string SelectText(string xpath, XmlNamespaceManager xnsm)
		{
			Element e = this.SelectElement(xpath, xnsm);
			if (e == null)
			{
				return null;
			}
			else {
				return e.Text;
			}
		}

		/// <summary>
		/// Collects the Text of each match in document order into a StringList built with the
		/// unique flag.
		/// </summary>
		public StringList SelectTexts(string xpath, bool unique)
		{
			ElementList al = this.SelectElements(xpath);
			StringList result = new StringList(unique);
			foreach (Element e in al)
			{
				result.Add(e.Text);
			}
			return result;
		}

		public StringList SelectTexts(string xpath)
		{
			return this.SelectTexts(xpath, false);
		}
		
		public ElementList SelectElements(string xpath)
		{
			return new ElementList(this.element.SelectNodes(xpath));
		}

		public ElementList SelectElements(string xpath, XmlNamespaceManager xnsm)
		{
			return new ElementList(this.element.SelectNodes(xpath, xnsm));
		}

		public Element SelectElement(string xpath, XmlNamespaceManager xnsm)
		{
			// The cast throws InvalidCastException if the XPath selects a non-element node such as
			// an attribute or a text node.
			XmlElement e = (XmlElement) this.element.SelectSingleNode(xpath, xnsm);
			if (e != null) 
			{
				return new Element(e);
			}
			else {
				return null;
			}
		}

		public Element SelectElement(string xpath)
		{
			XmlElement e = (XmlElement) this.element.SelectSingleNode(xpath);
			if (e != null) 
			{
				return new Element(e);
			}
			else {
				return null;
			}
		}

		public Element CreateChild(string name)
		{
			return this.CreateChild(name, false);
		}

		/// <summary>
		/// With unique set, name is used as an XPath to find an existing child, and a new one is
		/// appended only on a miss. Without unique, a new child is always appended last.
		/// </summary>
		public Element CreateChild(string name, bool unique)
		{
			if (unique)
			{
				Element result = this.SelectElement(name);
				if (result == null)
				{
					return this.CreateChild(name);
				}
				else
				{
					return result;
				}
			}
			else
			{
				return new Element((XmlElement) element.AppendChild(element.OwnerDocument.CreateElement(name)));
			}
		}

		/// <summary>
		/// Does nothing for an element that is already detached.
		/// </summary>
		public void Remove()
		{
			if (element.ParentNode != null)
			{
				element.ParentNode.RemoveChild(element);
			}
		}

		/// <summary>
		/// The XPath navigator returns a number, string, boolean or node iterator, depending on the
		/// expression.
		/// </summary>
		public object Evaluate(string xpath)
		{
			return element.CreateNavigator().Evaluate(xpath);
		}

		/// <summary>
		/// Each match is removed from its own parent, which may lie deeper than this element when
		/// the path reaches further down.
		/// </summary>
		public void Remove(string path)
		{
			ElementList list = this.SelectElements(path);
			for (int i = 0; i < list.Count; i++)
			{
				list[i].Remove();
			}
		}

		/// <summary>
		/// path serves both as the XPath lookup and as the new element's name, so it must be a
		/// plain element name when no child matches: for title and v the result is
		/// &lt;title&gt;v&lt;/title&gt;.
		/// </summary>
		public Element UpdateOrCreateChild(string path, string v)
		{
			Element result = this.SelectElement(path);
			if (result == null) 
			{
				result = this.CreateChild(path);
				result.Text = v;
				this.AppendChild(result.XmlElement);
			}
			else
			{
				result.Text = v;
			}	
			return result;
		}			
		/// <summary>
		/// A null collection is ignored. Each item is cast to XmlNode and must belong to this
		/// element's document for AppendChild to accept it.
		/// </summary>
		public void AppendChilds(System.Collections.IEnumerable col)
		{
			if (col != null)
			{
				System.Collections.IEnumerator e = col.GetEnumerator();
				while(e.MoveNext())
				{
					this.AppendChild((XmlNode) e.Current);
				}
			}
		}

		/// <summary>
		/// Imports each node into this document first, so nodes from another document can be added;
		/// deep decides whether their subtrees are copied too. Nothing happens when the collection
		/// or OwnerDocument is null.
		/// </summary>
		public void AppendChildsFromDifferentDocument(System.Collections.IEnumerable col, bool deep)
		{
			if (col != null && this.OwnerDocument != null)
			{
				System.Collections.IEnumerator e = col.GetEnumerator();
				while(e.MoveNext())
				{
					this.AppendChild ( this.OwnerDocument.ImportNode( (XmlNode) e.Current, deep ));
				}
			}
		}

		/// <summary>
		/// True when every direct child is CDATA, a comment, text or whitespace, and also for an
		/// element with no children. Any child element, processing instruction or significant
		/// whitespace makes it false.
		/// </summary>
		public bool IsTextElement
		{
			get
			{
				foreach (XmlNode node in this.ChildNodes)
				{
					if (node.NodeType != XmlNodeType.CDATA
						&& node.NodeType != XmlNodeType.Comment
						&& node.NodeType != XmlNodeType.Text
						&& node.NodeType != XmlNodeType.Whitespace
					) {
						return false;
					}
				}
				return true;
			}
		}

	}
}
