/*
 * Checks the settings page reached from the dashboard. It covers what the page shows from stored
 * preferences; how saving language, units, the mobile number and the subscribed-only switch takes
 * effect; and how logout and the support, account-deletion and website commands reach the
 * platform. Preferences are checked right after saving, after a logout and sign-in, and after a
 * restart. Picker lines on screen give the chosen item, then the options.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using FenneTor.Resx;
using FenneTor.ViewModels;
using Xunit;

namespace FenneTor.Tests
{
    public class SettingsTests : PhoneTest
    {
        /// <summary>Signs in, waits for the dashboard and taps the settings image button.</summary>
        string OpenSettings(string email, string password)
        {
            SignedIn(email, password);
            // Returns the screen right after the tap, without waiting for the page.
            return Phone.Do("tap settings");
        }

        [Fact]
        public void PageShowsTheStoredPreferences()
        {
            var screen = OpenSettings("li.wei@vendor.example", "LiWei#2024");
            Assert.Contains("=== SettingsPage", screen);
            Assert.Contains("NameLbl: Li Wei", screen);
            Assert.Contains("{UnitsPicker: Metric of Imperial, Metric}", screen);
            Assert.Contains("{LanguagePicker: Chinese of English, Chinese}", screen);
            Assert.Contains("<MobileEntry: +15555550123: +8613800000002>", screen);
            Assert.Contains("(checkBox: unchecked)", screen);
            // The version label is in the user's language.
            Assert.Contains("VersionLbl: 版本 1.0", screen);
            Assert.True(PageTellsItsChanges());
        }

        [Fact]
        public void SaveAppliesLanguageAndUnitsAtOnceAndTheNextSignInReadsThemBack()
        {
            OpenSettings("alice@vendor.example", "Alice#2024");
            Phone.Do("pick LanguagePicker = Chinese");
            Phone.Do("pick UnitsPicker = Metric");
            // Saving returns to the dashboard already in Chinese.
            Assert.Contains("TenantsHeaderLbl: 当前租户", Phone.Do("tap Save"));
            // Lists each public static string property of the resource class whose current value
            // still equals its invariant-culture text; an empty list means every string shows a
            // differing translation.
            var english = Phone.OnMain(() => typeof(AppResource).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && AppResource.ResourceManager.GetString(p.Name, CultureInfo.InvariantCulture) == (string)p.GetValue(null))
                .Select(p => p.Name).ToList());
            Assert.Empty(english);
            Phone.Do("tap NWE-30XA-0101");
            Assert.True(Phone.WaitFor("冷冻水出水温度", 30000));
            var details = Phone.Screen();
            // The device details now use metric units, with temperatures in °C.
            Assert.Contains("6.78°C", details);

            Phone.Do("back");
            Phone.Do("tap settings");
            // Logging out and signing in again must read the saved preferences back.
            Assert.Contains("=== LoginPage", Phone.Do("tap LogoutBtn"));
            var screen = OpenSettings("alice@vendor.example", "Alice#2024");
            Assert.Contains("{UnitsPicker: Metric of Imperial, Metric}", screen);
            Assert.Contains("{LanguagePicker: Chinese of English, Chinese}", screen);
        }

        [Fact]
        public void SavedPreferencesAreKeptByTheApiAcrossARestart()
        {
            OpenSettings("alice@vendor.example", "Alice#2024");
            Phone.Do("pick LanguagePicker = Chinese");
            Phone.Do("pick UnitsPicker = Metric");
            Phone.Do("type MobileEntry = +14155550199");
            Phone.Do("tap Save");
            // Restart keeps only the data folder and the API data, so the values shown next come
            // back through the sign-in.
            Restart();
            var screen = OpenSettings("alice@vendor.example", "Alice#2024");
            Assert.Contains("{UnitsPicker: Metric of Imperial, Metric}", screen);
            Assert.Contains("{LanguagePicker: Chinese of English, Chinese}", screen);
            Assert.Contains("<MobileEntry: +15555550123: +14155550199>", screen);
        }

        [Fact]
        public void MobileOutsideE164IsRefusedAndAnEmptyOneIsAccepted()
        {
            OpenSettings("alice@vendor.example", "Alice#2024");
            // A number written with dashes is refused with the mobile format alert.
            Phone.Do("type MobileEntry = 617-555-0101");
            var screen = Phone.Do("tap Save");
            Assert.Contains("*** alert: Error | " + AppResource.mobileFormatAlert, screen);
            screen = Phone.Do("tap OK");
            // After OK the entry holds the number rewritten with a leading +1 and no dashes, and
            // no popup remains.
            Assert.Contains("<MobileEntry: +15555550123: +16175550101>", screen);
            Assert.DoesNotContain("--- popup", screen);

            // An empty number saves and returns to the dashboard, and a new sign-in still shows it
            // empty.
            Phone.Do("type MobileEntry = ");
            Assert.Contains("=== MainPage", Phone.Do("tap Save"));
            Phone.Do("tap settings");
            Phone.Do("tap LogoutBtn");
            Assert.Contains("<MobileEntry: +15555550123: >", OpenSettings("alice@vendor.example", "Alice#2024"));
        }

        [Fact]
        public void SubscribedChillersSwitchMakesTheNextSearchShowOnlySubscribedDevices()
        {
            OpenSettings("alice@vendor.example", "Alice#2024");
            // With the switch on, saving leads to a dashboard search that lists only subscribed
            // devices.
            Phone.Do("tap checkBox");
            var screen = Phone.Do("tap Save");
            Assert.Contains("NWW-19XR-0201", screen);
            Assert.DoesNotContain("NWE-30XA-0101", screen);
        }

        [Fact]
        public void SupportMailAndWebsiteActionsReachThePlatform()
        {
            OpenSettings("alice@vendor.example", "Alice#2024");
            // The page's XAML has no buttons bound to these commands (the website one is hidden), so they run as bound.
            var vm = (SettingsPageViewModel)Phone.CurrentPage.BindingContext;
            // The three commands run in one OnMain call; the lambda returns 0 because OnMain is
            // used with a result.
            Phone.OnMain(() => { vm.CallSupportCommand.Execute(); vm.DeleteAccountCommand.Execute(); vm.LaunchWebsiteCommand.Execute(); return 0; });
            var screen = Phone.Screen();
            Assert.Contains("> intent: android.intent.action.DIAL tel:" + Constants.CarrierSupportNumber, screen);
            Assert.Contains("> open: mailto:" + Constants.CarrierSupportEmail, screen);
            // The screen is unescaped first because the mail text appears URL-encoded; it must
            // carry the account info with the user's name and id.
            Assert.Contains("Account Info: Alice Jones (11111111-0000-0000-0000-000000000001)", System.Uri.UnescapeDataString(screen));
            Assert.Contains("> open: " + Constants.FenneTorWebsite, screen);
        }

        [Fact]
        public void LogoutShowsTheLoginPage()
        {
            OpenSettings("alice@vendor.example", "Alice#2024");
            Assert.Contains("=== LoginPage", Phone.Do("tap LogoutBtn"));
            // Logout also clears the provider's signed-in state.
            Assert.False(App.AuthenticationProvider.SignedInState);
        }
    }
}
