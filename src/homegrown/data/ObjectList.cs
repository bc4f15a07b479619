using System;
using System.Collections;
using System.ComponentModel;
using homegrown.text;

namespace homegrown.data 
{
	/// <summary>
	/// This is used to implement arrays of objects.
	/// </summary>
	[Serializable]
	public class ObjectList: System.Collections.CollectionBase,ICustomTypeDescriptor
	{
		#region FIELDS
		/// <summary>
		/// Position of the last FindFirst or FindNext hit; -1 ends the iteration.
		/// </summary>
		private int lastIndex=-1;
		private int selectedIndex=-1;
		private Type dedicatedType;
		private bool unique = false;
		#endregion
		
		#region PROPERTIES
		/// <summary>
		/// Return a Type if only one type of objects is allowed on this list.
		/// </summary>
		/// <value>The type.</value>
		public Type DedicatedType
		{
			get { return dedicatedType; }
		}
		/// <summary>
		/// Return true if id's of objects on this list must be unique.
		/// </summary>
		public bool Unique
		{
			get { return unique; }
			set { unique = value; }
		}
		/// <summary>
		/// The currently selected index or -1 if nothing is currently selected.
		/// </summary>
		/// <value>The index of the currently selected item.</value>
		public int SelectedIndex
		{
			get { return selectedIndex; }
			set 
			{
				// Values out of range reset the selection to -1 instead of throwing.
				if(value>-1 && value < List.Count) selectedIndex = value;
				else selectedIndex = -1;
			}
		}
		/// <summary>
		/// The currently selected instance or null if nothing is currently selected. 
		/// </summary>
		/// <value>The object of the currently selected item.</value>
		public virtual Object SelectedObject
		{
			// Checks Count as well, because removing items does not adjust selectedIndex.
			get { return selectedIndex >= Count || selectedIndex==-1? null: this[selectedIndex]; }
			set { selectedIndex = List.IndexOf(value); }
		}
		/// <summary>
		/// Retrieves the instance at the defined position.
		/// </summary>
		/// <value></value>
		public virtual Object this[int index]
		{
			get 
			{ 
				// An index out of range gives null rather than throwing; the setter does not guard
				// this way.
				if(index<0 || index>=List.Count) return null;
				else return (Object)List[index]; 
			}
			set { List[index] = value; }
		}
		/// <summary>
		/// Retrieves the first instance with this id or null if there is none.
		/// </summary>
		/// <value></value>
		public virtual Object this[object id]
		{
			get { return FindFirst(id); }
		}
		#endregion

		#region METHODS
		/// <summary>
		/// Adds all items in this list to this list ignoring correct dedicated type.
		/// </summary>
		/// <param name="l">list.</param>
		public void AddList(ObjectList l)
		{
			for(int i=0;i<l.Count;i++)
			{
				// Goes through Add, so the type and uniqueness checks still apply and rejected
				// items are dropped without notice.
				this.Add(l[i]);
			}
		}
		
		/// <summary>
		/// Bubble sorts this list.
		/// </summary>
		/// <param name="propertyName">Can be set to identify another property to sort by than ID, 
		/// this property must be public and implement an IComparable interface.</param>
		/// <param name="descending">Sorts in ascending order if false or descending if true.</param>
		public void BubbleSort(string propertyName,bool descending)
		{
			BubbleSort((new ObjectComparer(propertyName,descending)));
		}
		
		/// <summary>
		/// Bubble sorts this list.
		/// </summary>
		/// <param name="c">An IComparer compatible instance</param>.
		public void BubbleSort(IComparer c)
		{
			// Each pass moves the largest remaining element to the end, so the range shrinks by
			// one. Swaps are done by remove and insert, which keeps equal items in order.
			int l = this.Count;
			bool swapped;
			do
			{
				// This flag is true when a swap happened, and the loop repeats while it is.
				swapped = false;
				for(int i=0;i<l-1;i++)
				{	
					if(c.Compare(this[i],this[i+1])>0)
					{							
						Object tmp= this[i+1];
						this.RemoveAt(i+1);
						this.Insert(i,tmp);
						swapped = true; 
					}
				}
				l--;
			}
			while(swapped && l>=0);
		}
			
		/// <summary>
		/// Gets the IDs.
		/// </summary>
		/// <param name="unique">if set to <c>true</c> will return only unique id's.</param>
		/// <returns></returns>
		public StringList GetIDs(bool unique)
		{
			StringList r = new StringList(unique);
			foreach(Object o in this)
				if(o.ID!=null) r.Add(o.ID.ToString());
			return r;
		}

