using System;

namespace homegrown.server {
	/// <summary>
	/// The user a session or object belongs to; Language picks its translations.
	/// </summary>
	public interface IUser {
		object ID { get; }
		string Language { get; }
	}

	public interface IServer {
	}

	/// <summary>
	/// Returns the instance registered for a type, or null.
	/// </summary>
	public interface IDependencyResolver {
		object GetDependency( Type type );
	}

	/// <summary>
	/// Sets the properties of an object that are marked with the Dependency attribute.
	/// </summary>
	public interface IDependencyFiller {
		void FillDependencies( object obj );
	}

	[Flags]
	public enum CommandExecutionFlags {
		None = 0,
		IsSubCommand = 1,
		UseStorageTransactions = 2
	}

	/// <summary>
	/// Who may run a command and where.
	/// </summary>
	[Flags]
	public enum CommandAvailabilityFlags {
		Anonymous = 1,
		Authenticated = 2,
		Server = 4,
		Client = 8,
		WebServices = 16
	}

	public enum ServerError {
		None,
		SessionOutdated,
		SessionNotFound
	}
}
