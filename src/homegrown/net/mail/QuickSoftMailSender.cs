/*
 * Sends homegrown MailMessage objects through the library's SMTP object by converting each one
 * into an EmailMessage. Send builds the converted message outside the lock and holds a private
 * lock only around the SMTP call, so one sender can be shared across threads. BeginSend hands the
 * message to MailSenderAsyncResult, which calls Send on a pool thread, and EndSend waits for it
 * and rethrows its error. The string constructor builds an SMTP object with one configured server.
 */
namespace homegrown.net.mail
{
	using System;
	using System.Text;
	using System.IO;
    using System.Globalization;

	using Quiksoft.EasyMail.SMTP;

	/// <summary>
	/// A mail sender implementation based on QuickSoft EasyMail library (https://ssl.axolot.com/www/easymail.nsf/cpn/easymail6).
	/// </summary>
	public class QuickSoftMailSender : IMailSender
	{
        #region Constructors

		public QuickSoftMailSender(SMTP smtpSender)
		{
			this._smtpSender = smtpSender;
			// Lock object used only by Send to serialize calls to _smtpSender.
			this._syncRoot = new object();
		}

		public QuickSoftMailSender(string host, int port, string userName, string password, MailSmtpAuthentication authentication) : this(BuildSmtp(host, port, userName, password, authentication))
		{
		}

        #endregion

        #region IMailSender

		public void Send(MailMessage message)
		{
			EmailMessage quickSoftMessage = this.BuildQuickSoftMailMessage(message);

			lock(this._syncRoot)
			{
				this._smtpSender.Send(quickSoftMessage);
			}
		}

		public IAsyncResult BeginSend(MailMessage message)
		{
			if(message == null)
			{
				throw new ArgumentNullException("message");
			}
			
			// The send starts on the thread pool here; the returned result must go to this
			// sender's EndSend to surface any error.
			return new MailSenderAsyncResult(this, message);
		}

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
			
			// Only results created by this instance are accepted, since the wait handle and error
			// belong to the sender that started the send.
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
				// An exception from the pool thread is rethrown here on the caller's thread;
				// otherwise it stays stored on the result.
				throw senderResult.RaisedException;
			}
		}

        #endregion

        #region Private

		private EmailMessage BuildQuickSoftMailMessage(MailMessage message)
		{
			EmailMessage quickSoftMesssage = new EmailMessage();
			quickSoftMesssage.CharsetEncoding = message.Encoding;
			quickSoftMesssage.From = new Address(message.From.Address, message.From.DisplayName);
			quickSoftMesssage.Subject = message.Subject;
            if (message.ReplyTo != null)
            {
                quickSoftMesssage.ReplyTo = message.ReplyTo.Address;
            }
			foreach(MailAddress toAddress in message.To)
			{
				quickSoftMesssage.Recipients.Add(new Recipient(toAddress.Address, toAddress.DisplayName, RecipientType.To));
			}
            
			foreach(MailAddress ccAddress in message.Cc)
			{
				quickSoftMesssage.Recipients.Add(new Recipient(ccAddress.Address, ccAddress.DisplayName, RecipientType.CC));
			}

			foreach(MailAddress bccAddress in message.Bcc)
			{
				quickSoftMesssage.Recipients.Add(new Recipient(bccAddress.Address, bccAddress.DisplayName, RecipientType.BCC));
			}

			// Body is used only when there are no alternate views; with views, each becomes its
			// own body part and Body and IsBodyHtml are ignored.
			if(message.AlternateViews.Count < 1)
			{
                // A null Body adds no body part at all.
                if(message.Body != null)
                {
				    quickSoftMesssage.BodyParts.Add(message.Body, message.IsBodyHtml ? 
                        BodyPartFormat.HTML : BodyPartFormat.Plain);
                }
			}
			else
			{
				foreach(MailAlternateView alternateView in message.AlternateViews)
				{
					// Each view stream is read as text in the message encoding, from its current
					// position to its end.
					StreamReader reader = new StreamReader(alternateView.ContentStream, message.Encoding);
					// GetBodyPartFormat throws for unmapped content types, which aborts building
					// the whole message.
					BodyPart bodyPart = new BodyPart(reader.ReadToEnd(), this.GetBodyPartFormat(alternateView.ContentType));
					quickSoftMesssage.BodyParts.Add(bodyPart);
				}
			}
			
			foreach(MailAttachment attachment in message.Attachments)
			{
				Attachment quickSoftAttachment = new Attachment(attachment.ContentStream, attachment.DisplayName);
                // Attachments are always base64 encoded; their MIME type and optional Content-ID
                // go in as custom headers.
                quickSoftAttachment.Encoding = AttachmentEncoding.Base64;
				quickSoftAttachment.CustomHeaders.Add("Content-Type", attachment.ContentType);
				if(attachment.ContentId != null)
				{
					quickSoftAttachment.CustomHeaders.Add("Content-ID", attachment.ContentId);
				}
				quickSoftMesssage.Attachments.Add(quickSoftAttachment);
			}

			return quickSoftMesssage;
		}
		
		private BodyPartFormat GetBodyPartFormat(string contentType)
		{
			// Lower-cased with the invariant culture, so "Text/HTML" becomes "text/html" and maps
			// to HTML; matching is exact, so a value with parameters such as "text/html;
			// charset=utf-8" throws.
			contentType = contentType.ToLower(CultureInfo.InvariantCulture);

			switch (contentType)
			{
				case "text/plain": return BodyPartFormat.Plain;
				case "text/html": return BodyPartFormat.HTML;
				case "application/xhtml+xml": return BodyPartFormat.HTML;
				case "text/xml": return BodyPartFormat.XML;
				case "application/rtf": return BodyPartFormat.RTF;
			}

			throw new ArgumentOutOfRangeException("contentType", "Invalid content-type '" + contentType + "' for alternative view");
		}

		private static SMTP BuildSmtp(string host, int port, string userName, string password, MailSmtpAuthentication authentication)
		{
			SMTP smtp = new SMTP();
			smtp.SMTPServers.Add(BuildSmtpServer(host, port, userName, password, authentication));
			
			return smtp;
		}

		private static SMTPServer BuildSmtpServer(string host, int port, string userName, string password, MailSmtpAuthentication authentication)
		{
			SMTPServer server = new SMTPServer(host, port);
			server.Account = userName;
			server.Password = password;

        	// Maps each MailSmtpAuthentication value onto the library's auth mode; any other value
        	// throws, so a new enum member needs its own case here.
        	switch(authentication)
			{
				case MailSmtpAuthentication.None:
					server.AuthMode = SMTPAuthMode.None;
					break;

				case MailSmtpAuthentication.Login:
					server.AuthMode = SMTPAuthMode.Login;
					break;

				case MailSmtpAuthentication.CramMd5:
					server.AuthMode = SMTPAuthMode.CramMD5;
					break;

				case MailSmtpAuthentication.Sasl:
					server.AuthMode = SMTPAuthMode.AuthSASL;
					break;

				default:
					throw new ArgumentOutOfRangeException("authentication");
			}
			
			return server;
		}

        #endregion

        #region Fields

		private readonly SMTP _smtpSender;
		private readonly object _syncRoot;

        #endregion
	}
}
