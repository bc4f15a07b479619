using homegrown.data;

namespace homegrown.storage
{
	/// <summary>
	/// Base of the simple storages: one opened by a connection string that selects, saves and
	/// deletes objects by name and query.
	/// </summary>
	public abstract class Storage
	{
		public string ConnectionString { get; set; }

		public abstract void Open();

		public abstract void Close();

		public abstract homegrown.data.Object SelectObject(string name, string query, bool resolveChildren);

		public abstract ObjectList SelectObjects(string name, string query, bool resolveChildren);

		public abstract void SaveObject(homegrown.data.Object o, bool saveChildren);

		public abstract void DeleteObject(string name, string query, bool deleteChildren);
	}
}
