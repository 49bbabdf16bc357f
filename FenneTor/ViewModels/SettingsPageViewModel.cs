/*
 * Backs the settings screen. It loads the user's language, unit, mobile number and
 * chiller-subscription flag from the app and the signed-in identity, and exposes them with
 * commands for the page to bind. SavePreferences checks the mobile number, shows an update popup
 * while the REST service stores the preferences, and applies them locally only if the server
 * accepts them. OnNavigatedTo marks Settings as the current view and subscribes the
 * push-notification handlers; OnNavigatedFrom unsubscribes them. Both handlers act only while the
 * current view is still Settings.
 */
using FenneTor.Events;
using FenneTor.Model;
using FenneTor.Resx;
using FenneTor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenneTor.ViewModels
{
    public class SettingsPageViewModel : ViewModelBase, INavigationAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _dialogService;

        private bool isChillerSubscriptionAvailable;
        private bool showSubscribedChillers;

        private string _version = string.Empty;

        /// <summary>
        /// Read from the app's stored settings when the view model is created. Edits through the
        /// bound properties stay local until SavePreferences succeeds.
        /// </summary>
        private string language = App.Instance.GetAppLanguage();
        private string unit = App.Instance.GetAppUnit();
        /// <summary>
        /// Falls back to an empty string, so IsValidMobile and the regex never receive null.
        /// </summary>
        private string mobile = App.AuthenticationProvider.AuthUser.Identity.Mobile ?? string.Empty;


        public DelegateCommand CallSupportCommand { get; set; }
        public DelegateCommand NavigateBackCommand { get; set; }
        public DelegateCommand LogOutCommand { get; set; }
        public DelegateCommand DeleteAccountCommand { get; set; }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand LaunchWebsiteCommand { get; set; }

        public SettingsPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;

            CallSupportCommand = new DelegateCommand(CallSupport);
            NavigateBackCommand = new DelegateCommand(NavigatBack);
            LogOutCommand = new DelegateCommand(async () => await Logout());
            DeleteAccountCommand = new DelegateCommand(DeleteAccount);
            SaveCommand = new DelegateCommand(async () => await SavePreferences());
            LaunchWebsiteCommand = new DelegateCommand(LaunchWebsite);

            Version = App.Instance.PlatformHelpers.ApplicationVersion();

            // The subscribed-chillers option is shown if the user holds any one of these four
            // permissions.
            ShowSubscribedChillers = App.Instance.CheckPermission(Constants.ServicePasswordMgt) ||
                                     App.Instance.CheckPermission(Constants.FactoryPasswordMgt) ||
                                     App.Instance.CheckPermission(Constants.SpecialCustomerServicePassword) ||
                                     App.Instance.CheckPermission(Constants.SpecialCustomerFactoryPassword);

            // The starting toggle value; SavePreferences compares the bound value against the
            // identity's value to detect a change.
            IsChillerSubscriptionAvailable = App.AuthenticationProvider.AuthUser.Identity.SubscribedChillers;
        }

        #region PUSH NOTIFICATION

        /// <summary>
        /// Handler for ShowDeviceDetailsEvent. It makes the notified device the active device and
        /// opens the details page for it.
        /// </summary>
        public async void ShowDeviceDetails(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Settings)
            {
                // TryParse leaves deviceID at 0 when parsing fails. The check below therefore
                // skips both unparsable ids and ids of zero or less, e.g. "abc" gives 0 and no
                // navigation.
                int.TryParse(notification.DeviceId, out int deviceID);
                if (deviceID > 0)
                {
                    var device = new DeviceDetailsModel { DeviceId = deviceID };
                    App.Instance.ActiveDevice = device;
                    await _navigationService.NavigateAsync(Constants.DetailsPage);
                }
            }
        }

        private void ShowPushAlarmDialog(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Settings)
            {
                var newDialog = new AlertPushNotificationDialogPage();
                newDialog.Notification = notification;
                // Pushes the popup on the UI thread, whichever thread raised the event.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.Instance.PushAsync(newDialog);
                });
            }
        }

        #endregion

        #region COMMANDS

        private void DeleteAccount()
        {
            //Device Information
            string deviceInformation = $"Account Info: {App.AuthenticationProvider.UserName } ({App.AuthenticationProvider.UserToken})";

            App.Instance.MailService.ComposeMail(Constants.CarrierSupportEmail,
                                                 Constants.DeleteAccountEmailSubject,
                                                 string.Format(Constants.DeleteAccountEmailBody, deviceInformation),
                                                 null);
        }

        private void LaunchWebsite()
        {
            Launcher.OpenAsync(new Uri(Constants.FenneTorWebsite));
        }

        /// <summary>
        /// If the mobile number is invalid it returns at once, because IsValidMobile has already
        /// alerted the user and reset the number. With internet, the shared UpdateDialog is created
        /// once and reused across saves, shown during the REST call and then popped. Without
        /// internet, the no-internet dialog is shown and the page stays open.
        /// </summary>
        private async Task SavePreferences()
        {
            if (!await IsValidMobile())
            {
                return;
            }

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (App.Instance.UpdateDialog == null)
                {
                    App.Instance.UpdateDialog = new UpdateDialogPage();
                }

                await PopupNavigation.Instance.PushAsync(App.Instance.UpdateDialog);
                
                // Sends "zh" only when Language equals Constants.Language_zh, ignoring case. Any
                // other language sends "en".
                string languageCode = "en";

                if (Language.Equals(Constants.Language_zh, StringComparison.OrdinalIgnoreCase))
                {
                    languageCode = "zh";
                }

                var success = await App.Instance.RestService.UpdateUserPreference(App.AuthenticationProvider.Email,
                                                                                  App.AuthenticationProvider.AuthUser.Identity.Name,
                                                                                  App.AuthenticationProvider.AuthUser.Identity.Email,
                                                                                  languageCode,
                                                                                  Unit,
                                                                                  Mobile);
                await PopupNavigation.Instance.PopAsync();

                if (success)
                {
                    // Local language and unit change only after the server accepts them. The
                    // culture is reapplied after they are stored.
                    App.Instance.UpdateUserPreferences(Language, Unit);
                    App.Instance.SetAppCulture();
                    App.AuthenticationProvider.AuthUser.Identity.Mobile = Mobile;
                }
                else
                {
                    await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
                }

                // Runs after both success and the failure alert, so the page closes either way.
                NavigatBack();
            }
            else
            {
                await NoInternetAvailable();
            }

            // Runs after both the online and offline branches, so a changed subscription toggle is
            // written into the identity even without internet. It is not reached when the mobile
            // number is invalid. SearchResults is cleared whenever the flag changes.
            if (IsChillerSubscriptionAvailable != App.AuthenticationProvider.AuthUser.Identity.SubscribedChillers)
            {
                App.AuthenticationProvider.AuthUser.Identity.SubscribedChillers = IsChillerSubscriptionAvailable;
                App.Instance.SearchResults = null;
            }
        }

        /// <summary>
        /// An empty number is accepted. A non-empty one must match PhoneFormatRegex, ignoring case.
        /// On a mismatch the user is alerted and Mobile is restored to the identity's stored
        /// number, which discards the entry.
        /// </summary>
        private async Task<bool> IsValidMobile()
        {
            if (!string.IsNullOrEmpty(Mobile) && !Regex.IsMatch(Mobile, Constants.PhoneFormatRegex, RegexOptions.IgnoreCase))
            {
                await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.mobileFormatAlert, AppResource.OK);
                Mobile = App.AuthenticationProvider.AuthUser.Identity.Mobile ?? string.Empty;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Creates a new NoInternetDialog each time, replacing the app-wide instance. It first
        /// closes any open popups, such as the update dialog, so the no-internet dialog is the only
        /// one shown.
        /// </summary>
        internal async Task NoInternetAvailable()
        {
            App.Instance.NoInternetDialog = new NoInternetDialogPage();

            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAllAsync();
            }

            await PopupNavigation.Instance.PushAsync(App.Instance.NoInternetDialog);
        }

        #endregion

        #region PROPERTIES

        public string Version
        {
            // The getter prefixes the localized label to the stored value. If the value is set to
            // "1.2", it reads back as the settings_Version text followed by " 1.2".
            get { return $"{AppResource.settings_Version} {_version}"; }
            set { SetProperty(ref _version, value); }
        }

        public string Language
        {
            get { return language; }
            set { SetProperty(ref language, value); }
        }

        public string Unit
        {
            get { return unit; }
            set { SetProperty(ref unit, value); }
        }

        public string Mobile
        {
            get { return mobile; }
            set { SetProperty(ref mobile, value); }
        }

        public bool IsChillerSubscriptionAvailable
        {
            get { return isChillerSubscriptionAvailable; }
            set { SetProperty(ref isChillerSubscriptionAvailable, value); }
        }

        public bool ShowSubscribedChillers
        {
            get { return showSubscribedChillers; }
            set { SetProperty(ref showSubscribedChillers, value); }
        }

        #endregion
        

        #region BUTTON COMMANDS

        /// <summary>
        /// Only a successful logout clears the signed-in state and the grouped devices and opens
        /// the login page. On failure the user stays here with no message.
        /// </summary>
        public async Task Logout()
        {
            var logOutsuccess = await App.AuthenticationProvider.Logout();

            if (logOutsuccess)
            {
                App.AuthenticationProvider.SignedInState = false;
                App.Instance.GroupedDevices.Clear();
                await _navigationService.NavigateAsync(Constants.LoginPage);
            }
        }

        private void NavigatBack()
        {
            // Not awaited, so the caller continues before the navigation finishes.
            _navigationService.GoBackAsync();
        }

        private void CallSupport()
        {
            App.Instance.PlatformHelpers.MakeCall(Constants.CarrierSupportNumber);
        }

        #endregion

        #region NAVIGATION

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Removes the handlers added in OnNavigatedTo, so each visit leaves exactly one
            // subscription per event.
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Unsubscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Unsubscribe(ShowDeviceDetails);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Set before subscribing, because both handlers check CurrentView before acting.
            App.Instance.CurrentView = ActiveView.Settings;
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Subscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Subscribe(ShowDeviceDetails);
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
        }
        #endregion
    }
}
