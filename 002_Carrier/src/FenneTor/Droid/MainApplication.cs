namespace FenneTor.Droid
{
    using System;
    using Android.App;
    using Android.Runtime;
    using Plugin.PushNotification;

    /// <summary>
    /// Created before any activity, so push is set up even when a notification tap starts the app.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // true asks for a fresh push token on every start.
            PushNotificationManager.Initialize(this, true);
        }
    }
}
