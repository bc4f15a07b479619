using System;

namespace homegrown.runtime
{
	/// <summary>
	/// <para>
	/// Represents the exception that occurs when a result/parameter is null.</para> 
	/// </summary>
	public class EnsureNotNullException : RuntimeException
	{
		/// <overload>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </overload>
		public EnsureNotNullException() {}
		
		/// <summary>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </summary>
		/// <param name="message"> A message that describes the exception.</param>
		public EnsureNotNullException(string message) : base(message) {}

		/// <summary>
		/// <para>
		/// Initializes a new instance of the class.</para> 
		/// </summary>
		/// <param name="message"> A message that describes the exception.</param>
		/// <param name="innerException"> The exception that is the cause of the current exception.</param>
		public EnsureNotNullException(string message, Exception innerException) : base(message, innerException) {}
	}
}
