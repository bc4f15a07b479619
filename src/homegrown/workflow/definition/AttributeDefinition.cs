/*
 * A name and value pair read from a definition's attribute elements; with the parameterless
 * constructor both stay null until set.
 */
namespace homegrown.workflow.definition
{
	public class AttributeDefinition
	{
		private string name;
		private string value;

		public AttributeDefinition()
		{	
		}

		public AttributeDefinition(string name, string value)
		{	
			this.name = name;
			this.value = value;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Value
		{
			get { return value; }
			set { this.value = value; }
		}
	}
}
