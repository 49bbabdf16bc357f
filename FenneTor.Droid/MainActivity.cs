/*
 * Android launcher activity that initializes Xamarin.Essentials, the plugins and Xamarin.Forms,
 * then builds and loads the shared App with the Prism Android initializer. Push-notification
 * intents go to PushNotificationManager at creation and whenever a new intent reaches the running
 * activity, only when Google Play services report success. Activity results are forwarded to MSAL
 * and permission results to Plugin.Permissions, so sign-in and permission requests started from
 * shared code can complete.
 */
namespace FenneTor.Droid
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Gms.Common;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using FenneTor;
    using FFImageLoading.Forms.Droid;
    using Microsoft.Identity.Client;
    using Plugin.CurrentActivity;
    using Plugin.Permissions;
    using Plugin.PushNotification;
    using ZXing.Net.Mobile.Forms.Android;
    using Rg.Plugins.Popup;
    using Syncfusion.XForms.Android.PopupLayout;

    /// <summary>
    /// With SingleTop, a relaunch while this activity is on top arrives in OnNewIntent instead of
    /// creating a second instance. Declaring ScreenSize and Orientation changes keeps rotation from
    /// recreating the activity.
    /// </summary>
    [Activity(Label = "SMARTService", Theme = "@style/Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        /// <summary>
        /// Set during OnCreate, so it is null until the first activity has been created.
        /// </summary>
        internal static MainActivity Instance { get; private set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Window features must be requested before any content is set, which is why this comes
            // before base.OnCreate.
            Window.RequestFeature(WindowFeatures.ActionBar);
            SetTheme(Android.Resource.Style.ThemeHoloLight);
            
            base.OnCreate(savedInstanceState);
            Instance = this;
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            this.Window.AddFlags(WindowManagerFlags.Fullscreen);
            this.Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            global::ZXing.Net.Mobile.Forms.Android.Platform.Init();
            // Forms.Init must run before LoadApplication creates any Forms pages.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            CachedImageRenderer.Init(null);
            Popup.Init(this,savedInstanceState);
            SfPopupLayoutRenderer.Init();
            var initializer = new AndroidInitializer();
            var app = new App(initializer);
            LoadApplication(app);
            // Any exception from the check or the processing is caught and dropped, so startup
            // still reaches the line that sets ParentWindow.
            try
            {
                if (IsGooglePlayServicesAvailable())
                {
                    PushNotificationManager.ProcessIntent(this, Intent,true);
                }
            }
            catch (System.Exception)
            {

            }

            // Runs after the App has been created, giving the authentication provider this
            // activity as the parent for interactive sign-in.
            App.AuthenticationProvider.ParentWindow = this;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Hands the result back to MSAL so an interactive sign-in started from this activity
            // can finish.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

        /// <summary>
        /// Tapping a notification while the activity is on top delivers its intent here because of
        /// SingleTop.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            try
            {
                if (IsGooglePlayServicesAvailable())
                {
                    PushNotificationManager.ProcessIntent(this, intent,true);
                }
            }
            catch (System.Exception)
            {
            }
        }


        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Plugin.Permissions gets the result first so its awaiting permission request can
            // complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// True only when the result code equals ConnectionResult.Success; any other status counts
        /// as unavailable.
        /// </summary>
        private bool IsGooglePlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

    }
}
