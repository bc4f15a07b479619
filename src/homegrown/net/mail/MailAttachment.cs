namespace homegrown.net.mail
{
	using System;
	using System.IO;

	/// <summary>
	/// Provides a base class used to create an attachment for an <see cref="MailMessage"/>.
	/// </summary>
	public class MailAttachment : MailAttachmentBase
	{
        #region Constructors

		/// <summary>
		/// Initializes a new instance of the MailAttachment class by using the specified stream, content ID, content type, and display name.
		/// </summary>
		/// <param name="contentStream">A <see cref="Stream"/> that stores the content for this attachment.</param>
		/// <param name="contentId">The content ID for this attachment.</param>
		/// <param name="contentType">A <see cref="String"/> that contains the MIME Content-Type header value.</param>
		/// <param name="displayName">The name of the file to display.</param>
		/// <exception cref="ArgumentNullException">Must not be <see langword="null"/>: <paramref name="displayName"/>.</exception>
		public MailAttachment(string contentId, string contentType, Stream contentStream, string displayName) : base(contentId, contentType, contentStream)
		{
            // The stream overload has no file name to fall back on, so a display name is mandatory
            // here.
            if(displayName == null)
            {
                throw new ArgumentNullException("displayName");
            }

			this._displayName = displayName;
		}
		
		/// <summary>
		/// Initializes a new instance of the MailAttachment class by using the specified file name, content ID, content type, and display name.
		/// </summary>
		/// <param name="filePath">The path and name of the file to attach to this e-mail message. The file is opened for reading using a FileStream object with default values.</param>
		/// <param name="contentId">The content ID for this attachment.</param>
		/// <param name="contentType">A <see cref="String"/> that contains the MIME Content-Type header value.</param>
		/// <param name="displayName">The name of the file to display.</param>
		public MailAttachment(string contentId, string contentType, string filePath, string displayName) : base(contentId, contentType, filePath)
        {
            // With a file path the display name may be omitted; for "C:\docs\report.pdf" it
            // becomes "report.pdf".
            if(displayName == null)
            {
                displayName = Path.GetFileName(filePath);
            }
            _displayName = displayName;
		}


        #endregion

        #region Properties

		/// <summary>
		/// Gets the display name for this attachment.
		/// </summary>
		/// <value>A <see cref="String"/> that represents the name of the file to display.</value>
		public string DisplayName { get { return this._displayName; } }


        #endregion

        #region Fields

        private readonly string _displayName;

        #endregion
	}
}
