/*
 * Event data for progress reports: a current value, its maximum and a message, all fixed by the
 * constructor.
 */
using System;

namespace sylevo.update.client
{

	public class ProgressEventArgs : EventArgs
	{
		private int progress;
		/// <summary>
		/// The default of 100 is always replaced, because the only constructor assigns it.
		/// </summary>
		private int progressMax = 100;
		private string message;
		public int Progress
		{
			get	{return progress;}
		}
		
		public int ProgressMax
		{
			get	{return progressMax;}
		}
		
		public string Message
		{
			get	{return message;}
		}
		
		public ProgressEventArgs(int progress, int progressMax, string message)
		{
			this.progress = progress;
			this.progressMax = progressMax;
			this.message = message;
		}
	}
}
