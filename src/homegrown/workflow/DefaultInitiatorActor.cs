/*
 * An actor with the fixed identifier "@initiator" and an empty role list. The engine makes it the
 * actor of each new root flow, and ValidateActor compares identifiers against it.
 */
using System.Collections;

namespace homegrown.workflow 
{
	/// <summary>
	/// Default initiator actor
	/// </summary>
	public class DefaultInitiatorActor : IActor
	{
		private readonly ArrayList roles;
		public DefaultInitiatorActor() 
		{
			roles = new ArrayList();
		}
		
		public string Identifier
		{
			get
			{
				return "@initiator";
			}
		}
		
		public ICollection Roles 
		{
			get 
			{
				return this.roles;
			}
		}
	}
}
