/*
 * Base class for message parts made of a content ID, a content type and a stream of content. It
 * owns the stream it is given and disposes of it together with itself.
 */
using System;
using System.IO;

namespace homegrown.net.mail
{
    public abstract class MailAttachmentBase : IDisposable
    {
        private readonly string _contentId;
        private readonly Stream _contentStream;
        private readonly string _contentType;

        protected MailAttachmentBase(string contentId, string contentType, Stream contentStream)
        {
            // All three values are required; a null throws before any field is set.
            if (contentId == null)
                throw new ArgumentNullException("contentId");
            if (contentType == null)
                throw new ArgumentNullException("contentType");
            if (contentStream == null)
                throw new ArgumentNullException("contentStream");

            _contentId = contentId;
            _contentType = contentType;
            _contentStream = contentStream;
        }

        /// <summary>
        /// The file is opened read-only with read sharing and stays open until Dispose.
        /// </summary>
        protected MailAttachmentBase(string contentId, string contentType, string filePath)
            : this(contentId, contentType, File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
        }

        public string ContentId
        {
            get { return _contentId; }
        }

        public string ContentType
        {
            get { return _contentType; }
        }

        public Stream ContentStream
        {
            get { return _contentStream; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Derived classes can override this to release their own resources, and should call the
        /// base so that the stream is still disposed of.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _contentStream != null)
                _contentStream.Dispose();
        }
    }
}
