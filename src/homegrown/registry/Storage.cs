/*
 * Picks a registry root hive from the connection string on Open and releases it on Close, so Open
 * must come before Close. The select, save and delete operations do nothing, and both selects
 * return null.
 */
using System;

using homegrown.data;


namespace homegrown.registry
{
	/// <summary>
	/// Handles storage via the registry.
	/// </summary>
	public class Storage : homegrown.storage.Storage
	{
		public override void Open()
		{
            // Matching ignores case, so "Current_User" selects the current-user hive; a string
            // that matches no case leaves currentKey as it was, which is null before the first
            // Open.
            switch (ConnectionString.ToLower()) {
                case "classes_root":
                    currentKey = Microsoft.Win32.Registry.ClassesRoot;
                    break;

                case "current_config":
                    currentKey = Microsoft.Win32.Registry.CurrentConfig;
                    break;

                case "current_user":
                    currentKey = Microsoft.Win32.Registry.CurrentUser;
                    break;

                case "dyn_data":
                    currentKey = Microsoft.Win32.Registry.DynData;
                    break;

                case "local_machine":
                    currentKey = Microsoft.Win32.Registry.LocalMachine;
                    break;

                case "performance_data":
                    currentKey = Microsoft.Win32.Registry.PerformanceData;
                    break;

                case "users":
                    currentKey = Microsoft.Win32.Registry.Users;
                    break;
            }
		}

		public override void Close()
		{
			// Needs a prior Open with a recognized name, since otherwise currentKey is null; after
			// Close it is null again until the next Open.
			currentKey.Close();
            currentKey = null;
		}


        /// <summary>
        /// Root hive chosen by Open and released by Close.
        /// </summary>
        private Microsoft.Win32.RegistryKey currentKey;
        
		public override homegrown.data.Object SelectObject(string name, string query,
			bool resolveChildren)
		{
            return null;
		}

		public override ObjectList SelectObjects(string name, string query,
			bool resolveChildren)
		{
            return null;
		}

		public override void SaveObject(homegrown.data.Object o, bool saveChildren)
		{
		}

		public override void DeleteObject(string name, string query,
			bool deleteChildren)
		{
		}
	}
}
