namespace homegrown.workflow.repository
{
	/// <summary>
	/// Stores process instances and their flows; the engine saves after each step.
	/// </summary>
	public interface IProcessInstanceRepository
	{
		void Save(IProcessInstance instance);
		void Save(IFlow flow);
	}
}
