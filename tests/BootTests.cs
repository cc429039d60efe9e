using CoreFramework;
using Xunit;

namespace Goth.Tests
{
    public sealed class BootTests
    {
        [Fact]
        public void BootsCleanlyAndReloadsWhatItSaved()
        {
            GameHost host = GameHost.Boot();
            Assert.Empty(host.m_errors);
            Assert.Equal("English", GameHost.Service<LanguageService>().GetLocalisationTag());

            GameHost.Service<BankService>().Deposit("Grind", 7);
            int grind = GameHost.Service<BankService>().GetBalance("Grind", "DefaultPlayerBank");
            host.Restart();

            Assert.Empty(host.m_errors);
            Assert.Equal(grind, GameHost.Service<BankService>().GetBalance("Grind", "DefaultPlayerBank"));
        }
    }
}
