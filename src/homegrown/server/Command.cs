/*
 * Base for server-side commands. Each command carries its Storage, Session and execution flags,
 * and can create, set up and run other commands, either as independent commands or as
 * sub-commands. A sub-command gets the IsSubCommand flag, which turns the storage open/close and
 * transaction helpers into no-ops, so only the outermost command controls the connection and the
 * transaction. Commands serialize to XML through their Class metadata (ToString/Parse) and to
 * bytes through BinSkipSerializer, with property exclusions passed along. The counters, server
 * time and time zone are plain stored values.
 */
#region Using directives

using System;
using homegrown.data;
using homegrown.meta;
using homegrown.reflection;
using homegrown.xml;
using System.Xml;

#endregion

namespace homegrown.server {

	abstract public class Command : homegrown.data.Command {
		/// <summary>
		/// Document from the most recent ToString or Parse call; each call replaces it.
		/// </summary>
		Document doc;
		System.DateTime serverNow;
		int clientCounter = 0;
		int serverCounter = 0;
		private Session session;
		private CommandExecutionFlags executionFlags = CommandExecutionFlags.None;
		/// <summary>
		/// Local UTC offset in whole hours with the sign inverted: at UTC+2, UtcNow - Now is -2
		/// hours, which gives -2.
		/// </summary>
		private int timeZone = (System.DateTime.UtcNow - System.DateTime.Now).Hours;
		private ServerError serverError;
		
		#region :: Constructors ::

		protected Command() {}
		protected Command(CommandExecutionFlags executionFlags) : this() {
			this.ExecutionFlags = executionFlags;
		}

		#endregion

		#region :: Properties ::

		protected CommandExecutionFlags ExecutionFlags {
			get {
				return this.executionFlags;
			}
			set {
				this.executionFlags = value;
			}
		}

		/// <summary>
		/// Read-only. It returns the priority field, which starts at Normal, so a subclass must
		/// override it to run at another priority.
		/// </summary>
		[DoNotSerialize(true)]
		public virtual System.Threading.ThreadPriority Priority {
			get { return this.priority; }
		}

		[DoNotSerialize(true)]
		public Session Session {
			get { return this.session; }
			set { this.session = value; }
		}

		public ServerError ServerError {
			get { return this.serverError; }
			set { this.serverError = value; }
		}

		/// <summary>
		/// True only when Availability includes the Anonymous bit. The default Availability is
		/// Authenticated, so it is false unless a subclass overrides Availability.
		/// </summary>
		[System.ComponentModel.Browsable(false), DoNotSerialize(true)]
		public bool AnonymousAccess {
			get {
				return ((this.Availability & CommandAvailabilityFlags.Anonymous) > 0);
			}
		}

		[DoNotSerialize(true)]
		public virtual CommandAvailabilityFlags Availability {
			get { return CommandAvailabilityFlags.Authenticated; }
		}

		[System.ComponentModel.Browsable(false)]
		public int TimeZone {
			set { this.timeZone = value; }
			get { return this.timeZone; }
		}

		public System.DateTime ServerNow {
			set {this.serverNow = value;}
			get {return this.serverNow;}
		}

		[System.ComponentModel.Browsable(false)]
		public int ClientCounter {
			set {this.clientCounter = value;}
			get {return this.clientCounter;}
		}

		[System.ComponentModel.Browsable(false)]
		public int ServerCounter {
			set {this.serverCounter = value;}
			get {return this.serverCounter;}
		}

		private System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal;

		#endregion
		
		protected Command CreateCommand(Type type) {
			return this.CreateCommand(type.FullName);
		}
		
		protected Command CreateCommand(string commandClassName) {
			return this.InitCommand((Command)Storage.Factory.GetClass(commandClassName).NewObject(), false);
		}
		
