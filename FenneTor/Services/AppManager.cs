using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FenneTor.Events;
using FenneTor.Model;
using FenneTor.Resx;
using FenneTor.Views;
using Plugin.PushNotification;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenneTor
{
    /// <summary>
    /// App-wide state and services, reached as App.Instance: the platform services, the shared
    /// popups, the signed-in user's preferences and the device being looked at.
    /// </summary>
    public class AppManager
    {
        private const string DeviceIdKey = "UniqueDeviceID";

        private string language;
        private string units;

        public WebService RestService { get; private set; }
        public ILocalStorage StorageService { get; private set; }
        public ILocalization LocalizationService { get; private set; }
        public IEmailService MailService { get; private set; }
        public IPlatformHelpers PlatformHelpers { get; private set; }
        public IFirebaseAnalyticsService FirebaseAnalyticsService { get; private set; }
        public IEventAggregator EventAggregator { get; private set; }

        public LoadingDialogPage LoadingDialog { get; set; }
        public NoInternetDialogPage NoInternetDialog { get; set; }
        public FilterDevicesDialogPage FilterDevicesDialog { get; set; }
        public TenantsDialogPage TenantsDialog { get; set; }
        public AlarmDetailsDialogPage AlarmDetailsDialog { get; set; }
        public AlarmHistoryDialogPage AlarmHistoryDialog { get; set; }
        public PasswordDialogPage PasswordDialog { get; set; }
        public GeneratePasswordDialogPage GeneratePasswordDialog { get; set; }
        public NotificationPreferenceDialogPage NotificationPreferenceDialog { get; set; }
        public UpdateDialogPage UpdateDialog { get; set; }
        public ImageDialogPage ImageDialog { get; set; }
        public ErrorDialogPage ErrorDialog { get; set; }

        public UserDevice UserDevice { get; set; }
        /// <summary>
        /// Tenant id to display name, with Constants.ShowAll first.
        /// </summary>
        public Dictionary<string, string> TenantsList { get; set; }
        public List<string> Permissions { get; set; }
        public string SelectedTenant { get; set; }
        public string SelectedFilter { get; set; }
        /// <summary>
        /// Null means the dashboard reloads its devices when it next appears.
        /// </summary>
        public SearchResults SearchResults { get; set; }
        public List<GroupedDevice> GroupedDevices { get; set; }
        public DateTime TimeStamp { get; set; }
        public DeviceDetailsModel ActiveDevice { get; set; }
        public ActiveView CurrentView { get; set; }

        public AppManager()
        {
            RestService = new WebService();
            StorageService = DependencyService.Get<ILocalStorage>();
            LocalizationService = DependencyService.Get<ILocalization>();
            MailService = DependencyService.Get<IEmailService>();
            PlatformHelpers = DependencyService.Get<IPlatformHelpers>();
            FirebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticsService>();
            EventAggregator = PrismApplicationBase.Current.Container.Resolve<IEventAggregator>();
            UserDevice = new UserDevice();
            GroupedDevices = new List<GroupedDevice>();
        }

        #region Preferences

        public void SetUpUserPreferences(string language, string units)
        {
            UpdateUserPreferences(language, units);
        }

        /// <summary>
        /// language is Constants.Language_en or Constants.Language_zh; units is "Imperial" or "Metric".
        /// </summary>
        public void UpdateUserPreferences(string language, string units)
        {
            this.language = language;
            this.units = units;
        }

        public string GetAppLanguage()
        {
            return language;
        }

        public string GetAppUnit()
        {
            return units;
        }

        /// <summary>
        /// Resources and the thread cultures follow the language preference: zh-Hans for Chinese,
        /// otherwise en.
        /// </summary>
        public void SetAppCulture()
        {
            var culture = new CultureInfo(CheckForLanguageConversion() ? "zh-Hans" : "en");
            AppResource.Culture = culture;
            LocalizationService.SetLocale(culture);
        }

        /// <summary>
        /// Server values are imperial, so they are converted when the user prefers metric.
        /// </summary>
        public bool CheckForConversion()
        {
            return "Metric".Equals(units, StringComparison.OrdinalIgnoreCase);
        }

        public bool CheckForLanguageConversion()
        {
            return Constants.Language_zh.Equals(language, StringComparison.OrdinalIgnoreCase);
        }

        public bool CheckPermission(string permission)
        {
            return Permissions != null && Permissions.Contains(permission);
        }

        /// <summary>
        /// Runs on first launch only; RegisterDevice sends this id.
        /// </summary>
        public void CreateUniqueDeviceID()
        {
            Application.Current.Properties[DeviceIdKey] = Guid.NewGuid().ToString();
        }

        #endregion

        #region Network

        /// <summary>
        /// Registers this phone and its current push token for the signed-in user; returns the
        /// server's user id, 0 on failure.
        /// </summary>
        public async Task<int> RegisterDevice()
        {
            object deviceId;
            Application.Current.Properties.TryGetValue(DeviceIdKey, out deviceId);
            string deviceType = DeviceInfo.Platform == DevicePlatform.Android ? "android" : "ios";
            return await RestService.RegisterDevice(App.AuthenticationProvider.Email, deviceId?.ToString(), CrossPushNotification.Current.Token,
                                                    deviceType, DeviceInfo.VersionString);
        }

        public async Task<AuthUser> GetUserInfo(string email, string osType)
        {
            return await RestService.GetUserInfo(email, osType);
        }

        public async Task<DeviceDetailsModel> GetDeviceDetails(int deviceId)
        {
            return await RestService.GetDeviceDetails(deviceId);
        }

        public async Task<DeviceDetailsModel> GetDeviceAlarms(int deviceId)
        {
            var alarms = await RestService.GetDeviceAlarms(deviceId);
            return alarms == null ? null : new DeviceDetailsModel { DeviceId = deviceId, Alarms = alarms };
        }

        /// <summary>
        /// Always returns a model; CurrentWeather is null when no weather is available.
        /// </summary>
        public async Task<DeviceDetailsModel> GetCurrentWeather(int deviceId, GeoLocation location)
        {
            return new DeviceDetailsModel { DeviceId = deviceId, CurrentWeather = await RestService.GetCurrentWeather(location) };
        }

        /// <summary>
        /// Stores the next five days in ActiveDevice.ForecastedWeather, or null on failure.
        /// </summary>
        public async Task GetWeatherForecast(int deviceId, GeoLocation location)
        {
            var forecast = await RestService.GetWeatherForecast(location);
            ActiveDevice.ForecastedWeather = forecast?.Take(5).ToList();
        }

        /// <summary>
        /// Stores the last 7 days of alarms in ActiveDevice.AlarmsHistory, or null on failure.
        /// </summary>
        public async Task GetAlarmsHistory(string serialNumber)
        {
            ActiveDevice.AlarmsHistory = await RestService.GetAlarmsHistory(serialNumber, CheckForLanguageConversion() ? "zh" : "en");
        }

        /// <summary>
        /// Daily history of the given metrics, in AllKPIsHistoricalDetailsList.
        /// </summary>
        public async Task<DeviceDetailsModel> GetDeviceHistory(int deviceId, string[] metricShortNames)
        {
            var history = await RestService.GetPerformanceHistoryByType(deviceId, metricShortNames, Constants.DAILY);
            return history == null ? null : new DeviceDetailsModel { DeviceId = deviceId, AllKPIsHistoricalDetailsList = history };
        }

        #endregion

        /// <summary>
        /// The page on screen shows the notification (each page model subscribes to this event).
        /// </summary>
        public void ShowPushNotificationDialog(PushNotificationModel notification)
        {
            EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Publish(notification);
        }
    }
}
