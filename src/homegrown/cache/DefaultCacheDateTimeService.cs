/*
 * Supplies the cache clock by returning the system's current UTC time.
 */
namespace homegrown.cache {

	using System;

	public class DefaultCacheDateTimeService : ICacheDateTimeService {
		public DateTime UtcNow {
			get {
				return DateTime.UtcNow;
			}
		}
	}

}
