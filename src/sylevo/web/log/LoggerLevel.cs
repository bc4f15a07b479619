/*
 * Value type naming a logging level with a text identifier and a numeric priority. The built-in
 * levels rise in steps of 1000, from 0 for Fatal to 5000 for Detail.
 */
using System;

namespace sylevo.web.log
{
	public struct LoggerLevel
	{
		public static readonly LoggerLevel Fatal = new LoggerLevel("Error", 0);
		public static readonly LoggerLevel Error = new LoggerLevel("Error", 1000);
		public static readonly LoggerLevel Warning = new LoggerLevel("Warning", 2000);
		public static readonly LoggerLevel Message = new LoggerLevel("Message", 3000);
		public static readonly LoggerLevel Debug = new LoggerLevel("Debug", 4000);
		public static readonly LoggerLevel Detail = new LoggerLevel("Detail", 5000);

		private readonly string _identifier;
		private readonly int _priority;

		public LoggerLevel(string identifier, int priority)
		{
			_identifier = identifier;
			_priority = priority;
		}

		public string Identifier
		{
			get { return _identifier; }
		}

		public int Priority
		{
			get { return _priority; }
		}

		#region Equals and overrides
		public bool Equals(LoggerLevel other)
		{
			// Both the identifier and the priority must match, so a custom level with a built-in
			// priority but another name is a different level.
			return string.Equals(_identifier, other._identifier) && _priority == other._priority;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			// A boxed LoggerLevel is unboxed and compared by value; any other type gives false.
			return obj is LoggerLevel && Equals((LoggerLevel)obj);
		}

		public override int GetHashCode()
		{
			// The default struct value has a null identifier, which hashes as 0.
			unchecked { return ((_identifier != null ? _identifier.GetHashCode() : 0) * 397) ^ _priority; }
		}

		public static bool operator ==(LoggerLevel left, LoggerLevel right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(LoggerLevel left, LoggerLevel right)
		{
			return !left.Equals(right);
		}
		#endregion
	}
}
