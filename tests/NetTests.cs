/*
 * Tests the launcher's network commands and helpers against servers that each test starts itself:
 * an HttpListener wrapper for HTTP, raw sockets that cut a reply short, the session kicker's own
 * listener and an in-process FTP host. Most tests build a command, call Execute once, then read
 * State, Response, Progress or Message. The commands tested for failure report it through State
 * rather than by throwing. Handler lambdas run on the server's side and write into locals, and the
 * test checks those locals after the call returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using homegrown.command;
using homegrown.net;
using homegrown.net.util;
using homegrown.text;
using homegrown.wmi;
using Microsoft.Extensions.DependencyInjection;
using sylevo.bookmaker5.client;
using sylevo.bookmaker5.standin;
using Xunit;

namespace BM5Launcher.Tests
{
    public class NetTests
    {
        /// <summary>
        /// Twenty bytes of UTF-8 used as download, upload and FTP content; the FTP test's expected
        /// message depends on that length.
        /// </summary>
        private static readonly byte[] Payload = Encoding.UTF8.GetBytes("update package 5.2.1");

        /// <summary>
        /// Reads the request stream to its end, so it blocks until the client has sent the whole
        /// body; the bytes are kept for the handler to compare later.
        /// </summary>
        private static byte[] readBody(HttpListenerRequest request)
        {
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            return body.ToArray();
        }

        private static void answer(HttpListenerContext context, byte[] body)
        {
            // The length goes out in the headers, so it has to be set before the first write to
            // the output stream; the client then knows where the body ends.
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HttpGetLoadsTheUrlIntoSaveAsOrResponse(bool toFile)
        {
            // A fresh GUID name keeps repeated or parallel runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            using (LocalHttpServer server = new LocalHttpServer(c => answer(c, Payload)))
            {
                // With SaveAs null the bytes are expected in Response instead of on disk.
                HttpGet get = new HttpGet { Url = "http://" + server.Host + "/updates/app.zip", SaveAs = toFile ? file : null };

                get.Execute();

                Assert.Equal(CommandState.Finished, get.State);
                // Progress counts received bytes, so after a full download it equals the payload's
                // 20.
                Assert.Equal(Payload.Length, get.Progress);
                Assert.Equal(Payload, toFile ? File.ReadAllBytes(file) : get.Response);
                // In the false case no file is written, and File.Delete on a missing path does
                // nothing, so the same cleanup serves both cases.
                File.Delete(file);
            }
        }

        // Answers with the head and a part of the body, then resets the connection.
        private static string breakingServer()
        {
            // Port 0 lets the system pick a free port; the returned URL reads it back from
            // LocalEndpoint after Start.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (Socket peer = listener.AcceptSocket())
                {
                    // Reads the request before replying; its content is ignored.
                    peer.Receive(new byte[4096]);
                    // The header promises 100 bytes but only six follow, so the client is still
                    // waiting for 94 more.
                    peer.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100\r\n\r\nupdate"));
                    // The pause gives the client time to read the head and the partial body before
                    // the connection goes.
                    Thread.Sleep(300);
                    // A linger time of zero makes closing the socket send a reset instead of a
                    // normal close, so the client sees an error rather than a plain end of stream.
                    peer.LingerState = new LingerOption(true, 0);
                }
                listener.Stop();
            });
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/updates/app.zip";
        }

        [Fact]
        public void HttpGetReleasesTheFileWhenTheDownloadBreaksOff()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            HttpGet get = new HttpGet { Url = breakingServer(), SaveAs = file };

            get.Execute();

            Assert.Equal(CommandState.Error, get.State);
            // Writing to the same path only works if HttpGet closed its file when the transfer
            // failed; a handle still open would make this throw.
            File.WriteAllBytes(file, Payload);
            File.Delete(file);
        }

        [Fact]
        public void WebDownloadGivesNullWhenTheDownloadBreaksOff()
        {
            string url = breakingServer();
            // Running on a task lets the Wait below fail after ten seconds if the download never
            // ends, instead of hanging the run.
            Task<byte[]> download = Task.Run(() => new WebDownload().Download(url, null));

            Assert.True(download.Wait(10000));
            Assert.Null(download.Result);
        }

        [Fact]
        public void HttpGetReportsA404AsAnError()
        {
            using (LocalHttpServer server = new LocalHttpServer(c => c.Response.StatusCode = 404))
            {
                HttpGet get = new HttpGet { Url = "http://" + server.Host + "/updates/missing.zip" };

                get.Execute();

                Assert.Equal(CommandState.Error, get.State);
                Assert.IsType<NetException>(get.Exception);
                Assert.Contains("404", get.Message);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HttpPostSendsFieldsAsAFormOrWithTheFileAsMultipartAndKeepsTheReply(bool withFile)
        {
            string posted = null;
            string contentType = null;
            using (LocalHttpServer server = new LocalHttpServer(c =>
            {
                // Captured on the server side; the assertions read these after Execute returns.
                contentType = c.Request.ContentType;
                posted = Encoding.UTF8.GetString(readBody(c.Request));
                answer(c, Encoding.UTF8.GetBytes("stored"));
            }))
            {
                // With Content null there is no file part and the post goes out as a plain form;
                // with Content set, FieldName and FileName label the file part.
                HttpPost post = new HttpPost { UploadUrl = "http://" + server.Host + "/upload", Content = withFile ? Payload : null, FieldName = "file", FileName = "log.txt" };
                post.AdditionalFields.Add("user", "tester");
                // The ampersand checks value encoding: in the form body it must arrive as %26, or
                // it would split the field in two.
                post.AdditionalFields.Add("dept", "R&D");

                post.Execute();

                Assert.Equal(CommandState.Finished, post.State);
                Assert.Equal("stored", post.Response);
                Assert.Equal(HttpStatusCode.OK, post.GetResponseStatusCode());
                if (!withFile)
                {
                    Assert.Equal("application/x-www-form-urlencoded", contentType);
                    Assert.Equal("user=tester&dept=R%26D", posted);
                    return;
                }
                // Nine is the length of "boundary=", so the rest of the header is the boundary
                // string, used to check the closing delimiter after the file part.
                string boundary = contentType.Substring(contentType.IndexOf("boundary=") + 9);
                Assert.StartsWith("multipart/form-data", contentType);
                Assert.Contains("Content-Disposition: form-data; name=\"user\"\r\n\r\ntester\r\n", posted);
                // The file part comes last: its data is followed directly by the boundary with two
                // trailing dashes that ends the body.
                Assert.Contains("name=\"file\"; filename=\"log.txt\"\r\nContent-Type: application/octet-stream\r\n\r\nupdate package 5.2.1\r\n--" + boundary + "--", posted);
            }
        }

        [Fact]
        public void WebUploadPutsTheContent()
        {
            string method = null;
            byte[] body = null;
            using (LocalHttpServer server = new LocalHttpServer(c => { method = c.Request.HttpMethod; body = readBody(c.Request); answer(c, Encoding.UTF8.GetBytes("stored")); }))
            {
                // more uploads to one host than it has connections
                for (int i = 0; i < 3; i++)
                {
                    WebUpload upload = new WebUpload { UploadUrl = "http://" + server.Host + "/files/app.zip", Content = Payload };

                    // Each upload gets ten seconds, so one that never obtains a connection fails
                    // here instead of blocking.
                    Assert.True(Task.Run(() => upload.Execute()).Wait(10000));

                    Assert.Equal(CommandState.Finished, upload.State);
                    Assert.Equal("PUT", method);
                    Assert.Equal(Payload, body);
                }
            }
        }

        [Theory]
        [InlineData(200)]
        [InlineData(302)]
        [InlineData(404)]
        public void CheckWebResourceIsTrueOnlyFor200(int status)
        {
            using (LocalHttpServer server = new LocalHttpServer(c =>
            {
                c.Response.StatusCode = status;
                // The location is set for every status; for 302 the expected result is the status
                // name, not anything found at /elsewhere.
                c.Response.RedirectLocation = "/elsewhere";
            }))
            {
                string result;
                string url = server.Host + "/BM5Server.asmx";

                // more checks of one host than it has connections
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(status == 200, HttpUtil.CheckWebResource(url, 3000, false, out result));
                    if (status == 404)
                    {
                        Assert.Contains("(404)", result);
                    }
                    else
                    {
                        // For 200 the result is the formatted URL, for 302 the name of the
                        // HttpStatusCode value.
                        Assert.Equal(status == 200 ? "http://" + url : ((HttpStatusCode)status).ToString(), result);
                    }
                }
            }
        }

        [Fact]
        public void FormatUrlKeepsTheSchemeGiven()
        {
            Assert.Equal("https://example.org/BM5Server.asmx", HttpUtil.FormatUrl("https://example.org/BM5Server.asmx", false));
            // A host without a scheme gets https when the second argument is true.
            Assert.Equal("https://example.org/BM5Server.asmx", HttpUtil.FormatUrl("example.org/BM5Server.asmx", true));
        }

        [Fact]
        public void CheckWebResourceGivesTheErrorWhereNoServerAnswers()
        {
            string result;

            // FreePort gives a port with nothing listening, so the connection is refused and the
            // result carries error text.
            Assert.False(HttpUtil.CheckWebResource("127.0.0.1:" + LocalHttpServer.FreePort() + "/BM5Server.asmx", 3000, false, out result));
            Assert.False(string.IsNullOrEmpty(result));
        }

        [Theory]
        [InlineData("127.0.0.1", PingState.OK)]
        [InlineData("no-such-host.invalid", PingState.HostNotFound)]
        [InlineData("", PingState.HostNotFound)]
        public void PingReportsTheHostsState(string host, PingState expected)
        {
            // The .invalid top-level domain never resolves, so that lookup fails; an empty host is
            // expected to give the same state.
            Ping ping = new Ping();

            ping.PingHost(host);

            Assert.Equal(expected, ping.State);
        }

        [Theory]
        [InlineData("198.51.100.77", "198.51.100.0/24", true)]
        [InlineData("198.51.101.77", "198.51.100.0/24", false)]
        [InlineData("203.0.113.200", "203.0.113.128/25", true)]
        [InlineData("203.0.113.20", "203.0.113.128/25", false)]
        [InlineData("192.0.2.9", "192.0.0.0/255.255.0.0", true)]
        [InlineData("198.51.100.9", "198.51.100.77/24", true)]
        [InlineData("192.0.2.9", "192.0.2.9", true)]
        [InlineData("192.0.2.10", "192.0.2.9/32", false)]
        [InlineData("192.0.2.10", "0.0.0.0/0", true)]
        [InlineData("not-an-address", "192.0.2.0/24", false)]
        [InlineData("192.0.2.9", "not-a-subnet", false)]
        public void SubnetUtilMatchesAddressesInTheSubnet(string ip, string subnet, bool expected)
        {
            Assert.Equal(expected, SubnetUtil.Match(ip, subnet));
        }

        [Theory]
        [InlineData(false, "198.51.100.7, 203.0.113.2", "203.0.113.1", "198.51.100.7")]
        [InlineData(false, "198.51.100.7, 192.0.2.50, 203.0.113.2", "203.0.113.1", "192.0.2.50")]
        [InlineData(false, "198.51.100.7", "192.0.2.99", "192.0.2.99")]
        [InlineData(false, "", "203.0.113.1", "203.0.113.1")]
        [InlineData(true, "198.51.100.7, 192.0.2.50", "192.0.2.99", "198.51.100.7")]
        [InlineData(false, "2001:db8::7, 203.0.113.2", "203.0.113.1", "2001:db8::7")]
        public void XForwardedForFindsTheClientBehindTrustedProxies(bool trustAll, string header, string peer, string expected)
        {
            XForwardedFor xff = new XForwardedFor(trustAll);
            xff.AddTrustedServer(IPAddress.Parse("203.0.113.1"));
            xff.AddTrustedServer(IPAddress.Parse("203.0.113.2"));

            Assert.Equal(expected, xff.DetermineActualAddress(header, peer));
        }

        [Theory]
        [InlineData("198.51.100.7, proxy.example.org", "203.0.113.1")]
        [InlineData("198.51.100.7", "peer")]
        public void XForwardedForRejectsWhatIsNoAddress(string header, string peer)
        {
            // A host name, in the header or as the peer, is no address and makes the call throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new XForwardedFor(false).DetermineActualAddress(header, peer));
        }

        [Fact]
        public void RemoteSessionKickerClosesAConnectionThePeerLeftMidMessage()
        {
            int port = LocalHttpServer.FreePort();
            IPEndPoint local = new IPEndPoint(IPAddress.Loopback, port);
            // The kicker listens on local and lists local as its only remote, so the test's
            // loopback connection is let through; "shared" is the key both sides hash with.
            RemoteSessionKicker kicker = new RemoteSessionKicker(local, new[] { local }, "shared", new Logger(), 1000, 1000);
            kicker.Start();
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    // Only four leading bytes are sent, then the send side is shut, so the kicker
                    // reaches the end of the stream mid-message.
                    client.Client.Send(new byte[] { 0x23, 0xd3, 0x24, 0xe5 });
                    client.Client.Shutdown(SocketShutdown.Send);

                    IAsyncResult read = client.GetStream().BeginRead(new byte[2], 0, 2, null, null);

                    Assert.True(read.AsyncWaitHandle.WaitOne(3000));
                    // A read of zero bytes means the kicker closed the connection instead of
                    // waiting on it.
                    Assert.Equal(0, client.GetStream().EndRead(read));
                }
            }
            finally
            {
                kicker.Stop();
            }
        }

        [Fact]
        public void RemoteSessionKickerReadsAKickThatArrivesInPieces()
        {
            int port = LocalHttpServer.FreePort();
            IPEndPoint local = new IPEndPoint(IPAddress.Loopback, port);
            RemoteSessionKicker kicker = new RemoteSessionKicker(local, new[] { local }, "shared", new Logger(), 1000, 1000);
            int kicked = 0;
            kicker.ShouldBeKicked += (s, e) => kicked = e.UserId;
            kicker.Start();
            try
            {
                // nonce, id count 1, id 42; the hash covers them and the shared key
                byte[] signed = new byte[16];
                BitConverter.GetBytes(1).CopyTo(signed, 8);
                BitConverter.GetBytes(42).CopyTo(signed, 12);
                // SHA-256 over the 16 signed bytes followed by the UTF-8 key gives 32 bytes, and
                // that length is sent ahead of the hash.
                byte[] hash = new SHA256Managed().ComputeHash(signed.Concat(Encoding.UTF8.GetBytes("shared")).ToArray());
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    client.ReceiveTimeout = 3000;
                    // The first send stops after 14 of the 16 signed bytes, inside the id, and the
                    // pause lets the kicker read that part alone; the rest, the hash length and
                    // the hash follow in one second send.
                    client.Client.Send(new byte[] { 0x23, 0xd3, 0x24, 0xe5 }.Concat(signed.Take(14)).ToArray());
                    Thread.Sleep(300);
                    client.Client.Send(signed.Skip(14).Concat(BitConverter.GetBytes(hash.Length)).Concat(hash).ToArray());
                    byte[] status = new byte[2];

                    Assert.Equal(2, client.GetStream().Read(status, 0, 2));
                    // The reply is two bytes read as a 16-bit integer; the test expects 200, and
                    // the event to have carried id 42.
                    Assert.Equal(200, BitConverter.ToInt16(status, 0));
                }
                Assert.Equal(42, kicked);
            }
            finally
            {
                kicker.Stop();
            }
        }

        [Fact]
        public void RemoteSessionKickerGoesOnAcceptingAfterABlockedConnection()
        {
            int port = LocalHttpServer.FreePort();
            // only 127.0.0.2 is a remote, so connections from 127.0.0.1 are blocked
            RemoteSessionKicker kicker = new RemoteSessionKicker(new IPEndPoint(IPAddress.Loopback, port), new[] { new IPEndPoint(IPAddress.Parse("127.0.0.2"), port) }, "shared", new Logger(), 1000, 1000);
            kicker.Start();
            try
            {
                // A second connection after the first was turned away shows the listener still
                // accepts; each read finishing within three seconds shows the connection was dealt
                // with rather than left pending.
                for (int i = 0; i < 2; i++)
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                    {
                        IAsyncResult read = client.GetStream().BeginRead(new byte[2], 0, 2, null, null);

                        Assert.True(read.AsyncWaitHandle.WaitOne(3000));
                    }
                }
            }
            finally
            {
                kicker.Stop();
            }
        }

        [Fact]
        public void UserAgentNamesTheOSWhereWMIIsMissing()
        {
            string agent = new BM5Client().UserAgent;

            Assert.Contains("(" + Environment.OSVersion.VersionString + "; ", agent);
            // Machine.OSVersion is expected to equal Environment's version string, and the user
            // agent carries it in parentheses followed by "; ".
            Assert.Equal(Environment.OSVersion.VersionString, Machine.OSVersion);
        }

        /// <summary>
        /// Membership for the FTP host that accepts one user name and password pair; any other pair
        /// gets InvalidLogin.
        /// </summary>
        private class TestMembership : IMembershipProvider
        {
            public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
            {
                if (username != "uploader" || password != "s3cret")
                {
                    return Task.FromResult(new MemberValidationResult(MemberValidationStatus.InvalidLogin));
                }
                // The non-null authentication type "test" makes the identity count as
                // authenticated; the name claim holds the user name.
                ClaimsPrincipal user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, username) }, "test"));
                return Task.FromResult(new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, user));
            }
        }

        /// <summary>
        /// Connects once to see whether anything listens on the port; a refused connection raises
        /// SocketException and gives false.
        /// </summary>
        private static bool accepts(int port)
        {
            try
            {
                using (new System.Net.Sockets.TcpClient("127.0.0.1", port)) return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        [Theory]
        [InlineData("s3cret", CommandState.Finished)]
        [InlineData("wrong", CommandState.Error)]
        public void FtpUploadPutsTheFileOnTheServer(string password, CommandState expected)
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(root, "logs"));
            int port = LocalHttpServer.FreePort();
            ServiceCollection services = new ServiceCollection();
            // The server's file system is rooted at the temp folder, so the upload's "logs" path
            // lands in the directory created above.
            services.Configure<DotNetFileSystemOptions>(o => o.RootPath = root);
            services.Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = port; });
            services.AddFtpServer(b => b.UseDotNetFileSystem());
            services.AddSingleton<IMembershipProvider, TestMembership>();
            using (ServiceProvider provider = services.BuildServiceProvider())
            {
                IFtpServerHost host = provider.GetRequiredService<IFtpServerHost>();
                host.StartAsync(CancellationToken.None).Wait();
                // the server's listener comes up after StartAsync returns
                for (int i = 0; i < 100 && !accepts(port); i++) Thread.Sleep(50);
                try
                {
                    // Host carries the port after a colon; Path names the folder below the server
                    // root.
                    FtpUpload upload = new FtpUpload { Host = "127.0.0.1:" + port, Path = "logs", User = "uploader", Pass = password, FileName = "launcher.log", Content = Payload };

                    upload.Execute();

                    Assert.Equal(expected, upload.State);
                    string stored = Path.Combine(root, "logs", "launcher.log");
                    if (expected == CommandState.Finished)
                    {
                        Assert.Equal(Payload, File.ReadAllBytes(stored));
                        // 20 is the payload's byte length; the message names the file, its size
                        // and the host.
                        Assert.Equal("File launcher.log (20 bytes) uploaded to 127.0.0.1:" + port, upload.Message);
                    }
                    else
                    {
                        // With the wrong password the login fails, and no file may appear.
                        Assert.False(File.Exists(stored));
                    }
                }
                finally
                {
                    // Stopping in finally frees the port even when an assertion fails, and the
                    // folder is deleted only after the host stops.
                    host.StopAsync(CancellationToken.None).Wait();
                    Directory.Delete(root, true);
                }
            }
        }
    }
}
