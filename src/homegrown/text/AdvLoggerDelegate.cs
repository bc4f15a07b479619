using System;

namespace homegrown.text
{
	/// <summary>
	/// AdvLoggerDelegate.
	/// </summary>
	public class AdvLoggerDelegate
	{
		/// <summary>
		/// Passes messages to the wrapped Logger only when their level is at or above the
		/// threshold. Notice logs at Info. Both Error overloads log at Warning.
		/// </summary>
		private Logger _logger = null;
		private LogLevel _logLevelThreshold = LogLevel.Debug;
		
		public AdvLoggerDelegate(Logger logger, int logLevelThreshold)
		{
			_logger = logger;
			// The int is cast straight to LogLevel without checking that the value is defined in
			// the enum.
			_logLevelThreshold = (LogLevel) logLevelThreshold;
		}

		/// <summary>
		/// Logs a message with Debug threshold.
		/// </summary>
		public void Debug( string message ) 
		{
			Log ( message, LogLevel.Debug );
		}

		/// <summary>
		/// Logs a message with Info threshold.
		/// </summary>
		public void Info( string message ) 
		{
			Log ( message, LogLevel.Info );
		}

		/// <summary>
		/// Logs a message with Info threshold.
		/// </summary>
		public void Notice( string message ) 
		{
			Log ( message, LogLevel.Info );
		}

		/// <summary>
		/// Logs a message with Warning threshold.
		/// </summary>
		public void Warn( string message ) 
		{
			Log ( message, LogLevel.Warning );
		}

		/// <summary>
		/// Logs an exception's stack trace with Warning threshold.
		/// </summary>
		public void Error( Exception ex ) 
		{
			Log ( ex, LogLevel.Warning );
		}

		/// <summary>
		/// Logs a message with Warning threshold.
		/// </summary>
		public void Error( string message ) 
		{
			Log ( message, LogLevel.Warning );
		}

		/// <summary>
		/// Logs a message with Fatal threshold.
		/// </summary>
		public void Fatal( string message ) 
		{
			Log ( message, LogLevel.Fatal );
		}

		/// <summary>
		/// Logs an exception's stack trace with Fatal threshold.
		/// </summary>
		public void Fatal( Exception ex ) 
		{
			Log ( ex, LogLevel.Fatal );
		}

		internal void Log( string message, LogLevel level) 
		{
			// Compares the numeric enum values, so the order of levels depends on their declared
			// numbers.
			if( (int)level >= (int)_logLevelThreshold )
				_logger.Log( message );
		}
		
		internal void Log( Exception ex, LogLevel level ) 
		{
			// Only the stack trace is logged, not the message. An exception that was never thrown
			// has a null trace.
			Log ( ex.StackTrace, level );
		}
	}
}
