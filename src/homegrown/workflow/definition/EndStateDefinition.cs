/*
 * A terminal state whose Execute returns null instead of a result, leaving no transition to
 * follow.
 */
namespace homegrown.workflow.definition
{
	public class EndStateDefinition : StateDefinition
	{
		public EndStateDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{
		}

		public override ProcessExecutionResult Execute(IProcessExecutionContext context, string transitionName)
		{
			return null;
		}
	}
}
