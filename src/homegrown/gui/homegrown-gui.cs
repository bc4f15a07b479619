/*
 * Declares a command parameter bound to a Property, and a form that holds a Command and executes
 * it.
 */
using System.Resources;
using System.Windows.Forms;
using homegrown.data;
using homegrown.reflection;

namespace homegrown.gui {
	public interface ICommandParameter {
		Property Property { get; set; }
	}

	public interface ICommandForm {
		Command Command { get; set; }

		void Execute();
	}	
}
