/*
 * Contract for objects that receive and display application progress and expose a
 * BackgroundWorker.
 */
using homegrown.command;


namespace homegrown.app {
	public interface IProgressConsumer {

		void NotifyAppProgress(ProgressEventArgs e);


		void ShowAppProgress(ProgressEventArgs e);


		System.ComponentModel.BackgroundWorker Worker { get; }

	}


}
