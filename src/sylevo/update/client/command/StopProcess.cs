/*
 * Stops a process found by name. A process with a main window is first sent WM_CLOSE and given
 * WaitTime to exit. It is killed if it is still running then, or at once if it has no window.
 * Progress goes out through Pending messages, and errors are logged and raised as Error events.
 */
using System;
using System.Diagnostics;
using System.Threading;

using homegrown.text;
using homegrown.win32;

namespace sylevo.update.client.command
{
	public class StopProcess : BaseProcessCommand
	{
		private Process GetRunningProcess()
		{
			return null;
		}

		/// <summary>
		/// Milliseconds to wait after the close request before killing; 15000 unless set.
		/// </summary>
		private int waitTime = 15000;
		
		public int WaitTime
		{
			set {waitTime = value;}
			get {return waitTime;}
		}
		
		/// <summary>
		/// Kills and looks the name up again up to 20 times with 100 ms pauses, so further
		/// instances of the same name are killed one after another within about two seconds.
		/// </summary>
		private void killProcess()
		{
			int aCounter = 0;
			Process aProcess = this.GetProcess();
			while(aProcess != null && aCounter < 20)
			{
				aProcess.Kill();
				Thread.Sleep(100);
				aCounter ++;
				aProcess = this.GetProcess();
			}
		}
		
		#region implementation of Command
		
		public override void Execute()
		{
			if (Logger.DefaultLogger != null)
			{
				Logger.DefaultLogger.Log(string.Format("stopping {0}", this.ProcessName));
			}
			this.RaiseStartedEvent(string.Format("stopping {0}", this.ProcessName));
			
			try
			{
				Process aProcess = this.GetProcess();
				if (aProcess != null)
				{
					if (aProcess.MainWindowHandle != IntPtr.Zero)
					{
						this.RaisePendingEvent(String.Format("found main window of {0}, trying to close", aProcess.ProcessName));
						User32.SendMessage(aProcess.MainWindowHandle, User32.WM_CLOSE , 0, IntPtr.Zero);
						aProcess.WaitForExit(waitTime);
	 					aProcess.Refresh();
						if (!aProcess.HasExited)
						{
							if (Logger.DefaultLogger != null)
							{
								Logger.DefaultLogger.Log(String.Format("{0} did not stop within {1} ms. process is being killed", aProcess.ProcessName, waitTime ));
							}
							this.RaisePendingEvent(String.Format("{0} did not stop within {1} ms. process is being killed", aProcess.ProcessName, waitTime ));
							this.killProcess();
						}
					}
					else
					{
						if (Logger.DefaultLogger != null)
						{
							Logger.DefaultLogger.Log(String.Format("no main window for {0} found. process is being killed", aProcess.ProcessName));
						}
						this.RaisePendingEvent(String.Format("no main window for {0} found. process is being killed", aProcess.ProcessName));
						this.killProcess();
					}
				}
				// Finished is raised also when no matching process was running.
				this.RaiseFinishedEvent();
			}
			catch(Exception ex)
			{
				if (Logger.DefaultLogger != null)
				{
					Logger.DefaultLogger.Log(String.Format("Error while stopping process {0}", this.ProcessName), ex);
				}
				this.RaiseErrorEvent(ex);
			}
			
		}
		
		public override void Stop()
		{
		}
		#endregion
		
		public StopProcess(string processName) : base(processName){}
		public StopProcess(){}
	}
}
