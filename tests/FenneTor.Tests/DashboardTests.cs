/*
 * Drives the dashboard's device list through the Phone driver of the PhoneTest base: each test
 * signs in, waits for a known serial to show, then sends text commands such as type, enter, tap,
 * scroll, api stop/start and network off, and checks the screen text they return. Row counts and
 * other state come from the current page's MainPageViewModel and App, read on the main thread
 * through Phone.OnMain, not from the rendered text. The tests cover searching, paging on scroll, a
 * failed load and its retry, the filter dialog, picking a tenant with and without network, and
 * opening pages from a row and the toolbar.
 */
using System.Linq;
using FenneTor.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace FenneTor.Tests
{
    public class DashboardTests : PhoneTest
    {
        /// <summary>
        /// Expected renderings of the AlarmImage marker: the tests see Red for the full list and
        /// the Fruit search, and Blue for the Oxford search and the West tenant.
        /// </summary>
        const string Red = "AlarmImage: image alarm_state #FFDF5031", Blue = "AlarmImage: image alarm_state #FF5571C7";

        /// <summary>
        /// The wait for NWE-30XA-0101, with a 30000 limit, makes the first page of devices loaded
        /// before any command runs; the final "wait" gives the settled screen.
        /// </summary>
        string Dashboard()
        {
            SignIn("alice@vendor.example", "Alice#2024");
            Assert.True(Phone.WaitFor("NWE-30XA-0101", 30000));
            return Phone.Do("wait");
        }

        MainPageViewModel Vm => (MainPageViewModel)Phone.CurrentPage.BindingContext;

        /// <summary>
        /// Sums the item counts of every site group, so it measures loaded devices, not lines on
        /// screen; the first page gives 100.
        /// </summary>
        int Rows() => Phone.OnMain(() => Vm.GroupedDevices.Sum(g => g.Count()));

        /// <summary>
        /// Typing only fills the box; the enter command submits it, and its return is the screen
        /// after the search.
        /// </summary>
        string Search(string text)
        {
            Phone.Do("type mainSearchBar = " + text);
            return Phone.Do("enter mainSearchBar");
        }

        [Fact]
        public void DeviceListShowsSitesRowsAndTheAlarmMarker()
        {
            var screen = Dashboard();
            Assert.Contains("# Harbor Medical Center", screen);
            Assert.DoesNotContain("~*", screen);
            // The row's date and time vary between runs, so this row is matched by pattern after
            // the fixed tint, address, serial and model.
            Assert.Matches(@"\| image status #FFDF5031  55 Fruit St, Boston, MA 02114  NWE-19XR-0102  19XR-5A5  \d+/\d+/\d+ \d+:\d+ [AP]M", screen);
            Assert.Contains("image status #FF00AF41  55 Fruit St, Boston, MA 02114  NWE-30XA-0101  30XA-252", screen);
            Assert.Contains(Red, screen);
            Assert.Equal(100, Rows());
            Assert.True(PageTellsItsChanges());

            // From here each Oxford or Fruit search adds two ReloadDevices and one
            // DeviceLoadComplete, giving (2, 1) then (4, 2), while a search with no match adds
            // only a DeviceLoadComplete, giving (4, 3).
            int reload = 0, complete = 0;
            var subscriber = new object();
            // Subscribing happens on the main thread; the returned 0 is an unused result.
            Phone.OnMain(() =>
            {
                MessagingCenter.Subscribe<object>(subscriber, "ReloadDevices", s => reload++);
                MessagingCenter.Subscribe<object>(subscriber, "DeviceLoadComplete", s => complete++);
                return 0;
            });
            Assert.Contains(Blue, Search("Oxford"));
            Assert.Equal((2, 1), (reload, complete));
            Assert.Contains(Red, Search("Fruit"));
            Assert.Equal((4, 2), (reload, complete));
            Search("nothing-matches");
            Assert.Equal((4, 3), (reload, complete));
        }

        [Fact]
        public void SearchSendsTheTextAndClearingRestoresTheList()
        {
            Dashboard();
            var screen = Search("Oxford");
            Assert.Contains("NWE-23XRV-0104", screen);
            Assert.Equal(1, Rows());

            // A search with no match empties the list and shows NoDevicesLbl in place of rows.
            screen = Search("nothing-matches");
            Assert.Contains("[NoDevicesLbl: No available devices]", screen);
            Assert.DoesNotContain("NWE-23XRV-0104", screen);

            // Typing an empty string, without enter, clears the search and brings back the first
            // 100 rows.
            screen = Phone.Do("type mainSearchBar = ");
            Assert.DoesNotContain("NoDevicesLbl", screen);
            Assert.Contains("NWE-30XA-0101", screen);
            Assert.Equal(100, Rows());
        }

        [Fact]
        public void ScrollingToTheLastRowAppendsTheNextPage()
        {
            Dashboard();
            // Reaching the last row appends the next page, 100 + 33 = 133 rows, and moves
            // ResultsPageStartIndex to 100; a second scroll adds nothing, so 133 is the whole
            // list.
            Phone.Do("scroll DevicesList");
            Assert.Equal(133, Rows());
            Assert.Equal(100, Phone.OnMain(() => Vm.ResultsPageStartIndex));
            Phone.Do("scroll DevicesList");
            Assert.Equal(133, Rows());
        }

        [Fact]
        public void FailedLoadShowsTheErrorAndRefreshReadsTheListAgain()
        {
            Dashboard();
            // With the API stopped the search fails: an error alert, then after OK a Refresh
            // button and no device rows, while the user stays signed in.
            Phone.Do("api stop");
            var screen = Search("Oxford");
            Assert.Contains("*** alert: Error | Something went wrong. Please try again later.", screen);
            screen = Phone.Do("tap OK");
            Assert.Contains("[RetryBtn: Refresh]", screen);
            Assert.DoesNotContain("NWE-", screen);
            Assert.True(Phone.OnMain(() => App.AuthenticationProvider.SignedInState));

            Phone.Do("api start");
            // The list that comes back is the Oxford match alone, one row, so the refresh keeps
            // the search text.
            screen = Phone.Do("tap Refresh");
            Assert.DoesNotContain("RetryBtn", screen);
            Assert.Contains("NWE-23XRV-0104", screen);
            Assert.Equal(1, Rows());
        }

        [Fact]
        public void FilterDialogShowsCountsAndPickingOneFiltersTheList()
        {
            Dashboard();
            var screen = Phone.Do("tap AlarmImage");
            Assert.Contains("--- popup FilterDevicesDialogPage", screen);
            // Running 104 plus NotRunning 29 equals the 133 devices that paging reaches.
            foreach (var count in new[] { "AllCountLbl: 2", "AlertCountLbl: 1", "NonAlertCountLbl: 1", "RunningCountLbl: 104",
                                          "NotRunningCountLbl: 29", "OfflineCountLbl: 1", "InCommissionCountLbl: 1" })
                Assert.Contains(count, screen);

            screen = Phone.Do("tap Offline");
            Assert.DoesNotContain("popup", screen);
            Assert.Contains("NWE-30RB-0103", screen);
            Assert.Equal(1, Rows());

            // Picking Offline again after Offline was picked lifts the filter and gives back the
            // first 100 rows.
            Phone.Do("tap AlarmImage");
            Phone.Do("tap Offline");
            Assert.Equal(100, Rows());
        }

        [Fact]
        public void PickingATenantShowsOnlyItsDevicesAndItsName()
        {
            Dashboard();
            var screen = Phone.Do("tap selector");
            Assert.Contains("| Show All\n", screen);
            Assert.Contains("| Northwind East\n", screen);
            Assert.Contains("| Northwind West & Co\n", screen);

            Phone.Do("tap Northwind West");
            screen = Phone.Do("tap OK");
            // The label shows the tenant's full name, the list holds its 3 devices with no NWE-
            // serials, and SelectedTenant stores the id T-WEST rather than the name.
            Assert.Contains("SelectedTenantLbl: Northwind West & Co", screen);
            Assert.Contains(Blue, screen);
            Assert.DoesNotContain("NWE-", screen);
            Assert.Equal(3, Rows());
            Assert.Equal("T-WEST", Phone.OnMain(() => App.Instance.SelectedTenant));
        }

        [Fact]
        public void TenantSwitchWithoutInternetKeepsTheTenant()
        {
            Dashboard();
            // Without network the switch is refused: the NoInternet dialog shows and both the
            // label and SelectedTenant stay on Show All.
            Phone.Do("network off");
            Phone.Do("tap selector");
            Phone.Do("tap Northwind West");
            var screen = Phone.Do("tap OK");
            Assert.Contains("--- popup NoInternetDialogPage", screen);
            Assert.Contains("SelectedTenantLbl: Show All", screen);
            Assert.Equal(Constants.ShowAll, Phone.OnMain(() => App.Instance.SelectedTenant));
        }

        [Fact]
        public void DeviceRowPasswordAndSettingsOpenTheirPages()
        {
            Dashboard();
            Assert.Contains("=== DeviceDetailsPage", Phone.Do("tap NWE-19XR-0102"));
            // Tapping a row also sets App.Instance.ActiveDevice to the tapped device, here id 102.
            Assert.Equal(102, Phone.OnMain(() => App.Instance.ActiveDevice.DeviceId));
            Phone.Do("back");
            Phone.Do("back");
            Assert.Contains("=== ScanPage", Phone.Do("tap password"));
            Phone.Do("back");
            Assert.Contains("=== SettingsPage", Phone.Do("tap settings"));
        }
    }
}
