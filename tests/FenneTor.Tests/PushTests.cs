/*
 * Checks how push notifications reach the app and what they do once there. It covers when a push
 * token is registered with the test API for the phone's device id, how a token survives a restart
 * and passes to the next user, and how a received or tray notification shows the alert popup whose
 * View button opens the device it names. Tokens, pushes and tray entries are fed in as harness
 * commands. Registrations are read back from Phone.Api by the device id the app keeps in its
 * application properties.
 */
using System.Collections.Generic;
using Plugin.PushNotification;
using Xunit;

namespace FenneTor.Tests
{
    public class PushTests : PhoneTest
    {
        /// <summary>
        /// Waits for a known serial so that the device list is loaded before the test goes on.
        /// </summary>
        void SignedInWithDevices()
        {
            SignedIn();
            Assert.True(Phone.WaitFor("NWE-30XA-0101", 60000));
        }

        /// <summary>
        /// Runs the action and fails, naming the action and the expected text, if that text is not
        /// shown within 30 seconds; it then returns the screen from a "wait" command.
        /// </summary>
        string Open(string tap, string text)
        {
            Phone.Do(tap);
            Assert.True(Phone.WaitFor(text, 30000), tap + " -> " + text);
            return Phone.Do("wait");
        }

        [Fact]
        public void NewTokenIsRegisteredWithTheApiOnlyWhileSignedIn()
        {
            Phone.Do("tap ACCEPT");
            // A token that arrives before sign-in must be registered neither with the API nor on
            // the app's user device.
            Phone.Do("token EARLY");
            var deviceId = Phone.OnMain(() => (string)Xamarin.Forms.Application.Current.Properties["UniqueDeviceID"]);
            Assert.Null(Phone.Api.PushRegistration(deviceId));
            Assert.Null(App.Instance.UserDevice.refreshToken);

            SignedInWithDevices();
            // The token received before sign-in is registered once the user signs in.
            Assert.Equal("EARLY", (string)Phone.Api.PushRegistration(deviceId)["DeviceToken"]);
            Phone.Do("token NEWTOKEN");
            var reg = Phone.Api.PushRegistration(deviceId);
            // Joins user name, token, device type and OS version into one string, so that a single
            // assert compares all four.
            Assert.Equal("alice@vendor.example NEWTOKEN android 13", $"{reg["UserName"]} {reg["DeviceToken"]} {reg["DeviceType"]} {reg["OSVersion"]}");
            Assert.Equal("NEWTOKEN", App.Instance.UserDevice.refreshToken);
        }

        [Fact]
        public void TokenIsKeptAcrossARestartAndRegisteredForTheNextUser()
        {
            SignedInWithDevices();
            var deviceId = Phone.OnMain(() => (string)Xamarin.Forms.Application.Current.Properties["UniqueDeviceID"]);
            var token = (string)Phone.Api.PushRegistration(deviceId)["DeviceToken"];
            // The second user's registration must carry the first session's token under the same
            // device id, so that token has to outlive Restart.
            Restart();
            SignedIn("li.wei@vendor.example", "LiWei#2024");
            var reg = Phone.Api.PushRegistration(deviceId);
            Assert.Equal("li.wei@vendor.example " + token, $"{reg["Login"]} {reg["DeviceToken"]}");
        }

        [Fact]
        public void ReceivedNotificationShowsAlertOnEachPageAndViewOpensItsDevice()
        {
            SignedInWithDevices();
            // A push with an empty device id shows no popup.
            Assert.DoesNotContain("popup", Phone.Do("push Alarm|no device|"));
            var data = new Dictionary<string, object> { ["title"] = "Alarm 201", ["body"] = "Pump trip", ["subtitle"] = "12/14 11:00", ["BusinessKey"] = "K1", ["DeviceId"] = "201" };
            // The notification is raised directly on the plugin implementation, with title, body,
            // subtitle, business key and device id in its data.
            Phone.Run(() => ((PushNotificationImplementation)CrossPushNotification.Current).RaiseNotificationReceived(data));
            var screen = Phone.Screen();
            Assert.Contains("--- popup AlertPushNotificationDialogPage", screen);
            Assert.Contains("Alarm 201", screen);
            Assert.Contains("12/14 11:00", screen);
            Assert.Contains("Pump trip", screen);
            // Exactly one popup must be open, so the notification is not shown twice.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "--- popup"));
            Open("tap View", "NWW-19XR-0201");
            // Each row gives a step, the page it must reach, and, if the id is set, a device to
            // push there and the serial its View must open. Each View puts a new details page on
            // top, so the back rows unwind those pages one by one down to the dashboard.
            foreach (var (tap, page, id, serial) in new[] {
                ("tap Section Details", "=== SectionsPage", "102", "NWE-19XR-0102"),
                ("tap Historical Data", "=== GraphsPage", "201", "NWW-19XR-0201"),
                ("wait", "=== DeviceDetailsPage", "102", "NWE-19XR-0102"),
                ("back", "=== GraphsPage", "", ""), ("back", "=== DeviceDetailsPage", "", ""), ("back", "=== SectionsPage", "", ""),
                ("back", "=== DeviceDetailsPage", "", ""), ("back", "=== MainPage", "", ""),
                ("tap password", "=== ScanPage", "201", "NWW-19XR-0201"), ("back", "=== ScanPage", "", ""), ("back", "=== MainPage", "", ""),
                ("tap settings", "=== SettingsPage", "102", "NWE-19XR-0102") })
            {
                Open(tap, page);
                if (id == "")
                    continue;
                Assert.Contains("--- popup AlertPushNotificationDialogPage", Phone.Do($"push Alarm|On {page}|{id}"));
                // The serial must be absent before View, which proves that View is what opened the
                // device.
                Assert.DoesNotContain(serial, Phone.Screen());
                Assert.Contains("=== DeviceDetailsPage", Open("tap View", serial));
            }
        }

        [Fact]
        public void TrayNotificationOnLoginIsShownOnTheDashboardOnceDevicesLoaded()
        {
            Phone.Do("tap ACCEPT");
            // Terms are accepted first; a tray notification while signed out shows no popup yet.
            Assert.DoesNotContain("popup", Phone.Do("tray Alarm|Compressor trip|102"));
            SignedInWithDevices();
            // After sign-in the stored notification appears on top of the dashboard once the
            // devices have loaded.
            Assert.True(Phone.WaitFor("Compressor trip", 30000));
            var screen = Phone.Screen();
            Assert.Contains("=== MainPage", screen);
            Assert.Contains("NWE-30XA-0101", screen);
            Assert.Contains("--- popup AlertPushNotificationDialogPage", screen);
            Assert.Contains("=== DeviceDetailsPage", Open("tap View", "NWE-19XR-0102"));
        }
    }
}
