// Stand-in for what the phone's screen shows outside the pages: the alerts waiting for an answer and the platform's output lines.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.App
{
    public static class PhoneScreen
    {
        static readonly object subscriber = new object();
        static readonly List<object> alerts = new List<object>();
        static bool attached;

        /// <summary>"open: uri", "intent: action uri", "log: D/tag: message", "analytics: event k=v", "crash: exception".</summary>
        public static List<string> Log { get; } = new List<string>();

        public static event Action<string> Output;

        /// <summary>AlertArguments and ActionSheetArguments, oldest first.</summary>
        public static IReadOnlyList<object> Alerts
        {
            get
            {
                lock (alerts)
                    return alerts.ToArray();
            }
        }

        /// <summary>Taps a button of the alert (case ignored); the answer reaches the app on the main thread.</summary>
        public static void Answer(object alert, string buttonText)
        {
            Action answer;
            if (alert is AlertArguments a && (Same(buttonText, a.Accept) || Same(buttonText, a.Cancel)))
                answer = () => a.SetResult(Same(buttonText, a.Accept));
            else if (alert is ActionSheetArguments s && new[] { s.Cancel, s.Destruction }.Concat(s.Buttons).FirstOrDefault(b => Same(buttonText, b)) is string button)
                answer = () => s.SetResult(button);
            else
                throw new ArgumentException($"'{buttonText}' is not a button of this alert");
            lock (alerts)
                alerts.Remove(alert);
            Looper.MainLooper.Post(answer);
        }

        /// <summary>A new process: no alerts waiting and no output yet.</summary>
        public static void Clear()
        {
            lock (alerts)
                alerts.Clear();
            lock (Log)
                Log.Clear();
        }

        static bool Same(string text, string button) => button != null && string.Equals(text, button, StringComparison.OrdinalIgnoreCase);

        internal static void Attach()
        {
            if (attached)
                return;
            attached = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, alert) => Show(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, sheet) => Show(sheet));
        }

        static void Show(object alert)
        {
            lock (alerts)
                alerts.Add(alert);
        }

        internal static void Write(string line)
        {
            lock (Log)
                Log.Add(line);
            Output?.Invoke(line);
        }
    }
}
