using homegrown.text;

namespace homegrown.data
{
	/// <summary>
	/// Summary description for StorageConnection.
	/// </summary>
	public class StorageConnection
	{
		/// <summary>
		/// Has no members yet.
		/// </summary>
		public StorageConnection()
		{
		}
	}
}
