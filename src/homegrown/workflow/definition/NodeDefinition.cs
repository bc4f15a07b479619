/*
 * Base for all definition elements. It holds the owning ProcessDefinition and an attribute
 * definition list, both fixed at construction.
 */
namespace homegrown.workflow.definition 
{
	public abstract class NodeDefinition
	{
		private readonly ProcessDefinition processDefinition;
		private readonly AttributeDefinitionList attributes;
		
		public AttributeDefinitionList Attributes 
		{
			get 
			{
				return attributes;
			}
		}
		
		public ProcessDefinition ProcessDefinition 
		{
			get 
			{
				return processDefinition;
			}
		}
		
		protected NodeDefinition(ProcessDefinition processDefinition)
		{
			this.attributes = new AttributeDefinitionList();
			this.processDefinition = processDefinition;
		}
	}
}
