/*
 * Adds storage and input and result object lists to the generic command. ReportStorage is fetched
 * lazily from Storage and cached. Assigning Storage drops that cache, so the next read asks the
 * new storage. Clear also empties Input and Result.
 */
using System.ComponentModel;

using homegrown.meta;

namespace homegrown.data
{
	public abstract class Command : homegrown.command.Command
	{
		Storage storage;

		[Browsable(false)]
		[DoNotSerialize(true)]
		public virtual Storage Storage{
			get { return storage; }
			set { 
				storage = value; 
				reportStorage = null;
			}
		}

		Storage reportStorage;

		[Browsable(false)]
		[DoNotSerialize(true)]
		public virtual Storage ReportStorage
		{
			get 
			{
				// With no storage there is no report storage, and nothing is cached.
				if(storage==null) return null;

				if(reportStorage == null) reportStorage = storage.GetReportStorage(); 

				return reportStorage;
			}
		}

		ObjectList result = new ObjectList();

		public ObjectList Result{get{return result;}}

		ObjectList input = new ObjectList();

		public ObjectList Input{get{return input;}}

		protected override void Clear()
		{
			base.Clear();

			result.Clear();
			input.Clear();
		}
	}
}