		/// <summary>
		/// Copies Storage and Session onto the target. For a sub-command the flags are replaced by
		/// IsSubCommand alone, which drops any flags it had before; otherwise the target's flags
		/// are left unchanged.
		/// </summary>
		protected Command InitCommand(Command command, bool isSubCommand) {
			command.Storage = this.Storage;
			command.Session = this.Session;
			if (isSubCommand) {
				command.executionFlags = CommandExecutionFlags.IsSubCommand;
			}
			return command;
		}

		protected Command ExecuteCommand(Command command, bool closeStorage) {
			return this.ExecuteCommand(command, closeStorage, false);
		}

		/// <summary>
		/// With closeStorage, this command's storage is closed before the child runs and reopened
		/// afterwards. The child shares the same Storage and has no IsSubCommand flag, so its own
		/// open/close and transaction helpers act on that storage. With applyCommandProperties, the
		/// child's State and Message are copied onto this command.
		/// </summary>
		protected Command ExecuteCommand(Command command, bool closeStorage, bool applyCommandProperties) {
			if (closeStorage) {
				this.Storage.Close();
			}
			this.InitCommand(command, false).Execute();
			if (closeStorage) {
				this.Storage.Open();
			}
			if (applyCommandProperties) {
				this.State = command.State;
				this.Message = command.Message;
			}
			return command;
		}

		protected Command ExecuteCommand(string commandClassName, bool closeStorage) {
			return this.ExecuteCommand(this.CreateCommand(commandClassName), closeStorage);
		}

		/// <summary>
		/// Runs the command on this command's storage and session with IsSubCommand set. If
		/// throwExceptionOnError is true and the child ends in CommandState.Error, it throws an
		/// Exception with the child's log entry and message before any properties are copied.
		/// </summary>
		protected Command ExecuteSubCommand(Command command, bool throwExceptionOnError, bool applyCommandProperties) {
			this.InitCommand(command, true).Execute();
			if (throwExceptionOnError && command.State == homegrown.command.CommandState.Error) {
				throw new Exception(string.Format("Error while executing {0}: {1}", command.GetLogEntry(), command.Message));
			}
			if (applyCommandProperties) {
				this.State = command.State;
				this.Message = command.Message;
			}
			return command;
		}

		protected Command ExecuteSubCommand(Command command, bool throwExceptionOnError) {
			return this.ExecuteSubCommand(command, throwExceptionOnError, false);
		}

		/// <summary>
		/// Defaults: throw on error, and don't copy State and Message.
		/// </summary>
		protected Command ExecuteSubCommand(Command command) {
			return this.ExecuteSubCommand(command, true);
		}

		/// <summary>
		/// Default: close this storage before the child runs and reopen it afterwards.
		/// </summary>
		protected Command ExecuteCommand(Command command) {
			return this.ExecuteCommand(command, true);
		}

		protected Command ExecuteCommand(string commandClassName) {
			return this.ExecuteCommand(commandClassName, true);
		}

		/// <summary>
		/// On a sub-command this and the transaction helpers below do nothing, which leaves the
		/// connection and the transaction to the outermost command.
		/// </summary>
		protected void OpenStorage() {
			if ((this.executionFlags & CommandExecutionFlags.IsSubCommand) == 0) {
				this.Storage.Open();
			}
		}

		protected void CloseStorage() {
			if ((this.executionFlags & CommandExecutionFlags.IsSubCommand) == 0) {
				this.Storage.Close();
			}
		}

		/// <summary>
		/// Sets or clears the UseStorageTransactions bit; the checks only skip changes that would
		/// have no effect.
		/// </summary>
		private void setUseStorageTransactions(bool set) {
			if (set && ((this.executionFlags & CommandExecutionFlags.UseStorageTransactions) == 0)) {
				this.executionFlags = this.executionFlags | CommandExecutionFlags.UseStorageTransactions;
			} else if (!set && ((this.executionFlags & CommandExecutionFlags.UseStorageTransactions) == CommandExecutionFlags.UseStorageTransactions)) {
				this.executionFlags = this.executionFlags & ~CommandExecutionFlags.UseStorageTransactions;
			}
		}

