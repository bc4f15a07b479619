/*
 * Wraps a System.Timers.Timer that repeats every Interval (100 ms by default) and re-raises each
 * tick as its own Elapsed event, with this service as sender. The timer runs only once Enabled is
 * set, which Start does, and ticks arrive on thread-pool threads.
 */
using System;
using System.Timers;

namespace homegrown.timer 
{
	public class DefaultTimerService : ITimerService
	{
		private System.Timers.Timer timer; 
		private TimeSpan interval;

		public DefaultTimerService() : this( new TimeSpan( 0, 0, 0, 0, 100 )) { }

		public DefaultTimerService( TimeSpan interval )
		{
			this.timer = new System.Timers.Timer();
			this.Interval = interval;
			this.timer.AutoReset = true;
			this.timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
		}

		public event EventHandler Elapsed;

		public TimeSpan Interval
		{
			get 
			{
				return this.interval;
			}
			set 
			{
				this.interval = value;
				// Timer.Interval must be positive, so a zero or negative TimeSpan throws here.
				this.timer.Interval = this.interval.TotalMilliseconds;
			}
		}

		public bool Enabled
		{
			get 
			{
				return this.timer.Enabled;
			}
			set 
			{
				this.timer.Enabled = value;
			}
		}

		public static DefaultTimerService Start( TimeSpan interval ) 
		{
			DefaultTimerService it = new DefaultTimerService( interval );
			it.Enabled = true;
			return it;
		}

		private void OnTimerElapsed(object sender, ElapsedEventArgs e) 
		{
			if ( this.Elapsed == null ) return;

			this.Elapsed( this, EventArgs.Empty );
		}
	}
}
