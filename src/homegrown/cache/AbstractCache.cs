/*
 * Base for caches. The short overloads pass a null group, meaning ungrouped, and forward to the
 * abstract group-aware members that a subclass implements. Time-to-live puts turn seconds into an
 * absolute UTC expiry using the injected clock, with no dependency.
 */
namespace homegrown.cache {
	using System;

	public abstract class AbstractCache : ICache {
		private ICacheStrategy strategy;
		private readonly ICacheDateTimeService dateTimeService;

		protected AbstractCache(ICacheDateTimeService dateTimeService) {
			this.dateTimeService = dateTimeService;
		}

		protected ICacheDateTimeService DateTimeService {
			get {
				return dateTimeService;
			}
		}

		public void Put(object key, object val, long ttl) {
			Put(key, null, val, ttl);
		}

		public void Put(object key, string groupKey, object val, long ttl) {
			// Example: a ttl of 60 with the clock at 12:00:00 UTC gives an expiry of 12:01:00 UTC.
			Put(key, groupKey, val, DateTimeService.UtcNow.AddSeconds(ttl), null);
		}

		public abstract void Put(object key, string groupKey, object val, DateTime expires, ICacheDependency dependency);

		public abstract object Get(object key, string groupKey);

		public object Get(object key) {
			return Get(key, null);
		}

		public abstract void Remove(object key, string groupKey);

		public void Remove(object key) {
			Remove(key, null);
		}

		public abstract void RemoveGroup(string groupKey);

		public abstract bool Contains(object key, string groupKey);

		public bool Contains(object key) {
			return Contains(key, null);
		}

		/// <summary>
		/// Only stored here; any use of it is up to the subclass.
		/// </summary>
		public ICacheStrategy Strategy {
			get {
				return strategy;
			}
			set {
				strategy = value;
			}
		}

		/// <summary>
		/// Read-only shorthand for Get(key) on the ungrouped entries.
		/// </summary>
		public object this[object key] {
			get {
				return Get(key);
			}
		}

		public object this[object key, string groupKey] {
			get {
				return Get(key, groupKey);
			}
		}

		public abstract void Lock(object key, string groupKey);

		public void Lock(object key) {
			Lock(key, null);
		}

		public abstract bool TryLock(object key, string groupKey, int timeout);

		public bool TryLock(object key, int timeout) {
			return TryLock(key, null, timeout);
		}

		public abstract void Release(object key, string groupKey);

		public void Release(object key) {
			Release(key, null);
		}
	}
}
