// Stand-in for the commercial SMTP library (Quiksoft.EasyMail.SMTP) that QuickSoftMailSender was
// written against, which no registry serves: only the members the sender calls. Sending is
// handed to System.Net.Mail; the servers are tried in order until one takes the message.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;

namespace Quiksoft.EasyMail.SMTP
{
	public enum SMTPAuthMode
	{
		None,
		Login,
		CramMD5,
		AuthSASL
	}

	public enum RecipientType
	{
		To,
		CC,
		BCC
	}

	public enum BodyPartFormat
	{
		Plain,
		HTML,
		XML,
		RTF
	}

	public enum AttachmentEncoding
	{
		Base64
	}

	public class SMTPServer
	{
		public SMTPServer(string name, int port)
		{
			Name = name;
			Port = port;
		}

		public string Name { get; set; }

		public int Port { get; set; }

		public string Account { get; set; }

		public string Password { get; set; }

		public SMTPAuthMode AuthMode { get; set; }
	}

	public class Address
	{
		public Address(string email, string name)
		{
			Email = email;
			Name = name;
		}

		public string Email { get; set; }

		public string Name { get; set; }
	}

	public class Recipient : Address
	{
		public Recipient(string email, string name, RecipientType type) : base(email, name)
		{
			Type = type;
		}

		public RecipientType Type { get; set; }
	}

	public class BodyPart
	{
		public BodyPart(string body, BodyPartFormat format)
		{
			Body = body;
			Format = format;
		}

		public string Body { get; set; }

		public BodyPartFormat Format { get; set; }
	}

	public class BodyPartCollection : List<BodyPart>
	{
		public void Add(string body, BodyPartFormat format)
		{
			Add(new BodyPart(body, format));
		}
	}

	public class Attachment
	{
		public Attachment(Stream content, string name)
		{
			Content = content;
			Name = name;
			CustomHeaders = new NameValueCollection();
		}

		public Stream Content { get; }

		public string Name { get; }

		public AttachmentEncoding Encoding { get; set; }

		public NameValueCollection CustomHeaders { get; }
	}

	public class EmailMessage
	{
		public Encoding CharsetEncoding { get; set; } = System.Text.Encoding.UTF8;

		public Address From { get; set; }

		public string Subject { get; set; }

		public string ReplyTo { get; set; }

		public List<Recipient> Recipients { get; } = new List<Recipient>();

		public BodyPartCollection BodyParts { get; } = new BodyPartCollection();

		public List<Attachment> Attachments { get; } = new List<Attachment>();
	}

	public class SMTP
	{
		public List<SMTPServer> SMTPServers { get; } = new List<SMTPServer>();

		/// <summary>
		/// Sends through the first server that accepts the message; the last failure is thrown.
		/// </summary>
		public void Send(EmailMessage message)
		{
			Exception failure = new InvalidOperationException("No SMTP server given");
			foreach (SMTPServer server in SMTPServers)
			{
				try
				{
					using (SmtpClient client = new SmtpClient(server.Name, server.Port))
					{
						if (server.AuthMode != SMTPAuthMode.None)
						{
							client.Credentials = new NetworkCredential(server.Account, server.Password);
						}
						client.Send(build(message));
					}
					return;
				}
				catch (SmtpException e)
				{
					failure = e;
				}
			}
			throw failure;
		}

		private static MailMessage build(EmailMessage message)
		{
			Encoding encoding = message.CharsetEncoding;
			MailMessage m = new MailMessage();
			m.From = new MailAddress(message.From.Email, message.From.Name, encoding);
			m.Subject = message.Subject;
			m.SubjectEncoding = encoding;
			if (message.ReplyTo != null)
			{
				m.ReplyToList.Add(message.ReplyTo);
			}
			foreach (Recipient r in message.Recipients)
			{
				MailAddress a = new MailAddress(r.Email, r.Name, encoding);
				(r.Type == RecipientType.To ? m.To : r.Type == RecipientType.CC ? m.CC : m.Bcc).Add(a);
			}
			// A lone plain or HTML part goes as the body: Mono's SmtpClient writes a single
			// alternate view beside attachments without its boundary.
			if (message.BodyParts.Count == 1 && message.BodyParts[0].Format <= BodyPartFormat.HTML)
			{
				m.Body = message.BodyParts[0].Body;
				m.BodyEncoding = encoding;
				m.IsBodyHtml = message.BodyParts[0].Format == BodyPartFormat.HTML;
			}
			else
			{
				foreach (BodyPart part in message.BodyParts)
				{
					m.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(part.Body, encoding, mediaType(part.Format)));
				}
			}
			foreach (Attachment a in message.Attachments)
			{
				System.Net.Mail.Attachment att = new System.Net.Mail.Attachment(a.Content, a.Name);
				att.TransferEncoding = TransferEncoding.Base64;
				if (a.CustomHeaders["Content-Type"] != null)
				{
					att.ContentType = new ContentType(a.CustomHeaders["Content-Type"]) { Name = a.Name };
				}
				if (a.CustomHeaders["Content-ID"] != null)
				{
					att.ContentId = a.CustomHeaders["Content-ID"];
				}
				m.Attachments.Add(att);
			}
			return m;
		}

		private static string mediaType(BodyPartFormat format)
		{
			switch (format)
			{
				case BodyPartFormat.HTML: return "text/html";
				case BodyPartFormat.XML: return "text/xml";
				case BodyPartFormat.RTF: return "application/rtf";
			}
			return "text/plain";
		}
	}
}
