/*
 * Starts process instances and advances them. StartProcessInstance builds the instance, an
 * initiator actor and a root flow at the start state, then runs PerformInternal. Perform checks
 * that the context came from this engine and that its actor matches the flow's actor before
 * running the same loop. The loop executes the current state, then either finishes at an end state
 * or follows the returned transition to its target. It stops and returns, marked Waiting, as soon
 * as it enters an activity state. The repository saves the instance before and after a run, and
 * saves the root flow after the attributes are merged and after each move.
 */
using System;
using System.Collections;
using homegrown.workflow.definition;
using homegrown.workflow.repository;

namespace homegrown.workflow 
{
	public class DefaultProcessEngine : IProcessEngine
	{
		/// <summary>
		/// The loop runs while currentStack &lt;= MaxStacks, so up to 1025 states can execute
		/// before the loop-guard exception is thrown.
		/// </summary>
		private const int MaxStacks = 1024;
		
		private IProcessInstanceRepository processInstanceRepository;
		
		public DefaultProcessEngine(IProcessInstanceRepository processInstanceRepository)
		{
			this.processInstanceRepository = processInstanceRepository;
		}
		
		public IProcessContext StartProcessInstance(ProcessDefinition definition)
		{
			return StartProcessInstance(definition, null);
		}
		
		public IProcessContext StartProcessInstance(ProcessDefinition definition, IDictionary attributeValues)
		{
			return StartProcessInstance(definition, attributeValues, null);
		}

		/// <summary>
		/// transitionName reaches the start state's Execute, so it selects the transition out of
		/// the start state.
		/// </summary>
		public IProcessContext StartProcessInstance(ProcessDefinition definition, IDictionary attributeValues, string transitionName)
		{
			DefaultProcessInstance instance = new DefaultProcessInstance(definition);
			IActor initiator = new DefaultInitiatorActor();
			DefaultFlow flow = new DefaultFlow(instance);
			flow.Actor = initiator;
			flow.CurrentState = definition.StartState;
			// The root flow is attached only after the flow is built, because the DefaultFlow
			// constructor needs the instance.
			instance.RootFlow = flow;
			DefaultProcessContext processContext = new DefaultProcessContext(initiator, flow, instance);
			
			PerformInternal(processContext, attributeValues, transitionName);
			
			return processContext;
		}
		
		public void Perform(IProcessContext processContext)
		{
			Perform(processContext, null);
		}
		
		public void Perform(IProcessContext processContext, IDictionary attributes)
		{
			Perform(processContext, attributes, null);
		}
		
		public void Perform(IProcessContext processContext, IDictionary attributes, string transitionName)
		{
			if (processContext == null) 
			{
				throw new ArgumentNullException("processContext");
			}
			
			// The concrete type is needed because PerformInternal reads Instance and sets State.
			DefaultProcessContext defaultProcessContext = processContext as DefaultProcessContext;
			if (defaultProcessContext == null) 
			{
				throw new InvalidOperationException("Given process context created with different engine");
			}
			
			ValidateActor(processContext);
			
			PerformInternal(defaultProcessContext, attributes, transitionName);
		}
		
		private void PerformInternal(DefaultProcessContext context, IDictionary attributeValues, string transitionName)
		{
			// The instance is saved before the attributes are merged; the merged values reach the
			// repository through the flow save below.
			processInstanceRepository.Save(context.Instance);
			if (attributeValues != null) 
			{
				MergeAttributeValues(context.Instance.RootFlow.AttributeValues, attributeValues);
			}
			processInstanceRepository.Save(context.Instance.RootFlow);
			
			int currentStack = 0;
			bool executeNextState = true;
			// The same transitionName is passed to every state executed in this call, not only to
			// the first one.
			for (; currentStack <= MaxStacks ; currentStack ++) 
			{
				DefaultProcessExecutionContext executionContext = new DefaultProcessExecutionContext(context, new DefaultHandlerFactory());
				// The loop reads context.Flow but advances Instance.RootFlow, so progress relies
				// on both referring to the same flow; StartProcessInstance gives the context the
				// root flow.
				ProcessExecutionResult executionResult = context.Flow.CurrentState.Execute(executionContext, transitionName);

				// An end state's Execute still runs, but its returned transition is ignored and
				// the context becomes Finished.
				if (context.Flow.CurrentState is EndStateDefinition) 
				{
					context.State = ProcessContextState.Finished;
					executeNextState = false;
					break;
				} 

				// For example, GetTransitionByNameOrOnly returns null when a name matches no
				// leaving transition.
				if (executionResult.TargetTransition == null) 
				{
					throw new ExecutionException("Destination transition couldn't be evaluated");
				}
				// The target is looked up by the transition's To name, so state names must match
				// transition targets exactly.
				StateDefinition targetState = context.Instance.ProcessDefinition.StateDefinitions.FindByName(executionResult.TargetTransition.To);
				if (targetState == null) 
				{
					throw new ExecutionException("Unknown target state");
				}
				context.Instance.RootFlow.CurrentState = targetState;
				processInstanceRepository.Save(context.Instance.RootFlow);
				
				// Execution stops upon entering an activity state. That state's Execute runs first
				// on the next Perform call, using the transition name supplied then.
				if (context.Instance.RootFlow.CurrentState is AbstractActivityStateDefinition) 
				{
					executeNextState = false;
					context.State = ProcessContextState.Waiting;
					break;
				}
			}
			// executeNextState stays true only when the loop has used up all of its iterations
			// without breaking.
			if (executeNextState) 
			{
				throw new ExecutionException("Too many iterations, please verify workflow for loops without exit condition");
			}
			processInstanceRepository.Save(context.Instance);
		}
		
		/// <summary>
		/// Incoming entries overwrite existing keys, and keys not present in the incoming
		/// dictionary are kept.
		/// </summary>
		private void MergeAttributeValues(IDictionary attributeValues, IDictionary dictionary)
		{
			foreach(DictionaryEntry entry in dictionary) 
			{
				attributeValues[entry.Key] = entry.Value;
			}
		}
		
		private void ValidateActor(IProcessContext processContext)
		{
			// Only the identifier strings are compared; roles play no part in this check.
			if (processContext.Actor.Identifier != processContext.Flow.Actor.Identifier) 
			{
				throw new InvalidActorExecutionException(processContext.Actor, processContext.Flow.Actor);
			}
		}
	}
}
