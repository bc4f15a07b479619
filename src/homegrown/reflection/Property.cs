/*
 * Wraps one reflected property with metadata read from its custom attributes, and reads, writes,
 * converts and serializes that property's value on a given object. The constructor taking a
 * PropertyInfo sorts the type into value, list or class kinds and, for enums, builds tables from
 * numeric value to name; those flags then pick the branch in every conversion, serialization and
 * merge method. All reads and writes go through GetValue and SetValue, which prefer a per-property
 * proxy, then the parent class's proxy, then plain reflection. List and class properties recurse
 * into child objects through the parent class's library factory, so they need a parent class with
 * a library.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Data;
using System.Collections;
using System.Globalization;
using homegrown.data;
using homegrown.util;
using homegrown.data.cache;
using homegrown.data.core;
using homegrown.globalization;
using homegrown.text;
using homegrown.xml;

namespace homegrown.reflection
{
	public class Property
	{
		#region member variables
		private Class parentClass = null;
		private Class valueClass = null;
		private string name = "";
		/// <summary>
		/// Lower-cased with Translator.LatinCulture; used as the XML element name and as the key in
		/// PropertyList's name index.
		/// </summary>
		private string nameLowerCase = "";
		private System.Reflection.PropertyInfo propertyInfo = null;
		private Type type = null;
		private bool isObject = false;
		private bool isObjectList = false;
		private bool isClass = false;
		private bool isList = false;
		private bool isEnum = false;
		private bool isFlags = false;
		private bool isValue = false;
		private bool canRead = false;
		private bool canWrite = false;
		private bool autoCreate = false;
		private bool isHtmlFormAttribute = false;
		/// <summary>
		/// Compared only by its ToString text in IsDefaultValue.
		/// </summary>
		private object defaultValue = null;
		private Type objectListType = null;
		/// <summary>
		/// Keyed by each enum member's value converted to int, so iteration runs in numeric order;
		/// values are the member names.
		/// </summary>
		private SortedList enumValues = null;
		/// <summary>
		/// Same keys as enumValues and starts with the same names; display conversion and parsing
		/// read names from here.
		/// </summary>
		private SortedList enumDisplayNames = null;
		private string toStringFormat = null;
		private string displayName = null;
		private string description = null;
		private string categoryString = null;
		private bool doSerialize = true;
		private bool forceXmlSerialize = false;
		private bool serializeDefaultValue = false;
		private bool doPersist = true;
		private bool doLoad = true;
		/// <summary>
		/// Invariant format, so floats and doubles are written with '.' whatever the current
		/// culture is.
		/// </summary>
		private static readonly NumberFormatInfo NumberFormatInfo = CultureInfo.InvariantCulture.NumberFormat;
		/// <summary>
		/// Filled only by the constructor that takes a PropertyInfo; the other constructors leave
		/// it null.
		/// </summary>
		private Hashtable attributes = null;
		/// <summary>
		/// Created on first use by GetProxy and cached from then on.
		/// </summary>
		private IPropertyProxy proxy = null;
		/// <summary>
		/// Fixed-point with 16 decimals, e.g. 0.5 is written as "0.5000000000000000".
		/// </summary>
		private static readonly string DoubleStringRepresentation = "F16";
		#endregion

		//----------------------------------------
		// enum stuff
		//----------------------------------------

		public string GetEnumDisplayName(System.Object enumValue)
		{
			// Keys are the int values collected by the constructor; any value with no entry falls
			// back to its own text.
			if(enumDisplayNames.ContainsKey(enumValue))
			{
				return (string)enumDisplayNames[enumValue];
			}
			else
			{
				return enumValue.ToString();
			}
		}


		#region properties

		#region meta data

		public bool SerializeDefaultValue
		{
			get{return serializeDefaultValue;}
			set{serializeDefaultValue=value;}
		}

		public bool DoLoad
		{
			get{return doLoad;}
			set{doLoad=value;}
		}

		public bool ForceXmlSerialize
		{
			get{return forceXmlSerialize;}
			set{forceXmlSerialize=value;}
		}

		public bool AutoCreate
		{
			get{return autoCreate;}
			set{autoCreate=value;}
		}

		public bool IsHtmlFormAttribute
		{
			get{return isHtmlFormAttribute;}
			set{isHtmlFormAttribute=value;}
		}

		public string Description
		{
			get{return description;}
			set{description=value;}
		}

		public bool Persist
		{
			get{return doPersist;}
			set{doPersist=value;}
		}

		public string CategoryString
		{
			get{return categoryString;}
			set{categoryString=value;}
		}

		public bool DoSerialize
		{
			get{return doSerialize;}
			set{doSerialize=value;}
		}

		public SortedList EnumValues
		{
			get{return enumValues;}
		}

		public SortedList EnumDisplayValues
		{
			get{return enumDisplayNames;}
		}

		public string DisplayName
		{
			get
			{
				// An empty display name falls back to the property name.
				if(StringConverter.IsEmpty(displayName))
				{
					return Name;
				}
				else
				{
					return displayName;
				}
			}
			set
			{
				displayName = value;
			}
		}

		public string ToStringFormat
		{
			get{return toStringFormat;}
			set{toStringFormat = value;}
		}

		#endregion

		public System.Reflection.PropertyInfo PropertyInfo
		{
			get{return propertyInfo;}
			set{propertyInfo = value;}
		}

		public bool IsFlags
		{
			get{return isFlags;}
			set{isFlags = value;}
		}

		public bool IsClass
		{
			get{return isClass;}
			set{isClass = value;}
		}

		public bool IsList
		{
			get{return isList;}
			set{isList = value;}
		}

		public Class ValueClass
		{
			get{return valueClass;}
			set{valueClass = value;}
		}

		public Class ParentClass
		{
			get{return parentClass;}
		}

		public Type ObjectListType
		{
			get{return objectListType;}
			set{objectListType = value;}
		}

		public string Name
		{
			get{return name;}
		}

		internal string NameLowerCase
		{
			get{return nameLowerCase;}
		}

		public Type Type
		{
			get{return type;}
		}

		public bool IsObject
		{
			get{return isObject;}
		}

		public bool IsEnum
		{
			get{return isEnum;}
		}

		public bool IsObjectList
		{
			get{return isObjectList;}
		}

		public bool IsValue
		{
			get{return isValue;}
		}

		public bool CanRead
		{
			get{return canRead;}
		}

		public bool CanWrite
		{
			get{return canWrite;}
		}

		public object DefaultValue
		{
			get{return defaultValue;}
			set{defaultValue = value;}
		}

		#endregion

		/// <summary>
		/// Compares text forms, so a value 0 matches a default of "0"; a null value matches only a
		/// null default.
		/// </summary>
		public bool IsDefaultValue(object o)
		{
			object v = GetValue(o);
			if(v==null)
			{
				return defaultValue==null;
			}
			else
			{
				return defaultValue!=null && v.ToString().Equals(defaultValue.ToString());
			}
		}


		#region get/set value methods

		/// <summary>
		/// Order of precedence: own proxy, then the parent class's proxy addressed by name, then
		/// reflection.
		/// </summary>
		public object GetValue(object o)
		{
			if(GetProxy()!=null)
			{
				return GetProxy().GetValue(o);
			}
			else if(ParentClass!=null && ParentClass.GetProxy()!=null)
			{
				return ParentClass.GetProxy().GetPropertyValue(name,o);
			}
			else
			{
				return propertyInfo.GetValue(o,null);
			}
		}

		protected IPropertyProxy GetProxy()
		{
			// Created only when the library uses PropertyProxy access; if none is created, the
			// check is repeated on every call.
			if(proxy==null && ParentClass!=null && ParentClass.Library!=null && ParentClass.Library.PropertyAccessType==PropertyAccessType.PropertyProxy)
			{
				proxy = ParentClass.Library.GetProxy().CreatePropertyProxy(this);
			}
			return proxy;
		}

		public void SetValue(object o, object v)
		{
			// Writes to a read-only property or to a null target are ignored without error.
			if(canWrite && o!=null)
			{
				if(GetProxy()!=null)
				{
					GetProxy().SetValue(o,v);
				}
				else if(ParentClass!=null && ParentClass.GetProxy()!=null)
				{
					ParentClass.GetProxy().SetPropertyValue(name,v,o);
				}
				else
				{
					propertyInfo.SetValue(o,v,null);
				}
			}
		}

		/// <summary>
		/// Left-pads with zeros to d characters, e.g. formatInt(7,3) gives "007"; longer numbers
		/// are returned unchanged.
		/// </summary>
		private string formatInt(int i, int d)
		{
			string s = i.ToString();
			while(s.Length<d)
			{
				s = "0"+s;
			}
			return s;
		}

		/// <summary>
		/// Picks the text form by the property's declared type, so v must be of that type for the
		/// casts to succeed; unsupported types give null.
		/// </summary>
		public string GetXmlStringFromValue(object v)
		{
			switch(type.FullName)
			{
				case "System.Boolean":
					return XmlConvert.ToString((bool)v);
				case "System.Int16":
					return XmlConvert.ToString((short)v);
				case "System.Int32":
					return XmlConvert.ToString((int)v);
				case "System.UInt32":
					return XmlConvert.ToString((uint)v);
				case "System.Int64":
					return XmlConvert.ToString((long)v);
				case "System.Single":
					return ((float)v).ToString(DoubleStringRepresentation,NumberFormatInfo);
				case "System.Double":
					return ((double)v).ToString(DoubleStringRepresentation,NumberFormatInfo);
				case "System.TimeSpan":
					return XmlConvert.ToString((TimeSpan)v);
				case "System.DateTime":
					return XmlConvert.ToString((DateTime)v);
				case "System.String":
					return v.ToString();
				case "System.Object":
					return v.ToString();
				case "homegrown.text.StringList":
				case "homegrown.text.NamedStringList":
					// Both list types are written as their items joined by '|', the separator
					// GetValueFromXmlString splits on.
					return ((StringList)v).ToString("|");
				default:
					// Enums are written as their integer value, e.g. a member with value 2 becomes
					// "2".
					if(isEnum)
					{
						return XmlConvert.ToString(Convert.ToInt32(v));
					}
					else
					{
						break;
					}
			}
			return null;
		}

		/// <summary>
		/// Inverse of GetXmlStringFromValue, chosen by the same declared type name; unsupported
		/// non-enum types give null.
		/// </summary>
		public object GetValueFromXmlString(string v)
		{
			switch(type.FullName)
			{
				case "System.Boolean":
					return XmlConvert.ToBoolean(v);
				case "System.Int16":
					return XmlConvert.ToInt16(v);
				case "System.Int32":
					return XmlConvert.ToInt32(v);
				case "System.UInt32":
					return XmlConvert.ToUInt32(v);
				case "System.Int64":
					return XmlConvert.ToInt64(v);
				case "System.Single":
					return XmlConvert.ToSingle(v);
				case "System.Double":
					return XmlConvert.ToDouble(v);
				case "System.TimeSpan":
					return XmlConvert.ToTimeSpan(v);
				case "System.DateTime":
					// Text that is not in XML date format is retried with DateTime.Parse under the
					// current culture.
					try
					{
						return XmlConvert.ToDateTime(v);
					}
					catch
					{
						return DateTime.Parse(v);
					}
				case "System.Object":
					// An Object-typed property is read back as an Int32, so non-integer text
					// throws here.
					return XmlConvert.ToInt32(v.ToString());
				case "System.String":
					return v.ToString();
				case "homegrown.text.StringList":
					return new StringList(v,"|");
				case "homegrown.text.NamedStringList":
					return new NamedStringList(new StringList(v,"|"));
				default:
					if(isEnum)
					{
						// Case-insensitive, and accepts either the integer text written on
						// serialization or a member name.
						return Enum.Parse(type,v,true);
					}
					else
					{
						break;
					}
			}
			return null;
		}

		/// <summary>
		/// A null value becomes "", which SetXmlValue reads back as null.
		/// </summary>
		public string GetXmlValue(object o)
		{
			object v = GetValue(o);
			if(v!=null)
			{
				return GetXmlStringFromValue(v);
			}
			else
			{
				return "";
			}
		}

		public void SetXmlValue(object o, string v)
		{
			// An empty string means null, so a value type setter receives null here; an empty
			// StringList is read as a list with no items.
			if(v.Equals("") && Type!=typeof(StringList))
			{
				SetValue(o,null);
			}
			else
			{
				try
				{
					if(Type==typeof(StringList))
					{
						// An existing list is kept and the parsed items are appended to it, so a
						// list property works even without a setter; only a null list is replaced.
						StringList list = (StringList)GetValue(o);
						if(list!=null)
						{
							list.AddList((StringList)GetValueFromXmlString(v));
							return;
						}
					}
					// Any parse or set failure is swallowed and leaves the property as it was.
					SetValue(o,GetValueFromXmlString(v));
				}
				catch{}
			}
		}

		/// <summary>
		/// Gives the display form, unlike GetXmlValue, which gives the XML form.
		/// </summary>
		public string GetStringValue(object o)
		{
			object v = GetValue(o);
			return ConvertValueToString(v);
		}

		/// <summary>
		/// Parses the display text produced by ConvertValueToString; any exception yields null.
		/// </summary>
		public object ConvertStringToValue(string v)
		{
			try
			{
				if(isEnum)
				{
					if(isFlags)
					{
						// Flag text is split on commas and each leading-trimmed part is matched as
						// a prefix of the display names; every match is ORed in. For Read=1 and
						// Write=2, "Re, Wr" gives 1|2 = 3. An empty part matches every name.
						char[] delimiters = new char[]{','};
						string[] values = v.Split(delimiters);
						int e = 0;
						for(int i=0;i<values.GetLength(0);i++)
						{
							for(int j=0;j<enumDisplayNames.Count;j++)
							{
								if(enumDisplayNames.GetByIndex(j).ToString().StartsWith(values[i].TrimStart(new char[]{' '})))
								{
									e = e | (int)enumDisplayNames.GetKey(j);
								}
							}
						}
						return Enum.Parse(type,e.ToString());
					}
					else
					{
						// Non-flag enums need an exact display name first; otherwise
						// StringConverter.ToEnum gets the raw text.
						for(int i=0;i<enumDisplayNames.Count;i++)
						{
							if(enumDisplayNames.GetByIndex(i).Equals(v))
							{
								return Enum.Parse(type,enumDisplayNames.GetKey(i).ToString());
							}
						}
						return StringConverter.ToEnum(v,type);
					}
				}
				switch(Type.FullName)
				{
					case "System.Boolean":
						return StringConverter.ToBool(v);
					case "System.Int16":
						return StringConverter.ToInt16(v);
					case "System.Int32":
						return StringConverter.ToInt32(v);
					case "System.Int64":
						return StringConverter.ToInt64(v);
					case "System.Single":
						return StringConverter.ToSingle(v);
					case "System.Double":
						return StringConverter.ToDouble(v);
					case "System.DateTime":
						return StringConverter.ToDateTime(v);
					case "System.TimeSpan":
						return StringConverter.ToTimeSpan(v);
					case "homegrown.text.StringList":
						return new StringList(v,"|");
					case "homegrown.text.NamedStringList":
						return new NamedStringList(new StringList(v,"|"));
					default:
						// Strings and any other type are returned as the text itself.
						return v;
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Null becomes ""; enums use display names, other types use toStringFormat when set.
		/// </summary>
		public string ConvertValueToString(object x)
		{
			if(x!=null)
			{
				if(isEnum)
				{
					if(isFlags)
					{
						// Finds the shortest prefix length that keeps all display names distinct:
						// it starts at 1 and, on a collision, clears the list, adds one and starts
						// over. For "Read", "Write", "Run", length 1 collides on R, so length 2
						// gives Re, Wr, Ru.
						StringList list = new StringList(true);
						int val = Convert.ToInt32(x);
						int length = 1;
						bool unique = false;
						while(!unique)
						{
							for(int k=0;k<enumValues.Count;k++)
							{
								string name = enumDisplayNames.GetByIndex(k).ToString();
								if(!list.Contains(name.Substring(0,(length<name.Length)?length:name.Length)))
								{
									list.Add(name.Substring(0,(length<name.Length)?length:name.Length));
									unique = true;
								}
								else
								{
									length++;
									list.Clear();
									unique = false;
									break;
								}
							}
						}
						list.Clear();
						for(int k=0;k<enumValues.Count;k++)
						{
							string name = enumDisplayNames.GetByIndex(k).ToString();
							int key = Convert.ToInt32(Enum.Parse(type,enumValues.GetByIndex(k).ToString()));
							// key>0 skips a zero member such as None; each member whose bits are
							// all set in val adds its prefix, so combined members appear too.
							if(key>0 && (val&key)==key)
							{
								list.Add(name.Substring(0,(length<name.Length)?length:name.Length));
							}
						}
						if(list.Count>0)
						{
							return list.ToString(", ");
						}
						else
						{
							return "";
						}
					}
					else
					{
						// Non-flag enums are looked up by their int value in the display table.
						int val = Convert.ToInt32(x);
						return enumDisplayNames[val].ToString();
					}
				}
				else
				{
					if(!StringConverter.IsEmpty(toStringFormat))
					{
						switch(type.FullName)
						{
							case "System.DateTime":
								return ((DateTime)x).ToString(toStringFormat);
							case "System.TimeSpan":
								TimeSpan t = (TimeSpan)x;
								// The TimeSpan is placed on a fixed date so DateTime format
								// specifiers apply; the Days component is not carried over.
								DateTime temp = new DateTime(1900,1,1,t.Hours,t.Minutes,t.Seconds,t.Milliseconds);
								return temp.ToString(toStringFormat);
							case "System.Single":
								return ((float)x).ToString(toStringFormat);
							case "System.Double":
								// A value that is not really a double falls through to plain
								// ToString below.
								if(x is double)
								{
									return ((double)x).ToString(toStringFormat);
								}
								break;
							case "System.Int64":
								return ((long)x).ToString(toStringFormat);
							case "homegrown.text.StringList":
							case "homegrown.text.NamedStringList":
								return ((StringList)x).ToString("|");
							default:
								// Types without a case here, such as Int32, ignore toStringFormat.
								return StringConverter.FromObject(x);
						}
						return x.ToString();
					}
					else
					{
						return StringConverter.FromObject(x);
					}
				}
			}
			else
			{
				return "";
			}
		}

		public void SetStringValue(object o, string v)
		{
			// An empty string clears the property; text that fails to parse becomes null through
			// ConvertStringToValue and is passed on to SetValue.
			if(v.Equals(""))
			{
				SetValue(o,null);
			}
			else
			{
				try
				{
					SetValue(o,ConvertStringToValue(v));
				}
				catch
				{
				}
			}
		}

		#endregion

		//----------------------------------------
		// serialize/deserialize
		//----------------------------------------

		#region serialize/deseralize to/from XmlElement start

		public XmlElement Serialize(object o, Document doc, SerializeFlags f)
		{
			// These overloads all end in the one taking onlyPropertiesWithAttribute; only
			// excludeChildProperties is passed down, to child classes.
			return Serialize(o,doc,(string[])null,(string[])null,f);
		}

		public XmlElement Serialize(object o, Document doc, SerializeFlags f, Logger log)
		{
			return Serialize(o,doc,(StringList)null,(string[])null,f,log);
		}

		public XmlElement Serialize(object o, Document doc, string[] excludeProperties, string[] excludeChildProperties, SerializeFlags f)
		{
			return Serialize(o,doc,(StringList)null,excludeChildProperties,f,(Logger)null);
		}

		public XmlElement Serialize(object o, Document doc, StringList excludeChildProperties, SerializeFlags f, Logger log)
		{
			return Serialize(o,doc,excludeChildProperties,f,log,null);
		}

		/// <summary>
		/// Builds an element named by nameLowerCase. Value properties get text; list and class
		/// properties get child elements from each child's Class, found by runtime full type name.
		/// A null or empty list returns null instead of an element.
		/// </summary>
		public XmlElement Serialize(object o, Document doc, StringList excludeChildProperties, SerializeFlags f, Logger log, Type onlyPropertiesWithAttribute)
		{
			if(log!=null)
			{
				// Data objects are logged with their ID, or NULL when it has none; any other
				// object is logged as CMD.
				log.Log("Serializing "+o.GetType().Name+" ["+((o is homegrown.data.Object)?((homegrown.data.Object)o).ID==null?"NULL":((homegrown.data.Object)o).ID.ToString():"CMD")+"]."+name);
			}

			XmlElement element = doc.CreateElement(nameLowerCase);

			if((f & SerializeFlags.SerializeDisplayName)>0)
			{
				element.SetAttribute("displayname",DisplayName);
			}

			if(isValue && canRead)
			{
				// With SerializeOriginalValue, the text is the display form and the originalvalue
				// attribute carries the XML form.
				if((f & SerializeFlags.SerializeOriginalValue)>0)
				{
					element.AppendChild(doc.CreateTextNode(GetStringValue(o)));
					element.SetAttribute("originalvalue",GetXmlValue(o));
				}
				else
				{
					element.AppendChild(doc.CreateTextNode(GetXmlValue(o)));
				}
			}
			else if(isList && canRead)
			{
				IList list = (IList)GetValue(o);
				if(list==null || list.Count==0)
				{
					return null;
				}
				for(int i=0;i<list.Count;i++)
				{
					object child = list[i];
					if(child!=null)
					{
						// List items with no registered Class are left out of the output.
						Class c = ParentClass.Library.Factory.GetClass(child.GetType().FullName);
						if(c!=null)
						{
							element.AppendChild(c.Serialize(child,doc,null,excludeChildProperties,f,log,onlyPropertiesWithAttribute));
						}
					}
				}
			}
			else if(isClass && canRead)
			{
				object child = GetValue(o);
				if(child!=null && ParentClass!=null && ParentClass.Library!=null)
				{
					Class c = ParentClass.Library.Factory.GetClass(child.GetType().FullName);
					if(c!=null)
					{
						element.AppendChild(c.Serialize(child,doc,null,excludeChildProperties,f,log,onlyPropertiesWithAttribute));
					}
				}
			}

			return element;
		}

		public XmlElement Serialize(object o, Document doc, StringList excludeProperties, string[] excludeChildProperties, SerializeFlags f, Logger log)
		{
			// Converts the string array into a StringList for the overload above;
			// excludeProperties is not used.
			return Serialize(o,doc,(excludeChildProperties==null)?null:new StringList(true,excludeChildProperties,false),f,log);
		}

		#endregion

		#region serialize/deserialize to/from XmlTextWriter

		/// <summary>
		/// Streams the same layout as the XmlElement version, but null or empty lists write
		/// nothing, and a class property always writes its element, empty when the value is null.
		/// The displayname attribute uses the field directly, without the fallback to Name.
		/// </summary>
		public void Serialize(object o, XmlTextWriter xtw, SerializeFlags f, Type onlyPropertiesWithAttribute, Logger log)
		{
			if(log!=null)
			{
				log.Log("Serializing "+o.GetType().Name+" ["+((o is homegrown.data.Object)?((homegrown.data.Object)o).ID==null?"NULL":((homegrown.data.Object)o).ID.ToString():"CMD")+"]."+name);
			}

			if(isValue && canRead)
			{
				xtw.WriteStartElement(nameLowerCase);
				if((f & SerializeFlags.SerializeDisplayName)>0)
				{
					xtw.WriteAttributeString("displayname",displayName);
				}
				if((f & SerializeFlags.SerializeOriginalValue)>0)
				{
					xtw.WriteAttributeString("originalvalue",GetXmlValue(o));
					xtw.WriteString(GetStringValue(o));
				}
				else
				{
					xtw.WriteString(GetXmlValue(o));
				}
				xtw.WriteEndElement();
			}
			else if(isList && canRead)
			{
				IList list = (IList)GetValue(o);
				if(list!=null && list.Count!=0)
				{
					xtw.WriteStartElement(nameLowerCase);
					if((f & SerializeFlags.SerializeDisplayName)>0)
					{
						xtw.WriteAttributeString("displayname",displayName);
					}
					for(int i=0;i<list.Count;i++)
					{
						object child = list[i];
						if(child!=null)
						{
							Class c = ParentClass.Library.Factory.GetClass(child.GetType().FullName);
							if(c!=null)
							{
								c.Serialize(child,xtw,f,onlyPropertiesWithAttribute,log);
							}
						}
					}
					xtw.WriteEndElement();
				}
			}
			else if(isClass && canRead)
			{
				xtw.WriteStartElement(nameLowerCase);
				if((f & SerializeFlags.SerializeDisplayName)>0)
				{
					xtw.WriteAttributeString("displayname",displayName);
				}
				object child = GetValue(o);
				if(child!=null)
				{
					Class c = ParentClass.Library.Factory.GetClass(child.GetType().FullName);
					if(c!=null)
					{
						c.Serialize(child,xtw,f,onlyPropertiesWithAttribute,log);
					}
				}
				xtw.WriteEndElement();
			}
		}

		/// <summary>
		/// Expects the reader on this property's element and consumes all of it in every branch, so
		/// the caller continues at the next sibling.
		/// </summary>
		public void Deserialize(XmlTextReader xtr, object o)
		{
			if(isValue)
			{
				if(canWrite)
				{
					xtr.ReadStartElement(nameLowerCase);
					SetXmlValue(o,xtr.ReadString());
					xtr.ReadEndElement();
				}
				else
				{
					xtr.Skip();
				}
			}
			else if(isList)
			{
				// Items must be elements named after the lower-cased ObjectListType name; the
				// existing list is cleared first and must not be null.
				string s = ObjectListType.Name.ToLower(Translator.LatinCulture);
				IList list = (IList)GetValue(o);
				list.Clear();
				xtr.ReadStartElement(nameLowerCase);
				xtr.MoveToContent();
				// Reads until the first element with another name or the closing tag;
				// MoveToContent skips whitespace between items.
				while(s.Equals(xtr.Name))
				{
					Class c = ParentClass.Library.Factory.GetClass(s);
					if(c!=null)
					{
						object child = c.NewObject(xtr);
						if(child!=null)
						{
							list.Add(child);
						}
					}
					else
					{
						xtr.Skip();
					}
					xtr.MoveToContent();
				}
				xtr.ReadEndElement();
			}
			else if(isClass)
			{
				xtr.ReadStartElement(nameLowerCase);
				xtr.MoveToContent();
				// The child element's lower-cased name selects the Class; without a match or a
				// setter, the child is skipped.
				Class c = ParentClass.Library.Factory.GetClass(xtr.Name.ToLower(Translator.LatinCulture));
				if(c!=null && canWrite)
				{
					object child = c.NewObject(xtr);
					if(child!=null)
					{
						SetValue(o,child);
					}
				}
				else
				{
					xtr.Skip();
				}
				xtr.ReadEndElement();
			}
			else
			{
				xtr.Skip();
			}
		}

		#endregion

		#region serialize/deserialize to/from XmlElement start

		/// <summary>
		/// Same mapping as the reader version, but list items are looked up by each child's own
		/// name, and a class property reads its first child node.
		/// </summary>
		public void Deserialize(System.Xml.XmlElement e, object o)
		{
			if(isValue && canWrite)
			{
				homegrown.xml.Element element = new homegrown.xml.Element(e);
				SetXmlValue(o,element.Text);
			}
			else if(isList)
			{
				IList list = (IList)GetValue(o);
				list.Clear();
				XmlNodeList nodeList = e.ChildNodes;
				for(int i=0;i<nodeList.Count;i++)
				{
					XmlNode node = nodeList[i];
					Class c = ParentClass.Library.Factory.GetClass(node.Name);
					if(c!=null)
					{
						object child = c.NewObject((XmlElement)node);
						if(child!=null)
						{
							list.Add(child);
						}
					}
				}
			}
			else if(isClass && canWrite)
			{
				XmlElement child = (XmlElement)e.ChildNodes[0];
				if(child!=null)
				{
					Class c = ParentClass.Library.Factory.GetClass(child.Name);
					if(c!=null)
					{
						object co = c.NewObject(child);
						if(co!=null)
						{
							SetValue(o,co);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies from o2 into o1. Lists are refilled in place with the same item instances, so
		/// list properties need no setter; with valuesOnly, list and class properties are skipped.
		/// </summary>
		public void Merge(object o1, object o2, bool valuesOnly)
		{
			if(canRead)
			{
				if(isList && !valuesOnly)
				{
					IList list1 = (IList)GetValue(o1);
					IList list2 = (IList)GetValue(o2);
					if(list1!=null && list2!=null)
					{
						list1.Clear();
						for(int i=0;i<list2.Count;i++)
						{
							list1.Add(list2[i]);
						}
					}
				}
				else
				{
					if(canWrite && (isValue || !valuesOnly))
					{
						SetValue(o1,GetValue(o2));
					}
				}
			}
		}

		public void Merge(object o1, object o2)
		{
			Merge(o1,o2,false);
		}

		#endregion


		public Property()
		{
		}

		public Property(Class c)
		{
			parentClass = c;
		}


		/// <summary>
		/// isValue covers every value type (enums and structs included), string, DateTime, object
		/// and the two string-list types. isList excludes only StringList, and every method tests
		/// isValue before isList, so value handling wins for any type that is both.
		/// </summary>
		public Property(System.Reflection.PropertyInfo p)
		{
			attributes = new Hashtable();
			propertyInfo = p;
			type = p.PropertyType;
			name = p.Name;
			nameLowerCase = p.Name.ToLower(Translator.LatinCulture);
			isList = p.PropertyType.GetInterface("System.Collections.IList")!=null && !p.PropertyType.FullName.Equals("homegrown.text.StringList");
			if(type.IsSubclassOf(System.Type.GetType("homegrown.data.Object")))
			{
				isObject = true;
			}
			if(type.IsSubclassOf(System.Type.GetType("homegrown.data.ObjectList")) || type.ToString().Equals("homegrown.data.ObjectList"))
			{
				isObjectList = true;
			}
			isValue = type.IsValueType || type.ToString().Equals("System.String") || type.ToString().Equals("System.DateTime") || type.ToString().Equals("System.Object") || type.ToString().Equals("homegrown.text.StringList") || type.ToString().Equals("homegrown.text.NamedStringList");
			isClass = p.PropertyType.IsClass && !isValue;
			isEnum = type.IsEnum;
			// Flags also follow from the type name: an enum named "AccessFlags" counts as flags
			// even without FlagsAttribute.
			bool flags = type.IsDefined(typeof(FlagsAttribute), false);
			foreach(Attribute a in Attribute.GetCustomAttributes(p))
			{
				if(a.GetType()==typeof(System.ComponentModel.CategoryAttribute))
				{
					categoryString = ((System.ComponentModel.CategoryAttribute)a).Category;
				}

				if(a.GetType()==typeof(homegrown.meta.DoNotSerializeAttribute))
				{
					doSerialize = !((homegrown.meta.DoNotSerializeAttribute)a).FlagSet;
				}
				if(a.GetType()==typeof(homegrown.meta.DoNotPersistAttribute))
				{
					doPersist = !((homegrown.meta.DoNotPersistAttribute)a).FlagSet;
				}
				if(a.GetType()==typeof(homegrown.meta.AutoCreateAttribute))
				{
					autoCreate = ((homegrown.meta.AutoCreateAttribute)a).FlagSet;
				}
				if(a.GetType()==typeof(homegrown.meta.IsHtmlFormAttribute))
				{
					isHtmlFormAttribute = ((homegrown.meta.IsHtmlFormAttribute)a).FlagSet;
				}
				if(a.GetType()==typeof(homegrown.meta.SerializeDefaultValueAttribute))
				{
					serializeDefaultValue = ((homegrown.meta.SerializeDefaultValueAttribute)a).FlagSet;
				}
				if(a.GetType()==typeof(homegrown.meta.DoNotLoadAttribute))
				{
					doLoad = !((homegrown.meta.DoNotLoadAttribute)a).FlagSet;
				}
				if(a.GetType()==typeof(homegrown.meta.ForceXmlSerialize))
				{
					forceXmlSerialize = ((homegrown.meta.ForceXmlSerialize)a).FlagSet;
				}

				if(!attributes.Contains(a.GetType().FullName.ToString()))
				{
					attributes.Add(a.ToString(),a);
				}
			}

			if(isEnum)
			{
				enumValues = new SortedList();
				enumDisplayNames = new SortedList();
				string[] enumNames = System.Enum.GetNames(p.PropertyType);
				for(int i=0;i<enumNames.GetLength(0);i++)
				{
					// Any underlying type converts to int; where two names share a value, the
					// first name keeps it.
					int j = Convert.ToInt32(System.Enum.Parse(p.PropertyType,enumNames[i],true));
					if(enumValues.ContainsKey(j)) continue;
					enumValues.Add(j,enumNames[i]);
					enumDisplayNames.Add(j,enumNames[i]);
				}
				if(type.Name.ToLower(Translator.LatinCulture).EndsWith("flags") || flags)
				{
					isFlags = true;
				}
			}

			canRead = p.CanRead;
			canWrite = p.CanWrite;
		}

		/// <summary>
		/// Runs the reflection constructor first, then attaches the owning class that list and
		/// class handling depend on.
		/// </summary>
		public Property(System.Reflection.PropertyInfo p, Class c) : this(p)
		{
			parentClass = c;
		}

		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Looks the attribute up by its full type name.
		/// </summary>
		public bool ContainsAttribute(Type attributeType)
		{
			return (attributes[attributeType.FullName.ToString()]!=null);
		}

	}
}
