/*
 * Exception that records the UpdateClientState in which a step failed; every constructor ends in
 * the last one.
 */
using System;

namespace sylevo.update.client
{
	
	public class UpdateClientException : Exception
	{
		UpdateClientState state;
		
		public UpdateClientState State
		{
			get {return state;}
		}
		
		/// <summary>
		/// Without a message, the text is built from the state, e.g. "Error while Downloading".
		/// </summary>
		public UpdateClientException(UpdateClientState state) : this(state, "Error while " + state.ToString()){}
		
		public UpdateClientException(UpdateClientState state, Exception innerException) : this(state, innerException.Message, innerException){}
		
		public UpdateClientException(UpdateClientState state, string message) : this(state, message, null) {}
		
		public UpdateClientException(UpdateClientState state, string message, Exception innerException) : base(message, innerException)
		{
			this.state = state;
		}
		
	}
}
