/*
 * Turns a process definition XML document into a ProcessDefinition graph in two passes. The first
 * pass reads the root's id attribute as a Guid. It sends every other child element except
 * resources to DeserializeState, which picks the state type by local name. DeserializeStateCommons
 * then fills in the name, actions and leaving transitions, and records each transition in a
 * per-call DeserializationContext. The second pass links each recorded transition, as an arriving
 * transition, to every state whose Name equals its To. It must wait until all states exist,
 * because a transition can point at a state declared later in the file.
 */
using System;
using System.Collections;
using homegrown.workflow.definition;
using System.Xml;

namespace homegrown.workflow.repository.xml
{
	public class XmlProcessDefinitionSerializer
	{
		private const string ProcessDefinitionNs = "http://www.sylevo.at/workflow/processdefinition.xsd";
		/// <summary>
		/// Maps the p prefix to ProcessDefinitionNs. Every lookup below a state uses it, so action,
		/// transition, handler, attribute and choice elements outside that namespace are skipped
		/// without error, while root children are matched by local name only.
		/// </summary>
		private readonly XmlNamespaceManager nsmgr;

		public XmlProcessDefinitionSerializer()
		{
			nsmgr = new XmlNamespaceManager(new NameTable());
			nsmgr.AddNamespace("p", ProcessDefinitionNs);
		}

		/// <summary>
		/// Scratch data for one Deserialize call: every state and transition read so far, plus the
		/// definition being built.
		/// </summary>
		private class DeserializationContext
		{
			private readonly System.Collections.ArrayList transitions;
			private readonly System.Collections.ArrayList states;
			private readonly ProcessDefinition processDefinition;

			public ProcessDefinition ProcessDefinition {
				get { return processDefinition; }
			}

			public DeserializationContext(ProcessDefinition processDefinition)
			{
				transitions = new System.Collections.ArrayList();
				states = new System.Collections.ArrayList();
				this.processDefinition = processDefinition;
			}

			public System.Collections.ArrayList Transitions
			{
				get { return transitions; }
			}

			public System.Collections.ArrayList States
			{
				get { return states; }
			}
		}

		/// <summary>
		/// Setting XmlResolver to null before Load keeps the document from resolving external
		/// resources such as a DTD.
		/// </summary>
		public ProcessDefinition Deserialize(XmlReader reader)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(reader);
			return Deserialize(doc);
		}

		public ProcessDefinition Deserialize(XmlDocument doc)
		{
			ProcessDefinition processDefinition = new ProcessDefinition();
			// A missing or malformed id makes the Guid constructor throw FormatException before
			// anything else is read.
			processDefinition.Id = new Guid(doc.DocumentElement.GetAttribute("id"));
			DeserializationContext context = new DeserializationContext(processDefinition);
			// Children are taken in document order. Resources elements are skipped here; any other
			// unknown name aborts the whole call with NotSupportedException from DeserializeState.
			foreach (XmlElement el in doc.DocumentElement.SelectNodes("*")) {
				switch(el.LocalName) {
					case "resources":
						break;
					default:
						StateDefinition state = DeserializeState(context, el);
						context.States.Add(state);
						processDefinition.StateDefinitions.Add(state);
						// With several start-state elements, the last one read becomes StartState.
						StartStateDefinition startState = state as StartStateDefinition;
						if (startState != null) {
							processDefinition.StartState = startState;
						}
						break;
				}
			}
			
			foreach(TransitionDefinition transition in context.Transitions) {
				// GetAttribute returns an empty string for a missing "to", so this check only
				// catches a To set to null elsewhere; an unknown target links to no
				// state.
				if (transition.To  == null) {
					throw new System.InvalidOperationException("Transition without target");
				}
				// A transition is added to every state with a matching name, so duplicate state
				// names give it several arriving ends.
				foreach(StateDefinition state in context.States) {
					if (state.Name == transition.To) {
						state.ArrivingTransitions.Add(transition);
					}
				}
			}

			return processDefinition;
		}

