/*
 * Keeps a list of class items together with named lookup tables that map a key, computed per table
 * by the derived class's GetKey, to the positions of the matching items. Every insert, replace,
 * removal and clear passes through the Collection<T> overrides, which check uniqueness first,
 * shift or update the stored positions, then change the underlying list and raise the events. The
 * protected key methods read those tables to find, fetch, replace or remove items by key without
 * scanning the list. Sorting rearranges the list directly and must be followed by RebuildIndexes,
 * which the Sort methods do themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace homegrown
{
	public abstract class IndexedList<T>: Collection<T> where T: class
	{
		/// <summary>
		/// Maps each key to the positions in the outer list of the items that have that key; a
		/// unique table allows one position per key.
		/// </summary>
		private class ListIndex: Dictionary<object, List<int>>
		{
			private string name;
			private bool unique; 
			private bool throwException = true;
			 
			public string Name
			{
				get
				{
					return this.name;
				}
			}
			
			public bool Unique
			{
				get
				{
					return this.unique;
				}
			}
			 
			public ListIndex(string name, bool unique, bool throwException)
			{
				this.name = name;
				this.unique = unique;
				this.throwException = throwException;
			} 
			 
			public bool Test(object key)
			{
				// A key whose position list is empty counts as free, because Update removes
				// positions without removing the key.
				bool result = !this.ContainsKey(key) || !this.unique || this[key].Count == 0;
				if (!result && this.throwException)
				{
					throw new ArgumentException(String.Format("Unique index {0} already contains key {1}", this.name, key), "key");
				}
				return result;
			}
			 
			public void Put(object key, int index)
			{
				if (!this.ContainsKey(key))
				{
					this.Add(key, new List<int>());
				}
				// The empty list is created before the test, so if the test fails without
				// throwing, the key remains with no position recorded.
				if (this.Test(key))
				{
					this[key].Add(index);
				}
			}
			 
			/// <summary>
			/// Shifts stored positions around an insert or removal at index. Insert at 2 turns [1,
			/// 2, 5] into [1, 3, 6]; removal at 2 turns [1, 2, 5] into [1, 4] and drops the key if
			/// its list becomes empty.
			/// </summary>
			public void Modify(int index, bool insert)
			{
				object delKey = null;
				int delIndex = -1;
				Dictionary<object, List<int>>.Enumerator en = this.GetEnumerator();
				while (en.MoveNext())
				{
					int i = 0;
					while (i < en.Current.Value.Count)
					{
						int curIndex = en.Current.Value[i];
						if ((insert && curIndex == index) || curIndex > index)
						{
							int i2 = this[en.Current.Key][i];
							this[en.Current.Key][i] = insert ? i2 + 1 : i2 - 1;
						}
						else
						{
							if (!insert && curIndex == index)
							{
								delKey = en.Current.Key;
								delIndex = i;
							}
						}
						i++;
					}
				}
				// Deletion waits until the loop ends because changing the dictionary while it is
				// being enumerated would throw.
				if (delKey != null && delIndex > -1)
				{
					this[delKey].RemoveAt(delIndex);
					if (this[delKey].Count == 0)
					{
						this.Remove(delKey);
					}
				}
			}
			 
			/// <summary>
			/// Removes every occurrence of index under the old key, then records it under the new
			/// key through Put, which also enforces uniqueness.
			/// </summary>
			public void Update(object oldKey, object newKey, int index)
			{
				if (this.ContainsKey(oldKey))
				{
					List<int> keyIndexes = this[oldKey];
					int i = 0;
					while (i < keyIndexes.Count)
					{
						if (keyIndexes[i] == index)
						{
							keyIndexes.RemoveAt(i);
						}
						else
						{
							i++;
						}
					}
				}
				this.Put(newKey, index);
			}
		}  
		
		/// <summary>
		/// Keyed by the same names that are passed to GetKey.
		/// </summary>
		private Dictionary<string, ListIndex> indexes = new Dictionary<string, ListIndex>();
		private string firstUniqueIndexName;
		/// <summary>
		/// Adding and Removing handlers can cancel the change by setting Cancel on the arguments;
		/// Changed follows every Added, Removed and Cleared.
		/// </summary>
		public event ListModifyEventHandler<T> Adding;
		public event ListEventHandler<T> Added;
		public event ListModifyEventHandler<T> Removing;
		public event ListEventHandler<T> Removed;
		public event EventHandler Cleared;
		public event EventHandler Changed;
		private void modifyIndexes(int index, bool insert)
		{
			Dictionary<string, ListIndex>.Enumerator en = this.indexes.GetEnumerator();
			while (en.MoveNext())
			{
				en.Current.Value.Modify(index, insert);
			}
		}
		/// <summary>
		/// Runs before anything is changed, so a thrown conflict leaves both the list and the
		/// tables untouched. When a replacement has the same key as the item it replaces, that
		/// table is skipped, so the item does not collide with itself.
		/// </summary>
		private void testIndexes(T oldItem, T item)
		{
			Dictionary<string, ListIndex>.Enumerator en = this.indexes.GetEnumerator();
			while (en.MoveNext())
			{
				object key = this.GetKey(en.Current.Key, item);
				if (oldItem == null || !object.Equals(this.GetKey(en.Current.Key, oldItem), key))
				{
					en.Current.Value.Test(key);
				}
			}
		}
		private void updateIndexes(T oldItem, T newItem, int index)
		{
			Dictionary<string, ListIndex>.Enumerator en = this.indexes.GetEnumerator();
			while (en.MoveNext())
			{
				en.Current.Value.Update(this.GetKey(en.Current.Key, oldItem), this.GetKey(en.Current.Key, newItem), index);
			}
		} 
		
		private void putToIndexes(T item, int index)
		{
			Dictionary<string, ListIndex>.Enumerator en = this.indexes.GetEnumerator();
			while (en.MoveNext())
			{
				en.Current.Value.Put(this.GetKey(en.Current.Key, item), index);
			}
		}
		/// <summary>
		/// Keys are stored when an item is put, so if an item's key later changes, the tables do
		/// not show it until RebuildIndexes runs.
		/// </summary>
		protected abstract object GetKey(string indexName, T item);
		protected override void InsertItem(int index, T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			// A cancelled add returns quietly and changes nothing.
			if (!this.OnAdding(item, index))
			{
				return;
			}
			this.testIndexes(null, item);
			// Appending needs no shift. Inserting at 1 into a list of 3 moves the stored positions
			// 1 and 2 up to 2 and 3 before position 1 is recorded for the new item.
			if (index < this.Count)
			{
				this.modifyIndexes(index, true);
			}
			base.InsertItem(index, item);
			this.putToIndexes(item, index);
			this.OnAdded(item, index);
		}
		protected override void SetItem(int index, T item)
		{
			if (index < 0 || index >= this.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			// Unlike insert and removal, replacement raises no events.
			this.testIndexes(base[index], item);
			this.updateIndexes(base[index], item, index);
			base.SetItem(index, item);
		}
		protected override void RemoveItem(int index)
		{
			if (index < 0 || index >= this.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			if (!this.OnRemoving(index))
			{
				return;
			}
			T oldItem = base[index];
			// The item is read before removal so that it can be passed to the Removed handlers.
			base.RemoveItem(index);
			// Drops the removed position from every table and moves higher positions down by one.
			this.modifyIndexes(index, false);
			this.OnRemoved(index, oldItem);
		}
		protected override void ClearItems()
		{
			Dictionary<string, ListIndex>.Enumerator en = this.indexes.GetEnumerator();
			while (en.MoveNext())
			{
				// Only the entries are cleared; the table definitions remain for later inserts.
				en.Current.Value.Clear();
			}
			base.ClearItems();
			this.OnCleared();
		}
		protected virtual bool OnAdding(T item, int index)
		{
			if (this.Adding != null)
			{
				// -1 is turned into Count, the position an appended item would take; OnAdded uses
				// Count - 1 because by then the item has been added.
				ListModifyEventArgs<T> args = new ListModifyEventArgs<T>(item, (index == -1) ? this.Count : index);
				this.Adding(this, args);
				return !args.Cancel;
			}
			return true;
		}
		protected virtual void OnAdded(T item, int index)
		{
			if (this.Added != null)
			{
				ListEventArgs<T> args = new ListEventArgs<T>(item, (index == -1) ? this.Count - 1 : index);
				this.Added(this, args);
			}
			this.OnChanged();
		}
		protected virtual bool OnRemoving(int index, T item)
		{
			if (this.Removing != null)
			{
				ListModifyEventArgs<T> args = new ListModifyEventArgs<T>(item, index);
				this.Removing(this, args);
				return !args.Cancel;
			}
			return true;
		}
		protected virtual bool OnRemoving(int index)
		{
			return this.OnRemoving(index, base[index]);
		}
		protected virtual void OnRemoved(int index, T item)
		{
			if (this.Removed != null)
			{
				this.Removed(this, new ListEventArgs<T>(item, index));
			}
			this.OnChanged();
		}
		protected virtual void OnCleared()
		{
			if (this.Cleared != null)
			{
				this.Cleared(this, EventArgs.Empty);
			}
			this.OnChanged();
		}
		protected virtual void OnChanged()
		{
			if (this.Changed != null)
			{
				this.Changed(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Without arguments, a table is not unique and throws on conflicts.
		/// </summary>
		protected void CreateListIndex(string name)
		{
			this.CreateListIndex(name, false, true);
		}
		protected void CreateListIndex(string name, bool unique)
		{
			this.CreateListIndex(name, unique, true);
		}
		/// <summary>
		/// The first unique table to be created becomes the one that IndexOf, LastIndexOf and
		/// Remove use. Tables start out empty even when the list already has items, so
		/// RebuildIndexes is needed to fill them. Reusing a name throws from Dictionary.Add.
		/// </summary>
		protected void CreateListIndex(string name, bool unique, bool throwException)
		{
			ListIndex lix = new ListIndex(name, unique, throwException);
			if (unique && this.firstUniqueIndexName == null)
			{
				this.firstUniqueIndexName = name;
			}
			this.indexes.Add(name, lix);
		}
		/// <summary>
		/// Refills every table from the current order. Because Put still checks uniqueness,
		/// duplicate keys in a unique table can throw here.
		/// </summary>
		protected void RebuildIndexes()
		{
			Dictionary<string, ListIndex>.Enumerator en = this.indexes.GetEnumerator();
			while (en.MoveNext())
			{
				en.Current.Value.Clear();
			}
			for (int i = 0; i < this.Count; i++)
			{
				en = this.indexes.GetEnumerator();
				while (en.MoveNext())
				{
					en.Current.Value.Put(this.GetKey(en.Current.Key, this[i]), i);
				}
			}
		}
		/// <summary>
		/// Returns a sorted copy, so callers get ascending positions and cannot alter the table. An
		/// unknown table name or key gives an empty list.
		/// </summary>
		protected List<int> IndexesOfKey(string indexName, object key)
		{
			List<int> result = new List<int>();
			if (this.indexes.ContainsKey(indexName) && this.indexes[indexName].ContainsKey(key))
			{
				result.AddRange(this.indexes[indexName][key]);
				result.Sort();
			}
			return result;
		}
		/// <summary>
		/// Merges every table, using dIndexes as a set to drop repeats: positions [3, 1] in one
		/// table and [1, 4] in another give [1, 3, 4].
		/// </summary>
		protected List<int> IndexesOfKey(object key)
		{
			List<int> result = new List<int>();
			Dictionary<int, int> dIndexes = new Dictionary<int, int>();
			Dictionary<string, ListIndex>.Enumerator en = this.indexes.GetEnumerator();
			while (en.MoveNext())
			{
				if (en.Current.Value.ContainsKey(key))
				{
					List<int>.Enumerator iEn = en.Current.Value[key].GetEnumerator();
					while (iEn.MoveNext())
					{
						int i = iEn.Current;
						if (!dIndexes.ContainsKey(i))
						{
							dIndexes.Add(i, 0);
							result.Add(i);
						}
					}
				}
			}
			result.Sort();
			return result;
		}
		/// <summary>
		/// Returns the lowest position, because the list from IndexesOfKey is sorted.
		/// </summary>
		protected int IndexOfKey(string indexName, object key)
		{
			List<int> indexes = this.IndexesOfKey(indexName, key);
			if (indexes.Count != 0)
			{
				return indexes[0];
			}
			return -1;
		}
		protected int IndexOfKey(object key)
		{
			Dictionary<string, ListIndex>.Enumerator en = this.indexes.GetEnumerator();
			while (en.MoveNext())
			{
				if (en.Current.Value.ContainsKey(key) && en.Current.Value[key].Count > 0)
				{
					// Takes the first stored position of the first index that has the key. That is
					// not necessarily the lowest position; emptied lists are skipped.
					return en.Current.Value[key][0];
				}
			}
			return -1;
		}
		/// <summary>
		/// Returns the highest position found for the key in any table, or -1.
		/// </summary>
		protected int LastIndexOfKey(object key)
		{
			int result = -1;
			List<int> indexes = this.IndexesOfKey(key);
			if (indexes.Count == 0)
			{
				return -1;
			}
			foreach (int i in indexes)
			{
				result = Math.Max(result, i);
			}
			return result;
		}
		protected int LastIndexOfKey(string indexName, object key)
		{
			int result = -1;
			List<int> indexes = this.IndexesOfKey(indexName, key);
			if (indexes.Count == 0)
			{
				return -1;
			}
			foreach (int i in indexes)
			{
				result = Math.Max(result, i);
			}
			return result;
		}
		protected void RemoveByKey(string indexName, object key)
		{
			int i = this.IndexOfKey(indexName, key);
			if (i >= 0)
			{
				this.RemoveAt(i);
			}
		}
		protected void RemoveByKey(object key)
		{
			int i = this.IndexOfKey(key);
			if (i >= 0)
			{
				this.RemoveAt(i);
			}
		}
		/// <summary>
		/// Looks the positions up again after each removal because the later positions have
		/// shifted. The Count check stops the loop if a Removing handler cancels, since otherwise
		/// the same position would be tried forever.
		/// </summary>
		protected void RemoveAllByKey(string indexName, object key)
		{
			List<int> indexes = this.IndexesOfKey(indexName, key);
			while (indexes.Count > 0)
			{
				int count = this.Count;
				this.RemoveAt(indexes[0]);
				if (this.Count == count)
				{
					break;
				}
				indexes = this.IndexesOfKey(indexName, key);
			}
		}
		protected void RemoveAllByKey(object key)
		{
			List<int> indexes = this.IndexesOfKey(key);
			while (indexes.Count > 0)
			{
				int count = this.Count;
				this.RemoveAt(indexes[0]);
				if (this.Count == count)
				{
					break;
				}
				indexes = this.IndexesOfKey(key);
			}
		}
		/// <summary>
		/// When nothing matches, returns null, because T is a reference type.
		/// </summary>
		protected T GetItemByKey(string indexName, object key)
		{
			List<int> indexes = this.IndexesOfKey(indexName, key);
			if (indexes.Count == 0)
			{
				return default(T);
			}
			return base[indexes[0]];
		}
		protected T GetItemByKey(object key)
		{
			List<int> indexes = this.IndexesOfKey(key);
			if (indexes.Count == 0)
			{
				return default(T);
			}
			return base[indexes[0]];
		}
		protected List<T> GetItemsByKey(string indexName, object key)
		{
			List<int> iIndexes = this.IndexesOfKey(indexName, key);
			List<T> result = new List<T>();
			foreach (int i in iIndexes)
			{
				result.Add(base[i]);
			}
			return result;
		}
		protected List<T> GetItemsByKey(object key)
		{
			List<int> iIndexes = this.IndexesOfKey(key);
			List<T> result = new List<T>();
			foreach (int i in iIndexes)
			{
				result.Add(base[i]);
			}
			return result;
		}
		/// <summary>
		/// Each stored key is cast to TKey, so a key of any other type throws InvalidCastException.
		/// Keys whose position lists were emptied by Update are included.
		/// </summary>
		protected List<TKey> GetKeys<TKey>(string indexName)
		{
			List<TKey> result = new List<TKey>();
			if (this.indexes.ContainsKey(indexName))
			{
				foreach (TKey key in this.indexes[indexName].Keys)
				{
					result.Add(key);
				}
			}
			return result;
		}
		/// <summary>
		/// Replaces by removal then insertion, so Removing and Adding both fire and either can
		/// cancel; a cancelled removal keeps the old item and inserts nothing. If the key is not
		/// found, the item is appended instead.
		/// </summary>
		protected void SetItemByKey(string indexName, object key, T item)
		{
			List<int> indexes = this.IndexesOfKey(indexName, key);
			if (indexes.Count > 0)
			{
				int count = this.Count;
				this.RemoveAt(indexes[0]);
				if (this.Count < count)
				{
					this.Insert(indexes[0], item);
				}
			}
			else
			{
				this.Add(item);
			}
		}
		/// <summary>
		/// Expects ascending positions with no repeats. Each earlier removal moves later items down
		/// by one, so i is subtracted: [2, 5] removes at 2, then at 4.
		/// </summary>
		protected void RemoveByIndexes(List<int> indexes)
		{
			int i = 0;
			while (i < indexes.Count)
			{
				this.RemoveAt(indexes[i] - i);
				i++;
			}
		}
		/// <summary>
		/// Each item goes through InsertItem with its events and uniqueness checks; a throw part
		/// way through keeps the items already added.
		/// </summary>
		public void AddRange(IEnumerable<T> list)
		{
			foreach (T item in list)
			{
				this.Add(item);
			}
		}
		public void InsertRange(int index, IEnumerable<T> list)
		{
			int i = index;
			foreach (T item in list)
			{
				this.Insert(i, item);
				i++;
			}
		}
		/// <summary>
		/// When a unique table exists, the lookup is by key, so any item with the same key matches,
		/// not only this instance.
		/// </summary>
		public new int IndexOf(T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			if (this.firstUniqueIndexName != null)
			{
				return this.IndexOfKey(this.firstUniqueIndexName, this.GetKey(this.firstUniqueIndexName, item));
			}
			return base.IndexOf(item);
		}
		public int LastIndexOf(T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			if (this.firstUniqueIndexName != null)
			{
				return this.LastIndexOfKey(this.firstUniqueIndexName, this.GetKey(this.firstUniqueIndexName, item));
			}
			int i = this.Count - 1;
			while (i > -1)
			{
				// With no unique table, items are compared by reference, because == on a
				// class-constrained T is reference equality.
				if (base[i] == item)
				{
					return i;
				}
				i--;
			}
			return -1;
		}
		public new void Remove(T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			if (this.firstUniqueIndexName != null)
			{
				this.RemoveByKey(this.firstUniqueIndexName, this.GetKey(this.firstUniqueIndexName, item));
			}
			else
			{
				base.Remove(item);
			}
		}
		public void Sort()
		{
			// The cast relies on Items being the List<T> that the default Collection<T>
			// constructor creates. Sorting bypasses InsertItem and SetItem, so no events fire and
			// every position has to be rebuilt afterwards.
			List<T> list = (List<T>)this.Items;
			list.Sort();
			this.RebuildIndexes();
		}
		public void Sort(Comparison<T> comparison)
		{
			List<T> list = (List<T>)this.Items;
			list.Sort(comparison);
			this.RebuildIndexes();
		}
		public void Sort(IComparer<T> comparer)
		{
			List<T> list = (List<T>)this.Items;
			list.Sort(comparer);
			this.RebuildIndexes();
		}
		public void Sort(int index, int count, IComparer<T> comparer)
		{
			List<T> list = (List<T>)this.Items;
			list.Sort(index, count, comparer);
			this.RebuildIndexes();
		}  
		
		/// <summary>
		/// Removes at the same index each time, because each removal moves the next item into that
		/// slot.
		/// </summary>
		public void RemoveRange(int index, int count)
		{
			for (int i = 0; i < count; i++)
			{
				this.RemoveAt(index);
			}
		}
	}
}
