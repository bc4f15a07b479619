/*
 * A bounded pool that lends objects built by a factory delegate and takes them back. It keeps two
 * lists, one of idle objects and one of lent objects, and guards both with a single private
 * monitor. When no idle object is left, it creates up to three more at a time until the lent count
 * reaches the maximum. After that, Borrow parks the caller on its own ManualResetEvent in a queue.
 * Return wakes the oldest parked caller.
 */
using System;
using System.Collections;
using System.Threading;

namespace homegrown.list
{
	public class ObjectPool
	{
		private CreateObjectDelegate objectFactory;
		private IList availableObjects;
		private IList usedObjects;
		private int maxObjects;
        private static object[] EmptyObjects = new object[] { };
		/// <summary>
		/// The most objects created by one growth step when the idle list is empty.
		/// </summary>
		private const int IncreaseStep = 3;
		private object syncRoot;
        public Queue waitHandleQueue;

		public ObjectPool(int minObjects, int maxObjects,
			CreateObjectDelegate objectFactory)
		{
			this.maxObjects = maxObjects;
			this.objectFactory = objectFactory;
			availableObjects = new ArrayList();
			waitHandleQueue = new Queue();
			usedObjects = new ArrayList();
			syncRoot = new object();
			// The first objects are created without locking, since no other thread can reach the
			// pool yet.
			grow(minObjects, false);
		}

		public object Borrow()
		{
			// TimeSpan.MaxValue is the sentinel for waiting with no timeout.
			return Borrow(TimeSpan.MaxValue);
		}
		
		public object Borrow(TimeSpan blockTimeout)
		{
			Monitor.Enter(syncRoot);
			// Tracks whether this thread holds the monitor right now, so that the finally block
			// releases it only when held; the monitor is dropped and taken again while waiting.
			bool locked = true;
			try
			{
			object obj = borrow();
            // With TimeSpan.Zero the call does not wait and returns null when the pool is
            // exhausted.
            if (obj == null && blockTimeout != TimeSpan.Zero)
            {
                WaitHandle wh = new ManualResetEvent(false);
                waitHandleQueue.Enqueue(wh);
                // The monitor has to be released before waiting; otherwise Return could never
                // enter to signal this handle.
                Monitor.Exit(syncRoot);
                locked = false;

                bool signalled = true;
                if (blockTimeout == TimeSpan.MaxValue)
                    wh.WaitOne();
                else
                    signalled = wh.WaitOne(blockTimeout, false);
                Monitor.Enter(syncRoot);
                locked = true;
                // After a timeout the handle is still queued. Rotating the queue once removes only
                // this handle and keeps the other waiters in their order.
                if (!signalled)
                {
                    int count = waitHandleQueue.Count;
                    for (int i = 0; i < count; ++i)
                    {
                        object h = waitHandleQueue.Dequeue();
                        if (h != wh)
                            waitHandleQueue.Enqueue(h);
                    }
                }
                // A signal does not reserve an object, so another thread may take it first and
                // this can still return null.
                obj = borrow();
                
            }
			return obj;
			}
			finally
			{
				if (locked)
					Monitor.Exit(syncRoot);
			}
		}
		
		public void Return(object obj)
		{
			Monitor.Enter(syncRoot);
			// An object that is not currently lent by this pool is ignored, which also makes a
			// second Return of the same object harmless.
			if(usedObjects.Contains(obj))
			{
                availableObjects.Add(obj);
                
				usedObjects.Remove(obj);
                if (waitHandleQueue.Count > 0)
                {
                    // Wakes only the oldest waiter, one per returned object.
                    ManualResetEvent wh = waitHandleQueue.Dequeue() as ManualResetEvent;
                    wh.Set();
                }
			}
            Monitor.Exit(syncRoot);
		}
		
		public int UsedCount
		{
			get
			{
				Monitor.Enter(syncRoot);
				int temp = usedObjects.Count;
				Monitor.Exit(syncRoot);
				return temp;
			}
		}
		
		public int IdleCount
		{
			get
			{
				Monitor.Enter(syncRoot);
				int temp = availableObjects.Count;
				Monitor.Exit(syncRoot);
				return temp;
			}
		}
		
		private object borrow()
		{
			// Idle objects are taken from the end of the list, so the most recently returned
			// object is lent first.
			int availableIndex = availableObjects.Count;
			if (availableIndex < 1)
			{
				if(usedObjects.Count < maxObjects)
				{
					// Example: with max 5, 4 lent and none idle, this creates Math.Min(1, 3) = 1
					// object. The recursive call then finds it idle.
					grow(Math.Min(maxObjects - usedObjects.Count, IncreaseStep), false);
					return borrow();
				}
				return null;
			}
			object obj = availableObjects[availableIndex-1];
			availableObjects.RemoveAt(availableIndex-1);
			usedObjects.Add(obj);
			return obj;
		}
		
		/// <summary>
		/// When useLock is true, growth is serialized on the idle list's SyncRoot rather than on
		/// the pool's monitor.
		/// </summary>
		private void grow(int amount, bool useLock)
		{
			if (useLock) {
				lock (availableObjects.SyncRoot) {
					growImpl(amount);
				}
			} else {
				growImpl(amount);
			}
		}
		
		private void growImpl(int amount)
		{
			for(int i = 0; i < amount; ++i)
				availableObjects.Add(objectFactory.DynamicInvoke(EmptyObjects));
		}
	}
}
