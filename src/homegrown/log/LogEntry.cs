/*
 * Holds one log record: a message, its type (Message by default), an optional exception, the
 * object that produced it and its creation time. StopTime stamps a finish time.
 */
using System;

namespace homegrown.log
{
	public class LogEntry
	{
		private Exception e = null;
		private ILogable loggedObject = null;
		private string message;
		private LogEntryType type = LogEntryType.Message;
		/// <summary>
		/// Initialized when the entry is constructed, in local time.
		/// </summary>
		private DateTime creationDate = DateTime.Now;
		private DateTime finishedDate;

		public Exception Exception
		{
			get { return e; }
			set { e = value; }
		}

		public ILogable LoggedObject
		{
			get { return loggedObject; }
			set { loggedObject = value; }
		}

		public string Message
		{
			get { return message; }
			set
			{
				message = value;
			}
		}

		public LogEntryType Type
		{
			get { return type;}
			set { type = value; }
		}

		public DateTime CreationDate
		{
			get { return creationDate; }
		}


		public LogEntry()
		{
		}

		public LogEntry(ILogable o)
		{
			loggedObject = o;
		}

		public LogEntry(ILogable o, string m) : this(o)
		{
			this.message = m;
		}

		public LogEntry(ILogable o, string m, Exception e) : this(o)
		{
			this.message = m;
			this.e = e;
		}

		public LogEntry(ILogable o, string m, LogEntryType t) : this(o, m)
		{
			this.type = t;
		}

		/// <summary>
		/// Chains only to the one-argument constructor and sets message, type and exception itself.
		/// </summary>
		public LogEntry(ILogable o, string m, LogEntryType t, Exception e) : this(o)
		{
			this.message = m;
			this.type = t;
			this.e = e;
		}

		public void StopTime()
		{
			// Local time of the call; calling it again overwrites the earlier value.
			finishedDate = DateTime.Now;
		}
	}
}
