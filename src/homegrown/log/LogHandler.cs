using System;
using System.Collections;
using System.Threading;

namespace homegrown.log
{
	public abstract class LogHandler
	{
		private Queue queue = new Queue();

		private Thread thread;

		protected abstract void WriteEntry(LogEntry e);

		public Queue Queue
		{
			get { return queue; }
		}


		public void Start()
		{
			// Every call starts a new thread, and Stop interrupts only the most recent one.
			thread = new Thread(new ThreadStart(WorkQueue));
			thread.Start();
		}

        public void Stop()
        {
            thread.Interrupt();
        }

		public void Log(LogEntry e)
		{
			// The synchronized wrapper locks queue.SyncRoot, the same lock WorkQueue takes.
			Queue.Synchronized(queue).Enqueue(e);
			lock(queue.SyncRoot)
			{
				Monitor.Pulse(queue.SyncRoot);
			}
		}

		protected virtual void WorkQueue()
		{	
			while(true)
			{
				try
				{
					lock(queue.SyncRoot)
					{
						// Waits until an entry is queued, then handles it.
						while(queue.Count == 0)
							Monitor.Wait(queue.SyncRoot);
						LogEntry e = (LogEntry)queue.Dequeue();
						WriteEntry(e);
					}
				}
				catch(ThreadInterruptedException)
				{
					return;
				}
				catch(Exception ex)
				{
					//if System is under heavy load
					//sometimes the event receiver thread tryes to read from an empty
					//queue
					//or FileHandle's are not released
				}
			}
		}

		public void Register(object o)
		{
		}

	}
}
