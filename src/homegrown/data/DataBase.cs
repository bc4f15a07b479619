using System.Data;

namespace homegrown.data
{
	/// <summary>
	/// Base class for databases.
	/// </summary>
	public abstract class DataBase
	{
		/// <summary>
		/// Connection settings default to empty strings, never null, so subclasses can build
		/// connection strings without null checks.
		/// </summary>
		private string host = "";
		private string userName = "";
		private string passWord = "";
		private string catalog = "";


		/// <summary>
		/// Relational query.
		/// </summary>
		/// <param name="name">Name of the resulting DataTable.</param>
		/// <param name="sql">The select statement.</param>
		/// <returns>The resulting datatable.</returns>
		public abstract DataSet Select(string name,string sql);
		
		/// <summary>
		/// Execute a non relational command.
		/// </summary>
		/// <param name="sql">The sql command.</param>
		/// <returns>The number of rows affected.</returns>
		public abstract int ExecuteCommand(string sql);
		
		/// <summary>
		/// Open the data base connection.
		/// </summary>
		public abstract void Open();
		
		/// <summary>
		/// Close the database connection.
		/// </summary>
		public abstract void Close();
		
		/// <summary>
		/// Gets or sets the host.
		/// </summary>
		/// <value>The host.</value>
		public string Host
		{
			get { return host; }
			set { host = value; }
		}
		
		/// <summary>
		/// Gets or sets the name of the user.
		/// </summary>
		/// <value>The name of the user.</value>
		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}
		
		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		public string Password
		{
			get { return passWord; }
			set { passWord = value; }
		}
		
		/// <summary>
		/// Gets or sets the catalog.
		/// </summary>
		/// <value>The catalog.</value>
		public string Catalog
		{
			get { return catalog; }
			set { catalog = value; }
		}
	}
}
