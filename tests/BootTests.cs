/*
 * Boots the game on a fresh, empty save folder and checks that no errors were logged and the
 * localisation tag is English.
 */
using CoreFramework;
using Xunit;

namespace Goth.Tests
{
    public sealed class BootTests
    {
        [Fact]
        public void BootsCleanly()
        {
            GameHost host = GameHost.Boot();
            // Anything logged above warning level during boot lands here, so this fails on any
            // such message.
            Assert.Empty(host.m_errors);
            Assert.Equal("English", GameHost.Service<LanguageService>().GetLocalisationTag());
        }
    }
}
