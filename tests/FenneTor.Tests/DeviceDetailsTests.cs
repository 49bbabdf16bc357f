/*
 * Opens device detail pages from the dashboard and checks their text and view model: header
 * fields, gauges, KPIs, alarms, weather and forecast, historical graphs, section details,
 * notification settings and the access passwords. Open signs in and then Show taps a serial and
 * waits until the detail page shows it after a colon, so the screen read belongs to that device.
 * Vm reads the page's DeviceDetailsPageViewModel on the main thread each time it is used. A second
 * account with metric units and Chinese text checks converted values, translated labels and a
 * narrower set of passwords, while api stop and network off cover the failure paths.
 */
using System.Linq;
using System.Text.RegularExpressions;
using FenneTor.ViewModels;
using Xunit;

namespace FenneTor.Tests
{
    public class DeviceDetailsTests : PhoneTest
    {
        /// <summary>
        /// Read afresh on every use, so after navigation it returns the new page's model.
        /// </summary>
        DeviceDetailsPageViewModel Vm => Phone.OnMain(() => (DeviceDetailsPageViewModel)Phone.CurrentPage.BindingContext);

        string Open(string email, string password, string serial)
        {
            SignedIn(email, password);
            return Show(serial);
        }

        string Show(string serial)
        {
            Phone.Do("tap " + serial);
            // Waiting for ": " plus the serial, e.g. "Serial Number: NWE-19XR-0102", keeps a
            // dashboard row, where the serial follows two spaces, from ending the wait.
            Assert.True(Phone.WaitFor(": " + serial, 30000));
            return Phone.Do("wait");
        }

        [Fact]
        public void OpeningADeviceShowsItsDetailsGaugesKpisAlarmsAndWeather()
        {
            var screen = Open("alice@vendor.example", "Alice#2024", "NWE-19XR-0102");
            Assert.Contains("TitleLbl: Harbor Medical Center", screen);
            Assert.Contains("Serial Number: NWE-19XR-0102", screen);
            Assert.Contains("Model Number: 19XR-5A5", screen);
            // The view model holds the colour as #DF5031, without the alpha pair seen in the
            // dashboard's #FFDF5031.
            Assert.Equal("#DF5031", Vm.StatusIconColor);
            // Carriage returns are removed so the multi-line gauge text (name, value, then range 0
            // - 60) matches whatever line ends the screen uses.
            Assert.Contains("Leaving Chilled Water Temp\n          52.8°F\n          0 - 60", screen.Replace("\r", ""));
            Assert.Contains("Load\n          0%", screen.Replace("\r", ""));
            Assert.Contains("Entering Condenser Water Temp", screen);
            Assert.Contains("| Comfort Index     41", screen);
            Assert.Contains("| Chiller Health     Poor", screen);
            Assert.Contains("[Alarms / Alerts (4)]", screen);
            // The weather temperature varies, so only its form, an optional sign and at most one
            // decimal, before city and ZIP is checked.
            Assert.Matches(@"-?\d+(\.\d)?°F\s+Boston, MA\s+02114", screen);

            screen = Phone.Do("tap 5-Day Forecast");
            Assert.Equal(5, Regex.Matches(screen, @"(Mon|Tue|Wed|Thu|Fri|Sat|Sun) / -?\d+°/-?\d+°F").Count);
            Assert.EndsWith(".png", Vm.Day5_Image);

            Phone.Do("tap back");
            // This device has no gauges but still shows KPIs such as Run Hours.
            screen = Show("NWE-23XRV-0104");
            Assert.Contains("No gauges available", screen);
            Assert.Contains("| Run Hours     12hrs", screen);

            Phone.Do("tap back");
            // This device has neither gauge data nor a Password button.
            screen = Show("NWW-30XW-0202");
            Assert.Contains("No data available", screen);
            Assert.DoesNotContain("No gauges available", screen);
            Assert.DoesNotContain("[Password]", screen);
        }

