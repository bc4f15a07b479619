/*
 * One running copy of a ProcessDefinition, with its id and root flow. The id and definition are
 * fixed at construction; RootFlow stays null until the engine assigns it after building the flow.
 */
using System;
using homegrown.workflow.definition;

namespace homegrown.workflow 
{
	/// <summary>
	/// Default process instance
	/// </summary>
	public class DefaultProcessInstance : IProcessInstance
	{
		private readonly Guid id;
		private readonly ProcessDefinition processDefinition;
		private IFlow rootFlow;
		
		/// <summary>
		/// Takes an id from the caller; the other constructor generates a new Guid.
		/// </summary>
		public DefaultProcessInstance(ProcessDefinition processDefinition, Guid id)
		{
			this.id = id;
			this.processDefinition = processDefinition;
		}
		
		public DefaultProcessInstance(ProcessDefinition processDefinition)
			: this(processDefinition, Guid.NewGuid())
		{
		}
		
		public Guid Id 
		{
			get 
			{
				return id;
			}
		}
		
		public ProcessDefinition ProcessDefinition 
		{
			get 
			{
				return processDefinition;
			}
		}
		
		
		public IFlow RootFlow 
		{
			get 
			{
				return rootFlow;
			}
			
			set 
			{
				rootFlow = value;
			}
		}
	}
}
