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
            // false keeps the push token across starts; a new one comes only when Firebase issues it.
            PushNotificationManager.Initialize(this, false);
        }
    }
}
