/*
 * A decision state that picks its transition without waiting for input. It runs the untriggered
 * actions, then checks the choices in list order and takes the first one that applies, falling
 * back to DefaultTransitionName. It then runs the actions triggered by that transition name and
 * returns a result naming that transition. Because it is not an activity state, the engine moves
 * on to the target in the same Perform call. The choice list rejects null, and insertion order
 * sets the priority.
 */
using System;
using System.Collections;

namespace homegrown.workflow.definition 
{
	public class SwitchDefinition : StateDefinition
	{
		private readonly SwitchChoiceDefinitionList choices;
		private string defaultTransitionName;
		
		public SwitchDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{
			choices = new SwitchChoiceDefinitionList();
		}
		

		public SwitchChoiceDefinitionList Choices 
		{
			get 
			{
				return choices;
			}
		}
		
		public string DefaultTransitionName 
		{
			get 
			{
				return defaultTransitionName;
			}
			
			set 
			{
				defaultTransitionName = value;
			}
		}
		
		/// <summary>
		/// The caller's transitionName is ignored; only the choices and the default decide the
		/// transition.
		/// </summary>
		public override ProcessExecutionResult Execute(IProcessExecutionContext context, string transitionName)
		{
			ExecuteActions(context);
			foreach (SwitchChoiceDefinition choice in choices) 
			{
				if (choice.Applies(context)) 
				{
					ExecuteActions(context, choice.TransitionName);
					return CreateProcessExecutionResult(choice.TransitionName);
				}
			}
			
			// The default also decides which triggered actions run, so actions meant for the
			// default path must use DefaultTransitionName as their trigger.
			ExecuteActions(context, DefaultTransitionName);
			return CreateProcessExecutionResult(DefaultTransitionName);
		}
	}
	
	public class SwitchChoiceDefinition 
	{
		private string testExpression;
		private string transitionName;

		public string TestExpression 
		{
			get 
			{
				return testExpression;
			}
			
			set 
			{
				testExpression = value;
			}
		}
		
		public string TransitionName 
		{
			get 
			{
				return transitionName;
			}
			
			set 
			{
				transitionName = value;
			}
		}
		
		public bool Applies(IProcessExecutionContext executionContext)
		{
			return false;
		}
	}
	
	public class SwitchChoiceDefinitionList : CollectionBase
	{
		public void Add(SwitchChoiceDefinition choice)
		{
			if (choice == null) 
			{
				throw new ArgumentNullException("choice");
			}
			
			InnerList.Add(choice);
		}
		
		public void Remove(SwitchChoiceDefinition choice) 
		{
			if (choice == null) 
			{
				throw new ArgumentNullException("choice");
			}
			
			InnerList.Remove(choice);
		}
		
		public SwitchChoiceDefinition this[int idx]
		{
			get 
			{
				return (SwitchChoiceDefinition) InnerList[idx];
			}
		}
	}
}
