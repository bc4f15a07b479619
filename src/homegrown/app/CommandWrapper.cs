/*
 * Wraps a Command of type T so that it can be run and observed as a plain Command. The constructor
 * subscribes to all six events of the inner command. Each handler re-raises the matching event on
 * the wrapper, passing along the inner command's message. Execute simply runs the inner command.
 */
using System;

using homegrown.command;


namespace homegrown.app {
	public class CommandWrapper<T> : Command
		where T : Command {
		
#region Properties

		public T Command { get; private set; }
		
#endregion


#region Methods

		private void Command_Stopped(object sender, CommandEventArgs e) {
			RaiseStoppedEvent(e.Command.Message);
		}


		private void Command_Pending(object sender, CommandEventArgs e) {
			RaisePendingEvent(e.Command.Message);
		}


		private void Command_Finished(object sender, CommandEventArgs e) {
			RaiseFinishedEvent(e.Command.Message);
		}


		private void Command_Progressed(object sender, CommandEventArgs e) {
			// Progress is read from the wrapped Command property, while the message comes from the
			// event's command.
			RaiseProgressedEvent(Command.Progress, e.Command.Message);
		}


		private void Command_Error(object sender, CommandEventArgs e) {
			RaiseErrorEvent(e.Command.Message);
		}


		private void Command_Started(object sender, CommandEventArgs e) {
			RaiseStartedEvent(e.Command.ProgressMax, e.Command.Message);
		}
		
		
		public override void Execute() {
			Command.Execute();
		}
		
#endregion


#region Construction

		public CommandWrapper(T command) : base() {
			Command = command;

			// These subscriptions are never removed, so the inner command keeps a reference to
			// this wrapper.
			Command.Started += new CommandEventHandler(Command_Started);
			Command.Error += new CommandEventHandler(Command_Error);
			Command.Progressed += new CommandEventHandler(Command_Progressed);
			Command.Finished += new CommandEventHandler(Command_Finished);
			Command.Pending += new CommandEventHandler(Command_Pending);
			Command.Stopped += new CommandEventHandler(Command_Stopped);
		}
		
#endregion


	}


}
