// Stand-in for Plugin.PushNotification (cross-platform part): the phone delivers the token and the messages; the token is
// kept in the phone's data folder, as Firebase keeps it across starts.
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugin.PushNotification
{
    public delegate void PushNotificationTokenEventHandler(object source, PushNotificationTokenEventArgs e);

    public delegate void PushNotificationDataEventHandler(object source, PushNotificationDataEventArgs e);

    public delegate void PushNotificationResponseEventHandler(object source, PushNotificationResponseEventArgs e);

    public class PushNotificationTokenEventArgs
    {
        public PushNotificationTokenEventArgs(string token) { Token = token; }

        public string Token { get; }
    }

    public class PushNotificationDataEventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }

        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationResponseEventArgs
    {
        public PushNotificationResponseEventArgs(IDictionary<string, object> data) { Data = data; }

        public IDictionary<string, object> Data { get; }
    }

    public interface IPushNotification
    {
        string Token { get; }

        event PushNotificationTokenEventHandler OnTokenRefresh;

        event PushNotificationDataEventHandler OnNotificationReceived;

        event PushNotificationResponseEventHandler OnNotificationOpened;
    }

    public static class CrossPushNotification
    {
        /// <summary>The phone sets a fresh one on each start, as a new process would have.</summary>
        public static IPushNotification Current { get; set; } = new PushNotificationImplementation();
    }

    /// <summary>Each Raise method runs the handlers on the caller's thread, as the plugin does.</summary>
    public class PushNotificationImplementation : IPushNotification
    {
        static string TokenFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PushToken.txt");

        public string Token { get; private set; } = File.Exists(TokenFile) ? File.ReadAllText(TokenFile) : null;

        public event PushNotificationTokenEventHandler OnTokenRefresh;

        public event PushNotificationDataEventHandler OnNotificationReceived;

        public event PushNotificationResponseEventHandler OnNotificationOpened;

        public void RaiseTokenRefresh(string token)
        {
            Token = token;
            File.WriteAllText(TokenFile, token);
            OnTokenRefresh?.Invoke(this, new PushNotificationTokenEventArgs(token));
        }

        public void RaiseNotificationReceived(IDictionary<string, object> data)
        {
            OnNotificationReceived?.Invoke(this, new PushNotificationDataEventArgs(data));
        }

        public void RaiseNotificationOpened(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new PushNotificationResponseEventArgs(data));
        }
    }
}
