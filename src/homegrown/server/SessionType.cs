/*
 * Declares an empty SessionType class with only a public parameterless constructor.
 */
#region Using directives

using homegrown.meta;

#endregion

namespace homegrown.server {
	public class SessionType {
		
		public SessionType() {}
	}
}
