/*
 * Writes trace output as an XML file. Initialize opens the file at FilePath and wraps it in a
 * writer that turns angle brackets into entities and measures the file after each flush. It then
 * writes the XML declaration and an open root element. WriteLine and Fail calls each add one
 * element, while Write calls add bare text inside root; every write runs under one lock and passes
 * any exception to Logger when it is set. When a flush finds the file past MaxBytes, the listener
 * closes the root, hands the file to Backup, deletes it and opens a fresh one.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Xml;
using homegrown.log.backup;
using homegrown.text;

namespace homegrown.diagnostics
{
	public class XmlTraceListener : TraceListener
	{
		#region internal classes
		#region class CountingXmlTextWriter
		/// <summary>
		/// Measures the file after each flush and raises MaxBytesReachedEventHandler once the size
		/// passes MaxBytes; a MaxBytes of zero or less turns the check off.
		/// </summary>
		internal class CountingXmlTextWriter : XmlTextWriter
		{
			#region fields (private)

			/// <summary>
			/// Starts at the stream's length, so appending to an existing file counts the bytes
			/// already there.
			/// </summary>
			private long _countBytes;
			private long _maxBytes;

			#endregion

			#region properties (public)

			public long MaxBytes
			{
				get	{ return _maxBytes;	}
				set	{ _maxBytes = value; }
			}

			public long CountBytes
			{
				get	{ return _countBytes; }
				set	{ _countBytes = value; }
			}

			#endregion

			#region event handlers (public)

			public event EventHandler MaxBytesReachedEventHandler;

			#endregion

			#region constructors (public)

			public CountingXmlTextWriter(Stream st, Encoding encoding) 
				: base(st, encoding)
			{
				// if this is an existing log file, then count all bytes
				_countBytes = this.BaseStream.Length;

				// Subscribing a no-op handler keeps the event non-null, so Flush can raise it
				// without a null check even when nothing else has subscribed.
				MaxBytesReachedEventHandler+=new EventHandler(maxBytesReachedAction);
			}
			#endregion

			#region methods (protected virtual)

			protected virtual void maxBytesReachedAction(object sender, EventArgs e)
			{}
			#endregion

			#region methods (overrides)

			public override void Flush()
			{
				base.Flush();

				// at flush, do byte count
				_countBytes = this.BaseStream.Length;

				// if max size reached, call handler
				if( MaxBytes > 0 && _countBytes > MaxBytes )
				{
					// Handlers run inside Flush on the caller's thread; the listener's handler
					// closes this writer, and Flush does nothing further after raising the event.
					MaxBytesReachedEventHandler(this, EventArgs.Empty);
				}
			}
			#endregion
		}
		#endregion
		#region class ParseCountingXmlTextWriter
		internal class ParseCountingXmlTextWriter : CountingXmlTextWriter
		{
			#region constants (private static)
			private static readonly string[] ENTITY_SUBS = new string[]{@"&lt;", @"&gt;"};
			private static readonly char[] REPLACE_CHARS = new char[]{'<', '>'};
			#endregion

			#region methods (public)

			public ParseCountingXmlTextWriter(Stream st, Encoding encoding) 
				: base(st, encoding)
			{}

			/// <summary>
			/// Splitting on '&lt;' and '&gt;' then re-adding them with WriteRaw as the entities
			/// &amp;lt; and &amp;gt; keeps the trace text escaped.
			/// </summary>
			public override void WriteString(string text)
			{
				// write angle brackets as entities
				string[] parts = text.Split(REPLACE_CHARS);
				if(parts.Length > 1)
				{
					int iPosition = -1;
					for(int i=0;i<parts.Length;i++)
					{
						base.WriteString(parts[i]); 
						// iPosition holds the index of the separator that ended parts[i]: for
						// "a<b>c" the parts are "a", "b" and "c", and it steps from -1 to 1, 3 and
						// 5, pointing at '<', then '>', then past the end.
						iPosition += (parts[i].Length+1);
						// The last part has no separator after it, and that is when iPosition
						// reaches text.Length.
						if(iPosition!=text.Length)
						{
							if(text[iPosition] == REPLACE_CHARS[0])
								base.WriteRaw(ENTITY_SUBS[0]);
							else
								base.WriteRaw(ENTITY_SUBS[1]);
						}
					}
				}
				else
					base.WriteString(text);
			}
			#endregion
		}
		#endregion
		#endregion
		#region methods (override)
		// Write to the file using this object.
		public override void Write(string message)
		{
			// write to the file using this object
			writeString(message);
		}
		
		/// <summary>
		/// A null object is written as an empty line rather than throwing.
		/// </summary>
		public override void Write(object o)
		{
			// write to the file using this object
			writeString(o==null?"":o.ToString());
		}

		/// <summary>
		/// Both detail overloads of Write ignore their arguments and write nothing.
		/// </summary>
		[Obsolete("Currently not implemented")]
		public override void Write(object o, string detailMessage)
		{
		}

		[Obsolete("Currently not implemented")]
		public override void Write(string message, string detailMessage)
		{
		}

		/// <summary>
		/// Fail only writes a failure element and does not call the base implementation.
		/// </summary>
		public override void Fail(string message)
		{
			writeElement(message, "", true);
		}
		
		public override void Fail(string message, string detailMessage)
		{
			writeElement(message, detailMessage, true);					
		}

		public override void WriteLine(string message)
		{
			writeElement(message, "", false);
		}
		
		public override void WriteLine(string message, string detailMessage)
		{
			writeElement(message, detailMessage, false);
		}
		
		public override void WriteLine(object o)
		{
			writeElement(o==null?"":o.ToString(), "", false);
		}
		
		public override void WriteLine(object o, string detailMessage)
		{
			writeElement(o==null?"":o.ToString(), detailMessage, false);
		}
		#endregion
		#region methods (private)

		/// <summary>
		/// The root element stays open until writeEnd, so the file is well-formed XML only after it
		/// has been closed or rolled over.
		/// </summary>
		private void writeStart()
		{
			try
			{
				lock(xtwSync)
				{
					// check if hosed
					if( xtw == null )
						return;

					xtw.WriteStartDocument();
					xtw.WriteStartElement("root");
					xtw.WriteString(Environment.NewLine);
					xtw.Flush();
				}
			}
			catch(Exception exc)
			{
				if( logger != null )
					logger.Log(exc);
			}
		}

		/// <summary>
		/// Flushes the base stream rather than the writer, so the MaxBytes check in the writer's
		/// Flush does not run again while a file is being closed.
		/// </summary>
		private void writeEnd()
		{
			try
			{
				lock(xtwSync)
				{
					// check if hosed
					if( xtw == null )
						return;

					xtw.WriteEndElement();// close root element
					xtw.BaseStream.Flush();
				}
			}
			catch(Exception exc)
			{
				if( logger != null )
					logger.Log(exc);
			}
		}

		/// <summary>
		/// Each call yields one element, named failure or element, followed by a newline; the time
		/// attribute holds only the time of day, and detail is left out when extraInfo is null or
		/// empty.
		/// </summary>
		private void writeElement(string message, string extraInfo, bool isFailure)
		{
			try
			{
				// open lock on xtw
				lock(xtwSync)
				{
					// check if hosed
					if( xtw == null )
						return;

					if(isFailure)
						xtw.WriteStartElement("failure");
					else
						xtw.WriteStartElement("element");
					if(enabledTime)
						xtw.WriteAttributeString("time", DateTime.Now.TimeOfDay.ToString());
					if(extraInfo!=null && !extraInfo.Equals(""))
						xtw.WriteAttributeString("detail", extraInfo);
					xtw.WriteString(message);
					xtw.WriteEndElement(); // close regular-state element
					xtw.WriteString(Environment.NewLine);
					// This flush runs the size check and may roll the file over before the lock is
					// released; the handler can take xtwSync again because it runs on the same
					// thread.
					xtw.Flush();
				} // close lock on xtw
			}
			catch(Exception exc)
			{
				if( logger != null )
					logger.Log(exc);
			}
		}

		/// <summary>
		/// Bare text lands between elements inside root, with angle brackets escaped by the
		/// writer's WriteString override.
		/// </summary>
		private void writeString(string message)
		{
			try
			{
				// open lock on xtw
				lock(xtwSync)
				{
					// check if hosed
					if( xtw == null )
						return;

					xtw.WriteString(message+Environment.NewLine);
					xtw.Flush();

				} // close lock>xtw
			}
			catch(Exception exc)
			{
				if( logger != null )
					logger.Log(exc);
			}
		}
		#endregion
		#region methods (public)

		/// <summary>
		/// Must run before any trace output, since every write returns silently while the writer is
		/// null; once a stream is open, further calls do nothing. FilePath, Append, Encoding and
		/// MaxBytes are read only here, so later changes take effect only when a file is next
		/// opened.
		/// </summary>
		public void Initialize()
		{
			lock(xtwSync)
			{
				if( st == null )
				{
					// FileShare.Read lets other processes read the log while it is being written.
					st = File.Open(filePath, 
						this.append ? FileMode.Append : FileMode.Create, 
						FileAccess.Write, 
						FileShare.Read);

					xtw = new ParseCountingXmlTextWriter(st, this.encoding);
					xtw.MaxBytes = this.maxBytes;
					xtw.MaxBytesReachedEventHandler+=new EventHandler(maxBytesReachedAction);
					xtw.Formatting = Formatting.Indented;

					writeStart();
				}
			}
		}
		#endregion
		#region eventhandlers (private)

		/// <summary>
		/// Runs from the writer's Flush while writeElement or writeString already holds xtwSync.
		/// The root and stream are closed first, so Backup and Delete are given a finished, closed
		/// file at filePath.
		/// </summary>
		private void maxBytesReachedAction(object sender, EventArgs e)
		{
			// exclusive access while recursing
			lock(xtwSync)
			{
				// close existing file, if exists
				writeEnd();
				closeStream();

				// done while we've got exclusive lock
				backupRoutine();

				// we still need to dump the trace output, so recurse; the new file starts empty
				bool savedAppend = append;
				// Forcing Create mode starts the new file empty even when Append is set; the
				// finally block puts the caller's setting back.
				append = false;
				try
				{
					initializeSafe();
				}
				finally
				{
					append = savedAppend;
				}
			}
		}
		/// <summary>
		/// If reopening fails, the stream is closed and the fields are nulled, so later writes are
		/// skipped instead of throwing.
		/// </summary>
		private void initializeSafe()
		{
			try
			{
				Initialize();
			}
			catch(Exception exc)
			{
				if( logger != null )
					logger.Log(exc);
				closeStream();
			}
		}

		/// <summary>
		/// Failures are only logged and the listener still reopens filePath afterwards; in Create
		/// mode an undeleted file is truncated then.
		/// </summary>
		private void backupRoutine()
		{
			try
			{
				backup.Backup(filePath);
				backup.Delete(filePath);
			}
			catch(Exception exc)
			{
				if( logger != null )
					logger.Log(exc);
			}
		}
		#endregion
		#region methods (dispose)
		/// <summary>
		/// TraceListener's parameterless Dispose calls Dispose(true), so Close ends up in the
		/// override below.
		/// </summary>
		public override void Close()
		{
			base.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			// The disposed flag makes a second Close or Dispose do nothing.
			if(!disposed)
			{
				// close stream if dispose, otherwise hope gets garbage collected
				if(disposing)
				{
					writeEnd();
					closeStream();
				}
				
				// remove references
				lock(xtwSync)
				{
					xtw = null;
					st = null;
				}

				base.Dispose(disposing);

				disposed = true;
			}
		}

		/// <summary>
		/// Closing the writer also closes the stream it wraps, so the stream is closed directly
		/// only when no writer was made.
		/// </summary>
		private void closeStream()
		{
			lock(xtwSync)
			{
				if( xtw != null )
					xtw.Close();
				else if( st != null )
					st.Close();

				// remove references
				xtw = null;
				st = null;
			}
		}
		#endregion
		#region vars

		private readonly object xtwSync = new object();
		private Encoding encoding = Encoding.Default;
		private ParseCountingXmlTextWriter xtw = null;
		private Stream st = null;
		private IBackup backup = NullBackup.Instance;
		private bool disposed = false;
		private bool enabledTime = false;
		private bool append = false;
		private string filePath;
		/// <summary>
		/// Zero, the default, disables rollover because the writer checks MaxBytes &gt; 0.
		/// </summary>
		private long maxBytes;
		private Logger logger = null;
		#endregion
		#region properties (public)

		public string FilePath
		{
			get { return filePath; }
			set { filePath = value; }
		}

		public long MaxBytes
		{
			get { return maxBytes; }
			set { maxBytes = value; }
		}

		public IBackup Backup
		{
			get { return backup; }
			set { backup = value; }
		}
		
		public bool Append
		{
			get { return append; }
			set { append = value; }
		}

		public bool EnabledTime
		{
			get { return enabledTime; }
			set { enabledTime = value; }
		}

		public Encoding Encoding
		{
			get { return encoding; }
			set { encoding = value; }
		}

		public Logger Logger
		{
			get { return logger; }
			set { logger = value; }
		}
		#endregion
	}
}
