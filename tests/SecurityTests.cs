using System.Text;
using sylevo.security;
using Xunit;

namespace BM5Launcher.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void BM5CryptoRoundTripsBytesWithTheSessionKey()
        {
            BM5Crypto crypto = new BM5Crypto();
            byte[] plain = Encoding.UTF8.GetBytes("NullCommand");

            byte[] encrypted = crypto.EncryptBytes(plain, "session-key");

            Assert.NotEqual(plain, encrypted);
            Assert.Equal(plain, crypto.DecryptBytes(encrypted, "session-key"));
        }
    }
}
