/*
 * One step in a Script. It carries an Id assigned by ScriptItemList and links to the next step on
 * success and on error, either by object or by id resolved through the owning Script's Items.
 */
using System.ComponentModel;

using homegrown.meta;

namespace homegrown.command
{
	public abstract class ScriptItem : Command
	{
		public ScriptItem(){}

		/// <summary>
		/// -1 marks an item that has not yet been added to a list.
		/// </summary>
		private int id = -1;

		private ScriptItem succesItem;
		private ScriptItem errorItem;

		private Script script;

		[Browsable(false)]
		[DoNotSerialize(true)]
		public Script Script
		{
			get { return script; }
			set { script = value; }
		}

		/// <summary>
		/// Id forms of the links return -1 when the link is unset. The setters resolve the id
		/// through the owning script, so Script must be set first.
		/// </summary>
		public int SucessId{
			get{ return SuccessItem==null? -1 : SuccessItem.Id; }
			set{ SuccessItem = script.Items[value.ToString()]; }
		}

		public int ErrorId{
			get{ return ErrorItem==null? -1 : errorItem.Id; }
			set{ ErrorItem = script.Items[value.ToString()]; }
		}

		[Browsable(false)]
		[DoNotSerialize(true)]
		public ScriptItem SuccessItem
		{
			get { return succesItem; }
			set { 
				succesItem = value; 
			}
		}

		[Browsable(false)]
		[DoNotSerialize(true)]
		public ScriptItem ErrorItem
		{
			get { return errorItem; }
			set { 
				errorItem = value; 
			}
		}

		[Browsable(false)]
		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		public override string ToString()
		{
			return string.Format("{0}", id.ToString());
		}
	}
}
