/*
 * Describes a tree of data queries. Each node names an object type by its full type name and holds
 * conditions, an order, extra query text, a record cap, a language flag and child queries. A
 * child's parent link is written only by the SubQueries getter or by SetParentQuery.
 * GetParentQuery and GetRootQuery therefore see a newly added child's parent only after the
 * parent's SubQueries has been read again. Clone copies a whole tree without results, and
 * CreateFullQuery builds a tree from reflection metadata.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Data;

namespace homegrown.data
{
   [Serializable]
	public class Query : Object
	{
		string objectName;

		Query parentQuery;

      string objectIDs;

		ObjectList conditions = new ObjectList(typeof(Condition));

		string additionalQuery;

		string orderBy;

		ObjectList subQueries = new ObjectList(typeof(Query));

		DataSet result;

		/// <summary>
		/// Record cap for this node. 300 is also the value every overload without a maxRecords
		/// argument passes.
		/// </summary>
		int maxRecordCount = 300;

		private bool languageSupport;

		public bool LanguageSupport
		{
			set
			{
				languageSupport = value;
			}
			get
			{
				return languageSupport;
			}
		}

		/// <summary>
		/// The maximum number of records that can be returned by this query.
		/// </summary>
		public int MaxRecords
		{
			set { maxRecordCount = value; }
			get { return maxRecordCount; }
		}

		public string ObjectIDs
		{
			set { objectIDs = value; }
			get { return objectIDs; }
		}

		/// <summary>
		/// Returns the top-level query
		/// </summary>
		/// <returns></returns>
		public Query GetRootQuery()
		{
			// Walks parent links upward. A node whose link is not set yet counts as its own root;
			// for example, a child right after AddSubQuery returns itself.
			Query q = this;
			while (q.parentQuery != null)
			{
				q = q.parentQuery;
			}
			return q;
		}

		/// <summary>
		/// Returns the parent query of this query or null if this query is the root query
		/// </summary>
		/// <returns></returns>
		public Query GetParentQuery()
		{
			return parentQuery;
		}

		/// <summary>
		/// Sets the query which is this queries parent. 
		/// </summary>
		/// <param name="q">The query to become this parent</param>
		public void SetParentQuery(Query q)
		{
			this.parentQuery = q;
		}

		[Browsable(false)]
		public DataSet Result
		{
			set { result = value; }
			get { return result; }
		}

		public string AdditionalQuery
		{
			set { additionalQuery = value; }
			get { return additionalQuery; }
		}

		public string OrderBy
		{
			set { orderBy = value; }
			get { return orderBy; }
		}

		[Browsable(false)]
		public ObjectList Conditions
		{
			get { return conditions; }
		}

		/// <summary>
		/// Reading SubQueries here re-parents the existing children, but the new child gets its
		/// parent link only on the next SubQueries read.
		/// </summary>
		public Query AddSubQuery(string name, int maxRecords, bool supportLanguage)
		{
			Query  q = new Query(name, maxRecords, supportLanguage);
			this.SubQueries.Add(q);
			return q;
		}

		public Query AddSubQuery(string name, int maxRecords)
		{
			return AddSubQuery(name, maxRecords, false);
		}

		public Query AddSubQuery(string name, bool supportLanguage)
		{
			return AddSubQuery(name, 300, supportLanguage);
		}

			
		public Query AddSubQuery(string name)
		{
			return AddSubQuery(name, 300, false);
		}

		/// <summary>
		/// Type overloads reduce to the type's FullName, so a query built from a type is later
		/// found by FindSubQuery(Type) with the same name.
		/// </summary>
		public Query AddSubQuery(Type t, int maxRecords, bool supportLanguage)
		{
			return AddSubQuery(t.FullName, maxRecords, supportLanguage);
		}

		public Query AddSubQuery(Type t, int maxRecords)
		{
			return AddSubQuery(t, maxRecords, false);
		}

		public Query AddSubQuery(Type t, bool supportLanguage)
		{
			return AddSubQuery(t, 300, supportLanguage);
		}

		public Query AddSubQuery(Type t)
		{
			return AddSubQuery(t, 300);
		}

		/// <summary>
		/// Object overloads use the runtime type, so passing a derived instance names the derived
		/// class.
		/// </summary>
		public Query AddSubQuery(Object o, int maxRecords, bool supportLanguage)
		{
			return AddSubQuery(o.GetType(), maxRecords, supportLanguage);
		}

		public Query AddSubQuery(Object o, int maxRecords)
		{
			return AddSubQuery(o, maxRecords, false);
		}

		public Query AddSubQuery(Object o, bool supportLanguage)
		{
			return AddSubQuery(o, 300, supportLanguage);
		}

		public Query AddSubQuery(Object o)
		{
			return AddSubQuery(o, 300, false);
		}

		/// <summary>
		/// Returns the first child whose ObjectName is exactly equal (case-sensitive), or null when
		/// none match or there are no children.
		/// </summary>
		public Query FindSubQuery(string objectName)
		{
			foreach (Query q in SubQueries)
			{
				if (q.ObjectName == objectName)
				{
					return q;
				}
			}
			return null;
		}

		public Query FindSubQuery(Type t)
		{
			return FindSubQuery(t.FullName);
		}

		[Browsable(false)]
		public ObjectList SubQueries
		{
			get
			{
				// Every read stamps this query as the parent of each current child, including
				// children added straight to the list.
				for (int i = 0; i < subQueries.Count; i++)
				{
					Query q = (Query) subQueries[i];
					q.SetParentQuery(this);
				}
				return subQueries;
			}
		}

		public Query()
		{
		}

		public Query(string n, int maxRecords, bool supportLanguage) : this()
		{
			objectName = n;
			this.maxRecordCount = maxRecords;
			this.languageSupport = supportLanguage;
		}

		public Query(string n, int maxRecords) : this(n, maxRecords, false)
		{
		}

		public Query(string n, bool supportLanguage) : this(n, 300, supportLanguage)
		{
		}
			
		public Query(string n) : this(n, 300, false)
		{
		}

		public Query(Type t, int maxRecords, bool supportLanguage) : this(t.FullName, maxRecords, supportLanguage)
		{
		}

		public Query(Type t, int maxRecords) : this(t, maxRecords, false)
		{
		}

		public Query(Type t, bool supportLanguage) : this(t, 300, supportLanguage)
		{
		}

		public Query(Type t) : this(t, 300, false)
		{
		}

		public Query(Object o, int maxRecords, bool supportLanguage) : this(o.GetType(), maxRecords, supportLanguage)
		{
		}

		public Query(Object o, int maxRecords) : this(o, maxRecords, false)
		{
		}

		public Query(Object o, bool supportLanguage) : this(o, 300, supportLanguage)
		{
		}

		public Query(Object o) : this(o, 300, false)
		{
		}

		public string ObjectName
		{
			set { objectName = value; }
			get { return objectName; }
		}

		/// <summary>
		/// Makes a deep copy: conditions are copied through Condition.Clone and children through
		/// recursive Clone. The copy's children are linked to it on its next SubQueries read.
		/// </summary>
		public Query Clone()
		{
			// Result is not copied.
			Query q = new Query(this.ObjectName, this.MaxRecords, this.LanguageSupport);
			q.OrderBy = this.OrderBy;
			q.AdditionalQuery = this.AdditionalQuery;
			q.ObjectIDs = this.ObjectIDs;

			for (int i = 0; i < this.Conditions.Count; i++)
			{
				Condition condition = (Condition) this.Conditions[i];
				q.Conditions.Add(condition.Clone());
			}

			for (int i = 0; i < this.SubQueries.Count; i++)
			{
				Query subQ = (Query) this.SubQueries[i];
				q.SubQueries.Add(subQ.Clone());
			}

			return q;
		}


		/// <summary>
		/// Recursively adds one child per property that is an object or object list. Lists use the
		/// property's ValueClass; single objects use the library class registered under the
		/// property type's full name. A null class yields null, and that child is skipped.
		/// </summary>
		public static Query CreateFullQuery(homegrown.reflection.Class c)
		{
			if (c == null)
			{
				return null;
			}
			Query q = new Query(c.FullName);
			foreach (homegrown.reflection.Property p in c.Properties)
			{
				if (p.IsObject || p.IsObjectList)
				{
					Query subQ = CreateFullQuery(p.IsObjectList ? p.ValueClass : p.ParentClass.Library.Classes[p.Type.FullName]);
					if (subQ != null)
					{
						q.SubQueries.Add(subQ);
					}
				}
			}
			return q;
        }		
    }
}
