using System;


namespace homegrown.app {
	/// <summary>
	/// Something that reports a status message and a progress value, raising an event whenever
	/// either one changes.
	/// </summary>
	public interface IProgressing {

		#region Properties

		/// <summary>
		/// Gets the state message.
		/// </summary>
		/// <value>The state message.</value>
		string StateMessage { get; }

		/// <summary>
		/// Gets the progress.
		/// </summary>
		/// <value>The progress.</value>
		double Progress { get; }
		
		#endregion


		#region Events

		/// <summary>
		/// Occurs when [state message changed].
		/// </summary>
		event EventHandler StateMessageChanged;

		/// <summary>
		/// Occurs when [progress changed].
		/// </summary>
		event EventHandler ProgressChanged;
		
		#endregion
		
	}


}
