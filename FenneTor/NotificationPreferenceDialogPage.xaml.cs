/*
 * A popup page for editing the current user's notification preferences for the device held by the
 * view model. On appearing it fills in the localized label texts and fetches the saved
 * subscription from the REST service. It then binds the page to a clone of that subscription, so
 * edits are compared against the device model's copy. Saving posts only when the edit differs, and
 * on success writes it back to the device model and closes. Network calls show loading or update
 * popups, and without internet every popup is cleared for a no-internet dialog.
 */
using FenneTor.Models;
using FenneTor.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPreferenceDialogPage : PopupPage
    {
        private ViewModels.DeviceDetailsPageViewModel vm;
        private NotificationSubscription _notificationSubscription;
        public bool SystemValue = true;
        public NotificationPreferenceDialogPage(ViewModels.DeviceDetailsPageViewModel model)
        {
            InitializeComponent();
            this.vm = model;
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            this.HeaderLbl.Text = Resx.AppResource.notification_NotificationSettings;
            this.YesBtn.Text = Resx.AppResource.settings_Save;
            this.NoBtn.Text = Resx.AppResource.Popup_Cancel;
            this.SystemAlarmsLbl.Text = Resx.AppResource.notification_SystemAlarms;
            this.SystemAlertsLbl.Text = Resx.AppResource.notification_SystemAlerts;
            this.ThresholdAlarmsLbl.Text = Resx.AppResource.notification_ThresholdAlarms;
            this.ThresholdAlertsLbl.Text = Resx.AppResource.notification_ThresholdAlerts;
            this.DiagnosticAlarmsLbl.Text = Resx.AppResource.notification_DiagnosticAlarms;
            this.DiagnosticAlertsLbl.Text = Resx.AppResource.notification_DiagnosticAlerts;
            this.EmailHeaderLbl.Text = Resx.AppResource.emailOrPush;
            this.SMSHeaderLbl.Text = Resx.AppResource.sms;
            this.SystemStatusLbl.Text = Resx.AppResource.system_Status;
            // Placeholder, so the page still binds to an object when the fetch is skipped or fails
            // (missing serial or email, offline, or a null reply).
            this.NotificationSubscription = new NotificationSubscription();
            await GetUserNotificationSubscription();
            // Set after the fetch finishes, so the bindings read the fetched clone rather than the
            // placeholder.
            this.BindingContext = this.NotificationSubscription;

            // The screen-view event is sent only after the fetch and any dialogs it pushed have
            // been awaited.
            App.Instance.FirebaseAnalyticsService.SendEvent("screen_view", new System.Collections.Generic.Dictionary<string, string>
            {
                { "screen_name", "cs_notification_settings" }
            });
        }

        private async void OnYes(object sender, EventArgs e)
        {
            // Unchanged preferences just close the page with no network call.
            if (!NotificationSubscription.EqualsToInitialObject(vm.DeviceModel.NotificationSubscription) )
            {
                
                if (await SaveUserNotificationSubscription())
                {
                    if (NotificationSubscription != null)
                    {
                        // The device model now holds the edited object, so the next comparison is
                        // made against the saved values.
                        vm.DeviceModel.NotificationSubscription = NotificationSubscription;
                    }
                    await PopupNavigation.Instance.PopAsync();
                }
                // Without internet the no-internet dialog has already replaced this one.
                else if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await ShowErrorDialog();
                }
            }
            else
            {
                await PopupNavigation.Instance.PopAsync();
            }           
        
        }

        /// <summary>
        /// Cancelling discards edits, because only this page's own copy was changed.
        /// </summary>
        private void OnNo(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Returning false keeps the popup open when the user taps outside it.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        private async System.Threading.Tasks.Task GetUserNotificationSubscription()
        {
            // Without a serial number or email nothing is fetched or shown, and the page keeps the
            // empty placeholder.
            if (!string.IsNullOrEmpty(vm.DeviceModel.SerialNumber) && !string.IsNullOrEmpty(App.AuthenticationProvider.Email))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    App.Instance.LoadingDialog = new LoadingDialogPage();
                    await PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog);
                    var preference = await App.Instance.RestService.GetUserNotificationSubscription(App.AuthenticationProvider.Email, vm.DeviceModel.SerialNumber);
                    // Closes the loading popup pushed above before any error dialog appears.
                    await PopupNavigation.Instance.PopAsync();
                    if (preference != null)
                    {
                        vm.DeviceModel.NotificationSubscription = preference;
                        // A clone, so the device model's copy stays the baseline that OnYes
                        // compares against.
                        this.NotificationSubscription = vm.DeviceModel.NotificationSubscription.Clone();
                    }
                    else
                    {
                        await ShowErrorDialog();
                    }
                }
                else
                {
                    await NoInternetAvailable();
                }
            }
        }

        /// <summary>
        /// Returns false when the serial number or email is missing, when offline, or when the
        /// service reports failure. Only the offline case shows its own dialog, so OnYes adds the
        /// error dialog for the other cases.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SaveUserNotificationSubscription()
        {
            bool result = false;
            if (!string.IsNullOrEmpty(vm.DeviceModel.SerialNumber) && !string.IsNullOrEmpty(App.AuthenticationProvider.Email))
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    App.Instance.UpdateDialog = new UpdateDialogPage();
                    await PopupNavigation.Instance.PushAsync(App.Instance.UpdateDialog);
                    result = await App.Instance.RestService.SaveUserNotificationSubscription(NotificationSubscription);
                    // Closes the update popup whatever the save result.
                    await PopupNavigation.Instance.PopAsync();
                }
                else
                {
                    await NoInternetAvailable();
                }
            }
            return result;
        }

        internal async System.Threading.Tasks.Task NoInternetAvailable()
        {
            App.Instance.NoInternetDialog = new NoInternetDialogPage();
            // Clears every popup, this page and any loading dialog included, before pushing the
            // no-internet dialog.
            await PopupNavigation.Instance.PopAllAsync();
            await PopupNavigation.Instance.PushAsync(App.Instance.NoInternetDialog);
        }
        internal async System.Threading.Tasks.Task ShowErrorDialog()
        {
            App.Instance.ErrorDialog = new ErrorDialogPage();
            // Pushed on top, so this page stays underneath and the user can retry or cancel after
            // closing it.
            await PopupNavigation.Instance.PushAsync(App.Instance.ErrorDialog);
        }

        public NotificationSubscription NotificationSubscription { get => _notificationSubscription; set => _notificationSubscription = value; }
    }
}
