using System;
using System.Collections;
namespace homegrown.command{
	public class CommandList:CollectionBase{
		public Command this[int index]{ get{return (Command)this.List[index];}}
		/// <summary>
		/// A name containing a dot is matched case-sensitively against the full type name.
		/// Otherwise the short type name is matched ignoring case. Returns null when nothing
		/// matches.
		/// </summary>
		public Command this[string name]{
			get{

				//if it has a '.' then it is probably a fully qualified class string
				if (name.IndexOf(".") > -1) {
					for (int i = 0; i < base.List.Count; i++) { if (((Command)base.List[i]).GetType().FullName.Equals(name)) return (Command)base.List[i]; }
				} else { //just use the name
					for (int i = 0; i < List.Count; i++) { if (((Command)List[i]).GetType().Name.ToLower().Equals(name.ToLower())) return (Command)List[i]; }
				}

				return null;
			}
		}

		/// <summary>
		/// Holds at most one instance per concrete type, so a second one of the same type is
		/// ignored.
		/// </summary>
		public void Add(Command cmd){if (this[cmd.GetType().FullName] == null) base.List.Add(cmd);}
		public void Remove(Command cmd){base.List.Remove(cmd);}

	}
}
