/*
 * Holds one language's translations as pairs of string id and text, loaded from an XML document.
 * The document's root carries lang and translatortype attributes, and its item children carry an
 * id. Depending on the translator type, each item's text comes from its value attribute or from
 * its element text, and SetValue writes back into the loaded document the same way. Lookups return
 * an empty string for a missing id.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Globalization;
using homegrown.util;
using homegrown.xml;
using homegrown.server;

namespace homegrown.globalization
{
	public class Translation
	{
		private Hashtable values=new Hashtable();
		private string key;
		private string language;
		
		public Translation(string key, Document doc)
		{
			this.key = key;
			LoadXml(doc);
		}
		/// <summary>
		/// The assembly's file location becomes the key.
		/// </summary>
		public Translation(Assembly assembly, Document doc) : this(assembly.Location, doc)
		{}

		private Document xmlDoc = null;
		private TranslatorType type;
		public TranslatorType Type{get{return type;}}

		public string AssemblyLocation{get{return key;}}
		
		public string Key {get{return key;}}
		public string Language {get{return language;}}
		public IEnumerable Items {get{return values;}}
		public Document XmlDoc{get{return xmlDoc;}}

		public string GetValue(string key)
		{
			if(values.ContainsKey(key))
				return (string)values[key];
			else
				return String.Empty;
		}

		/// <summary>
		/// Numeric ids are looked up by their invariant-culture string form; with includeErrorCode
		/// set, a found text is prefixed with M, StringUtil.FromInt(id, 4) and a colon, while an
		/// empty result comes back without a prefix.
		/// </summary>
		public string GetValue(int id, bool includeErrorCode)
		{
			string translation = GetValue(id.ToString(System.Globalization.CultureInfo.InvariantCulture));
			if(StringUtil.IsEmpty(translation)) return translation;
			if(!includeErrorCode) return translation;
			return String.Format("M{0}: {1}", StringUtil.FromInt(id,4), translation);
		}
		
		public string GetValue(int id)
		{
			return GetValue(id,false);
		}

		/// <summary>
		/// The dictionary is updated first, so if the type is neither Attribute nor Text, the new
		/// value stays in memory even though the exception is thrown before the value reaches the
		/// document.
		/// </summary>
		public void SetValue(string key, string value)
		{
			this.values[key] = value;

			// If we loaded a document
			if(this.xmlDoc!=null)
			{
				// Work with document
				Element element = xmlDoc.Root.SelectElement("item[@id='"+key+"']");
				if(element==null)
				{
					element = new Element(xmlDoc.CreateElement("item"));
					element.SetAttribute("id",key);
					xmlDoc.Root.AppendChild(element);
				}
				switch (this.Type)
				{
					case TranslatorType.Attribute:
						element.SetAttribute("value", value);
						break;
					case TranslatorType.Text:
						element.InnerText = value;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}
		public void SetValue(int id, string value)
		{
			this.SetValue(id.ToString(CultureInfo.InvariantCulture), value);
		}

		internal void LoadXml(Document doc)
		{
			xmlDoc = doc;
			language = doc.Root.GetAttribute("lang");
			string strType = doc.Root.GetAttribute("translatortype");
			if(!StringUtil.IsEmpty(strType))
			{
				try
				{
					// Parsing ignores case, and an unparseable translatortype is ignored so the
					// current type is kept.
					type = (TranslatorType)Enum.Parse(typeof(TranslatorType), strType, true);
				}
				catch{}
			}
			this.values.Clear();
			ElementList list = doc.Root.SelectElements("item");
			foreach(Element element in list)
			{
				// Hashtable.Add throws on a repeated id, so each item id must be unique in the
				// document.
				values.Add(element.GetAttribute("id"), this.type==TranslatorType.Attribute?element.GetAttribute("value"):element.Text);
			}
		}

		/// <summary>
		/// Only the dictionary changes; the loaded document keeps its old values.
		/// </summary>
		public void Override(Translation overrideTranslation)
		{
			foreach(DictionaryEntry entry in overrideTranslation.values)
			{
				string key = (string)entry.Key;
				string translation = (string)entry.Value;
				values[key] = translation;
			}
		}
	}
}
