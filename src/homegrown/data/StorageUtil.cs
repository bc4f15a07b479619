using System;
using homegrown.text;


namespace homegrown.data
{
	/// <summary>
	/// Summary description for StorageUtil.
	/// </summary>
   public class StorageUtil
   {
      public StorageUtil()
      {
      }

      /// <summary>
      /// Runs an action inside a transaction, committing on success and rolling back on any
      /// exception, which is logged and rethrown.
      /// </summary>
      public static void ExecuteInTransactionContext(StorageAction storageAction, Storage storage, Logger logger, params Object[] objs)
      {
         // storage.CommitTransaction is called if storageAction.Invoke executes successfully, Rollback if an exception is thrown
         bool success = false;
         try
         {
            // A failing BeginTransaction is also logged and then leads to a rollback.
            storage.BeginTransaction();
            storageAction.Invoke(storage, objs);
            success = true; // this stays false in case storageAction.Invoke or any nested call throws an exception
         }
         catch (Exception ex)
         {
            if (logger != null)
            {
               logger.Log(ex.ToString(), LoggerLevel.Error);
            }
            throw;
         }
         finally
         {
            if (success)   
            {
               storage.CommitTransaction();
            }
            else
            {
               // An exception thrown by the rollback replaces the original one.
               storage.RollbackTransaction();
            }
         }
      }
   }
}
