/*
 * Keeps the libraries known to a Factory and keeps the factory's class list in step: adding a
 * library copies its classes in, and removing one makes the factory rebuild the list.
 */
using System;
using System.Collections;

namespace homegrown.reflection
{
	public class LibraryList : CollectionBase
	{
		private Factory factory;
		
		internal LibraryList(Factory factory)
		{
			this.factory = factory;
		}

		/// <summary>
		/// Ignored when the same instance, or a library whose name matches without regard to case,
		/// is already listed.
		/// </summary>
		public void Add(Library l)
		{
			// keine doppelten libraries
			if (!List.Contains(l) && this[l.Name] == null)
			{
				List.Add(l);
				factory.Classes.AddRange(l.Classes);
			}
		}

		public void Remove(Library l)
		{
			if (List.Contains(l))
			{
				List.Remove(l);
				factory.RebuildClassList();
			}
		}

		public Library this[int index]
		{
			get	{ return (Library)List[index]; }
		}

		/// <summary>
		/// Linear, case-insensitive search by Name; returns null when none matches.
		/// </summary>
		public Library this[string name]
		{
			get
			{
				for(int i=0; i<Count; i++)
					if (this[i].Name.ToLower().Equals(name.ToLower()))
						return this[i];
				return null;
			}
		}

	}
}