        [Fact]
        public void MetricChineseUserGetsConvertedValuesAndOnlyThePasswordsHerPermissionsAllow()
        {
            var screen = Open("li.wei@vendor.example", "LiWei#2024", "NWW-30XA-0203");
            // Ranges are converted from °F: 60 °F gives (60 − 32) × 5 / 9 = 15.56 °C and 100 °F
            // gives 37.78 °C.
            Assert.Contains("7.5°C\n          0 - 15.56", screen.Replace("\r", ""));
            Assert.Contains("28.94°C\n          0 - 37.78", screen.Replace("\r", ""));
            Assert.Contains("| 性能指数     0.18kW/kW", screen);
            Assert.Contains("| 机组容量     1582.58kW", screen);
            Assert.Matches(@"-?\d+(\.\d+)?°C\s+Shanghai", screen);
            screen = Phone.Do("tap 5天天气预报");
            Assert.Equal(5, Regex.Matches(screen, @" / -?\d+°/-?\d+°C").Count);

            screen = Phone.Do("tap 报警 / 警告历史");
            Assert.Contains("| 与楼宇管理系统通信中断  警告", screen);
            Phone.Do("tap 确定");

            // Her permissions allow only the Technician Service Password, so no factory password
            // and no Access entry appear.
            screen = Phone.Do("tap 密码");
            Assert.Contains("[ServicePassword: Technician Service Password]", screen);
            Assert.DoesNotContain("FactoryPassword", screen);
            Assert.DoesNotContain("Access:", screen);
        }

        [Fact]
        public void AlarmsDialogGroupsActiveAlarmsAndHistoryListsTheLastSevenDays()
        {
            Open("alice@vendor.example", "Alice#2024", "NWE-19XR-0102");
            var screen = Phone.Do("tap Alarms / Alerts (4)");
            // Active alarms are grouped by category, 2 + 1 + 1 = 4, matching the count in the
            // Alarms / Alerts (4) button.
            Assert.Contains("[Device(2)]", screen);
            Assert.Contains("[Threshold(1)]", screen);
            Assert.Contains("[Diagnostics(1)]", screen);
            Assert.Contains("Compressor A1 Overload  ", screen);
            Assert.Contains("Loss of Chilled Water Flow  ", screen);
            // Tapping a category header narrows the list to that category's alarms.
            screen = Phone.Do("tap Threshold(1)");
            Assert.Contains("Leaving Chilled Water Temp  ", screen);
            Assert.DoesNotContain("Compressor A1 Overload  ", screen);
            Phone.Do("tap OK");

            screen = Phone.Do("tap Alarms / Alerts History");
            // Keeps only the lines after the history popup heading that start with "| " once
            // indented, which are its rows.
            var rows = screen.Substring(screen.IndexOf("--- popup AlarmHistoryDialogPage")).Split('\n').Where(l => l.TrimStart().StartsWith("| ")).ToList();
            Assert.Equal(3, rows.Count);
            Assert.Contains("Compressor A1 overload trip  Alarm", rows[0]);
            Assert.Contains("Leaving chilled water temperature above limit  Alert", rows[2]);
            // One history entry, Low oil pressure warning, is not listed.
            Assert.DoesNotContain("Low oil pressure warning", screen);
        }

        [Fact]
        public void HistoricalDataOpensTheGraphsOfTheSummaryMetrics()
        {
            Open("alice@vendor.example", "Alice#2024", "NWE-30XA-0101");
            Phone.Do("tap Historical Data");
            Assert.True(Phone.WaitFor("=== GraphsPage"));
            var screen = Phone.Do("wait");
            // Only these summary metrics get graphs; Entering Condenser Water Temp is shown on the
            // details page but not graphed.
            foreach (var graph in new[] { "Leaving Chilled Water Temp (°F)", "Load (%)", "CalculatedLoad (%)", "Performance Index (kW/ton)", "Percent Line Voltage (%)" })
                Assert.Contains(graph, screen);
            Assert.DoesNotContain("Entering Condenser Water Temp", screen);
            // The first metric carries 7 history points.
            Assert.Equal(7, App.Instance.ActiveDevice.AllKPIsHistoricalDetailsList[0].HistoricalDetails.Count);

            Phone.Do("tap back");
            Phone.Do("tap back");
            Show("NWE-30RB-0103");
            // A device with no history shows an alert instead of opening GraphsPage.
            screen = Phone.Do("tap Historical Data");
            Assert.Contains("*** alert: No historical data available", screen);
            Phone.Do("tap OK");
        }

