/*
 * Describes one .NET type to the homegrown framework. The constructor reflects over the type's
 * public properties, keeps a filtered set as Property objects, and records whether the type
 * derives from the command, data object, data command or server command base classes. The rest
 * works through that property list. Dotted paths such as "Items[2].Name" are resolved by recursing
 * into other Class objects fetched from Library.Factory. Objects are written to and read from XML
 * elements named by the lower-cased class name, with each Property handling its own value, and
 * instances are created, filled, merged and compared. Library is only set by the two-argument
 * constructor, and GetProxy and the path resolvers depend on it.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Xml;

using homegrown.command;
using homegrown.data;
using homegrown.globalization;
using homegrown.server;
using homegrown.text;
using homegrown.util;
using homegrown.xml;

namespace homegrown.reflection
{
    public class Class
    {
        private Library library;
        private System.Type type;
        /// <summary>
        /// Scratch flag for HasChildren. Each call resets it and leaves its result here, so calls
        /// on the same Class share it.
        /// </summary>
        private bool hasChildren;
        private bool isDataObject;
        private bool isCommand;
        private bool isDataCommand;
        private bool isServerCommand;
        private bool isCreateable;
        private string displayName;
        private string description;
        /// <summary>
        /// Created lazily by GetProxy and then reused.
        /// </summary>
        private IClassProxy proxy;
        /// <summary>
        /// Returns null unless a library is set and uses PropertyAccessType.ClassProxy. In that
        /// case the proxy is built on the first call and the same one is returned afterwards.
        /// </summary>
        internal IClassProxy GetProxy()
        {
            if(proxy == null && library != null && library.PropertyAccessType == PropertyAccessType.ClassProxy) 
            {
                proxy = library.GetProxy().CreateClassProxy(this);
            }
            return proxy;
        }
        
        public bool IsCreateable {
            get{
            	return isCreateable;
    }
            set{
            	isCreateable = value;
    }
            }
        
        public string DisplayName {
            get{
                // An unset display name falls back to FullName, e.g. "a.b.Order" for a class named
                // Order in namespace a.b.
                if (StringConverter.IsEmpty(displayName))
                    return this.FullName;
                    else
                    return displayName;
    }
            set{
            	displayName = value;
    }
            }
        
        
        public ClassList ChildClasses 
        {
            get{ return childClasses; }
                    }
        private ClassList childClasses = new ClassList();
        
        /// <summary>
        /// Returns the first loadable, object-valued property whose declared type's full name
        /// matches typename exactly (ordinal, case-sensitive), or null.
        /// </summary>
        public Property FindPropertyOf(string typename)
        {
            for(int i=0;i<properties.Count;i++)
            {
                if(properties[i].IsObject && 
                   properties[i].DoLoad &&
                   properties[i].Type.FullName.Equals(typename))
                {
                    return properties[i];
                }
            }
            return null;
        }
 
        /// <summary>
        /// Walks a dotted path through declared types, not instances. For "Items[2].Name" the index
        /// suffix is cut so "Items" is looked up, and if that list has an element type, its Class
        /// resolves "Name". Later segments are looked up through Library.Factory, so paths that go
        /// into a list or class property need a library.
        /// </summary>
        public Property ResolveProperty(string propertyName)
        {
            StringList sl = new StringList(propertyName, ".");
            if (sl.Count > 0)
            {
                string check = sl[0];
                int x = check.IndexOf("[");
                if (x > -1)
                    check = check.Substring(0, x);
                Property prop = this.Properties[check];
                if (prop != null && sl.Count > 1)
                {
                    if (prop.IsList && prop.ObjectListType != null)
                    {
                        Class c = Library.Factory.GetClass(prop.ObjectListType.FullName);
                        // The remaining segments are joined again, e.g. "Items[2].Customer.Name"
                        // continues as "Customer.Name".
                        return c.ResolveProperty(sl.ToString(".", 1, sl.Count-1));
                    }
                    if (prop.IsClass)
                    {
                        Class c = Library.Factory.GetClass(prop.Type.FullName);
                        return c.ResolveProperty(sl.ToString(".", 1, sl.Count - 1));
                    }
                }
                // Reached for a single segment, an unknown name (null), or a property that is
                // neither a list with a known element type nor a class. In the last case the rest
                // of the path is ignored.
                return prop;
            }
            return null;
        }

        public object ResolveStringValue(string propertyName, object instance)
        {
            return ResolveValue(propertyName, instance, true);
        }

        public object ResolveValue(string propertyName, object instance)
        {
            return ResolveValue(propertyName, instance, false);
        }

        /// <summary>
        /// Like ResolveProperty but follows the values of the given instance. List segments need an
        /// index, and the element's Class is taken from its runtime type rather than the declared
        /// one. useStringFormat only affects a final plain property; a list element or class-typed
        /// object reached at the end of the path is returned as is.
        /// </summary>
        public object ResolveValue(string propertyName, object instance, bool useStringFormat)
        {
            StringList sl = new StringList(propertyName, ".");
            if (sl.Count > 0)
            {
                string check = sl[0];
                int x = check.IndexOf("[");
                if (x > -1)
                    check = check.Substring(0, x);
                Property prop = Properties[check];
                if (prop != null)
                {
                    if (prop.IsList)
                    {
                        // The bracketed text is converted with -1 as the fallback. "Items[2]"
                        // gives 2, and a -1 makes the range test below fail, so null is returned.
                        int i = StringUtil.ToInt32(StringUtil.GetStringBetween(sl[0], "[", "]", 0), -1);
                        IList l = (IList)prop.GetValue(instance);
                        if (l != null && i > -1 && l.Count > i)
                        {
                            // A null element, or a path that ends at the element, returns the
                            // element itself (possibly null) without looking further.
                            if (l[i] != null && sl.Count > 1)
                            {
                                Class c = Library.Factory.GetClass(l[i].GetType().FullName);
                                if (c != null)
                                    return c.ResolveValue(sl.ToString(".", 1, sl.Count - 1), l[i], useStringFormat);
                            }
                            else
                                return l[i];
                        }
                    }
                    else if (prop.IsClass)
                    {
                        object o = prop.GetValue(instance);
                        // Same rule for a single object: null or the last segment returns the
                        // object; otherwise the search recurses using the declared property type's
                        // Class.
                        if (o != null && sl.Count > 1)
                        {
                            Class c = Library.Factory.GetClass(prop.Type.FullName);
                            if (c != null)
                                return c.ResolveValue(sl.ToString(".", 1, sl.Count - 1), o, useStringFormat);
                        }
                        else
                            return o;
                    }
                    else
                        if (useStringFormat)
                        return prop.GetStringValue(instance);
                    else
                        return prop.GetValue(instance);
                }
            }
            // Also reached for an empty path, an unknown first segment, an index outside the list,
            // or a Class the factory cannot find.
            return null;
        }

        /// <summary>
        /// Counterpart of FindPropertyOf for object lists. It matches the list's element type name
        /// exactly and skips lists without an element type.
        /// </summary>
        public Property FindPropertyListOf(string typename)
        {
            for(int i=0;i<properties.Count;i++)
            {
                if(properties[i].IsObjectList &&
                   properties[i].DoLoad &&
                   properties[i].ObjectListType != null && 
                   properties[i].ObjectListType.FullName.Equals(typename))
                {
                    return properties[i];
                }
            }
            return null;
        }
        /// <summary>
        /// True as soon as any list-valued property of o holds at least one item. A null list
        /// counts as empty, and the loop stops at the first non-empty one.
        /// </summary>
        public bool HasChildren(object o)
        {
            hasChildren = false;
            for(int i=0;i<properties.Count && !hasChildren;i++)
            {
                if(properties[i].IsList)
                {
                    IList l = (IList)properties[i].GetValue(o);
                    hasChildren = (l != null && l.Count > 0);
                }
            }
            return hasChildren;
        }
        public bool IsServerCommand{
					get{
						return this.isServerCommand;
					}
					set{
						isServerCommand = value;
					}
		}

				public System.Type Type{
					get{
						return this.type;
					}
					set{
						type = value;
					}
		}


				public bool IsDataObject{
					get{
						return this.isDataObject;
					}
					set{
						isDataObject = value;
					}
		}

				public bool IsCommand{
					get{
						return this.isCommand;
					}
					set{
						isCommand = value;
					}
		}

				public bool IsDataCommand{
					get{
						return this.isDataCommand;
					}
					set{
						isDataCommand = value;
					}
		}

				public Library Library{
					get{
						return this.library;
					}
		}

				public PropertyList Properties{
					get{
						return this.properties;
					}
		}

		/// <summary>
		/// Filled once by the constructor with the properties that pass its filter, in the order
		/// Type.GetProperties returns them.
		/// </summary>
		private PropertyList properties = new PropertyList();

		private string name = "";
				public string Namespace{
					get{
						return this.namespc;
					}
					set{
						this.namespc = value;
					}
		}

				public string Name{
					get{
						return this.name;
					}
					set{
						this.name = value;
					}
		}

		/// <summary>
		/// The Name and Namespace setters leave the lower-case copies untouched. Only the FullName
		/// setter keeps all four fields in step, and the lower-case copies are what element names
		/// and ClassList lookups use.
		/// </summary>
		private string nameLowerCase = "";
				public string NameLowerCase{
					get{
						return this.nameLowerCase;
					}
					set{
						this.nameLowerCase = value;
					}
		}

		private string namespc = "";
		private string nameSpcLowerCase = "";

		public string Description{
			get{
				return this.description;
			}
			set{
				description = value;
			}
		}

		/// <summary>
		/// Accepts either the property's hash form ("c" followed by GetHash of its name) or its
		/// name in any case. If Get11Hashcode gave 42 for a name the key would be "c42", and -42
		/// would give "cx42". name.ToLower() here uses the current culture.
		/// </summary>
		public Property GetProperty(string name)
		{
			foreach(Property p in properties)
			{
				
				if ("c"+GetHash(p.Name) == name || p.NameLowerCase.Equals(name.ToLower())) return p;
			}
			return null;
		}
		
		/// <summary>
		/// Keeps the result free of a minus sign by writing negatives as "x" followed by the
		/// magnitude.
		/// </summary>
		private string GetHash(string v)
		{
			Int32 i = StringUtil.Get11Hashcode(v);
			if (i < 0) return "x" + (i * -1);
			return i.ToString();
		}

		/// <summary>
		/// Joins the lower-case namespace and name with a dot, e.g. "a.b" and "order" give
		/// "a.b.order". With no namespace only the name is returned, and an empty name adds no
		/// trailing dot.
		/// </summary>
		public string FullNameLowerCase
		{
			get
			{
				if(!nameSpcLowerCase.Equals(""))
					return nameSpcLowerCase + (nameLowerCase.Equals("")?"":(".")) + nameLowerCase;
				return nameLowerCase;
			}
		}

				public string FullName{
					get{
						if(!namespc.Equals(""))
							return namespc + (name.Equals("")?"":(".")) + name;
						return name;
					}
					// Splits at the last dot: "a.b.C" gives namespace "a.b" and name "C". A value
					// without a dot clears the namespace and becomes the name.
					set{
						if(value.IndexOf(".") > -1)
						{
							this.namespc = value.Substring(0, value.LastIndexOf("."));
							// Lower-casing with Translator.LatinCulture keeps the stored copies
							// independent of the thread's current culture.
							this.nameSpcLowerCase = this.namespc.ToLower(Translator.LatinCulture);
						}
						else
						{
							this.namespc = "";
							this.nameSpcLowerCase = "";
						}

						if(!namespc.Equals(""))
						{
							this.name = value.Substring(value.LastIndexOf(".")+1);
							this.nameLowerCase = this.name.ToLower(Translator.LatinCulture);
						}
						else
						{
							this.name = value.Substring(value.LastIndexOf(".")+1);
							this.nameLowerCase = this.name.ToLower(Translator.LatinCulture);
						}
					}
		}

		/// <summary>
		/// Looks the name up in the property list. An unknown name yields null, the same as a
		/// property whose value is null.
		/// </summary>
		public object GetPropertyValue(object o, string name)
		{
			Property p = properties[name];
			if(p != null)
				return p.GetValue(o);
			return null;
		}

		/// <summary>
		/// An unknown name is ignored without error.
		/// </summary>
		public void SetPropertyValue(object o, string name, object v)
		{
			Property p = properties[name];
			if(p != null)
				p.SetValue(o, v);
		}

		public string SerializeToString(object o)
		{
			return SerializeToString(o, SerializeFlags.None);
		}

		public string SerializeToString(object o, SerializeFlags f)
		{
			return SerializeToString(o, f, null);
		}

		public string SerializeToString(object o, System.Type onlyPropertiesWithAttribute)
		{
			return SerializeToString(o, SerializeFlags.None, onlyPropertiesWithAttribute);
		}
		public string SerializeToString(object o, SerializeFlags f, System.Type onlyPropertiesWithAttribute)
		{
			return SerializeToString(o, f, onlyPropertiesWithAttribute, null);
		}
		
		/// <summary>
		/// Serializes into an in-memory string through an XmlTextWriter. Closing the XmlTextWriter
		/// also closes the StringWriter beneath it, so the StringWriter is only closed on its own
		/// when the XmlTextWriter could not be created. If serialization throws, the exception
		/// propagates and nothing is returned.
		/// </summary>
		public string SerializeToString(object o, SerializeFlags f, System.Type onlyPropertiesWithAttribute, Logger log)
		{
			string ret = null;
			XmlTextWriter xtw = null;
			System.IO.StringWriter sw = null;
			try
			{
				sw = new System.IO.StringWriter();
				xtw = new XmlTextWriter(sw);
				Serialize(o, xtw, f, onlyPropertiesWithAttribute, log);		
				// Serialize flushes the writer before returning, so the text is complete here.
				ret = sw.ToString();
			}
			finally
			{
				if(xtw != null)
				{
					xtw.Close();
				}
				else if(sw != null)
				{
					sw.Close();
				}
			}
			return ret;
		}

		public void Serialize(object o, XmlTextWriter xtw)
		{
			Serialize(o, xtw, SerializeFlags.None);
		}

		public void Serialize(object o, XmlTextWriter xtw, SerializeFlags f)
		{
			Serialize(o, xtw, f, null);
		}

		public void Serialize(object o, XmlTextWriter xtw, System.Type onlyPropertiesWithAttribute)
		{
			Serialize(o, xtw, SerializeFlags.None, onlyPropertiesWithAttribute);
		}
		public void Serialize(object o, XmlTextWriter xtw, SerializeFlags f, System.Type onlyPropertiesWithAttribute)
		{
			Serialize(o, xtw, f, onlyPropertiesWithAttribute, null);
		}
		
		/// <summary>
		/// Writes one element named by the lower-cased class name, then lets each selected property
		/// write itself inside it. The Descriptive flag adds a displayname attribute from the raw
		/// displayName field, without the FullName fallback that the Document-based overload gets
		/// from DisplayName.
		/// </summary>
		public void Serialize(object o, XmlTextWriter xtw, SerializeFlags f, System.Type onlyPropertiesWithAttribute, Logger log)
		{
			if(log != null) 
			{
				// Data objects are logged with their ID or "NULL", and any other object with
				// "CMD".
				log.Log(string.Format("Serializing Class {0} [{1}].{2}", o.GetType().Name, (o is data.Object)?(((data.Object)o).ID==null)?"NULL":((data.Object)o).ID.ToString():"CMD", name));
			}
			xtw.WriteStartElement(nameLowerCase);
			if((f & SerializeFlags.Descriptive) > 0)
				xtw.WriteAttributeString("displayname", this.displayName);
			Property p;
			for(int i=0;i<properties.Count;i++)
			{
				p = properties[i];
            	// A property is written when it is marked for serialization or forced for XML. If
            	// an attribute filter is given, it must also carry that attribute, and the filter
            	// is passed on to the property's own serialization.
            	if(p.ForceXmlSerialize || p.DoSerialize)
				{
					if(onlyPropertiesWithAttribute == null || p.ContainsAttribute(onlyPropertiesWithAttribute))
					{
						p.Serialize(o, xtw, f, onlyPropertiesWithAttribute, log);
					}
				}
			}
			xtw.WriteEndElement();
			// Flushed so that text written to an underlying StringWriter is complete when this
			// returns.
			xtw.Flush();
		}
		
		public XmlElement Serialize(object o, Document doc, string[] excludeProperties, string[] excludeChildProperties, SerializeFlags f)
		{
			return Serialize(o, doc, excludeProperties, excludeChildProperties, f, null);
		}
		
		public XmlElement Serialize(object o, Document doc, StringList excludeProperties, StringList excludeChildProperties, SerializeFlags f, Logger log)
		{
			return Serialize(o, doc, excludeProperties, excludeChildProperties, f, log, null);
		}
		
		/// <summary>
		/// Document-based form. An object implementing IXmlSerializable builds its own element and
		/// bypasses the property loop, the exclusions and the attribute filter. Otherwise
		/// excludeProperties applies to this object's properties by lower-case name, and
		/// excludeChildProperties is handed to every property that is serialized. Properties that
		/// produce no element are left out.
		/// </summary>
		public XmlElement Serialize(object o, Document doc, StringList excludeProperties, StringList excludeChildProperties, SerializeFlags f, Logger log, System.Type onlyPropertiesWithAttribute)
		{
			if(log != null) 
			{
				log.Log(string.Format("Serializing Class {0} [{1}].{2}", o.GetType().Name, (o is data.Object)?(((data.Object)o).ID==null)?"NULL":((data.Object)o).ID.ToString():"CMD", name));
			}
			if(o is IXmlSerializable)
				return ((IXmlSerializable)o).Serialize(this, doc);
			XmlElement ret = doc.CreateElement(this.nameLowerCase);
			if((f & SerializeFlags.Descriptive) > 0)
				ret.SetAttribute("displayname", this.DisplayName);
			Property p;
			for(int i=0;i<properties.Count;i++)
			{
				p = properties[i];
            	if(p.DoSerialize || p.ForceXmlSerialize)
				{
					if(onlyPropertiesWithAttribute == null || properties[i].ContainsAttribute(onlyPropertiesWithAttribute))
					{
            		      XmlElement x = null;
            	          // Chooses which list applies at this level. With excludeProperties
            	          // ["id"] and excludeChildProperties ["password"], "id" is skipped here
            	          // and ["password"] is passed down. With excludeProperties null,
            	          // ["password"] is also applied at this level.
            	          if(excludeProperties != null)
							{
                                if(!excludeProperties.Contains(p.NameLowerCase))
								{
                                    x = p.Serialize(o, doc, excludeChildProperties, f, log, onlyPropertiesWithAttribute);
								}
							}
							else if(excludeChildProperties != null)
							{
                                if(!excludeChildProperties.Contains(p.NameLowerCase))
								{
                                    x = p.Serialize(o, doc, excludeChildProperties, f, log, onlyPropertiesWithAttribute);
								}
							}
							else
							{
                                x = p.Serialize(o, doc, excludeChildProperties, f, log, onlyPropertiesWithAttribute);
							}
							if(x != null)
								ret.AppendChild(x);
            	    }
				}
			}
			return ret;
		}
		
		public XmlElement Serialize(object o, Document doc, StringList excludeProperties, StringList excludeChildProperties, SerializeFlags f)
		{
			return Serialize(o, doc, excludeProperties, excludeChildProperties, f, null);
		}
		
		/// <summary>
		/// Arrays are wrapped in StringList, and a null array stays null so the branches above
		/// still tell an absent list apart.
		/// </summary>
		public XmlElement Serialize(object o, Document doc, string[] excludeProperties, string[] excludeChildProperties, SerializeFlags f, Logger log)
		{
			return Serialize(o, doc, excludeProperties==null?null:new StringList(true, excludeProperties, false), 
						excludeChildProperties==null?null:new StringList(true, excludeChildProperties, false), f, log);
		}

		public XmlElement Serialize(object o, Document doc, string[] excludeProperties, Logger log)
		{
			return Serialize(o, doc, excludeProperties, null, SerializeFlags.None);
		}

		public XmlElement Serialize(object o, Document doc, string[] excludeProperties)
		{
			return Serialize(o, doc, excludeProperties, null);
		}

		public XmlElement Serialize(object o, Document doc, Logger log)
		{
			return Serialize(o, doc, (StringList)null, (StringList)null, SerializeFlags.None, log);
		}

		public XmlElement Serialize(object o, Document doc)
		{
			return Serialize(o, doc, (StringList)null, (StringList)null, SerializeFlags.None);
		}

		public XmlElement Serialize(object o, Document doc, SerializeFlags f, Logger log)
		{
			return Serialize(o, doc, (StringList)null, (StringList)null, f, log);
		}

		public XmlElement Serialize(object o, Document doc, SerializeFlags f)
		{
			return Serialize(o, doc, f, null);
		}

		/// <summary>
		/// The string is parsed as a whole XML document, and the reader is closed even when
		/// deserialization fails.
		/// </summary>
		public void Deserialize(string input, object o)
		{
			XmlTextReader xtr = null;
			try
			{
				xtr = new XmlTextReader(input, XmlNodeType.Document, null);
				Deserialize(xtr, o);
			}
			finally
			{
				if(xtr != null)
					xtr.Close();
			}
		}

		/// <summary>
		/// Expects the reader on this class's element; ReadStartElement throws an XmlException if
		/// the element's name is not nameLowerCase. An empty element is consumed and sets nothing.
		/// </summary>
		public void Deserialize(XmlTextReader xtr, object o)
		{
			if(xtr.IsEmptyElement)
				xtr.ReadStartElement(this.nameLowerCase);
			else
			{
				xtr.ReadStartElement(this.nameLowerCase);
				Property p = null;
				// Handles child elements until the reader reaches non-element content, normally
				// this element's end tag. Known non-empty children go to their Property, whose
				// Deserialize must leave the reader past that element or this loop would see it
				// again. Unknown children are skipped whole, and empty ones are consumed and leave
				// the property unchanged.
				while(xtr.MoveToContent() == System.Xml.XmlNodeType.Element)
				{
					if(!xtr.IsEmptyElement)
					{
						p = this.Properties[xtr.Name];
						if(p != null)
						{
							p.Deserialize(xtr, o);
						}
						else
						{
							xtr.Skip();
						}
					}
					else
					{
						xtr.ReadStartElement(xtr.Name);
					}
				}
				xtr.ReadEndElement();
			}
		}

		/// <summary>
		/// An object implementing IXmlDeserializable reads the element itself. Otherwise every
		/// child node is cast to XmlElement, so a text or comment node among them raises an
		/// InvalidCastException. Children whose names match no property are ignored.
		/// </summary>
		public void Deserialize(XmlElement e, object o)
		{
			if(o is IXmlDeserializable)
				((IXmlDeserializable)o).Deserialize(this, e);
			else
			{
				XmlNodeList l = e.ChildNodes;
				for(int i=0;i<l.Count;i++)
				{
					XmlElement xe = (XmlElement)l[i];
					Property p = properties[xe.Name];
					if(p != null)
					{
						p.Deserialize(xe, o);
					}
				}
			}
		}

		/// <summary>
		/// Parses the string, creates a fresh instance for the user and fills it. The reader is
		/// closed whether or not this succeeds.
		/// </summary>
		public object NewObject(string input, IUser user)
		{
			XmlTextReader xtr = null;
			object o = null;
			try
			{
				xtr = new XmlTextReader(input, XmlNodeType.Document, null);
				o = this.NewObject(xtr, user);
			}
			finally
			{
				if(xtr != null)
					xtr.Close();
			}
			return o;
		}

		public object NewObject(string input)
		{
			return NewObject(input, null);
		}

		/// <summary>
		/// The instance is created first, so Class and User are already set on commands and data
		/// objects when their properties are read.
		/// </summary>
		public object NewObject(XmlTextReader xtr, IUser user)
		{
			object o = NewObject(user);
			Deserialize(xtr, o);
			return o;
		}

		public object NewObject(XmlTextReader xtr)
		{
			return NewObject(xtr, null);
		}

		public object NewObject(XmlElement e, IUser user)
		{
			object o = NewObject(user);
			Deserialize(e, o);
			return o;
		}

		public object NewObject(XmlElement e)
		{
			return NewObject(e, null);
		}

		/// <summary>
		/// Reads e into a temporary instance with no user, then merges it into o, skipping the
		/// named properties. MergeObject returns at once when the runtime types differ, so nothing
		/// is copied unless o is exactly the type this Class creates.
		/// </summary>
		public void FillObject(XmlElement e, object o, params string[] excludeProperties)
		{
			object oTemp = NewObject(e);
			if(oTemp != null)
				MergeObject(o, oTemp, excludeProperties);
		}

		public void FillObject(XmlElement e, object o)
		{
			// The null argument becomes a null array, so every property is merged.
			FillObject(e, o, null);
		}

		/// <summary>
		/// Serializes both objects into doc and compares the two root elements with doc.Diff. When
		/// that returns null, a new element named like the first root collects the results of
		/// diffing every child of the first object with every child of the second. For example, 3
		/// and 4 children give 12 comparisons, and only non-null results are appended.
		/// </summary>
		public XmlElement Diff(object o1, object o2, Document doc)
		{
			XmlElement xe1 = Serialize(o1, doc);
			XmlElement xe2 = Serialize(o2, doc);

			XmlElement xe = doc.Diff(xe1, xe2);
			XmlElement ret = null;
			if(xe == null)
			{
				ret = doc.CreateElement(xe1.Name);
				XmlNodeList l1 = xe1.ChildNodes;
				XmlNodeList l2 = xe2.ChildNodes;
				for(int i=0;i<l1.Count;i++)
				{
					for(int j=0;j<l2.Count;j++)
					{
						xe = doc.Diff((XmlElement)l1.Item(i), (XmlElement)l2.Item(j));
						if(xe != null)
							ret.AppendChild(xe);
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// With a library, the instance is created from the library's assembly by FullName;
		/// otherwise it comes from the assembly that defines the type. Assembly.CreateInstance uses
		/// the public parameterless constructor and returns null when no type of that name is
		/// found.
		/// </summary>
		protected object CreateNewInstance()
		{
			if(this.library != null)
				return library.Assembly.CreateInstance(this.FullName);
			return Type.Assembly.CreateInstance(FullName);
		}

		/// <summary>
		/// Commands get this Class attached, and data objects get both this Class and the user; any
		/// other type comes back as created. isCommand is tested first, so a type flagged as both
		/// only gets its Class set.
		/// </summary>
		public object NewObject(IUser user)
		{
			if(isCommand)
			{
				homegrown.command.Command o = (homegrown.command.Command)CreateNewInstance();
				o.Class = this;
				return o;
			}
			else if(IsDataObject)
			{
				homegrown.data.Object o = (homegrown.data.Object)CreateNewInstance();
				o.Class = this;
				o.User = user;
				return o;
			}
			else
				return CreateNewInstance();
		}

		public object NewObject()
		{
			return NewObject((IUser)null);
		}

		public void MergeObject(object o, object mergeWith, bool valuesOnly)
		{
			MergeObject(o, mergeWith, null, valuesOnly);
		}

		/// <summary>
		/// Returns without changes when o and mergeWith have different runtime types. Otherwise
		/// each property not excluded by lower-case name merges its value from mergeWith into o,
		/// with valuesOnly passed to each Property.
		/// </summary>
		public void MergeObject(object o, object mergeWith, StringList excludeProperties, bool valuesOnly)
		{
			if(o.GetType() != mergeWith.GetType())
				return;
			for(int i=0;i<properties.Count;i++)
			{
				if(excludeProperties == null || !excludeProperties.Contains(properties[i].NameLowerCase))
					properties[i].Merge(o, mergeWith, valuesOnly);
			}
		}

		/// <summary>
		/// Array variant. Names are compared after lower-casing with Translator.LatinCulture, so
		/// ["Name"] excludes the property "name". Properties are merged through the two-argument
		/// Merge.
		/// </summary>
		public void MergeObject(object o, object mergeWith, string[] excludeProperties)
		{
			if(o.GetType() != mergeWith.GetType())
				return;
			for(int i=0;i<properties.Count;i++)
			{
				if(excludeProperties != null)
				{
					int j = 0;
					// Scans for a match; j equals the array length only when no excluded name
					// matched.
					for(j=0;j<excludeProperties.GetLength(0) && !excludeProperties[j].ToLower(Translator.LatinCulture).Equals(properties[i].NameLowerCase);j++);
					if(j == excludeProperties.GetLength(0))
					{
						properties[i].GetValue(mergeWith);
						properties[i].Merge(o, mergeWith);
					}
				}
				else
					properties[i].Merge(o, mergeWith);
			}
		}

		/// <summary>
		/// The result is aligned with propertyNames: an unknown name adds an empty string at its
		/// position.
		/// </summary>
		public StringList GetPropertyStringValues(StringList propertyNames, object o)
		{
			StringList l = new StringList();
			foreach(string s in propertyNames)
			{
				Property p = Properties[s];
				if(p != null)
					l.Add(p.GetStringValue(o));
				else
					l.Add(string.Empty);
			}
			return l;
		}

		/// <summary>
		/// Same alignment as GetPropertyStringValues, with null for unknown names.
		/// </summary>
		public object[] GetPropertyValues(StringList propertyNames, object o)
		{
			ArrayList l = new ArrayList();
			foreach(string s in propertyNames)
			{
				Property p = Properties[s];
				if(p != null)
					l.Add(p.GetValue(o));
				else
					l.Add(null);
			}
			return l.ToArray();
		}

		public void MergeObject(object o, object mergeWith)
		{
			MergeObject(o, mergeWith, null, false);
		}
		/// <summary>
		/// Records the type, splits its full name, sets the four base-class flags and builds the
		/// property list. The base types are looked up with Type.GetType by name only, which
		/// searches the calling assembly and mscorlib. A failure on one property is wrapped with
		/// that property's name, and any failure is then rethrown wrapped with the type's name.
		/// </summary>
		public Class(System.Type t)
		{
			type = t;
			try
			{
				this.FullName = t.FullName;
				isCommand = t.IsSubclassOf(System.Type.GetType("homegrown.command.Command"));
				isDataCommand = t.IsSubclassOf(System.Type.GetType("homegrown.data.Command"));
				isDataObject = t.IsSubclassOf(System.Type.GetType("homegrown.data.Object"));
				isServerCommand = t.IsSubclassOf(System.Type.GetType("homegrown.server.Command"));
				// Type.GetProperties without flags returns public properties, both instance and
				// static.
				System.Reflection.PropertyInfo[] pis = t.GetProperties();
				for(int i=0;i<pis.GetLength(0);i++)
				{	
					System.Reflection.PropertyInfo pi = pis[i]; 
					try
					{
						System.Reflection.MethodInfo get = pi.GetGetMethod();
						System.Reflection.MethodInfo set = pi.GetSetMethod();
						// A property is kept unless its type is in homegrown.reflection, its type
						// is an array, or it has a public accessor that is abstract or static.
						// GetGetMethod and GetSetMethod return null for non-public accessors, so
						// those accessors do not exclude it.
						if(!pi.PropertyType.Namespace.Equals("homegrown.reflection") && !pi.PropertyType.IsArray){
							if(!pi.CanRead || get == null || (!get.IsAbstract && !get.IsStatic)){
								if(!pi.CanWrite || set == null || (!set.IsAbstract && !set.IsStatic)){
									homegrown.reflection.Property p = new homegrown.reflection.Property(pi, this);
									properties.Add(p);
								}
							}
						}
					}
					catch(Exception eex)
					{
						throw new Exception("Unable to create property for propertyinfo '"+pi.Name+"'", eex);
					}
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Unable to create class for type '" + this.type.FullName + "'", ex);
			}
		}
		/// <summary>
		/// library is assigned only after the one-argument constructor finishes, so Property
		/// objects created there see a Class whose Library is still null.
		/// </summary>
		public Class(System.Type t, Library l)
			: this(t)
		{
			library = l;
		}

		/// <summary>
		/// Returns the short name only, without the namespace.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}
}
}
