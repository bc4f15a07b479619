#region Using Directives

using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;

#endregion

namespace homegrown.net.mail
{
	/// <summary>
	/// <para>
	/// Represents an email message that can be sent by using the <see cref="IMailSender"/> class.</para> 
	/// </summary>
	public class MailMessage
	{
        #region Constructors

		/// <summary>
		/// All recipient, view and attachment collections start empty, never null, so senders can
		/// enumerate them without checks. UTF-8 is the default encoding for subject, body, names
		/// and views.
		/// </summary>
		public MailMessage()
		{
			this._to = new MailAddressCollection();
			this._cc = new MailAddressCollection();
			this._bcc = new MailAddressCollection();
			this._alternateViews = new MailAlternateViewCollection();
            this._attachments = new MailAttachmentCollection();
            this._encoding = Encoding.UTF8;
		}
		
		/// <summary>
		/// Initializes a new instance of the MailMessage class using the specified <see cref="MailAddress"/> objects.
		/// </summary>
		/// <param name="fromAddress">A <see cref="MailAddress"/> that contains the address of the message sender.</param>
		/// <param name="toAddress">A <see cref="MailAddress"/> that contains the address of the recipient.</param>
		/// <exception cref="ArgumentNullException">Must not be <see langword="null"/>: <paramref name="fromAddress"/> or <paramref name="toAddress"/>.</exception>
		public MailMessage(MailAddress fromAddress, MailAddress toAddress) : this()
		{
            if(fromAddress == null)
            {
                throw new ArgumentNullException("fromAddress");
            }

            if(toAddress == null)
            {
                throw new ArgumentNullException("toAddress");
            }
            // From is required by both senders, which read From.Address without a null check.
            this._from = fromAddress;
			this._to.Add(toAddress);
		}

		/// <summary>
		/// Initializes a new instance of the MailMessage class using the specified strings.
		/// </summary>
		/// <param name="fromAddress">A <see cref="String"/> that contains the address of the sender of the e-mail message.</param>
		/// <param name="toAddress">A <see cref="String"/> that contains the address of the recipient of the e-mail message.</param>
		/// <exception cref="ArgumentNullException">Must not be <see langword="null"/>: <paramref name="fromAddress"/> or <paramref name="toAddress"/>.</exception>
		public MailMessage(string fromAddress, string toAddress) : this(new MailAddress(fromAddress, null), new MailAddress(toAddress, null))
		{
		}

        #endregion

        #region Properties

		public MailAddressCollection To { get { return this._to; } }
		
		public MailAddressCollection Cc { get { return this._cc; } }
		
		public MailAddressCollection Bcc { get { return this._bcc; } }
		
		public MailAlternateViewCollection AlternateViews { get { return this._alternateViews; } }
		
		public MailAttachmentCollection Attachments { get { return this._attachments; } }
		
		public MailAddress From { get { return this._from; } set { this._from = value; } }
		
		public string Subject { get { return this._subject; } set { this._subject = value; } }
		
		/// <summary>
		/// Gets or sets the message body.
		/// </summary>
		/// <value>The body of the mail message.</value>
		/// <remarks>
		///	<para>
		///	Used only if <see cref="AlternateViews"/> is empty, otherwise the
		/// views are used.</para>
		/// </remarks>
		public string Body { get { return this._body; } set { this._body = value; } }

		/// <summary>
		/// Gets or sets the value indicating wether the message body is HTML or not.
		/// </summary>
		/// <value>
		/// True if the message is in HTML format, false otherwise.
		/// </value>
		/// <remarks>
		///	<para>
		///	Used only if <see cref="AlternateViews"/> is empty, otherwise the
		/// views are used.</para>
		/// </remarks>
		public bool IsBodyHtml { get { return this._isBodyHtml; } set { this._isBodyHtml = value; } }

		/// <summary>
		/// Used by both senders for the subject, display names and body, and to decode alternate
		/// view streams for the Quiksoft backend; setting it to null makes those sends fail.
		/// </summary>
		public Encoding Encoding { get { return this._encoding; } set { this._encoding = value; } }
		
		/// <summary>
		/// Gets or sets the <see cref="MailAddress"/> that is used to reply to the e-mail message.
		/// </summary>
		/// <value>A <see cref="MailAddress"/> that contains the address information of the e-mail message sender.</value>
		public MailAddress ReplyTo { get { return this._replyTo; } set { this._replyTo = value; } }


        #endregion

        #region Fields

        private readonly MailAlternateViewCollection _alternateViews;
        private readonly MailAttachmentCollection _attachments;
        private readonly MailAddressCollection _bcc;
        private readonly MailAddressCollection _cc;
        private readonly MailAddressCollection _to;
        private MailAddress _from;
        private MailAddress _replyTo;
        private string _body;
        private Encoding _encoding;
        private bool _isBodyHtml;
        private string _subject;

        #endregion
	}
}
