/*
 * Runs the device-details screen for the device in App.Instance.ActiveDevice. When the page is
 * shown, it subscribes to push-notification events and refreshes the device: details, alarms,
 * gateway registration and current weather download in parallel and merge into one
 * DeviceDetailsModel, which is then published back as the active device. SyncModelToView copies
 * that model into the bindable properties on the main thread, using UpdateMetric for unit
 * conversion, rounding and optional Chinese metric names. The commands either open popups (alarms,
 * alarm history, forecast, access type, password) or go to the section and graph pages. Most of
 * them check connectivity first and wrap their download in a loading popup. DeviceModel and
 * App.Instance.ActiveDevice are assigned back and forth, so several methods read one of them and
 * write the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenneTor.Events;
using FenneTor.Model;
using FenneTor.Resx;
using FenneTor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using static FenneTor.Constants;

namespace FenneTor.ViewModels
{
    /// <summary>
    /// Prism calls OnNavigatedTo and OnNavigatedFrom, which drive the refresh and the event
    /// subscriptions. The constructor only wires the commands and reads the customer name from the
    /// active device.
    /// </summary>
    public class DeviceDetailsPageViewModel : ViewModelBase, INavigationAware
    {
        /// <summary>
        /// Both services are supplied by the container through the constructor. Navigation goes
        /// through _navigationService, and alerts go through _dialogService.
        /// </summary>
        private INavigationService _navigationService;
        private IPageDialogService _dialogService;

        /// <summary>
        /// Backing field of DeviceModel. The constructor and ShowDeviceDetails assign it directly,
        /// which does not raise the change notification that the DeviceModel setter raises through
        /// SetProperty.
        /// </summary>
        DeviceDetailsModel deviceModel;

        /// <summary>
        /// Bindable Command
        /// </summary>
        public DelegateCommand GoBackCommand { get; set; }
        /// <summary>
        /// NavigateDashboardCommand and GoBackCommand behave the same: both call GoBackAsync and go
        /// back one page.
        /// </summary>
        public DelegateCommand NavigateDashboardCommand { get; set; }
        public DelegateCommand NavigateSettingsCommand { get; set; }
        public DelegateCommand ChangeNameCommand { get; set; }
        public DelegateCommand LaunchWebsiteCommand { get; set; }
        public DelegateCommand ShowAlarmsCommand { get; set; }
        public DelegateCommand ShowSectionDetailsCommand { get; set; }
        public DelegateCommand ShowAlarmsHistoryCommand { get; set; }
        public DelegateCommand ShowWeatherForecastCommand { get; set; }
        public DelegateCommand ShowHistoricalDetailsCommand { get; set; }
        public DelegateCommand ShowAccessTypeCommand { get; set; }
        /// <summary>
        /// Receives the choice from the access-type popup as an object. In SelectedAccessType, its
        /// ToString text picks both the access level and whether the password or the access-code
        /// endpoint is used.
        /// </summary>
        public DelegateCommand<object> AccessTypeSelectedCommand { get; set; }
        /// <summary>
        /// Bindable Property
        /// </summary>
        private bool _hasWeatherForecast;
        /// <summary>
        /// Set true by ShowWeatherForecast after a forecast arrives, and false when none does.
        /// </summary>
        public bool HasWeatherForecast
        {
            get { return _hasWeatherForecast; }
            set { SetProperty(ref _hasWeatherForecast, value); }
        }
        private bool _hasSubSection;
        /// <summary>
        /// Re-read from the SectionDetails permission on every SyncModelToView.
        /// </summary>
        public bool HasSubSection
        {
            get { return _hasSubSection; }
            set { SetProperty(ref _hasSubSection, value); }
        }

        /// <summary>
        /// Table of translated metric names. It starts as a fresh MetricsModel and is replaced in
        /// UpdateDeviceDetails only when language conversion is on. UpdateMetric looks names and
        /// KPI text up in its Metrics dictionary.
        /// </summary>
        private MetricsModel ChineseConvertedMetrics = new MetricsModel();

        /// <summary>
        /// Besides being shown, a non-empty CustomerName gates ShowSectionDetails and
        /// ShowHistoricalDetails. While it is empty, both commands return without doing anything.
        /// </summary>
        private string _customerName = "";
        public string CustomerName
        {
            get { return _customerName; }
            set { SetProperty(ref _customerName, value); }
        }

        /// <summary>
        /// The three gauge metrics. SyncModelToView assigns each one a Clone of a summary metric
        /// that carries the converted name, unit and value and a computed gauge maximum.
        /// </summary>
        public Metric firstMetric = new Metric();
        public Metric FirstMetric
        {
            get { return firstMetric; }
            set { SetProperty(ref firstMetric, value); }
        }
        public Metric secondMetric = new Metric();
        public Metric SecondMetric
        {
            get { return secondMetric; }
            set { SetProperty(ref secondMetric, value); }
        }
        public Metric thirdMetric = new Metric();
        public Metric ThirdMetric
        {
            get { return thirdMetric; }
            set { SetProperty(ref thirdMetric, value); }
        }

        /// <summary>
        /// The gauge flags start true, but each sync first sets all three false and then turns one
        /// back on per available metric.
        /// </summary>
        private bool firstGauge = true;
        public bool FirstGauge
        {
            get { return firstGauge; }
            set { SetProperty(ref firstGauge, value); }
        }
        private bool secondGauge = true;
        public bool SecondGauge
        {
            get { return secondGauge; }
            set { SetProperty(ref secondGauge, value); }
        }
        private bool thirdGauge = true;
        public bool ThirdGauge
        {
            get { return thirdGauge; }
            set { SetProperty(ref thirdGauge, value); }
        }
        /// <summary>
        /// True when no summary metric is left after the load-metric filtering in SyncModelToView.
        /// </summary>
        private bool noGauge;
        public bool NoGauge
        {
            get { return noGauge; }
            set { SetProperty(ref noGauge, value); }
        }

        /// <summary>
        /// Replaced with a newly built list on each sync that has KPIs. A new list instance is a
        /// different reference, so SetProperty raises a change for the binding.
        /// </summary>
        public List<Metric> kpiMetrics = new List<Metric>();
        /// <summary>
        /// True when the device has no KPI metrics. In that case KpiMetrics keeps whatever list it
        /// last held.
        /// </summary>
        private bool noDeviceKpiAvailable;
        public List<Metric> KpiMetrics
        {
            get { return kpiMetrics; }
            set { SetProperty(ref kpiMetrics, value); }
        }
        public bool NoDeviceKpiAvailable
        {
            get { return noDeviceKpiAvailable; }
            set { SetProperty(ref noDeviceKpiAvailable, value); }
        }

        /// <summary>
        /// Kept as a string for direct display. It is set from the number of alarms on the model at
        /// each sync.
        /// </summary>
        private string alarmCount = "0";
        public string AlarmCount
        {
            get { return alarmCount; }
            set { SetProperty(ref alarmCount, value); }
        }

        /// <summary>
        /// Holds the temperature text with its unit appended, for example "72°F" when no unit
        /// conversion is active.
        /// </summary>
        private string currentTemp = "0";
        public string CurrentTemp
        {
            get { return currentTemp; }
            set { SetProperty(ref currentTemp, value); }
        }

        /// <summary>
        /// Shows "-" until the device has a location name. It is reset to "-" on each sync that has
        /// current weather.
        /// </summary>
        private string cityState = "-";
        public string CityState
        {
            get { return cityState; }
            set { SetProperty(ref cityState, value); }
        }

        /// <summary>
        /// Holds only the digits of the device ZIP code, or empty when there are two digits or
        /// fewer.
        /// </summary>
        private string zip = string.Empty;
        public string ZIP
        {
            get { return zip; }
            set { SetProperty(ref zip, value); }
        }

        /// <summary>
        /// The five forecast slots hold text such as "Mon\n80°/60°F", filled in order by
        /// SyncWeatherForecast. When there is no five-day forecast, they are reset to a literal
        /// placeholder.
        /// </summary>
        private string day5 = Constants.EMPTY_WEATHER;
        public string Day5
        {
            get { return day5; }
            set { SetProperty(ref day5, value); }
        }
        /// <summary>
        /// Each Day*_Image holds the icon string of the matching forecast entry, or is empty when
        /// there is no forecast.
        /// </summary>
        private string day5_Image = "";
        public string Day5_Image
        {
            get { return day5_Image; }
            set { SetProperty(ref day5_Image, value); }
        }

        private string day1 = Constants.EMPTY_WEATHER;
        public string Day1
        {
            get { return day1; }
            set { SetProperty(ref day1, value); }
        }
        private string day1_Image = "";
        public string Day1_Image
        {
            get { return day1_Image; }
            set { SetProperty(ref day1_Image, value); }
        }

        private string day2 = Constants.EMPTY_WEATHER;
        public string Day2
        {
            get { return day2; }
            set { SetProperty(ref day2, value); }
        }
        private string day2_Image = "";
        public string Day2_Image
        {
            get { return day2_Image; }
            set { SetProperty(ref day2_Image, value); }
        }

        private string day3 = Constants.EMPTY_WEATHER;
        public string Day3
        {
            get { return day3; }
            set { SetProperty(ref day3, value); }
        }
        private string day3_Image = "";
        public string Day3_Image
        {
            get { return day3_Image; }
            set { SetProperty(ref day3_Image, value); }
        }

        private string day4 = Constants.EMPTY_WEATHER;
        public string Day4
        {
            get { return day4; }
            set { SetProperty(ref day4, value); }
        }
        private string day4_Image = "";
        public string Day4_Image
        {
            get { return day4_Image; }
            set { SetProperty(ref day4_Image, value); }
        }

        /// <summary>
        /// SerialNumber and ModelNumber are copied from the model at each sync.
        /// </summary>
        private string serialNumber = string.Empty;
        public string SerialNumber
        {
            get { return serialNumber; }
            set { SetProperty(ref serialNumber, value); }
        }

        private string modelNumber = string.Empty;
        public string ModelNumber
        {
            get { return modelNumber; }
            set { SetProperty(ref modelNumber, value); }
        }

        /// <summary>
        /// Replaced by the model's color at each sync. The current value is passed to the section
        /// page as a navigation parameter.
        /// </summary>
        private string statusIconColor = "#2628C3";
        public string StatusIconColor
        {
            get { return statusIconColor; }
            set { SetProperty(ref statusIconColor, value); }
        }

        /// <summary>
        /// Set by SelectedAccessType from the downloaded password data and cleared by NavigatBack.
        /// Its setter raises no change notification.
        /// </summary>
        PasswordModel passwordModel = null;
        public PasswordModel PasswordModelObject
        {
            get { return passwordModel; }
            set { this.passwordModel = value; }
        }

        /// <summary>
        /// True when any of the four password or access-code flags is on. SyncModelToView
        /// recomputes it after those flags.
        /// </summary>
        private bool isAccessOrPasswordEnabled = false;
        public bool IsAccessOrPasswordEnabled
        {
            get { return isAccessOrPasswordEnabled; }
            set { SetProperty(ref isAccessOrPasswordEnabled, value); }
        }

        /// <summary>
        /// Needs the device's special-password flag, a PIC6 gateway and the customer-service
        /// permission.
        /// </summary>
        private bool isCustomerServiceAccessCodeEnabled = false;
        public bool IsCustomerServiceAccessCodeEnabled
        {
            get { return isCustomerServiceAccessCodeEnabled; }
            set { SetProperty(ref isCustomerServiceAccessCodeEnabled, value); }
        }

        /// <summary>
        /// Read from the user's permissions when the view model is built and again on each refresh.
        /// </summary>
        private bool isServicePasswordEnabled = App.Instance.CheckPermission(Constants.ServicePasswordMgt);

        /// <summary>
        /// Starts from the permission alone. Each sync additionally requires a PIC6 gateway.
        /// </summary>
        public bool IsServicePasswordEnabled
        {
            get { return isServicePasswordEnabled; }
            set { SetProperty(ref isServicePasswordEnabled, value); }
        }

        /// <summary>
        /// Like the service flag: it starts from the factory permission, and each sync also
        /// requires a PIC6 gateway.
        /// </summary>
        private bool isFactoryPasswordEnabled = App.Instance.CheckPermission(Constants.FactoryPasswordMgt);

        public bool IsFactoryPasswordEnabled
        {
            get { return isFactoryPasswordEnabled; }
            set { SetProperty(ref isFactoryPasswordEnabled, value); }
        }

        /// <summary>
        /// Needs everything the customer service access code needs, plus the device being a special
        /// customer.
        /// </summary>
        private bool isCustomerFactoryAccessCodeEnabled = false;

        public bool IsCustomerFactoryAccessCodeEnabled
        {
            get { return isCustomerFactoryAccessCodeEnabled; }
            set { SetProperty(ref isCustomerFactoryAccessCodeEnabled, value); }
        }

        /// <summary>
        /// Controls the access-type popup. ShowAccessTypeOptions sets it true, and
        /// SelectedAccessType sets it false as soon as a choice arrives.
        /// </summary>
        private bool displayPopup = false;
        public bool DisplayPopup
        {
            get { return displayPopup; }
            set { SetProperty(ref displayPopup, value); }
        }

        /// <summary>
        /// Reset to the not-running text on every sync. Nothing in this view model sets any other
        /// status.
        /// </summary>
        private string chillerStatus = AppResource.dashboard_NotRunning;
        public string ChillerStatus
        {
            get { return chillerStatus; }
            set { SetProperty(ref chillerStatus, value); }
        }

        /// <summary>
        /// Setting this raises a change notification. UpdateDeviceDetails and UpdateDeviceData
        /// reassign it from App.Instance.ActiveDevice and from downloaded results.
        /// </summary>
        public DeviceDetailsModel DeviceModel
        {
            get { return deviceModel; }
            set { SetProperty(ref deviceModel, value); }
        }

        /// <summary>
        /// The event aggregator parameter is not stored. Subscriptions go through
        /// App.Instance.EventAggregator in the navigation hooks.
        /// </summary>
        public DeviceDetailsPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            
            GoBackCommand = new DelegateCommand(GoBack);
            NavigateDashboardCommand = new DelegateCommand(NavigateDashboard);
            NavigateSettingsCommand = new DelegateCommand(NavigateSettings);
            LaunchWebsiteCommand = new DelegateCommand(LaunchWebsite);
            // DelegateCommand takes a void Action, so each async method is awaited inside an async
            // lambda. Nothing awaits the command itself.
            ShowAlarmsCommand = new DelegateCommand(async () => await ShowAlarms());
            ShowSectionDetailsCommand = new DelegateCommand(async () => await ShowSectionDetails());
            ShowAlarmsHistoryCommand = new DelegateCommand(async () => await ShowAlarmsHistory());
            ShowWeatherForecastCommand = new DelegateCommand(async () => await ShowWeatherForecast());
            ShowHistoricalDetailsCommand = new DelegateCommand(async () => await ShowHistoricalDetails());
            ShowAccessTypeCommand = new DelegateCommand(ShowAccessTypeOptions);
            AccessTypeSelectedCommand = new DelegateCommand<object>(SelectedAccessType);

            // App.Instance.ActiveDevice must be non-null when the page is built, because
            // CustomerName is read from it at once.
            deviceModel = App.Instance.ActiveDevice;
            CustomerName = deviceModel.CustomerName;

            // Logs a screen view each time a new instance of this view model is constructed.
            App.Instance.FirebaseAnalyticsService.SendEvent("screen_view", new Dictionary<string, string> { { "screen_name", "cs_device_detail" } });
        }

        /// <summary>
        /// Handler for ShowPushNotificationDialogEvent, subscribed only while this page is in the
        /// navigation stack above it.
        /// </summary>
        private void ShowPushAlarmDialog(PushNotificationModel notification)
        {
            // Push popups are shown only while this page is the current view, since the
            // subscription can outlive the visible page.
            if (App.Instance.CurrentView == ActiveView.Details)
            {
                // The dialog is built and filled on the calling thread. Only the push itself is
                // marshalled to the main thread, and its task is not awaited.
                AlertPushNotificationDialogPage dialog = new AlertPushNotificationDialogPage();
                dialog.Notification = notification;

                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.Instance.PushAsync(dialog);
                });
            }
        }

        /// <summary>
        /// Handler for ShowDeviceDetailsEvent. It is async void because event handlers return
        /// nothing, so callers cannot wait for the refresh to finish.
        /// </summary>
        private async void ShowDeviceDetails(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Details)
            {
                // A DeviceId that is not a number parses to 0 and is ignored by the check below.
                int.TryParse(notification.DeviceId, out int deviceId);

                // For example, "42" refreshes device 42, while "" or "abc" parse to 0 and nothing
                // happens.
                if (deviceId > 0)
                {
                    // A model with only the id is set as the active device, so UpdateDeviceDetails
                    // downloads the rest for that device.
                    DeviceDetailsModel device = new DeviceDetailsModel
                    {
                        DeviceId = deviceId
                    };

                    App.Instance.ActiveDevice = device;
                    deviceModel = device;
                    // Both the app-wide active device and this page's model now point at the bare
                    // model, so the refresh below downloads everything for the new id.
                    await UpdateDeviceDetails();
                }
            }
        }

        /// <summary>
        /// Opens the website in the system launcher. The task is not awaited.
        /// </summary>
        private void LaunchWebsite()
        {
            Launcher.OpenAsync(new Uri(Constants.FenneTorWebsite));
        }

        /// <summary>
        /// The steps run in order: sign out with the authentication provider, empty the cached
        /// device groups, then navigate to the login page.
        /// </summary>
        public async void Logout()
        {
            await App.AuthenticationProvider.Logout();

            App.Instance.GroupedDevices.Clear();

            //Navigate to login screen
            await _navigationService.NavigateAsync(Constants.LoginPage);
        }

        /// <summary>
        /// Method to display Section Details Page.
        /// </summary>
        private async Task ShowSectionDetails()
        {
            // Without a model or a customer name, the command returns silently with no alert.
            if (DeviceModel != null && !string.IsNullOrEmpty(CustomerName))
            {
                // When offline, the no-internet popup is shown and no request is made.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await NoInternetAvailable();
                    return;
                }

                // The loading dialog is stored on App.Instance so other code can reach it.
                // PopAllAsync afterwards closes every open popup, not only this one.
                App.Instance.LoadingDialog = new LoadingDialogPage();
                await PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog);
                List<SubSystemStatusModel> metrics = await App.Instance.RestService.GetSubSystemStatus(DeviceModel.DeviceId);
                await PopupNavigation.Instance.PopAllAsync();

                // A null or empty sub-system list is treated as a failure and shows the try-later
                // alert instead of navigating.
                if (metrics != null && metrics.Count > 0)
                {
                    App.Instance.FirebaseAnalyticsService.SendEvent("cs_section_detail", new Dictionary<string, string> { { "screen_name", "cs_section_detail" } });
                    // The metrics are not sent as navigation parameters. They are left on both
                    // this page's model and App.Instance.ActiveDevice.
                    deviceModel.SubSystemMetrics = metrics;
                    App.Instance.ActiveDevice.SubSystemMetrics = deviceModel.SubSystemMetrics;
                    // Only display values travel with the navigation: the customer name, the small
                    // image URL and the status color.
                    NavigationParameters param = new NavigationParameters();

                    param.Add("CustomerName", CustomerName);
                    param.Add("DeviceImage", deviceModel.SmImageUrl);
                    param.Add("StatusIconColor", StatusIconColor);
                    await _navigationService.NavigateAsync(Constants.SectionPage, param);
                }
                else
                {
                    await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
                }
            }
        }

        /// <summary>
        /// Method to display Historical Details Page
        /// </summary>
        private async Task ShowHistoricalDetails()
        {
            if (DeviceModel != null && !string.IsNullOrEmpty(CustomerName))
            {
                // This check runs before the connectivity check, so a device without main-page
                // metrics reports no history even when offline.
                if (DeviceModel.MainPageMetrics == null || DeviceModel.MainPageMetrics.Count == 0)
                {
                    await _dialogService.DisplayAlertAsync(AppResource.detail_NoHistoricalData, string.Empty, AppResource.OK);
                    return;
                }

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    App.Instance.LoadingDialog = new LoadingDialogPage();
                    await PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog);
                    // Only metrics marked GraphOnSummary are requested for history.
                    string[] metricNames = DeviceModel.MainPageMetrics.Where(c => c.GraphOnSummary).Select(i => i.ShortName).ToArray();
                    // A null result means the request failed and gets the try-later alert. A
                    // non-null result with no points gets the no-history alert.
                    DeviceDetailsModel historicalDetails = await App.Instance.GetDeviceHistory(DeviceModel.DeviceId, metricNames);
                    await PopupNavigation.Instance.PopAllAsync();

                    if (historicalDetails != null)
                    {
                        if (historicalDetails.AllKPIsHistoricalDetailsList != null && historicalDetails.AllKPIsHistoricalDetailsList.Count > 0)
                        {
                            // A non-empty list can still hold KPIs with no points, so the total
                            // number of points across all KPIs is checked.
                            if (historicalDetails.AllKPIsHistoricalDetailsList.Sum(item => item.HistoricalDetails.Count) > 0)
                            {
                                App.Instance.FirebaseAnalyticsService.SendEvent("cs_daily_historical_detail", new Dictionary<string, string> { { "screen_name", "cs_daily_historical_detail" } });
                                // The history is stored on both models before navigating. The
                                // graphs page is opened with no parameters.
                                DeviceModel.AllKPIsHistoricalDetailsList = historicalDetails.AllKPIsHistoricalDetailsList;
                                App.Instance.ActiveDevice.AllKPIsHistoricalDetailsList = DeviceModel.AllKPIsHistoricalDetailsList;
                                await _navigationService.NavigateAsync(Constants.GraphsPage);
                            }
                            else
                            {
                                await _dialogService.DisplayAlertAsync(AppResource.detail_NoHistoricalData, string.Empty, AppResource.OK);
                            }
                        }
                        else
                        {
                            await _dialogService.DisplayAlertAsync(AppResource.detail_NoHistoricalData, string.Empty, AppResource.OK);
                        }
                    }
                    else
                    {
                        await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
                    }
                }
                else
                {
                    await NoInternetAvailable();
                }
            }
        }

        /// <summary>
        /// Method to display Alarms Dialog
        /// </summary>
        private async Task ShowAlarms()
        {
            // A null alarm list gives the try-later alert. An empty list still opens the dialog,
            // with no rows.
            if (DeviceModel != null && DeviceModel.Alarms != null)
            {
                // Each time, a new dialog is created and stored on App.Instance, replacing any
                // previous one.
                App.Instance.AlarmDetailsDialog = new AlarmDetailsDialogPage();

                List<AlarmModelCellView> alarmViewCells = new List<AlarmModelCellView>();
                bool langconversionRequired = App.Instance.CheckForLanguageConversion();
                MetricsModel chineseMetrics = new MetricsModel();

                if (langconversionRequired)
                {
                    // The translation table is read again on every opening of the alarms dialog.
                    // It is not taken from ChineseConvertedMetrics.
                    chineseMetrics = await GetChineseMetrics();
                }

                foreach (AlarmModel item in DeviceModel.Alarms)
                {
                    // Alarm metric names are rewritten in place on the shared model, so a
                    // translated name stays on the alarm after the dialog closes.
                    if (langconversionRequired && chineseMetrics.Metrics.TryGetValue(item.metric, out string val))
                    {
                        item.metric = val;
                    }             
                    
                    // Every alarm becomes one cell, in the order of DeviceModel.Alarms, whether or
                    // not its metric name was translated.
                    alarmViewCells.Add(new AlarmModelCellView(item));
                }

                App.Instance.FirebaseAnalyticsService.SendEvent("cs_alarms", new Dictionary<string, string> { { "screen_name", "cs_alarms" } });
                // The cells are handed to the dialog before it is pushed, so the list is populated
                // when the popup appears.
                App.Instance.AlarmDetailsDialog.AddAlarmList(alarmViewCells);
                await PopupNavigation.Instance.PushAsync(App.Instance.AlarmDetailsDialog);
            }
            else
            {
                await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
            }
        }

        /// <summary>
        /// Method to display 5 Day Weather Forecast
        /// </summary>
        private async Task ShowWeatherForecast()
        {
            // When offline, the no-internet popup is shown and the forecast request is skipped.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                App.Instance.LoadingDialog = new LoadingDialogPage();
                await PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog);
                // The forecast call is expected to store its result on App.Instance.ActiveDevice,
                // which is copied across below.
                await Task.Run(() => App.Instance.GetWeatherForecast(DeviceModel.DeviceId, new GeoLocation(Convert.ToDecimal(DeviceModel.Latitude), Convert.ToDecimal(DeviceModel.Longitude))));
                await PopupNavigation.Instance.PopAllAsync();

                // The condition reads DeviceModel.ForecastedWeather, and the value copied into it
                // comes from App.Instance.ActiveDevice.
                if (DeviceModel != null && DeviceModel.ForecastedWeather != null)
                {
                    DeviceModel.ForecastedWeather = App.Instance.ActiveDevice.ForecastedWeather;
                    HasWeatherForecast = true;
                    // SyncWeatherForecast fills the five slots only when the forecast holds
                    // exactly five entries. Otherwise it resets them to placeholders.
                    SyncWeatherForecast(DeviceModel);
                }
                else
                {
                    // The flag is cleared before the alert, so the forecast area is hidden while
                    // the error shows.
                    HasWeatherForecast = false;
                    await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
                }
            }
            else
            {
                await NoInternetAvailable();
            }
        }

        /// <summary>
        /// Method to display Alarms History
        /// </summary>
        private async Task ShowAlarmsHistory()
        {
            // When offline, the no-internet popup is shown and the history is not requested.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                App.Instance.LoadingDialog = new LoadingDialogPage();
                await PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog);
                // The history is requested by serial number rather than by device id. The result
                // is read from DeviceModel.AlarmsHistory afterwards, not from a return value.
                await Task.Run(() => App.Instance.GetAlarmsHistory(DeviceModel.SerialNumber));
                await PopupNavigation.Instance.PopAllAsync();

                if (DeviceModel != null && DeviceModel.AlarmsHistory != null)
                {
                    // A new history dialog replaces any earlier one on App.Instance. Its rows are
                    // built from the list after sorting.
                    App.Instance.AlarmHistoryDialog = new AlarmHistoryDialogPage();
                    List<AlarmHistoryCellView> alarmHistoryList = new List<AlarmHistoryCellView>();

                    // The newest alarms come first in the history list.
                    DeviceModel.AlarmsHistory = DeviceModel.AlarmsHistory.OrderByDescending(s => s.AlertAlarmDateTime).ToList();
                    foreach (AlarmsHistory history in DeviceModel.AlarmsHistory)
                    {
                        // Each history entry becomes one cell, in the newest-first order set
                        // above.
                        AlarmHistoryCellView alarmView = new AlarmHistoryCellView(history);
                        alarmHistoryList.Add(alarmView);
                    }

                    App.Instance.FirebaseAnalyticsService.SendEvent("cs_alarms_history", new Dictionary<string, string> { { "screen_name", "cs_alarms_history" } });
                    App.Instance.AlarmHistoryDialog.AddAlarmList(alarmHistoryList);
                    await PopupNavigation.Instance.PushAsync(App.Instance.AlarmHistoryDialog);
                }
                else
                {
                    await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
                }
            }
            else
            {
                await NoInternetAvailable();
            }
        }

        /// <summary>
        /// Method to get the password or access code for the selected access type
        /// </summary>
        /// <param name="access">the object parameter to get Access Type, Factory or Service level or Customer Access Code</param>
        private async void SelectedAccessType(object access)
        {
            // The choice popup is closed before the loading popup is pushed, so the two never show
            // together.
            DisplayPopup = false;
            // access must be non-null here, because its text is read at once.
            string selectedAccessType = access.ToString();
            App.Instance.LoadingDialog = new LoadingDialogPage();
            await PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog);
            
            // Any selection without "service" in it is treated as "factory". "AccessCode" in the
            // selection picks the access-code endpoint rather than the password endpoint.
            string accessType = selectedAccessType.Contains("service") ? "service" : "factory";

            // Both checks are case-sensitive. For example, a choice whose text contains "service"
            // and "AccessCode" calls GetAccessCode with "service". A choice containing "Service"
            // with a capital letter is sent as "factory".
            OperationResult result = access.ToString().Contains("AccessCode") ? await App.Instance.RestService.GetAccessCode(DeviceModel.DeviceId, accessType)
                                                                               : await App.Instance.RestService.GetServicePassword(DeviceModel.DeviceId, accessType);

            // PopAsync removes only the top popup, which is the loading dialog pushed above.
            await PopupNavigation.Instance.PopAsync();

            // Only a successful result that carries data opens the password dialog. Anything else
            // shows the try-later alert.
            if (result.Success && result.Data != null)
            {
                // Null JSON fields are skipped, so PasswordModel keeps its default values for
                // them.
                PasswordModelObject = JsonConvert.DeserializeObject<PasswordModel>(result.Data.ToString(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                // The dialog receives this view model, from which the downloaded
                // PasswordModelObject is available.
                App.Instance.PasswordDialog = new PasswordDialogPage(this, "Password");
                await PopupNavigation.Instance.PushAsync(App.Instance.PasswordDialog);
            }
            else
            {
                await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
            }
        }

        /// <summary>
        /// Method to display Access Type Popup
        /// </summary>
        private void ShowAccessTypeOptions()
        {
            // The access-type popup only opens here. The choice arrives later through
            // AccessTypeSelectedCommand.
            DisplayPopup = true;
        }

        public async Task NavigateDashboardDelete()
        {
            // Navigates to the main page with the current device id in the "device" parameter.
            NavigationParameters param = new NavigationParameters();
            param.Add("device", DeviceModel.DeviceId);
            await _navigationService.NavigateAsync(Constants.MainPage, param);
        }

        private void NavigateSettings()
        {
            // The event is logged before the notification-preference popup opens. That popup gets
            // this view model, and its push is not awaited.
            App.Instance.FirebaseAnalyticsService.SendEvent("cs_notification_settings", new Dictionary<string, string> { { "screen_name", "cs_notification_settings" } });
            App.Instance.NotificationPreferenceDialog = new NotificationPreferenceDialogPage(this);
            PopupNavigation.Instance.PushAsync(App.Instance.NotificationPreferenceDialog);
        }

        private void NavigateDashboard()
        {
            // This does not navigate to a dashboard route. Like GoBack, it pops one page, and the
            // task is not awaited.
            _navigationService.GoBackAsync();
        }

        private void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Unsubscribes here to balance the Subscribe calls in OnNavigatedTo, so events are not
            // handled twice after coming back to this page.
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Unsubscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Unsubscribe(ShowDeviceDetails);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The previous view is captured before it is overwritten, so the refresh check below
            // still sees where navigation came from.
            ActiveView currentView = App.Instance.CurrentView;
            // The current view is set before subscribing, so handlers raised from now on pass
            // their Details check.
            App.Instance.CurrentView = ActiveView.Details;
            // Each Subscribe here is balanced by an Unsubscribe in OnNavigatedFrom.
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Subscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Subscribe(ShowDeviceDetails);

            // Coming back from the section or graph pages keeps the data already loaded, without
            // downloading it again.
            if (parameters.GetNavigationMode() == NavigationMode.New || (currentView != ActiveView.Sections && currentView != ActiveView.Graphs))
            {
                // For example, going back from the graphs page leaves currentView as Graphs in
                // Back mode, so there is no refresh. Opening the page new, or coming back from any
                // other view, refreshes.
                await UpdateDeviceDetails();
            }
        }

        private async Task UpdateDeviceDetails()
        {
            // The order is: download and merge, then load the translation table if needed, then
            // copy to the view. The copy also runs when offline.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // An existing LoadingDialog instance on App.Instance is reused. A new one is made
                // only when none exists.
                if (App.Instance.LoadingDialog == null)
                {
                    App.Instance.LoadingDialog = new LoadingDialogPage();
                }

                // The loading popup is pushed on the main thread because this can run from a
                // push-notification event raised off the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog);
                });

                // DeviceModel is read again after the download, because UpdateDeviceData replaces
                // App.Instance.ActiveDevice with a new object.
                DeviceModel = App.Instance.ActiveDevice;
                await UpdateDeviceData();
                DeviceModel = App.Instance.ActiveDevice;
                // PopAllAsync closes every popup, including the loading dialog pushed above.
                await PopupNavigation.Instance.PopAllAsync();
            }
            else
            {
                // Offline, nothing is downloaded, but the view is still synced from the model
                // already held.
                await NoInternetAvailable();
            }

            // The Chinese metric names are loaded before SyncModelToView, because UpdateMetric
            // looks names up in ChineseConvertedMetrics.
            if (App.Instance.CheckForLanguageConversion())
            {
                ChineseConvertedMetrics = await GetChineseMetrics();
            }

            // SyncModelToView posts its work to the main thread, so the bindable properties change
            // after this method returns.
            SyncModelToView();
        }

        /// <summary>
        /// Closes every open popup, including a loading dialog, before showing the no-internet
        /// dialog.
        /// </summary>
        internal async Task NoInternetAvailable()
        {
            // A new dialog instance is stored on App.Instance before the popup stack is cleared.
            App.Instance.NoInternetDialog = new NoInternetDialogPage();
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
            // The no-internet popup is pushed last, so it is the only popup left open.
            await PopupNavigation.Instance.PushAsync(App.Instance.NoInternetDialog);
        }

        /// <summary>
        /// Method to download the device specific detail's data
        /// </summary>
        private async Task UpdateDeviceData()
        {
            // With no model, nothing is downloaded and App.Instance.ActiveDevice is not replaced.
            if (DeviceModel != null)
            {
                // Holds every started download in start order: details, alarms, registration,
                // weather. The merge loop below walks the same order.
                List<Task> downloadTasks = new List<Task>();

                // Task.Run starts each download at once on the thread pool, so details, alarms and
                // registration run in parallel.
                Task<DeviceDetailsModel> deviceDetailsTask = Task.Run(() => App.Instance.GetDeviceDetails(DeviceModel.DeviceId));
                downloadTasks.Add(deviceDetailsTask);

                Task<DeviceDetailsModel> deviceAlarmsTask = Task.Run(() => App.Instance.GetDeviceAlarms(DeviceModel.DeviceId));
                downloadTasks.Add(deviceAlarmsTask);

                Task<DeviceRegistration> deviceRegistrationTask = Task.Run(() => App.Instance.RestService.GetDeviceRegistrationForDevice(DeviceModel.DeviceId));
                downloadTasks.Add(deviceRegistrationTask);

                // With no coordinates yet, the weather request would use 0,0, so the details call
                // is waited on first so that its location is used for weather.
                if (DeviceModel.Latitude.Equals(0) && DeviceModel.Longitude.Equals(0))
                {
                    await deviceDetailsTask;
                    // If the details call returns null, the coordinates stay 0,0 and weather is
                    // requested with them.
                    if (deviceDetailsTask.Result != null)
                    {
                        DeviceModel = deviceDetailsTask.Result;
                    }
                }

                // The weather task starts after the possible wait, so it reads coordinates from
                // the new details model when one was applied.
                Task<DeviceDetailsModel> weatherTask = Task.Run(() => App.Instance.GetCurrentWeather(DeviceModel.DeviceId, new GeoLocation(Convert.ToDecimal(DeviceModel.Latitude), Convert.ToDecimal(DeviceModel.Longitude))));
                downloadTasks.Add(weatherTask);                

                // If any download throws, awaiting WhenAll rethrows and the merge below does not
                // run.
                await Task.WhenAll(downloadTasks);

                // When the details result is null, none of the alarm, registration or weather
                // results are applied, and DeviceModel stays as it was.
                if (deviceDetailsTask.Result != null)
                {
                    foreach (Task item in downloadTasks)
                    {
                        // The details result replaces DeviceModel, and it must be applied before the
                        // other results because they write onto DeviceModel. The loop runs in list
                        // order: details, alarms, registration, weather. On this step alarms are
                        // applied before registration and weather.
                        if (item.Equals(deviceDetailsTask))
                        {
                            DeviceModel = deviceDetailsTask.Result;
                        }
                        else if (item.Equals(deviceRegistrationTask))
                        {
                            if (deviceRegistrationTask.Result != null)
                            {
                                // The gateway type later decides the PIC6 gating of the password
                                // options in SyncModelToView.
                                DeviceModel.GatewayType = deviceRegistrationTask.Result.GatewayType;
                            }
                        }
                        else if (item.Equals(weatherTask))
                        {
                            if (weatherTask.Result != null && weatherTask.Result.CurrentWeather != null)
                            {
                                // Current weather is replaced only when the weather result carries
                                // it. Otherwise the details model keeps whatever it came with.
                                DeviceModel.CurrentWeather = weatherTask.Result.CurrentWeather;
                            }
                        }
                        else if (item.Equals(deviceAlarmsTask))
                        {
                            if (deviceAlarmsTask.Result != null)
                            {
                                if (deviceAlarmsTask.Result.Alarms != null)
                                {
                                    // Alarms are replaced only when the alarm result has a
                                    // non-null list.
                                    DeviceModel.Alarms = deviceAlarmsTask.Result.Alarms;
                                }            
                            }
                        }
                    }
                }

                // A forecast fetched earlier is kept on the new model, because the details
                // download does not bring one.
                if (App.Instance.ActiveDevice.ForecastedWeather != null)
                {
                    // This reads the forecast from the active device as it was before this method
                    // replaces it.
                    DeviceModel.ForecastedWeather = App.Instance.ActiveDevice.ForecastedWeather;
                }

                // Publishes the merged model as the app-wide active device, which other pages
                // read.
                App.Instance.ActiveDevice = DeviceModel;
            }

        }

        /// <summary>
        /// Copies the device model into the page's bindable properties.
        /// </summary>
        private void SyncModelToView()
        {
            // With no model, none of the bindable properties change.
            if (DeviceModel != null)
            {
                // The whole copy runs as one block on the main thread, so bindings see the
                // properties change there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The section-details permission is read again on each sync.
                    HasSubSection = App.Instance.CheckPermission(Constants.SectionDetails);
                    ChillerStatus = AppResource.dashboard_NotRunning;
                    // DeviceModel.MainPageMetrics must be non-null here. Only metrics flagged
                    // DisplayOnSummary can become gauges, in list order.
                    List<Metric> gaugableMetrics = DeviceModel.MainPageMetrics.Where(c => c.DisplayOnSummary).ToList();

                    // Only one of the two load metrics is shown. When the evap transducer is
                    // installed, "Load" is removed and "CalculatedLoad" is kept; otherwise the
                    // reverse. List.Remove with a null Find result does nothing.
                    if (DeviceModel.IsEvapTransInstalled)
                    {
                        // The match ignores case, so a metric named "load" or "LOAD" is removed
                        // too.
                        gaugableMetrics.Remove(gaugableMetrics.Find(p => p.Name.Equals(Constants.LOAD, StringComparison.OrdinalIgnoreCase)));
                    }
                    else
                    {
                        gaugableMetrics.Remove(gaugableMetrics.Find(p => p.Name.Equals("CalculatedLoad", StringComparison.OrdinalIgnoreCase)));
                    }

                    // All three gauges are hidden first, and the loop below shows only as many as
                    // there are metrics, up to three. Any metric past the third is ignored.
                    FirstGauge = false;
                    // Hiding all three first stops a gauge from a previous device staying visible
                    // when the new one has fewer metrics.
                    SecondGauge = false;
                    ThirdGauge = false;

                    // Each index fills one fixed gauge. Indexes 3 and above match no case and are
                    // skipped.
                    for (int i = 0; i < gaugableMetrics.Count; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                {
                                    // The clone is converted and shown, and the model's metric is
                                    // left as it is.
                                    Metric metric = gaugableMetrics[i].Clone();
                                    FirstGauge = true;
                                    // UpdateMetric returns the translated name, the converted unit
                                    // and the rounded value, or "-" for an empty reading.
                                    UnitObj unit = UpdateMetric(metric.Name, metric.Units, metric.Val);
                                    metric.Name = unit.Name;
                                    metric.Units = unit.Unit;
                                    metric.Val = unit.Value;

                                    // An empty reading has no scale, so the maximum is set to "1"
                                    // so the gauge has a non-zero range.
                                    if (metric.Val.Equals("-"))
                                    {
                                        metric.MaxValLimit = "1";
                                    }
                                    else
                                    {
                                        // The limit is converted from the original unit in
                                        // gaugableMetrics[i].Units, because metric.Units already
                                        // holds the converted unit. The name passed is the already
                                        // translated one.
                                        UnitObj converted = UpdateMetric(metric.Name, gaugableMetrics[i].Units, metric.MaxValLimit);
                                        // The gauge maximum is the larger of the value and its
                                        // converted limit, so the needle never goes past the end.
                                        // A limit of zero or less falls back to "1". Example:
                                        // value 120 with limit 100 gives a maximum of 120, and
                                        // value 50 with limit 0 gives a maximum of "1".
                                        metric.MaxValLimit = Convert.ToDouble(metric.Val) > Convert.ToDouble(converted.Value) ? metric.Val : Convert.ToDouble(converted.Value) > 0 ? converted.Value : "1";
                                    }

                                    FirstMetric = metric;
                                }
                                break;

                            case 1:
                                {
                                    // The same steps as the first gauge, using the second summary
                                    // metric.
                                    SecondGauge = true;

                                    Metric metric = gaugableMetrics[i].Clone();
                                    UnitObj unit = UpdateMetric(metric.Name, metric.Units, metric.Val);
                                    metric.Name = unit.Name;
                                    metric.Units = unit.Unit;
                                    metric.Val = unit.Value;

                                    if (metric.Val.Equals("-"))
                                    {
                                        metric.MaxValLimit = "1";
                                    }
                                    else
                                    {
                                        UnitObj converted = UpdateMetric(metric.Name, gaugableMetrics[i].Units, metric.MaxValLimit);
                                        metric.MaxValLimit = Convert.ToDouble(metric.Val) > Convert.ToDouble(converted.Value) ? metric.Val : Convert.ToDouble(converted.Value) > 0 ? converted.Value : "1";
                                    }

                                    SecondMetric = metric;
                                }
                                break;

                            case 2:
                                {
                                    ThirdGauge = true;

                                    // The same steps as the first gauge, using the third summary
                                    // metric.
                                    Metric metric = gaugableMetrics[i].Clone();
                                    UnitObj unit = UpdateMetric(metric.Name, metric.Units, metric.Val);
                                    metric.Name = unit.Name;
                                    metric.Units = unit.Unit;
                                    metric.Val = unit.Value;

                                    if (metric.Val.Equals("-"))
                                    {
                                        metric.MaxValLimit = "1";
                                    }
                                    else
                                    {
                                        UnitObj converted = UpdateMetric(metric.Name, gaugableMetrics[i].Units, metric.MaxValLimit);
                                        metric.MaxValLimit = Convert.ToDouble(metric.Val) > Convert.ToDouble(converted.Value) ? metric.Val : Convert.ToDouble(converted.Value) > 0 ? converted.Value : "1";
                                    }

                                    ThirdMetric = metric;
                                }
                                break;
                        }
                    }

                    // Uses the count after the load filtering. For example, a device whose only
                    // summary metric is the removed load metric shows no gauge.
                    NoGauge = gaugableMetrics.Count == 0;

                    // A null or empty KPI list leaves KpiMetrics unchanged and only sets the
                    // no-KPI flag.
                    if (DeviceModel.DeviceKpiMetrics != null && DeviceModel.DeviceKpiMetrics.Count > 0)
                    {
                        List<Metric> kpis = new List<Metric>();
                        for (int i = 0; i < DeviceModel.DeviceKpiMetrics.Count; i++)
                        {
                            Metric metric = DeviceModel.DeviceKpiMetrics[i].Clone();
                            // Passing true lets text values through, translated when possible.
                            // Otherwise a non-number would be shown as "0".
                            UnitObj unit = UpdateMetric(metric.Name, metric.Units, metric.Val, true);
                            metric.Name = unit.Name;
                            metric.Units = unit.Unit;
                            metric.Val = unit.Value;
                            kpis.Add(metric);
                        }

                        KpiMetrics = kpis;
                        NoDeviceKpiAvailable = false;
                    }
                    else
                    {
                        NoDeviceKpiAvailable = true;
                    }

                    // Without current weather, the temperature, ZIP and city keep their previous
                    // values.
                    if (DeviceModel.CurrentWeather != null)
                    {
                        // The value starts as the raw Fahrenheit text from the weather data.
                        CurrentTemp = DeviceModel.CurrentWeather.temp_f;

                        if (App.Instance.CheckForConversion())
                        {
                            if (!string.IsNullOrWhiteSpace(DeviceModel.CurrentWeather.temp_f))
                            {
                                // The Fahrenheit text is converted to metric, and the result's
                                // value and unit are joined for display.
                                UnitsConversion.UnitObject unitConversion = UnitsConversion.convertValue("°f", CurrentTemp, "Metric");
                                CurrentTemp = unitConversion.Value + unitConversion.Unit;
                            }
                            else
                            {
                                CurrentTemp = "";
                            }
                        }
                        else
                        {
                            // For example, "72" becomes "72°F".
                            CurrentTemp += "°F";
                        }

                        // ZIP and CityState are reset before recomputing, so values from a
                        // previous device do not remain.
                        ZIP = string.Empty;
                        CityState = "-";

                        if (DeviceModel.ZIPCode().Length > 0)
                        {
                            // Only digits are kept. For example, "12345-6789" becomes "123456789",
                            // and "A1" becomes "1", which the length check below then clears.
                            ZIP = string.Join("", DeviceModel.ZIPCode().ToCharArray().Where(Char.IsDigit));
                        }

                        // Only ZIP values with more than two digits are kept; shorter ones are
                        // cleared so no partial code is shown.
                        ZIP = ZIP.Length > 2 ? ZIP : string.Empty;

                        // DeviceLocationName must be non-null here. An empty name leaves CityState
                        // as "-".
                        if (DeviceModel.DeviceLocationName.Length > 0)
                        {
                            // Runs of six spaces in the location name are removed, for names that
                            // have padding in them.
                            CityState = DeviceModel.DeviceLocationName.Contains("      ") ? DeviceModel.DeviceLocationName.Replace("      ", "") : DeviceModel.DeviceLocationName;
                        }
                    }
                    
                    // The forecast slots are synced even when there is no current weather.
                    // SyncWeatherForecast posts its own main-thread block.
                    SyncWeatherForecast(DeviceModel);
                    // The customer name and the device labels are refreshed from the merged model.
                    CustomerName = DeviceModel.CustomerName;

                    SerialNumber = DeviceModel.SerialNumber;
                    ModelNumber = DeviceModel.Model;
                    StatusIconColor = DeviceModel.StatusIconColor;

                    // A "PIC6" gateway gates every password and access-code option below.
                    bool isPIC6 = DeviceModel.GatewayType.ToUpper() == "PIC6";

                    // isPIC6 compares the upper-cased gateway type, so "pic6" also counts.
                    // GatewayType must be non-null.
                    IsCustomerServiceAccessCodeEnabled = DeviceModel.IsSpecialPasswordEnabled && isPIC6 && App.Instance.CheckPermission(Constants.SpecialCustomerServicePassword);
                    // The factory code adds the special-customer check to the conditions of the
                    // service code.
                    IsCustomerFactoryAccessCodeEnabled = DeviceModel.IsSpecialPasswordEnabled && DeviceModel.IsSpecialCustomer && isPIC6 && App.Instance.CheckPermission(Constants.SpecialCustomerFactoryPassword);
                    // The permission is read again on each refresh, so a later device can turn
                    // these flags back on.
                    IsFactoryPasswordEnabled = App.Instance.CheckPermission(Constants.FactoryPasswordMgt) && isPIC6;
                    // On a non-PIC6 gateway, this overrides the permission-only value set at
                    // construction.
                    IsServicePasswordEnabled = App.Instance.CheckPermission(Constants.ServicePasswordMgt) && isPIC6;

                    // The combined flag is computed after all four flags are set, so it reflects
                    // this sync.
                    IsAccessOrPasswordEnabled = IsCustomerServiceAccessCodeEnabled || IsCustomerFactoryAccessCodeEnabled || IsFactoryPasswordEnabled || IsServicePasswordEnabled;

                    // Present count of alarms on Alarm box
                    AlarmCount = DeviceModel.Alarms.Count.ToString();
                });
            }
        }

        private void SyncWeatherForecast(DeviceDetailsModel deviceModelObj)
        {
            // Called from SyncModelToView and from ShowWeatherForecast. Each call posts its own
            // block to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The five day slots are filled only when exactly five forecast entries exist. Any
                // other count resets every slot to the empty placeholder.
                if (deviceModelObj.ForecastedWeather != null && deviceModelObj.ForecastedWeather.Count == 5)
                {
                    // The loop index picks the slot, so entry 0 fills Day1 and entry 4 fills Day5.
                    for (int i = 0; i < deviceModelObj.ForecastedWeather.Count; i++)
                    {
                        // The temperatures are read as text so that the unit conversion can take
                        // them.
                        string lowTemp = deviceModelObj.ForecastedWeather[i].LowTemp.ToString();
                        string highTemp = deviceModelObj.ForecastedWeather[i].HighTemp.ToString();
                        // Takes the first three letters of the day name, for example "Monday"
                        // becomes "Mon". A day name shorter than three characters would throw
                        // here.
                        string dayName = deviceModelObj.ForecastedWeather[i].DayName.Substring(0, 3);
                        // The icon is stored unchanged and bound as the slot image.
                        string icon = deviceModelObj.ForecastedWeather[i].Icon;
                        string tempUnit = "°F";

                        // The converted values are parsed with double.Parse, so a conversion
                        // result that is not numeric would throw here.
                        if (App.Instance.CheckForConversion())
                        {
                            // Converted temperatures are rounded to whole degrees for the compact
                            // forecast labels.
                            lowTemp = ((int)Math.Round(double.Parse(UnitsConversion.convertValue("°f", lowTemp, "Metric").Value))).ToString();
                            highTemp = ((int)Math.Round(double.Parse(UnitsConversion.convertValue("°f", highTemp, "Metric").Value))).ToString();
                            tempUnit = "°C";
                        }

                        // For example, "Monday" with a high of 80 and a low of 60 and no
                        // conversion gives "Mon\n80°/60°F". With conversion, the unit becomes "°C"
                        // and the values are whole numbers.
                        switch (i)
                        {
                            case 0:
                                {
                                    Day1 = dayName + "\n" + highTemp + "°/" + lowTemp + tempUnit;
                                    Day1_Image = icon;
                                }
                                break;

                            case 1:
                                {
                                    Day2 = dayName + "\n" + highTemp + "°/" + lowTemp + tempUnit;
                                    Day2_Image = icon;
                                }
                                break;

                            case 2:
                                {
                                    Day3 = dayName + "\n" + highTemp + "°/" + lowTemp + tempUnit;
                                    Day3_Image = icon;
                                }
                                break;

                            case 3:
                                {
                                    Day4 = dayName + "\n" + highTemp + "°/" + lowTemp + tempUnit;
                                    Day4_Image = icon;
                                }
                                break;

                            case 4:
                                {
                                    Day5 = dayName + "\n" + highTemp + "°/" + lowTemp + tempUnit;
                                    Day5_Image = icon;
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // Every slot gets the same literal placeholder and no icon.
                    Day1 = "° / °";                    
                    Day1_Image = string.Empty;

                    Day2 = "° / °";
                    Day2_Image = string.Empty;

                    Day3 = "° / °";
                    Day3_Image = string.Empty;

                    Day4 = "° / °";
                    Day4_Image = string.Empty;

                    Day5 = "° / °";
                    Day5_Image = string.Empty;
                }
            });
        }

        /// <summary>
        /// Converts one metric's name, unit and value for display. A name with an entry in the
        /// loaded Chinese table is replaced, and a metric that is not a number is shown as "0", or
        /// as text only when kpiTextRequired is true.
        /// </summary>
        private UnitObj UpdateMetric(string Name, string Unit, string Val, bool kpiTextRequired = false)
        {
            // Both flags are read from App.Instance on every call, not cached.
            bool kpiUnitConvert = App.Instance.CheckForConversion();
            bool langconversionRequired = App.Instance.CheckForLanguageConversion();

            // The name lookup runs before any value handling, so even an empty reading carries the
            // translated name.
            if (langconversionRequired && ChineseConvertedMetrics.Metrics.TryGetValue(Name, out string val))
            {
                Name = val;
            }

            // The name is set once here. The unit and value are filled by the branch below that
            // applies.
            UnitObj display = new UnitObj();
            display.Name = Name;

            // A null or empty value is shown as "-", never as "0", so a missing reading looks
            // different from a zero reading. The unit is still converted by passing "0" through
            // the metric conversion.
            if (string.IsNullOrEmpty(Val))
            {
                // Unit must be non-null here whenever unit conversion is on, because ToLower is
                // called on it.
                display.Unit = string.Empty;
                display.Value = "-";

                if (kpiUnitConvert)
                {
                    UnitsConversion.UnitObject emptyConversion = UnitsConversion.convertValue(Unit.ToLower(), "0", "Metric");
                    display.Unit = emptyConversion.Unit;
                }

                return display;
            }

            if (kpiUnitConvert)
            {
                // The conversion runs before the number check, so even text values pass through
                // it. Only the later branches decide what is shown.
                UnitsConversion.UnitObject unitConversion = UnitsConversion.convertValue(Unit.ToLower(), Val, "Metric");

                // Numbers are rounded to two decimals when they parse as decimal. Example:
                // "12.3456" becomes "12.35". Double parsing is the fallback for values decimal
                // cannot hold, and NaN is shown as "0".
                if (StringHelpers.IsNumber(Val))
                {
                    if (decimal.TryParse(unitConversion.Value, out decimal decimalResult))
                    {
                        // Math.Round on a decimal rounds halves to even, so "2.345" becomes "2.34"
                        // and "2.355" becomes "2.36".
                        unitConversion.Value = Convert.ToString(Math.Round(decimalResult, 2));
                    }
                    else if (double.TryParse(unitConversion.Value, out double doubleResult))
                    {
                        // For example, a converted value such as "1E-05" fails decimal parsing
                        // because of the exponent, but parses as a double and is shown as "1E-05",
                        // unrounded.
                        unitConversion.Value = double.IsNaN(doubleResult) ? "0" : doubleResult.ToString();
                    }
                    else if (int.TryParse(unitConversion.Value, out int intResult))
                    {
                        unitConversion.Value = intResult.ToString();
                    }
                }
                else if (kpiTextRequired)
                {
                    // KPI text values go through the Chinese table too. Infinity markers and empty
                    // results are shown as "-" with no unit.
                    if (langconversionRequired && ChineseConvertedMetrics.Metrics.TryGetValue(unitConversion.Value, out string message))
                    {
                        unitConversion.Value = message;
                    }

                    // The infinity check runs after the translation, so a translated text is also
                    // tested.
                    if (string.IsNullOrEmpty(unitConversion.Value) || unitConversion.Value == "∞" || unitConversion.Value == "-∞" || unitConversion.Value == "+∞")
                    {
                        unitConversion.Value = "-";
                        unitConversion.Unit = "";
                    }
                }
                else
                {
                    // On gauges, any non-number is shown as "0". For example, "Running" displays
                    // as "0" with the converted unit.
                    unitConversion.Value = "0";
                }

                display.Unit = unitConversion.Unit;
                display.Value = unitConversion.Value;
            }
            else
            {
                // Without conversion, the same rounding and text rules apply to the raw value, and
                // the unit is passed through unchanged unless the value becomes "-".
                if (StringHelpers.IsNumber(Val))
                {
                    if (decimal.TryParse(Val, out decimal decimalResult))
                    {
                        Val = Convert.ToString(Math.Round(decimalResult, 2));
                    }
                    else if (double.TryParse(Val, out double doubleResult))
                    {
                        // NaN is shown as "0", the same as on the conversion branch.
                        Val = double.IsNaN(doubleResult) ? "0" : doubleResult.ToString();
                    }
                    else if (int.TryParse(Val, out int intResult))
                    {
                        Val = intResult.ToString();
                    }
                }
                else if (kpiTextRequired)
                {
                    // KPI text is translated through the same table that is used for names.
                    if (langconversionRequired && ChineseConvertedMetrics.Metrics.TryGetValue(Val, out string message))
                    {
                        Val = message;
                    }

                    if (string.IsNullOrEmpty(Val) || Val == "∞" || Val == "-∞" || Val == "+∞")
                    {
                        Val = "-";
                        Unit = "";
                    }
                }
                else
                {
                    // On this branch too, non-numeric gauge values are shown as "0".
                    Val = "0";
                }

                // The unit here is the caller's original unit, or empty when the KPI text became
                // "-".
                display.Unit = Unit;
                display.Value = Val;
            }

            return display;
        }

        private async Task<MetricsModel> GetChineseMetrics()
        {
            // The table is read again from the "MetricNames_zh" JSON on every call. Nothing is
            // cached in this method.
            string json = await StringHelpers.GetModelFromJson("MetricNames_zh");
            // The JSON text is deserialized into a MetricsModel, whose Metrics dictionary maps
            // names to their translations.
            return json.ConvertJsonStringToModel<MetricsModel>();
        }

        /// <summary>
        /// Clears the password dialogs and the fetched password when the password dialog is closed.
        /// </summary>
        public void NavigatBack()
        {
            // Both password dialogs on App.Instance are released. The password data goes with
            // them, so a later selection has to download it again.
            App.Instance.GeneratePasswordDialog = null;
            App.Instance.PasswordDialog = null;
            PasswordModelObject = null;
        }

        /// <summary>
        /// The result of UpdateMetric: the display name, unit and value, kept together for the
        /// gauge and KPI code.
        /// </summary>
        class UnitObj
        {
            public string Unit { get; set; }
            public string Value { get; set; }
            public string Name { get; set; }
        }
    }
}
