/*
 * Carries the Command passed to the constructor to event handlers, exposed read-only.
 */
namespace homegrown.command 
{
	using System;

	public class CommandEventArgs: EventArgs 
	{
		private Command command;
	
		public Command Command 
		{
			get { return this.command; }
		}

		public CommandEventArgs(Command c) : base() 
		{
			this.command = c;
		}
	}

}
