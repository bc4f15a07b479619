/*
 * An indexed list of transition definitions that can add entries, report its count, read by index
 * and find the first entry with a given name.
 */
namespace homegrown.workflow.definition
{
	public interface ITransitionDefinitionList
	{
		void Add(TransitionDefinition definition);
		int Count { get; }
		TransitionDefinition this[int index] { get; }
		TransitionDefinition FindFirstByName(string name);
	}
}
