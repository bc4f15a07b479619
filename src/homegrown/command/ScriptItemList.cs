/*
 * Named list of a Script's items, keyed by their id string. Add assigns ids and links items in the
 * order they are inserted.
 */
using homegrown.cs;

namespace homegrown.command
{
	public class ScriptItemList : BaseNamedList 
	{
		public int Add(ScriptItem item)
		{
			item.Script = script;

			item.Id = script.GetNewItemId();

			// The first item added becomes the start; each later item becomes the SuccessItem of
			// the previous last item, e.g. adding A, B and C gives 1→2→3.
			if(script.Items.Count == 0)
				script.StartItem = item;
			else
				script.Items[script.Items.Count - 1].SuccessItem = item;

			AddObject(item.Id.ToString(), item, true);

			// The return value is always -1, not the new index.
			return -1;
		}

		Script script;

		public ScriptItem this[int index]
		{
			get { return (ScriptItem)List[index]; }
		}

		public ScriptItem this[string id]
		{
			get { return (ScriptItem)GetByIdentifier(id); }
		}

		public ScriptItemList(Script script)
		{
			this.script = script;
		}
	}
}
