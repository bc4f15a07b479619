/*
 * In-memory cache built on Hashtables: ungrouped entries live in items, grouped ones in a
 * per-group table inside groups, each table guarded by its own SyncRoot. Every value is wrapped in
 * a CacheItem carrying its expiry. Reads drop an entry once it has expired or holds null, and a
 * timer sweep removes expired entries from all tables. After each put, a strategy set on the cache
 * receives every item. Lock, TryLock and Release give per-key mutual exclusion through lock
 * objects kept in itemLocks.
 */
namespace homegrown.cache {
	using System;
	using System.Collections;
	using System.Threading;
	using homegrown.timer;

	public class HashTableCache : AbstractCache {
		private Hashtable items;
		private Hashtable groups;
		private Hashtable itemLocks;
		private Hashtable groupLocks;
		private ICacheStrategy strategy;
		private ITimerService timerService;

		/// <summary>
		/// Only this constructor sets Enabled on the timer, which sweeps every 10 seconds; the
		/// other constructor leaves that to whoever supplies the timer.
		/// </summary>
		public HashTableCache() : this(new DefaultCacheDateTimeService(), new DefaultTimerService(new TimeSpan(0, 0, 10))) {
			timerService.Enabled = true;
		}
		public HashTableCache(ICacheDateTimeService dateTimeService, ITimerService timerService) : base(dateTimeService) {
			items = new Hashtable(100);
			groups = new Hashtable(10);
			itemLocks = new Hashtable(100);
			groupLocks = new Hashtable(10);
			
			this.timerService = timerService;
			this.timerService.Elapsed += new EventHandler(TimerServiceOnElapsed);
		}

		private void TimerServiceOnElapsed(object sender, EventArgs eventArgs) {
			cleanupHT(items);
			ArrayList coll = null;
			lock(groups.SyncRoot) {
				// The group tables are copied under the groups lock so each one can be swept under
				// its own lock without holding the outer one.
				coll = new ArrayList(groups.Values);
			}
			foreach(Hashtable ht in coll) {
				cleanupHT(ht);
			}
		}

		private void cleanupHT(Hashtable ht) {
			ArrayList itemsToRemove = new ArrayList();
			object key;
			CacheItem item;
			lock(ht.SyncRoot) {
				foreach(DictionaryEntry entry in ht) {
					// Keys are taken as stored, whatever their type; removal then goes through those
					// keys.
					key = entry.Key;
					item = entry.Value as CacheItem;
					// Strict comparison: an item expiring exactly now survives the sweep, while
					// getFromHT, which uses <=, drops it on read.
					if (item.Expires < DateTimeService.UtcNow) {
						itemsToRemove.Add(key);
						continue;
					}
				}

				// Removal waits until enumeration ends, because a Hashtable cannot change while it
				// is enumerated.
				foreach(object keyToRemove in itemsToRemove) {
					ht.Remove(keyToRemove);
				}
			}
		}

		private void putIntoCache(object key, string group, HashTableCache.CacheItem item) {
			if (group == null) {
				lock(items.SyncRoot) {
					// Setting through the indexer replaces any earlier item under the same key
					// instead of throwing.
					items[key] = item;
				}
			} else {
				Hashtable groupHT = null;
				lock(groups.SyncRoot) {
					groupHT = ((groups[group] as Hashtable));
					// A group's table is created on its first put and lives until RemoveGroup.
					if (groupHT == null) {
						groupHT = new Hashtable();
						groups.Add(group, groupHT);
					}
				}

				lock(groupHT.SyncRoot) {
					groupHT[key] = item;
				}
			}
			// After each put the strategy set on the cache gets every item, both ungrouped and
			// grouped; the groups are enumerated without holding their lock.
			if (Strategy != null) {
				ArrayList allItems = new ArrayList(items.Values);

				foreach (Hashtable iterator in groups.Values) {					
						allItems.AddRange(iterator.Values);
				}

				Strategy.Execute(this, allItems);
			}
		}
		private object getFromHT(object key,Hashtable ht) {
			object result = null;
			HashTableCache.CacheItem item = null;
			lock(ht.SyncRoot) {
				item = (HashTableCache.CacheItem)ht[key];
				if (item == null) {
					return null;
				}
				// Expired items and items holding null are removed here and read as null, so a
				// stored null cannot be told apart from a missing key.
				if (item.Expires <= DateTimeService.UtcNow) {
					ht.Remove(key);
				} else if(item.Data == null) {
					ht.Remove(key);
				} else { 
					result = item.Data;
				}
			}
			return result;
		}

		private object getFromCache(object key, string group) {
			if (group == null) {
				return getFromHT(key,items);
			} else {
				Hashtable groupHT = null;
				lock(groups.SyncRoot) {
					groupHT = groups[group] as Hashtable;
				}
				if (groupHT == null) {
					return null;
				}
				return getFromHT(key,groupHT);
			}

		}



