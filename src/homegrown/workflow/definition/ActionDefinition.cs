/*
 * An action node holding a trigger string and a handler definition, which Execute turns into a
 * live handler and runs.
 */
using System.Collections;

namespace homegrown.workflow.definition
{
	public class ActionDefinition : NodeDefinition
	{
		private string trigger;
		private HandlerDefinition handler;

		public HandlerDefinition Handler
		{
			get
			{ 
				return handler; 
			}
			set
			{ 
				handler = value;
			}
		}

		public string Trigger
		{
			get
			{
				return trigger;
			}
			set
			{
				trigger = value;
			}
		}

		public ActionDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{	
		}

		/// <summary>
		/// Builds the handler through the context's factory. It then fills a fresh dictionary from
		/// the action's own attributes and lets the handler's attributes overwrite equal names: for
		/// action color=red and handler color=blue, the handler sees color=blue. Handler must be
		/// set, or Handler.Attributes throws NullReferenceException.
		/// </summary>
		public void Execute(IProcessExecutionContext context)
		{
			IActionHandler actionHandler = context.HandlerFactory.CreateActionHandler(handler);
			IDictionary attributeValues = Attributes.CreateAttributeValues();
			Handler.Attributes.MergeIntoAttributeValues(attributeValues);
			actionHandler.Execute(this, attributeValues, context.ProcessContext);
		}
	}
}
