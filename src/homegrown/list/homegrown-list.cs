/*
 * Declares a parameterless factory callback that returns an object.
 */
using System.Windows.Forms;

namespace homegrown.list {
	public delegate object CreateObjectDelegate();
}
