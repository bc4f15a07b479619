/*
 * Holds the runtime state of one flow within a process instance: the acting actor, the current
 * state definition and a table of attribute values. The engine creates the root flow, sets its
 * actor and start state, merges caller attributes into AttributeValues and moves CurrentState
 * forward after each executed state. Parent and Children stay null until something assigns them.
 */
using System;
using System.Collections;
using homegrown.workflow.definition;

namespace homegrown.workflow 
{
	public class DefaultFlow : IFlow
	{
		private IActor actor;
		private Guid id;
		private IProcessInstance processInstance;
		private IFlow parent;
		private IList children;
		/// <summary>
		/// The attribute table is created once in the constructor and never replaced; the engine
		/// writes caller values into it by key.
		/// </summary>
		private readonly IDictionary attributeValues;
		private StateDefinition currentState;
		
		public DefaultFlow(IProcessInstance processInstance)
			: this(processInstance, Guid.NewGuid())
		{}
		
		public DefaultFlow(IProcessInstance processInstance, Guid id)
		{
			this.processInstance = processInstance;
			this.id = id;			
			this.attributeValues = new Hashtable();
		}
		
		public IActor Actor 
		{
			get 
			{
				return actor;
			}
			
			set 
			{
				actor = value;
			}
		}
		
		public Guid Id 
		{
			get 
			{
				return id;
			}
		}
		
		public IProcessInstance ProcessInstance 
		{
			get 
			{
				return processInstance;
			}
		}
		
		public IFlow Parent 
		{
			get 
			{
				return parent;
			}
			
			set 
			{
				parent = value;
			}
		}
		
		public IList Children 
		{
			get 
			{
				return children;
			}
			
			set 
			{
				children = value;
			}
		}

		public IDictionary AttributeValues
		{
			get
			{
				return attributeValues;
			}
		}
		
		public StateDefinition CurrentState
		{
			get 
			{
				return currentState;
			}
			
			set
			{
				currentState = value;
			}
		}
		
	}
}