		#region ICache Members
		public override void Put(object key, string group, object val, DateTime expires, ICacheDependency dependency) {
			HashTableCache.CacheItem item = new HashTableCache.CacheItem();
			item.Data = val;
			item.Added = DateTimeService.UtcNow;
			item.Key = key;
			item.Group = group;
			item.Expires = expires;
			item.Dependency = dependency;
			putIntoCache(key, group, item);
		}

		public override void RemoveGroup(string group) {
			lock (groups.SyncRoot) {
				// Drops the group's whole table, and with it every item in that group.
				groups.Remove(group);
			}
		}

		public override void Remove(object key, string group) {
			if (group == null) {
				lock(items.SyncRoot) {
					items.Remove(key);
				}
			} else {
				Hashtable groupHT = null;
				lock (groups.SyncRoot) {
					groupHT = groups[group] as Hashtable;
				}
				if (groupHT == null) {
					return;
				}
				lock(groupHT.SyncRoot) {
					groupHT.Remove(key);
				}
			}
		}

		/// <summary>
		/// Entry stored for each cached value, holding the data, key, group, creation and expiry
		/// times and an optional dependency.
		/// </summary>
		internal class CacheItem: ICacheItem {
			object key;
			string group;
			object data;
			DateTime expires;
			DateTime added;
			ICacheDependency dependency;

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

			public DateTime Expires {
				get { return expires; }
				set { expires = value; }
			}

			public DateTime Added {
				get { return added; }
				set { added = value; }
			}

			public ICacheDependency Dependency {
				get { return dependency; }
				set { dependency = value; }
			}

			private object syncRoot = new object();
		}

		public override object Get(object key, string group) {
			return getFromCache(key, group);
		}
		
		public override bool Contains(object key, string group) {
			// Goes through Get, so asking also removes an expired entry.
			return Get(key, group) != null;
		}

		public override void Lock(object key, string group) {
			// Lock objects are found by key alone, so the same key in different groups shares one
			// object.
			object obj = GetLockObject(key, group);
			Monitor.Enter(obj);
			object current;
			// Between lookup and Enter, Release may remove the lock object and another caller may
			// create a new one. Holding a stale object would not exclude that caller, so the loop
			// moves to the current object until the two match.
			while ((current = GetLockObject(key, group)) != obj) {
				Monitor.Exit(obj);
				obj = current;
				Monitor.Enter(obj);
			}
		}
		
		public override bool TryLock(object key, string group, int timeout) {
			object lockObject = GetLockObject(key, group);
			// Each retry waits up to timeout again; false is returned once an attempt times out.
			while (Monitor.TryEnter(lockObject, timeout)) {
				object current = GetLockObject(key, group);
				if (current == lockObject) {
					return true;
				}
				Monitor.Exit(lockObject);
				lockObject = current;
			}
			return false;
		}

		public override void Release(object key, string group) {
			object lockObject = GetLockObject(key, group, false);
			if (lockObject == null) {
				throw new InvalidOperationException("lock could not be found for given parameters, maybe lock wasn't called or a double release occured");
			}
			// Exit and removal happen as one step under the itemLocks lock, which GetLockObject
			// also takes, so a waiter woken by this Exit then finds the object gone and moves to a
			// new one. Monitor.Exit throws SynchronizationLockException if this thread does not
			// hold the monitor.
			lock(itemLocks) {
				Monitor.Exit(lockObject);
				RemoveLockObject(key, group);
			}
		}

		private object GetLockObject(object key, string group) {
			return GetLockObject(key, group, true);
		}

		private object GetLockObject(object key, string group, bool createNew) {
			Hashtable groupLockHT;
			// For a non-null group an empty per-group table is also made in groupLocks; the
			// returned object always comes from itemLocks.
			if (group != null) {
				lock(groupLocks) {
					groupLockHT = (Hashtable)groupLocks[group];
					if (groupLockHT == null) {
						groupLockHT = new Hashtable();
						groupLocks[group] = groupLockHT;
					}
				}
			}

			object keyLock;
			lock(itemLocks) {
				keyLock = itemLocks[key];
				if (keyLock == null) {
					keyLock = new object();
					itemLocks[key] = keyLock;
				}
				return keyLock;
			}
		}

		private void RemoveLockObject(object key, string group) {
			// With a group, the key is taken out of that group's table in groupLocks; without one,
			// it is taken out of itemLocks.
			if (group != null) {
				Hashtable groupLockHT;
				lock (groupLocks) {
					groupLockHT = (Hashtable) groupLocks[group];
					if (groupLockHT != null) {
						groupLockHT.Remove(key);
					}
				}
			} else {
				lock(itemLocks) {
					itemLocks.Remove(key);
				}
			}
		}
		#endregion
	}
}
