/*
 * A name-keyed collection of AttributeDefinition objects backed by DictionaryBase's hashtable; it
 * can copy its pairs into a new dictionary or lay them over an existing one.
 */
using System.Collections;

namespace homegrown.workflow.definition
{
	public class AttributeDefinitionList : DictionaryBase
	{
		public AttributeDefinition Get(string name) {
			return this[name];
		}

		/// <summary>
		/// Keyed by Name, so a second attribute with the same name makes Hashtable.Add throw
		/// ArgumentException, and a null name throws ArgumentNullException.
		/// </summary>
		public void Add(AttributeDefinition attribute) {
			InnerHashtable.Add(attribute.Name, attribute);
		}

		public void Remove(AttributeDefinition attribute) {
			InnerHashtable.Remove(attribute.Name);
		}

		public AttributeDefinition this[string name] {
			get { 
				return (AttributeDefinition) InnerHashtable[name];
			}
		}

		public IDictionary CreateAttributeValues()
		{
			Hashtable result = new Hashtable();
			foreach (AttributeDefinition attribute in InnerHashtable.Values)
			{
				result.Add(attribute.Name, attribute.Value);
			}
			return result;
		}

		/// <summary>
		/// Assigns through the indexer, so equal keys are overwritten and new ones added, with no
		/// exception on duplicates.
		/// </summary>
		public void MergeIntoAttributeValues(IDictionary attributeValues)
		{
			foreach (AttributeDefinition attribute in InnerHashtable.Values)
			{
				attributeValues[attribute.Name] = attribute.Value;
			}
		}
	}
}
