/*
 * Wraps any Command so it can take a place in a Script's chain. Setting Command moves its six
 * lifecycle event subscriptions from the old command to the new one. Each handler re-raises the
 * event on this item, copying progress, progressMax and message where they are given. Execute
 * calls the wrapped command's Execute between two timestamps, and the item's own State is set by
 * the forwarded events, which is what Script reads afterwards.
 */
using System;

using homegrown.meta;

namespace homegrown.command
{
	public class ScriptCommand : ScriptItem 
	{
		private Command command;

		private DateTime startTime;

		public DateTime StartTime{
			get { return startTime; }
		}

		private DateTime endTime;

		public DateTime EndTime{
			get { return endTime; }
		}

		public Command Command
		{
			get { return command; }
			set 
			{ 
				// Assigning the same instance again is a no-op, which avoids subscribing twice.
				if(command != value)
				{
					// Unsubscribes first so the old command no longer drives this item.
					if(command != null)
					{
						 command.Started -= new CommandEventHandler(command_Started);
						 command.Progressed -= new CommandEventHandler(command_Progressed);	
						 command.Finished -= new CommandEventHandler(command_Finished);
						 command.Stopped -= new CommandEventHandler(command_Stopped);	
						 command.Error -= new CommandEventHandler(command_Error);	
						 command.Pending -= new CommandEventHandler(command_Pending);
					}

					command = value;

					if(command != null)
					{
						 command.Started += new CommandEventHandler(command_Started);
						 command.Progressed += new CommandEventHandler(command_Progressed);	
						 command.Finished += new CommandEventHandler(command_Finished);
						 command.Stopped += new CommandEventHandler(command_Stopped);	
						 command.Error += new CommandEventHandler(command_Error);	
						 command.Pending += new CommandEventHandler(command_Pending);
					}
				}
			}
		}

		public ScriptCommand(){}

		public ScriptCommand(Command command)
		{
			Command = command;
		}
		private void command_Changed(object sender, System.EventArgs e)
		{
		}

		private void command_Started(object sender, CommandEventArgs e)
		{
			// Copies the wrapped command's progressMax and message onto this item before raising
			// Started.
			RaiseStartedEvent(e.Command.ProgressMax, e.Command.Message);
		}

		private void command_Progressed(object sender, CommandEventArgs e)
		{
			progressMax = e.Command.ProgressMax;
			RaiseProgressedEvent(e.Command.Progress, e.Command.Message);
		}

		/// <summary>
		/// Finishing this item sets its progress to its own progressMax, which command_Progressed
		/// keeps in step with the wrapped command.
		/// </summary>
		private void command_Finished(object sender, CommandEventArgs e)
		{
			RaiseFinishedEvent();
		}

		private void command_Stopped(object sender, CommandEventArgs e)
		{
			RaiseStoppedEvent();
		}

		/// <summary>
		/// Setting the Error state here is what makes Script follow ErrorItem once Execute returns.
		/// </summary>
		private void command_Error(object sender, CommandEventArgs e)
		{
			RaiseErrorEvent(e.Command.Message);
		}

		private void command_Pending(object sender, CommandEventArgs e)
		{
			// Only the state is forwarded; the wrapped command's message is not copied.
			RaisePendingEvent();
		}


		public override void Execute()
		{
			startTime = DateTime.Now;
			command.Execute();
			endTime = DateTime.Now;
		}

		public override void Stop()
		{
			command.Stop();
		}

		public override string ToString()
		{
			// base.ToString gives the item's Id, so an item with Id 3 prints "3: " followed by the
			// command's full type name.
			return string.Format("{0}: {1}", base.ToString(), command != null ? command.GetType().FullName : "no command specified");
		}
	}
}
