/*
 * Holds the app's shared settings as public static fields: sign-in authority and scope values,
 * service URL templates built from one base address, status colors, page names, message texts and
 * validation patterns. Each field is mutable and is computed once, when the class is first
 * touched. A later change to a base value such as BASE_URL or Tenant therefore does not reach the
 * strings already built from it.
 */
namespace FenneTor
{
	public static class Constants
	{
		public static string ClientId = "<client-id>";
        public static string Tenant = "tenant.vendor.example";
        public static string SignUpSignInPolicy = "B2C_1_fennetorsignupin";
        public static string ResetPasswordPolicy = "B2C_1_FenneTor_forgotPassword";
        public static string ApiAppId = "https://tenant.vendor.example/smartserviceapi/user_impersonation";
        /// <summary>
        /// Scopes captures ApiAppId at initialization, so reassigning ApiAppId later leaves Scopes
        /// unchanged.
        /// </summary>
        public static string[] Scopes = { ApiAppId };
        public static string AuthorityBase = "https://login.vendor.example/tfp/" + Tenant + "/";
        public static string Authority = AuthorityBase + SignUpSignInPolicy;
        public static string AuthorityPasswordReset = AuthorityBase + ResetPasswordPolicy;

        public static string ApiKey_SMARTMOBILE = "<api-key>";
        /// <summary>
        /// The FENNETOR_API_URL environment variable, read once at type initialization, overrides
        /// the default host. The paths appended below all start with a slash, so the value should
        /// carry no trailing slash. BASE_URL must stay declared above every field built from it.
        /// </summary>
        private static string BASE_URL = System.Environment.GetEnvironmentVariable("FENNETOR_API_URL") ?? "https://api.vendor.example";
        private static string AUTH_API_URL = BASE_URL + "/auth";
        private static string SEARCH_API_URL = BASE_URL + "/search";

        //SmartService
        private static string PERFORMANCE_API_URL = BASE_URL + "/device";
        private static string NOTIFICATION_API_URL = BASE_URL + "/b2bsmartmobile";
        private static string PASSWORD_API_URL = BASE_URL + "/pwdservice/api/PasswordMgmt";

        private static string ROLLING_PASSWORD_API_URL = BASE_URL + "/passwordmanagement";
        private static string WEATHER_API_URL = BASE_URL + "/weather";
        private static string Image_API_URL = BASE_URL + "/image";
        private static string IDENTITY_API_URL = BASE_URL + "/identity";

        public static string LogTag = "SMARTService App";

        public static string uwpKey = "<uwp-app-key>";
        public static string androidKey = "<android-app-key>";
        public static string iosKey = "<ios-app-key>";
        public static string SyncFusionKey = "<syncfusion-license-key>";
        public static string EMPTY_WEATHER = "--- \n -° / -°";

        public static string GET_USER_INFO = AUTH_API_URL + "/user/GetUserV1?user={0}&isAllTenants=true";
        public static string GET_DEVICES = SEARCH_API_URL + "/search/devicev1?query={0}&filter={1}&tenant={2}&ne=&sw=";
        public static string REST_URL_NOTIFICATION_UPDATE_USER_PREFERENCE = AUTH_API_URL + "/user/updateV1?login={0}&name={1}&email={2}&language={3}&units={4}&mobile={5}";

        public static string REST_URL_DEVICE_LOCATION = PERFORMANCE_API_URL + "/deviceCoordinates?id={0}";
        /// <summary>
        /// The three alarm paths differ only in the segment after alarms (d, t or a). Each takes
        /// the device in {0} and a second value in {1}, filled by string.Format.
        /// </summary>
        public static string REST_URL_DEVICE_ALARMS = PERFORMANCE_API_URL + "/{0}/alarms/d/{1}";
        public static string REST_URL_THRESHOLD_ALARMS = PERFORMANCE_API_URL + "/{0}/alarms/t/{1}";
        public static string REST_URL_ALL_ALARMS = PERFORMANCE_API_URL + "/{0}/alarms/a/{1}";
        /// <summary>
        /// The history window is fixed at seven days; only the device in {0} and the language in
        /// {1} vary.
        /// </summary>
        public static string REST_URL_ALARM_HISTORY = PERFORMANCE_API_URL + "/deviceAlarmHistory/{0}?days=7&lang={1}";

