/*
 * A plain activity state that adds nothing to its base class beyond the constructor.
 */
namespace homegrown.workflow.definition
{
	public class ActivityStateDefinition : AbstractActivityStateDefinition
	{
		public ActivityStateDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{	
		}
	}
}
