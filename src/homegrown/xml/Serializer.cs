/*
 * Writes an object's public properties as child elements of an element named after its lowercased
 * type name, and tags each child with the property's type and name. Enums become their integer
 * text, value types and strings their ToString text, and Hashtable entries become nested elements.
 * Deserializer reads this layout back.
 */
using System;
using System.Collections;
using System.Reflection; 
using System.Xml; 

namespace homegrown.xml
{ 
	 public class Serializer
	 { 
		 public static XmlElement SerializePropertyInfo(object o, PropertyInfo p, XmlDocument doc) 
		 { 
			 XmlElement returnVal = doc.CreateElement(p.Name.ToLower());			  
			 returnVal.SetAttribute("type", p.PropertyType.FullName);
			 returnVal.SetAttribute("name", p.Name);
			 // The number is written, not the member name, which is the text Deserializer's
			 // int.Parse requires.
			 if (p.PropertyType.IsEnum)
			 {
				 int i = (int)p.GetValue(o, null);
				 returnVal.AppendChild(doc.CreateTextNode(i.ToString()));
			 }
			 else if((p.PropertyType.IsValueType || p.PropertyType.FullName.Equals("System.String")) && p.GetIndexParameters().Length == 0)			  
			 { 
				 if (p.GetValue(o, null) != null)
				 {returnVal.AppendChild(doc.CreateTextNode(p.GetValue(o, null).ToString()));}
			 } 
			 else if(p.PropertyType.FullName.Equals("System.Collections.Hashtable"))					  
			 { 
				 Hashtable h = (Hashtable)p.GetValue(o, null);
				 if (h == null) return returnVal;
				 IDictionaryEnumerator d = h.GetEnumerator();
				 while(d.MoveNext())				 
				 {
					 // Null values are skipped. Each key's ToString becomes the child element
					 // name, so keys must form valid XML names.
					 if (d.Value != null)
					 {
						 XmlElement child = doc.CreateElement(d.Key.ToString());
						 child.SetAttribute("type", d.Value.GetType().FullName);
						 child.AppendChild(doc.CreateTextNode(d.Value.ToString()));
						 returnVal.AppendChild(child);
					 }
				 } 
			 } 		
			 return returnVal;
		 }


		 public static XmlElement SerializeObject(object o, XmlDocument doc)
		 {
			 XmlElement returnVal;
			 string ns = o.GetType().FullName;
			 returnVal = doc.CreateElement(o.GetType().Name.ToLower());
			 returnVal.SetAttribute("name", o.GetType().Name);
			 // Keeps the full type name up to its last dot, so homegrown.xml.Serializer gives
			 // homegrown.xml.
			 returnVal.SetAttribute("namespace", ns.Substring(0, ns.LastIndexOf(".")));
			 PropertyInfo[] properties = o.GetType().GetProperties();
			 for (int i=0; i<properties.GetLength(0);i++)
			 {
				 returnVal.AppendChild(SerializePropertyInfo(o, properties[i], doc));
			 }
			 return returnVal;
		 }
	 }
}
