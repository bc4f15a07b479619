/*
 * Holds an empty hashtable; RegisterObject accepts an ILogable and does nothing.
 */
using System.Collections;

namespace homegrown.log
{
	public class Logger
	{
		Hashtable logFiles = new Hashtable();


		public Logger()
		{
		}

		public void RegisterObject(ILogable lo)
		{
		}
	}
}
