/*
 * Runs a chain of ScriptItems as a single command. Execute starts at StartItem, and ExecuteItems
 * then follows each item's SuccessItem, or its ErrorItem if the item's State ends as Error, until
 * a null item raises Finished. Items are keyed in Items by their Id as a string, so StartItem and
 * CurrentItem are looked up from their ids on every access. Progress, pending and error events
 * from the running item are re-raised as the script's own.
 */
using System;
using System.ComponentModel;

using homegrown.meta;

namespace homegrown.command
{
	public class Script : Command
	{
		/// <summary>
		/// Starting point for the id search. GetNewItemId probes upward from here and does not
		/// reserve the id it returns, so two calls with no Add between them return the same value;
		/// e.g. with items 1 and 2 present, it returns 3.
		/// </summary>
		private int lastItemId = 1;

		public int GetNewItemId()
		{
			while(items.Contains(lastItemId.ToString())) lastItemId++;

			return lastItemId;
		}

		int startItemId = -1;

		public int StartItemId
		{
			get { return startItemId; }
			set { startItemId = value; }
		}

		[Browsable(false)]
		[DoNotSerialize(true)]
		public ScriptItem StartItem
		{
			// Looked up by string key on each read, so it follows any change to startItemId.
			get { return items[startItemId.ToString()]; }
			set { startItemId = value.Id; }
		}

		int currentItemId = -1;

		public int CurrentItemId
		{
			get { return currentItemId; }
			set { currentItemId = value; }
		}

		[DoNotSerialize(true)]
		[Browsable(false)]
		public ScriptItem CurrentItem
		{
			get { return items[currentItemId.ToString()]; }
			// A null item maps to -1, the id used for "no current item".
			set { currentItemId = value==null ? -1 : value.Id; }
		}

		protected virtual void OnInitItem(ScriptItem item){}

		private ScriptItemList items;

		public ScriptItemList Items{
			get { return items; }
		}

		DateTime startTime;

		public DateTime StartTime{
			get { return startTime; }
		}

		DateTime endTime;

		public DateTime EndTime{
			get { return endTime; }
		}

		public Script()
		{
			items = new ScriptItemList(this);
		}

		private void item_Changed(object sender, System.EventArgs e)
		{
		}


		protected virtual void ExecuteItems()
		{
			//if no item available raise finished event
			if(CurrentItem == null)
			{
				endTime = DateTime.Now;
				RaiseFinishedEvent();
				return; 
			}

			// Removing the handlers before adding them keeps only one subscription per handler
			// when an item is revisited, e.g. when an ErrorItem loops back to an earlier item.
			CurrentItem.Progressed -= new CommandEventHandler(CurrentItem_Progressed);
			CurrentItem.Pending -= new CommandEventHandler(CurrentItem_Pending);
			CurrentItem.Error -= new CommandEventHandler(CurrentItem_Error);
			CurrentItem.Progressed += new CommandEventHandler(CurrentItem_Progressed);
			CurrentItem.Pending += new CommandEventHandler(CurrentItem_Pending);
			CurrentItem.Error += new CommandEventHandler(CurrentItem_Error);

			OnInitItem(CurrentItem);

			CurrentItem.Execute();
			// Branch choice: Error state follows ErrorItem, any other state follows SuccessItem. A
			// null next item ends the run on the following call.
			CurrentItem = CurrentItem.State != CommandState.Error ? CurrentItem.SuccessItem : CurrentItem.ErrorItem;
			
			// Recurses once for each executed item; the chain ends when CurrentItem is null.
			ExecuteItems();
		}

		private void CurrentItem_Progressed(object sender, CommandEventArgs e)
		{
			progressMax = e.Command.ProgressMax;
			RaiseProgressedEvent(e.Command.Progress, e.Command.Message);
		}

		private void CurrentItem_Pending(object sender, CommandEventArgs e)
		{
			RaisePendingEvent(e.Command.Message);
		}

		private void CurrentItem_Error(object sender, CommandEventArgs e)
		{
			RaiseErrorEvent(e.Command.Message);
		}

		public override void Execute()
		{
			// The start time is stamped even when the run fails for lack of a start item.
			startTime = DateTime.Now;

			if(StartItem == null)
			{
				RaiseErrorEvent("no start item defined");
				return;
			}
			
			CurrentItem = StartItem;
			// Reports a progressMax of 1 at start; progress forwarded from the items later
			// replaces it.
			RaiseStartedEvent(1);

			ExecuteItems();
		}

		public override void Stop()
		{

		}
	}
}
