/*
 * Tracks whether a backend service is reachable and retries it in the background until it answers
 * again. A subclass calls Detach when the backend fails. Detach sets the detached flag once,
 * raises Detached, logs, and starts a ServiceReattacher timer. Every ReattachRetryDelay seconds
 * the timer calls the subclass's Ping. If Ping returns, Attach clears the flag and raises
 * Attached. If Ping throws, the timer is re-armed. Init must run before the first Detach, because
 * Detach uses the reattacher that Init creates.
 */
using System;
using System.Threading;
using homegrown.text;

namespace homegrown.net
{
	public class DetachEventArgs : EventArgs
	{
		private String reason;

		public String Reason
		{
			get{return reason;}
			set{reason = value;}
		}
	}

	public class AttachEventArgs : EventArgs{}

	public class DetachableServiceException : Exception
	{
		public DetachableServiceException(String msg) : base(msg){}
		public DetachableServiceException(String msg, Exception innerException) : base(msg,innerException){}
	}

	public abstract class DetachableService : IDisposable
	{
		public abstract Logger Logger	{get; set;}
		/// <summary>
		/// Given in seconds and copied into the reattacher by Init, so changes made after Init have
		/// no effect.
		/// </summary>
		private int reattachRetryDelay	= 5;
		public virtual int ReattachRetryDelay
		{
			get{return reattachRetryDelay;}
			set{reattachRetryDelay = value;}
		}

		private	bool		detached;
		public	bool		IsDetached		{	get{bool ret; lock(syncRoot) {ret = detached;} return ret;}	}

		public event DetachEventHandler Detached;
		public event AttachEventHandler Attached;
		private	ServiceReattacher	serviceReattacher;

		private object syncRoot = new Object();

		protected abstract void	Ping();


		public virtual void Init()
		{
			serviceReattacher = new ServiceReattacher(this,reattachRetryDelay);
		}

		protected void	Detach(String reason)
		{
			lock(syncRoot)
			{
				// Repeated failures while already detached return here, so events, logging and
				// timer starts happen only on the first transition.
				if(detached)
				{
					// Already detached, do nothing
					return;
				}
				detached = true;
			}

			DetachEventArgs ea	= new DetachEventArgs();
			ea.Reason	= reason;

			// Handlers and logging run outside the lock, so a handler may read IsDetached without
			// deadlocking.
			if(Detached != null)
			{
				Detached(this, ea);
			}

			if(Logger != null)
			{
				Logger.Log("Service detached, Reason: "+reason, LoggerLevel.Message);
			}

			serviceReattacher.Start();
		}

		protected void Attach()
		{
			// Clears the flag whatever its previous value, so Attached is raised even if the
			// service was not detached.
			lock(syncRoot)
			{
				// Explicitly attach service
				detached = false;
			}

			if(Attached != null)
			{
				Attached(this, new AttachEventArgs());
			}

			if(Logger != null)
			{
				Logger.Log("Service attached", LoggerLevel.Message);
			}
		}

		public void Dispose()
		{
			if(serviceReattacher != null)
			{
				serviceReattacher.Dispose();
			}
		}

		// ----------- ServiceReattacher ------------
		internal class ServiceReattacher : IDisposable
		{
			private	DetachableService	service;
			private	System.Threading.Timer		t;
			private long delay;

			internal ServiceReattacher(DetachableService service, long delay)
			{
				this.service	= service;
				this.delay		= delay;
				// Due time and period of -1 create the timer disabled until Start is called.
				t				= new System.Threading.Timer(new TimerCallback(ping),null,-1,-1);
			}
			
			public DetachableService Service
			{
				get{return service;}
			}

			public void Start()
			{
				if( (Service != null) && (Service.Logger != null) )
				{
					Service.Logger.Log("Starting ServiceReattacher timer", LoggerLevel.Message);
				}

				// Seconds are converted to milliseconds, so the default of 5 fires after 5000 ms
				// and then every 5000 ms.
				t.Change(delay * 1000, delay * 1000);
			}

			public void Stop()
			{
				if( (Service != null) && (Service.Logger != null) )
				{
					Service.Logger.Log("Stopping ServiceReattacher timer", LoggerLevel.Message);
				}

				t.Change(-1,-1); // Turn  OFF
			}

			private void	ping(object sender)
			{
				try
				{
					// Stopping first keeps the period from firing another ping while a slow Ping
					// is still running.
					Stop();
					if(Service.Logger != null)
					{
						Service.Logger.Log("Pinging service", LoggerLevel.Message);
					}

					Service.Ping();
					Service.Attach();
					
					if(Service.Logger != null)
					{
						Service.Logger.Log("Service up and running again successful", LoggerLevel.Message);
					}
				}
				catch(DetachableServiceException)
				{
					// Re-arming here keeps the retry loop going. The service stays detached until
					// a later Ping succeeds.
					Start();
					// Ignore (Backend still dead) (Service is stil detached...)
					
					if(Service.Logger != null)
					{
						Service.Logger.Log("backend still dead, retrying...", LoggerLevel.Warning);
					}
				}
				catch(Exception e)
				{
					// Any other exception also re-arms the timer, so unexpected errors do not end
					// the retry loop.
					Start();
					// System-wide error during ping, lets just ignore for now...
					if(Service.Logger != null)
					{
						Service.Logger.Log("Error in DetachableService::ping: ", e);
					}
				}
			}

			public void Dispose()
			{
				t.Dispose();
			}
		}
	}
}
