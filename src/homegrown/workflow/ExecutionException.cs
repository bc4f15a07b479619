/*
 * Base exception for workflow execution failures, with the three standard Exception constructors
 * for a message and an inner cause.
 */
using System;

namespace homegrown.workflow
{
	public class ExecutionException : Exception
	{
		public ExecutionException() : base()
		{
		}

		public ExecutionException(string message) : base(message)
		{
		}

		public ExecutionException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
