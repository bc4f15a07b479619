using System;
using System.Collections;

namespace homegrown.diagnostics
{
	/// <summary>
	/// Summary description for StopWatch.
	/// </summary>
	public class StopWatch
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StopWatch"/> class.
		/// </summary>
		public StopWatch() {}

		/// <summary>
		/// Saves the start date time corresponding to the identifier.
		/// </summary>
		/// <param name="id">A <see cref="String"/> representing the uniqueid consisting of objectname + '.' + methodname.</param>
		public static void Start(string id)
		{
			// Starting the same id again overwrites the earlier start time; ids are shared
			// process-wide.
			lock (startTimes.SyncRoot)
			{
				startTimes[id] = DateTime.Now;
			}
		}

		/// <summary>
		/// Get the elapsed <see cref="TimeSpan"/> corresponding to the id.
		/// </summary>
		/// <param name="id">A <see cref="String"/> representing the uniqueid consisting of objectname + '.' + methodname.</param>
		/// <returns>A <see cref="TimeSpan"/> representing the time elapsed.</returns>
		public static TimeSpan Stop(string id)
		{
			TimeSpan timeSpan;
			lock (startTimes.SyncRoot)
			{
				// An id never started makes the cast of null throw NullReferenceException. The
				// entry is kept, so Stop may be called repeatedly for running totals.
				timeSpan = DateTime.Now - (DateTime)startTimes[id];
			}

			return timeSpan;
		}

		/// <summary>
		/// Wall-clock DateTime.Now is used, so clock adjustments distort measured spans.
		/// </summary>
		private static Hashtable startTimes = new Hashtable();
	}
}
