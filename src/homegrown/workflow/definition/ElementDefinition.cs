/*
 * Adds lists of arriving and leaving transitions to a definition node. Both lists are created in
 * the constructor and never replaced. StateDefinition chooses its outgoing transition from
 * LeavingTransitions.
 */
namespace homegrown.workflow.definition 
{
	public abstract class ElementDefinition : NodeDefinition
	{
		private readonly TransitionDefinitionList arrivingTransitions;
		private readonly TransitionDefinitionList leavingTransitions;
		
		protected ElementDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{
			this.arrivingTransitions = new TransitionDefinitionList();
			this.leavingTransitions = new TransitionDefinitionList();
		}
		
		public ITransitionDefinitionList ArrivingTransitions 
		{
			get 
			{
				return arrivingTransitions;
			}
		}
		
		public ITransitionDefinitionList LeavingTransitions 
		{
			get 
			{
				return leavingTransitions;
			}
		}
	}
}
