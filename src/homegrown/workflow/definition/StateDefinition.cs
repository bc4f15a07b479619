/*
 * Base for executable workflow states. It holds a name, a list of actions and helpers for choosing
 * a leaving transition. Subclasses implement Execute: they run the untriggered actions, then the
 * actions triggered by the chosen transition name, and return a result whose TargetTransition the
 * engine follows by its To name.
 */
namespace homegrown.workflow.definition 
{
	public abstract class StateDefinition : ElementDefinition
	{
		private string name;
		private readonly ActionDefinitionList actions;

		public ActionDefinitionList Actions 
		{
			get 
			{
				return actions;
			}
		}

		protected StateDefinition(ProcessDefinition processDefinition): base(processDefinition)
		{
			actions = new ActionDefinitionList();
		}
		
		public string Name 
		{
			get
			{
				return name;
			}
			
			set
			{
				name = value;
			}
		}
		
		/// <summary>
		/// Execution method for the state.
		/// </summary>
		public abstract ProcessExecutionResult Execute(IProcessExecutionContext context, string transitionName);

		/// <summary>
		/// The transition is chosen by name alone; whether a match exists is checked later by the
		/// engine, which throws on a null TargetTransition.
		/// </summary>
		protected ProcessExecutionResult CreateProcessExecutionResult(string transitionName)
		{
			ProcessExecutionResult result = new ProcessExecutionResult();
			result.TargetTransition = result.TargetTransition = LeavingTransitions.FindFirstByName(transitionName);
			return result;
		}
		
		/// <summary>
		/// Example: with one leaving transition "ok", a null name returns "ok"; with two leaving
		/// transitions, a null name throws; with a name, the first transition of that name is
		/// returned.
		/// </summary>
		protected TransitionDefinition GetTransitionByNameOrOnly(string transitionName)
		{
			TransitionDefinition transition;
			if (transitionName == null) 
			{
				if (LeavingTransitions.Count > 1) 
				{
					throw new ExecutionException("Multiple transitions defined, non selected");
				}
				
				transition = LeavingTransitions[0];
			} 
			else 
			{
				transition = LeavingTransitions.FindFirstByName(transitionName);
			}
			return transition;
		}
		
		protected void ExecuteActions(IProcessExecutionContext processContext)
		{
			foreach (ActionDefinition action in Actions) 
			{
				// An action with a null trigger runs whatever transition is chosen.
				if (action.Trigger == null) 
				{
					action.Execute(processContext);
				}
			}
		}
		
		protected void ExecuteActions(IProcessExecutionContext processContext, string trigger)
		{
			foreach (ActionDefinition action in Actions) 
			{
				// Untriggered actions are left to ExecuteActions(processContext), so each runs once.
				if (action.Trigger != null && action.Trigger == trigger) 
				{
					action.Execute(processContext);
				}
			}
		}
	}
}
