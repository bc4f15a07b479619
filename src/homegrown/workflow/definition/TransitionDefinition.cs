/*
 * An edge pointing at the state named in To; the serializer leaves Name null when the XML has no
 * name attribute.
 */
namespace homegrown.workflow.definition
{
	public class TransitionDefinition
	{
		private readonly ProcessDefinition processDefinition;
		private string name;
		private string to;

		public TransitionDefinition(ProcessDefinition processDefinition)
		{
			this.processDefinition = processDefinition;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string To
		{
			get { return to; }
			set { to = value; }
		}
	}
}
