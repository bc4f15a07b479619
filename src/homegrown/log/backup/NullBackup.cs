namespace homegrown.log.backup
{
	/// <summary>
	/// This Backup style disables the backup.
	/// </summary>
	public class NullBackup : IBackup
	{
		/// <summary>
		/// One shared instance; both methods ignore their arguments.
		/// </summary>
		static readonly NullBackup instance = new NullBackup();
		
		public static NullBackup Instance
		{
			get { return instance;}
		}

		public void Backup(params object[] objs)
		{
		}

		public void Delete(params object[] objs)
		{
		}
	}
}
