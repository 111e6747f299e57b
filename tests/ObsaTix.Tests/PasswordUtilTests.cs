/*
 * Tests PasswordUtil. A GetHash result validates only the password it came from. ValidatePass
 * still accepts a hash whose '+' signs became spaces, but rejects an unrelated Base64 string.
 */
using LogicaDeNegocio;
using Xunit;

namespace ObsaTix.Tests
{
    public class PasswordUtilTests
    {
        [Fact]
        public void HashValidatesOnlyItsOwnPassword()
        {
            string hash = PasswordUtil.GetHash("clave123");
            Assert.True(PasswordUtil.ValidatePass("clave123", hash));
            Assert.False(PasswordUtil.ValidatePass("clave124", hash));
        }

        [Fact]
        public void ValidatePassRules()
        {
            // A fixed salt whose hash holds '+' inside, where Trim doesn't reach.
            string hash = PasswordUtil.GetHash("clave123", new byte[] { 2, 2, 3, 4 });
            // The '+' must sit away from both ends, so the Replace below changes the inside of the
            // hash and not just its edges.
            Assert.Contains("+", hash.Trim('+'));
            Assert.True(PasswordUtil.ValidatePass("clave123", hash.Replace("+", " ")));
            Assert.False(PasswordUtil.ValidatePass("clave123", "c2hvcnQ="));
        }
    }
}
