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
            string hash = PasswordUtil.GetHash("clave123");
            while (!hash.Contains("+"))
                hash = PasswordUtil.GetHash("clave123");
            Assert.True(PasswordUtil.ValidatePass("clave123", hash.Replace("+", " ")));
            Assert.False(PasswordUtil.ValidatePass("clave123", "c2hvcnQ="));
        }
    }
}
