using System;

namespace homegrown.runtime
{
	/// <summary>
	/// <para>
	/// Provides a base class for exceptions that are raised at runtime.</para> 
	/// </summary>
	public class RuntimeException : Exception
	{
		/// <overload>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </overload>
		public RuntimeException() {}
		
		/// <summary>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </summary>
		/// <param name="message"> A message that describes the exception.</param>
		public RuntimeException(string message) : base(message) {}
	
		/// <summary>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </summary>
		/// <param name="message"> A message that describes the exception.</param>
		/// <param name="innerException"> The exception that is the cause of the current exception.</param>
		public RuntimeException(string message, Exception innerException) : base(message, innerException) {}
	}
}
