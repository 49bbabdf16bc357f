/*
 * Drives a scanning page where a scanned QR result or a typed code is sent to the REST service to
 * generate a password, with progress, result and error shown as popups. The navigation hooks arm
 * and disarm the scanner through ScanFinished, IsAnalyzing and IsScanning, and subscribe the
 * push-notification handlers while the page is shown. GetPassCode is the shared path for both
 * kinds of input, and on failure or with no network it calls Retry to re-arm the scanner. Dialog
 * instances are kept on App.Instance, so NavigatBack clears them when leaving.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenneTor.Events;
using FenneTor.Model;
using FenneTor.Views;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ZXing;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using FenneTor.Resx;
using Newtonsoft.Json;

namespace FenneTor.ViewModels
{
    public class ScanPageViewModel : ViewModelBase, INavigationAware
    {
        /// <summary>
        /// Guard set once a scan is being handled; QRScanResultCommand ignores further results
        /// until OnNavigatedTo or Retry clears it.
        /// </summary>
        private bool _scanFinished;
        private bool _isAnalyzing = true;
        private bool _isScanning = true;
        private PasswordModel _passwordModel;
        private readonly INavigationService navigationService;
        private string _password = string.Empty;
        private string _codeValue = string.Empty;
        private IPageDialogService _dialogService;

        public DelegateCommand NavigateBackCommand { get; set; }
        public DelegateCommand SubmitCodeCommand { get; set; }

        public ScanPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.NavigateBackCommand = new DelegateCommand(this.NavigatBack);
            SubmitCodeCommand = new DelegateCommand(async () => await SubmitCode());
            _dialogService = dialogService;

            // Logs a screen_view analytics event each time this view model is constructed.
            var eventProperties = new Dictionary<string, string>();
            eventProperties.Add("screen_name", "cs_generate_password");
            App.Instance.FirebaseAnalyticsService.SendEvent("screen_view", eventProperties);
        }
		
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                SetProperty(ref _password, value);
            }
        }

        public bool ScanFinished
        {
            get
            {
                return _scanFinished;
            }
            set
            {
                SetProperty(ref _scanFinished, value);
            }
        }

        public string CodeValue
        {
            get
            {
                return _codeValue;
            }
            set
            {
                SetProperty(ref _codeValue, value);
            }
        }

        public Result Result { get; set; }

        public bool IsAnalyzing
        {
            get => _isAnalyzing;
            set
            {
                if (!object.Equals(_isAnalyzing, value))
                {
                    SetProperty(ref _isAnalyzing, value);
                }
            }
        }

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                if (!object.Equals(_isScanning, value))
                {
                    SetProperty(ref _isScanning, value);

                }
            }
        }

        /// <summary>
        /// Each read of the getter builds a new Command. The scanner flags are dropped at once to
        /// stop further decoding, and the ScanFinished check and set both run on the main thread,
        /// so several results arriving close together lead to only one GetPassCode call. Result
        /// must already hold the scanned value when the command runs.
        /// </summary>
        public Command QRScanResultCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsAnalyzing = false;
                    IsScanning = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (!ScanFinished)
                        {
                            ScanFinished = true;
                            IsAnalyzing = false;
                            IsScanning = false;
                            await GetPassCode(Result.Text);
                        }
                    });
                });
            }

        }

        /// <summary>
        /// Opens the details page for the notified device only while the scan view is current. A
        /// DeviceId of "42" navigates with id 42, while a non-numeric, zero or negative id leaves
        /// deviceId at or below 0 and is ignored.
        /// </summary>
        public async void ShowDeviceDetails(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Scan)
            {
                int.TryParse(notification.DeviceId, out int deviceId);
                if (deviceId > 0)
                {
                    DeviceDetailsModel device = new DeviceDetailsModel() { DeviceId = deviceId };
                    App.Instance.ActiveDevice = device;
                    await this.navigationService.NavigateAsync(Constants.DetailsPage);
                }
            }
        }

        /// <summary>
        /// Shows the notification as a popup only while the scan view is current; the push is
        /// queued on the main thread and not awaited.
        /// </summary>
        private void ShowPushAlarmDialog(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Scan)
            {
                var newDialog = new AlertPushNotificationDialogPage();
                newDialog.Notification = notification;
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.Instance.PushAsync(newDialog);
                });
            }
        }

        /// <summary>
        /// Marking the scan finished makes any pending scan callback do nothing until OnNavigatedTo,
        /// and unsubscribing balances the subscribe in OnNavigatedTo.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            ScanFinished = true;
            IsAnalyzing = false;
            IsScanning = false;

            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Unsubscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Unsubscribe(ShowDeviceDetails);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Coming back re-arms the scanner that OnNavigatedFrom stopped.
            ScanFinished = false;
            IsAnalyzing = true;
            IsScanning = true;
            // CurrentView gates ShowDeviceDetails and ShowPushAlarmDialog, which both return early
            // unless it is Scan.
            App.Instance.CurrentView = ActiveView.Scan;
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Subscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Subscribe(ShowDeviceDetails);
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
        }

        /// <summary>
        /// Stores a fresh no-internet dialog on App.Instance and pops any open popups first, so it
        /// ends up as the only popup shown.
        /// </summary>
        internal async Task NoInternetAvailable()
        {
            App.Instance.NoInternetDialog = new NoInternetDialogPage();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
            await PopupNavigation.Instance.PushAsync(App.Instance.NoInternetDialog);
        }

        public async void NavigatBack()
        {
            // Dropping both dialog references makes GetPassCode create a new generating dialog on
            // the next visit instead of reusing this one.
            App.Instance.GeneratePasswordDialog = null;
            App.Instance.PasswordDialog = null;
            await this.navigationService.GoBackAsync();
        }

        private async Task SubmitCode()
        {
            // An empty typed code is ignored and nothing is sent.
            if (CodeValue.Length > 0)
            {
                await GetPassCode(CodeValue);
            }
        }

        /// <summary>
        /// Shared by scanning and typed entry. With internet, the generating popup is pushed, the
        /// REST call runs, and that popup is popped before either the password dialog (given this
        /// view model) or an error alert is shown. The failure and offline paths both end in Retry
        /// so the user can scan again.
        /// </summary>
        private async Task GetPassCode(string code)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The generating dialog is created once and reused across calls until NavigatBack
                // clears it.
                if (App.Instance.GeneratePasswordDialog == null)
                {
                    App.Instance.GeneratePasswordDialog = new GeneratePasswordDialogPage();
                }

                await PopupNavigation.Instance.PushAsync(App.Instance.GeneratePasswordDialog);

                PasswordModelObject = await App.Instance.RestService.GeneratePassword(code);
                if (PasswordModelObject != null)
                {
                    await PopupNavigation.Instance.PopAsync();

                    App.Instance.PasswordDialog = new PasswordDialogPage(this, null);
                    await PopupNavigation.Instance.PushAsync(App.Instance.PasswordDialog);
                }
                else
                {
                    await PopupNavigation.Instance.PopAsync();
                    await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
                    Retry();
                }
            }
            else
            {
                await NoInternetAvailable();
                Retry();
            }
        }

        /// <summary>
        /// Puts the scanner flags back to the same state OnNavigatedTo sets and empties the typed
        /// code and password.
        /// </summary>
        public void Retry()
        {
            ScanFinished = false;
            IsAnalyzing = true;
            IsScanning = true;
            CodeValue = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// Set by GetPassCode to the REST result; a null value sends GetPassCode down the
        /// error-alert branch.
        /// </summary>
        public PasswordModel PasswordModelObject
        {
            get
            {
                return _passwordModel;
            }
            set
            {
                _passwordModel = value;
            }
        }

        public async Task Logout()
        {
            // Devices are cleared and the login page opened only when the provider reports a
            // successful logout.
            if (await App.AuthenticationProvider.Logout())
            {
                App.Instance.GroupedDevices.Clear();
                await this.navigationService.NavigateAsync(Constants.LoginPage);
            }
        }
    }
}
