/*
 * Declares a runnable, stoppable command. It exposes its state, a progress count against a
 * maximum, and a message, and raises one event for each state change.
 */
using System;
using homegrown.util;

namespace homegrown.command {
	public enum CommandState {
		Stopped,
		Running,
		Progressing,
		Pending,
		Finished,
		Error
	}

	public delegate void CommandEventHandler( object sender, CommandEventArgs e );

	public interface ICommand {
		event CommandEventHandler Started;
		event CommandEventHandler Progressed;
		event CommandEventHandler Pending;
		event CommandEventHandler Stopped;
		event CommandEventHandler Finished;
		event CommandEventHandler Error;

		int Progress { get; }
		int ProgressMax { get; }
		string Message { get; }
		CommandState State { get; }

		void Execute();
		void Stop();
	}
}
