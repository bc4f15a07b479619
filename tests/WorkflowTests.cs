/*
 * Runs the workflow engine on process definitions read from XML, with handler classes defined here
 * that the engine creates from their assembly-qualified type names. Load builds a start, decision,
 * switch and end chain; the decision follows the transition named by its pick attribute, and the
 * caller chooses that transition's target, so one template yields both working and broken
 * processes. A list repository records what the engine saves, and the tests check the final state,
 * the flow attributes the handlers wrote and the messages of failing runs.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using homegrown.workflow;
using homegrown.workflow.definition;
using homegrown.workflow.repository;
using homegrown.workflow.repository.xml;
using Xunit;

namespace BM5Launcher.Tests
{
	// The handlers a definition names by type; the engine builds them through DefaultHandlerFactory.
	public class PickFromAttributeDecision : IDecisionHandler
	{
		public string Execute(DecisionDefinition decision, IDictionary attributeValues, IProcessContext context)
		{
			// The returned string is taken as the name of the leaving transition to follow.
			return (string)attributeValues["pick"];
		}
	}

	public class CopyAttributesAction : IActionHandler
	{
		public void Execute(ActionDefinition action, IDictionary attributeValues, IProcessContext context)
		{
			// Copies every attribute it receives into the flow; the first test shows these include
			// the action's own attributes as well as the handler's.
			foreach (DictionaryEntry e in attributeValues)
				context.Flow.AttributeValues[e.Key] = e.Value;
		}
	}

	public class CountRunsAction : IActionHandler
	{
		public void Execute(ActionDefinition action, IDictionary attributeValues, IProcessContext context)
		{
			object runs = context.Flow.AttributeValues["runs"];
			// Starts at 1 when absent, so the value equals the number of runs.
			context.Flow.AttributeValues["runs"] = runs == null ? 1 : (int)runs + 1;
		}
	}

	public class WorkflowTests
	{
		class ListRepository : IProcessInstanceRepository
		{
			/// <summary>
			/// Holds instances and flows in the order saved.
			/// </summary>
			public readonly ArrayList Saved = new ArrayList();
			public void Save(IProcessInstance instance) { Saved.Add(instance); }
			public void Save(IFlow flow) { Saved.Add(flow); }
		}

		static ProcessDefinition Load(string pick, string decisionTarget)
		{
			// A new Guid as process id on each call keeps loaded definitions distinct.
			string xml = string.Format(@"<process id='{0}' xmlns='http://www.sylevo.at/workflow/processdefinition.xsd'>
  <start-state name='start'><transition to='decide'/></start-state>
  <decision name='decide'>
    <handler type='{1}'><attribute name='pick' value='{2}'/></handler>
    <transition name='go' to='{3}'/>
    <transition name='stop' to='end'/>
  </decision>
  <switch name='work' default='done'>
    <action>
      <attribute name='step' value='booked'/>
      <handler type='{4}'><attribute name='by' value='handler'/></handler>
    </action>
    <transition name='done' to='end'/>
  </switch>
  <end-state name='end'/>
</process>", Guid.NewGuid(), typeof(PickFromAttributeDecision).AssemblyQualifiedName, pick, decisionTarget,
				typeof(CopyAttributesAction).AssemblyQualifiedName);
			return new XmlProcessDefinitionSerializer().Deserialize(XmlReader.Create(new StringReader(xml)));
		}

		[Fact]
		public void DefinitionFromXmlRunsThroughDecisionAndActionToItsEnd()
		{
			ListRepository repository = new ListRepository();
			IProcessEngine engine = new DefaultProcessEngine(repository);

			// With pick go and target work: start, decide, then work, whose default transition
			// done leads to end.
			IProcessContext context = engine.StartProcessInstance(Load("go", "work"));

			Assert.Equal(ProcessContextState.Finished, context.State);
			Assert.Equal("end", context.Flow.CurrentState.Name);
			Assert.Equal("booked", context.Flow.AttributeValues["step"]);
			Assert.Equal("handler", context.Flow.AttributeValues["by"]);
			Assert.Contains(context.Instance, repository.Saved.ToArray());
		}

		[Fact]
		public void AnActivityPerformedWithoutATransitionNameRunsItsUntriggeredActionOnce()
		{
			ProcessDefinition definition = new XmlProcessDefinitionSerializer().Deserialize(XmlReader.Create(new StringReader(string.Format(
				@"<process id='{0}' xmlns='http://www.sylevo.at/workflow/processdefinition.xsd'>
  <start-state name='start'><transition to='work'/></start-state>
  <end-state name='end'/>
</process>", Guid.NewGuid()))));
			// the XML has no activity element, so the activity is added by hand
			ActivityStateDefinition work = new ActivityStateDefinition(definition);
			work.Name = "work";
			ActionDefinition action = new ActionDefinition(definition);
			action.Handler = new HandlerDefinition(definition);
			action.Handler.TypeName = typeof(CountRunsAction).AssemblyQualifiedName;
			work.Actions.Add(action);
			TransitionDefinition done = new TransitionDefinition(definition);
			done.To = "end";
			work.LeavingTransitions.Add(done);
			// Added after the XML load, the activity becomes the target of the start state's
			// transition to work.
			definition.StateDefinitions.Add(work);
			IProcessEngine engine = new DefaultProcessEngine(new ListRepository());

			IProcessContext context = engine.StartProcessInstance(definition);
			// The engine stops at the activity; Perform without a transition name runs
			// CountRunsAction once and takes the single leaving transition to end.
			Assert.Equal(ProcessContextState.Waiting, context.State);
			engine.Perform(context);

			Assert.Equal(ProcessContextState.Finished, context.State);
			Assert.Equal(1, context.Flow.AttributeValues["runs"]);
		}

		/// <summary>
		/// First case: the go transition points at a state that does not exist. Second: the
		/// decision picks elsewhere, which names no transition. Both surface as ExecutionException
		/// from StartProcessInstance.
		/// </summary>
		[Theory]
		[InlineData("go", "nowhere", "Unknown target state")]
		[InlineData("elsewhere", "work", "Destination transition couldn't be evaluated")]
		public void BrokenDefinitionEndsInEngineError(string pick, string decisionTarget, string message)
		{
			IProcessEngine engine = new DefaultProcessEngine(new ListRepository());

			ExecutionException e = Assert.Throws<ExecutionException>(() => engine.StartProcessInstance(Load(pick, decisionTarget)));
			Assert.Equal(message, e.Message);
		}
	}
}
