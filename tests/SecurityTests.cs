/*
 * Checks the encryption classes and the client authentication paths when no dongle is present. One
 * theory round-trips text and bytes through each Crypto type, built by its parameterless
 * constructor; other tests cover key reuse, interop between the client and server variants, and
 * what the dongle and licence clients return without a dongle. The last test runs the key exchange
 * through a subclass that plays the server inside DoAuthenticationRequest, so both ends of the
 * exchange run in one process.
 */
using System;
using System.Text;
using homegrown.cryptography;
using homegrown.text;
using homegrown.util;
using homegrown.xml;
using Mono.Security.Cryptography;
using sylevo.bookmaker5.client;
using sylevo.security;
using sylevo.security.client;
using sylevo.bookmaker5.standin;
using Xunit;

namespace BM5Launcher.Tests
{
    public class SecurityTests
    {
        [Theory]
        [InlineData(typeof(BM5Crypto))]
        [InlineData(typeof(ClientCrypto))]
        [InlineData(typeof(ServerCrypto))]
        [InlineData(typeof(JavaCrypto))]
        [InlineData(typeof(RijandelCrypto))]
        [InlineData(typeof(CurrentUserCrypto))]
        public void CryptoRoundTripsTextAndBytesWithItsKey(Type type)
        {
            // Each listed type needs a public parameterless constructor for Activator to create
            // it.
            Crypto crypto = (Crypto)Activator.CreateInstance(type);
            // The umlaut and ß check that non-ASCII text survives the string round trip.
            string plain = "<request type=\"100\">Grüße</request>";
            byte[] bytes = { 1, 2, 3, 4, 5 };

            string encrypted = crypto.Encrypt(plain, "key");

            Assert.NotEqual(plain, encrypted);
            Assert.Equal(plain, crypto.Decrypt(encrypted, "key"));
            Assert.Equal(bytes, crypto.DecryptBytes(crypto.EncryptBytes(bytes, "key"), "key"));
        }

        [Fact]
        public void RijandelCryptoKeepsTheLastKeyForTheOneArgumentCalls()
        {
            RijandelCrypto crypto = new RijandelCrypto();
            string encrypted = crypto.Encrypt("text", "key");

            Assert.Equal("text", crypto.Decrypt(encrypted));
            // Encrypting again without a key repeats the earlier output, so the two-argument call
            // kept "key" and encryption of the same text and key is repeatable.
            Assert.Equal(encrypted, crypto.Encrypt("text"));
        }

        [Fact]
        public void ClientCryptoAndServerCryptoReadEachOthersBytes()
        {
            byte[] plain = Encoding.UTF8.GetBytes("client and server share salt and vector");

            // Each direction crosses classes, so both must derive the same key and vector from
            // "key".
            Assert.Equal(plain, new ServerCrypto().DecryptBytes(new ClientCrypto().EncryptBytes(plain, "key"), "key"));
            Assert.Equal(plain, new ClientCrypto().DecryptBytes(new ServerCrypto().EncryptBytes(plain, "key"), "key"));
        }

        [Fact]
        public void DongleCryptoReportsNoDongle()
        {
            DongleCrypto dongle = new DongleCrypto();

            Assert.False(DongleCrypto.HasDongleWithUserCode((int)DongleCodes.UserCode, false));
            Assert.False(DongleCrypto.HasDongle());
            Assert.True(string.IsNullOrEmpty(DongleCrypto.DongleSerial(false)));
            Assert.Equal("", dongle.Encrypt("serial", "unused"));
            // Without a dongle both directions give the empty string whatever the input.
            Assert.Equal("", dongle.Decrypt("c2VyaWFs", "unused"));
        }

