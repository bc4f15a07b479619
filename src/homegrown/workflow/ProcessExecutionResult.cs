/*
 * Carries the transition a state chose to leave by; TargetTransition stays null until assigned.
 */
using homegrown.workflow.definition;

namespace homegrown.workflow
{
	public class ProcessExecutionResult
	{
		private TransitionDefinition targetTransition;

		public TransitionDefinition TargetTransition {
			get { return targetTransition; }
			set { targetTransition = value; }
		}
	}
}
