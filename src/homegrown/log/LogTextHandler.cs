/*
 * Appends formatted log entries to a text file, one line per entry. WriteEntry decides whether an
 * entry passes the type filters, builds a semicolon-separated line from the handler's format
 * flags, and hands it to Write. Write serializes callers on a private lock. For each line it
 * reopens the file, appends, flushes and closes, then enables the close-delay timer.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;

namespace homegrown.log
{
	public class LogTextHandler : LogHandler
	{
		private object lockObject = new Object();

		private System.Timers.Timer closeDelayTimer = new System.Timers.Timer();
		private StreamWriter sw;

		/// <summary>
		/// Defaults enable every entry type but no format flag. A default line is therefore just
		/// "message;" with the exception message and ";" appended when there is one.
		/// </summary>
		private LogOptions options = LogOptions.LogMessages | 
			LogOptions.LogWarnings | 
			LogOptions.LogErrors | 
			LogOptions.LogDebugMessages | 
			LogOptions.LogDetailMessages;

		private bool writing = false;

		private string logFileName;
		public string LogFileName
		{
			get { return logFileName; }
			set { logFileName = value; }
		}

		private string dateTimeFormat = "G";

		public bool Writing
		{
			get { return writing; }
		}

		public LogOptions Options
		{
			get { return options; }
			set { options = value; }
		}

		/// <summary>
		/// System.Timers.Timer.Interval is in milliseconds and rejects values of zero or below with
		/// an ArgumentException.
		/// </summary>
		public double CloseDelay
		{
			get { return closeDelayTimer.Interval; }
			set { closeDelayTimer.Interval = value; }
		}

		public LogTextHandler()
		{

		}

		public void Write(string s)
		{
			// The lock makes concurrent writers from this instance append whole lines one at a
			// time. It does not guard against other instances writing to the same file.
			lock (lockObject)
			{
				// Must flush/close after writing to ensure logging works over a network,
				// otherwise it will practically only execute when it terminates.
				StreamWriter writer = new StreamWriter(logFileName,true);
				writer.WriteLine(s);
				writer.Flush();	
				writer.Close();
				closeDelayTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Returns true only when the entry's type has its matching bit set in the given options. A
		/// type with no matching case returns false.
		/// </summary>
		private bool CheckEntry(LogEntry e,LogOptions o)
		{
			if( ((e.Type == LogEntryType.Error) && ((o & LogOptions.LogErrors) > 0)) ||
				((e.Type == LogEntryType.Warning) && ((o & LogOptions.LogWarnings) > 0)) ||
				((e.Type == LogEntryType.Message) && ((o & LogOptions.LogMessages) > 0)) ||
				((e.Type == LogEntryType.DetailMessage) && ((o & LogOptions.LogDetailMessages) > 0)) ||
				((e.Type == LogEntryType.Debug) && ((o & LogOptions.LogDebugMessages) > 0)))
			{
				return true;
			}

			return false;
		}

		protected override void WriteEntry(LogEntry e)
		{
			// An entry passes if either the logged object's own options or this handler's options
			// allow its type. For example, a Warning whose object omits LogWarnings is still
			// written under the default handler options. Format flags below are read only from the
			// handler's options.
			if(CheckEntry(e,e.LoggedObject.Options) || CheckEntry(e,options))
			{
				StringBuilder sb = new StringBuilder();
						
				// With every format flag set, a line looks like date;[Full.Type.Name];"ToString
				// text";message;exception message;, with the date in the general "G" pattern.
				if( (options & LogOptions.LogTimeStamp) > 0)
				{
					sb.Append(e.CreationDate.ToString(dateTimeFormat));
					sb.Append(";");	
				}

				if( (options & LogOptions.LogClassName) > 0)
				{
					sb.Append("[");
					sb.Append(e.LoggedObject.GetType().FullName);
					sb.Append("];");
				}

				if( (options & LogOptions.LogToString) > 0)
				{
					sb.Append("\"");
					sb.Append(e.LoggedObject.ToString());
					sb.Append("\";");
				}

				sb.Append(e.Message);
				sb.Append(";");

				if(e.Exception != null)
				{
					sb.Append(e.Exception.Message);
					sb.Append(";");
				}

				Write(sb.ToString());
			}
		}

		private void closeDelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			closeDelayTimer.Enabled = false;
			sw.Close();
		}

	}
}
