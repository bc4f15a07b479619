/*
 * Base for long-running operations that report their lifecycle through events. Subclasses
 * implement Execute and call the Raise*Event helpers. Each helper sets the shared fields (state,
 * progress, progressMax, message) before it invokes the matching event, so handlers can read
 * current values from the command passed in CommandEventArgs. The base Stop only sets a flag,
 * which Execute can poll through WishToStop, and Clear resets all of this state. SetParameter and
 * GetParameter route property access through the attached reflection Class and do nothing when no
 * Class is attached.
 */
using System;
using System.ComponentModel;

using homegrown.reflection;
using homegrown.command;
using homegrown.meta;

namespace homegrown.command
{
	public abstract class Command
	{
		/// <summary>
		/// Reflection descriptor used by SetParameter and GetParameter; Browsable(false) keeps it
		/// out of property grids.
		/// </summary>
		private homegrown.reflection.Class factoryClass;

		[Browsable(false)]
		[DoNotSerialize(true)]
		public homegrown.reflection.Class Class
		{
			get { return factoryClass; }
			set { factoryClass = value; }
		}

		#region protected fields

		protected int progress;
		protected int progressMax;
		protected string message;
		protected CommandState state;

		#endregion

		[Browsable(false)]
		public int Progress { 
			get { return progress; }
			set { progress = value; }
		}

		[Browsable(false)]
		public int ProgressMax { 
			get { return progressMax; }
			set { progressMax = value; }
		}

		public string Message  { 
			get { return message; }
			set { message = value; }
		}

		public CommandState State { 
			get { return state; } 
			set { state = value; }
		}

		#region abstract methods

		public abstract void Execute();

		#endregion

		public virtual void Stop()
		{
			// Cooperative only: nothing is interrupted here, so a running Execute stops only if it
			// checks WishToStop.
			wishToStop = true;
		}

		protected bool wishToStop = false;

		[Browsable(false)]
		public bool WishToStop { 
			get { return wishToStop; }
		}

		/// <summary>
		/// Returns the command to idle: Stopped state, empty message and zero progress. It also
		/// drops any pending stop request so the command can run again.
		/// </summary>
		protected virtual void Clear()
		{
			message = "";
			state = CommandState.Stopped;
			wishToStop = false;
			progress = 0;
			progressMax = 0;
		}

		#region reflection helper methods

		public void SetParameter(string name, object v)
		{
			// Without a reflection Class the call is silently ignored, and GetParameter likewise
			// returns null.
			if(factoryClass != null)
				factoryClass.SetPropertyValue(this, name, v);
		}

		public object GetParameter(string name)
		{
			if(factoryClass != null)
				return factoryClass.GetPropertyValue(this, name);
			else 
				return null;
		}

		#endregion

		#region events

		protected virtual void RaiseEvent(CommandEventHandler h)
		{
			// The null check skips events with no subscribers; every raise gets a fresh
			// CommandEventArgs wrapping this command.
			if(h != null) h(this, new CommandEventArgs(this));
		}

		#region started

		public event CommandEventHandler Started;

		/// <summary>
		/// Progress restarts at 0 but progressMax is left as it is, so the overloads set
		/// progressMax before chaining here.
		/// </summary>
		protected virtual void RaiseStartedEvent()
		{
			progress = 0;
			state = CommandState.Running;
			RaiseEvent(Started);
		}

		protected virtual void RaiseStartedEvent(string msg)
		{
			message = msg;
			RaiseStartedEvent();
		}

		protected virtual void RaiseStartedEvent(int pMax)
		{
			progressMax = pMax;
			RaiseStartedEvent();
		}

		/// <summary>
		/// Chains through the message overload, so the order is progressMax, then message, then the
		/// progress reset, state change and event.
		/// </summary>
		protected virtual void RaiseStartedEvent(int pMax, string msg)
		{
			progressMax = pMax;
			RaiseStartedEvent(msg);
		}

		#endregion

		#region progressed

		public event CommandEventHandler Progressed;

		/// <summary>
		/// State becomes Progressing on every progress report, whether or not the value changed.
		/// </summary>
		protected virtual void RaiseProgressedEvent() 
		{
			state = CommandState.Progressing;
			RaiseEvent(Progressed);
		}

		protected virtual void RaiseProgressedEvent(int p)
		{
			progress = p;
			RaiseProgressedEvent();
		}

		protected virtual void RaiseProgressedEvent(int p, string msg)
		{
			message = msg;
			RaiseProgressedEvent(p);
		}

		protected virtual void RaiseProgressedEvent(string msg)
		{
			message = msg;
			RaiseProgressedEvent();
		}

		#endregion

		#region pending

		public event CommandEventHandler Pending;

		protected virtual void RaisePendingEvent()
		{
			state = CommandState.Pending;
			RaiseEvent(Pending);
		}

		protected virtual void RaisePendingEvent(string msg)
		{
			message = msg;
			RaisePendingEvent();
		}

		#endregion

		#region stopped

		public event CommandEventHandler Stopped;
		
		protected virtual void RaiseStoppedEvent()
		{
			state = CommandState.Stopped;
			RaiseEvent(Stopped);
		}

		protected virtual void RaiseStoppedEvent(string msg)
		{
			message = msg;
			RaiseStoppedEvent();
		}

		#endregion

		#region finished

		public event CommandEventHandler Finished;

		/// <summary>
		/// Snaps progress to progressMax so listeners see completion; e.g. with progressMax 1,
		/// progress becomes 1.
		/// </summary>
		protected virtual void RaiseFinishedEvent()
		{
			progress = this.progressMax;
			state = CommandState.Finished;
			RaiseEvent(Finished);
		}

		protected virtual void RaiseFinishedEvent(string msg)
		{
			message = msg;
			RaiseFinishedEvent();
		}

		#endregion

		#region error
		
		public event CommandEventHandler Error;

		protected virtual void RaiseErrorEvent()
		{
			state = CommandState.Error;
			RaiseEvent(Error);
		}

		protected virtual void RaiseErrorEvent(string msg)
		{
			message = msg;
			RaiseErrorEvent();
		}


		/// <summary>
		/// Only the exception's Message is kept; handlers never see the exception itself.
		/// </summary>
		protected virtual void RaiseErrorEvent(System.Exception e)
		{
			RaiseErrorEvent(e.Message);
		}

		#endregion

		#endregion
		
		public override string ToString()
		{
			// The type name without its namespace.
			return GetType().Name;
		}

	}
}
