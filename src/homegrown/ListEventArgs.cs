/*
 * Carries a list item and its index to event handlers. ListModifyEventArgs derives from
 * CancelEventArgs, so a handler can set Cancel before a change happens, while ListEventArgs only
 * reports a change. Both are read-only once constructed.
 */
using System;
using System.ComponentModel;

namespace homegrown
{
	/// <summary>
	/// Summary description for ListEventArgs.
	/// </summary>
	public class ListModifyEventArgs<T> : CancelEventArgs
	{
		private int index = -1;
		private T item;
		
		public int Index
		{
			get { return index; }
		}

		public T Item
		{
			get { return item; }
		}

		public ListModifyEventArgs(T item, int index)
		{
			this.item = item;
			this.index = index;
		}
	}

	public class ListEventArgs<T> : EventArgs
	{
		private int index = -1;
		private T item;

		public int Index
		{
			get { return index; }
		}

		public T Item
		{
			get { return item; }
		}

		public ListEventArgs(T item, int index)
		{
			this.item = item;
			this.index = index;
		}
	}
}
