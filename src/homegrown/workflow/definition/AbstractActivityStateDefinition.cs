/*
 * Base for wait states. The engine stops when a flow enters one, and its Execute runs on the next
 * Perform call. Role is stored here but not read by this class.
 */
namespace homegrown.workflow.definition 
{
	public abstract class AbstractActivityStateDefinition : StateDefinition
	{
		private string role;
		
		protected AbstractActivityStateDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{}
		
		public string Role 
		{
			get 
			{
				return role;
			}
			
			set 
			{
				role = value;
			}
		}
		
		public override ProcessExecutionResult Execute(IProcessExecutionContext context, string transitionName)
		{
			// Untriggered actions run first, then the actions whose trigger equals transitionName.
			ExecuteActions(context);
			ExecuteActions(context, transitionName);
			
			ProcessExecutionResult result = new ProcessExecutionResult();
			// With a null name, the only leaving transition is taken; a name that matches no
			// leaving transition gives null, and the engine then throws.
			result.TargetTransition = GetTransitionByNameOrOnly(transitionName);

			return result;
		}
	}
}
