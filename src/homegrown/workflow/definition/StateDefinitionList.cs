/*
 * An ordered list of states that rejects null on Add and Remove and finds states by name with a
 * linear scan.
 */
using System;
using System.Collections;

namespace homegrown.workflow.definition
{
	public class StateDefinitionList : CollectionBase
	{
		public void Add(StateDefinition stateDefinition)
		{
			if (stateDefinition == null) {
				throw new ArgumentNullException("stateDefinition");
			}
			InnerList.Add(stateDefinition);
		}

		public void Remove(StateDefinition stateDefinition)
		{
			if (stateDefinition == null) {
				throw new ArgumentNullException("stateDefinition");
			}
			InnerList.Remove(stateDefinition);
		}

		/// <summary>
		/// Compares with string equality, so case matters. With duplicate names the first one added
		/// wins, and a miss returns null.
		/// </summary>
		public StateDefinition FindByName(string name)
		{
			foreach (StateDefinition stateDefinition in InnerList) {
				if (stateDefinition.Name == name) {
					return stateDefinition;
				}
			}
			return null;
		}
	}
}
