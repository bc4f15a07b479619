/*
 * Wraps a loaded assembly as a Library. The constructor reads the file's version info and turns
 * each public, non-abstract class into a Class. It also loads a language XML and an encrypted
 * dbo.dat document from the manifest resources. When the assembly is not the one running this
 * code, it instantiates eligible classes to record default values, display names and value
 * classes. SetLanguage later reloads the language XML and reapplies names and descriptions, while
 * CreateDump and UpdateDump write the metadata back out as XML. The nested ProxyLibrary emits IL
 * accessors into a dynamic assembly, so property values can be read and written without reflection
 * once GetProxy has created it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

using homegrown.util;
using homegrown.data;
using homegrown.cryptography;
using homegrown.text;
using homegrown.xml;

using homegrown.command;

namespace homegrown.reflection
{
	/// <summary>
	/// Beschreibt eine DLL
	/// </summary>
	public class Library
	{
		/// <summary>
		/// Emits one dynamic assembly per Library and defines proxy types in it whose methods call
		/// a class's property getters and setters directly through IL, casting and boxing between
		/// object and the property type.
		/// </summary>
		internal class ProxyLibrary
		{
			private AssemblyBuilder assembly;
			private ModuleBuilder module;
			/// <summary>
			/// Cached string equality operator, looked up once on first use by getStringCompare.
			/// </summary>
			private MethodInfo stringCompare;
			/// <summary>
			/// Maps label names to labels of the ILGenerator currently being filled; each Create
			/// method replaces it with a fresh table because a Label is only valid in the generator
			/// that defined it.
			/// </summary>
			private Hashtable labelCache;
			private Library library;
			/// <summary>
			/// Maps primitive types to the indirect load opcode that reads a value of that type
			/// through the pointer left by Unbox; types not listed are loaded with Ldobj instead.
			/// </summary>
			private Hashtable ilTypes = new Hashtable();

			private MethodInfo getStringCompare()
			{
				if (stringCompare == null)
					stringCompare = typeof(string).GetMethod("op_Equality", BindingFlags.Static | BindingFlags.Public);
				return stringCompare;
			}

			/// <summary>
			/// Returns the same Label for a name on every call within one proxy, so the branch
			/// emitted before a block and the MarkLabel after it share one target; e.g. GetSizeEnd
			/// is defined at the Brfalse_S and marked after the getter's Ret.
			/// </summary>
			private Label getOrCreateLabel(string name, ILGenerator il)
			{
				if (labelCache == null)
					labelCache = new Hashtable();

				if (!labelCache.ContainsKey(name))
				{
					labelCache.Add(name, il.DefineLabel());
				}
				return (Label)labelCache[name];
			}
			
			public ProxyLibrary(Library lib)
			{
				library = lib;

				AssemblyName an = new AssemblyName();
				// The dynamic assembly is named after the wrapped one plus Proxy and versioned
				// from the product version, so the Library needs its assembly and version info
				// before a proxy is built.
				an.Name = lib.Assembly.GetName().Name + "Proxy";
				an.Version = new Version(lib.ProductVersion.Major, lib.ProductVersion.Minor, lib.ProductVersion.Build, lib.ProductVersion.Revision);
				// Created with Run access in the current application domain, so the emitted types
				// exist only in memory.
				assembly = System.Threading.Thread.GetDomain().DefineDynamicAssembly(an, AssemblyBuilderAccess.Run);
				module = assembly.DefineDynamicModule(an.Name + "Module");
		
				ilTypes = new Hashtable();
				ilTypes[typeof(sbyte)] = OpCodes.Ldind_I1;
				ilTypes[typeof(byte)] = OpCodes.Ldind_U1;
				ilTypes[typeof(char)] = OpCodes.Ldind_U2;
				ilTypes[typeof(short)] = OpCodes.Ldind_I2;
				ilTypes[typeof(ushort)] = OpCodes.Ldind_U2;
				ilTypes[typeof(int)] = OpCodes.Ldind_I4;
				ilTypes[typeof(uint)] = OpCodes.Ldind_U4;
				ilTypes[typeof(long)] = OpCodes.Ldind_I8;
				ilTypes[typeof(ulong)] = OpCodes.Ldind_I8;
				ilTypes[typeof(bool)] = OpCodes.Ldind_I1;
				ilTypes[typeof(double)] = OpCodes.Ldind_R8;
				ilTypes[typeof(float)] = OpCodes.Ldind_R4;
			}

			private string getFileName()
			{
				if (assembly != null)
					return assembly.GetName().Name + ".dll";
				return null;
			}

			public void Save()
			{
				System.Threading.Thread.Sleep(1000);
				assembly.Save(assembly.GetName().Name + ".dll");
			}

			/// <summary>
			/// Builds a sealed IPropertyProxy type for one property: GetValue(target) and
			/// SetValue(target, value) cast the target to the declaring class and call get_Name or
			/// set_Name on it.
			/// </summary>
			public IPropertyProxy CreatePropertyProxy(Property p)
			{
				// The type name is the class full name, a dot, the property name and Proxy, e.g.
				// class a.Item with property Size gives a.Item.SizeProxy; the same name is used
				// below to instantiate it, and a module does not accept the same type name twice.
				TypeBuilder tb = module.DefineType(p.ParentClass.FullName + "." + p.Name + "Proxy", TypeAttributes.Public | TypeAttributes.Sealed);
				tb.DefineDefaultConstructor(MethodAttributes.Public);

				tb.AddInterfaceImplementation(typeof(IPropertyProxy));

				MethodBuilder mbGet = tb.DefineMethod("GetValue", (MethodAttributes.Public | MethodAttributes.Virtual), typeof(object), new Type[] { typeof(object) });
				ILGenerator ilGet = mbGet.GetILGenerator();


				MethodBuilder mbSet = tb.DefineMethod("SetValue", (MethodAttributes.Public | MethodAttributes.Virtual), null, new Type[] { typeof(object), typeof(object) });
				labelCache = new Hashtable();
			
				ILGenerator ilSet = mbSet.GetILGenerator();
				
				// Argument 0 is the proxy itself, so Ldarg_1 is the target; a value-type result is
				// boxed so it can be returned as object.
				if (p.CanRead)
				{
					ilGet.Emit(OpCodes.Ldarg_1);
					ilGet.Emit(OpCodes.Castclass, p.ParentClass.Type);
					ilGet.Emit(OpCodes.Callvirt, p.ParentClass.Type.GetMethod("get_" + p.Name));
					if (p.Type.IsValueType || p.Type.IsEnum)
						ilGet.Emit(OpCodes.Box, p.Type);
					ilGet.Emit(OpCodes.Ret);
				}

				// The setter call needs the target on the stack first, then the value converted to
				// the property type.
				if (p.CanWrite)
				{
					ilSet.Emit(OpCodes.Ldarg_1);
					ilSet.Emit(OpCodes.Castclass, p.ParentClass.Type);
					ilSet.Emit(OpCodes.Ldarg_2);

					// A boxed value is unboxed to a pointer and dereferenced with the opcode from
					// ilTypes, e.g. an int property uses Ldind_I4; other value types fall back to
					// Ldobj, while reference types only need a cast.
					if (p.Type.IsEnum || p.Type.IsValueType)
					{
						ilSet.Emit(OpCodes.Unbox, p.Type);
						Type ty = p.Type.IsEnum ? p.Type.UnderlyingSystemType : p.Type;
						if( ilTypes.Contains(ty))
							ilSet.Emit((OpCode)ilTypes[ty]);
						else
							ilSet.Emit(OpCodes.Ldobj, ty);
					}
					else
						ilSet.Emit(OpCodes.Castclass, p.Type);
					
					ilSet.Emit(OpCodes.Callvirt, p.ParentClass.Type.GetMethod("set_" + p.Name));
					ilSet.Emit(OpCodes.Ret);
				}

				// This trailing body is what runs when the property is not readable, so GetValue
				// then returns null; after a readable body it is never reached.
				ilGet.Emit(OpCodes.Ldnull);
				ilGet.Emit(OpCodes.Ret);

				// Likewise, a non-writable property gets a SetValue that returns without doing
				// anything.
				ilSet.Emit(OpCodes.Ret);

				// The type must be completed before an instance of it can be created.
				tb.CreateType();
			
				return (IPropertyProxy)assembly.CreateInstance(p.ParentClass.FullName + "." + p.Name + "Proxy");
			}

			/// <summary>
			/// Builds one sealed IClassProxy type for a whole class: GetPropertyValue(name, target)
			/// and SetPropertyValue(name, value, target) test the name against each property in
			/// turn and dispatch to the matching accessor.
			/// </summary>
			public IClassProxy CreateClassProxy(Class c)
			{
				TypeBuilder tb = module.DefineType(c.FullName + "Proxy", TypeAttributes.Public | TypeAttributes.Sealed);
				tb.DefineDefaultConstructor(MethodAttributes.Public);

				tb.AddInterfaceImplementation(typeof(IClassProxy));

				MethodBuilder mbGet = tb.DefineMethod("GetPropertyValue", (MethodAttributes.Public | MethodAttributes.Virtual), typeof(object), new Type[] { typeof(string), typeof(object) });
				ILGenerator ilGet = mbGet.GetILGenerator();

				MethodBuilder mbSet = tb.DefineMethod("SetPropertyValue", (MethodAttributes.Public | MethodAttributes.Virtual), null, new Type[] { typeof(string), typeof(object), typeof(object) });
				labelCache = new Hashtable();
			
				ILGenerator ilSet = mbSet.GetILGenerator();

				
				// Each property adds a block that compares argument 1 with its name, jumps past
				// the block when unequal, and otherwise calls the accessor and returns; for
				// properties A and B, GetPropertyValue("B", x) fails the A test, jumps to GetAEnd,
				// then matches B.
				foreach(Property p in c.Properties)
				{
					if (p.CanRead)
					{
						// Check for name
						ilGet.Emit( OpCodes.Ldarg_1 );
						ilGet.Emit( OpCodes.Ldstr, p.Name  );
						ilGet.Emit( OpCodes.Call, getStringCompare() );
						ilGet.Emit( OpCodes.Brfalse_S, getOrCreateLabel("Get" + p.Name + "End", ilGet) );
						
						ilGet.Emit( OpCodes.Ldarg_2 );
						ilGet.Emit( OpCodes.Castclass, c.Type );
						ilGet.Emit( OpCodes.Callvirt, c.Type.GetMethod("get_" + p.Name) );
						if (p.Type.IsValueType || p.Type.IsEnum)
							ilGet.Emit(OpCodes.Box, p.Type);
						ilGet.Emit(OpCodes.Ret);
						ilGet.MarkLabel(getOrCreateLabel("Get" + p.Name + "End", ilGet));
					}

					if (p.CanWrite)
					{
						ilSet.Emit( OpCodes.Ldarg_1  );
						ilSet.Emit( OpCodes.Ldstr, p.Name  );
						ilSet.Emit( OpCodes.Call, getStringCompare() );
						ilSet.Emit( OpCodes.Brfalse_S, getOrCreateLabel("Set" + p.Name + "End", ilSet) );
				
						// In SetPropertyValue the target is argument 3 and the value argument 2,
						// so the target is pushed first to keep the setter's stack order.
						ilSet.Emit( OpCodes.Ldarg_3);
						ilSet.Emit( OpCodes.Castclass, c.Type );
						ilSet.Emit( OpCodes.Ldarg_2);
						
						if (p.Type.IsEnum || p.Type.IsValueType)
						{
							ilSet.Emit(OpCodes.Unbox, p.Type);
							Type ty = p.Type.IsEnum ? p.Type.UnderlyingSystemType : p.Type;
							if( ilTypes.Contains(ty))
								ilSet.Emit((OpCode)ilTypes[ty]);
							else
								ilSet.Emit(OpCodes.Ldobj, ty);
						}
						else
							ilSet.Emit(OpCodes.Castclass, p.Type);
						
						ilSet.Emit( OpCodes.Callvirt, c.Type.GetMethod("set_" + p.Name) );
						ilSet.Emit( OpCodes.Ret  );
						ilSet.MarkLabel(getOrCreateLabel("Set" + p.Name + "End", ilSet));
					}
				}

				// Reached when no property name matched: GetPropertyValue returns null and
				// SetPropertyValue does nothing.
				ilGet.Emit(OpCodes.Ldnull);
				ilGet.Emit(OpCodes.Ret);

				ilSet.Emit( OpCodes.Ret );

				tb.CreateType();
			
				// Instantiated through the emitted assembly by the name given to DefineType.
				return (IClassProxy)assembly.CreateInstance(c.FullName + "Proxy");
			}
		}

		/// <summary>
		/// Dateiname der Library
		/// </summary>
		private string fileName = "";

		/// <summary>
		/// Vollständiger Name der Library
		/// </summary>
		private string name = "";

		/// <summary>
		/// Kommentare
		/// </summary>
		private string comments = "";

		/// <summary>
		/// Company Name
		/// </summary>
		private string companyName = "";

		/// <summary>
		/// Copyright
		/// </summary>
		private string copyRight = "";

		/// <summary>
		/// Tradmarks
		/// </summary>
		private string tradeMark = "";

		/// <summary>
		/// Sprache
		/// </summary>
		private string lang = "";

		/// <summary>
		/// File Version
		/// </summary>
		private VersionInfo fileVersion = new VersionInfo();

		/// <summary>
		/// Product Version
		/// </summary>
		private VersionInfo productVersion = new VersionInfo();

		/// <summary>
		/// Classes-List
		/// </summary>
		private ClassList classes = new ClassList();

		/// <summary>
		/// Commands-List
		/// </summary>
		private CommandList commands = new CommandList();
		
		/// <summary>
		/// The actual Assembly
		/// </summary>
		private Assembly assembly;

		/// <summary>
		/// Factory this library belongs to; the constructor reads its Language and uses it to
		/// resolve property value classes not found in this library.
		/// </summary>
		private Factory factory;

		private bool isDebugable = false;
		private bool isPreRelease = false;
		private bool isPatched = false;
		private bool isSpecialBuild = false;

		/// <summary>
		/// Language XML loaded from a manifest resource; null until a matching resource loads, and
		/// the source of display names, descriptions and formats.
		/// </summary>
		private Document config;
		/// <summary>
		/// Document parsed from the decrypted dbo.dat resource and exposed through MapData; null
		/// when the assembly has no such resource.
		/// </summary>
		private Document obfuscateData;

		/// <summary>
		/// Chosen at construction; when it is Reflection, GetProxy never builds a ProxyLibrary.
		/// </summary>
		private PropertyAccessType propertyAccessType;
		private ProxyLibrary proxy;

		internal PropertyAccessType PropertyAccessType
		{
			get { return propertyAccessType;  }
		}

		/// <summary>
		/// Creates the ProxyLibrary on the first call and reuses it afterwards; returns null for
		/// PropertyAccessType.Reflection.
		/// </summary>
		internal ProxyLibrary GetProxy()
		{
			if( proxy == null && PropertyAccessType != PropertyAccessType.Reflection )
				proxy = new ProxyLibrary( this );
			return proxy;
			
		}

		public Factory Factory
		{
			get { return factory;  }
			set { factory = value;  }
		}

		/// <summary>
		/// Gibt die Liste aller Klassen zurück
		/// </summary>
		public ClassList Classes
		{
			get { return classes; }
		}

		/// <summary>
		/// Gibt die Liste aller Kommandos zurück
		/// </summary>
		public CommandList Commands
		{
			get { return commands; }
		}

		/// <summary>
		/// Dateiname der Library
		/// </summary>
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		/// <summary>
		/// Vollständiger Name der Library
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// File Version
		/// </summary>
		public VersionInfo FileVersion
		{
			get { return fileVersion; }
		}

		/// <summary>
		/// Product Version
		/// </summary>
		public VersionInfo ProductVersion
		{
			get { return productVersion; }
		}

		/// <summary>
		/// Is this an ingame debugable Version
		/// </summary>
		public bool IsDebugable
		{
			get { return isDebugable;  }
		}

		/// <summary>
		/// Is this an PreREleaseVersion
		/// </summary>
		public bool IsPreRelease
		{
			get { return isPreRelease;  }
		}

		/// <summary>
		/// Is this a SpecialBuild
		/// </summary>
		public bool IsSpecialBuild
		{
			get { return isSpecialBuild;  }
		}

		/// <summary>
		/// Is this a Patched Version
		/// </summary>
		public bool IsPatched
		{
			get { return isPatched;  }
		}


		/// <summary>
		/// CompanyName
		/// </summary>
		public string CompanyName
		{
			get { return companyName;  }
		}

		/// <summary>
		/// Language
		/// </summary>
		public string Language
		{
			get { return lang; }
		}

		/// <summary>
		/// Copyright
		/// </summary>
		public string Copyright
		{
			get { return copyRight;  }
		}

		/// <summary>
		/// Tradmarks
		/// </summary>
		public string TradeMarks
		{
			get { return tradeMark; }
		}

		/// <summary>
		/// Comments
		/// </summary>
		public string Comments
		{
			get { return comments;  }
		}

		/// <summary>
		/// The actual Assembly
		/// </summary>
		public Assembly Assembly
		{
			get { return assembly; }
		}


		
		/// <summary>
		/// Both shortcuts write ISO-8859-1; without the flag, localized display names are used.
		/// </summary>
		public Document CreateDump()
		{
			return CreateDump("ISO-8859-1", false);
		}

		public Document CreateDump(bool original)
		{
			return CreateDump("ISO-8859-1", original);
		}

		/// <summary>
		/// Merges the current classes into the loaded language document: missing class, property
		/// and enumvalue elements are added with code names as display names, while existing ones
		/// keep their text. It changes and returns config itself, so config must already have been
		/// loaded by the constructor or SetLanguage.
		/// </summary>
		public Document UpdateDump()
		{
			foreach(Class c in classes)
			{
				Element ce = config.Root.SelectElement("class[@fullname='" + c.FullName + "']");
				if (ce == null)
				{
					ce = config.Root.CreateChild("class");
					ce.SetAttribute("fullname", c.FullName);
					ce.SetAttribute("displayname", c.Name);
				}

				foreach(Property p in c.Properties)
				{
					Element pe = ce.SelectElement("property[@name='" + p.Name + "']");
					if (pe == null)
					{
						pe = ce.CreateChild("property");
						pe.SetAttribute("name", p.Name);
						pe.SetAttribute("displayname", p.Name);
					}

					if (p.IsEnum)
					{
						for(int i=0; i<p.EnumValues.Count; i++)
						{
							// Enum values are matched by their key rendered with ToString.
							Element ev = pe.SelectElement("enumvalue[@value='" + p.EnumValues.GetKey(i).ToString() + "']");
							if (ev == null)
							{
								ev = pe.CreateChild("enumvalue");
								ev.SetAttribute("value", p.EnumValues.GetKey(i).ToString());
								ev.SetAttribute("name", p.EnumValues.GetByIndex(i).ToString());
								ev.SetAttribute("displayname", p.EnumValues.GetByIndex(i).ToString());
							}
						}				
					}
				}
			}

			return config;
		}

		/// <summary>
		/// Konvertiert das Dokument in ein XML-Dokument
		/// </summary>
		/// <returns>XML-Dokument</returns>
		public Document CreateDump(string encoding, bool original)
		{
			Document dump = new Document("library");
			dump.Encoding = encoding;
			dump.Root.SetAttribute("filename", fileName);
			foreach(Class c in classes)
			{
				Element ce = dump.Root.CreateChild("class");
				ce.SetAttribute("fullname", c.FullName);
				if (original)
					ce.SetAttribute("displayname", c.Name);
				else
					ce.SetAttribute("displayname", c.DisplayName);

				foreach(Property p in c.Properties)
				{
					Element pe = ce.CreateChild("property");
					pe.SetAttribute("name", p.Name);
					if (original)
						pe.SetAttribute("displayname", p.Name);
					else
						pe.SetAttribute("displayname", p.DisplayName);

					// A format string is written only for DateTime, TimeSpan, float and double
					// properties.
					if (p.Type == typeof(DateTime) || p.Type == typeof(TimeSpan) || p.Type == typeof(float) || p.Type == typeof(double))
					{
						pe.SetAttribute("tostringformat", p.ToStringFormat);
					}


					// Entries pair EnumValues with EnumDisplayValues by index, so both lists must
					// hold the same count in the same order.
					if (p.IsEnum)
					{
						for(int i=0; i<p.EnumValues.Count; i++)
						{
							Element ev = pe.CreateChild("enumvalue");
							ev.SetAttribute("value", p.EnumValues.GetKey(i).ToString() );
							ev.SetAttribute("name", p.EnumValues.GetByIndex(i).ToString());
							ev.SetAttribute("displayname", p.EnumDisplayValues.GetByIndex(i).ToString());
						}				
					}
				}
			}

			return dump;
		}


		public string GetLanguage()
		{
			return lang;
		}

		/// <summary>
		/// Normalizes the name to trimmed lower case and returns early when it is unchanged, so a
		/// repeated call reloads nothing. The new value is stored before any resource is read and
		/// stays even if loading fails.
		/// </summary>
		public void SetLanguage( string lang )
		{
			string l = lang.Trim().ToLower();
			if (this.lang.Equals(l))
				return;

			this.lang = l;
			string pattern = l + ".xml";
			// Names are compared after dropping the text up to the first dot, using a suffix
			// match: for de, a resource MyLib.Texts.de.xml becomes Texts.de.xml and matches
			// de.xml. Each matching resource is loaded in turn, so the last one wins.
			string[] resources = assembly.GetManifestResourceNames();
			foreach(String resource in resources)
			{
				string name = resource.Substring(resource.IndexOf(".") + 1);
				if (name.EndsWith(pattern))
				{	
					try
					{
						

						config = new Document();
						config.Load( assembly.GetManifestResourceStream(resource) );

						// aktualisierung im designer
						if (Assembly.GetExecutingAssembly() != assembly)
						{
							//
							// Set Displaynames
							//
							for(int ci=0; ci<classes.Count; ci++)
							{
								Class cl = classes[ci];

								if (!ShouldBeLocalized(cl))
									continue;

								if (config != null)
								{
									Element ce = config.Root.SelectElement("class[@fullname='" + cl.FullName + "']");
									// A missing or empty displayname falls back to the class name;
									// the description is replaced only when the attribute exists.
									if (ce != null && !StringUtil.IsEmpty(ce.GetAttribute("displayname")))
									{	
										cl.DisplayName = ce.GetAttribute("displayname");
									}
									else
									{
										cl.DisplayName = cl.Name;
									}

									if (ce != null && ce.HasAttribute("description"))
									{
										cl.Description = ce.GetAttribute("description");
									}

								}
											
								//
								// Set Propertynames
								//
								for(int pi=0; pi<cl.Properties.Count; pi++)
								{
									Property prop = cl.Properties[pi];

									if (config != null)
									{
										Element pe = config.Root.SelectElement("class[@fullname='" + cl.FullName + "']/property[@name='" + prop.Name + "']");
										if (pe != null)
										{
											// Format and description are taken from the element
											// unconditionally, replacing earlier values.
											prop.ToStringFormat = pe.GetAttribute("tostringformat");
											prop.Description = pe.GetAttribute("description");
									
											prop.DisplayName = StringUtil.IsEmpty(pe.GetAttribute("displayname")) ? prop.Name : pe.GetAttribute("displayname");

											if (prop.IsEnum)
											{
												for(int i=0; i<prop.EnumValues.Count; i++)
												{
													Element ce = pe.SelectElement("enumvalue[@value='" + prop.EnumValues.GetKey(i).ToString() + "']");
													// A configured enum display name is used only if no
													// other value already shows it, keeping names
													// unique; a missing element restores the raw enum
													// name, and a duplicate leaves the old display name
													// in place.
													if (ce != null && !prop.EnumDisplayValues.ContainsValue( ce.GetAttribute("displayname") )  )
													{	
														prop.EnumDisplayValues.SetByIndex(i, ce.GetAttribute("displayname"));
													}
													else if (ce == null)
														prop.EnumDisplayValues.SetByIndex(i, prop.EnumValues.GetByIndex(i).ToString());
	
												}				
											}

										}
										else
										{
											// Properties absent from the document are reset to
											// their code names, and so are all their enum values.
											prop.DisplayName = prop.Name;
											if (prop.IsEnum)
											{
												for(int i=0; i<prop.EnumValues.Count; i++)
													prop.EnumDisplayValues.SetByIndex(i, prop.EnumValues.GetByIndex(i).ToString());
											}
										}
									}
								}
							}
						}
							
					}
					catch(Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Selects the classes that get localized names: command, data object, data command and
		/// server command classes, except four info classes matched by name. It is virtual so a
		/// subclass can change the filter.
		/// </summary>
		protected virtual bool ShouldBeLocalized(Class ci)
		{
			// ggf im designer ausfiltern
			if( ci.IsCommand || ci.IsDataObject || ci.IsDataCommand || ci.IsServerCommand )
			{
				if( !ci.Name.Equals("TableInfo") &&
					!ci.Name.Equals("AssemblyInfo") &&
					!ci.Name.Equals("ClassInfo") &&
					!ci.Name.Equals("EnumInfo")
					)
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Document parsed from the dbo.dat resource in the constructor, or null.
		/// </summary>
		public Document MapData
		{
			get { return obfuscateData; }
		}

		/// <summary>
		/// Konstruktor mit Assembly
		/// </summary>
		/// <param name="a"></param>
		public Library(Assembly a, Factory f) : this(a, f, PropertyAccessType.Reflection)
		{
		}


		/// <summary>
		/// Leaves every field at its initializer value, with no assembly.
		/// </summary>
		public Library()
		{}

		/// <summary>
		/// Does all discovery up front; factory is assigned before the resource loop because that
		/// loop reads Factory.Language.
		/// </summary>
		public Library(Assembly a, Factory f, PropertyAccessType propertyAccessType)
		{
			assembly = a;
			this.propertyAccessType = propertyAccessType;

			factory = f;

			//Reset
			classes.Clear();
			
			// Assembly saven
			if (assembly != null)
			{	
				fileName = assembly.Location;
				// Versions, flags, language and legal strings come from the version resource of
				// the file at Assembly.Location.
				FileVersionInfo v = FileVersionInfo.GetVersionInfo(fileName);
				name = assembly.GetName().FullName;

				// Versionen
				fileVersion.Major = v.FileMajorPart;
				fileVersion.Minor = v.FileMinorPart;
				fileVersion.Build = v.FileBuildPart;
				fileVersion.Revision = v.FilePrivatePart;

				productVersion.Major = v.ProductMajorPart;
				productVersion.Minor = v.ProductMinorPart;
				productVersion.Build = v.ProductBuildPart;
				productVersion.Revision = v.ProductPrivatePart;

				isDebugable = v.IsDebug;
				isPreRelease = v.IsPreRelease;
				isPatched = v.IsPatched;
				isSpecialBuild = v.IsSpecialBuild;

				lang = v.Language;
				copyRight = v.LegalCopyright;
				tradeMark = v.LegalTrademarks;
				companyName = v.CompanyName;
				comments = v.Comments;

				// Typen suchen
				Type[] types = assembly.GetTypes();
				// Only public, non-abstract classes become Class entries, in the order GetTypes
				// returns them.
				for(int i=0; i<types.GetLength(0); i++)
				{
					Type t = types[i];
					
					// Klasse hinzufügen
					if (t.IsClass && !t.IsAbstract && t.IsPublic)
					{
						Class c = new Class(types[i], this);
						classes.Add(c);
					}
				}

				string[] resources = assembly.GetManifestResourceNames();
				foreach(String resource in resources)
				{
					string name = resource.Substring(resource.IndexOf(".") + 1);
					// The language document is loaded only when the factory has a language set,
					// using the same suffix match as SetLanguage.
					if (!StringConverter.IsEmpty(Factory.Language))
					{
						string pattern = Factory.Language.Trim().ToLower() + ".xml";
						if (name.EndsWith(pattern))
						{	
							try
							{
								config = new Document();
								config.Load( assembly.GetManifestResourceStream(resource) );
							}
							catch(Exception )
							{}
						}
					}

					// A resource ending in dbo.dat, in any case, is read whole, decoded as ASCII,
					// decrypted with RijandelCrypto and parsed as XML for MapData.
					if (name.ToLower().EndsWith("dbo.dat"))
					{
						RijandelCrypto cry = new RijandelCrypto();

						Stream stream = assembly.GetManifestResourceStream(resource);
						if (stream != null)
						{
							Byte[] buffer = new Byte[stream.Length];
							
							stream.Read(buffer, 0, Convert.ToInt32(stream.Length));
							
							string xml = System.Text.Encoding.ASCII.GetString(buffer);
							obfuscateData = Document.LoadText(cry.Decrypt(xml, "<DBO_DATA_KEY>"));
						}
					}

				}

				// The remaining setup runs only when the library is a different assembly from the
				// one running this code, with the same class filter as ShouldBeLocalized.
				if (Assembly.GetExecutingAssembly() != assembly)
				{
					for(int ci=0; ci<classes.Count; ci++)
					{
						Class cl = classes[ci];

						// nur im designer .... nicht on and ingame
						if (cl.IsCommand || cl.IsDataObject || cl.IsDataCommand || cl.IsServerCommand)
						{
							if(   !cl.Name.Equals("TableInfo") &&
								!cl.Name.Equals("AssemblyInfo") &&
								!cl.Name.Equals("ClassInfo") &&
								!cl.Name.Equals("EnumInfo")
								)
							{



								//
								// Setup default Values
								//
								object o = null;
								// The class is marked creatable before trying; if NewObject or
								// GetProxy throws, it is marked not creatable and o stays null,
								// which skips the property loop below.
								try 
								{
									cl.IsCreateable = true;
									o = cl.NewObject();
									cl.GetProxy();
								}
								catch(Exception)
								{
									o = null;
									cl.IsCreateable = false;
								}

								if (config != null)
								{
									Element ce = config.Root.SelectElement("class[@fullname='" + cl.FullName + "']");
									if (ce != null)
									{	
										// Unlike SetLanguage, no fallback is applied here, so the
										// display name is whatever the attribute returns.
										cl.DisplayName = ce.GetAttribute("displayname");
									}
								}

								for(int pi=0; o!=null && pi<cl.Properties.Count; pi++)
								{
									Property prop = cl.Properties[pi];
									// The default value is whatever the freshly constructed
									// instance holds.
									prop.DefaultValue = prop.GetValue(o);

									if (config != null)
									{
										Element pe = config.Root.SelectElement("class[@fullname='" + cl.FullName + "']/property[@name='" + prop.Name + "']");
										if (pe != null)
										{
											prop.ToStringFormat = pe.GetAttribute("tostringformat");
											prop.DisplayName = pe.GetAttribute("displayname");
											prop.Description = pe.GetAttribute("description");
											
											if (prop.IsEnum)
											{
												for(int i=0; i<prop.EnumValues.Count; i++)
												{
													// Enum display names are set for every value that
													// has an element, without the uniqueness check
													// SetLanguage applies.
													Element ce = pe.SelectElement("enumvalue[@value='" + prop.EnumValues.GetKey(i).ToString() + "']");
													if (ce != null)
														prop.EnumDisplayValues.SetByIndex(i, ce.GetAttribute("displayname"));
												}				
											}
										}
									}
					
									//
									// Objectlists
									//
									if (prop.IsObjectList)
									{
										// The element type of a list property comes from the list
										// the new instance holds, so a null list or one without a
										// DedicatedType leaves no value class.
										ObjectList ol = (ObjectList)prop.GetValue(o);
										if (ol != null && ol.DedicatedType != null)
										{
											prop.ObjectListType = ol.DedicatedType;

											prop.ValueClass = Classes[ ol.DedicatedType.ToString() ];
										}
									}
									//
									// Object
									//
									else if (prop.IsObject)
									{
										// Object properties look up their class in this library
										// first and fall back to the factory by type name.
										prop.ValueClass = classes[prop.Type.FullName];
										if (prop.ValueClass == null)
										{
											prop.ValueClass = factory.GetClass(prop.Type.ToString());
										}
									}

						

								}

							}
						}
					}
				}
			}

			

	
		}
	}
}
