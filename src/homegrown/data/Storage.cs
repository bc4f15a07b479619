/*
 * Maps objects whose structure a Factory describes (Class and Property) onto tables and views
 * described by StorageInfo. It builds SQL text and runs it through abstract primitives that each
 * concrete storage supplies. Reads go through FillQuery, which fills a DataSet for a Query and
 * then, depth first, one for each sub query using its parent's rows; translateQuery can add a
 * translation table, and createObjectList, createObject and createChildren then turn the rows into
 * an object tree. Writes go through SaveObject, which reads the row with the object's ID to choose
 * between insert and update, writes a history row before an update and then rewrites reference or
 * link-table rows. A static object cache keyed by class name and ID is shared by all instances
 * when useGlobalCache is true, while dialect, date formats and string delimiters come from the
 * configuration element, and GetNewInstance copies an accompanying report storage or archive
 * storage.
 */
namespace homegrown.data
{
	using System;
	using System.Data;
	using System.Text;
	using System.Collections;
	using System.Reflection;
	using homegrown.reflection;
	using homegrown.text;
	using homegrown.xml;
	using homegrown.util;
	using homegrown.storage;
	using homegrown.meta;
	using Microsoft.Win32;
	using homegrown.diagnostics;

	/// <summary>
	/// Base class for storage layers. A storage is a class that is able
	/// to read and write data from/to one specific data source.
	/// A storage should be usable in a multithreaded environment, therefore
	/// it can't store state over the time like e.g. an open database connection.
	/// </summary>
	public abstract class Storage : IDisposable
	{
		public const int MaxInClauseElements = 100;

		private static readonly object cacheLock = new object();
		/// <summary>
		/// Process-wide table of loaded objects shared by every Storage instance; within this class
		/// it is reached only through the synchronized wrapper that getDataObjectCache creates.
		/// </summary>
		private static Hashtable cache = new Hashtable();
		private static readonly Type StringType = typeof(string);
		/// <summary>
		/// Synchronized wrapper around cache, created on first access by getDataObjectCache; every
		/// static cache method goes through it rather than through cache itself.
		/// </summary>
		private static Hashtable dataObjectCache;
		private Storage archiveStorage;
		private string language;
		private StorageTraceListener storageTraceListener;
		private IStorageDialect dialect;
		private Hashtable objectCache = new Hashtable();

		/// <summary>
		/// Empties the process-wide object cache, so the next select with useGlobalCache true on
		/// any instance builds fresh objects instead of reusing cached ones.
		/// </summary>
		public static void ClearCache()
		{
			getDataObjectCache().Clear();
		}
		
		/// <summary>
		/// Looks an object up by the key that getDataObjectCacheKey builds; for example, class name
		/// "A.B" and id 7 give "A.B.7". Returns null when no entry exists. createObject passes the
		/// factory class's FullName, so the lookup hits only when that name equals the runtime type
		/// name that CacheObject used for the key.
		/// </summary>
		public static Object GetCachedObject(string className, object id)
		{
			string k = getDataObjectCacheKey(className, id);
			if(getDataObjectCache().Contains(k)) {
				return (Object)getDataObjectCache()[k];
			}
			else {
				return null;
			}
		}
		
		/// <summary>
		/// Stores an object under its runtime type name and ID. An existing entry is kept when its
		/// changeddate equals the new object's, because the row revision is then the same;
		/// otherwise the old entry is removed and the new one is added. When an entry already
		/// exists, the class must have a changeddate property holding a DateTime, or the property
		/// lookup and the casts fail.
		/// </summary>
		public static void CacheObject(Object value)
		{
			string key = getDataObjectCacheKey(value);
			if(getDataObjectCache().Contains(key)) {
				Property p = value.Class.Properties["changeddate"];
				Object other = (Object)getDataObjectCache()[key];
				if((DateTime)p.GetValue(other) == (DateTime)p.GetValue(value)) {
					//no changes, same revision
					return;
				}
				//changes were made -> new revision
				else {
					getDataObjectCache().Remove(key);
				}
			}
			getDataObjectCache().Add(key, value);
		}
		
		/// <summary>
		/// Creates the synchronized wrapper on the first call and returns the same wrapper on every
		/// later call; the wrapper synchronizes each individual Hashtable operation.
		/// </summary>
		private static Hashtable getDataObjectCache()
		{
			if(dataObjectCache == null) {
				dataObjectCache = Hashtable.Synchronized(Storage.cache);
			}
			return Storage.dataObjectCache;
		}
		
		private static string getDataObjectCacheKey(Object value)
		{
			return getDataObjectCacheKey(value.GetType().FullName, value.ID);
		}
		
		/// <summary>
		/// Key format is "&lt;className&gt;.&lt;id&gt;", so id must be non-null; for example,
		/// "Shop.Order" and 42 give "Shop.Order.42".
		/// </summary>
		private static string getDataObjectCacheKey(string className, object id)
		{
			return string.Format("{0}.{1}", className, id.ToString());
		}
		
		/// <summary>
		/// Normal public constructor.
		/// </summary>
		public Storage()
		{
		}

		/// <summary>
		/// Constructor which takes a configuration element.
		/// </summary>
		/// <param name="e"></param>
		public Storage(ConfigElement e)
		{
			// Config must be set before InitDialect runs, because InitDialect reads the dialect
			// setting through the config field.
			Config = e;
			InitDialect();
			ReadInfo();
			
			// An optional report-storage child element yields a second storage of the same
			// concrete type through CreateInstance. Its dialect and table info are then loaded by
			// explicit calls, in the same order as for this instance.
			Element report = Config.SelectElement("report-storage");
			if (report != null) {
				this.reportStorage = CreateInstance(new ConfigElement(report.XmlElement));
				reportStorage.InitDialect(); 
				reportStorage.ReadInfo();
			}
		}

		// contains the language ids as returned by the database 
		// (cached)
		protected Hashtable langIds = new Hashtable();
		
		/// <summary>
		/// Returns a new instance of the current storage implementation.
		/// This method can be used by copyIntance implementations to
		/// create an empty storage of the correct type.
		/// </summary>
		/// <param name="configElement">Configuration element to set on the new storage</param>
		/// <returns>A new instance of the current storage implementation</returns>
		protected abstract Storage CreateInstance(ConfigElement configElement);
		/// <summary>
		/// Same as <see cref="CreateInstance(ConfigElement)"/> just without a configuration element.
		/// </summary>
		/// <returns>A new instance of the current storage implementation</returns>
		protected abstract Storage CreateInstance();
		/// <summary>
		/// Enter a transaction for current thread.
		/// A transaction can only be entered once per thread.
		/// For nested calls, <see cref="HasTransaction"/> should be checked before.
		/// To use a transaction, <see cref="CommitTransaction()"/> or <see cref="RollbackTransaction"/>
		/// must be used. 
		/// </summary>
		public abstract void BeginTransaction();
		/// <summary>
		/// Commit the transaction.
		/// </summary>
		public abstract void CommitTransaction();
		/// <summary>
		/// Rollback the transaction.
		/// </summary>
		public abstract void RollbackTransaction();
		/// <summary>
		/// Indicates whether the current thread has a transaction.
		/// </summary>
		public abstract bool HasTransaction
		{
			get;
		}
		/// <summary>
		/// Wait for a global lock for <code>timeout</code> seconds 
		/// (0 for infinity)
		/// </summary>
		/// <param name="identifier"></param>
		/// <param name="timeout"></param>
		public abstract void Lock(string identifier, int timeout);
		/// <summary>
		/// Release the specified lock
		/// </summary>
		/// <param name="identifier"></param>
		public abstract void Release(string identifier);
		// basic operations
		// dependent on the various storage implementations
		#region indep. basic ops
		public abstract object ReadScalar(string sql);
		/// <summary>
		/// Together with ReadScalar above, these primitives are what every SQL text built in this
		/// class is executed through; concrete storages decide which connections and transactions
		/// back them.
		/// </summary>
		public abstract IDataReader GetReader(string sql);
		public abstract DataSet CreateDataSet(string name, string sql);
		public abstract void FillDataSet(DataSet ds, string name, string sql);
		public abstract DataTable CreateDataTable(string name, string sql);
		public abstract void FillDataTable(DataTable dt, string sql);
		public abstract void SetDeadlockPriority(DeadlockPriority priority);
		public abstract int ExecuteCommand(string cmd);
		public abstract IDbCommand CreateDbCommand(string sql, int timeout);
		#endregion

		/// <summary>
		/// Open the storage.
		/// </summary>
		public abstract void Open();
		/// <summary>
		/// Close the storage.
		/// </summary>
		public abstract void Close();
		/// <summary>
		/// Delete objects of the named class which match the query.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="query"></param>
		/// <param name="deleteChildren"></param>
		public abstract void DeleteObject(string name, string query, bool deleteChildren);

		/// <summary>
		/// The acutal list of keynames, which cause <see cref="StorageUniqueException"/> throws.
		/// </summary>
		protected StringList keyNames = new StringList(true);
		
		/// <summary>
		/// The list of key names.
		/// </summary>
		public StringList KeyNames
		{
			get
			{
				return this.keyNames;
			}
		}
		
		//load all abstract storage info from the current database
		//Storages must override this.
		protected abstract void ReadInfo();
		/// <summary>
		/// Instantiates the dialect named by the dialect setting and falls back to the built-in
		/// type name when the setting is absent. SplitFQTypeName separates an optional assembly
		/// name; without one, the type is looked up in this class's own assembly. GetType is called
		/// case-sensitively and without throwing, so an unknown name surfaces as StorageException.
		/// Activator needs a public parameterless constructor. Config must be set first;
		/// GetNewInstance sets it before calling this method.
		/// </summary>
		protected void InitDialect()
		{
			string fqname = config.SelectText("dialect");
			if (fqname == null) {
				fqname = "homegrown.data.dialect.SqlServerDialect";
			}
			string assemblyName;
			string typeName;
			StringUtil.SplitFQTypeName(fqname, out assemblyName, out typeName);
			Assembly asm;
			if (assemblyName != null) {
				asm = Assembly.Load(assemblyName);
			} else {
				asm = typeof(Storage).Assembly;
			}
			Type dialectType = asm.GetType(typeName, false, false);
			if (dialectType == null) {
				throw new StorageException("initialization failed, dialect not found");
			}				
			dialect = (IStorageDialect) Activator.CreateInstance(dialectType);
		}

		/// <summary>
		/// The SQL dialect of the storage.
		/// </summary>
		protected IStorageDialect Dialect
		{
			get { return this.dialect; }
		}

		/// <summary>
		/// Fill a <see cref="DataSet"/> with new results.
		/// If the table already exists in set, its content will be overwritten.
		/// </summary>
		/// <param name="ds">DataSet to fill</param>
		/// <param name="name">table name to create/overwrite</param>
		/// <param name="sql">SQL-Statement to use</param>
		public void FillDataTable(DataSet ds, string name, string sql)
		{
			// Adds the table on first use and refills the existing table afterwards, so
			// translateQuery can call this once per language key while all translations land under
			// one table name.
			if (!ds.Tables.Contains(name)) {
				ds.Tables.Add(CreateDataTable(name, sql));
			}
			else {
				FillDataTable(ds.Tables[name], sql);
			}
		}
		
		
		/// <summary>
		/// Each instance creates its own Logger; GetNewInstance hands the same Logger object to the
		/// copy.
		/// </summary>
		private Logger logger = new Logger();
		private string userid = "anonymous";

		/// <summary>
		/// Logs all storage events.
		/// </summary>
		[DoNotSerialize(true)]
		public Logger Logger
		{
			get { return logger; }
			set { logger = value; }
		}
		/// <summary>
		/// The id of the current user is stored in the storage
		/// mainly used as dump into logging files.
		/// </summary>
		public string UserID
		{
			get	{return userid;}
			// Keeps the logger's user in step with this property, so later log entries carry this
			// user id.
			set	{userid = value; logger.UserID = userid;}
		}

		/// <summary>
		/// Trace listener of the storage.
		/// </summary>
		public StorageTraceListener StorageTraceListener
		{
			get { return storageTraceListener; }
			set { storageTraceListener = value; }
		}

		/// <summary>
		/// Archive storage.
		/// </summary>
		[DoNotSerialize(true)]
		public Storage Archive
		{
			get { return archiveStorage; }
			set { archiveStorage = value; }
		}

		/// <summary>
		/// Current language used for translations.
		/// </summary>
		public string Language
		{
			get { return language; }
			set { language = value; }
		}

		
		/// <summary>
		/// <see cref="Storage.SelectChildren(Query)"/>
		/// </summary>
		/// <param name="o"></param>
		public void SelectAllChildrenOf(Object o)
		{
			// Builds a query for the object's class, fills it with one sub query per object or
			// list property through FullFillQuery, and hands it to SelectChildren, which reads the
			// parent ids from the query's ObjectIDs.
			Query query = new Query(o.Class.FullName);
			FullFillQuery(query);
			SelectChildren(query);
		}

		/// <summary>
		/// Fill a query with the structure of the underyling object
		/// </summary>
		/// <param name="q"></param>
		public void FullFillQuery(Query q)
		{
			// Existing sub queries are cleared, and then exactly one level is added: a query on
			// its type for each object property, and a query on its element type for each list
			// property. Deeper levels are not added. An unknown class leaves the query with no sub
			// queries, which SelectChildren rejects.
			q.SubQueries.Clear();
			Class ci = Factory.GetClass(q.ObjectName);
			if (ci != null)
			{
				for (int i = 0; i < ci.Properties.Count; i++)
				{
					if (ci.Properties[i].IsObjectList || ci.Properties[i].IsObject)
					{
						q.SubQueries.Add(new Query((ci.Properties[i].IsObjectList ? ci.Properties[i].ObjectListType : ci.Properties[i].Type).FullName));
					}
				}
			}
		}

		/// <summary>
		/// Save all objects in object list. (<see cref="Storage.SaveObject(Object, bool)"/>)
		/// </summary>
		/// <param name="ol"></param>
		/// <param name="saveChildren"></param>
		public void SaveObjects(ObjectList ol, bool saveChildren)
		{
			// Each object is saved without a parent, so when saveChildren is true its references
			// go through the parentless SaveExternalReferences.
			for (int i = 0; i < ol.Count; i++)
			{
				SaveObject(ol[i], null, saveChildren);
			}
		}

		/// <summary>
		/// <see cref="Storage.SelectChildren(Query, bool)"/>
		/// </summary>
		/// <param name="q"></param>
		/// <returns></returns>
		public ObjectList SelectChildren(Query q)
		{
			return SelectChildren(q, false);
		}

		/// <summary>
		/// Fill the query.Result (<see cref="Query.Result"/>).
		/// Try to select the lowest possible amout of records possible
		/// by using IN-Clauses, etc.
		/// </summary>
		/// <param name="q">Contains select properties</param>
		/// <param name="useGlobalCache"></param>
		/// <returns>Object list of all selected objects or empty list</returns>
		public ObjectList SelectChildren(Query q, bool useGlobalCache)
		{
			// Builds the parent result from the supplied ids instead of querying the parent table.
			// The result is a DataSet holding one table named after the class, with an ID column
			// filled from the comma-separated ObjectIDs; for example, "3,5" gives rows 3 and 5.
			// Each sub query is then filled against those rows, and createObjectList turns them
			// into objects whose only column is ID, plus the children that createChildren
			// attaches.
			Class ci = Factory.GetClass(q.ObjectName);
			if (ci == null)
			{
				throw new StorageSelectException("SelectChildren: object '" + q.ObjectName + "' not found in factory.");
			}
			// Lookup order is the table "t" plus the lower-case class name, then a Tables entry
			// keyed by "t" plus the hash code of the class name, then the view "v" plus the
			// lower-case name; only when all three are missing does the method throw.
			TableInfo ti = Info.GetTable("t" + ci.Name.ToLower());
			if (ti == null)
			{
				ti = (TableInfo)Info.Tables["t" + ci.Name.GetHashCode()];
				if(ti == null)
				{
					ti = (TableInfo)Info.Views["v" + ci.Name.ToLower()];
					if(ti == null)
						throw new StorageSelectException("object 'v" + ci.Name.ToLower() + "' not found in storage.");
				}
			}
			// Both sub queries and parent ids are required, because without them there is nothing
			// to join and the result would hold only the parent rows.
			if(q.SubQueries.Count == 0) {
				throw new StorageSelectException("SelectChildren: no child queries supplied");
			}
			
			StringList parentIDs = new StringList();
			parentIDs.Parse(q.ObjectIDs, ",");
			
			if(parentIDs.Count == 0) {
				throw new StorageSelectException("SelectChildren: no parent ids supplied");
			}

			q.Result = new DataSet("result");
			DataTable dt = new DataTable(ci.Name);
			// The column is named ID because, when Info.Clean is true, the child branches of
			// FillQuery read parent ids from the ID column, and createObject reads r["ID"].
			dt.Columns.Add("ID", typeof(int));
			for(int i=0;i<parentIDs.Count;i++) {
				dt.Rows.Add(new object[]{StringConverter.ToInt32(parentIDs[i])});
			}
			q.Result.Tables.Add(dt);
			for(int i = 0; i < q.SubQueries.Count; i++) {
				FillQuery((Query)q.SubQueries[i], null);
			}
			return createObjectList(q, useGlobalCache);
		}

