/*
 * Class with only an empty constructor and no other members.
 */
namespace sylevo.update.client.command
{
	public class StartService
	{
		public StartService()
		{
		}
	}
}