		/// <summary>
		/// Gets the IDs.
		/// </summary>
		/// <returns></returns>
		public StringList GetIDs()
		{
			return GetIDs(false);
		}
		
		/// <summary>
		/// Sorts this list.
		/// </summary>
		/// <param name="c">An IComparer compatible instance</param>
		public void Sort(IComparer c)
		{
			// ArrayList.Sort is not stable, so equal items may change order, unlike BubbleSort.
			// Rebuilding goes through Add, which reapplies the type and uniqueness checks.
			ArrayList sorter = new ArrayList(this);
			sorter.Sort(c);
			Clear();
			foreach(Object o in sorter)
				Add(o);
		}

		/// <summary>
		/// Sorts this list.
		/// </summary>
		/// <param name="propertyName">Can be set to identify another property to sort by than ID, 
		/// this property must be public and implement an IComparable interface.</param>
		public void Sort(string propertyName)
		{
			Sort(new ObjectComparer(propertyName));
		}
		
		/// <summary>
		/// Sorts this list.
		/// </summary>
		/// <param name="propertyName">Can be set to identify another property to sort by than ID, 
		/// this property must be public and implement an IComparable interface.</param>
		/// <param name="descending">Sorts in ascending order if false or descending if true.</param>
		public void Sort(string propertyName,bool descending)
		{
			Sort(new ObjectComparer(propertyName,descending));
		}

		/// <summary>
		/// Sorts this list by the objects' ID's.
		/// </summary>
		/// <param name="descending">Sorts in ascending order if false or descending if true.</param>
		public void Sort(bool descending)
		{
			Sort(new ObjectComparer(descending));
		}		
		
		/// <summary>
		/// Sorts this list by the objects' ID's.
		/// </summary>
		public void Sort()
		{
			Sort(new ObjectComparer());
		}
		
		/// <summary>
		/// Adds the specified object to the end of the list.
		/// </summary>
		/// <param name="o">The object.</param>
		/// <returns>The zero-based index at which the object was added
		/// or -1 if either the object is null or there is already an
		/// object with the same id.</returns>
		public int Add(Object o)
		{
			if((o==null) || (dedicatedType!=null && 
				(!o.GetType().Equals(dedicatedType) && 
				!o.GetType().IsSubclassOf(dedicatedType))))
				return -1;
			// With unique lists, IDs are compared by their lower-case string form, so "A" and "a"
			// count as duplicates.
			if(unique && this[o.ID]!=null)
				return -1;
			return List.Add(o);
		}
		
		/// <summary>
		/// Adds or replaces the specified object.
		/// </summary>
		/// <param name="o">The object.</param>
		/// <returns>
		/// The zero-based index at which it was added (if it was added) or if the object with the same id 
		/// is already in the list: -1 if the object is null otherwise the zero-based index at that the old 
		/// object with the same id was; and in all cases -1 if the object is null.
		/// </returns>
		public int AddOrReplace(Object o)
		{
			if((o==null) || (dedicatedType!=null && 
				(!o.GetType().Equals(dedicatedType) && 
				!o.GetType().IsSubclassOf(dedicatedType))))
				return -1;
			
			// Replaces the first object whose ID matches without regard to case, keeping its
			// position. This ignores the unique setting.
			if(this[o.ID]!=null)
			{
				int index = this.IndexOf(o.ID);
				this.RemoveAt(index);
				this.Insert(index,o);
				return index;
			}
			else return List.Add(o);
		}
		
		/// <summary>
		/// Removes the specified object from the list.
		/// </summary>
		/// <param name="o">The object.</param>
		public void Remove(Object o)
		{
			if(List.Contains(o)) List.Remove(o);
		}
		
		/// <summary>
		/// Removes all objects with the specified identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		public void Remove(object id)
		{
			int i = 0;
			// Unlike FindFirst, matching here is case sensitive on the string form. A null id
			// throws.
			while(i<List.Count)
				if(this[i].ID!=null && this[i].ID.ToString().Equals(id.ToString()))
					List.RemoveAt(i);					
				else i++;
		}
		
