/*
 * Cache holding each value as BinaryFormatter bytes and keeping the summed byte count, usedSize,
 * at or under maxSize. A put makes room by evicting the least recently read entry until the new
 * bytes fit. Reads deserialize a fresh object and drop entries that have expired, whose dependency
 * reports a change, or that hold no data. A timer sweep every 30 seconds removes expired and
 * changed entries as well. Entries are keyed by an ItemKey pairing key and group, and locking is
 * not supported.
 */
namespace homegrown.cache {
	using System;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Threading;
	using System.Collections;

	public class RestrictedMemoryCache : AbstractCache {
		private readonly int maxSize;
		private readonly Hashtable itemsInMemory;
		private readonly Hashtable locks;
		/// <summary>
		/// One formatter serves both serialization and deserialization.
		/// </summary>
		private readonly BinaryFormatter formatter;
		private readonly Timer markAndSweepTimer;
		private int usedSize;

		public RestrictedMemoryCache(int maxSize) : this(maxSize, new DefaultCacheDateTimeService()) {
		}

		public RestrictedMemoryCache(int maxSize, ICacheDateTimeService dateTimeService) : base(dateTimeService) {
			this.maxSize = maxSize;
			this.itemsInMemory = new Hashtable();
			this.locks = new Hashtable();
			this.formatter = new BinaryFormatter();
			// First sweep after 30000 ms, then one every 30000 ms on a thread-pool thread, so the
			// sweep takes the table lock to run alongside other calls.
			this.markAndSweepTimer = new Timer(new TimerCallback(markAndSweep), null, 30000, 30000); 
		}

		private void markAndSweep(object state) {
			ArrayList itemsToRemove = new ArrayList();

			lock (itemsInMemory.SyncRoot) {
				foreach (DictionaryEntry entry in itemsInMemory) {
					ItemKey itemKey = (ItemKey) entry.Key;
					CacheItem item = (CacheItem) entry.Value;
					// Keys are collected first and removed after enumeration, since the Hashtable
					// cannot change while enumerated; Expire gives back the bytes and disposes the
					// dependency.
					if (item.Expires < DateTimeService.UtcNow) {
						itemsToRemove.Add(itemKey);
					} else if (item.Dependency != null && item.Dependency.DidChange) {
						itemsToRemove.Add(itemKey);
					}
				}
				foreach (object itemKey in itemsToRemove) {
					Expire((CacheItem) itemsInMemory[itemKey]);
					itemsInMemory.Remove(itemKey);
				}
			}
		}

		#region ICache Members

		public override void Put(object key, string groupKey, object val, DateTime expires, ICacheDependency dependency) {
			byte[] valBytes = null;
			if (val != null) {
				valBytes = WriteIntoBytes(val);
			}
			// A value larger than the whole cache is dropped before Remove runs, so an older entry
			// under the same key is kept.
			if (valBytes != null && valBytes.Length > maxSize) {
				return;
			}
			// A key already cached gives its room back before the new bytes are fitted.
			Remove(key, groupKey);
			// Example: with maxSize 1000, usedSize 900 and 300 new bytes, the least recently read
			// entries are evicted until usedSize is 700 or less. A null value skips the loop and
			// is stored with length 0, then dropped on its first read.
			while (valBytes != null && !FitsInMemory(valBytes.Length)) {
				ExpireOne();
			}

			AddToMemory(key, groupKey, expires, dependency, valBytes);
		}

		public override object Get(object key, string groupKey) {
			byte[] data;
			if (TryFromMemory(key, groupKey, out data)) {
				if (data == null) {
					return null;
				} else {
					// Each call deserializes a new object, so changes made to it do not reach the
					// cached bytes.
					return LoadFromBytes(data);
				}
			}
			return null;
		}
		
		public override void Remove(object key, string groupKey) {
			ItemKey itemKey = new ItemKey(key, groupKey);
			CacheItem item;
			lock (itemsInMemory.SyncRoot) {
				item = (CacheItem) itemsInMemory[itemKey];
				if (item != null) {
					// Subtracting before removal keeps usedSize equal to the bytes actually held.
					usedSize -= item.DataLength;
				}
				itemsInMemory.Remove(itemKey);
			}
		}
		
		public override void RemoveGroup(string groupKey) {
			ArrayList itemsToRemove = new ArrayList();

			lock (itemsInMemory.SyncRoot) {
				foreach (DictionaryEntry entry in itemsInMemory) {
					ItemKey itemKey = (ItemKey) entry.Key;
					// String equality on the group; a null groupKey matches the ungrouped entries.
					if (itemKey.Group == groupKey) {
						itemsToRemove.Add(itemKey);
					}
				}

				foreach (object itemKey in itemsToRemove) {
					CacheItem item = (CacheItem)itemsInMemory[itemKey];
					if (item != null) {
						usedSize -= item.DataLength;
					}
					itemsInMemory.Remove(itemKey);
				}
			}
		}
		
		public override bool Contains(object key, string groupKey) {
			CacheItem item;
			return TryFromMemory(key, groupKey, out item) && item != null;
		}
		
		public override void Lock(object key, string groupKey) {
			throw new System.NotSupportedException();
		}
		
		public override bool TryLock(object key, string groupKey, int timeout) {
			throw new System.NotSupportedException();
		}
		
		public override void Release(object key, string groupKey) {
			throw new System.NotSupportedException();
		}
		#endregion

