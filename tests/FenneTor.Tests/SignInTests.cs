using Xunit;

namespace FenneTor.Tests
{
    public class SignInTests : PhoneTest
    {
        [Fact]
        public void KnownUserSignsInToTheDashboard()
        {
            var screen = SignIn("alice@vendor.example", "Alice#2024");
            Assert.Contains("=== MainPage", screen);
            Assert.Contains("NWE-30XA-0101", screen);
        }

        [Fact]
        public void AcceptedTermsAreRememberedOnTheNextStart()
        {
            Phone.Do("tap ACCEPT");
            Restart();
            var screen = Phone.Screen();
            Assert.Contains("=== LoginPage", screen);
            Assert.DoesNotContain("TermOfUseDialogPage", screen);
        }
    }
}
