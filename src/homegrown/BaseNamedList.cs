/*
 * Keeps a CollectionBase list of non-null items, each reachable by a name as well as by position.
 * Names are not stored: stringIndex maps a code computed from the name to the item's list
 * position, and the name is lowercased first unless caseSensitive is set. Adds append and record
 * the position. Inserts and removals shift every stored position at or after the change so the
 * positions keep matching the list. Lookups by name, or by an already computed code, read the
 * position and fetch the item.
 */
namespace homegrown 
{
	using System;
	using System.Collections;
	using homegrown.util;

	public class BaseNamedList: System.Collections.CollectionBase 
	{
		/// <summary>
		/// Name code to int list position; names whose codes are equal count as the same name, so
		/// the second one is refused.
		/// </summary>
		private Hashtable stringIndex = new Hashtable();
		protected bool caseSensitive;

		/// <summary>
		/// Default constructor. Initializes a new empty instance of BaseNamedList.
		/// </summary>
		public BaseNamedList()
		{
		}

		/// <summary>
		/// Initializes a new empty instance of the BaseNamedList class with the given case sensitivity for names.
		/// </summary>
		/// <param name="caseSensitive">Whether names are compared case sensitively.</param>
		public BaseNamedList(bool caseSensitive)
		{
			this.caseSensitive = caseSensitive;
		}

		private int GetIdentifierHashCode(string name) 
		{
			// With caseSensitive false, which the parameterless constructor leaves in place,
			// "Item" and "ITEM" give the same code.
			return caseSensitive ? StringUtil.Get11Hashcode(name) : StringUtil.Get11Hashcode(name.ToLower());
		}

		
		/// <summary>
		/// Null values, empty names and names already present are refused with an
		/// ArgumentException, or skipped silently when throwException is false.
		/// </summary>
		protected void AddObject(string name, object value, bool throwException) 
		{
			if (value == null) 
			{
				if (throwException) 
				{
					throw new System.ArgumentException("Value for StringIndex.Add may not be null", "value");
				}
				return;
			}
			if (StringUtil.IsEmpty(name)) 
			{
				if (throwException) 
				{
					throw new System.ArgumentException("Identifier for StringIndex.Add may not be emtpy", "identifier");
				}
				return;
			}
			int h = GetIdentifierHashCode(name);
			if (stringIndex.Contains(h)) 
			{
				if (throwException) 
				{
					throw new System.ArgumentException("Identifier for StringIndex.Add already exists", "identifier");
				}
				return;
			}
			// The stored position is the one List.Add returns, the new last slot.
			stringIndex.Add(h, List.Add(value));
		}

		protected void Insert(int index, string name, object value, bool throwException) 
		{
			if (value == null) 
			{
				if (throwException) 
				{
					throw new System.ArgumentException("Value for StringIndex.Add may not be null", "value");
				}
				return;
			}
			if (StringUtil.IsEmpty(name)) 
			{
				if (throwException) 
				{
					throw new System.ArgumentException("Identifier for StringIndex.Add may not be emtpy", "identifier");
				}
				return;
			}
			int h = GetIdentifierHashCode(name);
			if (stringIndex.Contains(h)) 
			{
				if (throwException) 
				{
					throw new System.ArgumentException("Identifier for StringIndex.Add already exists", "identifier");
				}
				return;
			}
			// Positions stored for items at or after index move up by one with their items.
			List.Insert(index, value);
			ShiftPositions(index, 1);
			// Added after the shift so the new entry keeps index. Example: with a:0 and b:1,
			// inserting c at 1 makes b 2 and c 1.
			stringIndex.Add(h, index);
		}

		protected void AddObject(string name, object value) 
		{
			AddObject(name, value, true);
		}

