/*
 * Checks the way into the dashboard. It covers the terms dialog and the device id made once per
 * install; sign-in of known users with their tenants, permissions and preferences; each way a
 * sign-in is refused; the minimum-version and optional-update alerts; registration of a new user
 * with the API; and sign-out. Most cases drive the login page through the base class's SignIn,
 * which accepts the terms if they are shown, and then read app state through Phone.OnMain. Network
 * and API failures are set with harness commands before the sign-in.
 */
using FenneTor.Resx;
using FenneTor.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace FenneTor.Tests
{
    public class SignInTests : PhoneTest
    {
        /// <summary>
        /// The device id lives in the application properties, read here to see it survive Restart.
        /// </summary>
        string DeviceId() => Phone.OnMain(() => (string)Application.Current.Properties["UniqueDeviceID"]);

        [Fact]
        public void TermsAreAskedUntilAcceptedAndTheDeviceIdIsMadeOnce()
        {
            var id = DeviceId();
            Assert.False(string.IsNullOrEmpty(id));
            // Declining closes the terms; Sign In then asks for them again and does not open the
            // sign-in page.
            Assert.DoesNotContain("TermOfUseDialogPage", Phone.Do("tap DECLINE"));
            var screen = Phone.Do("tap Sign In");
            Assert.Contains("--- popup TermOfUseDialogPage", screen);
            Assert.DoesNotContain("=== ContentPage Sign in", screen);
            Phone.Do("tap ACCEPT");
            // After accepting and restarting there is no terms dialog and the device id is
            // unchanged, so both are kept in the data folder.
            Restart();
            screen = Phone.Screen();
            Assert.Contains("=== LoginPage", screen);
            Assert.DoesNotContain("TermOfUseDialogPage", screen);
            Assert.Equal(id, DeviceId());
        }

        /// <summary>
        /// Each row gives the credentials, the expected user device id, the tenant keys joined by
        /// commas, the permission count, the language and units, and the tenant header in the
        /// user's language.
        /// </summary>
        [Theory]
        [InlineData("alice@vendor.example", "Alice#2024", 501, "Show All,T-EAST,T-WEST", 5, "English Imperial", "Current Tenant")]
        [InlineData("li.wei@vendor.example", "LiWei#2024", 502, "Show All,T-WEST", 2, "Chinese Metric", "当前租户")]
        public void KnownUsersSignInToTheDashboardWithTheirSettings(string email, string password, int userId, string tenants, int permissions, string preferences, string header)
        {
            var screen = SignIn(email, password);
            Assert.Contains("=== MainPage", screen);
            Assert.Contains(header, screen);
            // The keys start with a Show All entry before the tenants.
            Assert.Equal(tenants, Phone.OnMain(() => string.Join(",", App.Instance.TenantsList.Keys)));
            Assert.Equal(permissions, Phone.OnMain(() => App.Instance.Permissions.Count));
            Assert.Equal(preferences, Phone.OnMain(() => App.Instance.GetAppLanguage() + " " + App.Instance.GetAppUnit()));
            Assert.Equal(userId, Phone.OnMain(() => App.Instance.UserDevice.userId));
            // A sign-in mark keyed by the signed-in user's token must exist.
            Assert.NotNull(Phone.OnMain(() => App.Instance.StorageService.LoadUserToken("UniqueUserId_" + App.AuthenticationProvider.UserToken)));
        }

        /// <summary>
        /// Each row gives the credentials, whether the network is on, a message expected on screen,
        /// and the page shown after OK.
        /// </summary>
        [Theory]
        [InlineData("alice@vendor.example", "wrong", true, "Sign in failed", "LoginPage")]
        [InlineData("newbie@vendor.example", "Newbie#2024", true, "registration is not done, please register", "RegisterPage")]
        [InlineData("pending@vendor.example", "Pending#2024", true, "waiting for an approval", "LoginPage")]
        [InlineData("inactive@vendor.example", "Inactive#2024", true, "account is inactive", "LoginPage")]
        [InlineData("alice@vendor.example", "Alice#2024", false, "No Internet", "LoginPage")]
        public void SignInMistakesKeepTheUserOffTheDashboard(string email, string password, bool online, string message, string page)
        {
            if (!online)
                Phone.Do("network off");
            Assert.Contains(message, SignIn(email, password));
            Assert.Contains("=== " + page, Phone.Do("tap OK"));
            // An access token is left set only in the offline row; in every other row it is null.
            Assert.Equal(!online, Phone.OnMain(() => App.AuthenticationProvider.AccessToken != null));
        }

        [Fact]
        public void FailedStatusCheckSaysSoAndKeepsTheLoginPage()
        {
            // With the test API stopped, the status check fails and a try-later error shows.
            Phone.Do("api stop");
            Assert.Contains($"*** alert: {AppResource.Error} | {AppResource.TryLater}", SignIn("li.wei@vendor.example", "LiWei#2024"));
            Assert.Contains("=== LoginPage", Phone.Do("tap OK"));
        }

        [Fact]
        public void NextUserGetsTheirOwnDevicesAfterASignInThatDidNotReachTheDashboard()
        {
            Phone.Do("network off");
            // This first sign-in is cut off by the network, and the next user must still see their
            // own devices.
            SignIn("li.wei@vendor.example", "LiWei#2024");
            Phone.Do("tap OK");
            Phone.Do("network on");
            SignedIn();
            Assert.True(Phone.WaitFor("NWE-19XR-0102", 30000), Phone.Screen());
        }

        [Fact]
        public void AppBelowTheMinimumVersionOpensTheStoreNotTheDashboard()
        {
            // Below the minimum version the alert offers no Skip; Update Now opens the store link
            // and stays on the login page.
            var screen = SignIn("oldapp@vendor.example", "OldApp#2024");
            Assert.Contains("alert: New Version", screen);
            Assert.DoesNotContain("[Skip]", screen);
            screen = Phone.Do("tap Update Now");
            Assert.Contains("> intent: android.intent.action.VIEW https://play.vendor.example/", screen);
            Assert.Contains("=== LoginPage", screen);

            // A second try without internet says so, and not what the first try's user info said.
            Phone.Do("network off");
            screen = SignIn("oldapp@vendor.example", "OldApp#2024");
            Assert.Contains("--- popup NoInternetDialogPage", screen);
            Assert.DoesNotContain("New Version", screen);
        }

        [Fact]
        public void SkippedUpdateIsNotOfferedAgainAndTheDeviceRegistersOncePerUser()
        {
            // The optional update offers Skip, which leads to the dashboard; after a restart the
            // alert is not shown again.
            Assert.Contains("[Update Now] [Skip]", SignIn("update@vendor.example", "Update#2024"));
            Assert.Contains("=== MainPage", Phone.Do("tap Skip"));
            Restart();
            var screen = SignIn("update@vendor.example", "Update#2024");
            Assert.Contains("=== MainPage", screen);
            Assert.DoesNotContain("New Version", screen);
            // On this second sign-in the user device's userId stays 0.
            Assert.Equal(0, Phone.OnMain(() => App.Instance.UserDevice.userId));
        }

        /// <summary>
        /// Fills the form for an internal user; the country can be left out to trigger its check.
        /// </summary>
        void FillRegistration(bool withCountry)
        {
            Phone.Do("type First Name = Nina");
            Phone.Do("type Last Name = Neu");
            Phone.Do("type Email Address = nina@vendor.example");
            // The switch marks the user internal, which shows as IsExternal False in the sent
            // registration.
            Phone.Do("tap InternalUserSwitch");
            Phone.Do("type Domain Id = nneu@corp.example");
            Phone.Do("type Access Justification = Field service");
            if (withCountry)
                Phone.Do("type Country = Germany");
            Phone.Do("pick EntityPicker = Service Office West");
        }

        [Fact]
        public void RegistrationIsCheckedSentAndStoredByTheApi()
        {
            Phone.Do("tap ACCEPT");
            // The registration page lists the entity option that is picked later.
            Assert.Contains("Service Office West", Phone.Do("tap Register"));
            FillRegistration(false);
            Assert.Contains("Please provide valid country name.", Phone.Do("tap RegisterBtn"));
            Phone.Do("tap OK");
            Phone.Do("type Country = Germany");
            var vm = Phone.OnMain(() => (RegisterPageViewModel)Phone.CurrentPage.BindingContext);
            Assert.Contains("Registration Complete", Phone.Do("tap RegisterBtn"));
            // Login is the domain id, not the email, and EntityId 2 comes from the picked entity.
            Assert.Equal("nneu@corp.example False 2", $"{vm.UserRegistration.Login} {vm.UserRegistration.IsExternal} {vm.UserRegistration.EntityId}");
            Assert.Contains("=== LoginPage", Phone.Do("tap OK"));
            Phone.Do("tap Register");
            FillRegistration(true);
            // A second registration for the same email is refused while the first one awaits
            // approval.
            Assert.Contains("A registration for nina@vendor.example is already waiting for approval.", Phone.Do("tap RegisterBtn"));
            Phone.Do("tap OK");
            Phone.Do("network off");
            // With the network off, the register button shows the no-internet popup.
            Assert.Contains("--- popup NoInternetDialogPage", Phone.Do("tap RegisterBtn"));
        }

        [Fact]
        public void SignOutFromSettingsEndsTheSession()
        {
            SignIn("alice@vendor.example", "Alice#2024");
            Phone.Do("tap settings");
            Assert.Contains("=== LoginPage", Phone.Do("tap Logout"));
            // Sign-out clears the grouped devices and the access token.
            Assert.Equal(0, Phone.OnMain(() => App.Instance.GroupedDevices.Count));
            Assert.Null(Phone.OnMain(() => App.AuthenticationProvider.AccessToken));
            // Back to the settings page: its silent sign-in finds no account, so it logs out again.
            Assert.Contains("=== LoginPage", Phone.Do("back"));
        }
    }
}
