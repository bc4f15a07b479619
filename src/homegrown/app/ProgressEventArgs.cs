using System;

using homegrown.command;


namespace homegrown.app {
	/// <summary>
	/// Carries a progress percentage, normally 0 to 100, and a status message.
	/// </summary>
	public class ProgressEventArgs : EventArgs {
		
#region Properties

		/// <summary>
		/// Gets the progress.
		/// </summary>
		/// <value>The progress.</value>
		public float Progress { get; private set; }


		/// <summary>
		/// Gets the message.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; private set; }
		
#endregion


#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="ProgressEventArgs"/> class.
		/// </summary>
		/// <param name="progress">The progress.</param>
		/// <param name="message">The message.</param>
		public ProgressEventArgs(float progress, string message) {
			// Stored as given, with no clamping to a range.
			Progress = progress;
			Message = message;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="ProgressEventArgs"/> class.
		/// </summary>
		/// <param name="progress">The progress.</param>
		/// <param name="maxProgress">The max progress.</param>
		/// <param name="message">The message.</param>
		public ProgressEventArgs(int progress, int maxProgress, string message) : this(Convert.ToSingle(Convert.ToSingle(progress) / Convert.ToSingle(maxProgress)) * 100, message) {
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="ProgressEventArgs"/> class.
		/// </summary>
		/// <param name="command">The command.</param>
		public ProgressEventArgs(Command command) : this(command.Progress, command.ProgressMax, command.Message) {
		}

#endregion
		
	}


}
