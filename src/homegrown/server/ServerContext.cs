/*
 * Holds one process-wide IServer in a static slot, which is null until assigned.
 */
namespace homegrown.server
{
	public class ServerContext
	{
		private static IServer instance = null;

		public static IServer Instance
		{
			get { return instance; }
			set { instance = value; }
		}
	}
}
