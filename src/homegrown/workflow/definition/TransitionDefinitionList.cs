/*
 * An ordered list of transitions with null checks on Add and Remove, a first-match lookup by name
 * and a read-only index.
 */
using System;
using System.Collections;

namespace homegrown.workflow.definition
{
	public class TransitionDefinitionList : CollectionBase, ITransitionDefinitionList
	{
		public void Add(TransitionDefinition definition)
		{
			if (definition == null) {
				throw new ArgumentNullException("definition");
			}
			InnerList.Add(definition);
		}

		public void Remove(TransitionDefinition definition)
		{
			if (definition == null) {
				throw new ArgumentNullException("definition");
			}
			InnerList.Remove(definition);
		}

		/// <summary>
		/// A null name matches unnamed transitions, because == treats two nulls as equal; a miss
		/// returns null.
		/// </summary>
		public TransitionDefinition FindFirstByName(string name)
		{
			foreach (TransitionDefinition definition in InnerList) {
				if (definition.Name == name) {
					return definition;
				}
			}
			return null;
		}

		/// <summary>
		/// An index outside 0 to Count - 1 throws ArgumentOutOfRangeException.
		/// </summary>
		public TransitionDefinition this[int index] {
			get { return (TransitionDefinition)InnerList[index]; }
		}
	}
}
