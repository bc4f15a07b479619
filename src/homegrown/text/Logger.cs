/*
 * Writes log lines to a file through a background writer thread, with optional size-based rotation
 * and bzip2 compression of rotated files. Log and EndLog build a LogMessage, filter it by level
 * and file name, and hand it to log(), which starts the writer if needed and enqueues under
 * lockObject. writeLog takes one message at a time and writeLogToFile appends it outside the lock.
 * When a write would push the file past MaxFileSize, TryCreateNewFile renames it and, if Compress
 * is set, queues it for compressLog on a second thread. StartLog and EndLog time an operation
 * between two calls that share a key.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Threading;

using homegrown.util;
using ICSharpCode.SharpZipLib.BZip2;

using DateTimeUtil = homegrown.util.DateTimeUtil;

namespace homegrown.text
{
	/// <summary>
	/// Asynchronous file logger with optional log rotation and compression
	/// </summary>
	public class Logger:IDisposable{

		public static Logger DefaultLogger{
			get{return defaultLogger;}
			set{defaultLogger = value;}
		}

		/// <summary>
		/// Keeps one Logger per object type, keyed by the type's full name, writing to logDirectory
		/// plus a backslash plus fileName, so "app.log" gives "C:\app.log". A second call for the
		/// same type keeps the first logger and ignores the new file name.
		/// </summary>
		public static void RegisterObject(object o, string fileName){
			#region Safety Check
			if(registeredObjects.ContainsKey(o.GetType().FullName)){
				return;
			}
			#endregion

			registeredObjects.Add(o.GetType().FullName,
								  new Logger(logDirectory+@"\"+fileName));
		}

		private static Logger defaultLogger = null;
		private static string logDirectory = @"C:";
		private static Hashtable registeredObjects = new Hashtable();

		public void Dispose(){
			stop();
		}

		#region Attributes
		#region Level
		public LoggerLevel Level{
			get{return logLevel;}
			set{logLevel = value;}
		}
		#endregion
		#region Compress
		public bool Compress{
			get{return compress;}
			set{compress = value;}
		}
		#endregion
		#region IdleSeconds
		public int IdleSeconds{
			get{return idleSeconds;}
			set{idleSeconds = value;}
		}
		#endregion
		#region MaxFileSize
		public int MaxFileSize{
			get{return maxFileSize;}
			set{maxFileSize = value;}
		}
		#endregion
		#region LogMemory
		public bool LogMemory{
			get{return logMemory;}
			set{logMemory = value;}
		}
		#endregion
		#region UserID
		public string UserID{
			get{return userid;}
			set{userid=value;}
		}
		#endregion
		#region File
		public string FileName{
			get{return fileName;}
			set{
				#region Create Directory if log is created in another directory
				// The parent folder is created before the name is stored, but only when the last
				// backslash is past position 0: "logs\app.log" creates "logs", while "app.log" and
				// "\app.log" create nothing. Null is stored as is, and then Log and StartLog drop
				// every message.
				if(value != null &&
				   value.LastIndexOf(@"\") > 0 &&
				   !Directory.Exists(value.Substring(0, value.LastIndexOf(@"\")))){
					Directory.CreateDirectory(value.Substring(0, value.LastIndexOf(@"\")));
				}
				#endregion
				fileName=value;
			}
		}
		#endregion
		#region FileNameSuffixDateTimeFormat
		public string FileNameSuffixDateTimeFormat
		{
			get{return fileNameSuffixDateTimeFormat;}
			set{fileNameSuffixDateTimeFormat=value;}
		}
		#endregion
		#region IsRunningProperty
		protected bool IsRunning
		{
			// The running flag is guarded by runningLock only, and only for the read or the
			// assignment, so IsRunning can be read while lockObject is held without ever taking
			// the two locks in the opposite order.
			get{
				bool result;
				lock(runningLock){
					result = running;
				}
				return result;

			}
			set{
				lock(runningLock){
					running = value;
				}
			}
		}
		#endregion
		#region Field Separator
		public string FieldSeparator
		{
			get{return fieldSeparator;}
			set{fieldSeparator=value;}
		}
		#endregion
		#endregion

		#region Start- and EndLog
		/// <summary>
		/// Applies the same filter as Log: an empty message, an unset file name, or a level that
		/// compares greater than Level ends the call. Otherwise the entry is only parked in
		/// stopWatched with its start time, and nothing is written until EndLog is called with the
		/// same key. Starting a key that is already open replaces its entry and restarts its clock.
		/// </summary>
		public void StartLog(string msg, string userId, object key, LoggerLevel level)
		{
			#region Safetycheck
			if(StringUtil.IsEmpty(msg) ||
			   StringUtil.IsEmpty(fileName) ||
			   logLevel < level){
				return;
			}
			#endregion

			LogMessage l;
			lock(lockObject){
				l = new LogMessage(msg, userId, level);
				if(stopWatched.Contains(key)){
					stopWatched.Remove(key);
				}
				stopWatched.Add(key, l);
				Monitor.Pulse(lockObject);
			}
		}
		public void StartLog(string msg, string userId, object key, int level)
		{
			// Enum.Parse on the number's text converts it to LoggerLevel, so passing 2 behaves
			// like passing the level whose value is 2; the other int overloads convert the same
			// way.
			StartLog(msg, userId, key, (LoggerLevel)Enum.Parse(typeof(LoggerLevel),
															   level.ToString(),
															   true));
		}
		public void StartLog(string msg, string userId, object key)
		{
			StartLog(msg, userId, key, LoggerLevel.Message);
		}
		public void StartLog(string msg, object key, LoggerLevel level)
		{
			StartLog(msg, userid, key, level);
		}
		public void StartLog(string msg, object key, int level)
		{
			StartLog(msg, key, (LoggerLevel)Enum.Parse(typeof(LoggerLevel),
													   level.ToString(),
													   true));
		}
		public void StartLog(string msg, object key)
		{
			StartLog(msg, userid, key);
		}

		/// <summary>
		/// Does nothing for a key that StartLog never stored, filtered out or already ended.
		/// Otherwise it stamps the end time, removes the entry and queues it through log(), which
		/// re-enters lockObject on the same thread, something Monitor allows.
		/// </summary>
		public void EndLog(string additionalMsg, object key)
		{
			LogMessage l;
			lock(lockObject){
				if(stopWatched.Contains(key)){
					l = (LogMessage)stopWatched[key];
					l.AdditionalMessage = additionalMsg;
					l.EndTime = System.DateTime.Now;
					stopWatched.Remove(key);
					Monitor.Pulse(lockObject);
					log(l);
					Monitor.Pulse(lockObject);
				}
			}
		}
		public void EndLog(object key)
		{
			EndLog("", key);
		}
		#endregion

		#region LogMethods
		private Queue logQueue = new Queue();
		private Queue compressQueue = new Queue();
		private readonly object lockObject = new object();
		/// <summary>
		/// Open timings from StartLog, keyed by the caller's object and read or changed only under
		/// lockObject.
		/// </summary>
		Hashtable stopWatched = new Hashtable();
		private readonly object runningLock = new object();
		#region the log methods push the messages into the queue
		/// <summary>
		/// Runs under lockObject so that starting the writer and enqueueing cannot interleave with
		/// the writer's wait. The writer is restarted when the running flag is off, as on first use
		/// and after an idle stop, and also when the flag is on but the thread has ended.
		/// </summary>
		private void log(LogMessage message)
		{
			lock(lockObject){
				if(!IsRunning){
					start();
				}
				if(logThread != null && !logThread.IsAlive){
					start();
				}
				logQueue.Enqueue(message);
				Monitor.Pulse(lockObject);
			}
		}
		#endregion

		#region run the main log loop as own thread
		private void writeLog()
		{
			// The outer loop keeps going after the running flag is cleared for as long as messages
			// remain, so a stop drains the queue; the inner wait happens only while running.
			while(IsRunning || logQueue.Count > 0){
				LogMessage message = null;
				lock(lockObject){
					DateTime start = DateTime.Now;
					#region wait for logMessage or idle time for
					// idleSeconds == -1 waits until a message arrives or the logger stops; any other
					// value ends the wait once that many seconds pass with an empty queue. With 0 or
					// a negative value other than -1 the loop never waits and the thread stops as
					// soon as the queue is empty.
					while(IsRunning && logQueue.Count == 0 &&
						  (idleSeconds == -1 ||
						   (DateTime.Now-start).TotalSeconds < idleSeconds)){
						if(idleSeconds > 0){
							Monitor.Wait(lockObject, idleSeconds*1000);
						}else{
							Monitor.Wait(lockObject);
						}
					}
					#endregion

					// Exactly one message is taken per pass, and it is written after the lock is
					// released so callers can keep enqueueing during the file I/O.
					if(logQueue.Count > 0){
						message = (LogMessage)logQueue.Dequeue();
					}else{
						#region stop if no log message during idle time
						// Called on the writer thread itself: IsRunning becomes false and the Join
						// on this thread returns after its timeout, then the thread returns.
						if(IsRunning){
							stop();
						}
						return;
						#endregion
					}
				}

				if(message != null){
					writeLogToFile(message);
				}
				Thread.Sleep(1);
			}
		}
		/// <summary>
		/// Opens, appends and closes the file for every message, so a rename by TryCreateNewFile
		/// between two writes is picked up. An exception from formatting, rotation or writing is
		/// caught, and that message is dropped with nothing reported.
		/// </summary>
		private void writeLogToFile(LogMessage message)
		{
			try{
				string logLine = message.ToString(fieldSeparator);
				//create a new file if the necessary
				FileInfo fi = new FileInfo(fileName);
				// True when the target path does not exist at this point, either on first use or
				// right after a rotation, and that triggers the header line below.
				bool fileCreated = TryCreateNewFile(ref fi, logLine.Length);

				StreamWriter fs = new StreamWriter(fi.FullName, true, Encoding.UTF8);

				#region Log file creation
				if(fileCreated){
					fs.WriteLine(DateTime.Now + "." + DateTime.Now.Millisecond + fieldSeparator +  "log created (within new file)" );
				}
				#endregion
				fs.WriteLine(logLine );
				fs.Flush();
				fs.Close();
			}catch(Exception){
			}
		}

		#region Logrotation
		/// <summary>
		/// Creates a new file if the given maximal file length would be exceeded.
		/// </summary>
		/// <param name="fi">The log file.</param>
		/// <param name="messageLength">The length of log message to be stored in the file.</param>
		private bool TryCreateNewFile(ref FileInfo fi, int messageLength){
			// Rotation needs all three conditions: the file exists, MaxFileSize is positive (the
			// default -1 turns rotation off), and the new line would pass the limit. Example:
			// MaxFileSize 1000, a 980-byte file and a 30-character line give 1010 > 1000, so the
			// file is renamed before the line is written.
			if(fi.Exists &&
				maxFileSize > 0 &&
				fi.Length+messageLength > maxFileSize){

				#region move the existing file with a suffix corresponding to this file
				// The new name is fileName without its extension, a dash, the current time in
				// FileNameSuffixDateTimeFormat, then the extension, so "app.log" becomes
				// "app-<time>.log".
				string newPath = string.Format(@"{0}-{1}{2}",
					fileName.Substring(0, fileName.Length-fi.Extension.Length),
					DateTime.Now.ToString(fileNameSuffixDateTimeFormat),
					fi.Extension);
				fi.MoveTo(newPath);
				#endregion

				// After MoveTo the FileInfo points at the renamed file, so the renamed file is
				// what gets queued for compression.
				if(compress){
					lock(compressLock){
						compressQueue.Enqueue(fi);
						Monitor.Pulse(compressLock);
					}
				}

				//rebuild the fileInfo for the original file name
				fi = new FileInfo(fileName);
			}
			// True whenever the original path is missing afterwards, so both a rotated file and a
			// first-ever write get the "log created" header.
			return !fi.Exists;
		}

		private readonly object compressLock = new object();
		/// <summary>
		/// Sleeps until a rotation pulses compressLock, then compresses every queued file rather
		/// than one, because a pulse sent while no thread is waiting is lost. It writes name.bz2
		/// next to the file and deletes the uncompressed file only after success; on failure it
		/// reports to standard error and leaves the file in place. The loop ends when stop pulses
		/// it with the running flag cleared.
		/// </summary>
		private void compressLog(){
			while(IsRunning){
				#region wait for new file to compress
				lock(compressLock){
					Monitor.Wait(compressLock);
				}
				#endregion

				#region compress all queued files
				FileInfo fi=null;
				do{
					fi = null;
					lock(compressLock){
						if(compressQueue.Count > 0){
							fi = compressQueue.Dequeue() as FileInfo;
						}
					}

					if(fi != null){
						#region compress the file
						try{
							using(FileStream source = fi.OpenRead()){
								using(FileStream target = new FileInfo(fi.FullName+".bz2").OpenWrite()){
									BZip2.Compress(source, target, true, 512*1024);
								}
							}
							fi.Delete();
						}catch(Exception e){
							Console.Error.WriteLine("Unable to compress log file: {0}", e);
						}
						#endregion
					}
				}while(fi != null);
				#endregion
			}
		}
		#endregion
		#endregion
		#endregion

		#region Log
		/// <summary>
		/// A higher Level lets more messages through, because only levels that compare greater than
		/// Level are dropped. The line itself is formatted later, on the writer thread.
		/// </summary>
		public virtual void Log(string msg, string userId, LoggerLevel level)
		{
			#region Safetycheck
			if(StringUtil.IsEmpty(msg) ||
			   StringUtil.IsEmpty(fileName) ||
			   logLevel < level){
				return;
			}
			#endregion
			log(new LogMessage(msg, userId, level));
		}
		public virtual void Log(string msg, string userId, int level)
		{
			Log(msg, userId, (LoggerLevel)Enum.Parse(typeof(LoggerLevel),
													 level.ToString(),
													 true));
		}
		/// <summary>
		/// Log(string) and the params overload without a level both arrive here, so a subclass that
		/// overrides this overload sees them; overloads that take a level go straight to the
		/// three-argument one.
		/// </summary>
		public virtual void Log(string msg, string userId)
		{
			Log(msg, userId, LoggerLevel.Message);
		}
		public virtual void Log(string msg, LoggerLevel level)
		{
			Log(msg, userid, level);
		}
		public virtual void Log(string msg, int level)
		{
			Log(msg, (LoggerLevel)Enum.Parse(typeof(LoggerLevel),
											 level.ToString(),
											 true));
		}
		public virtual void Log(string msg)
		{
			Log(msg, userid);
		}
		public virtual void Log(string msg, LoggerLevel level, params object[] values)
		{
			Log(string.Format(msg, values), userid, level);
		}
		public virtual void Log(string msg, int level, params object[] values)
		{
			Log(msg,
				(LoggerLevel)Enum.Parse(typeof(LoggerLevel), level.ToString(), true),
				values);
		}
		public virtual void Log(string msg, params object[] values)
		{
			Log(string.Format(msg, values), userid);
		}
		#endregion

		#region LogERROR
		/// <summary>
		/// The summary goes out at Error level, but e.ToString() and the inner exception go out at
		/// the default Message level, so a Level that admits Error but not Message keeps only the
		/// summary.
		/// </summary>
		public virtual void Log(Exception e){
			Log("Error (" + e.GetType().FullName + ") in " + e.Source + ": " + e.Message, LoggerLevel.Error);
			logExceptionDetails(e);
		}

		public virtual void Log(string msg, Exception e)
		{
			// msg is passed as a format argument, not as the format string, so braces inside it
			// are written unchanged.
			Log("{0} ({1} in  {2}: {3})", LoggerLevel.Error,
				msg, e.GetType().FullName,
				e.Source, e.Message);
			logExceptionDetails(e);
		}

		private void logExceptionDetails(Exception e){
			logExceptionDetails(e, true);
		}
		/// <summary>
		/// Goes down one level only: the recursive call passes false, so an inner exception's own
		/// inner exception gets no separate entry.
		/// </summary>
		private void logExceptionDetails(Exception e, bool logInnerException){
			Log(e.ToString());
			if(logInnerException &&
				e.InnerException != null){
				Log("InnerException follows");
				logExceptionDetails(e.InnerException, false);
			}
		}
		#endregion LogERROR

		#region stop(): Beendet das Logging
		private void stop(){
			// The flag is cleared before the pulse so the woken writer sees it and leaves its wait
			// loop.
			IsRunning = false;
			lock(lockObject){
				Monitor.PulseAll(lockObject);
			}
			if(logThread != null){
				if(logThread.IsAlive){
					// Waits at most one second; the writer ends only once the queue is empty, so
					// what is still queued then is written after the join gives up.
					logThread.Join(1000);
				}
				logThread = null;
			}
			if(compress && compressThread != null){
				lock(compressLock){
					Monitor.PulseAll(compressLock);
				}
				// This join has no timeout, so stop waits until the compressor finishes its
				// current batch.
				compressThread.Join();
			}
		}
		#endregion

		#region start(): startet den internen EventHandler und startet ihn automatisch durch stop
		/// <summary>
		/// Stops any previous threads first, so this path leaves each logger with at most one
		/// writer. The running flag is set before Start so the new writer's loop does not exit at
		/// once. A compressor thread is created only if Compress is true at this moment; after a
		/// later change of Compress, rotated files wait in the queue until the next start.
		/// </summary>
		private void start()
		{
			stop();
			if(!IsRunning){
				logThread = new Thread(new ThreadStart(writeLog));
				logThread.Name = !StringUtil.IsEmpty(fileName)?
									 string.Format("Log-Thread ({0})", fileName):
									 "Log-Thread";
				logThread.IsBackground = true;

				IsRunning = true;
				logThread.Start();

				if(compress){
					compressThread = new Thread(new ThreadStart(compressLog));
					compressThread.Name = !StringUtil.IsEmpty(fileName)?
											  string.Format("Compress-Thread ({0})", fileName):
											  "Compress-Thread";
					compressThread.Priority = ThreadPriority.BelowNormal;
					compressThread.IsBackground = true;
					compressThread.Start();
				}

			}
		}
		#endregion

		#region Logbuch
		#region Attribute: logMemory
		private bool logMemory;
		#endregion

		#region Attributte: fileName,
		private string fileName;
		/// <summary>
		/// Zero or a negative value turns rotation off.
		/// </summary>
		private int maxFileSize = -1;
		#endregion

		private string userid = "anonymous";
		private string fieldSeparator = ";";

		private LoggerLevel logLevel = LoggerLevel.Message;// Hier wird die logLevel Konfiguriert
		#region logThread: Thread, der den Log-Prozess übernimmt
		private Thread logThread;
		private bool running;
		private bool compress = false;
		private Thread compressThread;
		#endregion

		/// <summary>
		/// The default -1 makes the writer wait for messages with no time limit.
		/// </summary>
		private int idleSeconds=-1;
		/// <summary>
		/// The backslashes make the underscores literal, giving year_month_day_hour_minute_second.
		/// </summary>
		string fileNameSuffixDateTimeFormat = @"yyyy\_MM\_dd\_HH\_mm\_ss";

		#endregion

		#region eine innere LogMessage-Klasse
		/// <summary>
		/// One log entry. A plain entry carries only its start time; a timed one also gets EndTime
		/// and an optional additional message from EndLog.
		/// </summary>
		internal class LogMessage
		{
			#region Konstruktoren
			#region ohne Message-ID
			/// <summary>
			/// Generiert eine Logmessage ohne Message-Id
			/// </summary>
			public LogMessage(string message, string userId, bool logMemory)
			{
				this.message=message;
				this.userId = userId;
				startTime = System.DateTime.Now;
				if(logMemory){
					memory = GC.GetTotalMemory(false);
				}
			}
			public LogMessage(string message, string userId)
				:this(message, userId, false){
			}
			/// <summary>
			/// Erzeugt einen LogMessage ohne Message-ID
			/// </summary>
			/// <param name="message">Log-Meldung</param>
			public LogMessage(string message, string userId, bool logMemory, LoggerLevel level)
			{
				this.message=message;
				this.userId = userId;
				this.level = level;
				startTime = System.DateTime.Now;
				if(logMemory){
					memory = GC.GetTotalMemory(false);
				}
			}
			public LogMessage(string message, string userId, LoggerLevel level)
				:this(message, userId, false, level){
			}
			#endregion
			#endregion

			#region Attribute
			private DateTime startTime;
			private string message;
			private string additionalMessage;
			private string userId;
			#region Level
			public LoggerLevel Level
			{
				get{return level;}
				set{level=value;}
			}
			#endregion
			#region AdditionalMessage
			public string AdditionalMessage
			{
				get{return additionalMessage;}
				set{additionalMessage=value;}

			}
			#endregion
			#region EndTime
			public System.DateTime EndTime
			{
				get{return endTime;}
				set{endTime=value;}
			}
			#endregion

			private DateTime endTime=DateTimeUtil.NullDateTime;
			/// <summary>
			/// Stays -1, which leaves out the GCM field, unless the entry was built with logMemory
			/// true; GC.GetTotalMemory(false) reads the value without forcing a collection.
			/// </summary>
			private long memory = -1;
			private LoggerLevel level=LoggerLevel.Message;
			#region Message
			public string Message
			{
				get{return message;}
			}
			#endregion
			#region UserId
			public string UserId
			{
				get{return userId;}
			}

			#endregion
			#region StartTime
			public DateTime StartTime
			{
				get{return startTime;}
			}
			#endregion
			#endregion Attribute

			#region ToString
			public override string ToString()
			{
				return ToString(";");
			}
			/// <summary>
			/// Liefert die Log-Message als fertig formatierten Logstring
			/// </summary>
			/// <returns>Der fertige Log-String</returns>
			public string ToString(string fieldSeparator){
				StringList l = new StringList();
				#region Build the whole list
				l.Add(DateTimeUtil.IsEmpty(endTime)?
				new System.DateTime(startTime.Ticks-(startTime.Ticks%10000)).ToString(@"yyyy\-MM\-dd HH\:mm\:ss\.fff"):
				new System.DateTime(endTime.Ticks-(endTime.Ticks%10000)).ToString(@"yyyy\-MM\-dd HH\:mm\:ss\.fff"));
				if(memory > -1){
					l.Add(string.Format("GCM:{0}", memory));
				}
				l.Add(level.ToString());
				l.Add(userId);
				l.Add(message);
				if(!StringUtil.IsEmpty(additionalMessage)){
					l.Add(additionalMessage);
				}
				if(!DateTimeUtil.IsEmpty(endTime)){
					TimeSpan duration = endTime-startTime;
					l.Add(duration.TotalMilliseconds.ToString());
				}
				#endregion

				return l.ToString(fieldSeparator);
			}
			#endregion
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Leaves FileName null, so nothing is written until FileName is set.
		/// </summary>
		public Logger()
		{
		}
		#region Constructors with LogLevel
		/// <summary>
		/// Generates a Logger instance
		/// </summary>
		/// <param name="fieldSeparator">Separator string between two fields in one log message.</param>
		/// <param name="timeoutSeconds">A timeout in seconds. After entering this time without activity in the<br/>
		/// log queue, the log thread will be finished.</param>
		/// <param name="maxLevel">The maximal level of messages to be logged to the file.</param>
		public Logger(string fileName, string fieldSeparator, int timeoutSeconds, LoggerLevel maxLevel)
		{
			this.FileName = fileName;
			this.fieldSeparator = fieldSeparator;
			this.idleSeconds = timeoutSeconds;
			this.logLevel = maxLevel;
		}
		public Logger(string fileName, string fieldSeparator, int timeoutSeconds, int maxLevel)
			:this(fileName, fieldSeparator, timeoutSeconds, (LoggerLevel)Enum.Parse(typeof(LoggerLevel), maxLevel.ToString(), true)){}
		public Logger(string fileName, string fieldSeparator, int timeoutSeconds)
			:this(fileName, fieldSeparator, timeoutSeconds, LoggerLevel.Message){}
		public Logger(string fileName, string fieldSeparator, LoggerLevel maxLevel)
			:this(fileName, fieldSeparator, -1, maxLevel){}
		public Logger(string fileName, string fieldSeparator)
			:this(fileName, fieldSeparator, LoggerLevel.Message){}

		public Logger(string fileName, int timeoutSeconds, LoggerLevel maxLevel)
			:this(fileName, ";", timeoutSeconds, maxLevel){}
		public Logger(string fileName, int timeoutSeconds, int maxLevel)
			:this(fileName, timeoutSeconds, (LoggerLevel)Enum.Parse(typeof(LoggerLevel), maxLevel.ToString(), true)){}
		public Logger(string fileName, LoggerLevel maxLevel)
			:this(fileName, -1, maxLevel){}
		public Logger(string fileName)
			:this(fileName, LoggerLevel.Message){}

		public Logger(int timeoutSeconds, LoggerLevel maxLevel)
			:this((string)null, timeoutSeconds, maxLevel){}
		public Logger(int timeoutSeconds, int maxLevel)
			:this(timeoutSeconds, (LoggerLevel)Enum.Parse(typeof(LoggerLevel), maxLevel.ToString(), true)){}
		public Logger(int timeoutSeconds)
			:this(timeoutSeconds, LoggerLevel.Message){}
		public Logger(LoggerLevel maxLevel)
			:this(-1, maxLevel){}
		#endregion
		#endregion
	}
}