		/// <summary>
		/// Stored positions of later items move down by one with their items.
		/// </summary>
		protected void RemoveObject(string name) 
		{
			int h = GetIdentifierHashCode(name);
			if (stringIndex.Contains(h)) 
			{
				List.RemoveAt((int)(stringIndex[h]));
				// The entry can still be read here because it is removed only after the shift.
				ShiftPositions((int)(stringIndex[h]) + 1, -1);
				stringIndex.Remove(h);
			}
		}

		protected void InsertObject(int position, string name, object value, bool throwException) 
		{
			// A position past the end appends; a position equal to Count still goes through
			// List.Insert, which also appends.
			if (position > Count) 
			{
				AddObject(name, value, throwException);
				return;
			}
			if (value == null) 
			{
				if (throwException) 
				{
					throw new System.ArgumentException("Value for StringIndex.Add may not be null", "value");
				}
				return;
			}
			if (StringUtil.IsEmpty(name)) 
			{
				if (throwException) 
				{
					throw new System.ArgumentException("Identifier for StringIndex.Add may not be emtpy", "identifier");
				}
				return;
			}
			int h = GetIdentifierHashCode(name);
			if (stringIndex.Contains(h)) 
			{
				if (throwException) 
				{
					throw new System.ArgumentException("Identifier for StringIndex.Add already exists", "identifier");
				}
				return;
			}
			List.Insert(position, value);
			ShiftPositions(position, 1);
			stringIndex.Add(h, position);
		}

		public bool Contains(string name) 
		{
			return stringIndex.Contains(GetIdentifierHashCode(name));
		}

		protected int IndexOf(string name) 
		{
			if (StringUtil.IsEmpty(name)) 
			{
				return -1;
			}
			int h = GetIdentifierHashCode(name);
			if (stringIndex.Contains(h)) 
			{
				return (int)(stringIndex[h]);
			}
			return -1;
		}

		/// <summary>
		/// Hides the base Clear so the name table is emptied together with the list.
		/// </summary>
		public new void Clear() 
		{
			base.Clear();
			stringIndex.Clear();
		}

		/// <summary>
		/// Hides the base RemoveAt; only the first name stored for exactly this position is
		/// dropped, and later positions move down by one.
		/// </summary>
		public new void RemoveAt(int index) 
		{
			base.RemoveAt(index);
			IDictionaryEnumerator e = stringIndex.GetEnumerator();
			while (e.MoveNext()) 
			{
				if ((int)e.Value == index) 
				{
					stringIndex.Remove(e.Key);
					// Leaving the loop at once is needed, since the Hashtable may not change
					// during enumeration.
					break;
				}
			}
			ShiftPositions(index + 1, -1);
		}

		private void ShiftPositions(int from, int offset) 
		{
			// Keys are copied first because assigning through the indexer while enumerating Keys
			// would break the enumerator. Example: positions 0, 2, 3 with from 2 and offset -1
			// become 0, 1, 2.
			foreach (object key in new ArrayList(stringIndex.Keys)) 
			{
				if ((int)stringIndex[key] >= from) 
				{
					stringIndex[key] = (int)stringIndex[key] + offset;
				}
			}
		}

		public void Remove(string name) 
		{
			int i = IndexOf(name);
			if (i > -1) 
			{
				RemoveAt(i);
			}
		}

		/// <summary>
		/// The hash must be the code the list computes for the name, including the lowercased form
		/// when not case sensitive; otherwise nothing is found.
		/// </summary>
		public object GetByHashCode(int hash) 
		{
			if (stringIndex.Contains(hash)) 
			{
				return this.List[(int)(stringIndex[hash])];
			}
			else 
			{
				return null;
			}
		}

		/// <summary>
		/// An empty name gives null without computing a code.
		/// </summary>
		public object GetByIdentifier(string name) 
		{
			if (StringUtil.IsEmpty(name)) 
			{
				return null;
			}
			int h = GetIdentifierHashCode(name);
			if (stringIndex.Contains(h)) 
			{
				return this.List[(int)(stringIndex[h])];
			}
			else
				return null;
		}
	}
}
