/*
 * The root of a process model: an id, a name, the start and end states, the list of all states,
 * and a ProcessResources object the constructor creates with "en". The state list and resources
 * are readonly and created once, so callers fill the exposed list rather than replace it.
 */
using System;

namespace homegrown.workflow.definition
{
	public class ProcessDefinition
	{
		private Guid id;
		private string name;
		private StartStateDefinition startState;
		private EndStateDefinition endState;
		private readonly StateDefinitionList stateDefinitions;
		private readonly ProcessResources resources;

		public ProcessDefinition()
		{
			stateDefinitions = new StateDefinitionList();
			this.resources = new ProcessResources("en");
		}

		public ProcessResources Resources
		{
			get
			{
				return this.resources;
			}
		}

		/// <summary>
		/// Guid.Empty until assigned; the XML serializer sets it from the root's id attribute.
		/// </summary>
		public Guid Id
		{
			get { return id; }
			set { id = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public StartStateDefinition StartState
		{
			get { return startState; }
			set { startState = value; }
		}

		public EndStateDefinition EndState 
		{
			get { return endState; }
			set { endState = value; }
		}

		public StateDefinitionList StateDefinitions
		{
			get { return stateDefinitions; }
		}
	}
}
