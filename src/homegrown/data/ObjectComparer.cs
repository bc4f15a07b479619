using System;
using System.Collections;
using homegrown.reflection;

namespace homegrown.data
{
	/// <summary>
	/// A comparer that can compare homegrown.data.Object instances by their property values.
	/// </summary>
	public class ObjectComparer: IComparer
	{
		private string propertyName = "ID";
		private bool descending;

		/// <summary>
		/// Gets or sets the name of the property.
		/// </summary>
		/// <value>The name of the property.</value>
		public string PropertyName
		{
			get { return propertyName; }
			set { propertyName = value; }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ObjectComparer"/> is descending.
		/// </summary>
		/// <value><c>true</c> if descending; otherwise, <c>false</c>.</value>
		public bool Descending
		{
			get { return descending; }
			set { descending = value; }
		}

		public ObjectComparer()
		{
		}
		
		public ObjectComparer(bool desc)
		{
			descending = desc;
		}
		
		public ObjectComparer(string propertyName)
		{
			this.propertyName = propertyName;
		}
		
		public ObjectComparer(string propertyName,bool descending)
		:this(propertyName)
		{
			this.descending = descending;
		}
			
		/// <summary>
		/// Nulls sort first when ascending. A non-null that is not an Object makes the cast throw.
		/// </summary>
		public int Compare(object x, object y)
		{
			Object oX = (Object) x;
			Object oY = (Object) y;
			if(oX==null && oY==null) return 0;
			if(oX==null && oY!=null) return descending? 1: -1;
			if(oX!=null && oY==null) return descending? -1: 1;
			
			object xID=null;
			object yID=null;
			// Resolves through the class only for value properties; otherwise, or without a class,
			// it falls back to the ID.
			if(!util.StringUtil.IsEmpty(propertyName))
			{
				if(oX.Class!=null)
				{
					Property p = oX.Class.ResolveProperty(propertyName);
					if(p!=null && p.IsValue) 
						xID = oX.Class.ResolveValue(propertyName,oX);
					else xID = oX.ID;
				}
				else xID = oX.ID;
				
				if(oY.Class!=null)
				{
					Property p = oY.Class.ResolveProperty(propertyName);
					if(p!=null && p.IsValue) 
						yID = oY.Class.ResolveValue(propertyName,oY);
					else yID = oY.ID;
				}
				else yID = oY.ID;
			}
			else
			{
				xID = oX.ID;
				yID = oY.ID;
			}
			
			if(xID==null && yID==null) return 0;			
			if(xID==null && yID!=null) return descending? 1: -1;
			if(xID!=null && yID==null) return descending? -1: 1;

			// When the values are not comparable, or differ in type, the items count as equal; a
			// mismatch of comparable types can throw from CompareTo.
			if(xID is IComparable && yID is IComparable)
				return descending? 
					((IComparable)yID).CompareTo(xID):
					((IComparable)xID).CompareTo(yID);
			
			return 0;
		}
	}
}
