/*
 * A user-input activity that picks its transition from the answer stored in the flow. It takes the
 * flow attribute named after this state and uses the first item whose Value equals it. When
 * nothing matches, it falls back to the caller's transition name.
 */
using homegrown.workflow;

namespace homegrown.workflow.definition 
{
	public class MultipleChoiceUserInputActivity : UserInputActivityDefinition
	{
		private readonly MultipleChoiceItemList items;
		
		public MultipleChoiceUserInputActivity(ProcessDefinition processDefinition) : base(processDefinition)
		{
			this.items = new MultipleChoiceItemList(); 
		}
		
		public MultipleChoiceItemList Items 
		{
			get 
			{
				return items;
			}
		}
		
		public override ProcessExecutionResult Execute(IProcessExecutionContext context, string transitionName)
		{
			// The attribute key is this state's Name. A missing key gives null, and a non-string
			// value makes the cast throw.
			string targetValue = (string) context.ProcessContext.Flow.AttributeValues[Name];
			
			string choiceTransition = null;
			foreach (MultipleChoiceItem item in Items) 
			{
				if (item.Value == targetValue) 
				{
					choiceTransition = item.TransitionName;
					break;
				}
			}
			
			// For example, with items ("y", "approve") and ("n", "reject") and a stored value
			// "maybe", the caller's transitionName is used; if that is null, the single-transition
			// rule applies.
			if (choiceTransition == null) 
			{
				choiceTransition = transitionName;
			}
			
			return base.Execute(context, choiceTransition);
		}
	}
}
