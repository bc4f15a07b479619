/*
 * Base for script commands that need the unpacked update folder and the folder being updated;
 * UpdateScript fills both.
 */
using homegrown.command;

namespace sylevo.update.client.command
{
	public abstract class BaseUpdateCommand : Command
	{
		
		#region fields

		private string updateFolder;
		
		private string targetFolder;

		#endregion fields

		public string UpdateFolder
		{
			set	{updateFolder = value;}
			get	{return updateFolder;}
		}
		
		public string TargetFolder
		{
			set	{targetFolder = value;}
			get	{return targetFolder;}
		}
	}
}
