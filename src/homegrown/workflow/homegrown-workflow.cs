/*
 * Declares the workflow engine's contracts. An engine starts a process instance from a definition
 * and returns a context, then performs steps on that context, optionally with attribute values and
 * a transition name. A context holds the actor, the current flow, the instance and a running,
 * waiting or finished state. Flows form a tree under the instance's root flow through Parent and
 * Children, and each flow carries its own current state and attribute values. A handler factory
 * turns handler definitions into decision handlers, which give a transition name, and action
 * handlers, which act on the context.
 */
using System;
using System.Collections;
using homegrown.workflow.definition;

namespace homegrown.workflow {
	public enum ProcessContextState {
		Running,
		Waiting,
		Finished
	}

	public interface IActor {
		string Identifier { get; }
		ICollection Roles { get; }
	}

	/// <summary>
	/// One execution path of a process instance and the state it stands in.
	/// </summary>
	public interface IFlow {
		IActor Actor { get; set; }
		Guid Id { get; }
		IProcessInstance ProcessInstance { get; }
		IFlow Parent { get; set; }
		IList Children { get; set; }
		IDictionary AttributeValues { get; }
		StateDefinition CurrentState { get; set; }
	}

	public interface IProcessInstance {
		Guid Id { get; }
		ProcessDefinition ProcessDefinition { get; }
		IFlow RootFlow { get; set; }
	}

	public interface IProcessContext {
		IActor Actor { get; set; }
		IFlow Flow { get; set; }
		IProcessInstance Instance { get; }
		ProcessContextState State { get; set; }
	}

	public interface IProcessExecutionContext {
		IProcessContext ProcessContext { get; }
		IHandlerFactory HandlerFactory { get; }
	}

	public interface IHandlerFactory {
		IDecisionHandler CreateDecisionHandler( HandlerDefinition handlerDefinition );
		IActionHandler CreateActionHandler( HandlerDefinition handlerDefinition );
	}

	/// <summary>
	/// Returns the name of the transition a decision takes.
	/// </summary>
	public interface IDecisionHandler {
		string Execute( DecisionDefinition decision, IDictionary attributeValues, IProcessContext context );
	}

	public interface IActionHandler {
		void Execute( ActionDefinition action, IDictionary attributeValues, IProcessContext context );
	}

	public interface IProcessEngine {
		IProcessContext StartProcessInstance( ProcessDefinition definition );
		IProcessContext StartProcessInstance( ProcessDefinition definition, IDictionary attributeValues );
		IProcessContext StartProcessInstance( ProcessDefinition definition, IDictionary attributeValues, string transitionName );
		void Perform( IProcessContext processContext );
		void Perform( IProcessContext processContext, IDictionary attributes );
		void Perform( IProcessContext processContext, IDictionary attributes, string transitionName );
	}
}
