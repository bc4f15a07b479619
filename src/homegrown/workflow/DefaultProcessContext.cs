/*
 * Holds the data for one running step: the actor and flow can be swapped through their setters,
 * the process instance is fixed at construction, and State keeps its type's default until
 * assigned, since the constructor never sets it.
 */
using homegrown.workflow.definition;

namespace homegrown.workflow
{
	public class DefaultProcessContext : IProcessContext
	{
		private IActor actor;
		private IFlow flow;
		private ProcessContextState state;
		private readonly IProcessInstance instance;

		public DefaultProcessContext(IActor actor, IFlow flow, IProcessInstance instance)
		{
			this.actor = actor;
			this.flow = flow;
			this.instance = instance;
		}

		public IActor Actor {
			get { return actor; }
			set { actor = value; }
		}

		public IFlow Flow {
			get { return flow; }
			set { flow = value; }
		}

		public IProcessInstance Instance {
			get { return instance; }
		}

		public ProcessContextState State {
			get { return state; }
			set { state = value; }
		}
	}
}
