/*
 * A typed list of actions that rejects null on Add and Remove. StateDefinition runs the actions in
 * insertion order; removing an action that is not in the list does nothing.
 */
using System;
using System.Collections;

namespace homegrown.workflow.definition 
{
	public class ActionDefinitionList : CollectionBase
	{
		public void Add(ActionDefinition action) 
		{
			if (action == null) 
			{
				throw new ArgumentNullException("action");
			}
			
			InnerList.Add(action);
		}
		
		public void Remove(ActionDefinition action) 
		{
			if (action == null) 
			{
				throw new ArgumentNullException("action");
			}
			
			InnerList.Remove(action);
		}
	}
}
