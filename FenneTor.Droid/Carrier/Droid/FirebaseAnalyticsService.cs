/*
 * Android side of IFirebaseAnalyticsService, registered with Xamarin.Forms DependencyService:
 * SendEvent copies each parameter into an Android Bundle as a string and logs the event under
 * eventName through the application-wide FirebaseAnalytics instance.
 */
using System.Collections.Generic;
using Android.OS;
using FenneTor;
using Firebase.Analytics;
using Xamarin.Forms;

[assembly: Dependency(typeof(Carrier.Droid.FirebaseAnalyticsService))]
namespace Carrier.Droid
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        public void SendEvent(string eventName, Dictionary<string, string> parameters)
        {
            var bundle = new Bundle();
            foreach (var parameter in parameters)
            {
                bundle.PutString(parameter.Key, parameter.Value);
            }
            FirebaseAnalytics.GetInstance(Android.App.Application.Context).LogEvent(eventName, bundle);
        }
    }
}
