/*
 * The entry state of a process.
 */
namespace homegrown.workflow.definition
{
	public class StartStateDefinition : StateDefinition
	{
		public StartStateDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{	
		}

		/// <summary>
		/// Runs no actions and does not read context. The result's TargetTransition comes from the
		/// base class lookup with the requested transitionName.
		/// </summary>
		public override ProcessExecutionResult Execute(IProcessExecutionContext context, string transitionName)
		{
			ProcessExecutionResult result = new ProcessExecutionResult();
			result.TargetTransition = this.GetTransitionByNameOrOnly(transitionName);
			return result;
		}
	}
}
