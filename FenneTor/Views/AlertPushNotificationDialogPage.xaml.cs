/*
 * Shows a push notification as a popup and lets the user dismiss it or open the related device
 * details. The caller must assign Notification before the popup appears, because OnAppearing reads
 * its fields. Viewing publishes the notification through the app's event aggregator.
 */
using System;
using FenneTor.Events;
using FenneTor.Model;
using FenneTor.Resx;
using Prism.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
    {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPushNotificationDialogPage : PopupPage
        {
        public PushNotificationModel Notification { get; set; } = null;

        public AlertPushNotificationDialogPage()
            {
            InitializeComponent();
            }

        protected override void OnAppearing()
            {
            base.OnAppearing();

            TimeStamp.Text = Notification.subtitle;
            Body.Text = Notification.body;

            DoneBtn.Text = AppResource.Popup_Cancel;
            ViewBtn.Text = AppResource.Popup_View;

            // An empty or null title falls back to the localized chiller alarm text.
            DeviceAlarmLbl.Text = string.IsNullOrEmpty(Notification.title) ? AppResource.dashboard_Chiller_Alarm_Alert : Notification.title;
            }


        private void OnClose(object sender, EventArgs e)
            {
            // Closing only removes the popup with animation and publishes nothing.
            PopupNavigation.Instance.PopAsync(true);
            }

        private void OnView(object sender, EventArgs e)
            {
            Device.BeginInvokeOnMainThread(() =>
                                            {
                                            // The popup is removed without animation first, then
                                            // ShowDeviceDetailsEvent carries the same notification
                                            // to its subscribers.
                                            PopupNavigation.Instance.PopAsync(false);
                                            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Publish(Notification);
                                            });
            }



        protected override bool OnBackButtonPressed()
            {
            return false;
            }

        protected override bool OnBackgroundClicked()
            {
            // Returning false keeps the popup open when the user taps outside it.
            return false;
            }
        }
    }
