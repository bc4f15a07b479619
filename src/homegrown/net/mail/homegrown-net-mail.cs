using System;

namespace homegrown.net.mail {
	/// <summary>
	/// Sends a MailMessage, at once or in the background.
	/// </summary>
	public interface IMailSender {
		void Send( MailMessage message );
		IAsyncResult BeginSend( MailMessage message );
		void EndSend( IAsyncResult result );
	}

	public enum MailSmtpAuthentication {
		None,
		Login,
		CramMd5,
		Sasl
	}
}
