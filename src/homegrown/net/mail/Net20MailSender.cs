namespace homegrown.net.mail
{
	using System.Net.Mail;
	using System;

	/// <summary>
	/// Provides a base for sending messages using .Net 2.0 SmtpClient.
	/// </summary>
	public class Net20MailSender : IMailSender
	{
        #region Constructors

		/// <summary>
		/// Initializes a new instance of the Net20MailSender class.
		/// </summary>
		/// <param name="host">A <see cref="String"/> that contains the name or IP address of the SMTP host to be used for SMTP transactions.</param>
		/// <param name="port">An <see cref="Int32"/> greater than zero that contains the port to be used on host.</param>
		/// <param name="smtpUserName">SMTP userName that will be used to authenticate the sender. The value <see langword="null"/> can be passed if no credentials are needed.</param>
		/// <param name="smtpPassword">An <see cref="String"/> that contains the password needed to access the SMTP host/port. The value <see langword="null"/> can be passed if no credentials are needed.</param>
		public Net20MailSender(string host, int port, string smtpUserName, string smtpPassword) : 
		this(host, port, smtpUserName, smtpPassword, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the Net20MailSender class specifying whether or not to use Ssl.
		/// </summary>
		/// <param name="host">A <see cref="String"/> that contains the name or IP address of the SMTP host to be used for SMTP transactions.</param>
		/// <param name="port">An <see cref="Int32"/> greater than zero that contains the port to be used on host.</param>
		/// <param name="smtpUserName">SMTP userName that will be used to authenticate the sender. The value <see langword="null"/> can be passed if no credentials are needed.</param>
		/// <param name="smtpPassword">An <see cref="String"/> that contains the password needed to access the SMTP host/port. The value <see langword="null"/> can be passed if no credentials are needed.</param>
		/// <param name="useSsl">A <see cref="Boolean"/> indicating weather or not to use --Ssl--</param>
		public Net20MailSender(string host, int port, string smtpUserName, string smtpPassword, bool useSsl) : 
		this(BuildSmtpClient(host, port, smtpUserName, smtpPassword, useSsl))
		{
		}

		public Net20MailSender(SmtpClient client)
		{
			this._client = client;
		}

        #endregion

        #region IMailSender

		/// <summary>
		/// Sends a message using the underlying .NET framework smtp client.
		/// </summary>
		/// <param name="message">A <see cref="MailMessage"/> that represents the message to send.</param>
		/// <exception cref="ArgumentNullException">Must not be <see langword="null"/>: <paramref name="message"/>.</exception>
		public void Send(MailMessage message)
		{
			if(message == null)
			{
				throw new ArgumentNullException("message");
			}

			System.Net.Mail.MailMessage net20Message = this.BuildNet20Message(message);

			lock(this._client)
			{
				this._client.Send(net20Message);
			}
		}

		public IAsyncResult BeginSend(MailMessage message)
		{
			if(message == null)
			{
				throw new ArgumentNullException("message");
			}

			return new MailSenderAsyncResult(this, message);
		}

		/// <summary>
		/// Waits for the send to complete and rethrows any error it raised.
		/// </summary>
		public void EndSend(IAsyncResult result)
		{
			if(result == null)
			{
				throw new ArgumentNullException("result");
			}
			
			MailSenderAsyncResult senderResult = result as MailSenderAsyncResult;
			if(senderResult == null)
			{
				throw new ArgumentException("Not supported async result", "result");
			}
			
			// Only results produced by this same sender instance are accepted.
			if(senderResult.Sender != this)
			{
				throw new ArgumentException("Not supported async result", "result");
			}
			
			if(!senderResult.IsCompleted)
			{
				senderResult.AsyncWaitHandle.WaitOne();
			}

			if(senderResult.RaisedException != null)
			{
				throw senderResult.RaisedException;
			}
		}


        #endregion

        #region Private

		private static SmtpClient BuildSmtpClient(string host, int port, string smtpUsername, string smtpPassword, bool useSsl)
		{
			SmtpClient client = new SmtpClient(host, port);
			
			// Credentials are set only when both user name and password are given; otherwise the
			// client sends without authentication.
			if (smtpPassword != null && smtpUsername != null)
			{
				client.Credentials = new System.Net.NetworkCredential(smtpUsername, smtpPassword);
			}

			client.EnableSsl = useSsl;

			return client;
		}
		
		private System.Net.Mail.MailMessage BuildNet20Message(homegrown.net.mail.MailMessage message)
		{
			System.Net.Mail.MailMessage net20Message = new System.Net.Mail.MailMessage();
			// Sender's display name is not passed the message encoding, unlike the recipients
			// below.
			net20Message.From = new System.Net.Mail.MailAddress(message.From.Address, message.From.DisplayName);
			
			foreach(MailAddress address in message.To)
			{
				net20Message.To.Add(new System.Net.Mail.MailAddress(address.Address, address.DisplayName, message.Encoding));
			}

			foreach(MailAddress address in message.Cc)
			{
				net20Message.CC.Add(new System.Net.Mail.MailAddress(address.Address, address.DisplayName, message.Encoding));
			}

			foreach(MailAddress address in message.Bcc)
			{
				net20Message.Bcc.Add(new System.Net.Mail.MailAddress(address.Address, address.DisplayName, message.Encoding));
			}

			net20Message.Subject = message.Subject;
			net20Message.SubjectEncoding = message.Encoding;

			if(message.ReplyTo != null)
			{
				net20Message.ReplyTo = new System.Net.Mail.MailAddress(message.ReplyTo.Address, message.ReplyTo.DisplayName, message.Encoding);
			}

			foreach(MailAlternateView alternateView in message.AlternateViews)
			{
				string contentType = alternateView.ContentType;
				// Text views without a charset get the message encoding appended, e.g. "text/html"
				// becomes "text/html; charset=utf-8". Non-text types are left as they are.
				if(contentType.IndexOf("charset", StringComparison.InvariantCultureIgnoreCase) == -1
                    && contentType.StartsWith("text/"))
				{
					contentType += "; charset=" + message.Encoding.HeaderName;
				}
				AlternateView net20AlternateView = new AlternateView(alternateView.ContentStream, new System.Net.Mime.ContentType(contentType));
				net20AlternateView.ContentId = alternateView.ContentId;
				net20Message.AlternateViews.Add(net20AlternateView);
			}

			// Body, IsBodyHtml and the body encoding are copied only when no views exist, matching
			// the documented rule on MailMessage.Body.
			if(message.AlternateViews.Count < 1)
			{
                // The body is used only for messages without alternative
                // bodies, otherwise the alternative bodies are used and the
                // body is ignored according to the .NET framework (and imo,
                // this makes sense).

				net20Message.Body = message.Body;
				net20Message.IsBodyHtml = message.IsBodyHtml;
				net20Message.BodyEncoding = message.Encoding;
			}
			
			foreach(MailAttachment attachment in message.Attachments)
			{
				// Attachment streams are handed over as is and read at send time, so they must
				// stay open and positioned until then.
				Attachment net20Attachment = new Attachment(attachment.ContentStream, attachment.DisplayName, attachment.ContentType);
				net20Attachment.ContentId = attachment.ContentId;
				net20Message.Attachments.Add(net20Attachment);
			}

			return net20Message;
		}

        #endregion

        #region Fields

		private readonly SmtpClient _client;

        #endregion
	}
}