		/// <summary>
		/// Returns true if the object is contained in this list or false otherwise.
		/// </summary>
		/// <param name="o">The object.</param>
		/// <returns></returns>
		public bool HasObject(Object o)
		{
			return List.Contains(o);
		}
		/// <summary>
		/// Returns true if at least one object with this id is contained in this list or false otherwise.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns></returns>
		public bool HasID(object id)
		{
			return this[id]!=null;
		}
		/// <summary>
		/// Returns the zero-based index of the specified object in the list or -1 if it is not there.
		/// </summary>
		/// <param name="o">The object.</param>
		/// <returns></returns>
		public int IndexOf(Object o)
		{
			return List.IndexOf(o);
		}
		/// <summary>
		/// Returns the zero-based index of the first object with the specified id in the list or -1 
		/// if no object with the specified id is there.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns></returns>
		public int IndexOf(object id)
		{
			// A non-null id is required. An Object passed in is located by reference; anything
			// else is located by ID.
			if(id.GetType().IsSubclassOf(Type.GetType("homegrown.data.Object")))
				return List.IndexOf((Object)id);
			Object o = this[id];
			if(o==null) return -1;
			return List.IndexOf(o);
		}
		/// <summary>
		/// Sets the currently selected index to the position of the given object in this list.
		/// </summary>
		/// <param name="o">The object.</param>
		public void SelectObject(Object o)
		{
			selectedIndex = IndexOf(o);
		}
		/// <summary>
		/// Gets the first object in the list with the specified id or null if there is no such object.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns></returns>
		public Object FindFirst(object id)
		{
			if(id==null) return null;
			for(int i=0;i<List.Count;i++)
			{
				// IDs are compared through lowercase strings, so 1 and "1" match as well.
				if(this[i].ID!=null && this[i].ID.ToString().ToLower().Equals(id.ToString().ToLower()))
				{
					lastIndex = i;
					return this[i];
				}
			}			
			lastIndex = -1;
			return null;
		}
		/// <summary>
		/// Gets the next object in the list with the with the same id as the one
		/// returned previously or null if there is no such object.
		/// </summary>
		/// <returns></returns>
		public Object FindNext()
		{
			// FindNext must follow a successful FindFirst; any other FindFirst or FindNext call
			// moves the shared cursor.
			if(lastIndex==-1) return null;
			for(int i=lastIndex+1;i<this.Count;i++)
				if(this[i].ID!=null && this[i].ID.ToString().ToLower().Equals(this[lastIndex].ID.ToString().ToLower()))
				{
					lastIndex = i;
					return this[i];
				}
			lastIndex = -1;
			return null;
		}
		/// <summary>
		/// The existing object to check for existence. 
		/// </summary>
		/// <param name="o">The object.</param>
		/// <returns></returns>
		public bool Contains(Object o)
		{
			return List.Contains(o);
		}
		/// <summary>
		/// Inserts the specified object at the specified index to the list.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="o">The object.</param>
		public void Insert(int index, Object o)
		{
			List.Insert(index, o);
		}
		
		/// <summary>
		/// Returns a string representation of this instance.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			s.Append("{List of ");
			if(dedicatedType==null) s.Append("any");
			else s.Append(dedicatedType.FullName);
			s.Append(", Count=");
			s.Append(Count.ToString());
			s.Append("}");
			return s.ToString();
		}
		
		#region ICustomTypeDescriptor implementation
		/// <summary>
		/// Returns the class name of this object.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"></see> that contains the class name of the object, or null if the class name cannot be retrieved.
		/// </returns>
		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this,true);
		}
		
		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this,true);
		}
		
		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this,true);
		}
		
		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this,true);
		}
		
		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this,true);
		}
		
		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this,true);
		}
		
		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this,editorBaseType,true);
		}
		
		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this,attributes,true);
		}
		
		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this,true);
		}
		
		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}
		
		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			return GetProperties();
		}
		
		public PropertyDescriptorCollection GetProperties()
		{
			// Each list entry is exposed as a property named "#index", so property grids show the
			// items.
			PropertyDescriptorCollection  pds= new PropertyDescriptorCollection(null);
			for(int i=0;i<List.Count;i++)
			{
				ObjectListPropertyDescriptor opd = new ObjectListPropertyDescriptor(this,i);
				pds.Add(opd);
			}
			return pds;
		}
		#endregion
		#endregion
		
		#region CONSTRUCTOR
		public ObjectList() {}
		public ObjectList(Type t)
		{
			dedicatedType = t;
		}
		public ObjectList(Type t,bool uniqueIds):this(t)
		{
			unique = uniqueIds;
		}
		
		#endregion	
	}
}
