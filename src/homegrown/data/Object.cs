/*
 * Base for data objects, holding an ID, an owning user and a reflection Class. NonSerialized keeps
 * the Class field out of binary serialization.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel;

using homegrown.cs;
using homegrown.meta;
using homegrown.reflection;
using homegrown.server;

namespace homegrown.data
{
	[Serializable]
	public class Object
	{
		[NonSerialized]
		private homegrown.reflection.Class factoryClass;
		private object id;

		protected IUser user;

		[Browsable(false)]
		public homegrown.reflection.Class Class
		{
			get { return factoryClass; }
			set { factoryClass = value; }
		}

		public IUser User
		{
			get { return user; }
			set { user = value; }
		}

		/// <summary>
		/// Virtual so subclasses can derive it, as ColumnInfo does from its name.
		/// </summary>
		public virtual object ID
		{
			get { return id; }
			set { id = value; }
		}

		public Object(){}

		public override string ToString()
		{
			// E.g. a Condition whose id field is 5 prints "Condition{ ID='5' }"; a null id prints
			// empty quotes.
			return GetType().Name + "{ ID='" + (id == null ? "" : id.ToString())+"' }";
		}
	}
}
