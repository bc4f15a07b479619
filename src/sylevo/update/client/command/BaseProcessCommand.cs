/*
 * Base for update commands that act on a running process found by its name.
 */
using System;
using System.Diagnostics;

using homegrown.text;

namespace sylevo.update.client.command
{
	public abstract class BaseProcessCommand : BaseUpdateCommand
	{
		#region fields

		private string processName;

		#endregion fields

		protected Process GetProcess()
		{
			try
			{
				foreach(Process aProcess in Process.GetProcesses())
				{

					// Matching ignores case and accepts the name with or without .exe, so OddTV
					// and OddTV.exe both find a process named OddTV; the first match wins.
					if (processName.ToLower() == aProcess.ProcessName.ToLower() || processName.ToLower() == aProcess.ProcessName.ToLower() + ".exe")
					{
						return aProcess;
					}
				}
			}
			catch(Exception ex)
			{
				if (Logger.DefaultLogger != null)
				{
					Logger.DefaultLogger.Log(String.Format("Error while searching process {0}", this.ProcessName), ex);
				}
			}
			
			return null;
		}
		
		public string ProcessName
		{
			set	{processName = value;}
			get	{return processName;}
		}

		public BaseProcessCommand()
		{
		}

		public BaseProcessCommand(string processName)
		{
			this.processName = processName;
		}
	}
}
