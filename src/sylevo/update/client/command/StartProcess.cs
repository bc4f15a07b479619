/*
 * Launches an executable from the target folder with optional arguments, optionally through the
 * shell's runas verb. It reports Finished as soon as the process has started, without waiting for
 * it to exit, and reports start failures through the Error event.
 */
using System;
using System.Diagnostics;
using System.IO;

using homegrown.command;
using homegrown.util;

namespace sylevo.update.client.command
{
	
	
	public class StartProcess : BaseProcessCommand
	{
		private string arguments;
		private bool runElevated;
		
		public bool RunElevated
		{
			get {return this.runElevated;}
			set {this.runElevated = value;}
		}
		
		public string Arguments
		{
			get	{return arguments;}
			set	{arguments = value;}
		}
		
		
		public override void Execute()
		{
			this.RaiseStartedEvent(String.Format("starting {0}", this.ProcessName));
			try
			{
				Process aExternalProcess = new Process();
				aExternalProcess.StartInfo.FileName = string.Format("{0}\\{1}", this.TargetFolder, this.ProcessName);
				aExternalProcess.StartInfo.Arguments = arguments;
				
				// The runas verb only takes effect with shell execution, so both are switched on
				// together.
				aExternalProcess.StartInfo.UseShellExecute = runElevated; // can start as admin..
				if (runElevated)
				{
					aExternalProcess.StartInfo.Verb="runas";
				}
				
				
				// The executable runs in its own folder, e.g. TargetFolder\bin for a ProcessName
				// of bin\tool.exe.
				aExternalProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(aExternalProcess.StartInfo.FileName);
				aExternalProcess.Start();
				this.RaiseFinishedEvent();
			}
			catch(Exception ex)
			{
				this.RaiseErrorEvent(ex);
			}
		}
		
		public override void Stop()
		{
		}
		
		
		public StartProcess()
		{
		}
		
		public StartProcess(string processName) : base(processName)
		{
		}
		
		
	}
}
