/*
 * Each test runs once with Net20MailSender and once with QuickSoftMailSender against a netDumbster
 * SMTP server on a loopback port. The message that arrives is read back through MimeKit to compare
 * its subject, recipients, text, HTML view and exact attachment bytes. The asynchronous tests
 * start sends with BeginSend and check two things: that EndSend waits for two overlapping sends,
 * and that it rethrows the failure of a send to a port with nothing started on it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using homegrown.net.mail;
using MimeKit;
using netDumbster.smtp;
using sylevo.bookmaker5.standin;
using Xunit;

namespace BM5Launcher.Tests
{
    public class MailTests
    {
        /// <summary>
        /// Any kind other than net20 gives the QuickSoft sender, which is also told to use no SMTP
        /// authentication; both senders get null for the two arguments after the port.
        /// </summary>
        private static IMailSender sender(string kind, int port)
        {
            if (kind == "net20")
            {
                return new Net20MailSender("127.0.0.1", port, null, null);
            }
            return new QuickSoftMailSender("127.0.0.1", port, null, null, MailSmtpAuthentication.None);
        }

        private static MailMessage message(byte[] attached)
        {
            MailMessage m = new MailMessage(new MailAddress("launcher@example.org", "Launcher"), new MailAddress("support@example.org", "Support"));
            m.Cc.Add(new MailAddress("copy@example.org", null));
            m.Subject = "Log of the launcher";
            m.Body = "The log is attached.";
            if (attached != null)
            {
                m.Attachments.Add(new MailAttachment("log", "text/plain", new MemoryStream(attached), "launcher.log"));
            }
            return m;
        }

        private static SimpleSmtpServer start()
        {
            // The message store is enabled so ReceivedEmail keeps each raw message for received to
            // parse.
            return Configuration.Configure().WithAddress(System.Net.IPAddress.Loopback).WithPort(LocalHttpServer.FreePort()).EnableMessageStore(true).Build();
        }

        private static MimeMessage received(SimpleSmtpServer server)
        {
            // Polls at most 50 times at 100 ms, about five seconds, because the server may store
            // the message after Send has returned; once the wait ends, the count must be exactly
            // one.
            for (int i = 0; i < 50 && server.ReceivedEmailCount == 0; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(1, server.ReceivedEmailCount);
            return MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(server.ReceivedEmail[0].Data)));
        }

        [Theory]
        [InlineData("net20")]
        [InlineData("quicksoft")]
        public void SenderDeliversAMessageWithItsAttachment(string kind)
        {
            // Two lines with CRLF endings, so comparing the decoded bytes at the end also checks
            // that the line ends came through the transfer encoding unchanged.
            byte[] attached = Encoding.UTF8.GetBytes("21:47 started\r\n21:48 logged on\r\n");
            using (SimpleSmtpServer server = start())
            {
                sender(kind, server.Configuration.Port).Send(message(attached));

                MimeMessage got = received(server);
                Assert.Equal("Log of the launcher", got.Subject);
                Assert.Equal("support@example.org", got.To.Mailboxes.Single().Address);
                Assert.Equal("copy@example.org", got.Cc.Mailboxes.Single().Address);
                Assert.Contains("The log is attached.", got.TextBody);
                // Single also fails if the message carries more or fewer than one attachment part.
                MimePart part = got.Attachments.OfType<MimePart>().Single();
                Assert.Equal("launcher.log", part.FileName);
                MemoryStream content = new MemoryStream();
                part.Content.DecodeTo(content);
                Assert.Equal(attached, content.ToArray());
            }
        }

        [Theory]
        [InlineData("net20")]
        [InlineData("quicksoft")]
        public void SenderDeliversAnHtmlView(string kind)
        {
            using (SimpleSmtpServer server = start())
            {
                MailMessage m = message(null);
                // message(null) adds no attachment, so only the body and this HTML view go out.
                m.AlternateViews.Add(new MailAlternateView("text/html", new MemoryStream(Encoding.UTF8.GetBytes("<p>The log is attached.</p>"))));

                sender(kind, server.Configuration.Port).Send(m);

                Assert.Equal("<p>The log is attached.</p>", received(server).HtmlBody);
            }
        }

        [Theory]
        [InlineData("net20")]
        [InlineData("quicksoft")]
        public void EndSendWaitsForTwoOverlappingBackgroundSends(string kind)
        {
            using (SimpleSmtpServer server = start())
            {
                IMailSender s = sender(kind, server.Configuration.Port);
                // Both sends are started on the same sender before either is ended, so they may
                // run at the same time; after both EndSend calls, each must have arrived.
                IAsyncResult first = s.BeginSend(message(null));
                IAsyncResult second = s.BeginSend(message(null));

                s.EndSend(first);
                s.EndSend(second);

                Assert.Equal(2, server.ReceivedEmailCount);
            }
        }

        [Theory]
        [InlineData("net20")]
        [InlineData("quicksoft")]
        public void EndSendRethrowsTheFailureOfABackgroundSend(string kind)
        {
            // FreePort stops its probe listener before returning, and nothing is started on that
            // port, so the send has nowhere to connect.
            IMailSender s = sender(kind, LocalHttpServer.FreePort());

            IAsyncResult result = s.BeginSend(message(new byte[] { 1 }));

            // Waits up to 30 seconds for the background send to end before EndSend is asked to
            // rethrow its failure.
            Assert.True(result.AsyncWaitHandle.WaitOne(30000));
            Assert.ThrowsAny<Exception>(() => s.EndSend(result));
            // A result handed to the EndSend of a different sender instance is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => sender(kind, 25).EndSend(result));
        }
    }
}
