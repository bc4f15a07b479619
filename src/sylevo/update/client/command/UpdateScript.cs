/*
 * Script of update commands built from the action elements of update.xml, understanding
 * stop-process, copy-update, start-process and delete-files. It holds the update and target
 * folders and copies them into every BaseUpdateCommand item when that item is initialised.
 */
using homegrown.command;
using homegrown.xml;

namespace sylevo.update.client.command
{
	public class UpdateScript : Script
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
		

		/// <summary>
		/// Uses the folders as they are at initialisation, so values set after loading still reach
		/// the commands; other item kinds are left untouched.
		/// </summary>
		protected override void OnInitItem(ScriptItem item)
		{
			if (item is ScriptCommand)
			{
				ScriptCommand cmd = (ScriptCommand) item;
				if (cmd.Command is BaseUpdateCommand)
				{
					BaseUpdateCommand aCmd = (BaseUpdateCommand) cmd.Command;
					aCmd.TargetFolder = this.targetFolder;
					aCmd.UpdateFolder = this.updateFolder;
				}
			}
			base.OnInitItem (item);
		}


		public void LoadFromXmlElement(Element element)
		{
			// Loading replaces any earlier items.
			this.Items.Clear();
			ElementList actions = element.SelectElements("action");
			foreach (Element action in actions)
			{
				string actionname = action.GetAttribute("name");
				// Action names must match exactly; unknown names are skipped without error.
				switch(actionname)
				{
					case "stop-process" :
						StopProcess killProcess = new StopProcess(action.GetAttribute("processname"));
						this.Items.Add(new ScriptCommand(killProcess));
						break;
					case "copy-update" :
						this.Items.Add(new ScriptCommand(new CopyUpdate()));
						break;
					case "start-process" :
						StartProcess startProcess = new StartProcess(action.GetAttribute("processname"));
						// Only the exact text true enables elevation; a missing attribute leaves
						// it off.
						startProcess.RunElevated = (action.GetAttribute("elevated") == "true");
						this.Items.Add(new ScriptCommand(startProcess));
						break;
					case "delete-files" :
						DeleteFiles deleteFiles =  new DeleteFiles(action.GetAttribute("mask"), action.GetAttribute("subfolder"));
						this.Items.Add(new ScriptCommand(deleteFiles));
						break;
				}
			}
		}

	} // end of class UpdateScript

} // end of namespace sylevo.update.client.command
