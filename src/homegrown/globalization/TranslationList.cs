/*
 * Keeps translations in insertion order and indexes them by language. The index key is the
 * Get11Hashcode of the lower-cased language name, and the value is the translation's list
 * position.
 */
using System;
using System.Collections;

namespace homegrown.globalization
{
	public class TranslationList : System.Collections.CollectionBase 
	{ 
		private Hashtable nameIndex = new Hashtable();

		public void Add( Translation translation ) 
		{ 
			// A second translation for a language already present is dropped without notice.
			if(nameIndex.Contains(util.StringUtil.Get11Hashcode(translation.Language.ToLower()))) return;
			int i = List.Add( translation ); 
			nameIndex.Add(util.StringUtil.Get11Hashcode(translation.Language.ToLower()), i);
		}

		public void Remove(string language)
		{
			int inHash = util.StringUtil.Get11Hashcode(language.ToLower());
			if(!nameIndex.ContainsKey(inHash))
				return;

			int index = (int)nameIndex[inHash];
			// RemoveAt shifts later entries down, so the whole index is rebuilt from the list.
			List.RemoveAt(index);
			nameIndex.Clear();
			for(int i=0;i<List.Count;i++)
			{
				Translation t = this[i];
				nameIndex.Add(util.StringUtil.Get11Hashcode(t.Language.ToLower()), i);
			}
		}

		public Translation this[ int index ] 
		{ 
			get 
			{ 
				return( (Translation)List[index] ); 
			} 
		} 

		public Translation this[ string name] 
		{ 
			get 
			{ 
				if(nameIndex.Contains(util.StringUtil.Get11Hashcode(name.ToLower()))) 
				{ 
					return( this[ (int)nameIndex[util.StringUtil.Get11Hashcode(name.ToLower())] ] ); 
				} 
				// Returns null for an unknown language rather than throwing.
				return null; 
			} 
		} 
	}
}
