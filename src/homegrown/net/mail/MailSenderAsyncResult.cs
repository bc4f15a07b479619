/*
 * Runs one send on a thread-pool thread as soon as it is constructed and records the outcome.
 * CallBack calls the sender's Send, stores any exception so it never escapes the worker, then
 * marks completion and signals the wait handle. EndSend reads IsCompleted, waits on
 * AsyncWaitHandle, then checks RaisedException.
 */
#region Using Directives

using System;
using System.Threading;

#endregion

namespace homegrown.net.mail
{
	/// <summary>
	/// Implements an asynchronous result to allow asynchronous sending of e-mail messages.
	/// </summary>
	internal class MailSenderAsyncResult : IAsyncResult
	{
        #region Constructors

		public MailSenderAsyncResult(IMailSender sender, MailMessage message) 
		{
			this._sender = sender;
			this._message = message;
			// Created unsignaled, so a waiter blocks until CallBack calls Set.
			this._asyncWaitHandle = new ManualResetEvent(false);


			ThreadPool.QueueUserWorkItem(new WaitCallback(this.CallBack));
		}

        #endregion

        #region Properties

		public IMailSender Sender { get { return this._sender; } }

		public MailMessage Message { get { return this._message; } }

		public Exception RaisedException { get { return this._raisedException; } }

		public bool IsCompleted { get { return this._isCompleted; } }

        #endregion

        #region IAsyncResult

		public WaitHandle AsyncWaitHandle { get { return this._asyncWaitHandle; } }

		public object AsyncState { get { return this._asyncState; } }

		public bool CompletedSynchronously { get { return this._completedSynchronously; } }

        #endregion

        #region Private

		private void CallBack(object state)
		{
			try
			{
				this._sender.Send(this._message);
			}
			catch(Exception x)
			{
				_raisedException = x;
			}
			// Completion and any exception are recorded before the handle is signaled, so a caller
			// woken by WaitOne already sees both.
			this._asyncState = null;
			this._isCompleted = true;
			this._asyncWaitHandle.Set();
		}
		
		#endregion

        #region Fields

        private readonly ManualResetEvent _asyncWaitHandle;
        private readonly MailMessage _message;
        private readonly IMailSender _sender;
        private object _asyncState;
        private bool _completedSynchronously;
        private bool _isCompleted;
        private Exception _raisedException;

        #endregion
	}
}
