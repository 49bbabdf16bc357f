// Stand-in for the Android parts of the plugins and libraries that MainActivity starts: CurrentActivity, Permissions,
// PushNotification, Rg.Plugins.Popup, FFImageLoading, ZXing.Net.Mobile, Syncfusion, Xamarin.Essentials and MSAL.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation
    {
        public Activity Activity { get; set; }

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}

namespace Plugin.Permissions
{
    public static class PermissionsImplementationExtensions
    {
        /// <summary>Requests are answered at once here (the person allows), so no request waits for this result.</summary>
        public static void OnRequestPermissionsResult(this PermissionsImplementation implementation, int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Plugin.PushNotification
{
    /// <summary>Firebase messaging as the phone plays it: a token issued on Initialize when the phone has none yet or a reset
    /// is asked (else the kept one stays), push data in a tapped notification's intent.</summary>
    public static class PushNotificationManager
    {
        static PushNotificationImplementation Implementation => (PushNotificationImplementation)CrossPushNotification.Current;

        public static void Initialize(Context context, bool resetToken)
        {
            if (resetToken || Implementation.Token == null)
                Implementation.RaiseTokenRefresh(Guid.NewGuid().ToString());
        }

        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse = true)
        {
            var extras = intent?.Extras;
            if (extras != null && (extras.ContainsKey("DeviceId") || extras.ContainsKey("google.message_id")))
                Implementation.RaiseNotificationOpened(extras.KeySet().ToDictionary(key => key, key => extras.Get(key)));
        }
    }
}

namespace Rg.Plugins.Popup
{
    /// <summary>The popup stack lives in the Rg.Plugins.Popup stand-in; nothing is drawn here.</summary>
    public static class Popup
    {
        public static void Init(Context context, Bundle bundle)
        {
        }
    }
}

namespace FFImageLoading.Forms.Droid
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    /// <summary>The phone hands camera frames to ZXingScannerView itself.</summary>
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

namespace Syncfusion.XForms.Android.PopupLayout
{
    public class SfPopupLayoutRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>The Essentials stand-ins need no activity.</summary>
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Microsoft.Identity.Client
{
    public static class AuthenticationContinuationHelper
    {
        /// <summary>Sign-in goes through the registered ICustomWebUi, which starts no activity, so no result comes back here.</summary>
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
