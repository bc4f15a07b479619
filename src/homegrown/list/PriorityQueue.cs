/*
 * A thread-safe priority queue that keeps its elements in one list, re-sorted after every insert
 * so that index 0 is always next. Higher priority comes first, and equal priorities come out in
 * insertion order by a running index. An AutoResetEvent lets blocking dequeue callers sleep until
 * an insert, a Clear or Interrupt signals it. Interrupt sets a flag that stops blocking waits and
 * makes an empty dequeue return null.
 */
using System;
using System.Collections;
using System.Threading;

namespace homegrown.list
{
	public abstract class BasePriorityQueue : IEnumerable

	{
		/// <summary>
		/// Walks the buffer in its sorted order, from highest priority to lowest.
		/// </summary>
		internal class Enumerator : IEnumerator
		{
			int index = -1;
			BasePriorityQueue queue;
			
			internal Enumerator(BasePriorityQueue queue)
			{
				this.queue = queue;
			}

			public void Reset()
			{
				index = -1;
			}

			public object Current
			{
				get
				{
					return ((BasePriorityQueue.Element)queue.buffer[index]).Value;
				}
			}

			public bool MoveNext()
			{
				if ((index + 1) < queue.Count)
				{
					index ++;
					return true;
				}
				return false;
			}
		}

		internal class Element : IComparable
		{
			public int Priority;
			public long Index;
			public object Value;

			/// <summary>
			/// Negating the priority comparison puts higher priorities first: 5 sorts before 2. For
			/// two elements of priority 3 with Index 0 and 1, Index 0 comes first. Any non-Element
			/// sorts after this one.
			/// </summary>
			public int CompareTo(object obj)
			{
				Element e = obj as Element;
				if (e != null)
				{
					if (e.Priority != this.Priority)
						return -Priority.CompareTo(e.Priority);
					else
						return Index.CompareTo(e.Index);
				}
				else
					return 1;
			}

			public override string ToString()
			{
				return "P" + this.Priority + " I" + this.Index;
			}
		}

		AutoResetEvent handle;
		ArrayList buffer;
		object syncRoot;
		bool interrupt;
		/// <summary>
		/// An insertion counter for FIFO ordering among equal priorities; it restarts at 0 whenever
		/// an insert finds the buffer empty.
		/// </summary>
		long index;

		public AutoResetEvent WaitHandle
		{
			get
			{
				return handle;
			}
		}

		public object SyncRoot
		{
			get
			{
				return syncRoot;
			}
			set
			{
				syncRoot = value;
			}
		}

		public int Count
		{
			get { return buffer.Count; }
		}

		public BasePriorityQueue()
		{
			buffer = new ArrayList();
			handle = new AutoResetEvent(false);
			SyncRoot = new object();
			index = 0;
		}

		public void Interrupt()
		{
			interrupt = true;
			// Wakes one blocked dequeue, which sees the flag and stops waiting.
			handle.Set();
		}

		public void Clear()
		{
			lock (syncRoot)
			{
				buffer.Clear();
			}
			// Wakes a waiter so it checks the buffer again; with the buffer now empty it goes back
			// to waiting unless interrupted.
			handle.Set();
		}

		/// <summary>
		/// Enqueue an object to the head of the queue with highest priority
		/// </summary>
		/// <param name="value">The object to add to the queue</param>
		protected void unshift(object value)
		{
			Element e = new Element();
			// Int32.MaxValue places the value ahead of every other priority; among several
			// unshifted values, the earliest stays first.
			e.Priority = Int32.MaxValue;
			e.Value = value;
			lock(SyncRoot)
			{
				if(buffer.Count < 1)
					index = 0;
				e.Index = index++;
				buffer.Add(e);
				buffer.Sort();
			}
			handle.Set();
		}

		protected void enqueue(int priority, object value)
		{
			Element e = new Element();
			e.Priority = priority;
			e.Value = value;
			lock(SyncRoot)
			{
				if(buffer.Count < 1)
					index = 0;
				e.Index = index++;
				buffer.Add(e);
				buffer.Sort();
			}
			handle.Set();
		}

		protected object dequeue(bool block, int millisecondsTimeOut)
		{
			// A negative timeout waits until an item arrives or Interrupt is called. Otherwise it
			// waits until an item arrives or the timeout has passed, and may then return null.
			int start = Environment.TickCount;
			while(block && !interrupt)
			{
			    lock(SyncRoot)
				{
					// The buffer is checked under the lock, but the wait itself happens outside it
					// so producers can insert.
					if(buffer.Count > 0) break;
				}
				if(millisecondsTimeOut < 0)
					handle.WaitOne();
				else if(!handle.WaitOne(Math.Max(0, millisecondsTimeOut - (Environment.TickCount - start)), false))
					break;
			}
			lock(SyncRoot)
			{
				if(buffer.Count > 0)
				{
					Element e = (Element)buffer[0];
					buffer.RemoveAt(0);
					// An AutoResetEvent releases only one waiter per Set, so it is set again while
					// items remain for the next waiter.
					if(buffer.Count > 0)
						handle.Set();
					return e.Value;
				}
			}
			if(interrupt)
				return null;
			// Another thread can take the item seen in the loop before this lock is taken. With
			// timeout -1 the whole call starts over; other negative timeouts return null here.
			if(block && millisecondsTimeOut == -1)
				return dequeue(block, millisecondsTimeOut);

			return null;
		}

		protected object dequeue(bool block)
		{
			// -1 means wait with no time limit.
			return dequeue(block, -1);
		}
		
		protected object dequeue()
		{
			// Blocks until an item arrives or Interrupt is called.
			return dequeue(true);
		}

		protected object peek()
		{
			lock(SyncRoot)
			{
				if(buffer.Count < 1)
					return null;
				Element e = (Element)buffer[0];
				return e.Value;
			}		
		}

		public IEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}


	}

	public class PriorityQueue : BasePriorityQueue
	{
		public void Enqueue(int priority, object o)
		{
			enqueue(priority, o);
		}

		public object Dequeue(bool block, int timeout)
		{
			return dequeue(block, timeout);
		}

		public object Dequeue(bool block)
		{
			return dequeue(block);
		}

		public object Dequeue()
		{
			return dequeue();
		}

		public object Peek()
		{
			return peek();
		}
	}
}
