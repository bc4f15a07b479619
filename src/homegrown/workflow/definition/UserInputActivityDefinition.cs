/*
 * An activity state that adds a caption and a description. Execution is inherited, so the engine
 * waits here until a later Perform call supplies the transition.
 */
namespace homegrown.workflow.definition 
{
	public class UserInputActivityDefinition : AbstractActivityStateDefinition
	{
		private string caption;
		private string description;

		public string Caption 
		{
			get 
			{
				return caption;
			}
			
			set 
			{
				caption = value;
			}
		}
		
		public string Description 
		{
			get 
			{
				return description;
			}
			
			set 
			{
				description = value;
			}
		}
		
		public UserInputActivityDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{}
	}
}
