/*
 * A state that asks a handler which transition to take, running the state's actions before the
 * choice and again with the chosen transition name.
 */
namespace homegrown.workflow.definition
{
	public class DecisionDefinition : StateDefinition
	{
		private HandlerDefinition handler;

		public HandlerDefinition Handler
		{
			get
			{ 
				return handler; 
			}
			set
			{ 
				handler = value;
			}
		}

		public DecisionDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{
		}

		/// <summary>
		/// The handler receives a fresh copy of the handler attributes. A null answer falls back to
		/// the transitionName passed in, so with input "next" and a null answer the result targets
		/// "next".
		/// </summary>
		public override ProcessExecutionResult Execute(IProcessExecutionContext context, string transitionName)
		{
			ExecuteActions(context);
			IDecisionHandler decisionHandler = context.HandlerFactory.CreateDecisionHandler(Handler);
			string newTransitionName = decisionHandler.Execute(this, Handler.Attributes.CreateAttributeValues(), context.ProcessContext);
			if (newTransitionName == null) {
				newTransitionName = transitionName;
			}
			ExecuteActions(context, newTransitionName);
			return CreateProcessExecutionResult(newTransitionName);
		}
	}
}
