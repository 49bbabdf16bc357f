// Stand-in for the small Android, Java and Google pieces the Android head calls: Runtime, Views, Resource, Util.Log,
// Play services, Java.Util.Locale and Firebase Analytics (whose events the phone prints).
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }
}

namespace Android.Views
{
    /// <summary>Nothing is drawn, so features and flags change nothing.</summary>
    public sealed class Window
    {
        internal Window()
        {
        }

        public bool RequestFeature(WindowFeatures featureId) => true;

        public void AddFlags(WindowManagerFlags flags)
        {
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
        }
    }

    public enum WindowFeatures
    {
        ActionBar = 8
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400,
        ForceNotFullscreen = 0x800
    }
}

namespace Android
{
    public sealed class Resource
    {
        public sealed class Style
        {
            public const int ThemeHoloLight = 0x0103006e;
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Debug(string tag, string msg) => PhoneScreen.Write($"log: D/{tag}: {msg}");
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>The phone has Google Play services.</summary>
    public sealed class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

namespace Java.Util
{
    /// <summary>The device language; the phone or a test changes it with SetDefault before the app starts.</summary>
    public sealed class Locale
    {
        readonly string language;
        readonly string country;

        public Locale(string language, string country = "")
        {
            this.language = language;
            this.country = country;
        }

        public static Locale Default { get; private set; } = new Locale("en", "US");

        public static void SetDefault(Locale newLocale) => Default = newLocale;

        public override string ToString() => country.Length == 0 ? language : language + "_" + country;
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context) => instance;

        public void LogEvent(string name, Bundle parameters)
        {
            PhoneScreen.Write("analytics: " + name + string.Concat(parameters.KeySet().Select(key => $" {key}={parameters.Get(key)}")));
        }
    }
}
