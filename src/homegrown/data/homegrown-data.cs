/*
 * Declares shared data-layer types: the supported storage kinds, the logical operators and
 * comparison kinds for conditions, mapped storage error codes, flag sets describing how columns
 * and indexes differ, and a dialect interface. The dialect turns a provider's native error number
 * into a StorageErrorCode and sets the deadlock priority on a storage.
 */
using System;

namespace homegrown.data {
	#region Enums
	public enum StorageType {
		OleDb, 
		Sql, 
		MySql
	}

	/// <summary>
	/// enumerado que devuelve el operador lógico
	/// </summary>
	public enum ConditionOperator { 
		And, 
		Or
	}

	public enum ConditionType {
		GreaterThan,
		LowerThan,
		Equal,
		GreaterThanOrEqual,
		LowerThanOrEqual,
		Contains,
		StartsWith,
		EndsWith,
		Different,
		ContainsNot
	}

	public enum StorageErrorCode {
		GenericError, 
		SyntaxError, 
		InvalidColumnName, 
		InvalidObjectName, 
		AmbiguousColumnName, 
		DeadLock, 
		LockRequestTimeOut, 
		CommandCanceled
	}
	#endregion

	#region Delegates
	/// <summary>
	/// Lets a caller pass any number of objects along with the storage the action runs against.
	/// </summary>
	public delegate void StorageAction( Storage storage, params object[] objs );

	// tipos de diferencia entre objetos
	[Flags]
	public enum DiffColumnFlags {
		/// <summary>
		/// Each member is a separate bit, so several differences combine in one value; for example,
		/// Type | Length is 3.
		/// </summary>
		None = 0,
		Type = 1,
		Length = 2,
		MissingForeignKey = 4,
		MissingPrimaryKey = 8,
		ObsoleteForeignKey = 16,
		ObsoletePrimaryKey = 32,
		DifferingForeinKey = 64
	}

	[Flags]
	public enum DiffIndexFlags {
		/// <summary>
		/// Like DiffColumnFlags, each member is a single bit, so MissingCluster | MissingUnique is
		/// 6.
		/// </summary>
		None = 0,
		DifferingName = 1,
		MissingCluster = 2,
		MissingUnique = 4,
		DifferingFillFactor = 8,
		ObsoleteCluster = 16,
		ObsoleteUnique = 32
	}

	public enum DiffType {
		Matching = 0,
		Missing = 1,
		Obsolete = 2,
		Differing = 4
	}
	#endregion

	#region Interfaces
	public interface IStorageDialect {
		StorageErrorCode MapErrorCode( int nativeError );
		void SetDeadlockPriority( Storage storage, DeadlockPriority priority );
	}

	#endregion

	public enum DeadlockPriority { Low, Normal, High }
}
