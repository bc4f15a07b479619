/*
 * Defines a message-only StorageException base and five subclasses for select, save, delete, open
 * and close failures. Callers can catch a single operation's failure or, through the base, any of
 * them.
 */
using System;

namespace homegrown.storage {

	public class StorageException : Exception {
		
		public StorageException(string msg) : base (msg) {}
	}

	public class StorageSelectException : StorageException {
		
		public StorageSelectException(string msg) : base (msg) {}
	}

	public class StorageSaveException : StorageException {
		
		public StorageSaveException(string msg) : base (msg) {}
	}

	public class StorageDeleteException : StorageException {
		
		public StorageDeleteException(string msg) : base (msg) {}
	}

	public class StorageOpenException : StorageException {
		
		public StorageOpenException(string msg) : base (msg) {}
	}
	
	public class StorageCloseException : StorageException {
		
		public StorageCloseException(string msg) : base (msg) {}
	}
}