		private void ExpireOne() {
			DateTime smallestDate = DateTime.MaxValue;
			ItemKey itemToRemove = ItemKey.Empty;
			CacheItem itemToExpire = null;

			lock (itemsInMemory.SyncRoot) {
				foreach (DictionaryEntry entry in itemsInMemory) {
					ItemKey itemKey = (ItemKey)entry.Key;
					CacheItem item = (CacheItem)entry.Value;
					// LastAccessed is set only on a successful read, so entries never read keep
					// DateTime.MinValue and go first; with <=, a tie goes to the entry enumerated
					// last.
					if (item.LastAccessed <= smallestDate) {
						smallestDate = item.LastAccessed;
						itemToRemove = itemKey;
						itemToExpire = item;
					}
				}
				if (itemToExpire != null) {
					Expire(itemToExpire);
					itemsInMemory.Remove(itemToRemove);
				}
			}
		}

		private bool FitsInMemory(int length) {
			// Example: with maxSize 1000 and usedSize 700, 300 bytes fit exactly and 301 do not.
			return usedSize + length <= maxSize;
		}

		private void AddToMemory(object key, string groupKey, DateTime expires, ICacheDependency dependency, byte[] byteData) {
			CacheItem item = new CacheItem();
			item.Added = DateTimeService.UtcNow;
			item.Dependency = dependency;
			item.Data = byteData;
			item.DataLength = (byteData != null ? byteData.Length : 0);
			item.Expires = expires;
			item.Group = groupKey;
			item.Key = key;
			ItemKey itemKey = new ItemKey(key, groupKey);
			lock (itemsInMemory.SyncRoot)
			{
				itemsInMemory[itemKey] = item;
				usedSize += item.DataLength;
			}
		}

		/// <summary>
		/// Returns true whenever the key was present, even when the entry was just dropped; data is
		/// then null.
		/// </summary>
		private bool TryFromMemory(object key, string groupKey, out byte[] data) {
			data = null;
			CacheItem item;
			if (!TryFromMemory(key, groupKey, out item)) {
				return false;
			}
			if (item != null && item.Data != null) {
				data = (byte[]) item.Data;
			}
			return true;
		}
		
		private bool TryFromMemory(object key, string group, out CacheItem res) {
			res = null;
			ItemKey itemKey = new ItemKey(key, group);
			lock (itemsInMemory.SyncRoot) {
				CacheItem item = (CacheItem) itemsInMemory[itemKey];
				if (item == null) {
					return false;
				}

				// Each failed check expires and removes the entry but still returns true with res
				// null, which callers treat as no value.
				if (item.Expires < DateTimeService.UtcNow) {
					Expire(item);
					itemsInMemory.Remove(itemKey);
					return true;
				}

				if (item.Dependency != null && item.Dependency.DidChange) {
					Expire(item);
					itemsInMemory.Remove(itemKey);
					return true;
				}
				if (item.Data == null) {
					Expire(item);
					itemsInMemory.Remove(itemKey);
					return true;
				}
				// A hit refreshes LastAccessed, which steers ExpireOne's choice of entry to evict.
				item.LastAccessed = DateTimeService.UtcNow;
				res = item;
				return true;
			}
		}

		/// <summary>
		/// Only gives back the bytes and disposes the dependency; the caller removes the entry from
		/// the table.
		/// </summary>
		private void Expire(CacheItem ci) {
			usedSize -= ci.DataLength;
			if (ci.Dependency != null) {
				ci.Dependency.Dispose();
			}
		}


		private object LoadFromBytes(byte[] data) {
			using (MemoryStream ms = new MemoryStream(data, false)) {
				return formatter.Deserialize(ms);
			}
		}

		private byte[] WriteIntoBytes(object val) {
			using (MemoryStream ms = new MemoryStream()) {
				formatter.Serialize(ms, val);
				return ms.ToArray();
			}
		}

		internal struct ItemKey {
			/// <summary>
			/// Both parts null; used only as the starting value in ExpireOne.
			/// </summary>
			public static readonly ItemKey Empty = new ItemKey(null, null);

			public readonly object Key;
			public readonly string Group;

			public ItemKey(object key)
				: this(key, null) {
			}

			public ItemKey(object key, string group) {
				Key = key;
				Group = group;
			}

			public override int GetHashCode() {
				unchecked {
					long hashCode = 2166136261L;
					// Mixes the two hash codes by multiply and XOR in 64 bits and keeps the low 32
					// bits; a null part counts as 0.
					hashCode = hashCode * 16777619L ^ (Key != null ? Key.GetHashCode() : 0);
					hashCode = hashCode * 16777619L ^ (Group != null ? Group.GetHashCode() : 0);
					return (int)hashCode;
				}
			}

			public override bool Equals(object obj) {
				// Hashtable lookups use this overload: after the cast, ValueType.Equals compares
				// Key and Group field by field with Equals; an argument that is not an ItemKey
				// throws InvalidCastException.
				return base.Equals((ItemKey)obj);
			}

			public bool Equals(ItemKey other) {
				// Compares Key by reference and Group by string value.
				return Key == other.Key && Group == other.Group;
			}
		}

		internal class CacheItem: ICacheItem {
			private DateTime added;
			private DateTime expires;
			private DateTime lastAccessed;
			private object key;
			private string group;
			private object data;
			private ICacheDependency dependency;
			private int dataLength;

			public DateTime Added {
				get { return added; }
				set { added = value; }
			}

			public DateTime Expires {
				get { return expires; }
				set { expires = value; }
			}

			public object Key {
				get { return key; }
				set { key = value; }
			}

			public string Group {
				get { return group; }
				set { group = value; }
			}

			public object Data {
				get { return data; }
				set { data = value; }
			}

			public int DataLength {
				get { return dataLength; }
				set { dataLength = value; }
			}

			public DateTime LastAccessed {
				get { return lastAccessed; }
				set { lastAccessed = value; }
			}

			public ICacheDependency Dependency {
				get { return dependency; }
				set { dependency = value; }
			}
		}
	}
}
