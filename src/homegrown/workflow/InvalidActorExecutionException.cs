/*
 * Signals an actor mismatch. The message reads both actors' Identifier, so a null actor throws
 * NullReferenceException while the message is built.
 */
using System;
using homegrown.workflow.definition;

namespace homegrown.workflow
{
	public class InvalidActorExecutionException : ExecutionException
	{
		public InvalidActorExecutionException(IActor actualActor, IActor expectedActor) : base(String.Format("Invalid actor, actual {0}, required {1}", actualActor.Identifier, expectedActor.Identifier))
		{
		}
	}
}
