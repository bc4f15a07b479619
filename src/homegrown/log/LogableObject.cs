/*
 * A base class whose protected helpers build LogEntry records tagged with this object and hand
 * them to the assigned LogHandler. While no handler is set, every logging helper does nothing.
 * Each typed helper funnels through Log with a fixed entry type.
 */
using System;

namespace homegrown.log
{
	public class LogableObject : ILogable
	{
		LogHandler loghandler = null;

		LogOptions options = LogOptions.All;

		protected LogEntry CreateEntry(string msg, LogEntryType t)
		{
			return new LogEntry(this, msg, t);
		}

		protected LogEntry CreateErrorEntry(string msg)
		{
			return CreateEntry(msg, LogEntryType.Error);
		}

		protected LogEntry CreateErrorEntry(Exception e, string msg)
		{
			// A null message falls back to the exception's text. The exception itself is not
			// attached to the entry, and e must be non-null whenever msg is null.
			return CreateEntry((msg == null) ? e.Message : msg, LogEntryType.Error);
		}

		protected void Log(string msg, LogEntryType t)
		{
			// With no handler the entry is not even created.
			if (loghandler != null)
				loghandler.Log(CreateEntry(msg, t));
		}

		protected void LogError(string msg)
		{
			Log(msg, LogEntryType.Error);
		}

		protected void LogError(string msg, Exception e)
		{
			if (loghandler != null)
				loghandler.Log(CreateErrorEntry(e, msg));
		}


		protected void LogWarning(string msg)
		{
			Log(msg, LogEntryType.Warning);
		}

		protected void LogMessage(string msg)
		{
			Log(msg, LogEntryType.Message);
		}

		protected void LogDetailMessage(string msg)
		{
			Log(msg, LogEntryType.DetailMessage);
		}

		protected void LogDebugMessage(string msg)
		{
			Log(msg, LogEntryType.Debug);
		}


		public LogHandler LogHandler
		{
			get { return loghandler; }
			set { loghandler = value; }
		}

		public LogOptions Options
		{
			get { return options; }
			set { options = value; }
		}
	}
}
