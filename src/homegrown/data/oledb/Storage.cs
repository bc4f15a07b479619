/*
 * Provides an OleDb-backed database storage. It holds one connection and at most one pending
 * transaction, and every command it builds is enlisted in that transaction while one is pending.
 * The query methods pass SQL through FormatStatement, write it to the trace listener, run it
 * through an OleDbDataAdapter, a reader or a command, and wrap any failure in a StorageException
 * whose error code comes from the Dialect. ReadInfo opens the connection and builds the schema
 * model from the OLE DB schema rowsets and SQL Server system procedures: tables, views, keys,
 * history and language partner tables, and indexes.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using homegrown.xml;
using homegrown.util;
using homegrown.text;

namespace homegrown.data.oledb
    {
    /// <summary>
    /// OleDb implementation of homegrown.data.Storage.
    /// </summary>
    public class Storage : homegrown.data.Storage
        {
        /// <summary>
        /// Created with no connection string. Open copies the configured string in on first use.
        /// Dispose closes the connection and sets this field to null.
        /// </summary>
        OleDbConnection connection = new OleDbConnection();
        /// <summary>
        /// Null means no transaction is pending. BeginTransaction sets it, and CommitTransaction,
        /// RollbackTransaction and ResetTransactionAndClose clear it. CreateCommand reads it, so
        /// every command built while it is set joins the transaction.
        /// </summary>
        OleDbTransaction transaction;

        /// <summary>
        /// Initializes a new instance of the Storage class.
        /// </summary>
        public Storage()
            {
            }

        /// <summary>
        /// Only one transaction may be pending: a second call throws instead of nesting. The
        /// connection must already be open, because OleDbConnection.BeginTransaction fails on a
        /// closed connection.
        /// </summary>
        public override void BeginTransaction()
            {
            if (this.transaction != null)
                {
                throw new StorageException("There is another transaction pending");
                }

            this.transaction = this.connection.BeginTransaction();
            }

        /// <summary>
        /// Builds through the ConfigElement constructor, so any nested archive element also gets
        /// its own Storage.
        /// </summary>
        protected override homegrown.data.Storage CreateInstance(ConfigElement configElement)
            {
            return new Storage(configElement);
            }

        /// <summary>
        /// A timeout of -1 keeps the provider's default CommandTimeout. Any other value is assigned
        /// to CommandTimeout as given.
        /// </summary>
        public override IDbCommand CreateDbCommand(string sql, int timeout)
            {
            if (timeout == -1)
                {
                return this.CreateCommand(sql);
                }
            else
                {
                return this.CreateCommand(sql, timeout);
                }
            }

        /// <summary>
        /// Builds the enlisted command first and then overrides its timeout. CreateDataTable with a
        /// timeout calls this directly.
        /// </summary>
        OleDbCommand CreateCommand(string sql, int timeout)
            {
            OleDbCommand result = CreateCommand(sql);
            result.CommandTimeout = timeout;
            return result;
            }

        /// <summary>
        /// Passing the pending transaction is required: OleDb refuses to execute a command on a
        /// connection that has a pending local transaction unless the command's Transaction is set.
        /// </summary>
        OleDbCommand CreateCommand(string sql)
            {
            if (transaction == null)
                {
                return new OleDbCommand(sql, this.connection);
                }
            else
                {
                return new OleDbCommand(sql, this.connection, transaction);
                }
            }

        /// <summary>
        /// Does nothing when no transaction is pending. Clearing the field after Dispose lets
        /// BeginTransaction start a new one. If Commit throws, the field stays set and
        /// HasTransaction still reports true.
        /// </summary>
        public override void CommitTransaction()
            {
            if (this.transaction != null)
                {
                this.transaction.Commit();
                this.transaction.Dispose();
                this.transaction = null;
                }
            }

        /// <summary>
        /// Indicates if the storage has a transaction
        /// </summary>
        public override bool HasTransaction
            {
            get
                {
                return this.transaction != null;
                }
            }

        /// <summary>
        /// Rollback the pending transaction
        /// </summary>
        public override void RollbackTransaction()
            {
            // Same pattern as CommitTransaction: a no-op without a transaction, otherwise roll
            // back, dispose and clear. If Rollback throws, the field is left set.
            if (this.transaction != null)
                {
                this.transaction.Rollback();
                this.transaction.Dispose();
                this.transaction = null;
                }
            }

        /// <summary>
        /// Checks only for the Open state, then hands this storage to Dialect. The Dialect must be
        /// set, otherwise the call fails with a null reference.
        /// </summary>
        public override void SetDeadlockPriority(DeadlockPriority priority)
            {
            if (this.connection.State != ConnectionState.Open)
                {
                throw new InvalidOperationException("Deadlock priority can only be set for an open storage connection");
                }

            Dialect.SetDeadlockPriority(this, priority);
            }

        /// <summary>
        /// Gets the OleDbConnection that is used to connect to the underlying database
        /// </summary>
        /// <value>The OleDbConnection that is used to connect to the underlying database</value>
        public System.Data.OleDb.OleDbConnection Connection
            {
            get
                {
                return this.connection;
                }
            }

        /// <summary>
        /// Unlike the other query methods, this one does not run sql through FormatStatement. It
        /// traces and executes the text exactly as given, and only when ADO tracing is enabled is
        /// the text written out.
        /// </summary>
        public override void FillDataTable(DataTable dt, string sql)
            {
            if (StorageTraceListener != null && StorageTraceListener.IsADOEnabled)
                {
                StorageTraceListener.TraceListener.WriteLine(sql);
                }

            // The using block disposes the command, and the finally below disposes the adapter, on
            // both success and failure.
            using (OleDbCommand cmd = this.CreateCommand(sql))
                {
                OleDbDataAdapter oa = new OleDbDataAdapter(cmd);
                try
                    {
                    oa.Fill(dt);
                    }
                catch (OleDbException odbce)
                    {
                    // The native error of the first provider error decides the StorageErrorCode.
                    // When the provider reports no errors, 0 is mapped instead.
                    int errorCode = 0;
                    if (odbce.Errors.Count > 0)
                        {
                        errorCode = odbce.Errors[0].NativeError;
                        }
                    this.Logger.Log("ERROR:" + odbce.Message + "(" + sql + ")");
                    throw new StorageException(odbce.Message + "(" + sql + ")", MapErrorCode(errorCode), odbce);
                    }
                catch (Exception e)
                    {
                    this.Logger.Log("ERROR:" + e.Message + "(" + sql + ")");
                    throw new StorageException(e.Message + "(" + sql + ")", e);
                    }
                finally
                    {
                    if (oa != null)
                        {
                        oa.Dispose();
                        }
                    }
                }
            }

        /// <summary>
        /// Open underlying database
        /// </summary>
        public override void Open()
            {
            // Calling this is harmless when the connection is already open, because it only opens
            // from the Closed state. Every failure, including a bad connection string, surfaces as
            // StorageOpenException with the original exception inside.
            try
                {
                // The connection string is taken from the base ConnectionString only while the
                // connection's own string is empty. Later changes to ConnectionString do not reach
                // an already configured connection.
                if (StringConverter.IsEmpty(this.connection.ConnectionString))
                    {
                    this.connection.ConnectionString = this.ConnectionString;
                    }
                if (this.connection.State == ConnectionState.Closed)
                    {
                    this.connection.Open();
                    // Polls in 1 ms steps until the state leaves Connecting, so the method returns
                    // only after the open attempt has settled.
                    while (this.connection.State == ConnectionState.Connecting)
                        {
                        Thread.Sleep(1);
                        }
                    }
                }
            catch (Exception e)
                {
                throw new StorageOpenException("Error while opening database: " + e.Message, e);
                }
            }

        /// <summary>
        /// Drops the transaction reference without committing, rolling back or disposing it.
        /// HasTransaction then reports false and BeginTransaction is allowed again, and the
        /// connection is closed.
        /// </summary>
        public override void ResetTransactionAndClose()
            {
            if (this.transaction != null)
                {
                this.transaction = null;
                }
            this.Close();
            }

        /// <summary>
        /// Close underlying database
        /// </summary>
        public override void Close()
            {
            // Any exception from closing is rethrown as StorageCloseException. Closing an already
            // closed OleDbConnection does not throw.
            try
                {
                this.connection.Close();
                }
            catch (Exception e)
                {
                throw new StorageCloseException("Error while closing database: " + e.Message, e);
                }
            }

        public override void DeleteObject(string name, string query, bool deleteChildren)
            {
            // OleDb has yet no support to delete objects
            }

        /// <summary>
        /// Compares the runtime type name of the cell value with System.DBNull. DataRow returns
        /// DBNull.Value for database nulls, so the value is never a null reference here. A column
        /// name missing from the row makes the indexer throw.
        /// </summary>
        bool IsNull(DataRow r, string colname)
            {
            return r[colname].GetType().ToString().Equals("System.DBNull");
            }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal. For example,
        /// O'Hara becomes O''Hara. A null value stays null, and string concatenation renders it as
        /// empty.
        /// </summary>
        static string EscapeSqlLiteral(string value)
            {
            return value == null ? null : value.Replace("'", "''");
            }

        /// <summary>
        /// The order of steps matters. Tables and views are read before anything looks them up.
        /// Primary keys are marked before GetPrimaryKey is used for language keys. Foreign keys and
        /// indexes come after that, and the connection is closed at the end. Info is replaced with
        /// a fresh StorageInfo on each call. Lookups into Info.Tables always use lowercased names.
        /// </summary>
        protected override void ReadInfo()
            {
            this.Info = new StorageInfo();

            this.Open();
            this.ReadTables();
            this.ReadViews();

            // Languages are loaded only when a table named tlang (in lower case) exists. langIds
            // is cleared first, so a repeated ReadInfo does not mix old entries with new ones.
            TableInfo lang = (TableInfo)this.Info.Tables["tlang"];
            if (lang != null)
                {
                System.Data.DataSet langds = new DataSet("languages");
                this.langIds.Clear();
                // FillDataSet waits while the connection is executing, then runs the query through
                // FormatStatement.
                this.FillDataSet(langds, "lang", "SELECT ID, ShortSign FROM tLang");
                foreach (DataRow row in langds.Tables["lang"].Rows)
                    {
                    // Rows with a null ID or a null ShortSign are skipped, so every entry in
                    // langIds maps a non-null ShortSign to a non-null ID.
                    if (IsNull(row, "ID") == false &&
                        IsNull(row, "ShortSign") == false)
                        {
                        this.langIds.Add(row["ShortSign"], row["ID"]);
                        }
                    }
                }

            // Passing null restrictions returns primary key rows for every table. A composite key
            // gives one row per column, so each of its columns is marked. Rows whose table or
            // column is not in Info are ignored.
            DataTable pks = this.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, null);
            foreach (DataRow keyRow in pks.Rows)
                {
                TableInfo table = (TableInfo)this.Info.Tables[keyRow["TABLE_NAME"].ToString().ToLower()];
                if (table != null)
                    {
                    ColumnInfo col = (ColumnInfo)table.Columns[keyRow["COLUMN_NAME"].ToString().ToLower()];
                    if (col != null)
                        {
                        col.IsPrimaryKey = true;
                        }
                    }
                }

            // History pairing runs only when Info.Clean is true. A table whose name does not end
            // in "history" is paired with the table named after it plus "history". For example,
            // order pairs with orderhistory. The history columns copied into
            // ColumnNamesToInsertInHistoryTable are those that also exist on the base table and do
            // not start with msrepl_.
            foreach (TableInfo t in this.Info.Tables)
                {
                if (this.Info.Clean && !t.Name.ToLower().EndsWith("history"))
                    {
                    t.HistoryTable = (TableInfo)this.Info.Tables[t.Name.ToLower() + "history"];
                    if (t.HistoryTable != null)
                        {
                        foreach (ColumnInfo c in t.HistoryTable.Columns)
                            {
                            if (!c.Name.ToLower().StartsWith("msrepl_") && t.GetColumn(c.Name) != null)
                                {
                                t.ColumnNamesToInsertInHistoryTable.Add(c.Name);
                                }
                            }
                        }
                    }

                // Runs only when at least one language was loaded. A table whose name does not end
                // in "name" looks for a partner table with "name" appended, for example product
                // and productname. With a partner, the table's primary key becomes a language key.
                // Extended support also needs HasLanguageSupport and a shortsign column on both
                // tables. Without a partner, any language keys are cleared.
                if (langIds.Count > 0 && t.Name.ToLower().EndsWith("name") == false)
                    {
                    TableInfo langTable = (TableInfo)this.Info.Tables[t.Name.ToLower() + "name"];
                    if (langTable != null)
                        {
                        t.LanguageKeys.Add(t.GetPrimaryKey());
                        t.HasExtendedLanguageSupport = t.HasLanguageSupport && langTable.Columns["shortsign"] != null && t.Columns["shortsign"] != null;
                        }
                    else
                        {
                        t.LanguageKeys.Clear();
                        t.HasExtendedLanguageSupport = false;
                        }
                    }
                }

            // Each foreign key rowset row covers one column pair. For each row, "PKTable.PKName"
            // is recorded in keyNames, the FK column points to its referenced table, the column
            // joins the FK table's KeyFields, and the FK table is added to the referenced table's
            // ReferencedBy.
            DataTable foreignKeys = this.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, null);
            foreach (DataRow foreignKeyRow in foreignKeys.Rows)
                {
                this.keyNames.Add(foreignKeyRow["PK_TABLE_NAME"].ToString() + "." + foreignKeyRow["PK_NAME"].ToString());
                TableInfo pkTable = (TableInfo)this.Info.Tables[foreignKeyRow["PK_TABLE_NAME"].ToString().ToLower()];
                TableInfo fkTable = (TableInfo)this.Info.Tables[foreignKeyRow["FK_TABLE_NAME"].ToString().ToLower()];
                ColumnInfo foreignKeyColumn = (ColumnInfo)fkTable.Columns[foreignKeyRow["FK_COLUMN_NAME"].ToString().ToLower()];

                foreignKeyColumn.ForeignTable = pkTable;
                fkTable.KeyFields.Add(foreignKeyColumn.Name);

                pkTable.ReferencedBy.Add(fkTable);
                }

                {
                // For each table, sp_mshelpindex is run into a DataTable named after that table,
                // and all of these tables are collected in the DataSet "indexes". The index query
                // is outside the try, so its failure ends ReadInfo with a StorageException. The
                // replinfo query inside the try fails silently and leaves IsReplicated unchanged.
                DataSet indexes = new DataSet("indexes");
                foreach (TableInfo t in this.Info.Tables)
                    {
                    indexes.Tables.Add(CreateDataTable(t.Name, "EXEC sp_mshelpindex @tablename='" + EscapeSqlLiteral(t.Name) + "'"));
                    try
                        {
                        DataTable dt = CreateDataTable("dt", "SELECT replinfo FROM sysobjects WHERE xtype='u' AND name='" + EscapeSqlLiteral(t.Name) + "'");
                        // IsReplicated is set only when exactly one user table row with a non-null
                        // replinfo comes back. Any value whose text is not "0" counts as
                        // replicated.
                        if (dt.Rows.Count == 1 && !dt.Rows[0].IsNull(0))
                            {
                            t.IsReplicated = dt.Rows[0][0].ToString() != "0";
                            }
                        }
                    catch
                        {
                        }
                    }
                // DataSet.GetXml writes a root element named indexes, one element per index row
                // named after its table, and one child element per column. The XPath keeps only
                // rows whose name child does not start with hind_ or _WA.
                Document indexesDoc = Document.LoadText(indexes.GetXml());
                foreach (Element index in indexesDoc.SelectElements("/indexes/*[not(starts-with(name,'hind_')) and not(starts-with(name,'_WA'))]"))
                    {
                    // The row element's name is the table name. Rows whose name does not resolve
                    // to a table in Info are skipped.
                    TableInfo t = (TableInfo)this.Info.Tables[index.Name.ToLower()];
                    if (t != null)
                        {
                        IndexInfo info = new IndexInfo(t);
                        info.Name = index.SelectElement("name").Text;
                        info.FillFactor = StringUtil.ToInt32(index.SelectElement("OrigFillFactor").Text);
                        // Each child element whose name starts with IndCol holds one column name
                        // of the index. Names that match a known column are added in document
                        // order and mark that column as indexed. Unknown names are dropped.
                        foreach (Element idxColElm in index.SelectElements("*[starts-with(name(),'IndCol')]"))
                            {
                            ColumnInfo col = (ColumnInfo)t.Columns[idxColElm.Text.ToLower()];
                            if (col != null)
                                {
                                info.Columns.Add(col);
                                col.HasIndex = true;
                                }
                            }
                        t.Indexes.Add(info);
                        }
                    }
                }

            // Pairs with the Open at the start of ReadInfo.
            this.Close();
            }

        /// <summary>
        /// Builds a plain instance with no configuration and therefore no archive storage.
        /// </summary>
        protected override homegrown.data.Storage CreateInstance()
            {
            return new Storage();
            }

        /// <summary>
        /// Reads base tables only, using the TABLE type restriction; views are handled by
        /// ReadViews. For each table it loads column metadata, maps the OLE DB DATA_TYPE to a CLR
        /// type, keeps the columns sorted by ordinal position, and builds the four comma-separated
        /// field lists.
        /// </summary>
        void ReadTables()
            {
            {
            // The restriction array follows the OLE DB TABLES rowset order: catalog, schema, table
            // name, table type.
            DataTable dataTable = this.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

            foreach (DataRow tableRow in dataTable.Rows)
                {
                TableInfo t = new TableInfo();
                t.Info = this.Info;
                t.Name = IsNull(tableRow, "TABLE_NAME") ? "" : (string)tableRow["TABLE_NAME"];
                // Clean is true when the table name contains no ASCII digit. For example, Customer
                // gives true and T1 gives false.
                this.Info.Clean = t.Name.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' }) == -1;
                t.Schema = IsNull(tableRow, "TABLE_SCHEMA") ? "" : (string)tableRow["TABLE_SCHEMA"];
                // A null creation date becomes DateTime.MinValue, and a null name or schema
                // becomes an empty string.
                t.Created = IsNull(tableRow, "DATE_CREATED") ? DateTime.MinValue : (DateTime)tableRow["DATE_CREATED"];

                StringList fieldsBuilder = new StringList();
                StringList fullFieldsBuilder = new StringList();
                StringList dataFieldsBuilder = new StringList();
                StringList fullDataFieldsBuilder = new StringList();

                {
                // Restricts the COLUMNS rowset by table name only, with catalog and schema left
                // open.
                DataTable columns = this.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, t.Name });

                foreach (DataRow row in columns.Rows)
                    {
                    ColumnInfo c = new ColumnInfo(t);
                    c.Name = (string)row["COLUMN_NAME"];
                    // Length is 0 when the provider reports no maximum character length, as it
                    // does for numeric and date columns.
                    c.Length = IsNull(row, "CHARACTER_MAXIMUM_LENGTH") ? 0 : Convert.ToInt64(row["CHARACTER_MAXIMUM_LENGTH"]);
                    c.IsNullable = (bool)row["IS_NULLABLE"];

                    // Provider types not listed are typed as Object.
                    DBType type = (DBType)row["DATA_TYPE"];
                    switch (type)
                        {
                        case DBType.DBTYPE_BOOL:
                            c.Type = Type.GetType("System.Boolean");
                            break;
                        case DBType.DBTYPE_I2:
                            c.Type = Type.GetType("System.Int16");
                            break;
                        case DBType.DBTYPE_I4:
                            c.Type = Type.GetType("System.Int32");
                            break;
                        case DBType.DBTYPE_I8:
                            c.Type = Type.GetType("System.Int64");
                            break;
                        case DBType.DBTYPE_R4:
                            c.Type = Type.GetType("System.Single");
                            break;
                        case DBType.DBTYPE_R8:
                            c.Type = Type.GetType("System.Double");
                            break;
                        case DBType.DBTYPE_NUMERIC:
                            c.Type = Type.GetType("System.Decimal");
                            break;
                        case DBType.DBTYPE_DATE:
                        case DBType.DBTYPE_DBTIMESTAMP:
                            c.Type = Type.GetType("System.DateTime");
                            break;
                        case DBType.DBTYPE_STR:
                        case DBType.DBTYPE_WSTR:
                            c.Type = Type.GetType("System.String");
                            break;
                        // Binary columns are typed as System.Array, not byte[].
                        case DBType.DBTYPE_BYTES:
                            c.Type = Type.GetType("System.Array");
                            break;
                        case DBType.DBTYPE_GUID:
                            c.Type = Type.GetType("System.Guid");
                            break;
                        default:
                            c.Type = Type.GetType("System.Object");
                            break;
                        }

                    // The ordinal is parsed from its text form, so the provider's numeric type for
                    // ORDINAL_POSITION does not matter.
                    c.OrdinalPostition = int.Parse(row["ORDINAL_POSITION"].ToString());

                    // Insertion sort by ordinal: the new column goes right after the last existing
                    // column with a smaller ordinal. For example, with ordinals [1,3] already
                    // present, a new 2 gives newordinalpos 1 and the list becomes [1,2,3]. A new
                    // column whose ordinal equals an existing one is placed before that column.
                    if (t.Columns.Count == 0)
                        t.Columns.Add(c);
                    else
                        {
                        int newordinalpos = 0;
                        for (int i = 0; i < t.Columns.Count; i++)
                            {
                            ColumnInfo c2 = (ColumnInfo)t.Columns[i];
                            if (c2.OrdinalPostition < c.OrdinalPostition)
                                {
                                newordinalpos = i + 1;
                                }
                            }
                        t.Columns.Insert(newordinalpos, c);
                        }
                    }
                }
                // The table is added to Info only after its columns are complete, so later lookups
                // always see a full column list.
                this.Info.Tables.Add(t);

                for (int i = 0; i < t.Columns.Count; i++)
                    {
                    ColumnInfo c = (ColumnInfo)t.Columns[i];

                    // Fields and FullFields list every column. DataFields and FullDataFields leave
                    // out the key column named by the Clean-dependent literal. For example, a
                    // Clean table Customer with ID and Name gives Fields "ID,Name", FullFields
                    // "Customer.ID,Customer.Name" and DataFields "Name".
                    fieldsBuilder.Add(c.Name);
                    fullFieldsBuilder.Add(t.Name + "." + c.Name);

                    if (c.Name.ToLower().Equals(this.Info.Clean ? "id" : "c5862184") == false)
                        {
                        dataFieldsBuilder.Add(c.Name);
                        fullDataFieldsBuilder.Add(t.Name + "." + c.Name);
                        }
                    }

                t.Fields = fieldsBuilder.ToString(",");
                t.DataFields = dataFieldsBuilder.ToString(",");
                t.FullFields = fullFieldsBuilder.ToString(",");
                t.FullDataFields = fullDataFieldsBuilder.ToString(",");
                }
            }
            }

        /// <summary>
        /// Takes an exclusive sp_getapplock owned by the transaction, so it must run while a
        /// transaction is pending; the lock lasts until Release or until that transaction ends. The
        /// timeout is sp_getapplock's LockTimeout in milliseconds. The identifier is escaped inside
        /// the SQL, and the error messages show it raw.
        /// </summary>
        public override void Lock(string identifier, int timeout)
            {
            int errorCode = (int)this.ReadScalar(String.Format("DECLARE @result int; EXEC @result=sp_getapplock @Resource='{0}', @LockMode='Exclusive', @LockOwner='Transaction', @LockTimeout={1}; SELECT @result", EscapeSqlLiteral(identifier), timeout), -1000);
            // The codes -1, -2, -3 and -999 each throw with their own message. Granted results (0
            // or 1) and any other value fall through to default without error.
            switch (errorCode)
                {
                case -1:
                    throw new StorageException(String.Format("Could not acquire lock for {0}: The lock request timed out", identifier));
                case -2:
                    throw new StorageException(String.Format("Could not acquire lock for {0}: The lock request was canceled", identifier));
                case -3:
                    throw new StorageException(String.Format("Could not acquire lock for {0}: The lock request was choosen as a deadlock victim", identifier));
                case -999:
                    throw new StorageException(String.Format("Could not acquire lock for {0}: Parameter validation violation or other error", identifier));
                default:
                    break;
                }
            }

        /// <summary>
        /// Uses the same Transaction owner as Lock, so it must run inside the same pending
        /// transaction. The affected row count returned by ExecuteCommand is ignored.
        /// </summary>
        public override void Release(string identifier)
            {
            this.ExecuteCommand(String.Format("EXEC sp_releaseapplock @Resource='{0}', @LockOwner='Transaction'", EscapeSqlLiteral(identifier)));
            }

        /// <summary>
        /// Returns the first column of the first row, or null when there are no rows. This method
        /// traces under the Command switch, while the adapter-based methods trace under the ADO
        /// switch.
        /// </summary>
        public override object ReadScalar(String sql)
            {
            string newSql = this.FormatStatement(sql);

            using (OleDbCommand cmd = CreateCommand(newSql))
                {
                if (StorageTraceListener != null && StorageTraceListener.IsCommandEnabled)
                    {
                    StorageTraceListener.TraceListener.WriteLine(newSql);
                    }
                try
                    {
                    return cmd.ExecuteScalar();
                    }
                catch (OleDbException odbce)
                    {
                    int errorCode = 0;
                    if (odbce.Errors.Count > 0)
                        {
                        errorCode = odbce.Errors[0].NativeError;
                        }
                    this.Logger.Log("ERROR:" + odbce.Message + "(" + newSql + ")");
                    throw new StorageException(odbce.Message + "(" + newSql + ")", MapErrorCode(errorCode), odbce);
                    }
                catch (Exception e)
                    {
                    this.Logger.Log("ERROR:" + e.Message + "(" + newSql + ")");
                    throw new StorageException(e.Message + "(" + newSql + ")", e);
                    }
                }
            }

        /// <summary>
        /// Gets an IDataReader that matches the passed in sql string
        /// </summary>
        public override IDataReader GetReader(string sql)
            {
            // The command cannot sit in a using block because the reader outlives this method. The
            // returned wrapper disposes the command together with the reader, so callers must
            // dispose the reader. On failure the command is disposed here before the exception is
            // wrapped.
            string newSql = this.FormatStatement(sql);

            OleDbCommand cmd = CreateCommand(newSql);
            if (StorageTraceListener != null && StorageTraceListener.IsADOEnabled)
                {
                StorageTraceListener.TraceListener.WriteLine(newSql);
                }

            try
                {
                OleDbDataReader rdr = cmd.ExecuteReader();
                return new DisposePassThroughDataReader(rdr, cmd);
                }
            catch (OleDbException odbce)
                {
                cmd.Dispose();
                int errorCode = 0;
                if (odbce.Errors.Count > 0)
                    {
                    errorCode = odbce.Errors[0].NativeError;
                    }
                this.Logger.Log("ERROR:" + odbce.Message + "(" + newSql + ")");
                throw new StorageException(odbce.Message + "(" + newSql + ")", MapErrorCode(errorCode), odbce);
                }
            catch (Exception e)
                {
                cmd.Dispose();
                this.Logger.Log("ERROR:" + e.Message + "(" + newSql + ")");
                throw new StorageException(e.Message + "(" + newSql + ")", e);
                }
            }

        /// <summary>
        /// This will string wrap the connection (a passthrough of course) to the actual <see cref="IDataReader"/>. 
        /// It's only purpose will be to dispose the responsible command (a <see cref="IDbCommand"/>)
        /// </summary>
        private class DisposePassThroughDataReader : IDataReader
            {
            private readonly IDataReader _innerDataReader;
            private readonly IDbCommand _responsibleCommand;

            public DisposePassThroughDataReader(IDataReader innerDataReader, IDbCommand responsibleCommand)
                {
                _innerDataReader = innerDataReader;
                _responsibleCommand = responsibleCommand;
                }

            /// <summary>
            /// The reader is disposed before its command, and both always happen together. Close
            /// only closes the reader and leaves the command undisposed.
            /// </summary>
            public void Dispose()
                {
                _innerDataReader.Dispose();
                _responsibleCommand.Dispose();
                }

            public string GetName(int i)
                {
                return _innerDataReader.GetName(i);
                }

            public string GetDataTypeName(int i)
                {
                return _innerDataReader.GetDataTypeName(i);
                }

            public Type GetFieldType(int i)
                {
                return _innerDataReader.GetFieldType(i);
                }

            public object GetValue(int i)
                {
                return _innerDataReader.GetValue(i);
                }

            public int GetValues(object[] values)
                {
                return _innerDataReader.GetValues(values);
                }

            public int GetOrdinal(string name)
                {
                return _innerDataReader.GetOrdinal(name);
                }

            public bool GetBoolean(int i)
                {
                return _innerDataReader.GetBoolean(i);
                }

            public byte GetByte(int i)
                {
                return _innerDataReader.GetByte(i);
                }

            public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
                {
                return _innerDataReader.GetBytes(i,fieldOffset,buffer,bufferoffset,length);
                }

            public char GetChar(int i)
                {
                return _innerDataReader.GetChar(i);
                }

            public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
                {
                return _innerDataReader.GetChars(i,fieldoffset,buffer,bufferoffset,length);
                }

            public Guid GetGuid(int i)
                {
                return _innerDataReader.GetGuid(i);
                }

            public Int16 GetInt16(int i)
                {
                return _innerDataReader.GetInt16(i);
                }

            public int GetInt32(int i)
                {
                return _innerDataReader.GetInt32(i);
                }

            public Int64 GetInt64(int i)
                {
                return _innerDataReader.GetInt64(i);
                }

            public float GetFloat(int i)
                {
                return _innerDataReader.GetFloat(i);
                }

            public double GetDouble(int i)
                {
                return _innerDataReader.GetDouble(i);
                }

            public string GetString(int i)
                {
                return _innerDataReader.GetString(i);
                }

            public decimal GetDecimal(int i)
                {
                return _innerDataReader.GetDecimal(i);
                }

            public DateTime GetDateTime(int i)
                {
                return _innerDataReader.GetDateTime(i);
                }

            public IDataReader GetData(int i)
                {
                return _innerDataReader.GetData(i);
                }

            public int FieldCount
                {
                get { return _innerDataReader.FieldCount; }
                }

            public bool IsDBNull(int i)
                {
                return _innerDataReader.IsDBNull(i);
                }

            public object this[int i]
                {
                get { return _innerDataReader[i]; }
                }

            public object this[string name]
                {
                get { return _innerDataReader[name]; }
                }

            public void Close()
                {
                _innerDataReader.Close();
                }

            public DataTable GetSchemaTable()
                {
                return _innerDataReader.GetSchemaTable();
                }

            public bool NextResult()
                {
                return _innerDataReader.NextResult();
                }

            public bool Read()
                {
                return _innerDataReader.Read();
                }

            public int Depth
                {
                get { return _innerDataReader.Depth; }
                }

            public bool IsClosed
                {
                get { return _innerDataReader.IsClosed; }
                }

            public int RecordsAffected
                {
                get { return _innerDataReader.RecordsAffected; }
                }
            }

        /// <summary>
        /// Closes an open connection before disposing it. A second call finds the field null and
        /// does nothing, but any other member that touches the connection after this will fail.
        /// </summary>
        public override void Dispose()
            {
            if (this.connection != null)
                {
                if (this.connection.State == ConnectionState.Open)
                    {
                    this.connection.Close();
                    }
                this.connection.Dispose();
                this.connection = null;
                }
            }

        /// <summary>
        /// Fills an existing DataSet object using the provided SQL string that 
        /// results in a DataTable and stores the resulting DataTable inside the 
        /// provided DataSet.
        /// </summary>
        /// <param name="ds">DataSet object that will receive the responding DataTable</param>
        /// <param name="name">Name to assign to the DataTable in the provided DataSet</param>
        /// <param name="sql">SQL string to match against the appropriate ADO.Net 
        /// provider and execute inside a DataAdapter object to generate a DataTable</param>
        public override void FillDataSet(DataSet ds, string name, string sql)
            {
            // Polls every 1 ms while the connection's state includes the Executing flag, so the
            // fill does not start on a busy connection.
            while ((this.connection.State & ConnectionState.Executing) > 0)
                {
                Thread.Sleep(1);
                }

            string newSql = this.FormatStatement(sql);
            if (StorageTraceListener != null && StorageTraceListener.IsADOEnabled)
                {
                StorageTraceListener.TraceListener.WriteLine(newSql);
                }

            using (OleDbCommand cmd = CreateCommand(newSql))
                {
                OleDbDataAdapter oa = new OleDbDataAdapter(cmd);
                try
                    {
                    // If ds already holds a table named name, the adapter fills that table instead
                    // of creating a new one.
                    oa.Fill(ds, name);
                    }
                catch (OleDbException odbce)
                    {
                    int errorCode = 0;
                    if (odbce.Errors.Count > 0)
                        {
                        errorCode = odbce.Errors[0].NativeError;
                        }
                    this.Logger.Log("ERROR:" + odbce.Message + "(" + newSql + ")");
                    throw new StorageException(odbce.Message + "(" + newSql + ")", MapErrorCode(errorCode), odbce);
                    }
                catch (Exception e)
                    {
                    this.Logger.Log("ERROR:" + e.Message + "(" + newSql + ")");
                    throw new StorageException(e.Message + "(" + newSql + ")", e);
                    }
                finally
                    {
                    oa.Dispose();
                    }
                }
            }

        /// <summary>
        /// Reads views into Info.Views instead of Info.Tables. Columns are appended in rowset order
        /// without the ordinal sort ReadTables uses, and the field lists are built in the same
        /// loop. Info.Clean is read but not set here, so ReadTables must run first.
        /// </summary>
        void ReadViews()
            {
            DataTable views = this.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "VIEW" });

            foreach (DataRow view in views.Rows)
                {
                TableInfo t = new TableInfo();
                t.Info = this.Info;
                t.Name = IsNull(view, "TABLE_NAME") ? "" : (string)view["TABLE_NAME"];
                t.Schema = IsNull(view, "TABLE_SCHEMA") ? "" : (string)view["TABLE_SCHEMA"];
                t.Created = IsNull(view, "DATE_CREATED") ? DateTime.MinValue : (DateTime)view["DATE_CREATED"];

                StringList fieldsBuilder = new StringList();
                StringList fullFieldsBuilder = new StringList();
                StringList dataFieldsBuilder = new StringList();
                StringList fullDataFieldsBuilder = new StringList();

                DataTable columns = this.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, t.Name });

                foreach (DataRow row in columns.Rows)
                    {
                    ColumnInfo c = new ColumnInfo(t);
                    c.Name = (string)row["COLUMN_NAME"];
                    c.IsNullable = (bool)row["IS_NULLABLE"];

                    DBType type = (DBType)row["DATA_TYPE"];
                    c.Length = IsNull(row, "CHARACTER_MAXIMUM_LENGTH") ? 0 : Convert.ToInt64(row["CHARACTER_MAXIMUM_LENGTH"]);

                    // Views map fewer provider types than tables. Types not listed are typed as
                    // Object.
                    switch (type)
                        {
                        case DBType.DBTYPE_BOOL:
                            c.Type = Type.GetType("System.Boolean");
                            break;
                        case DBType.DBTYPE_I2:
                            c.Type = Type.GetType("System.Int16");
                            break;
                        case DBType.DBTYPE_I4:
                            c.Type = Type.GetType("System.Int32");
                            break;
                        case DBType.DBTYPE_I8:
                            c.Type = Type.GetType("System.Int64");
                            break;
                        case DBType.DBTYPE_R4:
                            c.Type = Type.GetType("System.Single");
                            break;
                        case DBType.DBTYPE_R8:
                            c.Type = Type.GetType("System.Double");
                            break;
                        case DBType.DBTYPE_DATE:
                        case DBType.DBTYPE_DBTIMESTAMP:
                            c.Type = Type.GetType("System.DateTime");
                            break;
                        case DBType.DBTYPE_STR:
                        case DBType.DBTYPE_WSTR:
                            c.Type = Type.GetType("System.String");
                            break;
                        default:
                            c.Type = Type.GetType("System.Object");
                            break;
                        }

                    c.OrdinalPostition = int.Parse(row["ORDINAL_POSITION"].ToString());

                    t.Columns.Add(c);

                    fieldsBuilder.Add(c.Name);
                    fullFieldsBuilder.Add(t.Name + "." + c.Name);

                    if (c.Name.ToLower().Equals(this.Info.Clean ? "id" : "c5862184") == false)
                        {
                        dataFieldsBuilder.Add(c.Name);
                        fullDataFieldsBuilder.Add(t.Name + "." + c.Name);
                        }
                    }

                t.Fields = fieldsBuilder.ToString(",");
                t.DataFields = dataFieldsBuilder.ToString(",");
                t.FullFields = fullFieldsBuilder.ToString(",");
                t.FullDataFields = fullDataFieldsBuilder.ToString(",");

                Info.Views.Add(t);
                }
            }

        /// <summary>
        /// Generates a DataSet that contains a DataTable that has the rows representing the 
        /// result of the SQL string.
        /// </summary>
        /// <param name="name">Name to assign to the new DataTable</param>
        /// <param name="sql">SQL string to match against the appropriate ADO.Net 
        /// provider and execute inside a DataAdapter object to generate a DataTable</param>
        /// <returns>A DataSet containing the rows that represent the SQL statment</returns>
        public override DataSet CreateDataSet(string name, string sql)
            {
            // Each call returns a new DataSet holding one table named name. The adapter disposed
            // in finally does not affect the returned DataSet.
            DataSet ds = new DataSet();
            string newSql = this.FormatStatement(sql);
            if (StorageTraceListener != null && StorageTraceListener.IsADOEnabled)
                {
                StorageTraceListener.TraceListener.WriteLine(newSql);
                }

            using (OleDbCommand cmd = CreateCommand(newSql))
                {
                OleDbDataAdapter oa = new OleDbDataAdapter(cmd);
                try
                    {
                    oa.Fill(ds, name);
                    return ds;
                    }
                catch (OleDbException odbce)
                    {
                    int errorCode = 0;
                    if (odbce.Errors.Count > 0)
                        {
                        errorCode = odbce.Errors[0].NativeError;
                        }
                    this.Logger.Log("ERROR:" + odbce.Message + "(" + newSql + ")");
                    throw new StorageException(odbce.Message + "(" + newSql + ")", MapErrorCode(errorCode), odbce);
                    }
                catch (Exception e)
                    {
                    this.Logger.Log("ERROR:" + e.Message + "(" + newSql + ")");
                    throw new StorageException(e.Message + "(" + newSql + ")", e);
                    }
                finally
                    {
                    oa.Dispose();
                    }
                }
            }

        /// <summary>
        /// Unlike CreateDbCommand, there is no check for -1 here: timeout always goes straight to
        /// CommandTimeout.
        /// </summary>
        public DataTable CreateDataTable(string name, string sql, int timeout)
            {
            string newSql = FormatStatement(sql);
            if (StorageTraceListener != null && StorageTraceListener.IsADOEnabled)
                {
                StorageTraceListener.TraceListener.WriteLine(newSql);
                }

            using (OleDbCommand cmd = CreateCommand(newSql, timeout))
                {
                OleDbDataAdapter oa = new OleDbDataAdapter(cmd);
                DataTable dt = new DataTable(name);

                try
                    {
                    oa.Fill(dt);
                    return dt;
                    }
                catch (OleDbException odbce)
                    {
                    int errorCode = 0;
                    if (odbce.Errors.Count > 0)
                        {
                        errorCode = odbce.Errors[0].NativeError;
                        }
                    this.Logger.Log("ERROR:" + odbce.Message + "(" + newSql + ")");
                    throw new StorageException(odbce.Message + "(" + newSql + ")", MapErrorCode(errorCode), odbce);
                    }
                catch (Exception e)
                    {
                    this.Logger.Log("ERROR:" + e.Message + "(" + newSql + ")");
                    throw new StorageException(e.Message + "(" + newSql + ")", e);
                    }
                finally
                    {
                    if (oa != null)
                        {
                        oa.Dispose();
                        }
                    }
                }
            }

        /// <summary>
        /// ReadInfo uses this overload for the index and replinfo queries, so those also pass
        /// through FormatStatement.
        /// </summary>
        public override DataTable CreateDataTable(string name, string sql)
            {
            string newSql = FormatStatement(sql);
            if (StorageTraceListener != null && StorageTraceListener.IsADOEnabled)
                {
                StorageTraceListener.TraceListener.WriteLine(newSql);
                }

            using (OleDbCommand cmd = CreateCommand(newSql))
                {
                OleDbDataAdapter oa = new OleDbDataAdapter(cmd);
                DataTable dt = new DataTable(name);

                try
                    {
                    oa.Fill(dt);
                    return dt;
                    }
                catch (OleDbException odbce)
                    {
                    int errorCode = 0;
                    if (odbce.Errors.Count > 0)
                        {
                        errorCode = odbce.Errors[0].NativeError;
                        }
                    this.Logger.Log("ERROR:" + odbce.Message + "(" + sql + ")");
                    throw new StorageException(odbce.Message + "(" + sql + ")", MapErrorCode(errorCode), odbce);
                    }
                catch (Exception e)
                    {
                    this.Logger.Log("ERROR:" + e.Message + "(" + newSql + ")");
                    throw new StorageException(e.Message + "(" + newSql + ")", e);
                    }
                finally
                    {
                    if (oa != null)
                        {
                        oa.Dispose();
                        }
                    }
                }
            }

        /// <summary>
        /// A null command returns 0 without touching the database. Otherwise the result is
        /// ExecuteNonQuery's affected row count, which is -1 for statements that affect no rows.
        /// </summary>
        public override int ExecuteCommand(string cmd)
            {
            if (cmd == null)
                {
                return 0;
                }

            int affectedRows = -1;
            string newSql = FormatStatement(cmd);

            using (OleDbCommand c = CreateCommand(newSql))
                {
                try
                    {
                    affectedRows = c.ExecuteNonQuery();
                    // Tracing happens only after a successful execution and appends the count, for
                    // example "DELETE FROM t;(3)".
                    if (StorageTraceListener != null && StorageTraceListener.IsCommandEnabled)
                        {
                        StorageTraceListener.TraceListener.WriteLine(String.Format("{0};({1})", newSql, affectedRows));
                        }
                    }
                catch (OleDbException odbce)
                    {
                    int errorCode = 0;
                    if (odbce.Errors.Count > 0)
                        {
                        errorCode = odbce.Errors[0].NativeError;
                        }
                    this.Logger.Log("ERROR:" + odbce.Message + "(" + newSql + ")");
                    throw new StorageException(odbce.Message + "(" + newSql + ")", MapErrorCode(errorCode), odbce);
                    }
                catch (Exception e)
                    {
                    this.Logger.Log("ERROR:" + e.Message + "(" + newSql + ")");
                    throw new StorageException(e.Message + "(" + newSql + ")", e);
                    }
                }
            return affectedRows;
            }

        /// <summary>
        /// Initializes a new instance of the Storage class with the given config element.
        /// </summary>
        /// <param name="e">ConfigElement describing the OleDbStorage</param>
        public Storage(ConfigElement e)
            : base(e)
            {
            // An optional archive child element becomes a second Storage built from that element.
            // An archive inside it would in turn build another, so nested archive elements form a
            // chain.
            Element ae = e.SelectElement("archive");
            if (ae != null)
                {
                this.Archive = new Storage(new ConfigElement(ae.XmlElement));
                }
            }

        /// <summary>
        /// Returns GenericError when no Dialect is set. Otherwise the provider's native error
        /// number is translated by the Dialect.
        /// </summary>
        private StorageErrorCode MapErrorCode(int nativeError)
            {
            if (this.Dialect == null)
                {
                return StorageErrorCode.GenericError;
                }

            return this.Dialect.MapErrorCode(nativeError);
            }
        }
    }