		/// <summary>
		/// Only start-state, end-state, decision and switch are known. Each gets the common fields,
		/// and decision and switch then read their own parts.
		/// </summary>
		private StateDefinition DeserializeState(DeserializationContext context, XmlElement el)
		{
			switch(el.LocalName) {
				case "start-state":
				{
					StartStateDefinition result = new StartStateDefinition(context.ProcessDefinition);
					DeserializeStateCommons(context, result, el);
					return result;
				}
				case "end-state":
				{
					EndStateDefinition result = new EndStateDefinition(context.ProcessDefinition);
					DeserializeStateCommons(context, result, el);
					return result;
				}
				case "decision":
				{
					DecisionDefinition result = new DecisionDefinition(context.ProcessDefinition);
					this.DeserializeStateCommons(context, result, el);
					// A decision needs a p:handler child; without one, handlerEl is null and
					// DeserializeHandler throws NullReferenceException. Only the first handler is
					// read.
					XmlElement handlerEl = (XmlElement) el.SelectSingleNode("p:handler", this.nsmgr);
					HandlerDefinition handlerDefinition = DeserializeHandler(context, handlerEl);
					result.Handler = handlerDefinition;
					return result;
				}
				case "switch":
				{
					SwitchDefinition result = new SwitchDefinition(context.ProcessDefinition);
					this.DeserializeStateCommons(context, result, el);
					// GetAttribute yields an empty string when default is missing, so
					// DefaultTransitionName is never null here; choices keep document order.
					result.DefaultTransitionName = el.GetAttribute("default");
					foreach (XmlElement choiceEl in el.SelectNodes("p:choice", this.nsmgr)) {
						SwitchChoiceDefinition choice = this.DeserializeSwitchChoice(context, choiceEl);
						result.Choices.Add(choice);
					}
					return result;
				}
			}
			throw new System.NotSupportedException();
		}

		private SwitchChoiceDefinition DeserializeSwitchChoice(DeserializationContext context, XmlElement choiceEl)
		{
			SwitchChoiceDefinition result = new SwitchChoiceDefinition();
			result.TestExpression = choiceEl.GetAttribute("test");
			result.TransitionName = choiceEl.GetAttribute("target");
			return result;
		}

		/// <summary>
		/// Reads the type attribute and the handler's own attribute children; handlerEl must not be
		/// null.
		/// </summary>
		private HandlerDefinition DeserializeHandler(DeserializationContext context, XmlElement handlerEl)
		{
			HandlerDefinition handler = new HandlerDefinition(context.ProcessDefinition);
			handler.TypeName = handlerEl.GetAttribute("type");
			DeserializeAttributes(context, handler, handlerEl);
			return handler;
		}

		/// <summary>
		/// Only direct p:attribute children count. Each becomes a name and value pair, with a
		/// missing part read as an empty string.
		/// </summary>
		private void DeserializeAttributes(DeserializationContext context, NodeDefinition nodeDefinition, XmlElement parentEl)
		{
			foreach (XmlElement attributeEl in parentEl.SelectNodes("p:attribute", nsmgr)) {
				AttributeDefinition attribute = new AttributeDefinition();
				attribute.Name = attributeEl.GetAttribute("name");
				attribute.Value = attributeEl.GetAttribute("value");
				nodeDefinition.Attributes.Add(attribute);
			}
		}

		/// <summary>
		/// Actions are read before transitions. Each transition goes both into the state's
		/// LeavingTransitions and into the context list that the linking pass walks.
		/// </summary>
		private void DeserializeStateCommons(DeserializationContext context, StateDefinition state, XmlElement el)
		{
			state.Name = el.GetAttribute("name");
			foreach (XmlElement actionEl in el.SelectNodes("p:action", nsmgr)) {
				ActionDefinition action = this.DeserializeAction(context, actionEl);
				state.Actions.Add(action);
			}
			foreach (XmlElement transEl in el.SelectNodes("p:transition", nsmgr)) {
				TransitionDefinition transition = this.DeserializeTransition(context, transEl);
				context.Transitions.Add(transition);
				state.LeavingTransitions.Add(transition);
			}
		}

		private TransitionDefinition DeserializeTransition(DeserializationContext context, XmlElement transitionEl)
		{
			TransitionDefinition transition = new TransitionDefinition(context.ProcessDefinition);
			// Name is set only when the attribute exists, so an unnamed transition keeps a null
			// Name rather than an empty one; To always gets a string.
			if (transitionEl.HasAttribute("name")) {
				transition.Name = transitionEl.GetAttribute("name");
			}
			transition.To = transitionEl.GetAttribute("to");
			return transition;
		}

		/// <summary>
		/// Reads the action's own attribute children first, then its required p:handler child,
		/// whose attributes override the action's on equal names in ActionDefinition.Execute.
		/// </summary>
		private ActionDefinition DeserializeAction(DeserializationContext context, XmlElement actionEl)
		{
			ActionDefinition action = new ActionDefinition(context.ProcessDefinition);
			DeserializeAttributes(context, action, actionEl);
			action.Handler = DeserializeHandler(context, (XmlElement) actionEl.SelectSingleNode("p:handler", nsmgr));
			return action;
		}
	}
}
