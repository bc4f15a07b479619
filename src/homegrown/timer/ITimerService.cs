using System;

namespace homegrown.timer
{
	/// <summary>
	/// Raises Elapsed every Interval while Enabled.
	/// </summary>
	public interface ITimerService
	{
		event EventHandler Elapsed;

		TimeSpan Interval { get; set; }

		bool Enabled { get; set; }
	}
}
