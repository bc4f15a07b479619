/*
 * Delegate signature for events that report progress with ProgressEventArgs.
 */
namespace homegrown.app {
	public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
	
	
}
