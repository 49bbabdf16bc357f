using Android.Content;
using Android.Gms.Common;
using FenneTor;
using Xamarin.Forms;

[assembly: Dependency(typeof(Carrier.Droid.PlatformHelpers))]
namespace Carrier.Droid
{
    public class PlatformHelpers : IPlatformHelpers
    {
        public bool IsGooglePlayServicesAvailable()
        {
            return GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Android.App.Application.Context) == ConnectionResult.Success;
        }

        /// <summary>
        /// The argument is "storeURL,directURL". The direct link is opened when no app can open the
        /// store link.
        /// </summary>
        public void OpenAppInStore(string url)
        {
            var urls = url.Split(',');
            try
            {
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(urls[0])));
            }
            catch (ActivityNotFoundException)
            {
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(urls[1])));
            }
        }

        public string ApplicationVersion()
        {
            return Xamarin.Essentials.AppInfo.VersionString;
        }

        public void MakeCall(string phoneNumber)
        {
            // Opens the dialer with the number filled in; the user still places the call.
            StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + phoneNumber)));
        }

        private static void StartActivity(Intent intent)
        {
            // Started from the application context, which needs a new task.
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