        public static string REST_URL_DEVICE_DETAILS = PERFORMANCE_API_URL + "/{0}/detail?mainPageMetric=true&metricToUiPageMap=true";
        public static string REST_URL_SUBSYSTEM_STATUS_METRICS = PERFORMANCE_API_URL + "/{0}/subsystem";

        /// <summary>
        /// {2} receives a whole query string placed after the literal question mark, so it must not
        /// begin with one.
        /// </summary>
        public static string REST_URL_PERFORMANCE_HISTORY_BY_DEVICE = PERFORMANCE_API_URL + "/{0}/series/{1}?{2}";
        public static string REST_URL_DEVICE_REGISTRATION = PERFORMANCE_API_URL + "/registration/device/existing/{0}";

        public static string REST_URL_PASSWORD_GENERATE = ROLLING_PASSWORD_API_URL + "/generatedevicePassword?code={0}";

        public static string REST_URL_CURRENT_WEATHER = WEATHER_API_URL + "/conditions/q?p1={0}";
        public static string REST_URL_FORECAST_WEATHER = WEATHER_API_URL + "/hourly10day/q?p1={0}";
        /// <summary>
        /// The subscription key is joined in at type initialization, so only {0}, the image
        /// identifier, is left to fill.
        /// </summary>
        public static string REST_URL_IMAGE = Image_API_URL + "/{0}?subscription-key=" + ApiKey_SMARTMOBILE;

        public static string REST_URL_NOTIFICATION_REGISTRATION = NOTIFICATION_API_URL + "/registration?UserName={0}&DeviceId={1}&DeviceToken={2}&DeviceType={3}&OSVersion={4}";

        public static string REST_URL_GET_NOTIFICATION_SUBSCRIPTION = AUTH_API_URL + "/userprefs/getNotificationPref?login={0}&securable={1}";
        public static string REST_URL_SAVE_NOTIFICATION_SUBSCRIPTION = AUTH_API_URL + "/userprefs/addNotificationPref";
        public static string REST_URL_USER_REGISTRATION = IDENTITY_API_URL + "/userrequest/registerV1";
        public static string REST_URL_USER_CHECK = IDENTITY_API_URL + "/userrequest/usercheck/{0}/{1}";
        public static string REST_URL_GET_ENTITIES = IDENTITY_API_URL + "/userrequest/entity";
        public static string REST_URL_USER_ACCESS_CODE = PASSWORD_API_URL + "/getaccesscode/{0}/{1}";
        public static string REST_URL_USER_SERVICE_PASSWORD = PASSWORD_API_URL + "/getservicepassword/{0}/{1}";

        public static string AppName = "SMART Service";

        public static string FenneTorWebsite = "http://vendor.example/smartservice";

        public static string Language_en = "English";
        public static string Language_zh = "Chinese";

        public static string ShowAll = "Show All";

        /// <summary>
        /// Paging values are mutable statics shared by every user of the class; PageIndex starts at
        /// zero.
        /// </summary>
        public static int PageSize = 100;
        public static int PageIndex = 0;


        public static string HISTORY_POWER_CONSUPTION = "percentLineVoltage";
        public static string CHILLED_WATER_FLOW = "Design Cooler Flow (gpm)";
        public static string CHILLER_CAPACITY = "Chiller Capacity";
        public static string LOAD = "Load";
        public static string DAILY = "daily";
        public static string REALTIME = "15min";

        public static string COMFORT_INDEX = "comfortIndex";
        public static string PERFORMANCE_INDEX = "kwTon";
        public static string CONTROL_POINT = "controlPoint";
        
