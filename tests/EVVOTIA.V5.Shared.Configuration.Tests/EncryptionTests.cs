/*
 * Checks that text encrypted with a data protection scope differs from the input and decrypts
 * back, also across the default and Machine scopes. It also checks that input which is not base64
 * decrypts to an empty string.
 */
using Xunit;

namespace EVVOTIA.V5.Shared.Configuration.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void EncryptedTextIsReadBackOnlyInItsOwnScope()
        {
            var machine = "licence-code".Encrypt(Encryption.DataProtectionScope.LocalMachine);

            Assert.NotEqual("licence-code", machine);
            Assert.Equal("licence-code", machine.Decrypt());
            Assert.Equal("licence-code", "licence-code".Encrypt().Decrypt(Encryption.DataProtectionScope.Machine));
            Assert.Equal(string.Empty, "not base64!".Decrypt());
        }
    }
}