        [Fact]
        public void BM5ClientWithoutDongleFailsToStartAndToAuthenticate()
        {
            int requests = 0;
            using (LocalHttpServer server = new LocalHttpServer(c => requests++))
            {
                BM5Client client = new BM5Client();
                client.Server = server.Host;

                BM5ClientException started = Assert.Throws<BM5ClientException>(() => client.Start());
                BM5ClientException authenticated = Assert.Throws<BM5ClientException>(() => client.Authenticate());

                Assert.Equal(BM5ClientExceptionType.DongleNotFound, started.Type);
                Assert.Equal(BM5ClientExceptionType.AuthenticationFailed, authenticated.Type);
                Assert.False(client.Authenticated);
                // No request reaches the server, so both calls fail on the missing dongle before
                // any HTTP traffic.
                Assert.Equal(0, requests);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("17-1234567")]
        public void LicenceClientGivesNoSessionWithoutDongle(string dongleSerial)
        {
            // The server answers every call with 500, so no part of the result can come from a
            // successful reply.
            using (LocalHttpServer server = new LocalHttpServer(c => c.Response.StatusCode = 500))
            {
                AuthenticationService service = new AuthenticationService();
                service.Url = string.Format("http://{0}/LicenseServer/AuthenticationService.asmx", server.Host);
                ClientAuthentication authentication = new ClientAuthentication(dongleSerial, service, 101, new Logger());

                string sessionId;
                byte[] key;
                bool validDongle;
                authentication.GetAuthenticationInfo(out sessionId, out key, out validDongle);

                // Both a null and a given serial end with an empty session, an empty key and
                // validDongle false.
                Assert.Equal(string.Empty, sessionId);
                Assert.Empty(key);
                Assert.False(validDongle);
            }
        }

        /// <summary>The handshake of the application and licence clients, behind their dongle checks.</summary>
        private class Handshake : BaseClientAuthentication
        {
            /// <summary>
            /// Static generation takes a fixed group instead of searching for a new prime, which
            /// keeps construction quick.
            /// </summary>
            public DiffieHellman Server = new DiffieHellmanManaged(1536, 160, DHKeyGeneration.Static);
            public byte[] ServerShared;

            protected override string DoAuthenticationRequest(string data)
            {
                // Requests arrive as base64 of zipped XML under the entry name "serverrequest";
                // the reply is packed the same way under "serverresponse".
                Element request = Document.LoadText(Encoding.UTF8.GetString(ByteUtil.UnZip("serverrequest", Convert.FromBase64String(data)))).Root;
                Document response = new Document("serverresponse");
                // An empty param2 marks the first round, answered with the session id, prime,
                // generator and server public value; in the second round param2 holds the client's
                // public value, from which the server derives its copy of the secret, and param1
                // must echo the session id to get "OK".
                if (request.GetAttribute("param2").IsEmpty())
                {
                    DHParameters p = Server.ExportParameters(false);
                    response.Root.SetAttribute("param1", "dh-session");
                    response.Root.SetAttribute("param2", Convert.ToBase64String(p.P));
                    response.Root.SetAttribute("param3", Convert.ToBase64String(p.G));
                    response.Root.SetAttribute("param4", Convert.ToBase64String(Server.CreateKeyExchange()));
                }
                else
                {
                    ServerShared = Server.DecryptKeyExchange(Convert.FromBase64String(request.GetAttribute("param2")));
                    response.Root.SetAttribute("param1", request.GetAttribute("param1") == "dh-session" ? "OK" : "NO");
                }
                return Convert.ToBase64String(ByteUtil.Zip("serverresponse", Encoding.UTF8.GetBytes(response.Xml)));
            }
        }

        [Fact]
        public void HandshakeAgreesOnTheSessionKeyWithTheServer()
        {
            Handshake handshake = new Handshake { Log = new Logger() };

            string sessionId;
            byte[] key;
            Assert.True(handshake.GetAuthenticationInfo(out sessionId, out key));

            Assert.Equal("dh-session", sessionId);
            Assert.NotEmpty(key);
            // Equal keys show both sides derived the same secret from each other's public values.
            Assert.Equal(handshake.ServerShared, key);
        }
    }
}
