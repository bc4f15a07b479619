/*
 * Each item maps a stored answer value to a transition name, with a label for display. The list
 * keeps items in insertion order and rejects null. MultipleChoiceUserInputActivity scans it in
 * that order and uses the first item whose Value matches.
 */
using System;
using System.Collections;

namespace homegrown.workflow.definition 
{
	public class MultipleChoiceItem
	{
		private string value;
		private string label;
		private string transitionName;

		public MultipleChoiceItem()
		{}
		
		public MultipleChoiceItem(string value, string label, string transitionName)
		{
			this.value = value;
			this.label = label;
			this.transitionName = transitionName;
		}
		
		/// <summary>
		/// Matching against the flow attribute uses string ==, so comparison is ordinal and
		/// case-sensitive.
		/// </summary>
		public string Value
		{
			get 
			{
				return value;
			}
			
			set 
			{
				this.value = value;
			}
		}
		
		public string Label
		{
			get 
			{
				return label;
			}
			
			set 
			{
				label = value;
			}
		}
		
		public string TransitionName 
		{
			get 
			{
				return transitionName;
			}
			
			set 
			{
				transitionName = value;
			}
		}
	}
	
	public class MultipleChoiceItemList : CollectionBase
	{
		public void Add(MultipleChoiceItem item)
		{
			if (item == null) 
			{
				throw new ArgumentNullException("item");
			}
			
			InnerList.Add(item);
		}
		
		public void Remove(MultipleChoiceItem item) 
		{
			if (item == null) 
			{
				throw new ArgumentNullException("item");
			}
			
			InnerList.Remove(item);
		}
		
		/// <summary>
		/// Read-only indexer; items are added only through Add.
		/// </summary>
		public MultipleChoiceItem this[int index] 
		{
			get 
			{
				return (MultipleChoiceItem) InnerList[index];
			}
		}
	}
}
