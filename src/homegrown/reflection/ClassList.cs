/*
 * Holds Class descriptors in insertion order. Three Hashtable indexes map the lower-case full
 * name, the lower-case short name and the Get11Hashcode of the full name to a list position.
 * Adding records a position only for the first class with a given key. Lookups try an index and
 * then fall back to a linear scan, and Remove rebuilds the indexes from scratch.
 */
using System;
using System.Collections;
using homegrown.globalization;
using homegrown.text;
using homegrown.util;

namespace homegrown.reflection
{
	public class ClassList : System.Collections.CollectionBase 
	{
		internal void Add(Class c)
		{
			int i = this.List.Add(c);

			//create indexes for quick access to classes
			if(!this.fullNameIndex.Contains(c.FullNameLowerCase))
                fullNameIndex.Add(c.FullNameLowerCase, i);
			// Short names collide across namespaces: after adding "a.Order" and then "b.Order",
			// "order" keeps pointing at the first.
			if(!this.nameIndex.Contains(c.NameLowerCase))
                nameIndex.Add(c.NameLowerCase, i);
			if(!this.hashIndex.Contains(StringUtil.Get11Hashcode(c.FullName)))
                hashIndex.Add(StringUtil.Get11Hashcode(c.FullName), i);
		}

		internal void AddRange(System.Collections.ICollection collection)
		{
        	foreach (object value in collection)
            	if(value is Class)
					Add((Class)value);
 		}

		/// <summary>
		/// Removing rebuilds the indexes, so the stored positions follow the shifted list.
		/// </summary>
		internal void Remove(Class c)
		{
			this.List.Remove(c);
			// The remaining items are copied before Clear empties the list. Re-adding them
			// recomputes positions, e.g. removing the first of three moves the third from position
			// 2 to 1.
			ArrayList rest = new ArrayList(this.InnerList);
			this.Clear();
			this.AddRange(rest);
		}

		/// <summary>
		/// CollectionBase.Clear calls this hook, so the indexes are emptied along with the list.
		/// </summary>
		protected override void OnClear()
		{
			fullNameIndex.Clear();
			nameIndex.Clear();
			hashIndex.Clear();
		}

        private Hashtable fullNameIndex = new Hashtable();
        private Hashtable nameIndex = new Hashtable();
        private Hashtable hashIndex = new Hashtable();

        public Class this[int index]  
        {
			get{  
				return ((Class)(List[index])); 
			}
		}

        /// <summary>
        /// Case-insensitive lookup. A dotted name is tried as a full name first, then any name is
        /// tried as a short name. A final scan compares both lower-case forms of every class.
        /// </summary>
        public Class this[string name]  
        {
			get
			{
                string lower = name.ToLower(Translator.LatinCulture);
				if(lower.IndexOf(".") > -1 && fullNameIndex.Contains(lower))
				{
					return this[(int)fullNameIndex[lower]];
				}
				else if(nameIndex.Contains(lower))
					return this[(int)nameIndex[lower]];
				
				foreach(Class c in this)
				{
					if(c.FullNameLowerCase == lower || c.NameLowerCase == lower)
						return c;
				}
				return null;
			}
		}
		/// <summary>
		/// Returns the first class added with that hash, or null.
		/// </summary>
		public Class GetByHashCode(int hashCode)
		{
			if(hashIndex.Contains(hashCode))
                return this[(int)hashIndex[hashCode]];
			foreach(Class c in this)
			{
				if(StringUtil.Get11Hashcode(c.FullName) == hashCode)
					return c;
			}
			return null;

		}

	}
}
