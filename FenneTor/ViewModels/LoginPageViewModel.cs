/*
 * Finishes sign-in once the user is authenticated. SuccessfulLogin starts device registration, an
 * account-status check and the user-info download in parallel, then applies their results in a
 * fixed order and stops early on a blocking account status. After that it compares the app version
 * against the limits in the user info, and only then navigates to the main page. The terms-of-use
 * flag lives in Application.Current.Properties. While the page is shown, a push-notification event
 * is caught and re-published after the device reports it has finished loading.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FenneTor.Model;
using FenneTor.Resx;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Auth;
using System.Collections.Generic;
using FenneTor.Views;
using Prism.Services;
using Xamarin.Essentials;
using System.Linq;
using FenneTor.Events;
using Rg.Plugins.Popup.Services;

namespace FenneTor.ViewModels
{
    public class LoginPageViewModel : ViewModelBase, INavigationAware, INavigatedAware, INavigatingAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _dialogService;

        /// <summary>
        /// Backing field for LoggingIn; SuccessfulLogin sets it to true at the start and clears it
        /// on every path that returns normally.
        /// </summary>
        private bool loggingIn = false;
        private bool _termsofuse;
        private TermOfUseDialogPage termsOfUseDialog;
         /// <summary>
         /// Reset to null at the start of SuccessfulLogin and set only from a non-null user-info
         /// result; a null value at the end keeps the user on this page.
         /// </summary>
         AuthUser user;
        /// <summary>
        /// Version limits taken from the downloaded user info; the update check after login reads
        /// them.
        /// </summary>
        AppVersionInfo appVersionInfo;
        public DelegateCommand RegisterCommand { get; set; }
        
        public LoginPageViewModel(INavigationService navigationService, IPageDialogService dialogService) {
            _navigationService = navigationService;
            _dialogService = dialogService;

            RegisterCommand = new DelegateCommand(NavigateToUserResgistration);
            // The "termsofuse" key must already be stored as a bool, or this line throws. Because
            // the value goes through the setter, it is also written back and saved again.
            TermsofUse=(bool)Application.Current.Properties["termsofuse"];
        }

        /// <summary>
        /// Handles the state of the page when the user 
        /// is logged in
        /// </summary>
        public bool LoggingIn
        {
            get
            {
                return loggingIn;
            }
            set
            {
                SetProperty(ref loggingIn, value);
            }
        }
        /// <summary>
        /// Keeps a reference to the popup it pushes; SuccessfulLogin clears that reference.
        /// </summary>
        internal async Task ShowTermsOfUse()
        {
            termsOfUseDialog = new TermOfUseDialogPage();
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(termsOfUseDialog);
        }

        public bool TermsofUse
        {
            get
            {
                return _termsofuse;
            }
            set
            {
                SetProperty(ref _termsofuse, value);
                // Persists the flag across launches; SavePropertiesAsync is not awaited, so the
                // setter returns before the write completes.
                Application.Current.Properties["termsofuse"] = value;
                Application.Current.SavePropertiesAsync();
            }
        }
        /// Before load user data check if user device registration is done, if not do it
        /// Get the User Info from the API
        /// Based on the information, sets up the UI
        public async Task SuccessfulLogin(bool touchLogin)
        {
            // Drives the busy state of the page until one of the result paths below clears it.
            LoggingIn = true;
            termsOfUseDialog = null;
            user = null;
            
            //Check if the device has internet connection
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                List<Task> downloadTasks = new List<Task>();

                Task<int> userRegistrationTask = null;
                
                // Device registration runs only when nothing is stored under "UniqueUserId_" plus
                // the current token, so it happens once per token.
                if (App.Instance.StorageService.LoadUserToken("UniqueUserId_" + App.AuthenticationProvider.UserToken) == null)
                {
                    userRegistrationTask = Task.Run(() => App.Instance.RegisterDevice());
                    downloadTasks.Add(userRegistrationTask);
                }                

                Task<UserState> userStatusTask = null;
                // The status check is skipped for users already marked activated, so for them the
                // loop below never blocks sign-in.
                if (!App.AuthenticationProvider.UserActivated)
                {
                    userStatusTask = Task.Run(() => App.Instance.RestService.CheckUserActive(App.AuthenticationProvider.Email, App.AuthenticationProvider.UserToken));
                    downloadTasks.Add(userStatusTask);
                }                

                // Any platform other than Android is reported to the server as "ios".
                var osType = DeviceInfo.Platform == DevicePlatform.Android ? "android" : "ios";
                Task<AuthUser> userInfoTask = Task.Run(() => App.Instance.GetUserInfo(App.AuthenticationProvider.Email, osType));
                downloadTasks.Add(userInfoTask);

                // Waits for every started task; if one of them faulted, this await throws and the
                // loop below does not run.
                await Task.WhenAll(downloadTasks);

                // Results are handled in the order the tasks were added (registration, status,
                // user info). A registration is therefore saved even when the status check then
                // ends the login, and user info is applied only if the status did not stop it.
                foreach (var task in downloadTasks)
                {
                    if (task.Equals(userRegistrationTask))
                    {
                        if (userRegistrationTask.Result != null) {
                            var userId = userRegistrationTask.Result;
                            // A returned id of 0 counts as a failed registration; nothing is
                            // saved, so the next login tries again.
                            if (userId != 0) {
                                App.Instance.UserDevice.userId = userId;
                                // Stores the user name under the same key that the lookup above
                                // checks, which marks this device as registered.
                                App.Instance.StorageService.SaveCredentials(App.AuthenticationProvider.UserName, "UniqueUserId_" + App.AuthenticationProvider.UserToken);
                            }
                        }                        
                    }

                    if (task.Equals(userStatusTask))
                    {
                        if (userStatusTask.Result != null)
                        {
                            var status = userStatusTask.Result;
                            if (status != null && !string.IsNullOrEmpty(status.status))
                            {
                                // Status strings are compared in lower case. "newuser" logs out
                                // and opens registration, "inactive" or "locked" and "pending" log
                                // out with a message, and any other non-empty value lets the login
                                // continue. Each blocking case returns before the version check
                                // and navigation.
                                if (status.status.ToLower().Equals("newuser"))
                                {
                                    await ValidateUser("Your account registration is not done, please register.");
                                    NavigateToUserResgistration();
                                    return;
                                }
                                else if (status.status.ToLower().Equals("inactive") || status.status.ToLower().Equals("locked"))
                                {
                                    await ValidateUser("Your account is inactive, please contact country admin.");
                                    return;
                                }
                                else if(status.status.ToLower().Equals("pending")) 
                                {
                                    await ValidateUser("Your account is waiting for an approval by admin, please contact country admin.");
                                    return;
                                }
                            }
                            else
                            {
                                // A null or empty status is treated as a server failure: the user
                                // is marked signed out and shown a retry message, but Logout is
                                // not called, unlike in ValidateUser.
                                LoggingIn = false;
                                App.AuthenticationProvider.SignedInState = false;
                                await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
                                return;
                            }
                        }
                    }

                    if (task.Equals(userInfoTask))
                    {
                        if (userInfoTask.Result != null)
                        {
                            user = userInfoTask.Result;
                            if (user != null)
                            {
                                App.AuthenticationProvider.AuthUser = user;
                                // The tenant list built next puts the Constants.ShowAll entry
                                // first, followed by the user's tenants. ToDictionary throws if
                                // user.Tenants already holds a key equal to Constants.ShowAll.
                                App.AuthenticationProvider.UserName = user.Identity.Name;
                                //get tenants info mapped to user with key as tenant id and value as tenant name
                                App.Instance.TenantsList = new Dictionary<string, string>
                                                            { { Constants.ShowAll, Constants.ShowAll } }.Concat(user.Tenants)
                                                            .ToDictionary(k => k.Key, v => v.Value);
                                App.Instance.Permissions = user.Permissions;
                                appVersionInfo = user.AppVersionInfo;

                                var currentLanguage = Constants.Language_en;
                                // Only the exact, case-sensitive code "zh" selects Chinese; every
                                // other language code falls back to English.
                                if (user.Identity.language.Equals("zh"))
                                {
                                    currentLanguage = Constants.Language_zh;
                                }
                                App.Instance.UpdateUserPreferences(currentLanguage, user.Identity.Units);

                                // The list always holds at least the ShowAll entry, so this check
                                // always passes and each login resets the selected tenant to
                                // ShowAll.
                                if (App.Instance.TenantsList.Count > 0)
                                {
                                    App.Instance.SelectedTenant = Constants.ShowAll;
                                }
                            }
                        }
                    }
                }                                
                
            }else
            {
                // With no connection, user stays null, so the code below skips navigation and the
                // user remains on the login page.
                await NoInternetAvailable();
                
            }
            LoggingIn = false;
            
            // Version checks and navigation happen only when user info was applied.
            if (user != null)
            {
                if (appVersionInfo != null)
                {   
                    // Any exception here, including a version string that cannot be parsed, is
                    // swallowed; the update prompt is skipped and login continues to the main
                    // page.
                    try {
                        string url = appVersionInfo.storeURL;
                        // On Android, OpenAppInStore receives both links joined by a comma.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            //android with direct url and store url
                            url = $"{appVersionInfo.storeURL},{appVersionInfo.directURL}";
                        }
                        // A version below the minimum is a forced update. For example, 1.2.0
                        // against a minimum of 1.3 compares as less, so the store opens and the
                        // method returns without navigating.
                        if (IsVersionLessCompareTo(AppInfo.VersionString, appVersionInfo.minimumVersion))
                        {
                            await _dialogService.DisplayAlertAsync("New Version", "There is a new version of this app available.", "Update Now");
                            App.Instance.PlatformHelpers.OpenAppInStore(url);
                            return;
                        }
                        else if (IsVersionLessCompareTo(AppInfo.VersionString, appVersionInfo.latestVersion))
                        {
                            // The prompt appears if no version was ever skipped, or if the skipped
                            // one is older than the latest. For example, a skipped 2.1 with latest
                            // 2.2 prompts again, while a skipped 2.2 does not.
                            if (!Application.Current.Properties.ContainsKey("skippedVersion") || 
                                IsVersionLessCompareTo(Application.Current.Properties["skippedVersion"].ToString(), appVersionInfo.latestVersion))
                            {
                                //update available
                                if (await _dialogService.DisplayAlertAsync("New Version", "There is a new version of this app available. Would you like to update?", "Update Now", "Skip"))
                                {
                                    //upgrade
                                    App.Instance.PlatformHelpers.OpenAppInStore(url);
                                    // Choosing to update leaves the user on the login page instead
                                    // of navigating.
                                    return;
                                }
                                else
                                {
                                    //skip
                                    Application.Current.Properties["skippedVersion"] = appVersionInfo.latestVersion;
                                    // Saving the skipped version keeps this prompt from appearing
                                    // again for the same latest version.
                                    await Application.Current.SavePropertiesAsync();
                                }
                            }                            
                        }
                        
                    }catch(Exception e) {}  
                }
                
                
                // Clears earlier search results, logs a login analytics event, then navigates to
                // the main page.
                App.Instance.SearchResults = null;
                App.Instance.FirebaseAnalyticsService.SendEvent("login", new Dictionary<string, string> { { "screen_name", "cs_login" } });
                await _navigationService.NavigateAsync(Constants.MainPage);
            }
        }

        /// <summary>
        /// Compares numerically by component, so "1.9" is less than "1.10". Version.Parse needs two
        /// to four numeric parts, so a value like "1" fails; that failure is rethrown with both
        /// strings in the message.
        /// </summary>
        public bool IsVersionLessCompareTo(string v1, string v2)
        {
            try
            {
                Version a = Version.Parse(v1);
                Version b = Version.Parse(v2);
                return (a.CompareTo(b) < 0);
            }
            catch (Exception e)
            {
                throw new Exception($"Error comparing during Bundle version={v1} and lastest/minimum version={v2} .", e);
            }
            
        }

        /// <summary>
        /// Clears the busy state and sign-in flag first, waits for Logout to finish, and only then
        /// shows the status message.
        /// </summary>
        internal async Task ValidateUser(string message)
        {
            LoggingIn = false;
            App.AuthenticationProvider.SignedInState = false;
            await App.AuthenticationProvider.Logout();
            await _dialogService.DisplayAlertAsync("User Status", message, AppResource.OK);
        }       

        /// <summary>
        /// Used by RegisterCommand and by the "newuser" case; the navigation task is not awaited.
        /// </summary>
        void NavigateToUserResgistration()
        {
            _navigationService.NavigateAsync(Constants.RegisterPage);
        }
        /// <summary>
        /// The dialog is kept on App.Instance. Existing popups, such as the terms-of-use dialog,
        /// are removed first so that only this dialog is shown.
        /// </summary>
        internal async Task NoInternetAvailable()
        {
            App.Instance.NoInternetDialog = new NoInternetDialogPage();
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
            }
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(App.Instance.NoInternetDialog);
        }

        /// <summary>
        /// The subscription lasts while this page is displayed; OnNavigatedFrom removes it.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            App.Instance.CurrentView = ActiveView.Login;
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Subscribe(TriggerPushDialogOnMainPage);
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Removes the handler so that a notification tapped after leaving this page is not
            // handled here.
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Unsubscribe(TriggerPushDialogOnMainPage);
        }

        /// <summary>
        /// Runs at most once per subscription because it unsubscribes itself. It then waits for the
        /// "DeviceLoadComplete" message and republishes the same notification, so another
        /// subscriber can show it; since this handler is already detached, the republish cannot
        /// loop back here.
        /// </summary>
        void TriggerPushDialogOnMainPage(PushNotificationModel notification)
        {
            // This event is triggered when user clicks notification in notifications tray
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Unsubscribe(TriggerPushDialogOnMainPage);
            //open notification dialog when the app is in foreground
            MessagingCenter.Subscribe<Object>(this, "DeviceLoadComplete", (sender) =>
            {
                // The inner unsubscribe ensures a later "DeviceLoadComplete" message does not
                // publish the notification again.
                Device.BeginInvokeOnMainThread(() => {
                    MessagingCenter.Unsubscribe<Object>(this, "DeviceLoadComplete");
                    App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Publish(notification);
                });
            });
        }

    }
}
