/*
 * Backs the main device list screen: it pages device search results from the REST service into
 * grouped, bindable collections, and handles the filter, tenant, search, password-scan, settings
 * and support actions. Search, filter, refresh and tenant changes each call ResetList and then
 * Refresh. Refresh checks connectivity, shows a loading popup and calls GetSearchResults, which
 * fills both GroupedDevices here and the app-wide App.Instance.GroupedDevices and SearchResults.
 * Much state is shared through App.Instance, including the selected tenant, filter, active device
 * and dialog pages. Push notification events are subscribed in OnNavigatedTo and removed in
 * OnNavigatedFrom, and both handlers act only while the current view is Main.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenneTor.Events;
using FenneTor.Helpers;
using FenneTor.Model;
using FenneTor.Resx;
using FenneTor.Views;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace FenneTor.ViewModels
{
    public class MainPageViewModel : ViewModelBase, INavigationAware
    {
        #region Private Properties

        INavigationService _navigationService;
        IPageDialogService _dialogService;
        private DeviceModel _selectedItem;
        bool _isRefreshing;
        bool _hasDevices;
        string _userName;
        bool isFilterActive;
        bool _resetSearch;
        bool _retryLoading;
        bool _noDevicesAvaialble;
        bool _hasPassword;
        private string _searchText = string.Empty;

        #endregion

        #region Public Properties

        public DelegateCommand CallSupportCommand { get; set; }
        public DelegateCommand NavigateSettingsCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand GetPasswordCommand { get; set; }
        public DelegateCommand FilterCommand { get; set; }
        public DelegateCommand TenantsCommand { get; set; }
        public DelegateCommand<object> SearchTextCommand { get; set; }

        /// <summary>
        /// Paging state for the next request; ResetList sets all three back to their Constants
        /// defaults before each fresh search. LoadedPageSize starts from the page index constant,
        /// not the page size constant.
        /// </summary>
        public int ResultsPageStartIndex = Constants.PageIndex;
        public int ResultsPageSize = Constants.PageSize;
        public int LoadedPageSize = Constants.PageIndex;

        private ObservableCollectionFast<Grouping<string, DeviceModel>> _groupedDevices =
            new ObservableCollectionFast<Grouping<string, DeviceModel>>();

        public ObservableCollectionFast<Grouping<string, DeviceModel>> GroupedDevices
        {
            get => _groupedDevices;
            set => SetProperty(ref _groupedDevices, value);
        }

        #endregion
        string _selectedFilter = "";
        /// <summary>
        /// Display text of the tenant chosen app-wide, looked up in TenantsList by the stored
        /// tenant key; null when no tenant is selected.
        /// </summary>
        string _selectedTenant = App.Instance.SelectedTenant != null ? App.Instance.TenantsList[App.Instance.SelectedTenant] : null;
        #region Constructor

        public MainPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;

            //Commands
            NavigateSettingsCommand = new DelegateCommand(NavigateSettings);
            // Async lambdas wrap the Task-returning methods because DelegateCommand takes a plain
            // action.
            RefreshCommand = new DelegateCommand(async () => { await RefreshDevicesCommand(); });
            GetPasswordCommand = new DelegateCommand(async () => { await GetPassword(); });
            FilterCommand = new DelegateCommand(async () => { await LoadFilters(); });
            TenantsCommand = new DelegateCommand(async () => { await LoadTenants(); });
            SearchTextCommand = new DelegateCommand<object>(PerformSearch);

            if (App.AuthenticationProvider.AuthUser != null)
            {
                UserName = App.AuthenticationProvider.AuthUser.Identity.Name;
            }
            App.Instance.SetAppCulture();
            // The password action is offered when the user holds either the service or the factory
            // password permission.
            HasPassword = App.Instance.CheckPermission(Constants.ServicePasswordMgt) || App.Instance.CheckPermission(Constants.FactoryPasswordMgt);

        }

        #endregion

        #region Methods

        public async Task OnAppearing()
        {
            // The ShowAll key is stored app-wide instead of display text, so the label is mapped
            // to its localized form here.
            if (Constants.ShowAll.Equals(App.Instance.SelectedTenant))
            {
                SelectedTenant = AppResource.dashboard_Chiller_ShowAll;
            }

            // Rewrites the ShowAll entry's display text on every appearance, so it follows the
            // culture set in the constructor.
            App.Instance.TenantsList[Constants.ShowAll] = AppResource.dashboard_Chiller_ShowAll;

            // A null SearchResults means no search has loaded yet; otherwise returning to the page
            // keeps the existing list instead of reloading.
            if (App.Instance.SearchResults == null)
            {
                ResetList();
                await Refresh("", "", App.Instance.SelectedTenant, ResultsPageSize, ResultsPageStartIndex);
                // Clearing the selection does not navigate, because the SelectedItem setter acts
                // only on non-null values.
                SelectedItem = null;
            }
        }

        /// <summary>
        /// Handler for ShowPushNotificationDialogEvent. It ignores the notification unless the main
        /// view is current, and pushes the popup through the main thread dispatcher.
        /// </summary>
        void ShowPushAlarmDialog(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Main)
            {
                var newDialog = new AlertPushNotificationDialogPage();
                newDialog.Notification = notification;

                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.Instance.PushAsync(newDialog);
                });
            }
        }

        public async void ShowDeviceDetails(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Main)
            {
                var id = 0;
                // A DeviceId that does not parse leaves id at 0, so nothing happens. For example,
                // "42" opens details for device 42, while "abc" or "-3" is ignored.
                int.TryParse(notification.DeviceId, out id);
                if (id > 0)
                {
                    var device = new DeviceDetailsModel { DeviceId = id };
                    App.Instance.ActiveDevice = device;
                    await _navigationService.NavigateAsync(Constants.DetailsPage);
                }
            }
        }


        /// <summary>
        /// Fetches one page and merges it into both collections. Each group key is cut at the first
        /// "~*", so "North Plant~*17" is shown under "North Plant". Groups are appended, not
        /// replaced, so later pages extend the list. The list is emptied here only when the first
        /// page (pageStartIndex 0) returns no groups.
        /// </summary>
        async Task GetSearchResults(string query = "", string filter = "", string tenant= "",int pageSize = 50, int pageStartIndex = 0)
        {
            IsRefreshing = true;
            NoDevicesAvaialble = false;
            RetryLoading = false;
            // Percent-encodes ampersands, so a tenant like "A&B" is sent as "A%26B" and is not
            // read as a query separator.
            tenant = !string.IsNullOrEmpty(tenant) && tenant.Contains("&") ? tenant.Replace("&", "%26") : tenant;
            OperationResult result = await App.Instance.RestService.GetDevicesList(query, filter,tenant,pageSize,pageStartIndex);

            if (result.Success && result.Data != null)
            {
                App.Instance.SearchResults = (SearchResults)result.Data;
                var groups = new List<Grouping<string, DeviceModel>>();

                foreach (var gd in App.Instance.SearchResults.GroupedDevices)
                {
                    var newKey = gd.Key.Split(new string[] { "~*" }, StringSplitOptions.None).FirstOrDefault();
                    newKey = newKey != null ? newKey : "Site Name";
                    groups.Add(new Grouping<string, DeviceModel>(newKey, gd.Devices));
                    // The raw groups, with their full keys, also go to the app-wide list, which
                    // ResetList recreates before each new search.
                    App.Instance.GroupedDevices.Add(gd);
                }

                // Bound collections and flags are changed on the main thread.
                Device.BeginInvokeOnMainThread(() => {
                    if (groups.Count == 0 && pageStartIndex == 0)
                    {
                        GroupedDevices.Clear();
                        App.Instance.GroupedDevices.Clear();
                    }

                    GroupedDevices.AddRange(groups);

                    if (GroupedDevices.Count > 0)
                    {
                        HasDevices = true;
                    }
                    else
                    {
                        HasDevices = false;
                    }

                    // Only a first page sends ReloadDevices with the first group and records the
                    // load time; later pages just append.
                    if (GroupedDevices.Count > 0 && pageStartIndex == 0)
                    {
                        MessagingCenter.Send<object>(GroupedDevices[0], "ReloadDevices");
                        App.Instance.TimeStamp = DateTime.Now;
                    }

                    // Checks the app-wide list, so a later page with no new groups leaves the flag
                    // false as long as earlier pages loaded devices.
                    if (App.Instance.GroupedDevices.Count == 0)
                    {
                        NoDevicesAvaialble = true;
                    }
                });
            }
            else
            {
                // On a failed call or empty data, a silent login is attempted before the error
                // alert, and then the retry option is shown.
                await App.AuthenticationProvider.LoginSilentAsync();
                await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
                HasDevices = false;
                RetryLoading = true;
            }

            // Sent on both the success and the failure path.
            MessagingCenter.Send<object>(this, "DeviceLoadComplete");
            IsRefreshing = false;
        }

        async Task GetPassword()
        {
            try
            {
                App.Instance.FirebaseAnalyticsService.SendEvent("cs_generate_password", new Dictionary<string, string>
                {
                    { "screen_name", "cs_generate_password" }
                });

                // Scanning needs the camera, so the scan page opens only when the permission is
                // granted; a denial ends without a message.
                var granted = await PermissionHelper.CheckPermissions(Permission.Camera);
                if (granted)
                {
                    await _navigationService.NavigateAsync(Constants.ScanPage);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from analytics or navigation, is shown as an alert
                // containing the exception text.
                await _dialogService.DisplayAlertAsync("Error: " + ex, "", "OK");
            }
        }

        /// <summary>
        /// Returns false only when there is no internet. A failed search still returns true, since
        /// GetSearchResults handles its own errors and clears IsRefreshing. The loading popup
        /// pushed here is popped after the search completes.
        /// </summary>
        public async Task<bool> Refresh(string query = "", string filter = "", string tenant="", int pageSize = 70, int pageStartIndex = 0)
        {
            IsRefreshing = true;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                App.Instance.LoadingDialog = new LoadingDialogPage();
                await PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog, true);

                await GetSearchResults(query, filter, tenant, pageSize, pageStartIndex);

                await PopupNavigation.Instance.PopAsync(true);

                return true;
            }
            else
            {
                // IsRefreshing is reset here because GetSearchResults, which normally clears it,
                // is not reached.
                await NoInternetAvailable();
                IsRefreshing = false;
                return false;
            }

        }

        #region Device Search

        async Task LoadFilters()
        {
            // Each open builds a new dialog page, bound to this view model, and stores it
            // app-wide.
            App.Instance.FilterDevicesDialog = new FilterDevicesDialogPage(this);
            await PopupNavigation.Instance.PushAsync(App.Instance.FilterDevicesDialog, true);
        }

        /// <summary>
        /// Keeps the current filter while applying new search text; FilterResults restarts paging
        /// at the first page.
        /// </summary>
        async void PerformSearch(object search)
        {
            var searchtext = search.ToString();
            SearchText = searchtext;
            await FilterResults(searchtext, SelectedFilter);
        }

        async Task RefreshDevicesCommand()
        {
            ResetList();
            // Pull-to-refresh reruns the current search text and filter from the first page.
            var searchText = SearchText;
            var filter = SelectedFilter;
            await Refresh(searchText, filter, App.Instance.SelectedTenant, ResultsPageSize, ResultsPageStartIndex);
        }

        public async Task FilterResults(string query = "", string filter = "")
        {
            ResetList();
            await Refresh(query, filter, App.Instance.SelectedTenant, ResultsPageSize, ResultsPageStartIndex);
            // ResultsPageStartIndex was just reset by ResetList, so this check comes down to
            // whether any groups loaded.
            if (GroupedDevices.Count > 0 && ResultsPageStartIndex == 0)
            {
                MessagingCenter.Send<object>(GroupedDevices[0], "ReloadDevices");
            }
        }

        /// <summary>
        /// Recreates the collections instead of clearing them, so the bound GroupedDevices gets a
        /// new instance through SetProperty. The paging indices go back to their defaults.
        /// </summary>
        public void ResetList()
        {
            ResultsPageStartIndex = Constants.PageIndex;
            ResultsPageSize = Constants.PageSize;
            LoadedPageSize = Constants.PageIndex;

            App.Instance.GroupedDevices = new List<GroupedDevice>();
            App.Instance.SearchResults = new SearchResults();
            GroupedDevices = new ObservableCollectionFast<Grouping<string, DeviceModel>>();
        }

        #endregion

        #region Tenants

        async Task LoadTenants()
        {
            // Does nothing when no tenants are known.
            if (App.Instance.TenantsList.Count > 0)
            {
                App.Instance.TenantsDialog = new TenantsDialogPage(this);
                await PopupNavigation.Instance.PushAsync(App.Instance.TenantsDialog, true);
            }
        }

        /// <summary>
        /// Switches tenant and reloads from the first page with no query or filter. ResetSearch
        /// stays true during the switch, and SearchReset is sent first. If Refresh returns false
        /// because there is no internet, the previous tenant key and display name are restored. In
        /// either case the search text and filter are cleared afterwards.
        /// </summary>
        public async Task GetDevicesForTenant(string selectedTenant)
        {
            ResetSearch = true;
            MessagingCenter.Send<object>(this, "SearchReset");
            var existingTenent = App.Instance.SelectedTenant;
            // TenantsList maps a tenant key to its display text; the key is what gets stored
            // app-wide and sent to the service.
            SelectedTenant = App.Instance.TenantsList[selectedTenant];
            App.Instance.SelectedTenant = selectedTenant;
            ResetList();

            if (!await Refresh("", "", App.Instance.SelectedTenant, ResultsPageSize, ResultsPageStartIndex))
            {
                SelectedTenant = existingTenent != null ? App.Instance.TenantsList[existingTenent] : null;
                App.Instance.SelectedTenant = existingTenent;
            }
            SearchText = string.Empty;
            SelectedFilter = string.Empty;
            ResetSearch = false;
        }

        #endregion

        public async Task Logout()
        {
            // The device list is cleared and the login page opened only when logout succeeds.
            var result = await App.AuthenticationProvider.Logout();
            if (result)
            {
                App.Instance.GroupedDevices.Clear();
                await _navigationService.NavigateAsync(Constants.LoginPage);
            }
        }

        #region Alert Dialog

        internal async Task NoInternetAvailable()
        {
            App.Instance.NoInternetDialog = new NoInternetDialogPage();

            // Open popups, such as the loading dialog, are closed first, so the no-internet dialog
            // is the only one left on the popup stack.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }

            await PopupNavigation.Instance.PushAsync(App.Instance.NoInternetDialog, true);
        }

        #endregion

        #region Email 

        public  void EmailSupport(string deviceID)
        {
            // The body format receives the current time and the device id as its two arguments.
            App.Instance.MailService.ComposeMail(Constants.CarrierSupportEmail, Constants.DeviceNotFoundSubject, string.Format(Constants.DeviceNotFoundBody, DateTime.Now.ToString(), deviceID), null);

        }


        #endregion

        void NavigateSettings()
        {
            // Navigation is started without being awaited.
            _navigationService.NavigateAsync(Constants.SettingsPage);
        }




        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Pairs with the subscriptions in OnNavigatedTo, so returning to this page does not
            // add a second handler for each event.
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Unsubscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Unsubscribe(ShowDeviceDetails);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Set before subscribing, since both handlers act only when the current view is Main.
            App.Instance.CurrentView = ActiveView.Main;


            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Subscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Subscribe(ShowDeviceDetails);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {

        }
        #endregion

        #region Public Properties

        public DeviceModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);

                // Choosing a row builds the active device from its id, status color and position,
                // then opens the details page. Setting null only updates the property.
                if (value != null)
                {
                    var device = new DeviceDetailsModel
                    {
                        DeviceId = Convert.ToInt32(value.DeviceId),
                        StatusIconColor = SelectedItem.StatusIconColor,
                        Latitude = SelectedItem.Latitude,
                        Longitude = SelectedItem.Longitude
                    };

                    App.Instance.ActiveDevice = device;
                    _navigationService.NavigateAsync(Constants.DetailsPage);
                }
            }
        }

        public bool IsFilterActive
        {
            get => isFilterActive;
            set => SetProperty(ref isFilterActive, value);
        }

        public string SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                SetProperty(ref _selectedFilter, value);
                App.Instance.SelectedFilter = value;
                // The value is mirrored app-wide, and any non-empty filter marks filtering as
                // active.
                IsFilterActive = !string.IsNullOrEmpty(value);
            }
        }

        public string SelectedTenant
        {
            get => _selectedTenant;
            // Null is stored as an empty string, so bindings do not receive null.
            set => SetProperty(ref _selectedTenant, value == null ? string.Empty : value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public bool ResetSearch
        {
            get => _resetSearch;
            set => SetProperty(ref _resetSearch, value);
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }


        public bool HasDevices
        {
            get { return _hasDevices; }
            set { SetProperty(ref _hasDevices, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }


        /// <summary>
        /// Set when a search call fails, and cleared when the next search starts.
        /// </summary>
        public bool RetryLoading
        {
            get => _retryLoading;
            set => SetProperty(ref _retryLoading, value);
        }

        /// <summary>
        /// Set when the app-wide list is still empty after a successful load, and reset at the
        /// start of each search.
        /// </summary>
        public bool NoDevicesAvaialble
        {
            get => _noDevicesAvaialble;
            set => SetProperty(ref _noDevicesAvaialble, value);
        }

        public bool HasPassword
        {
            get => _hasPassword;
            set => SetProperty(ref _hasPassword, value);
        }
        #endregion
    }
}
