/*
 * An XmlDocument subclass that adds XPath helpers returning Element and ElementList wrappers, a
 * property that manages the XML declaration and its encoding, tracking of the file it was loaded
 * from, and static factories that load from a file, a stream or text. Each new instance disables
 * external resolution and starts with an ISO-8859-1 declaration as its first child, ahead of any
 * root element.
 */
using System;
using System.IO;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace homegrown.xml
{
	/// <summary>Ein XmlDocument, mit dem XPath Anfragen direkt möglich sind</summary>
	public class Document : XmlDocument
	{
		private string fileName = "";
		private XmlDeclaration declaration = null;
		private Element root = null;

		public Element Root
		{
			get
			{
				// The wrapper is created on first access and then cached, so it keeps pointing at
				// the root element that existed at that moment.
				if (root == null)
					root = new Element(this.DocumentElement);
				return root;
			}
		}

		/// <summary>Der Name der Datei, falls von der Festplatte geladen.</summary>
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		/// <summary>Der Name des Pfads, falls von der Festplatte geladen.</summary>
		public string Path
		{
			// Returns the text before the last backslash: "C:\data\a.xml" gives "C:\data". A name
			// without a backslash makes Substring throw.
			get { return fileName.Substring(0, fileName.LastIndexOf("\\")); }
		}
	
		public string Xml
		{
			get
			{
				return this.OuterXml;
			}
			// Setting replaces the whole document content through LoadXml.
			set { LoadXml(value); }
		}

		public string Encoding
		{
			get
			{
				// The getter can change the document. When the cached declaration is missing or no
				// longer attached, for example after a reload, it adopts a leading declaration or
				// inserts a new ISO-8859-1 one.
				if(declaration == null || declaration.ParentNode != this)
				{
					if(this.ChildNodes.Count > 0)
					{
						if(this.ChildNodes[0] is XmlDeclaration)
							declaration = (XmlDeclaration)this.ChildNodes[0];
						else
						{
							declaration = CreateXmlDeclaration("1.0", "ISO-8859-1", "");
							// When there is no root, the null reference node makes InsertBefore
							// append at the end.
							this.InsertBefore(declaration, DocumentElement);
						}
					}
					else
					{
						declaration = CreateXmlDeclaration("1.0", "ISO-8859-1", "");
						this.AppendChild(declaration);
					}
				}
				return declaration.Encoding;
			}
			set
			{
				// Only a declaration in first position is replaced; the new one is placed before
				// the root.
				if(this.ChildNodes.Count > 0 && this.ChildNodes[0] is XmlDeclaration)
					this.RemoveChild(this.ChildNodes[0]);
				declaration = CreateXmlDeclaration("1.0", value, "");
				this.InsertBefore(declaration, DocumentElement);
			}
		}

		public Document()
		{
			// With no resolver, external DTDs and entities are not fetched during loading.
			XmlResolver = null;
            // Set through the property so the declaration exists before any root element is added.
            Encoding = "ISO-8859-1";
		}

		public Document(string name) : this()
		{
			// The declaration from this() precedes the new root element.
			CreateDocumentElement(name);
		}

        public XmlElement CreateDocumentElement(string name)
		{
			XmlElement n = CreateElement(name);
			AppendChild(n);
			return n;
		}
        public void LoadFromFile(string n)
        {
            Load(n);
            // The file name is recorded only after Load succeeds; a failed load leaves it
            // unchanged.
            fileName = n;
        }

        public Element SelectElement(string xpath)
		{
			XmlNode node = SelectSingleNode(xpath);
			// Matches that are not elements, such as attributes or text nodes, yield null.
			if(node != null && node is XmlElement)
				return new Element((XmlElement)node);
			else
				return null;
		}

        public ElementList SelectElements(string xpath)
		{
			return new ElementList(SelectNodes(xpath));
		}

        public XmlNode ImportString(string v)
		{
			// The text is parsed in a separate document, and a deep copy is imported, because
			// nodes cannot move between documents otherwise. The returned node belongs to this
			// document but is not inserted.
			Document doc = new Document();
			doc.Xml = v;
			return ImportNode(doc.DocumentElement, true);
		}

        public Element Diff(Element e1,
            Element e2)
		{
			return e1.DiffElement(e2);
		}
		
		public XmlElement Diff(XmlElement originalElement,
			XmlElement newElement)
		{
			Element orig = new Element(originalElement);
			Element mod = new Element(newElement);
			Element diff = Diff(orig, mod);
			// When the diff yields no element, null is passed on.
			if(diff != null)
				return diff.XmlElement;
			else
				return null;
		}

		/// <summary>
		/// Create a copy of the Element e
		/// </summary>
		/// <param name="e">The Element to copy</param>
		/// <returns>The new created / copies Element</returns>
        public Element ImportElement(Element e)
		{
			return new Element((XmlElement)ImportNode(e.XmlElement, true));
		}

        public static bool IsValid(string xmlSource)
		{
			try
			{
				// The argument is treated as a path when such a file exists and as XML text
				// otherwise; any exception during loading counts as invalid.
				if(File.Exists(xmlSource))
					LoadFile(xmlSource);
				else
					LoadText(xmlSource);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public static Document LoadFile(string fileName)
		{
			Document doc = new Document();
			doc.LoadFromFile(fileName);
			return doc;
		}

		public static Document LoadStream(Stream s)
		{
			Document doc = new Document();
			doc.Load(s);
			return doc;
		}

		public static Document LoadText(string s)
		{	
			Document doc = new Document();
			doc.Xml = s;
			return doc;
		}
	}
}
