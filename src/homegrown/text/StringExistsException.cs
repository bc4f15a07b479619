using System;

namespace homegrown.text
{
	/// <summary>
	/// The exception that is thrown when an attempt is made to create a string 
	/// when string already exists.
	/// </summary>
	public class StringExistsException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StringExistsException"/> class.
		/// </summary>
		public StringExistsException()
		{
		}
	}
}
