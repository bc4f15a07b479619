/*
 * Declares backing up and deleting any number of objects passed as arguments.
 */
using homegrown.data;
using homegrown.reflection;

namespace homegrown.log.backup {
	public interface IBackup {
		void Backup( params object[] objs );
		void Delete( params object[] objs );
	}
}