        /// <summary>
        /// Status colors are #RRGGBB hex strings, the form StringToColorConverter passes to
        /// Color.FromHex.
        /// </summary>
        public static string AlarmColor = "#DF5031";
        public static string NonCriticalAlarmColor = "#FFAB00";
        public static string RunningColor = "#00AF41";
        public static string NotRunningColor = "#0093E5";
        public static string OfflineColor = "#FDDBD4";
        public static string InCommissionColor = "#999999";
        public static string RegularColor = "#5A5F6E";
        public static string BlueColor = "#5571C7";

        public static string SectionDetails = "subsectionr";
        public static string FactoryPasswordMgt = "factorypasswordmanagement";
        public static string ServicePasswordMgt = "servicepasswordmanagement";
        public static string SpecialCustomerFactoryPassword = "specialcustomerfactorypassword";
        public static string SpecialCustomerServicePassword = "specialcustomerservicepassword";

        public static string LoginPage = "LoginPage";
        public static string MainPage = "MainPage";
        public static string DetailsPage = "DeviceDetailsPage";
        public static string ScanPage = "ScanPage";
        public static string SectionPage = "SectionsPage";
        public static string SettingsPage = "SettingsPage";
        public static string GraphsPage = "GraphsPage";
        public static string RegisterPage = "RegisterPage";

        public static string CarrierSupportNumber = "18005550100";
        public static string CarrierSupportNumberText = "Select Call to contact Northwind Support.";
        public static string CarrierSupportEmail = "support@vendor.example";

        public static string DeviceNotFoundSubject = "Chiller Not Found Northwind SMART Mobile App";
        /// <summary>
        /// {1} takes the unrecognized serial number. The body is built from constant literals, so
        /// the concatenation is done at compile time.
        /// </summary>
        public static string DeviceNotFoundBody = "Northwind SMART Service Mobile App Team,\n\n\n\nI'm using the Northwind SMART Service mobile app and tried to register my chiller on {0}. The following " +
            "chiller serial number was not recognized: {1} \n\n\n\nPlease look into the reason for this error and contact me for additional registration support. My contact information is as follows:\n\n\n\nName:\n\nCompany:\n\nPhone:\n\nE-mail:\n\n" +
            " \n\nThank you,\n\nAutomated SMART Service Messenger";
        public static string SerialNotRecognized = "Northwind equipment number is not recognized.  If this is your Northwind chiller, please email us.  Otherwise, please reenter:";
        /// <summary>
        /// {0} takes the serial number and {1} the location, in that order.
        /// </summary>
        public static string DeviceLocationDialog = "Located Northwind device serial number {0} which is located at {1}.  Is this the Northwind chiller you want to add?";
        public static string DeviceAlreadyExistsText = "The Northwind device you are trying to add is already in your dashboard.";
        public static string DeleteAccountEmailSubject = "Delete Northwind SMART Service Account";
        public static string DeleteAccountEmailBody = "Please delete my Northwind SMART Service account. \n\n{0}";
        /// <summary>
        /// Requires a plus sign, a first digit from 1 to 9, then 1 to 14 more digits, for 2 to 15
        /// digits in all. "+15551234567" matches; the same number without the plus, or with spaces,
        /// fails.
        /// </summary>
        public static string PhoneFormatRegex = @"^\+[1-9]\d{1,14}$";
        public static string CarrierEmailFormatRegex = @"^[a-zA-Z0-9_.+-]+@(?:(?:[a-zA-Z0-9-]+\.)?[a-zA-Z]+\.)?vendor\.example$";
        public static string PrivacyPolicy = "https://vendor.example/legal/privacy-notice/";

        /// <summary>
        /// Values are pinned explicitly, so reordering members keeps each number, while renumbering
        /// changes what any stored int maps to.
        /// </summary>
        public enum DeviceFilter : int
        {
            AnyAlarm = 0,
            CriticalAlarm = 1,
            NoncriticalAlarm = 2,
            Running = 3,
            NotRunning = 4,
            InCommission = 5,
            Offline = 6
        }
	}
}
