/*
 * Factory keeps the loaded libraries, each built from an assembly, plus one flat list of the
 * classes gathered from all of them, so class metadata can be looked up by type name, hash code or
 * System.Type. Loading an assembly adds a Library. Setting Libraries or calling RebuildClassList
 * refills the class list from the libraries. A separate Assemblies list of AssemblyInfo entries
 * serves GetClassInfo, HasObject and CreateObject. Format uses the class lookup to fill brace
 * placeholders in a template from property values of the given objects.
 */
namespace homegrown.reflection
{
	using System;
	using System.Reflection;

	using homegrown.data;
	using homegrown.command;
    using homegrown.text;
    using homegrown.util;

    public class Factory : homegrown.data.Object
	{
		private static Factory globalFactory;
		
		private readonly ObjectList   assemblies;
		private          LibraryList  libraries;
		private readonly CommandList  commands;
		private readonly ClassList    classes = new ClassList();
		private          string       language;

		/// <summary>
		/// Created on first access and then reused, so every caller of GlobalFactory shares the
		/// same libraries and classes.
		/// </summary>
		public static Factory GlobalFactory
		{
			get 
			{
				if (globalFactory == null)
					globalFactory = new Factory();

				return globalFactory;
			}
		}

		public string Language
		{
			get {return this.language;}
			// The new language is passed to each library before it is stored, so the libraries and
			// the factory end with the same value.
			set 
			{
				foreach (Library l in this.libraries)
					l.SetLanguage(value);

				this.language = value;
			}
		}

		public LibraryList Libraries
		{
			get {return this.libraries;}
			// Replacing the libraries also rebuilds the class list, so GetClass never answers from
			// classes of the old libraries.
			set 
			{
				this.libraries = value;
				this.classes.Clear();
				foreach (Library l in this.libraries)
					this.classes.AddRange(l.Classes);
			}
		}

		public ObjectList Assemblies
		{
			get {return this.assemblies;}
		}

		public CommandList Commands
		{
			get {return this.commands;}
		}

		public ClassList Classes
		{
			get { return this.classes; }
		}

        /// <summary>
        /// Each brace element picks an object and a path. For "{o1.Name}", i = 1 and the path
        /// "Name" is resolved on values[1]. An element with no "o&lt;digits&gt;." prefix resolves
        /// its whole text on values[0]. Because Replace changes every copy of an element, a
        /// repeated element becomes one placeholder, and its later entries in args go unused.
        /// </summary>
        public string Format(string format, params object[] values)
        {
            string result = format;

            if (values.Length > 0)
            {
                StringList elements = StringUtil.GetStringsBetween(format, "{", "}");
                StringList args     = new StringList();               
                int argIndex        = 0;
                
                foreach (string element in elements)
                {
                    int i = 0, startIndex = 0;

                    // Only a prefix such as "o2." selects another object; startIndex then skips
                    // past the first dot so only the path is resolved.
                    if (System.Text.RegularExpressions.Regex.IsMatch(element, @"^o\d+\."))
                    {
                        i = StringUtil.ToInt32(StringUtil.GetStringBetween(element, "o", "."), 0);
                        startIndex = element.IndexOf(".") + 1;
                    }

                    object o = values[i];

                    // The class is found by the runtime type's full name, so the object's type
                    // must belong to a loaded library for its placeholder to be filled.
                    Class c = this.GetClass(o.GetType());

                    // An element whose value cannot be resolved or cast to string is passed as
                    // its own text, so it stays in the result unchanged.
                    string value = "{" + element + "}";
                    if(c != null)
                    {
                        try
                        {
                            value = (string)c.ResolveStringValue(element.Substring(startIndex), o);
                        }
                        catch
                        {}
                    }
                    args.Add(value);
                    // Each element is turned into a positional placeholder, so the final
                    // string.Format fills it from args. "{o1.Name}" becomes "{0}" when it is the
                    // first one.
                    result = result.Replace("{" + element + "}", "{" + argIndex.ToString() + "}");
                    argIndex++;
                }

                // With no element the template is returned as it came, so braces in it never
                // reach string.Format.
                if(args.Count > 0)
                    return string.Format(result, args.ToStringArray());
            }

            return result;
        }
        
