/*
 * Reads and writes named text values kept in child elements of a wrapped XML element, and caches
 * each child it locates in a Hashtable keyed by the requested name. All typed getters go through
 * GetValue and return the caller's default when the text is empty. SetValue updates a cached or
 * found child in place and otherwise creates one. Clear empties the cache before removing the XML
 * content, so no cached element outlives its node.
 */
using System;
using System.Xml;
using System.Collections;
using homegrown.util;
using homegrown.text;

namespace homegrown.xml
{
	public class ConfigElement: Element
	{
		/// <summary>
		/// Maps each requested name to the Element found or created for it. Only hits are stored,
		/// so a missing name is searched again on every call.
		/// </summary>
		private Hashtable index = new Hashtable();

		#region ctors
		public ConfigElement(XmlElement e): base(e){}
		#endregion

		#region public methods
		public void Clear() 
		{
			lock (index.SyncRoot)
			{
				index.Clear();
			}
			XmlElement.RemoveAll();
		}

		/// <summary>
		/// Collects the names of element children only, in document order. Text and comment nodes
		/// are skipped, and repeated names are kept.
		/// </summary>
		public StringList GetNames()
		{
			XmlNodeList nl = XmlElement.ChildNodes;
			StringList sl = new StringList();
			foreach(XmlNode node in nl)
			{
				if (node is XmlElement)
				{sl.Add(node.Name);}
			}
			return sl;
		}
		#region getter/setter
		public string GetValue(string name) 
		{
			if (index.ContainsKey(name))
			{
				lock(index.SyncRoot)
				{
					return ((Element)index[name]).Text;
				}
			}
			Element e = SelectElement(name);
			if (e != null)
			{
				lock(index.SyncRoot)
				{
					index[name] = e;
					return e.Text;
				}
			} 
			return "";
		}

		
		public int GetInt32Value(string name) 
		{
			return GetInt32Value(name, 0);
		}
		public int GetInt32Value(string name, int defaultValue) 
		{
			string val = GetValue(name);
			if (StringUtil.IsEmpty(val))
			{return defaultValue;}
			return StringUtil.ToInt32(val, defaultValue);
		}

		public bool GetBoolValue(string name) 
		{
			return GetBoolValue(name, false);
		}
		public bool GetBoolValue(string name, bool defaultValue) 
		{
			string val = GetValue(name);
			if (StringUtil.IsEmpty(val))
			{return defaultValue;}
			return StringUtil.ToBool(val, defaultValue); 
		}

		/// <summary>
		/// Empty text returns defaultValue unchanged. Other text goes to Enum.Parse with case
		/// ignored, so "red" matches a member Red, and an unknown name throws instead of falling
		/// back to the default.
		/// </summary>
		public object GetEnumValue(string name, Type enumType, object defaultValue) 
		{
			string val = GetValue(name);
			if (StringUtil.IsEmpty(val))
			{return defaultValue;}
			return Enum.Parse(enumType, val, true); 
		}
 
		public double GetDoubleValue(string name) 
		{
			return GetDoubleValue(name, 0.0);
		}
		public double GetDoubleValue(string name, double defaultValue) 
		{
			string val = GetValue(name);
			if (StringUtil.IsEmpty(val))
			{return defaultValue;}
			return StringUtil.ToDouble(val, defaultValue); 
		}
		

		/// <summary>
		/// Calls GetValue first so an existing child gets cached, then either writes its Text or
		/// creates the child. The inner lock on the same object re-enters rather than blocking.
		/// </summary>
		public void SetValue(string name, string v) 
		{
			GetValue(name);
			lock (index.SyncRoot)
			{
				if (index.ContainsKey(name))
				{
					((Element)index[name]).Text = v; 
				}
				else
				{
					Element e = CreateChild(name, true);
					e.Text = v; 
					lock (index.SyncRoot)
					{
						index[name] = e;
					}
				}
			}
		}
		#endregion
		#endregion
	}
}