		/// <summary>
		/// Returns StringList with matching id's of given parent.
		/// </summary>
		/// <param name="query"></param>
		/// <param name="parent"></param>
		/// <returns></returns>
		public StringList GetChildIds(Query query, Object parent)
		{
			return GetChildIds(query, parent.GetType().FullName, parent.ID);
		}
		
		/// <summary>
		/// Tries three relation shapes in order and returns from the first one that matches: a
		/// column on the parent table pointing at the child table, an m:n link table, or a list
		/// column resolved from the parent table. Each shape overwrites query.AdditionalQuery with
		/// its join condition, which FormatQuery then combines with the query's conditions. When no
		/// shape matches, the method returns an empty list rather than throwing. Rows whose first
		/// column is null are skipped.
		/// </summary>
		public StringList GetChildIds(Query query, string parentName, object parentID)
		{
			Class ci = Factory.GetClass(query.ObjectName);
			if (ci == null)
			{
				throw new StorageSelectException("object '" + query.ObjectName + "' not found in factory.");
			}
			TableInfo ti = Info.GetTable("t" + ci.Name.ToLower());
			if (ti == null)
			{
				ti = (TableInfo)Info.Views["v" + ci.Name.ToLower()];
				if(ti == null)
					throw new StorageSelectException("object '" + query.ObjectName + "' not found in storage.");
			}
			
			Class cp = Factory.GetClass(parentName);
			if (cp == null)
			{
				throw new StorageSelectException("object '" + parentName + "' not found in factory.");
			}
			TableInfo tp = Info.GetTable("t" + cp.Name);
			if (tp == null)
			{
				tp = (TableInfo)Info.Views["v" + cp.Name.ToLower()];
				if(tp == null)
					throw new StorageSelectException("object '" + parentName + "' not found in storage.");
			}
			
			StringList res = new StringList(true);
			Property p;
			ColumnInfo ccol;
			p = cp.FindPropertyOf(ci.FullName);
			ccol = tp.FindSingletonColumnOf(ti.Name);
			// In this case the parent holds a reference to the child. With Info.Clean, child table
			// tchild, parent class Order, parent table torder, column ChildID and parentID 7, the
			// text becomes "SELECT tchild.ID,parent.ID AS OrderID FROM tchild,torder AS parent
			// WHERE parent.ChildID = tchild.ID AND parent.ID = 7", followed by any OrderBy text.
			if(p != null && ccol != null)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("SELECT ");
				if (query.MaxRecords > 0)
				{
					sb.Append("TOP ");
					sb.Append(query.MaxRecords.ToString());
					sb.Append(" ");
				}
				sb.Append(ti.Name);
				sb.Append(".ID,");
				sb.Append("parent");
				sb.Append(".");
				sb.Append(this.Info.Clean ? "ID" : "c5862184");
				sb.Append(" AS ");
				sb.Append(cp.Name);
				sb.Append("ID FROM ");
				sb.Append(ti.Name);
				sb.Append(",");
				sb.Append(ccol.Table.Name);
				sb.Append(" AS parent");

				StringBuilder t = new StringBuilder();
				t.Append("parent");
				t.Append(".");
				t.Append(ccol.Name);
				t.Append(" = ");
				t.Append(ti.Name);
				t.Append(".");
				t.Append(this.Info.Clean ? "ID" : "c5862184");
				t.Append(" AND ");
				t.Append("parent");
				t.Append(".");
				t.Append(this.Info.Clean ? "ID" : "c5862184");
				t.Append(" = ");
				t.Append(parentID.ToString());
				query.AdditionalQuery = t.ToString();

				string tmp = FormatQuery(query, ti, ci);
				if (!StringConverter.IsEmpty(tmp))
				{
					sb.Append(tmp);
				}

				// Only the first column of the first table is read into the result; the DataSet is
				// named after the parent property.
				DataSet ds = CreateDataSet(p.Name, sb.ToString());
				foreach (DataRow r in ds.Tables[0].Rows)
				{
					if(!r.IsNull(0)) {
						res.Add(r[0].ToString());
					}
				}
				return res;
			}			

