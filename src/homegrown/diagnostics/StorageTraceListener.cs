namespace homegrown.diagnostics
{
	using System;
	using System.Diagnostics;

	/// <summary>
	/// Provides functionality to storage trace options.
	/// </summary>
	public class StorageTraceListener : IStorageTraceListener, IDisposable
	{
		#region Contructors

		/// <summary>
		/// Initializes a new instance of the StorageTraceListener class.
		/// </summary>
		/// <param name="traceListener">A TraceListener  used for tracing.</param>
		public StorageTraceListener(TraceListener traceListener)
		{
			if(traceListener == null)
			{
				throw new ArgumentNullException("traceListener");
			}

			this._traceListener = traceListener;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a <see cref="bool"/> value denoting weather or not ADO
		/// tracing is enabled.
		/// </summary>
		public bool IsADOEnabled
		{
			get
			{
				return this._isADOEnabled;
			}
			set
			{
				this._isADOEnabled = value;
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="bool"/> value denoting weather or not Command
		/// tracing is enabled.
		/// </summary>
		public bool IsCommandEnabled
		{
			get
			{
				return this._isCommandEnabled;
			}
			set
			{
				this._isCommandEnabled = value;
			}
		}

		/// <summary>
		/// Gets the underlying TraceListener.
		/// </summary>
		public TraceListener TraceListener
		{
			get
			{
				return this._traceListener;
			}
		}	

		#endregion

		#region Methods

		/// <summary>
		/// Close is the same as Dispose and closes the wrapped listener, which this object then
		/// owns.
		/// </summary>
		public virtual void Close()
		{
			this.Dispose();
		}
		
		/// <summary>
		/// Closes the underlying trace listener.
		/// </summary>
		public virtual void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Guarded so repeated Close or Dispose calls close the listener only once.
			if(!this._disposed)
			{
				// The listener is a managed object and is only touched on explicit disposal, never
				// during finalization.
				if(disposing)
				{
					this.TraceListener.Close();
				}
				this._disposed = true;
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// A <see cref="bool"/> value denoting weather or not ADO tracing is
		/// enabled.
		/// </summary>
		private bool _isADOEnabled;

		/// <summary>
		/// A <see cref="bool"/> value denoting weather or not Command tracing is
		/// enabled.
		/// </summary>
		private bool _isCommandEnabled;

		/// <summary>
		/// The underlying trace listener.
		/// </summary>
		private TraceListener _traceListener;

		/// <summary>
		/// Specifies if the instance has been disposed.
		/// </summary>
		private bool _disposed = false;

		#endregion
	}
}
