/*
 * Keeps a CollectionBase list plus any number of named lookup tables, each mapping an indexed
 * value to the list position of its item. Subclasses register a table with createIndex, then add
 * or insert items with a Hashtable of index name to value. Before the list changes,
 * testIndexedValues checks that every name exists and every value is new. Insertion and removal
 * renumber the positions stored in all tables, so indexOf, contains and getValueByIndexedValue
 * keep pointing at the right item.
 */
namespace homegrown 
{
	using System;
	using System.Collections;
	
	public abstract class BaseIndexedList: CollectionBase 
	{
		/// <summary>
		/// Index name to a Hashtable that maps each indexed value to an int list position.
		/// </summary>
		private Hashtable indexes = new Hashtable();

		protected bool hasIndex(string key) 
		{
			return indexes.ContainsKey(key);
		}

		protected Hashtable getIndex(string key) 
		{
			if (!hasIndex(key)) 
			{
				return null;
			}
			else 
			{
				return (Hashtable)( indexes[key] );
			}
		}
		
		/// <summary>
		/// Returns the existing table when the name is already registered, so a second call keeps
		/// the earlier entries.
		/// </summary>
		protected Hashtable createIndex(string key) 
		{
			if (!indexes.ContainsKey(key)) 
			{
				indexes.Add(key, new Hashtable());
			}
			return (Hashtable)indexes[key];
		}

		protected int getIndexByIndexedValue(string key, object indexedValue) 
		{
			if (hasIndex(key) && getIndex(key).ContainsKey(indexedValue)) 
			{
				return (int)( ((Hashtable)indexes[key])[indexedValue]);
			}
			else 
			{
				return -1;
			}
		}

		protected object getValueByIndexedValue(string key, object indexedValue) 
		{
			int i = getIndexByIndexedValue(key, indexedValue);
			if (i < 0 || i >= Count) 
			{
				return null;
			}
			return this.List[i];
		}

		/// <summary>
		/// Stops at the first missing index name or already used value; with throwException false
		/// that gives false instead of an ArgumentException.
		/// </summary>
		protected bool testIndexedValues(Hashtable indexedValues, bool throwException) 
		{
			IDictionaryEnumerator e = indexedValues.GetEnumerator();
			while (e.MoveNext()) 
			{
				if (!indexes.ContainsKey(e.Key)) 
				{
					if (throwException)
						throw new ArgumentException(String.Format("Index '{0}' not found", e.Key));
					else
						return false;
				}
				if (((Hashtable)indexes[e.Key]).ContainsKey(e.Value)) 
				{
					if (throwException)
						throw new ArgumentException(String.Format("Value '{0}' already present in index '{1}'", 
																	e.Value, e.Key));
					else
						return false;
				}
			}
			return true;
		}

		protected int addObject(object value, System.Collections.Hashtable indexedValues, bool throwException) 
		{
			int retVal;
			IDictionaryEnumerator e;

			if (testIndexedValues(indexedValues, throwException)) 
			{
				// Positions are recorded after List.Add, so each value maps to the slot the item
				// actually got.
				retVal = List.Add(value);
				e = indexedValues.GetEnumerator();
				while (e.MoveNext()) 
				{
					((Hashtable)indexes[e.Key]).Add(e.Value, retVal);
				}
				return retVal;
			} 
			else 
			{
				// When the check failed without throwing, nothing is appended: for each value
				// already present, its stored slot is overwritten with value. The walk stops with
				// -1 at the first unknown index name, and -1 is returned either way.
				IDictionaryEnumerator e2 = indexedValues.GetEnumerator();
				while (e2.MoveNext()) 
				{
					if (!indexes.ContainsKey(e2.Key)) 
					{
						if (throwException)
							throw new ArgumentException(String.Format("Index '{0}' not found", e2.Key));
						else
							return -1;
					}
					if (((Hashtable)indexes[e2.Key]).ContainsKey(e2.Value)) 
					{
						int i = (int)( ((Hashtable)indexes[e2.Key])[e2.Value] );
						if (i > -1 && i < Count) 
						{
							List[i] = value;
						}
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// Renumbers one table around a list position; keys are gathered first and changed
		/// afterwards, since a Hashtable cannot be altered while enumerated. Example with a:0, b:1,
		/// c:2 and index 1: an insert makes b 2 and c 3; a removal drops b (at most one key) and
		/// makes c 1.
		/// </summary>
		private void updateIndex(Hashtable indexToUpdate, int index, bool insert) 
		{
			ArrayList idxs = new ArrayList();
			IDictionaryEnumerator e = indexToUpdate.GetEnumerator();
			object removedKey = null;
			while (e.MoveNext()) 
			{
				int i = (int)( e.Value );
				if ((insert && i == index) || i > index)
				{
					idxs.Add(e.Key);
				}
				else if ( !insert && i==index) 
				{
					removedKey = e.Key;
				}
			}
			if (removedKey != null) 
			{
				indexToUpdate.Remove(removedKey);
			}
			for (int i = 0 ; i < idxs.Count ; i++) 
			{
				int z = (int)(indexToUpdate[idxs[i]]);
				z = insert ? ++z : --z;
				indexToUpdate.Remove(idxs[i]);
				indexToUpdate.Add(idxs[i], z);
			}
		}

		private void updateIndexes(int index, bool insert) 
		{
			IDictionaryEnumerator e = indexes.GetEnumerator();
			
			while (e.MoveNext()) 
			{
				updateIndex((Hashtable)e.Value, index, insert);
			}
		}

		protected void insertObject(int index, object value, System.Collections.Hashtable indexedValues, bool throwException) 
		{
			if (index >= Count)
			{
				addObject(value, indexedValues, throwException);
				return;
			}
			if (testIndexedValues(indexedValues, throwException)) 
			{
				// Stored positions move up before the insert, so the new values, added at index
				// afterwards, are not shifted with them.
				updateIndexes(index, true);
				List.Insert(index, value);
				IDictionaryEnumerator e = indexedValues.GetEnumerator();
				while (e.MoveNext()) 
				{
					((Hashtable)indexes[e.Key]).Add(e.Value, index);
				}
			}
		}

		protected int indexOf(string indexName, object indexedValue) 
		{
			if (indexes.ContainsKey(indexName) && ((Hashtable)indexes[indexName]).ContainsKey(indexedValue)) 
			{
				return (int)( ((Hashtable)indexes[indexName])[indexedValue] );
			}
			else 
			{
				return -1;
			}
		}

		protected bool contains(string indexName, object indexedValue) 
		{
			return indexOf(indexName, indexedValue) > -1;
		}

		/// <summary>
		/// Hides the base RemoveAt; positions are fixed after the item is gone, dropping the entry
		/// for index and moving later ones down.
		/// </summary>
		public new void RemoveAt(int index) 
		{
			base.RemoveAt(index);
			updateIndexes(index, false);
		}

		protected void remove(string indexName, object indexedValue) 
		{
			int i = indexOf(indexName, indexedValue);
			if (i > -1) 
			{
				this.RemoveAt(i);
			}
		}

		protected override void OnClear() 
		{
			// Only the tables' contents are cleared; the index names stay registered, so hasIndex
			// is still true afterwards.
			IDictionaryEnumerator e = indexes.GetEnumerator();
			while (e.MoveNext()) 
			{
				((Hashtable)e.Value).Clear();
			}
			base.OnClear();
		}
	}

}
