/*
 * Presents one entry of an ObjectList as a property named "#" plus its position, so index 2
 * becomes "#2". The display name, description and property type come from whatever entry sits at
 * that position when they are read, using the entry's ToString and runtime type.
 */
using System;
using System.ComponentModel;

namespace homegrown.data
{
	/// <summary>
	/// Describes one entry of an ObjectList as a property.
	/// </summary>
	public class ObjectListPropertyDescriptor: PropertyDescriptor
	{
		private ObjectList collection=null;
		private int index=-1;
		
		/// <summary>
		/// The base constructor gets the same "#"+index text that Name returns.
		/// </summary>
		public ObjectListPropertyDescriptor(ObjectList coll,int idx) : 
			base("#"+idx.ToString(), null) 
		{
			collection = coll;
			index = idx;
		}
	 
		public override Type ComponentType
		{
			get	{ return collection.GetType(); }
		}
	 
		public override string DisplayName
		{
			get { return collection[index].ToString(); }
		}
		
		public override string Description
		{
			get { return collection[index].ToString(); }
		}
	 
		public override AttributeCollection Attributes	
		{
			get { return new AttributeCollection(null); }
		}
		
 
		public override bool IsReadOnly
		{
			get { return false; }
		}
 
		public override string Name
		{
			get { return "#"+index.ToString(); }
		}
 
		public override Type PropertyType
		{
			get { return collection[index].GetType(); }
		}
 
		public override bool CanResetValue(object component)
		{
			return true;
		}
	 
		/// <summary>
		/// The component argument is ignored; the value always comes from the stored list and
		/// index.
		/// </summary>
		public override object GetValue(object component)
		{
			return collection[index];
		}
	 
		public override void ResetValue(object component)
		{
		}
	 
		public override bool ShouldSerializeValue(object component)
		{
			return true;
		}
	 
		public override void SetValue(object component, object value)
		{
		}
	 
		public void SortByID()
		{
		}
	}
}
