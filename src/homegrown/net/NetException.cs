/*
 * Exception for network failures that carries a NetExceptionState classifying the failure,
 * alongside the message and the wrapped inner exception.
 */
using System;

namespace homegrown.net
{
	public class NetException:Exception
	{
		private NetExceptionState state;

		public NetExceptionState State
		{
			get
			{
				return state;
			}
			set
			{
				state=value;
			}
		}
		public NetException():base()
		{
		}
		public NetException(string msg, NetExceptionState state, Exception e):base(msg,e)
		{
			this.state=state;
		}
		
	}
}