			p = cp.FindPropertyListOf(query.ObjectName);
			if(p != null)
			{
				ccol = tp.FindListColumnOf(ti.Name);
				if(ccol == null)
				{
					// In the m:n case, the query selects the child ID plus the link table's data
					// fields. It joins the link column to the child ID and filters the link
					// table's column that points back at the parent table by parentID.
					// FindSingletonColumnOf must find that back column, because its FullName is
					// read without a check.
					ccol = tp.FindMNListColumnOf(ti.Name);
					if(ccol != null)
					{
						StringBuilder sb = new StringBuilder();
						sb.Append("SELECT ");
						if(query.MaxRecords>0)
						{
							sb.Append("TOP ");
							sb.Append(query.MaxRecords.ToString());
							sb.Append(" ");
						}
						sb.Append(ti.Name);
						sb.Append(".ID, ");
						sb.Append(ccol.Table.FullDataFields);
						sb.Append(" FROM ");
						sb.Append(ti.Name);
						sb.Append(", ");
						sb.Append(ccol.Table.Name);

						StringBuilder sb2 = new StringBuilder();
						sb2.Append(ccol.Table.Name);
						sb2.Append(".");
						sb2.Append(ccol.Name);
						sb2.Append("=");
						sb2.Append(ti.Name);
						sb2.Append(".");
						sb2.Append(this.Info.Clean ? "ID" : "c5862184");
						sb2.Append(" AND ");
						sb2.Append(ccol.Table.FindSingletonColumnOf(tp.Name).FullName);
						sb2.Append(" = ");
						sb2.Append(parentID.ToString());
						query.AdditionalQuery = sb2.ToString();

						string addS = FormatQuery(query, ti, ci);
						if (!StringConverter.IsEmpty(addS))
						{
							sb.Append(addS);
						}

						DataSet ds = CreateDataSet(p.Name, sb.ToString());
						foreach (DataRow r in ds.Tables[0].Rows)
						{
							if(!r.IsNull(0)) {
								res.Add(r[0].ToString());
							}
						}
						return res;
					}
				}
				else if(ccol != null)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append("SELECT ");
					if(query.MaxRecords>0)
					{
						sb.Append("TOP ");
						sb.Append(query.MaxRecords.ToString());
						sb.Append(" ");
					}
					sb.Append("ID FROM ");
					sb.Append(ti.Name);
					// The list column is on the child table, so a plain filter is enough; for
					// example, column OrderID and parentID 7 give "SELECT ID FROM tchild WHERE
					// OrderID = 7".
					query.AdditionalQuery = ccol.Name + " = " + parentID.ToString();

					string addS = FormatQuery(query, ti, ci);
					if (!StringConverter.IsEmpty(addS))
					{
						sb.Append(addS);
					}

					DataSet ds = CreateDataSet(p.Name, sb.ToString());
					foreach (DataRow r in ds.Tables[0].Rows)
					{
						if(!r.IsNull(0)) {
							res.Add(r[0].ToString());
						}						
					}
					return res;
				}
			}
			return res;
		}
		
		/// <summary>
		/// Retrieves the ids together with one additional field (like ModuleType)
		/// </summary>
		/// <param name="query"></param>
		/// <param name="addField"></param>
		/// <returns></returns>
		public NamedStringList GetIdsPlus(Query query, string addField)
		{
			// Uses the same table lookup as GetIds, but the select list also carries addField,
			// inserted as given. Each non-null ID maps to the extra field's text, with null
			// rendered as an empty string. For example, addField "ModuleType" and MaxRecords 10
			// give "SELECT TOP 10  ID, ModuleType FROM tx" plus any WHERE text.
			Class ci = this.Factory.GetClass(query.ObjectName);
			if (ci == null)
			{
				throw new StorageSelectException("object '" + query.ObjectName + "' not found in factory.");
			}
			TableInfo ti = this.Info.GetTable("t" + ci.Name.ToLower());
			if (ti == null)
			{
				ti = (TableInfo)this.Info.Views["v" + ci.Name.ToLower()];
				if(ti == null)
					throw new StorageSelectException("object '" + query.ObjectName + "' not found in storage.");
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT ");
			if (query.MaxRecords > 0)
			{
				sb.Append("TOP ");
				sb.Append(query.MaxRecords.ToString());
				sb.Append(" ");
			}
			sb.Append(" ID");
			if (!StringUtil.IsEmpty(addField))
			{
				sb.Append(", ");
				sb.Append(addField);
			}
			
			sb.Append(" FROM ");
			sb.Append(ti.Name);
			string tmp = FormatQuery(query, ti, ci);
			if (!StringConverter.IsEmpty(tmp))
			{
				sb.Append(tmp);
			}
			
			DataSet ds = this.CreateDataSet(query.ObjectName, sb.ToString());
			NamedStringList res = new NamedStringList();
			string s;
			foreach (DataRow r in ds.Tables[0].Rows)
			{
				if(!r.IsNull(0)) {
					s = r.IsNull(1) ? "" : r[1].ToString();
					res.Add(r[0].ToString(), s);
				}
			}
			return res;
			
		}
		
		/// <summary>
		/// Retrieves only the ids; no other fields (like ModuleType)
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public StringList GetIds(Query query)
		{
			// Returns the non-null IDs of the rows matching the query, honouring MaxRecords; the
			// query's conditions and AdditionalQuery are rendered by FormatQuery.
			Class ci = this.Factory.GetClass(query.ObjectName);
			if (ci == null)
			{
				throw new StorageSelectException("object '" + query.ObjectName + "' not found in factory.");
			}
			TableInfo ti = this.Info.GetTable("t" + ci.Name.ToLower());
			if (ti == null)
			{
				ti = (TableInfo)this.Info.Views["v" + ci.Name.ToLower()];
				if(ti == null)
					throw new StorageSelectException("object '" + query.ObjectName + "' not found in storage.");
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT ");
			if (query.MaxRecords > 0)
			{
				sb.Append("TOP ");
				sb.Append(query.MaxRecords.ToString());
				sb.Append(" ");
			}
			sb.Append(" ID FROM ");
			sb.Append(ti.Name);
			string tmp = FormatQuery(query, ti, ci);
			if (!StringConverter.IsEmpty(tmp))
			{
				sb.Append(tmp);
			}
			
			DataSet ds = this.CreateDataSet(query.ObjectName, sb.ToString());
			StringList res = new StringList(true);
			foreach (DataRow r in ds.Tables[0].Rows)
			{
				if(!r.IsNull(0)) {
					res.Add(r[0].ToString());
				}
			}
			return res;
		}
		
		/// <summary>
		/// Select all children with property and id
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="property"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public ObjectList SelectChildren(string parent, string property, int id)
		{		
			// Resolves the owner's table like SelectChildren(Query, bool) and then loads the
			// objects that one property of row id points to. Object properties and list properties
			// each build a query on the target type whose AdditionalQuery restricts the IDs. A
			// value property, or a property with no matching column, yields an empty list. The
			// parent class must be known to the factory, because its result is used without a
			// check.
			Class ci = Factory.GetClass(parent);
			TableInfo ti = Info.GetTable("t" + ci.Name.ToLower());
			if (ti == null)
			{
				ti = (TableInfo)Info.Tables["t" + ci.Name.GetHashCode()];
				if(ti == null)
				{
					ti = (TableInfo)Info.Views["v" + ci.Name.ToLower()];
					if(ti == null)
						throw new StorageSelectException("object 'v" + ci.Name.ToLower() + "' not found in storage.");
				}
			}

			Property p = ci.Properties[property];

			if(p == null) {
				throw new StorageSelectException("property '" + property + "' of object '" + parent + "' not found!");
			}
				
			if(p.IsObject)
			{						
				// The column is searched under "t" plus the type name when Info.Clean is true, and
				// otherwise under its mapping in Info.ObjectNames. With Clean, type Address, table
				// tperson, column AddressID and id 5, the condition reads "ID IN (SELECT AddressID
				// FROM tperson WHERE ID=5)".
				ColumnInfo col = ti.FindSingletonColumnOf(Info.Clean ? "t" + p.Type.Name : Info.ObjectNames["t" + p.Type.Name.ToLower()].ToString());
				if(col != null)
				{
					Query query = new Query(p.Type.FullName);						
					StringBuilder where = new StringBuilder();
					where.Append(Info.Clean ? "ID" : "c5862184");
					where.Append(" IN "); 
					where.Append("(SELECT ");
					where.Append(col.Name);
					where.Append(" FROM ");
					where.Append(col.Table.Name);
					where.Append(" WHERE ");
					where.Append(Info.Clean ? "ID" : "c5862184");
					where.Append("=");
					where.Append(id.ToString());
					where.Append(")");
					query.AdditionalQuery = where.ToString();
					return SelectObjects(query);
				}
			}
			else if(p.IsObjectList)
			{
				ColumnInfo col;
				col = p.ObjectListType == null ? null : ti.FindListColumnOf(Info.Clean ? "t" + (p.ObjectListType).Name : Info.ObjectNames["t" + p.ObjectListType.Name.ToLower()].ToString());
				// A list column found for the owner's table lives on the element rows, so the
				// elements are selected by that column being equal to id.
				if(col != null)
				{
					Query query = new Query(p.ObjectListType.FullName);
					query.AdditionalQuery = col.Name + "=" + id.ToString();
					return SelectObjects(query);
				}
						
				col = p.ObjectListType == null ? null : ti.FindMNListColumnOf(Info.Clean ? "t" + (p.ObjectListType).Name : Info.ObjectNames["t" + p.ObjectListType.Name.ToLower()].ToString());
				// In the m:n case, col is the link table's column for the element and col2 is its
				// column back to the owner table. Elements are selected by the IDs found in link
				// rows whose col2 equals id. A link table without col2 raises
				// StorageSelectException.
				if(col != null) 
				{
					ColumnInfo col2 = col.Table.FindSingletonColumnOf(ti.Name);
					if(col2 != null) 
					{
						StringBuilder where = new StringBuilder();						
						where.Append(Info.Clean ? "ID" : "c5862184");
						where.Append(" IN ");
						where.Append("(Select ");
						where.Append(col.Name);
						where.Append(" FROM ");
						where.Append(col.Table.Name);
						where.Append(" WHERE ");
						where.Append(col2.Name);
						where.Append("=");
						where.Append(id.ToString());
						where.Append(")");
					
						Query query = new Query(p.ObjectListType.Name);
						query.AdditionalQuery = where.ToString();
						return SelectObjects(query);
					}
					else 
					{
						throw new StorageSelectException("mn-relation could not be resolved");
					}
				}
						
			}			
			return new ObjectList();
		}

		/// <summary>
		/// Returns an SQL condition which check if an Object fields are changed. <see cref="Storage.SelectChangedObjects"/>.
		/// </summary>
		/// <param name="o">Object to check</param>
		/// <param name="checkProperties">Properties to check</param>
		/// <param name="c">class of the object</param>
		/// <returns></returns>
		private string getChangedCondition(Object o, StringList checkProperties, Class c)
		{
			// Builds one row test for a reference object; for example, ID 12 with Price 9.5 and
			// Title "x" gives "(ID=12 AND (Price=9.5 OR Title=N'x'))". The test is true when at
			// least one checked column still equals the reference value. Names with no matching
			// class property are left out.
			StringList l = new StringList();
			Property p;
			foreach(string propx in checkProperties) {
				p = c.Properties[propx];
				if(p != null) {
					l.Add(string.Format("{0}={1}", propx, FormatValue(p.GetValue(o))));
				}
			}
			return string.Format("(ID={0} AND ({1}))", o.ID.ToString(), l.ToString(" OR "));
		}

		/// <summary>
		/// Selects all objects matching the query which differ from the given
		/// objects. To check changed properties "checkProperties" is used.
		/// Columns which are not found in the table are removed from "checkProperties".
		/// </summary>
		/// <param name="q">objects matchings this query are selected</param>
		/// <param name="refList">object for later comparision</param>
		/// <param name="checkProperties">list of objects properties to check for changes</param>
		/// <returns></returns>
		public ObjectList SelectChangedObjects(Query q, ObjectList refList, StringList checkProperties)
		{			
			// Starts from every ID the query selects and removes the IDs of rows that still match
			// a reference object's value in any checked column. It then selects the remaining IDs
			// as objects. An ID therefore survives when it is absent from refList or when every
			// checked column differs; for example, reference 4 with Price 10 against a stored
			// Price of 12 keeps 4. Unknown column names are removed from the caller's
			// checkProperties list, which is changed in place. Only tables, not views, are
			// accepted.
			Class ci = Factory.GetClass(q.ObjectName);
			if(ci == null) {
				throw new StorageSelectException(string.Format("Class {0} not found in Factory", q.ObjectName));
			}
			TableInfo ti = (TableInfo)Info.Tables["t" + ci.Name.ToLower()];
			if(ti == null) {
				throw new StorageSelectException(string.Format("Table t{0} not found in Storage", ci.Name));
			}
			
			// The index advances only when nothing was removed, because RemoveAt shifts the next
			// entry into position i.
			int i = 0;
			while(i < checkProperties.Count) {
				ColumnInfo col = (ColumnInfo)ti.Columns[checkProperties[i].ToLower()];
				if(col == null) {
					Logger.Log(string.Format("Column {0} not found in table {1}", checkProperties[i], ti.Name));
					checkProperties.RemoveAt(i);
				}
				else {
					i++;
				}
			}
			
			if(checkProperties.Count == 0) {
				throw new StorageSelectException("No valid Check Properties specified");
			}
			
			StringList l = GetIds(q);
			
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT ID FROM ");
			sb.Append(ti.Name);
			sb.Append(" WHERE ");
			StringList list = new StringList();
			
			foreach(Object o in refList) {
				list.Add(getChangedCondition(o, checkProperties, ci));
			}
			
			sb.Append(list.ToString(" OR "));
		
			DataTable dt = CreateDataTable("changed_objects", sb.ToString());
			
			foreach(DataRow r in dt.Rows) {
				if(!r.IsNull(0)) {
					l.Remove(r[0].ToString());
				}
			}
			
			// The fresh query keeps the class, MaxRecords and language setting but drops the
			// original conditions, because the surviving IDs already came from them.
			Query temp = new Query(q.ObjectName, q.MaxRecords, q.LanguageSupport);
			temp.AdditionalQuery = "ID IN (" + l.ToString(",") + ")";
 
			return SelectObjects(temp);
		}

		/// <summary>
		/// Format a string value (v) using the type and table definitions of
		/// the supplied Property (p) and ColumnInfo (ci).
		/// Only used for query building, subclasses do have there own
		/// FormatValue methods for building insert/modify statements.
		/// </summary>
		/// <param name="v">string value</param>
		/// <param name="p">Property</param>
		/// <param name="ci">ColumnInfo</param>
		/// <returns></returns>
		public string FormatQueryValue(string v, Property p, ColumnInfo ci)
		{			
			// Turns a condition value into SQL text, choosing the format by the column type rather
			// than the property type. Empty or null input gives "null", which Equal and Different
			// turn into "is null" and "is not null". A property that is not a value type gives
			// null, which makes that condition drop out. Integer types are parsed and reprinted,
			// so text that is not a number of that size throws. Unparsable floats become "0", and
			// unparsable dates become "null".
			if(v == null || v == "") {
				return "null";
			}

			StringBuilder sb = null;
			if(p.IsValue)
			{
				if(p.IsEnum)
				{
					// Enums are parsed from the text against the property type and printed through
					// StringConverter.FromEnum.
					System.Enum e = StringConverter.ToEnum(v, p.Type);
					return StringConverter.FromEnum(e, false);
				}
				else
					switch(ci.Type.FullName)
					{
						case "System.Int16":
						{							
							return short.Parse(v).ToString();
						}
						case "System.Int32":
						{							
							return int.Parse(v).ToString();
						}
						case "System.Int64":
						{							
							return long.Parse(v).ToString();
						}
						case "System.Boolean":
						{							
							return StringConverter.FromBool(StringConverter.ToBool(v));
						}
						case "System.Single":
						{														
							try
							{
								return StringConverter.FromSingle(StringConverter.ToSingle(v), '.');
							}
							catch(Exception)
							{
								return "0";
							}
						}
						case "System.Double":
						{
							try
							{
								return StringConverter.FromDouble(StringConverter.ToDouble(v), '.');
							}
							catch(Exception)
							{
								return "0";
							}
						}
						case "System.DateTime":
						{														
							DateTime dt;
							try
							{
								dt = StringConverter.ToDateTime(v);
								sb = new StringBuilder();
								// QueryDateTimeFormat carries its own quote characters, so the
								// formatted date is already a quoted literal.
								sb.Append(dt.ToString(QueryDateTimeFormat));
								return sb.ToString();
							}
							catch
							{
								return "null";
							}
						}
						case "System.String":
						{														
							// Strings become Unicode literals with the configured delimiter, and
							// each delimiter inside the value is replaced by the configured
							// replacement; with the defaults, "O'Neil" becomes "N'O''Neil'".
							sb = new StringBuilder();
							sb.Append('N');
							sb.Append(QueryStringDelimiter);
							sb.Append(v.Replace(QueryStringDelimiter, QueryStringDelimiterReplacement));									
							sb.Append(QueryStringDelimiter);
							return sb.ToString();
						}
						default:
						{
							return v;
						}
					}
			}
			// This return is reached for object and list properties; null tells the caller to skip
			// the condition.
			return null;
		}

		/// <summary>
		/// Format query and create WHERE-Case
		/// </summary>
		/// <param name="q"></param>
		/// <param name="ti"></param>
		/// <param name="ci"></param>
		/// <returns></returns>
		public string FormatQuery(Query q, TableInfo ti, Class ci)
		{
			// Returns "" when there are no conditions, no AdditionalQuery and no OrderBy;
			// otherwise the text starts with a space, so callers append it straight after the
			// table name. OrderBy is appended after a single space, so it must contain its own
			// ORDER BY keyword.
			StringBuilder where = FormatQueryWhereClause(q, ti, ci);
		
			StringBuilder sql = new StringBuilder();
			if (@where.Length > 0)
			{
				sql.Append(" WHERE ");
				sql.Append(@where.ToString());
			}
			
			if (!StringConverter.IsEmpty(q.OrderBy))
			{
				sql.Append(" ");
				sql.Append(q.OrderBy);
			}
			
			return sql.ToString();
		}
	
		/// <summary>
		/// Format query condition (where-clause) for query.
		/// </summary>
		/// <param name="q"></param>
		/// <param name="ti"></param>
		/// <param name="ci"></param>
		public StringBuilder FormatQueryWhereClause(Query q, TableInfo ti, Class ci)
		{
			// Renders all conditions inside one pair of parentheses, each as " (table.column op
			// value)", and joins each condition to the next with that condition's own Operator.
			// The last condition's Operator joins the group to AdditionalQuery, which is appended
			// as given. With Name Equal "a" (And), Age GreaterThan 3 (Or), table tperson and
			// AdditionalQuery "x=1", the result is "( (tperson.Name = N'a') AND (tperson.Age > 3))
			// OR x=1".
			StringBuilder where = new StringBuilder();

			if(q.Conditions.Count>0)
				where.Append('(');
			for(int i=0;i<q.Conditions.Count;i++)
			{
				Condition c = (Condition)q.Conditions[i];
				// Every condition must name both a table column and a class property; if either is
				// missing, the whole query is aborted with StorageSelectException.
				ColumnInfo col = ti.GetColumn(c.Name);
				if(col == null) {				
					throw new StorageSelectException("column '" + c.Name + "' not found in table '" + ti.Name + "'.");
				}
			
				Property p = ci.Properties[c.Name];
				if(p == null)
				{
					throw new StorageSelectException("property '" + c.Name + "' not found in class '" + ci.Name + "'.");
				}

				string val = FormatQueryValue(c.Value, p, col);

				if(col != null && val != null)
				{
					where.Append(" (");
					where.Append(ti.Name);
					where.Append(".");
					where.Append(col.Name);
					switch(c.Type)
					{
						case ConditionType.Contains:
							// On a flags enum, Contains becomes a bit test " & value > 0", with
							// the value taken from FormatQueryValue. Otherwise the value is
							// wrapped in % and formatted again, so a string column gets N'%text%'.
							if (p.IsFlags) {
								where.Append(" & ");
								where.Append(FormatQueryValue(c.Value, p, col));	
								where.Append(" > 0");
							}
							else {
								where.Append(" like ");
								where.Append(FormatQueryValue("%" + c.Value + "%", p, col));								
							}
							break;
						case ConditionType.ContainsNot:
							// ContainsNot mirrors Contains: a flags enum gets a bit test against
							// 0, and any other property gets "not like" with % on both sides.
							if (p.IsFlags) {
								where.Append(" & ");
								where.Append(FormatQueryValue(c.Value, p, col));	
								where.Append(" = 0");
							}
							else {
								where.Append(" not like ");
								where.Append(FormatQueryValue("%" + c.Value + "%", p, col));
							}
							break;
						case ConditionType.Different:
							// A null value cannot be compared with <>, so it becomes "is not
							// null"; Equal below does the same with "is null".
							if (val == "null") {
								where.Append(" is not null");
							}
							else {
								where.Append(" <> ");
								where.Append(val);
							}
							break;
						// EndsWith puts % before the value and StartsWith puts it after the value,
						// both before formatting, so on a string column "ab" gives N'%ab' and
						// N'ab%'.
						case ConditionType.EndsWith:
							where.Append(" like ");
							where.Append(FormatQueryValue("%" + c.Value, p, col));
							break;
						case ConditionType.StartsWith:
							where.Append(" like ");
							where.Append(FormatQueryValue(c.Value + "%", p, col));
							break;
						case ConditionType.Equal:
							if (val == "null") {
								where.Append(" is null");
							}
							else {
								where.Append(" = ");
								where.Append(val);
							}
							break;
						case ConditionType.GreaterThan:
							where.Append(" > ");
							where.Append(val);
							break;
						case ConditionType.GreaterThanOrEqual:
							where.Append(" >= ");
							where.Append(val);
							break;
						case ConditionType.LowerThan:
							where.Append(" < ");
							where.Append(val);
							break;
						case ConditionType.LowerThanOrEqual:
							where.Append(" <= ");
							where.Append(val);
							break;
					}					
					where.Append(")");

					// No separator follows the last condition; its Operator is used below to
					// connect AdditionalQuery instead.
					if(i < q.Conditions.Count - 1)
					{
						switch(c.Operator)
						{
							case ConditionOperator.And:
								where.Append(" AND");
								break;
							case ConditionOperator.Or:
								where.Append(" OR");
								break;
						}
					}
				}

			}
			if(q.Conditions.Count>0)
				where.Append(')');
			
			// Without conditions, AdditionalQuery stands alone with no connector.
			if(!StringConverter.IsEmpty(q.AdditionalQuery))
			{
				if(q.Conditions.Count>0)
				{
					Condition c = (Condition)q.Conditions[q.Conditions.Count-1];
					switch(c.Operator)
					{
						case ConditionOperator.And:
							where.Append(" AND ");
							break;
						case ConditionOperator.Or:
							where.Append(" OR ");
							break;
					}
				}

				where.Append(q.AdditionalQuery);
			}
			
			return where;
		}

		/// <summary>
		/// Fill a single query.Result and the results of all its sub queries.
		/// </summary>
		/// <param name="query"></param>
		/// <param name="lang"></param>
		public void FillQuery(Query query, string lang)
		{
			// Fills query.Result and then, depth first, the results of all sub queries, so each
			// child's SQL can read the parent rows it needs. A root query selects the table's
			// Fields with its own WHERE and ORDER BY text. A child query joins through the
			// relation between its class and the parent query's class, limited to the parent IDs.
			// The child branches replace the query's AdditionalQuery with the join condition
			// followed by any earlier AdditionalQuery. They also name the result DataSet after the
			// parent property, which createChildren later uses to find where the objects belong.
			Class ci = Factory.GetClass(query.ObjectName);
			if (ci == null)
			{
				throw new StorageSelectException("object '" + query.ObjectName + "' not found in factory.");
			}
			TableInfo ti = Info.GetTable("t" + ci.Name.ToLower());
			if (ti == null)
			{
				ti = (TableInfo)Info.Views["v" + ci.Name.ToLower()];
				if(ti == null)
					throw new StorageSelectException("object '" + query.ObjectName + "' not found in storage.");
			}

			if(query.GetParentQuery() == null)
			{
				StringBuilder sb = new StringBuilder();
				
				sb.Append("SELECT ");
				if (query.MaxRecords > 0)
				{
					sb.Append("TOP ");
					sb.Append(query.MaxRecords.ToString());
					sb.Append(" ");
				}
				sb.Append(ti.Fields);
				sb.Append(" FROM ");
				sb.Append(ti.Name);
				
				string s = FormatQuery(query, ti, ci);
				if (!StringConverter.IsEmpty(s))
				{
					sb.Append(s);
				}
				
				// The root result DataSet is named "result", and its table is named after the
				// class, which createObject uses to find the table info.
				query.Result = new DataSet("result");
				FillDataSet(query.Result, ci.Name, sb.ToString());
				translateQuery(query, ti, lang);
			}
			else
			{
				// A parent that produced no result leaves this query's Result null. createChildren
				// skips queries without a Result, and the sub queries of this query are not
				// filled.
				if(query.GetParentQuery().Result == null)
				{					
					return;
				}

				//lookup parent class in factory
				Class c_parent = Factory.GetClass(query.GetParentQuery().ObjectName);
				if (c_parent == null)
				{
					throw new StorageSelectException("object '" + query.GetParentQuery().ObjectName + "' not found in factory.");
				}
				//get parent class tableinfo
				TableInfo ti_parent = Info.GetTable("t" + c_parent.Name);
				if (ti_parent== null)
				{
					ti_parent = (TableInfo)Info.Views["v" + c_parent.Name.ToLower()];
					if(ti_parent == null)
						throw new StorageSelectException("object '" + query.GetParentQuery().ObjectName + "' not found in storage.");
				}

				Property p = c_parent.FindPropertyOf(ci.FullName);
				ColumnInfo col = ti_parent.FindSingletonColumnOf(ti.Name);
				// In this case the parent rows hold a reference column to the child table. ids
				// collects the parent IDs and ids2 the non-empty referenced values; if either is
				// empty, nothing is selected and the sub queries are skipped too. The select adds
				// "parent.ID AS <ParentClass>ID", the column createChildren looks for to match
				// child rows to parents, for example "SELECT tchild.*, parent.ID AS OrderID FROM
				// tchild,torder AS parent WHERE parent.ChildID = tchild.ID AND parent.ID IN
				// (7,8)".
				if(p != null && col != null)
				{
					StringList ids = new StringList(true);
					StringList ids2 = new StringList(true);
					for(int i=0;i<query.GetParentQuery().Result.Tables[0].Rows.Count;i++)
					{
						ids.Add(query.GetParentQuery().Result.Tables[0].Rows[i][Info.Clean ? "ID" : "c5862184"].ToString());
						string tmp = query.GetParentQuery().Result.Tables[0].Rows[i][col.Name].ToString();
						if (!StringConverter.IsEmpty(tmp))
						{
							ids2.Add(query.GetParentQuery().Result.Tables[0].Rows[i][col.Name].ToString());
						}
					}
					
					if(ids.Count == 0 || ids2.Count==0) {
						return;
					}
						
					StringBuilder sb = new StringBuilder();
					sb.Append("SELECT ");
					if(query.MaxRecords>0)
					{
						sb.Append("TOP ");
						sb.Append(query.MaxRecords.ToString());
						sb.Append(" ");
					}
					sb.Append(ti.Name);
					sb.Append(".*, ");
					sb.Append("parent");
					sb.Append(".");
					sb.Append(this.Info.Clean ? "ID" : "c5862184");
					sb.Append(" AS ");
					sb.Append(c_parent.Name);
					sb.Append("ID FROM ");
					sb.Append(ti.Name);
					sb.Append(",");
					sb.Append(col.Table.Name);
					sb.Append(" AS parent");

					StringBuilder tmpQuery = new StringBuilder();
					tmpQuery.Append("parent");
					tmpQuery.Append(".");
					tmpQuery.Append(col.Name);
					tmpQuery.Append(" = ");
					tmpQuery.Append(ti.Name);
					tmpQuery.Append(".");
					tmpQuery.Append(this.Info.Clean ? "ID" : "c5862184");
					tmpQuery.Append(" AND ");
					tmpQuery.Append("parent");
					tmpQuery.Append(".");
					tmpQuery.Append(this.Info.Clean ? "ID" : "c5862184");
					tmpQuery.Append(" IN (");
					tmpQuery.Append(ids.ToString(","));
					tmpQuery.Append(")");
					if (!StringUtil.IsEmpty(query.AdditionalQuery))
					{
						tmpQuery.Append(" AND ");
						tmpQuery.Append(query.AdditionalQuery);
					}
					query.AdditionalQuery = tmpQuery.ToString();
					
					string addS = FormatQuery(query, ti, ci);
					if (!StringConverter.IsEmpty(addS))
					{
						sb.Append(addS);
					}

					query.Result = new DataSet(p.Name);
					FillDataSet(query.Result, ci.Name, sb.ToString());					
					translateQuery(query, ti, lang);
				}

				// When the parent class holds a list of the child class, a list column found on
				// the parent table info is tried first, and then an m:n link table.
				p = c_parent.FindPropertyListOf(query.ObjectName);
				if(p != null)
				{
					col = ti_parent.FindListColumnOf(ti.Name);
					if(col == null)
					{
						// In the m:n case, the query selects the link table's data fields, the
						// child's fields and the constant column mn. It joins on the link column
						// and is limited to link rows pointing at any of the parent IDs. The mn
						// column makes createObject skip both object caches, so each link row
						// yields its own object.
						col = ti_parent.FindMNListColumnOf(ti.Name, Factory);
						if(col != null)
						{
							StringList ids = new StringList(true);
							for(int i=0;i<query.GetParentQuery().Result.Tables[0].Rows.Count;i++)
							{
								ids.Add(query.GetParentQuery().Result.Tables[0].Rows[i][Info.Clean ? "ID" : "c5862184"].ToString());
							}
							
							// If there are no parent IDs, there is no select and no sub query is
							// filled.
							if(ids.Count == 0) {
								return;
							}
						
							StringBuilder sb = new StringBuilder();
							sb.Append("SELECT ");
							if(query.MaxRecords>0)
							{
								sb.Append("TOP ");
								sb.Append(query.MaxRecords.ToString());
								sb.Append(" ");
							}
							sb.Append(col.Table.FullDataFields);
							sb.Append(", ");
							sb.Append(ti.FullFields);
							sb.Append(", 'mn' as mn");
                            sb.Append(" FROM ");
                            sb.Append(ti.Name);
                            sb.Append(", ");
                            sb.Append(col.Table.Name);

							StringBuilder tmpQuery= new StringBuilder();
							tmpQuery.Append(col.Table.Name);
							tmpQuery.Append(".");
							tmpQuery.Append(col.Name);
							tmpQuery.Append("=");
							tmpQuery.Append(ti.Name);
							tmpQuery.Append(".");
							tmpQuery.Append(this.Info.Clean ? "ID" : "c5862184");
							tmpQuery.Append(" AND ");
							tmpQuery.Append(col.Table.FindSingletonColumnOf(ti_parent.Name).FullName);
							tmpQuery.Append(" IN (");
							tmpQuery.Append(ids.ToString(","));
							tmpQuery.Append(")");
							if (!StringUtil.IsEmpty(query.AdditionalQuery))
							{
								tmpQuery.Append(" AND ");
								tmpQuery.Append(query.AdditionalQuery);
							}
							query.AdditionalQuery = tmpQuery.ToString();

							string addS = FormatQuery(query, ti, ci);
							if (!StringConverter.IsEmpty(addS))
							{
								sb.Append(addS);
							}

							query.Result = new DataSet(p.Name);
							FillDataSet(query.Result, ci.Name, sb.ToString());
							translateQuery(query, ti, lang);
						}
					}
					else if(col != null)
					{
						// In the list-column case, child rows are selected by the list column
						// being in the parent ID list, for example "SELECT * FROM tchild WHERE
						// OrderID IN (7,8)".
						StringList ids = new StringList(true);
						for(int i=0;i<query.GetParentQuery().Result.Tables[0].Rows.Count;i++)
						{
							ids.Add(query.GetParentQuery().Result.Tables[0].Rows[i][Info.Clean ? "ID" : "c5862184"].ToString());
						}
							
						if(ids.Count == 0) {
							return;
						}
						
						StringBuilder sb = new StringBuilder();
						sb.Append("SELECT ");
						if(query.MaxRecords>0)
						{
							sb.Append("TOP ");
							sb.Append(query.MaxRecords.ToString());
							sb.Append(" ");
						}
						sb.Append("* FROM ");
						sb.Append(ti.Name);

						StringBuilder tmpQuery= new StringBuilder();
						tmpQuery.Append(col.Name);
						tmpQuery.Append(" IN (");
						tmpQuery.Append(ids.ToString(","));
						tmpQuery.Append(")");
						if (!StringUtil.IsEmpty(query.AdditionalQuery))
						{
							tmpQuery.Append(" AND ");
							tmpQuery.Append(query.AdditionalQuery);
						}
						query.AdditionalQuery = tmpQuery.ToString();

						string addS = FormatQuery(query, ti, ci);
						if (!StringConverter.IsEmpty(addS))
						{
							sb.Append(addS);
						}

						query.Result = new DataSet(p.Name);
						FillDataSet(query.Result, ci.Name, sb.ToString());						
						translateQuery(query, ti, lang);
					}
				}
			}
			// The recursion happens after this query's Result is set, because each sub query reads
			// this Result as its parent rows.
			for(int i=0;i<query.SubQueries.Count;i++) {
				FillQuery((Query)query.SubQueries[i], lang);
			}
		}

		/// <summary>
		/// Update all objects translations, which are stored in NameTables.
		/// </summary>
		/// <param name="objects"></param>
		public void UpdateObjectTranslations(ICollection objects)
		{	

			// Reloads translated names for already loaded objects in the storage's current
			// Language. Objects are grouped by table, only for tables with exactly one language
			// key, and duplicate IDs are collapsed, so each table needs one select on its Name
			// table. For table tproduct, objects 3 and 8 and language id 2, the text is "SELECT
			// productID, Name FROM tproductName WHERE productID in (3,8) and LangID=2", where
			// Substring(1) drops the table's leading t. Every column after the first is copied
			// into the object property of the same name.
			Hashtable tables = new Hashtable();
			foreach(Object o in objects) {
				Class c = o.Class;
				TableInfo innerTi = this.Info.GetTable("t" + c.Name.ToLower());
				if(innerTi.LanguageKeys.Count == 1) {
					if(!tables.ContainsKey(innerTi)) {
						tables.Add(innerTi, new Hashtable());
					}
					Hashtable ht = (Hashtable)tables[innerTi];
					if(!ht.ContainsKey(o.ID.ToString())) {
						ht.Add(o.ID.ToString(), o);
					}
				}
			}
			DataSet ds = new DataSet();
			foreach(DictionaryEntry o in tables) {
				TableInfo innerTi = (TableInfo)o.Key;
				Hashtable ht = (Hashtable)o.Value;
				StringList sl = new StringList(ht.Keys);
				StringList names = new StringList();
				names.Add("Name");
				if (innerTi.HasExtendedLanguageSupport)
				{
					names.Add("ShortSign");
				}
				names.AddList(innerTi.ColumnNamesToTranslate);
				string query = "SELECT " + innerTi.Name.Substring(1) + "ID, " + names.ToString(",") + 
					" FROM " + innerTi.Name + "Name WHERE " + innerTi.Name.Substring(1) + "ID in (" + 
					sl.ToString(",") + ") and LangID=" + this.langIds[this.Language];
				ds.Tables.Add(CreateDataTable(innerTi.Name, query));
			}
			foreach(DictionaryEntry o in tables) {
				TableInfo innerTi = (TableInfo)o.Key;
				Hashtable ht = (Hashtable)o.Value;
				DataTable dt = ds.Tables[innerTi.Name];
				// Rows are matched back to objects by the text of their first column, the same
				// text form used as the key when grouping.
				foreach(DataRow r in dt.Rows) {
					string id = r[0].ToString();
					Object innerO = (Object)ht[id];
					for(int i = 1; i < dt.Columns.Count; i++) {
						DataColumn dc = dt.Columns[i];
						innerO.Class.SetPropertyValue(innerO, dc.ColumnName, r[i]);
					}
				}
			}
		}

		/// <summary>
		/// Translate all names of queried object with support <see cref="Query.LanguageSupport"/>
		/// </summary>
		/// <param name="q"></param>
		/// <param name="ti"></param>
		/// <param name="lang"></param>
		private void translateQuery(Query q, TableInfo ti, string lang)
		{
			// Adds translation rows to q.Result for every language key column. Nothing happens
			// unless the query asks for language support, the table has language keys, and the
			// language has a cached id in langIds; the language falls back to the storage's
			// Language. The key values found in the result rows select translations from the
			// referenced table's Name table. All of them go into one table named RealName plus
			// "Name", which becomes the second table that createObject reads names from.
			lang = lang == null ? this.Language : lang;			

			if(q.LanguageSupport && ti.LanguageKeys.Count>0 && lang != null && langIds.Contains(lang))
			{					
				foreach(ColumnInfo cil in ti.LanguageKeys) 
				{

					TableInfo ti2 = (cil.ForeignTable != null)? cil.ForeignTable : ti;
					if(ti2.HasLanguageSupport)
					{			
						StringList l = new StringList(true);
						foreach(DataRow dr in q.Result.Tables[0].Rows)
						{
							if(!dr.IsNull(cil.Name)) {
								l.Add(dr[cil.Name].ToString());
							}
						}
						if(l.Count > 0)
						{	
							StringBuilder sb = new StringBuilder();
							// For example, with ShortSign support, one column to translate Descr,
							// table tproduct with RealName product, and language id 2, the text is
							// "SELECT Name, ShortSign, Descr, productID FROM tproductName WHERE
							// LangID=2 AND productID IN (3,8)".
							sb.Append("SELECT Name, ");
							if(ti2.HasExtendedLanguageSupport) {
								sb.Append("ShortSign, ");
							}
							if(ti2.ColumnNamesToTranslate.Count > 0) {
								sb.Append(ti2.ColumnNamesToTranslate.ToString(", "));
								sb.Append(", ");
							}
							sb.Append(ti2.RealName);
							sb.Append("ID FROM ");
							sb.Append(ti2.Name);
							sb.Append("Name WHERE LangID=");
							sb.Append(langIds[lang].ToString());
							sb.Append(" AND ");
							sb.Append(ti2.RealName);
							sb.Append("ID IN (");
							sb.Append(l.ToString(","));
							sb.Append(")");
							FillDataTable(q.Result, ti.RealName+"Name", sb.ToString());
						}											
					}
				}
			}
		}

		/// <summary>
		/// Count objects in table which are selectable by query.
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public int CountObjects(Query query)
		{
			// Counts rows with count() on the primary key column plus the usual WHERE text. The
			// scalar is unboxed to int, so the data source must return an Int32 count.
			Class ci = Factory.GetClass(query.ObjectName);
			if (ci == null)
			{
				throw new StorageSelectException("object '" + query.ObjectName + "' not found in factory.");
			}
			TableInfo ti = Info.GetTable("t" + ci.NameLowerCase);
			if (ti == null)
			{
				ti = (TableInfo)Info.Views["v" + ci.NameLowerCase];
				if(ti == null)
					throw new StorageSelectException("object '" + query.ObjectName + "' not found in storage.");
			}
			
			StringBuilder sb = new StringBuilder();
			sb.Append("SELECT count(");
			sb.Append(ti.GetPrimaryKey().Name);
			sb.Append(") FROM ");
			sb.Append(ti.Name);

			string tmp = FormatQuery(query, ti, ci);
			if (!StringConverter.IsEmpty(tmp))
			{
				sb.Append(tmp);
			}
			return (int)ReadScalar(sb.ToString());
		}

		/// <summary>
		/// Shows, whether the object property has changed since last save (<see cref="Storage.SaveObject"/>).
		/// Uses the history tables of objects.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="property"></param>
		/// <returns></returns>
		public bool WasChanged(Object o, string property)
		{
			// Looks in the history table for any row of this object whose column differs from the
			// current value; at least one such row returns true. Objects without an ID, classes
			// without a history table, and unknown properties return false. The property name is
			// used directly as the column name, and the current value is rendered in insert
			// format, for example "select Price from tproducthistory where ID=3 and Price<>9.5".
			if (o == null || o.ID == null)
			{
				return false;
			}
			Class ci = o.Class;
			TableInfo ti = (TableInfo)Info.Tables["t" + ci.NameLowerCase];
			if(ti == null)
			{
				ti = (TableInfo)Info.Views["v" + ci.NameLowerCase];
				if(ti==null) {
					throw new StorageSelectException("object '" + ci.Name + "' not found in storage.");
				}
			}
			Property p = ci.GetProperty(property);
			if(ti.HistoryTable != null && p != null) {
				StringBuilder sb = new StringBuilder();
				sb.Append("select ");
				sb.Append(property);
				sb.Append(" from ");
				sb.Append(ti.HistoryTable.Name);
				sb.Append(" where " + (Info.Clean ? "ID=" : "c5862184="));
				sb.Append(o.ID.ToString());
				sb.Append(" and ");
				sb.Append(property);
				sb.Append("<>");
				sb.Append(FormatValue(p.GetValue(o), true, null));
				DataSet ds = CreateDataSet("test-his", sb.ToString());
				return ds.Tables[0].Rows.Count > 0;
			}
			return false;
		}
		
		#region Obj load and save operations wrapper
		/// <summary>
		/// Save an object. If saveChildren is true, the references to the
		/// child objects are saved too.
		/// </summary>
		/// <param name="o">Object to save</param>
		/// <param name="saveChildren">whether the references should be saved</param>
		public object SaveObject(Object o, bool saveChildren)
		{
			// Defaults parent to null; the chain ends in the five-argument overload with userid
			// -1.
			return SaveObject(o, null, saveChildren);
		}

		public object SaveObject(Object o, bool saveChildren, object userid) {
			return SaveObject(o, null, saveChildren, userid);
		}

		/// <summary>
		/// Just a wrapper function.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="parent"></param>
		/// <param name="saveChildren"></param>
		/// <returns></returns>
		public virtual object SaveObject(Object o, Object parent, bool saveChildren)
		{
			// userid defaults to -1, which is not null, so createdby or changedby receive the text
			// "-1" when those properties exist.
			return SaveObject(o, parent, saveChildren, -1);
		}

		public virtual void SaveObject(Object o, bool savechildren, bool savereferences) {
			SaveObject(o, savechildren, savereferences, null);
		}
		
		/// <summary>
		/// Saves every non-null object property and every element of each list property recursively
		/// before saving o itself. This way referenced objects have IDs when CreateInsert and
		/// getUpdateFields write them into o's row. savereferences is passed on as saveChildren and
		/// controls whether reference and link rows are rewritten. The recursion keeps no record of
		/// visited objects, so the graph reached through properties must not contain cycles.
		/// </summary>
		public virtual void SaveObject(Object o, bool savechildren, bool savereferences, object userid) {
			Class c = Factory.GetClass(o.GetType().FullName);
			if(c == null)
			{
				throw new StorageSelectException("object '" + o.GetType().FullName + "' not found in factory.");
			}
			if(savechildren) {
				foreach(Property p in c.Properties) {
					object po = p.GetValue(o);
					if(po != null) {
						if(p.IsObject) {
							SaveObject((Object)po, true, savereferences, userid);
						}
						else if(p.IsObjectList) {
							ObjectList ol = (ObjectList)po;
							foreach(Object o2 in ol) {
								SaveObject(o2, true, savereferences, userid);
							}
						}
					}
				}
			}
			SaveObject(o, savereferences, userid);
		}

		public object SaveObject(Object o, Object parent, bool saveChildren, object userid) {			
			return SaveObject(o, parent, saveChildren, userid, null);
		}
		

		/// <summary>
		/// Saves o with relationship to parent to its table.
		/// </summary>
		/// <param name="o">Object o which must be saved.</param>
		/// <param name="parent">Parent of object o.</param>
		/// <param name="saveChildren">whether child objects of o should be saved.</param>
		/// <param name="userid">id of current user</param>
		/// <param name="additionalTable">table which is joined when writing the history entry</param>
		/// <returns></returns>
		/// <exception cref="StorageSelectException">If o not found in factory or storage</exception>
		/// <exception cref="StorageSaveException">General save exceoption for various computable purposes</exception>
		public virtual object SaveObject(Object o, Object parent, bool saveChildren, object userid, string additionalTable)
		{
			// Chooses between insert and update by reading the row with o's ID, stamps the audit
			// properties, writes the row, and then rewrites references when saveChildren is true.
			// Returns o's ID, which an insert sets from the last identity value.
			bool insert = false;
			Class ci = Factory.GetClass(o.GetType().FullName);
			if (ci == null)
			{
				throw new StorageSelectException("object '" + o.GetType().FullName + "' not found in factory.");
			}

			o.Class = ci;
			TableInfo ti = Info.GetTable("t" + ci.NameLowerCase);
			if(ti == null)
			{
				throw new StorageSelectException("object '" + o.GetType().FullName + "' not found in storage.");
			}

			DataSet ds = new DataSet();
			try
			{
				// A null ID becomes -1, and an insert follows when no row has that ID, as in
				// "select * from tfoo where ID = -1". An ID that is not an integer throws
				// FormatException, which is caught below and also leads to an insert. Failures of
				// the select itself are wrapped in StorageSaveException.
				int id = (o.ID == null) ? -1 : int.Parse(o.ID.ToString());
				try
				{
					ds = CreateDataSet("test", "select * from " + ti.Name + " where "+(Info.Clean ? "ID" : "c5862184")+" = " + id);
					if(ds.Tables["test"].Rows.Count == 0)
					{
						insert = true;
					}
				}
				catch(Exception e)
				{
					throw new StorageSaveException(e.Message, e);
				}
			}
			catch(FormatException)
			{
				// if the id of the class is not an int => insert object
				insert = true;
			}

			if(insert)
			{
				Property p = o.Class.Properties["createddate"];
				if(p != null) {
					p.SetValue(o, DateTime.Now);
				}
				p = o.Class.Properties["createdby"];
				if(p != null && userid != null) {
					p.SetStringValue(o, userid.ToString());
				}
				// The insert runs first, and then "select @@identity" reads the identity value it
				// generated, which becomes o's ID when a row comes back.
				ExecuteCommand(CreateInsert(o, parent, ci, ti));
				ds = CreateDataSet("id", "select @@identity");
			
				if(ds.Tables["id"].Rows.Count > 0)
				{
					o.ID = ds.Tables["id"].Rows[0][0];
				}
			}
			else
			{
				Property p = o.Class.Properties["changeddate"];
				if(p != null) {
					p.SetValue(o, DateTime.Now);
				}
				p = o.Class.Properties["changedby"];
				if(p != null && userid != null) {
					p.SetStringValue(o, userid.ToString());
				}
				// The row read above is the stored state before this save, and getUpdateFields
				// compares the object against it.
				StringList l = getUpdateFields(o, ci, ti, ds.Tables["test"].Rows[0]);
				//check if there are changes besides...
				bool b = false;
				int i = 0;
				// Entries are "column=value" texts, so the prefix test applies to the column name:
				// b becomes true at the first entry whose column does not start with "changed".
				// For ["ChangedDate=...", "Price=12"], b becomes true at index 1. A list holding
				// only changeddate and changedby entries writes neither history nor an update.
				while(!b && i < l.Count) {
					if(!l[i].ToLower().StartsWith("changed")) {
						b = true;
					}
					else {
						i++;
					}
				}
				// History is written before the update, so it captures the old row. With
				// additionalTable, the row is re-read joined to that table, so the history can
				// take columns from both tables.
				if(b) {
					if(StringUtil.IsEmpty(additionalTable)) {
						WriteHistory(ti, ds.Tables["test"].Rows[0]);
					}
					else {
						WriteHistoryEntry(o, additionalTable);
					}
				}
				if(b && l.Count > 0) {
					ExecuteCommand(string.Format("update {0} set {1} where id={2}", ti.Name, l.ToString(","), o.ID.ToString()));
				}
			}

			// References need the saved ID. The parentless variant handles list properties, and
			// the parent variant rewrites link tables whose names contain both type names.
			if(o.ID != null)
			{
				if (saveChildren)
				{
					if (parent == null)
					{
						SaveExternalReferences(o, ti, userid);
					}
					else
					{
						SaveExternalReferences(o, parent, ti, userid);
					}
				}
			}

			return o.ID;
		}
		
		/// <summary>
		/// Writes o's Name into the Name table for lang, updating the existing row for that
		/// language and object or inserting a new one. Does nothing when lang is empty or has no
		/// cached id in langIds. o's class must have a Name property with a non-null value.
		/// </summary>
		private void WriteName(Object o, TableInfo ti, string lang)
		{
			//check if langid is cached
			if (!StringConverter.IsEmpty(lang) && langIds.Contains(lang))
			{
				DataSet testds = new DataSet("testlang");
				StringBuilder sb = new StringBuilder();

				sb.Append("select ID FROM ");
				sb.Append(ti.Name);
				sb.Append("Name where LangID=");
				sb.Append(langIds[lang].ToString());
				sb.Append(" AND ");
				sb.Append(ti.RealName);
				sb.Append("ID=");
				sb.Append(o.ID.ToString());

				FillDataSet(testds, "lang", sb.ToString());
				if (testds.Tables[0].Rows.Count > 0)
				{
					sb = new StringBuilder();
					string id = testds.Tables[0].Rows[0][0].ToString();

					sb.Append("UPDATE ");
					sb.Append(ti.Name);
					sb.Append("Name Set Name=");
					sb.Append(FormatValue(o.Class.Properties["Name"].GetValue(o).ToString(), true, null));
					sb.Append(" WHERE ID=");
					sb.Append(id);

					ExecuteCommand(sb.ToString());
				}
				else {
					sb = new StringBuilder();
					sb.Append("INSERT INTO ");
					sb.Append(ti.Name);
					sb.Append("Name (LangID, Name, ");
					sb.Append(ti.RealName);
					sb.Append("ID) VALUES (");
					sb.Append(langIds[lang].ToString());
					sb.Append(", ");
					sb.Append(FormatValue(o.Class.Properties["Name"].GetValue(o).ToString(), true, null));
					sb.Append(", ");
					sb.Append(o.ID.ToString());
					sb.Append(")");

					ExecuteCommand(sb.ToString());
				}
			}
		}
		
		/// <summary>
		/// Copies the given row into the table's history table. Every history column that exists in
		/// the row with a non-null value is inserted in insert format, with strings cut to the
		/// column length; columns whose names start with msrepl_ are left out. Does nothing when
		/// the table has no history table. When no column qualifies, an error is logged instead.
		/// </summary>
		private void WriteHistory(TableInfo ti, DataRow row) {
			if(ti.HistoryTable != null) {
				StringBuilder sb = new StringBuilder();
				StringList names = new StringList();
				StringList columns = new StringList();
				foreach(ColumnInfo co in ti.HistoryTable.Columns) {
					if(!co.Name.ToLower().StartsWith("msrepl_")) {
						if (row.Table.Columns.Contains(co.Name) && row[co.Name] != null && row[co.Name] != System.DBNull.Value)
						{
							names.Add(co.Name);
							columns.Add(FormatValue(row[co.Name], true, co));
						}
					}
				}
				if(names.Count > 0 && names.Count == columns.Count) {
					sb.Append("insert into ");
					sb.Append(ti.HistoryTable.Name);
					sb.Append(" (");
					sb.Append(names.ToString(","));
					sb.Append(") values (");
					sb.Append(columns.ToString(","));
					sb.Append(")");
					ExecuteCommand(sb.ToString());
				}
				else {
					this.Logger.Log("ERROR: history for " + ti.Name + " could not be written: error while building insertation");
				}
			}
		}
		
		private void WriteHistory(object id, TableInfo ti) {
			WriteHistory(id, ti, null);
		}

		/// <summary>
		/// Re-reads the current row by ID, optionally joined to additionalTable on ID = AID, and
		/// passes it to WriteHistory(TableInfo, DataRow), which picks columns by name from the
		/// joined row. Exactly one row must come back; otherwise an error is logged. A null id does
		/// nothing.
		/// </summary>
		private void WriteHistory(object id, TableInfo ti, string additionalTable) {
			if(id != null) {
				StringBuilder sb = new StringBuilder();
				sb.Append("SELECT ");
				sb.Append(ti.Name);
				sb.Append(".*");
				if (!StringUtil.IsEmpty(additionalTable)) {
					sb.Append(", ");
					sb.Append(additionalTable);
					sb.Append(".*");
				}
				sb.Append(" FROM ");
				sb.Append(ti.Name);
				if (!StringUtil.IsEmpty(additionalTable)) {
					 sb.Append(" INNER JOIN ");
					 sb.Append(additionalTable);
					 sb.Append(" ON ");
					 sb.Append(ti.Name);
					 sb.Append(".ID = ");
					 sb.Append(additionalTable);
					 sb.Append(".AID"); 
				}
				sb.Append(" WHERE ID = ");
				sb.Append(id.ToString());
			
				DataTable query = CreateDataTable("history", sb.ToString());
				if(query.Rows.Count == 1) {
					DataRow row = query.Rows[0];
					WriteHistory(ti, row);
				}
				else {
					Logger.Log("ERROR: history for " + ti.Name + " could not be written: original not found");
				}
			}
		}
		
		/// <summary>
		/// Create a history entry for the object
		/// </summary>
		/// <param name="o">Current version of the object</param>
		/// <param name="additionalTable">table which is joined to the object table</param>
		public void WriteHistoryEntry(Object o, string additionalTable) {
			// Public entry point for a history snapshot of o's stored row; throws when o's class
			// has no table.
			TableInfo ti = Info.GetTable("t" + o.Class.NameLowerCase);
			if(ti == null)
			{
				throw new StorageSelectException("object '" + o.GetType().FullName + "' not found in storage.");
			}
			WriteHistory(o.ID, ti, additionalTable);
		}
		
		public void WriteHistoryEntry(Object o) {
			WriteHistoryEntry(o, null);
		}
		
		/// <summary>
		/// Records ownership for each persisted list property that has elements, in one of two
		/// ways. With a list column on the element table, one UPDATE sets that column to o's ID for
		/// all listed element IDs; rows of elements no longer in the list keep their value. With an
		/// m:n link table, the owner's link rows are snapshotted to history when a
		/// "&lt;link&gt;history" table exists, then deleted and re-inserted, one row per element.
		/// Elements must already have IDs, which the recursive SaveObject overload provides.
		/// </summary>
		private void SaveExternalReferences(Object o, TableInfo ti, object userid)
		{
			for(int i=0;i<o.Class.Properties.Count;i++)
			{
				//for objectlist Properties
				if(o.Class.Properties[i].IsObjectList && o.Class.Properties[i].Persist)
				{
					ObjectList ol2 = (ObjectList)o.Class.Properties[i].GetValue(o);
					if(ol2.Count>0 && o.Class.Properties[i].ObjectListType != null)
					{

						// The element type comes from the list's DedicatedType and is mapped
						// through Info.ObjectNames unless Info.Clean is true.
						ColumnInfo col = ti.FindListColumnOf(Info.Clean ? "t" + ol2.DedicatedType.Name : Info.ObjectNames["t" + ol2.DedicatedType.Name.ToLower()].ToString());
						if(col != null)	
						{
							// nothing to save
							if(ol2.Count==0) 
								return;
							
							StringList ids = new StringList();
							
							for(int j=0;j<ol2.Count;j++) 
								ids.Add(ol2[j].ID.ToString());
							
							
							StringBuilder sb = new StringBuilder();
							sb.Append("UPDATE ");
							sb.Append(col.Table.Name);
							sb.Append(" SET ");
							sb.Append(col.Name);
							sb.Append("=");
							sb.Append(o.ID.ToString());
							sb.Append(" WHERE ID IN (");
							sb.Append(ids.ToString(","));
							sb.Append(")");
							
							ExecuteCommand(sb.ToString());

						}
						else
						{
							col = ti.FindMNListColumnOf(Info.Clean ? "t" + ol2.DedicatedType.Name : Info.ObjectNames["t" + ol2.DedicatedType.Name.ToLower()].ToString(), Factory);
							if(col != null)
							{
								ColumnInfo col2 = col.Table.FindSingletonColumnOf(ti.Name);
								//if the mn-table belongs to a class --> ignore
								if (Factory.GetClass(col.Table.Name.Substring(1)) != null) {
									continue;
								}

								//save old version as history
								TableInfo tihis = (TableInfo)Info.Tables[col.Table.Name.ToLower() + "history"];
								if(tihis != null) {
									DataTable dt = CreateDataTable("deltable", "SELECT * FROM " + col.Table.Name + " WHERE " + col2.Name + " = " + o.ID.ToString());
									foreach(DataRow dr in dt.Rows) {
										WriteHistory(col.Table, dr);
									}
								}
								
								StringBuilder sb = new StringBuilder();
								sb.Append("DELETE FROM ");
								sb.Append(col.Table.Name);
								sb.Append(" WHERE ");
								sb.Append(col2.Name);
								sb.Append("=");
								sb.Append(o.ID.ToString());
							
								ExecuteCommand(sb.ToString());
							
								// Each element gets one row. ID columns are left out, addedby gets
								// userid as raw text or null, addeddate gets the current time,
								// col2 gets the owner ID, col gets the element ID, and any other
								// column gets the element's property of the same lower-case name.
								// For example, book 5 with authors 2 and 9 and userid 7 inserts
								// (5, 2, 7, now) and (5, 9, 7, now) in the link table's column
								// order.
								for(int j=0;j<ol2.Count;j++)
								{											
									StringList f_sb = new StringList();
									StringList v_sb = new StringList();
							
									for(int k=0;k<col.Table.Columns.Count;k++)
									{
										ColumnInfo col3 = (ColumnInfo)col.Table.Columns[k];
										if(!col3.Name.Equals("ID") && !col3.Name.Equals("c5862184")) 
										{									
											if(col3.Name.ToLower().Equals("addedby"))
											{
												f_sb.Add(col3.Name);
												v_sb.Add(userid == null ? "null" : userid.ToString());
											}
											else if(col3.Name.ToLower().Equals("addeddate"))
											{
												f_sb.Add(col3.Name);
												v_sb.Add(FormatValue(DateTime.Now));
											}
											else if(col3.Name.Equals(col2.Name))
											{
												f_sb.Add(col3.Name);
												v_sb.Add(o.ID.ToString());
											}
											else if(col3.Name.Equals(col.Name))
											{
												f_sb.Add(col3.Name);
												v_sb.Add(ol2[j].ID.ToString());
											}
											else
											{
												Class ci = Factory.GetClass(ol2.DedicatedType.FullName);
												Property p2 = ci.GetProperty(col3.Name.ToLower());
												if(p2 != null)
												{
													f_sb.Add(col3.Name);
													v_sb.Add(FormatValue(p2.GetValue(ol2[j]), true, col3));
												}
											}
										}
									}
									if(f_sb.Count > 0 && f_sb.Count == v_sb.Count) 
									{
										sb = new StringBuilder();
										sb.Append("INSERT INTO ");
										sb.Append(col.Table.Name);
										sb.Append("(");
										sb.Append(f_sb.ToString(","));
										sb.Append(") VALUES (");
										sb.Append(v_sb.ToString(",")); 
										sb.Append(")");
										ExecuteCommand(sb.ToString());
									}
									else {
										logger.Log("Error while saving references: insert-> names differ from values: " + sb.ToString());
									}
								}
							}									


						}
					}
				}
			}
		}
		
		/// <summary>
		/// Rewrites one link row for the pair (o, parent) in every table that references ti and
		/// whose name contains both short type names. Existing rows for the pair are copied to
		/// history when a "&lt;table&gt;history" table exists, then deleted and replaced by one
		/// insert. Columns must be named "&lt;TypeName&gt;ID"; for example, Author 9 under Book 5
		/// gives "delete from tbook_author where AuthorID=9 and BookID=5" followed by the insert.
		/// Other columns come from o's properties, with addedby and addeddate filled as in the
		/// parentless variant.
		/// </summary>
		private void SaveExternalReferences(Object o, Object parent, TableInfo ti, object userid)
		{
			for(int i=0;i<ti.ReferencedBy.Count;i++)
			{
				TableInfo ti2 = (TableInfo)ti.ReferencedBy[i];
				// The match uses substrings, so any referencing table whose name contains both
				// type names is rewritten.
				if(ti2.Name.IndexOf(o.GetType().Name) > -1 && ti2.Name.IndexOf(parent.GetType().Name) > -1)
				{
					TableInfo thisTi = (TableInfo)Info.Tables[ti2.Name.ToLower() + "history"];
					if(thisTi != null) {
						DataTable dt = CreateDataTable("deltable", string.Format("SELECT * FROM {0} WHERE {1}ID = {2} AND {3}ID = {4}", ti2.Name, o.GetType().Name, o.ID.ToString(), parent.GetType().Name, parent.ID.ToString()));
						foreach(DataRow r in dt.Rows) {
							WriteHistory(ti2, r);
						}
					}

					this.ExecuteCommand("delete from " + ti2.Name + " where " + o.GetType().Name + "ID=" + o.ID.ToString() + " and " + 
						parent.GetType().Name + "ID=" + parent.ID.ToString());
					
					StringList f_sb = new StringList();
					StringList v_sb = new StringList();
				
					for(int j=0;j<ti2.Columns.Count;j++)
					{
						ColumnInfo col = (ColumnInfo)ti2.Columns[j];
						if(!col.Name.Equals("ID"))
						{
								if(col.Name.ToLower().Equals("addedby"))
								{
									f_sb.Add(col.Name);
									v_sb.Add(userid == null ? "null" : userid.ToString());
								}
								else if(col.Name.ToLower().Equals("addeddate"))
								{
									f_sb.Add(col.Name);
									v_sb.Add(FormatValue(DateTime.Now));
								}
								else if(col.Name.Equals(o.GetType().Name+"ID"))
								{
									f_sb.Add(col.Name);
									v_sb.Add(o.ID.ToString());
								}
								else if(col.Name.Equals(parent.GetType().Name+"ID"))	
								{										
								
									f_sb.Add(col.Name);
									v_sb.Add(parent.ID.ToString());
								}
								else
								{																		
									Class ci = factory.GetClass(o.GetType().FullName);
									Property p2 = ci.Properties[col.Name.ToLower()];
									if(p2 != null)
									{
										f_sb.Add(col.Name);
										v_sb.Add(FormatValue(p2.GetValue(o), true, col));
									}
								}
							}
						}
						this.ExecuteCommand("insert into " + ti2.Name + "(" + f_sb.ToString(",") + ") values (" + v_sb.ToString(",") + ")");
				}
			}
		}
		#endregion

		/// <summary>
		/// Select all objects from table which match to query.
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public Object SelectObject(Query query)
		{
			// Fetches and builds the whole result and returns the first object, or null when
			// nothing matched; MaxRecords is not changed here.
			return SelectObject(query, false);
		}
		
		public Object SelectObject(Query query, bool useGlobalCache)
		{
			ObjectList l = SelectObjects(query, useGlobalCache);
			if(l != null && l.Count > 0)
			{
				return l[0];
			}
			return null;
		}

        public ObjectList SelectObjects(Query query)
        {
            return SelectObjects(query, false);
        }

		/// <summary>
		/// Fills the query using the storage's Language and builds the objects. Any failure,
		/// including a StorageSelectException from FillQuery, is wrapped in a new
		/// StorageSelectException.
		/// </summary>
		public ObjectList SelectObjects(Query query, bool useGlobalCache)
		{
			try {
				FillQuery(query, this.Language);
				return createObjectList(query, useGlobalCache);
			}
			catch(Exception e) {
				throw new StorageSelectException("Error while selecting objects", e);
			}			
		}
		
		#region LoadAdditional, Write/DeleteHistory, Delete for obj only

		/// <summary>
		/// Format value for using in insert or update
		/// </summary>
		/// <param name="v"></param>
		/// <param name="insert"></param>
		/// <param name="col"></param>
		/// <returns></returns>
		public string FormatValue(object v, bool insert, ColumnInfo col)
		{			
			// Renders a value as an SQL literal in insert format (insert true) or query format.
			// Null and DBNull give "null". Enums are unboxed to int and then fall to the default
			// case as their number, which requires an int-based enum. A DateTime in year 1, the
			// default value, gives "null". Strings are cut to col.Length before quotes are
			// doubled; for example, length 5 and "O'Brien" give "N'O''Bri'". Decimal commas become
			// dots, so a culture that prints 3,5 yields 3.5, and booleans become 1 or 0.
			if(v == null || v is DBNull) {
				return "null";
			}
			
			StringBuilder sb = new StringBuilder();			
			string s = v.ToString();
			if (v.GetType().IsEnum) {
				s = ((int)v).ToString();
			}
			
			string type = v.GetType().FullName;
			switch(type)
			{
				case "System.Guid":
					sb.Append("'{");
					sb.Append(s);
					sb.Append("}'");
					break;
				case "System.DateTime":
					DateTime dt = (DateTime)v;
					if(dt.Year == 1)
						return "null";						
					return dt.ToString(insert ? SaveDateTimeFormat : QueryDateTimeFormat);
				case "System.String":
					sb.Append('N');
					sb.Append(insert ? SaveStringDelimiter : QueryStringDelimiter);
					if (col != null && col.Length > 0 && s.Length > col.Length) {
						int length = (int)(col.Length & 268435455); //extract low 28 bits
						sb.Append(s.Substring(0, length).Replace("'", "''"));
					}
					else {
						sb.Append(s.Replace("'", "''"));
					}
					sb.Append(insert ? SaveStringDelimiter : QueryStringDelimiter);
					break;
				case "System.Double":
				case "System.Single":
				case "System.Decimal":
					sb.Append(s.Replace(",", "."));
					break;
				case "System.Boolean":
					sb.Append(((bool)v) ? "1" : "0");
					break;
				default :
					sb.Append(s);
					break;
			}
						
			return sb.ToString();
		}

		/// <summary>
		/// Format a string value with a string typedef to a type
		/// used in the internal storage system.
		/// </summary>
		/// <param name="v">string value to format</param>
		/// <param name="t">type</param>
		/// <param name="insert">whether the string should be formatted to fit in an insert statement</param>
		/// <param name="col">column of the value</param>
		/// <returns></returns>
		public string FormatValue(string v, Type t, bool insert, ColumnInfo col)
		{			
			// Renders text the same way as FormatValue(object, bool, ColumnInfo). Enums are parsed
			// by Enum.Parse against t, dates by DateTime.Parse in the current culture, and
			// booleans must already be "1" or "0"; anything else throws ArgumentException. t must
			// be non-null, because its FullName selects the case.
			if(v == null || v.Equals("")) {
				return "null";
			}
			if (t != null && t.IsEnum) {
				return ((int)System.Enum.Parse(t, v)).ToString();
			}
			StringBuilder sb = new StringBuilder();			
			string s = v;
			string type = t.FullName;
			switch(type)
			{
				case "System.Guid":
					sb.Append("'{");
					sb.Append(s);
					sb.Append("}'");
					break;
				case "System.DateTime":
					DateTime dt = DateTime.Parse(v);
					if(dt.Year == 1) {
						return "null";						
					}
					return dt.ToString(insert ? SaveDateTimeFormat : QueryDateTimeFormat);
				case "System.String":
					sb.Append('N');
					sb.Append(insert ? SaveStringDelimiter : QueryStringDelimiter);
					if (col != null && col.Length > 0 && s.Length > col.Length) {
						int length = (int)(col.Length & 268435455); //extract low 28 bits
						sb.Append(s.Substring(0, length).Replace("'", "''"));
					}
					else {
						sb.Append(s.Replace("'", "''"));
					}
					sb.Append(insert ? SaveStringDelimiter : QueryStringDelimiter);
					break;
				case "System.Double":
				case "System.Single":
				case "System.Decimal":
					sb.Append(s.Replace(",", "."));
					break;
				case "System.Boolean":
					if(v.Equals("1") || v.Equals("0")) {
						sb.Append(v);
					}
					else {
						throw new ArgumentException(string.Format("Cannot convert to bool. Value {0}", v));
					}
					break;
				default :
					sb.Append(s);
					break;
			}
						
			return sb.ToString();
		}
		
		/// <summary>
		/// Formats a sql statement. If StorageInfo.Clean is false, object names
		/// outside of string literals are replaced by their database equivalents.
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		protected string FormatStatement(string sql)
		{			
			// When Info.Clean is false, splits the statement at spaces and the operators ( ) * + ,
			// - . / < = >. Each token whose lower-case form is a key of Info.ObjectNames is
			// replaced with the mapped name, while text inside single quotes stays unchanged. A
			// quote flips the in-string state and emits the token before it unmapped; a doubled
			// quote flips the state twice, so escaped quotes keep it. Tabs, line breaks and
			// brackets are not separators. For example, with key "name" mapped to N1, "select Name
			// from t" becomes "select N1 from t".
			if (this.Info.Clean)
				return sql;
				
			char[] cs = sql.ToCharArray();
			bool stringOn = false;
			StringBuilder all = new StringBuilder();
			StringBuilder tempStr = new StringBuilder();
			string vString;
			
			for (int i = 0; i < cs.Length; i++)
			{
				switch (cs[i])
				{
					case ' ':
					case '(':
					case ')':
					case '*':
					case '+':
					case ',':
					case '-':
					case '.':
					case '/':
					case '<':
					case '=':
					case '>':
					{
						vString = tempStr.ToString();
						if (!stringOn && (this.Info.ObjectNames.Contains(vString.ToLower())))
						{
							vString = this.Info.ObjectNames[vString.ToLower()].ToString();
						}
						tempStr = new StringBuilder();
						all.Append(vString);
						all.Append(cs[i]);
						break;
					}
					case '\'':
					{
						stringOn = !stringOn;
						vString = tempStr.ToString();
						tempStr = new StringBuilder();
						all.Append(vString);
						all.Append(cs[i]);
						break;
					}
					default:
					{
						tempStr.Append(cs[i]);
						break;
					}
				}
			}
			// The last token has no trailing separator, so it is mapped here.
			if (tempStr.Length > 0)
			{
				vString = tempStr.ToString();
				if (this.Info.ObjectNames.Contains(vString.ToLower()))
				{
					vString = this.Info.ObjectNames[vString.ToLower()].ToString();
				}
				all.Append(vString);
			}
			return all.ToString();
		}
		
		/// <summary>
		/// Read query as preview, only id's are returned.
		/// </summary>
		/// <param name="q"></param>
		/// <returns></returns>
		public StringList ReadQueryPreview(Query q)
		{
			// Runs the same select as GetIds but reads it through a data reader, using the
			// alternative ID column name when Info.Clean is false; null IDs are skipped.
			Class ci = Factory.GetClass(q.ObjectName);
			if (ci == null)
			{
				throw new StorageSelectException("object '" + q.ObjectName + "' not found in factory.");
			}
			TableInfo ti = Info.GetTable("t" + ci.Name.ToLower());
			if (ti == null)
			{
				ti = (TableInfo)Info.Views["v" + ci.Name.ToLower()];
				if(ti == null)
					throw new StorageSelectException("object '" + q.ObjectName + "' not found in storage.");
			}

			StringList res = new StringList(true);
			StringBuilder sb = new StringBuilder();
			sb.Append("select ");
			if(q.MaxRecords>0) {
				sb.Append("top ");
				sb.Append(q.MaxRecords.ToString());
				sb.Append(" ");
			}
			sb.Append(this.Info.Clean ? "ID" : "c5862184");
			sb.Append(" from ");
			sb.Append(ti.Name);
			string s = FormatQuery(q, ti, ci);
			if (!StringConverter.IsEmpty(s))
			{
				sb.Append(s);
			}

			IDataReader r = GetReader(sb.ToString());
			while (r.Read())
			{
				if(!r.IsDBNull(0)) {
					res.Add(r[0].ToString());
				}
			}
			r.Close();
			return res;
		}
		
		/// <summary>
		/// Lock an object for a specified amount of time
		/// if timeout seconds end the lock will be removed.
		/// if you need a lock within a transaction lock will
		/// be removed at the end of the transaction.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="timeout"></param>
		public void LockObject(Object o, int timeout)
		{
			// The lock name is "<short type name>_<ID>", for example "Order_42". ReleaseObject
			// builds the same text, and two classes with the same short name in different
			// namespaces share lock names.
			string id = o.GetType().Name + "_" + o.ID.ToString();
			Lock(id, timeout);
		}
		
		/// <summary>
		/// Release a specified object
		/// <see cref="LockObject"/>
		/// </summary>
		/// <param name="o"></param>
		public void ReleaseObject(Object o)
		{
			string id = o.GetType().Name + "_" + o.ID.ToString();
			Release(id);
		}
		#endregion 

	
		/// <summary>
		/// Read a scalar value with return-default-value
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns> 
		public object ReadScalar(string sql, object defaultValue)
		{
			// Both null and DBNull count as no value and give defaultValue.
			object r = ReadScalar(sql);
			if(r != null && r != DBNull.Value)
			{
				return r;
			}
			return defaultValue;
		}
		
		/// <summary>
		/// Format value
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public string FormatValue(object value)
		{
			// Uses insert format without a column, so strings are not cut to any length.
			return this.FormatValue(value, true, null);
		}

		/// <summary>
		/// Returns a stringlist with the first column of all selected rows.
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public StringList SelectStringList(string sql)
		{
			// Null values are left out; the empty string argument is used only when nulls are
			// kept.
			return SelectStringList(sql, true, string.Empty);
		}
		
		/// <summary>
		/// Returns a stringlist with the first column of all selected rows.
		/// Null values are excluded or replaced by nullString.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="excludeNullValues"></param>
		/// <param name="nullString"></param>
		/// <returns></returns>
		public StringList SelectStringList(string sql, bool excludeNullValues, string nullString)
		{
			StringList l = new StringList(true);
			IDataReader r = GetReader(sql);
			while (r.Read())
			{
				if (!r.IsDBNull(0))
				{
					l.Add(r[0].ToString());
				} 
				else if (!excludeNullValues) 
				{
					l.Add(nullString);
				}
			}
			r.Close();
			return l;
		}
		
		/// <summary>
		/// Convert a string value (v) to a string representation
		/// using a storage type (t). Usefull for creating insert
		/// or update statements.
		/// </summary>
		/// <param name="v">value to format</param>
		/// <param name="t">type of the table field</param>
		/// <returns></returns>
		protected string FormatValue(string v, string t)
		{
			// Converts text to a literal by type name. Factory.FindType detects enums, which are
			// parsed and printed as numbers. Strings are quoted with the save delimiter but not
			// cut. Types outside the switch, including booleans and integers, are emitted as
			// given; CreateUpdate passes "System.Int32" this way for referenced IDs.
			if(v == null || v.Equals("")) {
				return "null";
			}
			//check whether the type has literals --> must be an enum			
			Type enumType = Factory.FindType(t);
			if(enumType != null && enumType.IsEnum) {
				return ((int)System.Enum.Parse(enumType, v)).ToString();
			}
			
			StringBuilder sb = new StringBuilder();			
			string s2 = v;
			switch(t)
			{
				case "System.DateTime":
					DateTime dt = DateTime.Parse(v);
					if(dt.Year == 1)
						return "null";						
					sb.Append(dt.ToString(SaveDateTimeFormat));
					break;
				case "System.String":
					sb.Append('N');
					sb.Append(SaveStringDelimiter);
					sb.Append(s2.Replace("'", "''"));
					sb.Append(SaveStringDelimiter);
					break;
				case "System.Double":
				case "System.Single":
					sb.Append(s2.Replace(",", "."));
					break;
				default :
					sb.Append(s2);
					break;
			}
						
			return sb.ToString();
		}

		/// <summary>
		/// Create an SQL-Insert statement for object o and with it's parent parent.
		/// By using class and tableinfo-structures.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="parent"></param>
		/// <param name="ci"></param>
		/// <param name="ti"></param>
		/// <returns></returns>
		protected virtual string CreateInsert(Object o, Object parent, Class ci, TableInfo ti) 
		{
			// Builds the insert column and value lists from readable value properties other than
			// ID, using the column named by the lower-case property name; enums are cast to int,
			// and a column already listed is not added twice. Persist is not checked here. Object
			// properties write the referenced ID into the column that points at their type's
			// table, and columns referencing the parent's table are then filled with the parent
			// ID. For example, Name "Tea", Price 2.5, Category 4 and parent Shop 1 could give
			// "insert into tproduct (Name,Price,CategoryID,ShopID) values (N'Tea',2.5,4,1)".
			StringBuilder res = new StringBuilder();
			StringList nm = new StringList();
			StringList vm = new StringList();
			
			res.Append("insert into ");
			res.Append(ti.Name);
			res.Append(" (");

			for(int i=0;i<ci.Properties.Count;i++)
			{
				Property p = ci.Properties[i];
				if(!p.Name.Equals("ID") && 
				   p.CanRead)
				{
					if(p.IsValue)
					{
						ColumnInfo col = ti.GetColumn(p.NameLowerCase);
						if(col != null && !nm.Contains(col.Name)) 
						{
							nm.Add(col.Name);
							if (p.IsEnum)
							{
								vm.Add(FormatValue((int)p.GetValue(o), true, col));
							} 
							else 
							{
								vm.Add(FormatValue(p.GetValue(o), true, col));
							}
						}
					}
					else if(p.IsObject)
					{
						ColumnInfo col = ti.FindSingletonColumnOf(Info.Clean ? "t" + p.Type.Name : Info.ObjectNames["t" + p.Type.Name.ToLower()].ToString());
						object pv = p.GetValue(o);
						if(col != null && pv != null)
						{
							nm.Add(col.Name);
							vm.Add(FormatValue(((Object)pv).ID, true, col));
						}
					}
				}
			}
			if(parent != null)
			{
				for(int i=0;i<ti.Columns.Count;i++)
				{
					ColumnInfo col = (ColumnInfo)ti.Columns[i];
					if(col.ForeignTable != null && col.ForeignTable.ID.Equals("t" + parent.GetType().Name.ToLower())
						&& nm.IndexOf(col.Name)==-1)
					{
						nm.Add(col.Name);
						vm.Add(FormatValue(parent.ID, true, col));
					}
				}
			}
			res.Append(nm.ToString(","));
			res.Append(") values (");
			res.Append(vm.ToString(","));
			res.Append(")");
			return res.ToString();
		}
		
		
		
		/// <summary>
		/// Lists "column=value" texts for value and object properties whose new literal differs
		/// from the stored row's literal. ID, createddate, createdby, unreadable properties and
		/// non-persisted properties are skipped. The comparison is on the rendered text, so values
		/// that print differently count as changed. For strings, null and empty both become N'', so
		/// switching between them is not a change. A null object reference adds nothing, so the
		/// stored reference column keeps its value.
		/// </summary>
		private StringList getUpdateFields(Object o, Class ci, TableInfo ti, DataRow previous) {
			StringList updates = new StringList();
			foreach(Property p in ci.Properties) {
				//id cannot be changed and there is no column with the datatype "object"...
				if(p.CanRead && p.Persist && !p.NameLowerCase.Equals("id") && !p.NameLowerCase.Equals("createddate") && !p.NameLowerCase.Equals("createdby")) {
					if(p.IsValue) {
						ColumnInfo col = ti.GetColumn(p.NameLowerCase.ToLower());
						if(col != null) { 
							string old = FormatValue(previous[col.Name], true, col);
							string s = "";
							if(p.IsEnum) {
								s = FormatValue((int)p.GetValue(o), true, col);
								FormatValue((int)p.DefaultValue, true, col);
							}
							else {
								s = FormatValue(p.GetValue(o), true, col);
								FormatValue(p.DefaultValue, true, col);
							}
							if(p.Type == typeof(string)) {
								if(s == "null") {
									s = "N''";
								}
								if(old == "null") {
									old = "N''";
								}
							}
							
							if(s != old) {
								updates.Add(string.Format("{0}={1}", col.Name, s));
							}
						}
					}
					else if(p.IsObject) {
						ColumnInfo col = ti.FindSingletonColumnOf(Info.Clean ? "t" + p.Type.Name : Info.ObjectNames["t" + p.Type.Name.ToLower()].ToString());
						if(col != null) {
							Object o2 = (Object)p.GetValue(o);
							if(o2 != null) {
								string old = FormatValue(previous[col.Name], true, col);
								string n = FormatValue(o2.ID, true, col);
								if(o2 != null && old != n) {
									updates.Add(string.Format("{0}={1}", col.Name, n));
								}
							}
						}
					}
				}
			}
			return updates;
		}
		

		/// <summary>
		/// Same as <see cref="CreateInsert"/> only that there an SQL-update statement
		/// is generated. see also <see cref="SaveObject(Object, Object, bool)"/>
		/// </summary>
		/// <param name="o"></param>
		/// <param name="parent"></param>
		/// <param name="ci"></param>
		/// <param name="ti"></param>
		/// <param name="old"></param>
		/// <returns></returns>
		protected virtual string CreateUpdate(Object o, Object parent, Class ci, TableInfo ti, DataRow old) 
		{
			// Builds a full update statement from the properties that differ from old, like
			// getUpdateFields does, but object references with an ID are always written. Returns
			// null when nothing is set.
			StringBuilder res = new StringBuilder();
			res.Append("update ");
			res.Append(ti.Name);
			res.Append(" set ");
			StringList sl = new StringList();

			for(int i=0;i<ci.Properties.Count;i++)
			{
				Property p = ci.Properties[i];
								
				if(!p.NameLowerCase.Equals("id") && 
					!p.NameLowerCase.Equals("createddate") && 
					!p.NameLowerCase.Equals("createdby") && 
					p.CanRead && 
					p.Persist)
				{
					if(p.IsValue)
					{
						ColumnInfo col = ti.GetColumn(p.NameLowerCase);
						if(col != null)						
						{
							string s = FormatValue(old[col.Name], true, col);
							string s2 = "";
							if(p.IsEnum)
							{
								s2 = FormatValue((int)p.GetValue(o), true, col);
								FormatValue((int)p.DefaultValue, true, col);
							}
							else
							{
								s2 = FormatValue(p.GetValue(o), true, col);
								FormatValue(p.DefaultValue, true, col);
							}
							if(s2 != s)
							{
								StringBuilder tmp = new StringBuilder();
								tmp.Append(col.Name);
								tmp.Append("=");
								tmp.Append(s2);
								sl.Add(tmp.ToString());
							}
						}
					}
					else if(p.IsObject)
					{
						ColumnInfo col = ti.FindSingletonColumnOf(Info.Clean ? "t" + p.Type.Name : Info.ObjectNames["t" + p.Type.Name.ToLower()].ToString());
						Object o2 = (Object)p.GetValue(o);
						if(col != null && o2 != null && o2.ID!=null)
						{
							StringBuilder tmp= new StringBuilder();
							tmp.Append(col.Name);
							tmp.Append("=");
							tmp.Append(FormatValue(o2.ID.ToString(), "System.Int32"));
							sl.Add(tmp.ToString());
						}
					}
				}
			}
			if(sl.Count > 0) 
			{
				res.Append(sl.ToString(","));
				res.Append(" where id=");
				res.Append(o.ID.ToString());
				return res.ToString();
			}
			else {
				return null;
			}
		}
		
		/// <summary>
		/// Create an new object by using a row and its class
		/// </summary>
		/// <param name="r"></param>
		/// <param name="tempCache"></param>
		/// <param name="clazz"></param>
		/// <param name="useGlobalCache"></param>
		/// <returns></returns>
		private Object createObject(DataRow r, Hashtable tempCache, Class clazz, bool useGlobalCache)
		{
			// Builds one object from a row of its class. Rows from a table with an mn column skip
			// both caches, so every link row becomes its own object. With useGlobalCache, the
			// cached object is returned only when its changeddate equals the row's ChangedDate.
			// Otherwise tempCache, shared within one createObjectList call, returns the instance
			// already built for the same class and ID, so two parents referencing one row share
			// that object. The row must have an ID column.
			Class c = clazz;
			if(c != null)
			{
				object id = r["ID"];
				string key = getDataObjectCacheKey(c.FullName, id);
				if(!r.Table.Columns.Contains("mn"))
				{	
					//if caching is enabled --> check whether object has already been loaded
					if(useGlobalCache) {
						Property p = c.Properties["changeddate"];
						if(p != null && r.Table.Columns.Contains("ChangedDate") && !r.IsNull("ChangedDate")) {
							Object other = GetCachedObject(c.FullName, id);
							if(other != null && (DateTime)r["ChangedDate"] == (DateTime)p.GetValue(other)) {
								return other;
							}
						}
					}
					else
					{					
						//already loaded, sumulate references..
						if(tempCache.Contains(key))
						{
							return (Object)tempCache[key];
						}
					}
				}		

				Object o = (Object)c.NewObject();

				// A second table in the DataSet holds translations (see translateQuery); searchID
				// is the translation column used as the key, and colID is the row column whose
				// value is looked up. The scan runs from the last column backwards, stops at the
				// first string column or at column 0, and takes the first column whose row value
				// is a positive int. For example, with translation columns Name and productID,
				// lookups use "productID=" + r["ID"] when "t" plus the table name is a known
				// table, and otherwise colID becomes productID.
				DataTable names = r.Table.DataSet.Tables.Count > 1 ? r.Table.DataSet.Tables[1] : null;
				string searchID = null;
				string colID = null;
				if(names != null)
				{
					if(Info.GetTable("t" + names.TableName) != null)
					{
						colID = "ID";
					}
					for(int j = names.Columns.Count - 1; searchID == null && j > 0 && names.Columns[j].DataType != typeof(string); j--)
					{
						if(!r.IsNull(colID == null ? names.Columns[j].ColumnName : colID))
						{
							if(((int)r[colID == null ? names.Columns[j].ColumnName : colID]) > 0)
							{
								searchID = names.Columns[j].ColumnName;
							}
						}
					}
				}
				if(searchID == null) {
					names = null;
				}
				else if(colID == null) {
					colID = searchID;
				}

				TableInfo ti = Info.GetTable("t" + r.Table.TableName);
				for(int i = 0; i < r.Table.Columns.Count; i++)
				{
					Property prop;
					
					// Columns are mapped to properties by caption; non-clean storages resolve them
					// through GetProperty instead of the indexer.
					prop = Info.Clean ? c.Properties[r.Table.Columns[i].Caption] : c.GetProperty(r.Table.Columns[i].Caption);
					if(prop != null)
					{
						// Name prefers a non-empty translated value and falls back to the row's
						// own value; a null row value leaves the property unset.
						if(prop.NameLowerCase.Equals("name"))
						{
							if(names != null)							
							{ 
								DataRow[] nameRow = names.Select("" + searchID + "=" + r[colID]);
								if(nameRow.Length > 0 && !nameRow[0].IsNull("Name") && !StringUtil.IsEmpty(nameRow[0]["Name"].ToString()))
								{ 
									prop.SetValue(o, nameRow[0]["Name"].ToString());
								} 
								else if(!r.IsNull(i))
								{ 
									prop.SetStringValue(o, StringConverter.FromObject(r[i]));
								}
							} 
							else if(!r.IsNull(i))
							{
								prop.SetStringValue(o, StringConverter.FromObject(r[i]));
							}
						} 
						else if(prop.NameLowerCase.Equals("shortsign"))
						{
							if((names != null) && names.Columns.Contains(prop.Name))
							{
								DataRow[] signRow = names.Select(searchID + "=" + r[colID]);
								if(signRow.Length > 0 && !signRow[0].IsNull("ShortSign") && !StringUtil.IsEmpty(signRow[0]["ShortSign"].ToString()))
								{
									prop.SetValue(o, signRow[0]["ShortSign"].ToString());
								} 
								else if(!r.IsNull(i))
								{
									prop.SetStringValue(o, StringConverter.FromObject(r[i]));
								}
							} 
							else if(!r.IsNull(i))
							{
								prop.SetStringValue(o, StringConverter.FromObject(r[i]));
							}
						}
						else if(prop.Type == typeof(string) && names != null && ti != null && ti.ColumnNamesToTranslate.Contains(prop.Name) && names.Columns.Contains(prop.Name))
						{
							DataRow[] cRow = names.Select("" + searchID + "=" + r[colID]);
							if(cRow.Length > 0 && !cRow[0].IsNull(prop.Name) && !StringUtil.IsEmpty(cRow[0][prop.Name].ToString()))
							{
								prop.SetValue(o, cRow[0][prop.Name].ToString());
							}
							else if(!r.IsNull(i))
							{
								prop.SetStringValue(o, StringConverter.FromObject(r[i])); 
							} 
							else
							{
								prop.SetValue(o, null);
							}
						}
						else if(prop.Type == typeof(string))
						{
							if(r.IsNull(i))
							{
								prop.SetValue(o, null);
							}
							else
							{
								prop.SetStringValue(o, StringConverter.FromObject(r[i]));
							}
						}
						else if(!r.IsNull(i))
						{
							// Enums come from an int column. Flags values are printed with "F" and
							// parsed back, and other values are resolved by name, so an int with
							// no matching name leaves the property at its default.
							if(prop.IsEnum) {
								int j = (int)r[i];
								string s = prop.IsFlags ? System.Enum.Format(prop.Type, j, "F") : System.Enum.GetName(prop.Type, j);
								if (!StringUtil.IsEmpty(s)) {
									prop.SetValue(o, System.Enum.Parse(prop.Type, s, true));
								}
							}
							else {
								prop.SetStringValue(o, StringConverter.FromObject(r[i]));
							}
						}
					}
				}
				
				// Each newly built object goes into the global cache or the per-call cache,
				// whichever is in use.
				if(useGlobalCache) {
					CacheObject(o);
				}
				else if(!tempCache.Contains(key)) {
					tempCache.Add(key, o);
				}
				
				return o;										
			}
			return null;
		}

		/// <summary>
		/// Create all child objects for an object
		/// </summary>
		/// <param name="query"></param>
		/// <param name="parent"></param>
		/// <param name="tempCache"></param>
		/// <param name="useGlobalCache"></param>
		private void createChildren(Query query, Object parent, Hashtable tempCache, bool useGlobalCache)
		{
			// Attaches the objects of a filled child query to one parent and recurses into the
			// child query's own sub queries. The parent property is found by the result DataSet's
			// name, which FillQuery set to the property name. Rows are matched by a column named
			// "<ParentClass>ID" when it is present, and otherwise by the column that
			// Info.ObjectNames maps for the lower-case class name plus "id". For example, parent
			// Order 7 and rows with OrderID 7, 7 and 8 add the first two objects to Order's list
			// property, while an object property keeps the last match.
			if(query.Result == null) {
				return;
			}

			Class clazz = parent.Class;
			Property pp = clazz.Properties[query.Result.DataSetName.ToLower()];
			ObjectList list = null;
			if(query.GetParentQuery() != null && clazz != null && pp != null)
			{
				string pkParent = clazz.Name + "ID";
				string pkFk = null;

				bool fromMN = query.Result.Tables[0].Columns.Contains(pkParent);
				if(!fromMN) {
					object o = Info.ObjectNames[clazz.NameLowerCase + "id"];
					if(o != null) {
						pkFk = o.ToString();
					}
				}
				DataTable dt = query.Result.Tables[0];
				Class qClazz = Factory.GetClass(query.ObjectName);
				//build all objects		
				for(int i=0;i<dt.Rows.Count;i++)
				{
					if(fromMN)
					{
						if(dt.Rows[i][pkParent].ToString().Equals(parent.ID.ToString()))
						{
							Object o = createObject(dt.Rows[i], tempCache, qClazz, useGlobalCache);
							// The list is read from the parent property and must already exist;
							// with a null list, matching rows are built but not attached.
							if(pp.IsObjectList) {
								list = (ObjectList)pp.GetValue(parent);
							}

							if(pp.IsObject) {
								pp.SetValue(parent, o);
							}
							else if(pp.IsObjectList && list != null) {
								list.Add(o);
							}
							
							//build childobjects
							for(int k = 0; k < query.SubQueries.Count; k++) {
								Query query2 = (Query)query.SubQueries[k];
								createChildren(query2, o, tempCache, useGlobalCache);
							}
						}
					}
					else
					{
						if(dt.Rows[i][pkFk].ToString().Equals(parent.ID.ToString()))
						{							
							Object o = createObject(dt.Rows[i], tempCache, qClazz, useGlobalCache);
							if(pp.IsObjectList) {
								list = (ObjectList)pp.GetValue(parent);
							}

							if(pp.IsObject) {
								pp.SetValue(parent, o);
							}
							else if(pp.IsObjectList && list != null) {
								list.Add(o);
							}

							//build childobjects
							for(int k = 0; k < query.SubQueries.Count; k++) {
								Query query2 = (Query)query.SubQueries[k];
								createChildren(query2, o, tempCache, useGlobalCache);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Create the objects of a filled query (query.Result) including
		/// all their child objects.
		/// </summary>
		/// <param name="query"></param>
		/// <param name="useGlobalCache"></param>
		/// <returns></returns>
		private ObjectList createObjectList(Query query, bool useGlobalCache)
		{
			// One tempCache is created per call and shared across the whole tree, so objects are
			// deduplicated only within this result. Each root row is built first, and then each
			// sub query attaches its children to it.
			Class co = Factory.GetClass(query.ObjectName);
			
			ObjectList ol = new ObjectList();
			Hashtable tempCache = new Hashtable();
			
			DataTable dt = query.Result.Tables[0];
			for(int i=0;i<dt.Rows.Count;i++)
			{
				Object o = createObject(dt.Rows[i], tempCache, co, useGlobalCache);
				for(int j=0;j<query.SubQueries.Count;j++)
				{
					Query subQ = (Query)query.SubQueries[j];
					createChildren(subQ, o, tempCache, useGlobalCache);
				}
				ol.Add(o);
			}
			return ol;
 		}

		/// <summary>
		/// Database host.
		/// </summary>
		private string host = "";
		/// <summary>
		/// Database host.
		/// </summary>
		public string Host
		{
			get { return host; }
			set	{ host = value;	}
		}

		

		/// <summary>
		/// Database user.
		/// </summary>
		private string userName = "";
		/// <summary>
		/// Database user.
		/// </summary>
		public string UserName
		{
			get	{return userName;}
			set	{userName = value;}
		}

		
		/// <summary>
		/// Database password.
		/// </summary>
		private string passWord = "";
		/// <summary>
		/// Database password.
		/// </summary>
		public string PassWord
		{
			get	{return passWord;}
			set	{passWord = value;}
		}


		/// <summary>
		/// DB-Catalog.
		/// </summary>
		private string catalog = "";
		/// <summary>
		/// DB-Catalog.
		/// </summary>
		public string Catalog
		{
			get	{ return catalog;}
			set	{ catalog = value;}
		}
		
		protected string ConnectionString 
		{
			get 
			{ 
				// Returns null when there is no configuration or when the setting is empty.
				if(config == null) {
					return null;
				}
				string s = this.config.GetValue("connection-string");
				if(s.Equals("")) {
					return null;
				}
				return s; 
			}
		}

		/// <summary>
		/// Format-Parameter for DateTimes in a read/select-Context
		/// </summary>
		protected string QueryDateTimeFormat
		{
			get
			{ 
				// In a .NET custom date format, backslash-escaped quotes are written literally, so
				// the default yields a single-quoted day.month.year hour:minute:second.millisecond
				// literal. FormatValue emits the formatted date without adding delimiters, so a
				// configured format has to include them as well.
				if(this.config == null) {
					return "\\'dd.MM.yyyy HH:mm:ss.fff\\'";
				}
				string s = this.config.GetValue("query-datetime-format");
				if(s.Equals("")) {
					return "\\'dd.MM.yyyy HH:mm:ss.fff\\'";
				}
				return s; 
			}
		}
		
		/// <summary>
		/// Delimiter for Strings (normaly "'") in a read/select-Context
		/// </summary>
		protected string QueryStringDelimiter
		{
			get
			{ 
				// As with every setting in this group, a missing configuration or an empty value
				// falls back to the default.
				if(this.config == null) {
					return "'";
				}
				string s = this.config.GetValue("query-string-delimiter");
				if(s.Equals("")) {
					return "'";
				}
				return s; 
			}
		}
		
		/// <summary>
		/// Delimiter for DateTimes (normaly "'") in a read/select-Context
		/// </summary>
		protected string QueryDateTimeDelimiter
		{
			get
			{ 
				if(this.config == null) {
					return "'";
				}
				string s = this.config.GetValue("query-datetime-delimiter");
				if(s.Equals("")) {
					return "'";
				}
				return s; 
			}
		}
		
		/// <summary>
		/// Replacement for StringDelimiter if e.g. "'" is also normal part of a string.
		/// </summary>
		protected string QueryStringDelimiterReplacement
		{
			get
			{ 
				// Used by FormatQueryValue for strings; FormatValue doubles apostrophes directly
				// instead of reading this setting.
				if(this.config == null) {
					return "''";
				}
				string s = this.config.GetValue("query-string-delimiter-replacement");
				if(s.Equals("")) {
					return "''";
				}
				return s; 
			}
		}
		
		/// <summary>
		/// Format for DateTimes in an insert/update-Context
		/// </summary>
		protected string SaveDateTimeFormat
		{
			get
			{ 
				if(this.config == null) {
					return "\\'dd.MM.yyyy HH:mm:ss.fff\\'";
				}
				string s = this.config.GetValue("save-datetime-format");
				if(s.Equals("")) {
					return "\\'dd.MM.yyyy HH:mm:ss.fff\\'";
				}
				return s; 
			}
		}
		
		/// <summary>
		/// Delimiter for DateTimes in an insert/update-Context
		/// </summary>
		protected string SaveDateTimeDelimiter
		{
			get
			{ 
				if(this.config == null) {
					return "'";
				}
				string s = this.config.GetValue("save-datetime-delimiter");
				if(s.Equals("")) {
					return "'";
				}
				return s; 
			}
		}
		
		/// <summary>
		/// Delimiter for Strings in an insert/update-Context
		/// </summary>
		protected string SaveStringDelimiter
		{
			get
			{ 
				if(this.config == null) {
					return "'";
				}
				string s = this.config.GetValue("save-string-delimiter");
				if(s.Equals("")) {
					return "'";
				}
				return s; 
			}
		}
		
		/// <summary>
		/// Replacement for StringDelimiter if e.g. "'" is also normal part of a string.
		/// </summary>
		protected string SaveStringDelimiterReplacement
		{
			get
			{ 
				if(this.config == null) {
					return "''";
				}
				string s = this.config.GetValue("save-string-delimiter-replacement");
				if(s.Equals("")) {
					return "''";
				}
				return s; 
			}
		}

		/// <summary>
		/// Configuration element.
		/// </summary>
		private ConfigElement config;
		/// <summary>
		/// Subconfiguration for Storage.
		/// </summary>
		[DoNotSerialize(true)]
		public ConfigElement Config {
			// Setting Config does not reload the dialect; GetNewInstance calls InitDialect after
			// assigning it.
			get {return config;}
			set {config = value; }
		}

		/// <summary>
		/// a factory which can be used while constructing objects 
		/// in selects. 
		/// </summary>
		/// <value>The factory.</value>
		Factory factory;

		/// <summary>
		/// storage needs a factory which can instantiate the 
		/// object with its member. the factory will be used
		/// for instantiating selected data
		/// </summary>
		/// <value>The factory.</value>
		public Factory Factory
		{
			// The factory is created on first use and handed to the report storage as well, so
			// both storages resolve classes through the same factory; the setter keeps them in
			// step too. The archive storage is not updated here.
			get
			{
				if(factory == null) {
					factory = new Factory();
					if(reportStorage != null) {
						reportStorage.Factory = factory;
					}
				}
				return factory;
			}
			set
			{
				factory = value;
				if(reportStorage != null) {
					reportStorage.Factory = value;
				}
			}
		}
		
		/// <summary>
		/// Detailed information about storage core objects
		/// </summary>
		StorageInfo info;
		/// <summary>
		/// detailed information about the connected storage.
		/// </summary>
		/// <value>The info.</value>
		public StorageInfo Info
		{
			// Calls ReadInfo when no info is set yet and then returns info, which is still null if
			// ReadInfo did not set it.
			get {
				if(info == null) {
					ReadInfo();
				}
				return info;
			}
			set {info = value;}
		}

		/// <summary>
		/// Returns the report storage if it is up 'n running, otherwise this storage.
		/// </summary>
		/// <returns>the storage to use for reports</returns>
		public Storage GetReportStorage()
		{
			// Each call checks the state table through testReportStorage, which opens and closes
			// this storage. Falls back to this storage when the report storage is missing or not
			// healthy.
			if(reportStorage == null || !testReportStorage()) {
				return this;
			}
			return reportStorage;
		}

		/// Storage used for processing 
		/// reports.
		internal Storage reportStorage = null;

		/// <summary>
		/// If the report-storage is down, the db has not been updated
		/// for some time now, etc.
		/// </summary>
		/// <returns>whether the report storage is running properly</returns>
		public bool UpdateReportStorageState()
		{

			// Compares the seconds since LastCheck in this storage's tReportStorageState with the
			// same figure read from the report storage. Only a single non-null row whose figure
			// equals the report storage's and is below 300 sets State to 1 and returns true;
			// anything else sets State to 0 and returns false. Both branches stamp LastCheck with
			// the current time. For example, 42 seconds on both sides gives true, while an
			// unreachable report storage reports int.MaxValue, which fails the below-300 test.
			if(reportStorage == null) {
				return false;
			}
			
			int reportLastCheck = getReportStorageLastCheck();

			// This storage is closed again whether the check succeeds or throws.
			try {
				this.Open();
				DataTable dt = CreateDataTable(
					"testreportstorage", 
					"SELECT DATEPART(hh, GetDate() - LastCheck) * 3600 + " +
					"DATEPART(mi, GetDate() - LastCheck) * 60 + " +
					"DATEPART(s, GetDate() - LastCheck), State FROM tReportStorageState");
				if(dt.Rows.Count == 1 && 
					!dt.Rows[0].IsNull(0) && 
					!dt.Rows[0].IsNull(1) && 
					(reportLastCheck == (int)dt.Rows[0][0]) && 
					(int)dt.Rows[0][0] < 300) {
					this.ExecuteCommand("UPDATE tReportStorageState SET LastCheck = GETDATE(), State = 1");
				}
				else {
					this.ExecuteCommand("UPDATE tReportStorageState SET LastCheck = GETDATE(), State = 0");
					return false;
				}
				return true;
			}
			catch(Exception e) {
				throw e;
			}
			finally {
				this.Close();
			}
		}
		
		/// <summary>
		/// Returns true, if there is a reportStorage and if it looks fine
		/// 
		/// latest fix-check is within the last 180 seconds and
		/// the recorded status has been "OK" in the last check also.
		/// </summary>
		private bool testReportStorage()
		{
			// Reads the same state row from this storage. Healthy means exactly one row without
			// nulls, less than 180 seconds since LastCheck, and State 1; for example, 200 seconds
			// with State 1 gives false. Any error is logged and treated as unhealthy, and the
			// storage is closed in every case.
			if(reportStorage == null) {
				return false;
			}
			
			int lastCheck = 1000;
			int state = 0;
			
			//go and check the database
			try {
				this.Open();
				DataTable dt = CreateDataTable("testreportstorage", "SELECT " +
					"DATEPART(hh, GetDate() - LastCheck) * 3600 + " +
					"DATEPART(mi, GetDate() - LastCheck) * 60 + " +
					"DATEPART(s, GetDate() - LastCheck), State FROM tReportStorageState");
				if(dt.Rows.Count != 1 || dt.Rows[0].IsNull(0) || dt.Rows[0].IsNull(1)) {
					Logger.Log("Report-Storage: Could not read State. The table tReportStorageState has to contain 1 record with no NULL-Values", LoggerLevel.Error);
					return false;
				}
			
				lastCheck = (int)dt.Rows[0][0];
				state = (int)dt.Rows[0][1];
				return lastCheck < 180 && state == 1;
			}
			catch(Exception e) {
				this.Logger.Log("Report-Storage: Could not read State", e);
				return false;
			}
			finally {
				this.Close();
			}
		}
	
		/// <summary>
		/// Returns the seconds since LastCheck in the report storage, with the day part included;
		/// int.MaxValue is returned when there is no report storage, when an error occurs, or when
		/// the value is null.
		/// </summary>
		private int getReportStorageLastCheck()
		{
			if(reportStorage == null) {
				return int.MaxValue;
			}
			int lastCheck = int.MaxValue;
			try {
				reportStorage.Open();
				lastCheck = (int)reportStorage.ReadScalar("SELECT " +
					"DATEPART(dy, GetDate() - LastCheck) * 86400 + " +
					"DATEPART(hh, GetDate() - LastCheck) * 3600 + " +
					"DATEPART(mi, GetDate() - LastCheck) * 60 + " +
					"DATEPART(s, GetDate() - LastCheck) FROM tReportStorageState", int.MaxValue);
			}
			catch(Exception e) {
				Logger.Log("Report-Storage: could not retrieve LastCheck from ReportStorage", e);
				return int.MaxValue;
			}
			finally {
				reportStorage.Close();
			}
			return lastCheck;
		}

		/// <summary>
		/// Copy instance of a storage
		/// </summary>
		/// <returns>a new instance of the current storage</returns>
		public Storage GetNewInstance()
		{
			// The copy shares Config, Info, langIds, Factory, Logger and the trace listener by
			// reference, so changes to these objects are seen by both storages. InitDialect runs
			// explicitly because the dialect field is not copied. The report copy is a new
			// instance of the report storage's own type; it keeps the logger it was created with
			// but takes the same file name. The archive copy is created with this storage's
			// CreateInstance and receives this storage's trace listener.
			Storage s = CreateInstance();
			s.Config = Config;
			s.Info = Info;
			s.langIds = langIds;
			s.Factory = Factory;
			s.Logger = Logger;
			s.StorageTraceListener = StorageTraceListener;
			s.InitDialect();//don't like it.. but is required...
			if(reportStorage != null) {
				s.reportStorage = reportStorage.CreateInstance();
				s.reportStorage.Config = reportStorage.Config;
				s.reportStorage.Info = reportStorage.Info;
				s.reportStorage.Factory = Factory;
				s.reportStorage.Logger.FileName = reportStorage.Logger.FileName;
				s.reportStorage.StorageTraceListener = reportStorage.StorageTraceListener;
				s.reportStorage.InitDialect();
			}
			if(Archive != null) {
				s.Archive = CreateInstance();
				s.Archive.Config = Archive.Config;
				s.Archive.Info = Archive.Info;
				s.Archive.Factory = Factory;
				s.Archive.Logger.FileName = Archive.Logger.FileName;
				s.Archive.StorageTraceListener = StorageTraceListener;
				s.Archive.InitDialect();
			}
			return s;
		}

		public void LoadAdditionalProperties(ObjectList ol, string tableName) {
			LoadAdditionalProperties(ol, tableName, null);
		}
		
		public void LoadAdditionalProperties(ObjectList ol, string tableName, string hint) {
			// Loads the columns of an additional table, keyed by AID, into the listed objects with
			// one select; for example, ids 3 and 8 with hint "NOLOCK" give "SELECT * FROM tx WITH
			// (NOLOCK) WHERE AID IN (3,8)". Values are applied only when the row count equals the
			// list's count; otherwise a warning is logged and nothing changes. Duplicate IDs in
			// the list make Hashtable.Add throw.
			if(ol.Count == 0) {
				return;
			}
			StringList l = new StringList(true);
			Hashtable ht = new Hashtable();
			foreach(Object o in ol) {
				l.Add(o.ID.ToString());
				ht.Add(o.ID.ToString(), o);
			}
			
			DataTable dt = CreateDataTable("addprop",
				string.Format("SELECT * FROM {0}{2} WHERE AID IN ({1})",
					tableName,
					l.ToString(","),
					StringUtil.IsEmpty(hint) ? "" : string.Format(" WITH ({0})", hint)
				)
			);
			if(dt.Rows.Count == l.Count) {
				foreach(DataColumn dc in dt.Columns) {
					string f = dc.ColumnName.ToLower();
					if(!f.Equals("aid")) {
						// The first row decides whether a column is applied. A column that is null
						// there is skipped for all objects, and a column that is non-null there is
						// copied for all rows, nulls included. changeddate only moves forward,
						// keeping the newer of the loaded and current values.
						if(!dt.Rows[0].IsNull(f)) {
							foreach(DataRow dr in dt.Rows) {
								string s = dr["AID"].ToString();
								if(ht.Contains(s)) {
									Property p = ((Object)ht[s]).Class.Properties[f.ToLower()];
									if(p != null) {
										object o = dr[f];
										if (f == "changeddate") {
											DateTime currentValue = (DateTime)p.GetValue(ht[s]);
											DateTime newValue = (DateTime)o;
											if (newValue > currentValue) {
												p.SetValue(ht[s], o);
											}
										}
										else {
											p.SetValue(ht[s], o);
										}
										
									}
								}
							}
						}
					}
				}
			}
			else {
				logger.Log("Not enough additional records found", LoggerLevel.Warning);
			}
		}

		public void LoadAdditionalProperties(Object o, string tableName) {
			LoadAdditionalProperties(o, tableName, null);
		}
		
		/// <summary>
		/// In this single-object variant, values are applied only when exactly one row comes back,
		/// with the same null and changeddate rules per column; zero rows or several rows log a
		/// warning.
		/// </summary>
		public void LoadAdditionalProperties(Object o, string tableName, string hint) {
			DataTable dt = CreateDataTable("addprop",
				string.Format("SELECT * FROM {0}{2} WHERE AID = {1}",
					tableName,
					o.ID.ToString(),
					StringUtil.IsEmpty(hint) ? "" : string.Format(" WITH ({0})", hint)
				)
			);
			if(dt.Rows.Count == 1) {
				foreach(DataColumn dc in dt.Columns) {
					string f = dc.ColumnName.ToLower();
					if(!f.Equals("aid")) {
						if(!dt.Rows[0].IsNull(f)) {
							object v = dt.Rows[0][f];
							Property p = o.Class.Properties[f.ToLower()];
							if(p != null) {
								if (f == "changeddate") {
									DateTime currentValue = (DateTime)p.GetValue(o);
									DateTime newValue = (DateTime)dt.Rows[0][f];
									if (newValue > currentValue) {
										p.SetValue(o, v);
									}
								}
								else {
									p.SetValue(o, v);
								}
							}
						}
					}
				}
			}
			else if(dt.Rows.Count == 0) {
				logger.Log(string.Format("No additional record found for {0} (ID={1}) in table {2}", o.GetType().Name, o.ID.ToString(), tableName), LoggerLevel.Warning);				
			}
			else if(dt.Rows.Count > 1) {
				logger.Log(string.Format("More than one ({3}) additional records found for {0} (ID={1}) in table {2}", o.GetType().Name, o.ID.ToString(), tableName, dt.Rows.Count), LoggerLevel.Warning);
			}
		}
		
		/// <summary>
		/// Close and open the storage again.
		/// </summary>
		public void ReOpen() {
			this.Close();
			this.Open();
		}

		/// <summary>
		/// Resets the current transaction and closes the storage.
		/// </summary>
		public abstract void ResetTransactionAndClose();
		
		/// <summary>
		/// Delete an object
		/// </summary>
		/// <param name="o"></param>
		public void DeleteObject(Object o) {
			// Deletes only the object's own row by ID; history, children and link-table rows are
			// left as they are.
			Class c = Factory.GetClass(o.GetType().FullName);
			if(c == null)
			{
				throw new StorageSelectException("object '" + o.GetType().FullName + "' not found in factory.");
			}
			TableInfo ti = this.Info.GetTable("t" + c.Name.ToLower());
			if(ti == null)
			{
				throw new StorageSelectException("object '" + o.GetType().FullName + "' not found in storage.");
			}
			StringBuilder sql = new StringBuilder();
			sql.Append("delete from ");
			sql.Append(ti.Name);
			sql.Append(" where ");
			sql.Append(this.Info.Clean ? "ID" : "c5862184");
			sql.Append("=");
			sql.Append(o.ID.ToString());
			this.ExecuteCommand(sql.ToString());
		}
		
		/// <summary>
		/// Delete an objectlist
		/// </summary>
		/// <param name="ol"></param>
		public void DeleteObject(ObjectList ol) {
			for(int i = 0; i < ol.Count; i++) {
				DeleteObject(ol[i]);
			}
		}

		
		/// <summary>
		/// Delete all childobjects of a specific Class
		/// </summary>
		/// <param name="o">Object, whose Properties should be deleted</param>
		/// <param name="propertyName">Name of the specific property; e.g. answer</param>
		public void DeleteChildren(Object o, string propertyName) {
			// For a list property, deletes o's rows in the m:n link table for the element type but
			// leaves the element rows themselves; link tables backed by a factory class are left
			// alone. For an object property, sets the reference column on o's row to null. Only
			// tables, not views, are looked up, and a property without a matching column does
			// nothing.
			TableInfo ti = (TableInfo)this.Info.Tables["t" + o.Class.Name.ToLower()];
			Property p = o.Class.Properties[propertyName];
			if(p != null) {
				//look in MN-Table
				if(p.IsList && p.ObjectListType != null) {
					//look for tables like tObjectName_ClassName
					ColumnInfo ci = ti.FindMNListColumnOf(this.Info.Clean ? "t" + p.ObjectListType.Name : this.Info.ObjectNames["t" + p.ObjectListType.Name.ToLower()].ToString(), Factory);
					if(ci != null) {
						ColumnInfo ci2 = ci.Table.FindSingletonColumnOf(ti.Name);
						if(Factory.GetClass(ci.Table.Name.Substring(1)) != null)
							return;
						StringBuilder sb = new StringBuilder();
						sb.Append("DELETE FROM ");
						sb.Append(ci.Table.Name);
						sb.Append(" WHERE ");
						sb.Append(ci2.Name);
						sb.Append("=");
						sb.Append(o.ID.ToString());
						ExecuteCommand(sb.ToString());
					}
				}
				//look in ObjectTable...
				else if(p.IsObject) {
					ColumnInfo ci = ti.FindSingletonColumnOf(this.Info.Clean ? "t" + p.ValueClass.Type.Name : this.Info.ObjectNames["t" + p.ValueClass.Type.Name.ToLower()].ToString());
					if(ci != null) {
						this.ExecuteCommand("UPDATE " + ti.Name + " SET " + ci.Name + " = null WHERE ID = " + o.ID.ToString());
					}
				}
			}
		}

		public abstract void Dispose();
	}
}