		/// <summary>
		/// Without UseStorageTransactions, the transaction is driven by sending SQL text to the
		/// storage; with it, by the storage's own transaction methods. Commit and rollback branch
		/// the same way, so they must see the same flag value as the begin call.
		/// </summary>
		protected void BeginStorageTransaction() {
			if ((this.executionFlags & CommandExecutionFlags.IsSubCommand) == 0) {
				if ((this.executionFlags & CommandExecutionFlags.UseStorageTransactions) == 0) {
					this.Storage.ExecuteCommand("BEGIN TRANSACTION");
				} else {
					this.Storage.BeginTransaction();
				}
			}
		}

		/// <summary>
		/// The flag set here persists, so later parameterless Commit or Rollback calls take the
		/// same path. Passing a different value to them would switch paths in the middle of a
		/// transaction.
		/// </summary>
		protected void BeginStorageTransaction(bool useStorageTransaction) {
			this.setUseStorageTransactions(useStorageTransaction);
			this.BeginStorageTransaction();
		}
		
		protected void CommitStorageTransaction() {
			if ((this.executionFlags & CommandExecutionFlags.IsSubCommand) == 0) {
				if ((this.executionFlags & CommandExecutionFlags.UseStorageTransactions) == 0) {
					this.Storage.ExecuteCommand("COMMIT TRANSACTION");
				} else {
					this.Storage.CommitTransaction();
				}
			}
		}
		
		protected void CommitStorageTransaction(bool useStorageTransaction) {
			this.setUseStorageTransactions(useStorageTransaction);
			this.CommitStorageTransaction();
		}
		
		protected void RollbackStorageTransaction() {
			if ((this.executionFlags & CommandExecutionFlags.IsSubCommand) == 0) {
				if ((this.executionFlags & CommandExecutionFlags.UseStorageTransactions) == 0) {
					this.Storage.ExecuteCommand("ROLLBACK TRANSACTION");
				} else {
					this.Storage.RollbackTransaction();
				}
			}
		}

		protected void RollbackStorageTransaction(bool useStorageTransaction) {
			this.setUseStorageTransactions(useStorageTransaction);
			this.RollbackStorageTransaction();
		}

		public override string ToString() {
			return this.ToString(null);
		}
		
		/// <summary>
		/// Serializes the command through its Class into a new UTF-8 Document, leaves out the named
		/// properties, and returns the XML text. The parameterless overload excludes nothing.
		/// </summary>
		public string ToString(params string[] excludeProperties) {
			this.doc = new Document();
			this.doc.Encoding = "UTF-8";
			doc.AppendChild(this.Class.Serialize(this, this.doc, excludeProperties, null, SerializeFlags.None));
			return doc.Xml;
		}
		
		public virtual string GetLogEntry() {
			return this.GetType().Name;
		}
		
		/// <summary>
		/// Reverse of ToString: loads the XML text and fills this command's properties from the
		/// root element.
		/// </summary>
		public void Parse(string s) {
			this.doc = new Document();
			this.doc.Xml = s;

			this.Class.FillObject(this.doc.DocumentElement, this);
		}
		
		/// <summary>
		/// The server and client forms both delegate to ToByteArray, so overriding one changes only
		/// what is sent to that side.
		/// </summary>
		public virtual byte[] ToServerByteArray(params string[] excludeProperties) {
			return this.ToByteArray(excludeProperties);
		}
		
		public virtual byte[] ToClientByteArray(params string[] excludeProperties) {
			return this.ToByteArray(excludeProperties);
		}
		
		/// <summary>
		/// Produces the binary form through BinSkipSerializer, using the class library's factory as
		/// the reflector; returns null when the command has no Class.
		/// </summary>
		public virtual byte[] ToByteArray(params string[] excludeProperties) {
			if (this.Class != null) {
				BinSkipSerializer bs = new BinSkipSerializer();
				bs.Reflector = this.Class.Library.Factory;
			    return bs.Serialize(this, excludeProperties);
			}
			return null;
		}
	}
}
