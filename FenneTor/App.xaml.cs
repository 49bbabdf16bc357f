/*
 * Sets up the app: the constructor creates the shared AuthenticationProvider and AppManager
 * singletons, stores first-run state, applies default preferences and registers the Syncfusion
 * license. RegisterTypes makes each page reachable by name through Prism navigation. OnStart
 * attaches push-notification handlers that turn payload keys into a PushNotificationModel and show
 * a dialog on the UI thread, then opens the login page.
 */
using System;
using FenneTor.Helpers;
using FenneTor.Model;
using FenneTor.ViewModels;
using FenneTor.Views;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;
using Unity;
using Plugin.PushNotification;

namespace FenneTor
{
    public partial class App : Prism.Unity.PrismApplication
    {
        /// <summary>
        /// Static with a private setter, so the rest of the app reads the one instance created in
        /// the constructor.
        /// </summary>
        public static AuthenticationProvider AuthenticationProvider { get; private set; }
        public static AppManager Instance { get; private set; }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
            AuthenticationProvider = new AuthenticationProvider();
            Instance = new AppManager();
            // Must run after Instance is assigned, because the culture comes from the AppManager's
            // localization service.
            AuthenticationProvider.MobileCurrentCulture = Instance.LocalizationService.GetCurrentCultureInfo();
            // The key is missing only when no "termsofuse" property has been stored yet, so the
            // device ID is generated once and later launches keep it.
            if (!Application.Current.Properties.ContainsKey("termsofuse"))
            {
                Application.Current.Properties["termsofuse"] = false;
                Instance.CreateUniqueDeviceID();
            }
            // Not awaited, so the constructor goes on while the properties are written.
            Application.Current.SavePropertiesAsync();
            // Runs on every launch with English and "Imperial" as the arguments, not only on first
            // run.
            Instance.SetUpUserPreferences(Constants.Language_en, "Imperial");
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense(Constants.SyncFusionKey);
        }
       
        protected override void OnInitialized()
        {
            InitializeComponent();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // A page missing from this list cannot be opened by name through NavigationService,
            // for example the LoginPage navigation in OnStart.
            containerRegistry.RegisterForNavigation<LoginPage>();
            containerRegistry.RegisterForNavigation<SettingsPage>();
            containerRegistry.RegisterForNavigation<DeviceDetailsPage>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<ScanPage>();
            containerRegistry.RegisterForNavigation<SectionsPage>();
            containerRegistry.RegisterForNavigation<GraphsPage>();
            containerRegistry.RegisterForNavigation<RegisterPage>();
           
        }

        protected override void OnStart()
        {
            // iOS always gets the handlers; other platforms get them only when Google Play
            // services are available.
            if (Device.RuntimePlatform == global::Xamarin.Forms.Device.iOS || Instance.PlatformHelpers.IsGooglePlayServicesAvailable())
            {
                // If attaching a handler throws, the empty catch lets startup go on to the login
                // navigation.
                try
                {
                    // The device is registered again only for a signed-in user with a nonzero
                    // userId. The new token is stored only after RegisterDevice completes, and it
                    // is dropped when the user is signed out.
                    CrossPushNotification.Current.OnTokenRefresh += async (s, p) =>
                    {
                        if (Instance.UserDevice.userId != 0 && AuthenticationProvider.SignedInState == true)
                        {
                            await Instance.RegisterDevice();
                            Instance.UserDevice.refreshToken = p.Token;
                        }
                    };

                    // The payload mapping runs on the main thread because it can open a dialog.
                    // Keys match exactly and are case-sensitive, other keys are ignored, and the
                    // dialog appears only when a DeviceId was present.
                    CrossPushNotification.Current.OnNotificationReceived += (s, p) =>
                    {
                        PushNotificationModel notification = new PushNotificationModel();
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            foreach (var data in p.Data)
                            {
                                if (data.Key == "subtitle")
                                    notification.subtitle = data.Value.ToString();
                                if (data.Key == "BusinessKey")
                                    notification.BusinessKey = data.Value.ToString();
                                if (data.Key == "DeviceId")
                                    notification.DeviceId = data.Value.ToString();
                                if (data.Key == "title")
                                    notification.title = data.Value.ToString();
                                if (data.Key == "body")
                                    notification.body = data.Value.ToString();
                            }
                            if (notification.DeviceId != null)
                            {
                                App.Instance.ShowPushNotificationDialog(notification);
                            }
                        });

                    };

                    // Same mapping and DeviceId check as the received handler, used when the user
                    // opens a notification.
                    CrossPushNotification.Current.OnNotificationOpened += (s, p) =>
                    {
                        PushNotificationModel notification = new PushNotificationModel();
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            foreach (var data in p.Data)
                            {
                                if (data.Key == "subtitle")
                                    notification.subtitle = data.Value.ToString();
                                if (data.Key == "BusinessKey")
                                    notification.BusinessKey = data.Value.ToString();
                                if (data.Key == "DeviceId")
                                    notification.DeviceId = data.Value.ToString();
                                if (data.Key == "title")
                                    notification.title = data.Value.ToString();
                                if (data.Key == "body")
                                    notification.body = data.Value.ToString();
                            }

                            if (notification.DeviceId != null)
                            {
                                App.Instance.ShowPushNotificationDialog(notification);
                            }
                        });
                    };

                }
                catch (Exception)
                {
                }
            }
            // Not awaited, and it runs whether or not the push handlers were attached.
            NavigationService.NavigateAsync(Constants.LoginPage);
        }

        protected override void OnSleep()
        {
          
        }

        protected override void OnResume()
        {
           
        }
    }
}
