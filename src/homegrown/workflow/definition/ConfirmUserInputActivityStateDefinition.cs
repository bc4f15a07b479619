/*
 * A user-input activity state type that adds only a constructor to its base.
 */
namespace homegrown.workflow.definition
{
	public class ConfirmUserInputActivityStateDefinition : UserInputActivityDefinition
	{
		public ConfirmUserInputActivityStateDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{
		}
	}
}
