/*
 * A yes/no user-input activity state type that adds only a constructor to its base.
 */
namespace homegrown.workflow.definition
{
	public class YesNoUserInputActivityStateDefinition : UserInputActivityDefinition
	{
		public YesNoUserInputActivityStateDefinition(
			ProcessDefinition processDefinition) : base(processDefinition)
		{
		}
	}
}
