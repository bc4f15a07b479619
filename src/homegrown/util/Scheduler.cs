#region Using Directives


#endregion

namespace homegrown.util
{
	/// <summary>
	/// Description of Scheduler.
	/// </summary>
	public class Scheduler
	{
		/// <summary>
		/// This class has no state or behaviour beyond construction.
		/// </summary>
		public Scheduler()
		{
		}
	}
}
