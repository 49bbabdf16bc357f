/*
 * Code-behind for a device dashboard page that connects the search bar, the grouped device list
 * and an alarm indicator to the MainPageViewModel held in BindingContext. The "ReloadDevices" and
 * "SearchReset" messages update the UI on the main thread. OnAppearing tries a silent sign-in,
 * then either loads data through the view model or logs out. When a particular list item appears,
 * the next page of results is requested, and safe-area changes adjust the top padding.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using FenneTor.Resx;
using FenneTor.ViewModels;

namespace FenneTor.Views
{
    public partial class MainPage
    {
        /// <summary>
        /// Re-read from BindingContext in the constructor, OnAppearing and both handlers. The
        /// message callbacks use whatever value it holds at that moment.
        /// </summary>
        MainPageViewModel vm;

        public MainPage()
        {
            InitializeComponent();

            vm = (MainPageViewModel)BindingContext;

            if (Device.RuntimePlatform == Device.Android)
            {
                mainSearchBar.HeightRequest = 45;
                mainSearchBar.Margin = new Thickness(0, 0, 0, 0);
            }

            // The null source argument means messages from any sender are handled. The UI work is
            // posted to the main thread because the publisher's thread is not known here.
            MessagingCenter.Subscribe<object>(this, "ReloadDevices",
                (sender) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (vm.GroupedDevices.Count > 0)
                        {
                            DevicesList.ScrollTo(null, vm.GroupedDevices[0], ScrollToPosition.Start, true);
                        }
                        // The colour is reset to blue on every reload, so it shows the alarm
                        // colour only while the current results hold a true critical-alarm value.
                        AlarmImage.BackgroundColor = Color.FromHex(Constants.BlueColor);

                        if (App.Instance.SearchResults != null)
                        {
                            // If no status is named CriticalAlarm, FirstOrDefault returns null and
                            // reading StatusValues throws. The catch writes the message to the
                            // console and the indicator stays blue.
                            try
                            {
                                //Check if any of the devices have critical alarms
                                var criticalAlarmRow = App.Instance.SearchResults.Statuses
                                    .Where(i => i.StatusName.Equals(Constants.DeviceFilter.CriticalAlarm.ToString(), StringComparison.OrdinalIgnoreCase))
                                    .FirstOrDefault().StatusValues;
                                if (criticalAlarmRow != null)
                                {
                                    // A single value equal to true is enough to switch the
                                    // indicator to the alarm colour.
                                    if (criticalAlarmRow.Find(i => i.StatusValue.Equals(true)) != null)
                                    {
                                        AlarmImage.BackgroundColor = Color.FromHex(Constants.AlarmColor);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    });
                },
            null);
     
            //Observe devices list reset for search
            MessagingCenter.Subscribe<object>(this, "SearchReset",
                (sender) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Update UI
                        mainSearchBar.Text = "";
                        mainSearchBar.Unfocus();
                    });
                },
            null);

            //Observe when bottom cell item appearing 
            DevicesList.ItemAppearing += OnItemAppearing;
        }

        /// <summary>
        /// Return True to override Back key or False to behave normally
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Always returning true means the hardware back button does nothing on this page.
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            vm = (MainPageViewModel)BindingContext;

            TenantsHeaderLbl.Text = AppResource.dashboard_CurrentTenant;
            RetryBtn.Text = AppResource.dashboard_Refresh;
            NoDevicesLbl.Text = AppResource.dashboard_NoAvailableDevices;
            mainSearchBar.Placeholder = AppResource.dashboard_Search;

            await App.AuthenticationProvider.LoginSilentAsync();

            // Sign-in is checked after the silent attempt, so a failed attempt leads to logout
            // instead of a load.
            if (App.AuthenticationProvider.SignedInState)
            {
                await vm.OnAppearing();
                // Clears the selection so that no device stays highlighted when the page shows
                // again.
                DevicesList.SelectedItem = null;
            }
            else
            {
                await vm.Logout();
            }
        }

        void SearchBarOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            vm = (MainPageViewModel)BindingContext;
            var bar = (SearchBar)sender;

            // If search text changes to empty after prior text length was more than zero
            if (string.IsNullOrEmpty(textChangedEventArgs.NewTextValue) &&
                !string.IsNullOrEmpty(textChangedEventArgs.OldTextValue) &&
                string.IsNullOrEmpty(bar.Text) && !vm.ResetSearch)
            {
                // This runs only when the user clears text that was there before and no view-model
                // reset is under way. Typing into an empty bar or a programmatic reset does not
                // re-run the search.
                vm.SearchTextCommand.Execute("");

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Update UI
                    bar.Unfocus();
                });
   
            }
        }

        async void OnItemAppearing(object Sender, ItemVisibilityEventArgs e)
        {
            vm = (MainPageViewModel)BindingContext;

            // Check if bottom of the page
            if (vm.GroupedDevices.Count == 0 || vm.IsRefreshing)
            {
                // Skipping while a refresh is running stops this handler from starting overlapping
                // page loads.
                return;
            }
            // With 3 groups, a page size of 20 and 0 loaded, the trigger index is 3+20+0-1 = 22.
            if (e.ItemIndex == (vm.GroupedDevices.Count + vm.ResultsPageSize + vm.LoadedPageSize) - 1)
            {
                // The next start index is one page past the current start, for example 20+0 = 20.
                int loadedPageSize = vm.ResultsPageSize + vm.ResultsPageStartIndex;

                // Load more product in the list
                if (await vm.Refresh(vm.SearchText, vm.SelectedFilter, App.Instance.SelectedTenant, vm.ResultsPageSize, loadedPageSize))
                {
                    // Both values advance only when Refresh succeeds, so the next trigger index
                    // becomes 3+20+20-1 = 42.
                    vm.LoadedPageSize = loadedPageSize;
                    vm.ResultsPageStartIndex = vm.LoadedPageSize;
                }
            }

        }

        /// <summary>
        /// Only SafeAreaInsets is handled here; every property name is forwarded to the base class.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "SafeAreaInsets")
            {
                CheckSafeArea();
            }
        }

        void CheckSafeArea()
        {
            var insets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());

            var initThickness = Padding;

            // A top inset above 20 sets the top padding to 10 and keeps the other sides. Otherwise
            // the padding is left unchanged.
            if (insets.Top > 20)
            {
                // Adjust top item margins to take account of the larger safeArea insets
                Padding = new Thickness(initThickness.Left, 10, initThickness.Right, initThickness.Bottom);
            }

        }
    }
}
