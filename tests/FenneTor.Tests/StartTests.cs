/*
 * Verifies that a fresh start shows the login page with an acceptable terms-of-use popup.
 */
using Xunit;

namespace FenneTor.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void FirstStartShowsTheLoginPageWithTheTermsOfUse()
        {
            var screen = Phone.Screen();
            // Substring checks only, so the order and position of these markers aren't verified.
            Assert.Contains("=== LoginPage", screen);
            Assert.Contains("--- popup TermOfUseDialogPage", screen);
            Assert.Contains("[ACCEPT]", screen);
        }
    }
}