        [Fact]
        public void SectionDetailsOpenOnlyWithTheSubsectionPermission()
        {
            Open("alice@vendor.example", "Alice#2024", "NWE-30XA-0101");
            Phone.Do("tap Section Details");
            Assert.True(Phone.WaitFor("=== SectionsPage"));
            Assert.Contains("Harbor Medical Center", Phone.Screen());

            Phone.Do("tap back");
            Phone.Do("tap back");
            // Removing the subsectionr permission hides the Section Details button the next time a
            // device is opened.
            Phone.Run(() => App.Instance.Permissions.Remove("subsectionr"));
            var screen = Show("NWE-30XA-0101");
            Assert.DoesNotContain("[Section Details]", screen);
        }

        [Fact]
        public void NotificationPreferencesAreLoadedSavedAndShownAgain()
        {
            Open("alice@vendor.example", "Alice#2024", "NWE-30XA-0101");
            var screen = Phone.Do("tap settings");
            Assert.Contains("SystemStatusLbl: System Status\n          (unchecked)", screen.Replace("\r", ""));
            // The SystemStatus box is toggled and saved; the dialog closing shows the save went
            // through.
            Phone.Do("tap (unchecked)");
            Phone.Do("tap Save");
            Assert.DoesNotContain("NotificationPreferenceDialogPage", Phone.Do("wait"));

            screen = Phone.Do("tap settings");
            Assert.Contains("SystemStatusLbl: System Status\n          (checked)", screen.Replace("\r", ""));
            // Reopening reads the saved choice back, both on screen and in the device model's
            // NotificationSubscription.
            Assert.True(Vm.DeviceModel.NotificationSubscription.SystemStatus);
            Phone.Do("tap Cancel");

            Phone.Do("api stop");
            screen = Phone.Do("tap settings");
            // With the API stopped, opening settings shows an ErrorDialogPage popup rather than an
            // alert.
            Assert.Contains("--- popup ErrorDialogPage", screen);
            Assert.Contains("Something went wrong. Please try again later.", screen);
        }

        [Fact]
        public void EachAccessTypeShowsItsCodeOrPasswordOrTheError()
        {
            var screen = Open("alice@vendor.example", "Alice#2024", "NWE-30XA-0101");
            // Customer codes are six digits, technician codes eight characters from A-Z and 2-9;
            // each secret is read from the AddDeviceDialog label.
            var found = new[]
            {
                ("Customer Service Password", @"^\d{6}$"), ("Customer Factory Password", @"^\d{6}$"),
                ("Technician Service Password", "^[A-Z2-9]{8}$"), ("Technician Factory Password", "^[A-Z2-9]{8}$")
            }.Select(t =>
            {
                Phone.Do("tap Password");
                Phone.Do("tap " + t.Item1);
                var secret = Regex.Match(Phone.Do("wait"), @"AddDeviceDialog: (\S+)").Groups[1].Value;
                Assert.Matches(t.Item2, secret);
                Phone.Do("tap OK");
                return secret;
            }).ToList();
            // All four secrets must differ, so no access type reuses another's code.
            Assert.Equal(4, found.Distinct().Count());

            Phone.Do("tap Password");
            Phone.Do("api stop");
            // A failed request shows the error alert and no password dialog opens.
            screen = Phone.Do("tap Technician Service Password");
            Assert.Contains("*** alert: Error | Something went wrong. Please try again later.", screen);
            Assert.DoesNotContain("PasswordDialogPage", screen);
            Phone.Do("tap OK");
        }

        [Fact]
        public void BackReturnsToTheDashboardAndNoNetworkShowsTheNoInternetDialog()
        {
            Open("alice@vendor.example", "Alice#2024", "NWE-30XA-0101");
            Assert.Contains("=== MainPage", Phone.Do("tap back"));
            Phone.Do("network off");
            // Without network the details page still opens, with the NoInternet dialog over it.
            Phone.Do("tap NWE-30XA-0101");
            var screen = Phone.Do("wait");
            Assert.Contains("=== DeviceDetailsPage", screen);
            Assert.Contains("--- popup NoInternetDialogPage", screen);
        }
    }
}
