/*
 * Holds the type name that DefaultHandlerFactory loads with Type.GetType and instantiates through
 * a public parameterless constructor.
 */
namespace homegrown.workflow.definition 
{
	public class HandlerDefinition : NodeDefinition
	{
		private string typeName;
		
		public HandlerDefinition(ProcessDefinition processDefinition) : base(processDefinition)
		{}
		
		public string TypeName 
		{
			get 
			{
				return typeName;
			}
			
			set 
			{
				typeName = value;
			}
		}
	}
}
