/*
 * Declares logging options, entry types and the logging interfaces. ILog answers whether a level
 * is active and has one write method per level. Each write method takes either a plain message or
 * a format string with parameters, and Error and Fatal also have overloads that take an exception.
 * ILogable exposes the options and handler that an object logs through.
 */
using System;
using sylevo.web.log;

namespace homegrown.log {
	[FlagsAttribute]
	public enum LogOptions {
		/// <summary>
		/// The options are single bits, 1 through 128, so they combine freely.
		/// </summary>
		None = 0,
		LogMessages = 1,
		LogWarnings = 2,
		LogErrors = 4,
		LogDebugMessages = 8,
		LogDetailMessages = 16,
		LogTimeStamp = 32,
		LogClassName = 64,
		LogToString = 128,
		/// <summary>
		/// All is 255, the OR of the eight options 1 through 128, so it turns every one of them on.
		/// </summary>
		All = 255
	}

	public enum LogEntryType {
		Message = 1,
		Warning = 2,
		Error = 3,
		Debug = 4,
		DetailMessage = 5
	}

	public interface ILog {
		bool IsDetail { get; }
		bool IsDebug { get; }
		bool IsMessage { get; }
		bool IsWarning { get; }
		bool IsError { get; }

		bool IsLevel( LoggerLevel level );

		void Log( LoggerLevel level, string message );
		void Log( LoggerLevel level, string format, params object[] parameters );

		void Detail( string message );
		void Detail( string format, params object[] parameters );

		void Debug( string message );
		void Debug( string format, params object[] parameters );

		void Message( string message );
		void Message( string format, params object[] parameters );

		void Warning( string message );
		void Warning( string format, params object[] parameters );

		void Error( Exception e );
		void Error( string message, Exception e );
		void Error( string message );
		void Error( string format, params object[] parameters );

		void Fatal( Exception e );
		void Fatal( string message, Exception e );
		void Fatal( string message );
		void Fatal( string format, params object[] parameters );
	}

	public interface ILogable {
		LogOptions Options { get; set; }
		LogHandler LogHandler { get; set; }
	}
}
