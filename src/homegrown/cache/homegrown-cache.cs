/*
 * Declares the contract for a keyed cache. Entries can be grouped, can expire at a set time or
 * after a time-to-live, and can carry a dependency that reports whether something changed. ICache
 * offers put, get, remove, contains, lock and release, each by key alone or by key and group, plus
 * removal of a whole group. ICacheItem describes one stored entry. An ICacheStrategy is given the
 * cache and a collection of items to act on. ICacheDateTimeService supplies the current UTC time.
 */
using System;

namespace homegrown.cache {
	public interface ICacheDependency : IDisposable {
		bool DidChange { get; }
	}

	public interface ICacheItem {
		object Key {
			get;
			set;
		}

		string Group {
			get;
			set;
		}

		object Data {
			get;
			set;
		}

		DateTime Expires {
			get;
			set;
		}

		DateTime Added {
			get;
			set;
		}

		ICacheDependency Dependency {
			get;
			set;
		}
	}

	public interface ICacheStrategy {
		void Execute( ICache cache, System.Collections.ICollection items );
	}

	public interface ICacheDateTimeService {
		DateTime UtcNow { get; }
	}

	public interface ICache {
		ICacheStrategy Strategy { get; set; }

		object this[ object key ] { get; }
		object this[ object key, string group ] { get; }

		void Put( object key, object val, long ttl );
		void Put( object key, string group, object val, long ttl );
		void Put( object key, string group , object val, DateTime expires, ICacheDependency dependency );

		object Get( object key );
		object Get( object key, string group );

		void Remove( object key );
		void Remove( object key, string group );
		void RemoveGroup( string group );

		bool Contains( object key );
		bool Contains( object key, string group );

		void Lock( object key );
		void Lock( object key, string group );
		/// <summary>
		/// TryLock waits at most the given timeout and returns whether the lock was taken, whereas
		/// Lock returns nothing.
		/// </summary>
		bool TryLock( object key, string group, int timeout );
		bool TryLock( object key, int timeout );

		void Release( object key );
		void Release( object key, string group );
	}
}
