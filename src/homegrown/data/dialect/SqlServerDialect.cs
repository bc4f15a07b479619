/*
 * Translates SQL Server native error numbers into the storage layer's error codes and sends the
 * deadlock-priority statement.
 */
using System;

namespace homegrown.data.dialect
{
	/// <summary>
	/// MS SQL server specific features.
	/// </summary>
	public class SqlServerDialect: IStorageDialect
	{
		public StorageErrorCode MapErrorCode(int nativeError)
		{
			switch(nativeError)
			{
				case 102:
					return StorageErrorCode.SyntaxError;
				case 207:
					return StorageErrorCode.InvalidColumnName;
				case 208:
					return StorageErrorCode.InvalidObjectName;
				case 209:
					return StorageErrorCode.AmbiguousColumnName;
				case 1205:
					return StorageErrorCode.DeadLock;
				case 1222:
					return StorageErrorCode.LockRequestTimeOut;
				case 3621:
					return StorageErrorCode.CommandCanceled;
			}
			// Any number not listed above falls through to GenericError.
			return StorageErrorCode.GenericError;
		}
		
		public void SetDeadlockPriority(Storage storage,DeadlockPriority priority)
		{
			// The enum name is upper-cased into the statement, so a member named Low would send
			// SET DEADLOCK_PRIORITY LOW.
			storage.ExecuteCommand("SET DEADLOCK_PRIORITY "+priority.ToString().ToUpper());
		}
	}
}
