/*
 * Implements SQL Server storage over a single SqlConnection held for the instance's lifetime. Open
 * reconnects with the inherited ConnectionString, Close closes only an open connection, and both
 * wrap driver errors in the storage exception types. Dispose releases the connection for good.
 * ExecuteCommand and CreateDataSet run SQL directly on the connection. ReadInfo builds the
 * StorageInfo schema by reading user tables, then each table's columns, then foreign keys, between
 * its own Open and Close calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using homegrown.text;
using homegrown.reflection;
using homegrown.xml;

namespace homegrown.data.sql
{
	public class Storage : homegrown.data.Storage
   {
      /// <summary>
      /// Set to null only by Dispose.
      /// </summary>
      private SqlConnection connection = new SqlConnection();

      private Object SelectChild(Object parent, ClassInfo ci)
      {
         return null;
      }

      public override object ReadScalar(string sql)
      {
         return null;
      }

      /// <summary>
      /// Both factory overrides return a new SQL storage with its own fresh connection.
      /// </summary>
      protected override homegrown.data.Storage CreateInstance(homegrown.xml.ConfigElement configElement)
      {
         return new Storage();
      }

      protected override homegrown.data.Storage CreateInstance()
      {
         return new Storage();
      }

      public override System.Data.IDataReader GetReader(string sql)
      {
         return null;
      }

      public override void FillDataSet(System.Data.DataSet ds, string name, string sql)
      {
      }

      public override void FillDataTable(System.Data.DataTable dt, string sql)
      {
      }

      public override void Dispose()
      {
         // The null check makes a second Dispose do nothing.
         if (connection != null)
         {
            if (connection.State == ConnectionState.Open)
            {
               connection.Close();
            }
            connection.Dispose();
            connection = null;
         }
      }

      public override void Lock(string identifier, int timeout)
      {
      }

      public override void Release(string identifier)
      {
      }

      public override void BeginTransaction()
      {
      }

      public override void CommitTransaction()
      {
      }

      public override void RollbackTransaction()
      {
      }

      public override bool HasTransaction
      {
         get
         {
            return false;
         }
      }

      public SqlConnection Connection
      {
         get
         {
            return connection;
         }
      }

      public override void Open()
      {
         // Closing first matters because SqlConnection refuses a new ConnectionString while open.
         // A failure here surfaces as StorageCloseException, since this call sits outside the try.
         Close();
         try
         {
            connection.ConnectionString = ConnectionString;
            connection.Open();
         }
         catch (Exception e)
         {
            // The driver's text goes to AdditionalMessage while Message is the fixed public text,
            // as the two-argument StorageException constructor sets it.
            throw new StorageOpenException(e.Message, e);
         }
      }

      public override void Close()
      {
         try
         {
            // On a closed or never-opened connection this does nothing.
            if (connection.State == ConnectionState.Open)
            {
               connection.Close();
            }
         }
         catch (Exception e)
         {
            throw new StorageCloseException(e.Message, e);
         }
      }

      public override void SetDeadlockPriority(homegrown.data.DeadlockPriority priority)
      {
         // A closed connection is rejected before the work is handed to Dialect with this storage
         // as argument.
         if (connection.State != ConnectionState.Open)
         {
            throw new InvalidOperationException("Deadlock priority can only be set for an open storage connection");
         }
         Dialect.SetDeadlockPriority(this, priority);
      }

      public override void ResetTransactionAndClose()
      {
      }

      public override void DeleteObject(string name, string query, bool deleteChildren)
      {
      }

      public override IDbCommand CreateDbCommand(string sql, int timeout)
      {
         // A timeout of -1 keeps the command's default timeout, as in the OleDb storage.
         SqlCommand sqlCmd = new SqlCommand(sql, connection);
         if (timeout != -1)
         {
            sqlCmd.CommandTimeout = timeout;
         }
         return sqlCmd;
      }

      public override int ExecuteCommand(string cmd)
      {
         // Runs on the current connection with no transaction object set, and returns
         // ExecuteNonQuery's affected-row count.
         SqlCommand sqlCmd = new SqlCommand(cmd, connection);
         try
         {
            return sqlCmd.ExecuteNonQuery();
         }
         catch (Exception e)
         {
            // The SQL text is appended in parentheses to the driver message and kept in
            // AdditionalMessage. For example, message m and command "delete from T" give "m(delete
            // from T)".
            throw new StorageException(e.Message + "(" + cmd + ")", e);
         }
      }

      public override DataTable CreateDataTable(string name, string sql)
      {
         return null;
      }

      public override DataSet CreateDataSet(string name, string sql)
      {
         // Fill opens and closes the connection itself when it is closed, so this works without
         // Open. The result holds one table named name.
         SqlDataAdapter da = new SqlDataAdapter(sql, connection);
         DataSet set = new DataSet();
         try
         {
            da.Fill(set, name);
            return set;
         }
         catch 
         {
            // Any failure yields null instead of an exception, unlike ExecuteCommand, so callers
            // must check the result.
            return null;
         }
      }

      protected override void ReadInfo()
      {
         Info = new StorageInfo();
         Info.Name = connection.Database;
         // ReadInfo opens the connection itself and closes it at the end, so the connection ends
         // up closed even if it was open before.
         Open();
         DataSet tables = new DataSet("schema");
         // Lists user tables from sysobjects, leaving out dtproperties. One TableInfo is built per
         // row.
         SqlDataAdapter adapter = new SqlDataAdapter("select * from sysobjects where xtype='U' and name<>'dtproperties'", connection);
         adapter.Fill(tables, "sysobjects");
         foreach (DataRow row in tables.Tables["sysobjects"].Rows)
         {
            TableInfo table = new TableInfo();
            table.Info = Info;
            table.Name = (string) row["name"];
            StringList columns = new StringList();
            StringList fullColumns = new StringList();
            StringList dataColumns = new StringList();
            StringList fullDataColumns = new StringList();
            DataSet colSet = new DataSet();
            // Columns come from sp_columns with the table name passed as a parameter rather than
            // spliced into the SQL text.
            SqlCommand colCommand = new SqlCommand("exec sp_columns @table_name=@tableName", connection);
            colCommand.Parameters.AddWithValue("@tableName", table.Name);
            SqlDataAdapter colAdapter = new SqlDataAdapter(colCommand);
            colAdapter.Fill(colSet, "cols");
            DataTable cols = colSet.Tables["cols"];
            foreach (DataRow crow in cols.Rows)
            {
               ColumnInfo column = new ColumnInfo(table);
               column.Name = (string) crow["COLUMN_NAME"];
               // NULLABLE is compared as text, so only a value that prints as 1 marks the column
               // nullable.
               column.IsNullable = crow["NULLABLE"].ToString().Equals("1");
               // Codes without a specific case are typed as Object.
               int type = int.Parse(crow["DATA_TYPE"].ToString());
               // The DATA_TYPE code picks the CLR type, and several codes share one type; for
               // example, 6, 3 and 2 all give Double.
               switch (type)
               {
                  case (-7):
                     column.Type = System.Type.GetType("System.Boolean");
                     break;
                  case 5:
                     column.Type = System.Type.GetType("System.Int16");
                     break;
                  case 4:
                     column.Type = System.Type.GetType("System.Int32");
                     break;
                  case (-5):
                     column.Type = System.Type.GetType("System.Int64");
                     break;
                  case 6:
                     column.Type = System.Type.GetType("System.Double");
                     break;
                  case 7:
                     column.Type = System.Type.GetType("System.Single");
                     break;
                  case 3:
                  case 2:
                     column.Type = System.Type.GetType("System.Double");
                     break;
                  case 11:
                     column.Type = System.Type.GetType("System.DateTime");
                     break;
                  case (-9):
                  case 1:
                  case (-8):
                  case 12:
                  case (-1):
                  case (-10):
                     column.Type = System.Type.GetType("System.String");
                     break;
                  case (-6):
                     column.Type = System.Type.GetType("System.Byte");
                     break;
                  case (-2):
                  case (-4):
                  case (-3):
                     column.Type = System.Type.GetType("System.Byte[]");
                     break;
                  case (-11):
                     column.Type = System.Type.GetType("System.Guid");
                     break;
                  case 0:
                  default:
                     column.Type = System.Type.GetType("System.Object");
                     break;
               }
               column.OrdinalPostition = int.Parse(crow["ORDINAL_POSITION"].ToString());

               table.Columns.Add(column);
               columns.Add(column.Name);
               fullColumns.Add(table.Name + "." + column.Name);
               // A column named id in any letter case is left out of the data lists. For example,
               // columns Id, Name and Mail on Users give data columns Name and Mail, and full data
               // columns Users.Name and Users.Mail.
               if (!column.Name.ToLower().Equals("id"))
               {
                  dataColumns.Add(column.Name);
                  fullDataColumns.Add(table.Name + "." + column.Name);
               }
            }
            // The four lists are stored as comma-separated text. Fields and FullFields keep the id
            // column.
            table.Fields = columns.ToString(",");
            table.DataFields = dataColumns.ToString(",");
            table.FullFields = fullColumns.ToString(",");
            table.FullDataFields = fullDataColumns.ToString(",");
            Info.Tables.Add(table);
         }
         // Foreign keys are read only after every table exists, so both ends of a key can be found
         // in Info.Tables.
         for (int i = 0; i < Info.Tables.Count; i++)
         {
            TableInfo table = (TableInfo) Info.Tables[i];
            SqlCommand fkCommand = new SqlCommand("exec sp_foreign_keys_rowset @pk_table_name=@tableName", connection);
            fkCommand.Parameters.AddWithValue("@tableName", table.Name);
            adapter = new SqlDataAdapter(fkCommand);
            // Fill appends to the same fk table on each pass, so rows from earlier tables are read
            // again. Reprocessing them only reassigns the same ForeignTable, and the IndexOf check
            // below keeps each referencing table once in ReferencedBy.
            adapter.Fill(tables, "fk");
            foreach (DataRow row in tables.Tables["fk"].Rows)
            {
               // Tables and columns are looked up by lowercased name. The procedure was asked for
               // keys whose primary table is the current one.
               TableInfo refTable = (TableInfo) Info.Tables[row["PK_TABLE_NAME"].ToString().ToLower()];
               TableInfo fkTable = (TableInfo) Info.Tables[row["FK_TABLE_NAME"].ToString().ToLower()];
               ColumnInfo column = (ColumnInfo) fkTable.Columns[row["FK_COLUMN_NAME"].ToString().ToLower()];
               column.ForeignTable = refTable;
               if (refTable.ReferencedBy.IndexOf(fkTable) == -1)
               {
                  refTable.ReferencedBy.Add(fkTable);
               }
            }
         }
         Close();
      }
   }
}