        /// <summary>
        /// Libraries are searched in order and the first match wins; the lookup ignores case and
        /// returns null instead of throwing when no library has the type.
        /// </summary>
        public System.Type FindType(string name)
		{
			System.Type result = null;
			
			for(int i = 0; i < this.libraries.Count && result == null; i++)
				result = this.Libraries[i].Assembly.GetType(name, false, true);
				
			return result;
		}
		
		
		/// <summary>
		/// Returns the entry from the first AssemblyInfo whose ClassInfos hold the name, or null
		/// when none does.
		/// </summary>
		public ClassInfo GetClassInfo(string n)
		{
			for(int i = 0; i < this.assemblies.Count; i++)
			{
                AssemblyInfo assemblyInfo = (AssemblyInfo)this.assemblies[i];

				if(assemblyInfo.ClassInfos.IndexOf(n) > -1)
					return (ClassInfo)assemblyInfo.ClassInfos[n];
			}
 
			return null;
		}
		
		
		public Class GetClass(System.Type type)
		{
			return this.GetClass(type.FullName);
		}
		
			
		public Class GetClass(string n)
		{			
            return this.classes[n];
        }
		
		public Class GetClass(int hashCode)
		{
			return this.classes.GetByHashCode(hashCode);
		}
		
		/// <summary>
		/// The lookup uses the lower-cased name.
		/// </summary>
		public bool WasLoaded(string n) {return this.libraries[n.ToLower()] != null;}
		
		public bool WasLoaded(System.Reflection.Assembly a)
		{
			for(int i = 0; i < this.libraries.Count; i++)
				if(this.libraries[i].Assembly.Equals(a))
					return true;
					
			return false;
        }

        public Library LoadAssembly(System.Reflection.Assembly a) { return this.LoadAssembly(a, PropertyAccessType.Reflection); }

		/// <summary>
		/// An assembly that is already loaded is not wrapped again; its existing Library is looked
		/// up by the assembly's full name and returned.
		/// </summary>
		public Library LoadAssembly(System.Reflection.Assembly a, PropertyAccessType propertyAccessType)
		{
            try
            {
                if (!this.WasLoaded(a))
                {
                    Library lib = new Library(a, this, propertyAccessType);
                    this.libraries.Add(lib);
                    return lib;
                }
                else
                {
                    return this.Libraries[a.GetName().FullName];
                }
            }
            catch (Exception)
            {
                throw;
            }
		}
		
		/// <summary>
		/// The path is loaded with Assembly.LoadFrom and then handled like any other assembly.
		/// </summary>
		public Library LoadAssembly(string n, PropertyAccessType propertyAccessType) { return this.LoadAssembly(System.Reflection.Assembly.LoadFrom(n), propertyAccessType); }

        public Library LoadAssembly(string n) { return this.LoadAssembly(n, PropertyAccessType.Reflection); }

        public bool HasObject(string n)
		{
			for(int i = 0; i < this.assemblies.Count; i++)
			{
                AssemblyInfo assemblyInfo = (AssemblyInfo)this.assemblies[i];
				
				if(assemblyInfo.ClassInfos.FindFirst(n) != null)
					return true;
			}

			return false;
		}

		/// <summary>
		/// The instance comes from the first AssemblyInfo that lists the name. The cast throws if
		/// the created object is not a homegrown.data.Object.
		/// </summary>
		public object CreateObject(string n)
		{
			for(int i = 0; i < this.assemblies.Count; i++)
			{
                AssemblyInfo assemblyInfo = (AssemblyInfo)this.assemblies[i];

				if(assemblyInfo.ClassInfos.IndexOf(n) > -1)
				{
                    return (homegrown.data.Object)assemblyInfo.Assembly.CreateInstance(n);
                }
			}
			
			return null;
		}



        private void DebugPrintInfos()
        {
            for (int i = 0; i < this.assemblies.Count; i++)
            {
                AssemblyInfo assemblyInfo = (AssemblyInfo)this.assemblies[i];

                for (int j = 0; j < assemblyInfo.ClassInfos.Count; j++)
                {                    
                    ClassInfo classInfo = (ClassInfo)assemblyInfo.ClassInfos[i];                    
                }
            }

        }

        /// <summary>
        /// Clears first so classes from libraries that are gone do not stay behind.
        /// </summary>
        internal void RebuildClassList()
        {
            this.classes.Clear();

            foreach (Library l in this.libraries)
                this.classes.AddRange(l.Classes);
        }

		/// <summary>
		/// The library list is created before any library is added, and the assembly that holds
		/// this code is always loaded first.
		/// </summary>
		public Factory()
		{
            this.libraries = new LibraryList(this);

            this.assemblies = new ObjectList();			
			this.commands   = new CommandList();

            this.libraries.Add(new Library(System.Reflection.Assembly.GetExecutingAssembly(), this));
		}
	}
}
