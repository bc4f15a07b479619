/*
 * Pairs an XML element with a process definition. Both are fixed at construction and exposed
 * read-only, so one object carries the two together.
 */
using System.Xml;
using homegrown.workflow.definition;

namespace homegrown.workflow.repository.xml
{
	public class XmlSerializerSurrogateContext
	{
		private readonly XmlElement element;
		private readonly ProcessDefinition processDefinition;

		public XmlSerializerSurrogateContext(XmlElement element, ProcessDefinition processDefinition)
		{
			this.element = element;
			this.processDefinition = processDefinition;
		}

		public XmlElement Element
		{
			get { return element; }
		}

		public ProcessDefinition ProcessDefinition
		{
			get { return processDefinition; }
		}
	}
}
