/*
 * Alternate message body whose content ID is a fresh GUID string on each construction.
 */
using System;
using System.IO;

namespace homegrown.net.mail
{
    public class MailAlternateView : MailAttachmentBase
    {
        public MailAlternateView(string contentType, Stream contentStream)
            : base(Guid.NewGuid().ToString(), contentType, contentStream)
        {}

        public MailAlternateView(string contentType, string filePath)
            : base(Guid.NewGuid().ToString(), contentType, filePath)
        {}
    }
}
