/*
 * Fills an existing object's public properties from child elements of an XML element, matching
 * each property to the child named by its lowercased name. Enum, value-type and string properties
 * are set from converted text. A Hashtable property gets entries added to the instance it already
 * holds. Properties of other types are left unchanged, and text is converted according to each
 * element's type attribute, the layout Serializer writes.
 */
using System;
using System.Collections;
using System.Reflection; 
using System.Xml; 

namespace homegrown.xml
{ 

	/// <summary> 
	/// Lightweight XML Deserializer. Used instead of System.Xml.XmlSerializer, which dynamic generates a DLL. 
	/// </summary> 
	public class Deserializer
	{
		public static void DeSerializeObject(object o, XmlElement e) 
		{  
			PropertyInfo[] properties = o.GetType().GetProperties();
			for (int i=0; i<properties.GetLength(0); i++)
			{
				XmlElement ele = (XmlElement)e.SelectSingleNode(properties[i].Name.ToLower());
				if (ele != null)
				{DeSerializeProperty(o, properties[i], ele);}
			}        		    			
		}
		 
		public static void DeSerializeProperty(object o, PropertyInfo p, XmlElement e) 
		{ 
			if(p.Name.ToLower().Equals(e.Name)) 
			{ 
				if (p.PropertyType.IsEnum)
				{
					string val = new Element(e).Text;
					// int.Parse accepts only numeric text, the form Serializer writes, before
					// Enum.Parse maps that text to a member.
					int i = int.Parse(val);
					p.SetValue(o, Enum.Parse(p.PropertyType, val, true), null);
				}
				else if(p.PropertyType.IsValueType || p.PropertyType.ToString().Equals("System.String")) 
				{ 
					p.SetValue(o, DeSerializeValue(e), null); 
				} 
				else if(p.PropertyType.FullName.Equals("System.Collections.Hashtable")) 
				{
					// The property must already hold a Hashtable. Add throws on a key already
					// present, and every child node must be an element for the cast to succeed.
					Hashtable h = (Hashtable)p.GetValue(o, null);
					XmlNodeList nl = e.ChildNodes;
					for (int j = 0; j < nl.Count; j++)
					{ 
						Element child = new Element((XmlElement)nl[j]);
						h.Add(child.XmlElement.Name, DeSerializeValue(child.XmlElement)); 
					}  
				} 
			} 
		} 
		 
		public static object DeSerializeValue(XmlElement e) 
		{ 
			string baseValue = new Element(e).Text; 
			// GetAttribute yields an empty string when the attribute is missing, which reaches the
			// default branch and returns the raw text. A value-type property therefore needs a
			// matching type attribute for SetValue to accept the result.
			string t = e.GetAttribute("type"); 
			if(t != null) 
			{ 
				switch(t) 
				{ 
					case("System.Boolean"): 
						return bool.Parse(baseValue); 
					case("System.Int16"): 
						return short.Parse(baseValue); 
					case("System.Int32"): 
						return int.Parse(baseValue); 
					case("System.Int64"): 
						return long.Parse(baseValue); 
					case("System.Single"): 
						return Single.Parse(baseValue); 
					case("System.Double"): 
						return double.Parse(baseValue); 
					case("System.DateTime"): 
						return DateTime.Parse(baseValue); 
					case("System.String"): 
					default: 
						return baseValue; 
				} 
			} 
			return baseValue; 
		}
	}
}
