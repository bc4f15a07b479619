/*
 * Holds Property objects in order, with two indexes that map a lower-cased name and a name hash
 * code to list positions. Adding a second property whose lower-cased name is already present is
 * ignored.
 */
using System;
using System.Collections;
using homegrown.data.core;
using homegrown.globalization;

namespace homegrown.reflection
{
	public class PropertyList : System.Collections.CollectionBase
	{
		private Hashtable nameIndex = new Hashtable();
		private Hashtable hashIndex = new Hashtable();

		public void Add(Property p)
		{
			if(!nameIndex.Contains(p.NameLowerCase))
			{
				int index = List.Add(p);
				nameIndex.Add(p.NameLowerCase,index);
				// Hashtable.Add throws if another name already produced the same hash code.
				hashIndex.Add(homegrown.util.StringUtil.Get11Hashcode(p.Name),index);
			}
		}

		public void Remove(Property p)
		{
			// Both indexes are rebuilt, so stored positions match the shifted items.
			List.Remove(p);
			ArrayList rest = new ArrayList(InnerList);
			InnerList.Clear();
			nameIndex.Clear();
			hashIndex.Clear();
			foreach(Property q in rest)
				Add(q);
		}

		public Property this[int index]
		{
			get{return (Property)List[index];}
		}

		public Property this[string name]
		{
			get
			{
				// Lookup ignores case; unknown names give null.
				string s = name.ToLower(Translator.LatinCulture);
				if(nameIndex.Contains(s))
				{
					return this[(int)nameIndex[s]];
				}
				else
				{
					return null;
				}
			}
		}

		public Property GetByHashCode(int hashCode)
		{
			if(hashIndex.Contains(hashCode))
			{
				return this[(int)hashIndex[hashCode]];
			}
			else
			{
				return null;
			}
		}
	}
}
