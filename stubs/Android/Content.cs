// Stand-in for Android.Content and Android.Net.Uri: intents, started by a phone that has a browser, Play Store, dialer and mail.
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public abstract class Context
    {
        static readonly string[] handledSchemes = { "http", "https", "market", "tel", "mailto" };

        /// <summary>
        /// Unlike Android, this starts nothing and only writes the action and data to PhoneScreen.
        /// It throws ActivityNotFoundException only for an intent whose data has a scheme outside
        /// handledSchemes, or no scheme, instead of resolving installed activities.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Data != null && Array.IndexOf(handledSchemes, intent.Data.Scheme) < 0)
                throw new ActivityNotFoundException($"No Activity found to handle Intent {{ act={intent.Action} dat={intent.Data} }}");
            PhoneScreen.Write($"intent: {intent.Action} {intent.Data}".TrimEnd());
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public Bundle Extras { get; private set; }

        public ActivityFlags Flags { get; set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (Extras ?? (Extras = new Bundle())).PutString(name, value);
            return this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string uriString;

        Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>The part before the first ':' when no '/', '?' or '#' comes earlier; else null.</summary>
        public string Scheme
        {
            get
            {
                int colon = uriString.IndexOf(':');
                int other = uriString.IndexOfAny(new[] { '/', '?', '#' });
                return colon > 0 && (other < 0 || colon < other) ? uriString.Substring(0, colon) : null;
            }
        }

        public override string ToString() => uriString;
    }
}
