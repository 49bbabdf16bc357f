/*
 * Drives a sign-up screen. On arrival it loads the list of organizations from the REST service and
 * then logs out the current user. The register command validates the form, checks connectivity,
 * sends the registration and reports the outcome in an alert. Both network calls share one loading
 * popup kept on App.Instance, which is pushed before the call and popped after it. When the device
 * is offline, a no-internet popup replaces any open popups. The form data lives in one
 * UserRegistrationModel bound by the view, and validation fills in IsExternal, Login and EntityId
 * just before sending.
 */
using FenneTor.Model;
using FenneTor.Resx;
using FenneTor.Views;
using Prism.AppModel;
using Prism.Commands;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenneTor.ViewModels
{
   public class RegisterPageViewModel : ViewModelBase,Prism.Navigation.INavigationAware
    {
        #region Fields
        private Prism.Navigation.INavigationService _navigationService;
        private Prism.Services.IPageDialogService _dialogService;
        /// <summary>
        /// Created once in the constructor and edited in place by bindings. The UserRegistration
        /// setter can replace it without raising change notification.
        /// </summary>
        private UserRegistrationModel userRegistrationModel;
        private UserEntity selectedEntity;
        private ObservableCollection<UserEntity> entityList;
        /// <summary>
        /// Backs IsInternalUserChecked. Validation stores the negation of this value in
        /// UserRegistration.IsExternal.
        /// </summary>
        private bool _userCheckbox;
        #endregion
        #region Commands
        public DelegateCommand NavigateBackCommand { get; set; }
        public DelegateCommand RegisterCommand { get; set; }
        public DelegateCommand DeleteAccountCommand { get; set; }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand LaunchWebsiteCommand { get; set; }

        #endregion
        #region Ctors
        public RegisterPageViewModel(Prism.Navigation.INavigationService navigationService, Prism.Services.IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;

            userRegistrationModel = new UserRegistrationModel();
            NavigateBackCommand = new DelegateCommand(NavigatBack);
            // The lambda wraps the async RegisterUser so DelegateCommand receives a plain action.
            // The command returns before the registration finishes.
            RegisterCommand = new DelegateCommand(async () => { await RegisterUser(); });
            App.Instance.FirebaseAnalyticsService.SendEvent("screen_view", new System.Collections.Generic.Dictionary<string, string>
            {
                { "screen_name","cs_sign_up"}
            });
        }
        #endregion

        #region Methods
        /// <summary>
        /// A new dialog instance is made on every call. Any open popups, including the loading
        /// dialog, are popped first so the no-internet page ends up alone on the popup stack.
        /// </summary>
        internal async Task NoInternetAvailable()
        {
            App.Instance.NoInternetDialog = new NoInternetDialogPage();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            await PopupNavigation.Instance.PushAsync(App.Instance.NoInternetDialog, true);
        }

        public async Task RegisterUser()
        {
            // ValidRegisterForm shows its own alert for the first failing field, so nothing more
            // is shown here when it returns false.
            if (await ValidRegisterForm())
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                   
                    // The loading dialog is created lazily and then reused by every later call
                    // here and in GetEntities.
                    if (App.Instance.LoadingDialog == null)
                    {
                        App.Instance.LoadingDialog = new LoadingDialogPage();
                    }
                    await PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog, true);
                  
                    // The result has three cases. Null shows the generic try-later alert, an empty
                    // string means success, and any other text is shown to the user as the error
                    // message.
                    var result = await App.Instance.RestService.RegisterUser(this.UserRegistration);
                    // Popped whether the call succeeded or not, before any alert is displayed.
                    await PopupNavigation.Instance.PopAsync(true);
                    if (result != null)
                    {
                        if(string.IsNullOrEmpty(result))
                        {
                            await _dialogService.DisplayAlertAsync("Success!", "Registration Complete. You will be notified through email once admin approves.",
                                        AppResource.OK);
                            App.Instance.FirebaseAnalyticsService.SendEvent("sign_up", new System.Collections.Generic.Dictionary<string, string>
                            {
                                { "screen_name","cs_sign_up"}
                            });
                            // After a successful registration, the user is sent back to the
                            // previous page.
                            NavigatBack();
                        }
                        else
                        {
                            await _dialogService.DisplayAlertAsync(AppResource.Error, result, AppResource.OK);
                        }
                    }
                    else
                    {
                        await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater,
                                     AppResource.OK);
                    }
                }
                else
                {
                    await NoInternetAvailable();
                }
            }
        }

        public async Task GetEntities()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                
                if (App.Instance.LoadingDialog == null)
                {
                    App.Instance.LoadingDialog = new LoadingDialogPage();
                }
                await PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog, true);
                var result = await App.Instance.RestService.GetEntityList();
                await PopupNavigation.Instance.PopAsync(true);
                // A failed call or missing data shows the try-later alert and leaves the page. No
                // organization could be chosen without this list, and ValidRegisterForm requires
                // one.
                if (result.Success && result.Data != null)
                {
                    // Data is cast to List<UserEntity>, so any other runtime type would throw at
                    // this point.
                    EntityList = new ObservableCollection<UserEntity>((System.Collections.Generic.List<UserEntity>)result.Data);
                }
                else
                {
                    await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater,
                                    AppResource.OK);
                    NavigatBack();
                }
            }
            else
            {
                await NoInternetAvailable();
            }
        }

        /// <summary>
        /// GoBackAsync is started but not awaited, so callers continue immediately.
        /// </summary>
        private void NavigatBack()
        {
            _navigationService.GoBackAsync();
        }
        #endregion

        #region Overrides
        public override async void OnNavigatedTo(Prism.Navigation.INavigationParameters parameters)
        {
            // The entity list loads first. The current view is set and Logout runs only after that
            // load, and any alert it raises, has completed.
            await GetEntities();
            App.Instance.CurrentView = ActiveView.Register;
            await App.AuthenticationProvider.Logout();
        }

        #endregion

        #region Properties
        public UserEntity SelectedEntity
        {
            get
            {
                return selectedEntity;
            }
            set
            {
                SetProperty(ref selectedEntity, value);
            }
        }
        public ObservableCollection<UserEntity> EntityList
        {
            get
            {
                return entityList;
            }
            set
            {
                SetProperty(ref entityList, value);
            }
        }

        /// <summary>
        /// The setter bypasses SetProperty, so assigning a new model does not notify bindings.
        /// </summary>
        public UserRegistrationModel UserRegistration
        {
            get
            {
                return userRegistrationModel;
            }set
            {
                userRegistrationModel = value;
            }
        }
        public bool IsInternalUserChecked
        {
            get
            {
                return _userCheckbox;
            }
            set
            {
                SetProperty(ref _userCheckbox, value);
            }
        }

        #endregion

        #region Privates
        /// <summary>
        /// Checks run in a fixed order: names, email, internal login, role, country, then
        /// organization. The first failure shows one alert and returns false. On success the method
        /// also fills in Login and EntityId on the model.
        /// </summary>
        private async Task<bool> ValidRegisterForm()
        {
            string EmailPattern = @"^\S+@\S+\.\S+$";
            // Set before the checks so the login rule below uses the current checkbox state. It
            // stays set even when validation fails.
            UserRegistration.IsExternal = !IsInternalUserChecked;
            if (string.IsNullOrEmpty(UserRegistration.FirstName))
            {
                await _dialogService.DisplayAlertAsync(AppResource.Error, "Please provide valid first name.",
                            AppResource.OK);
                return false;
            }
            if (string.IsNullOrEmpty(UserRegistration.LastName))
            {
                await _dialogService.DisplayAlertAsync(AppResource.Error, "Please provide valid last name.",
                            AppResource.OK);
                return false;
            }
            // A null email becomes an empty string so IsMatch gets non-null input and reports a
            // mismatch instead of throwing.
            if (!Regex.IsMatch(UserRegistration.EmailAddress ?? string.Empty, EmailPattern, RegexOptions.IgnoreCase))
            {
                await _dialogService.DisplayAlertAsync(AppResource.Error, "Please provide valid email address.",
                            AppResource.OK);
                return false;
            }
            // Only internal users must give a login shaped like an email. External users skip this
            // check because their login is overwritten with the email address below.
            if (!UserRegistration.IsExternal && !Regex.IsMatch(UserRegistration.Login ?? string.Empty, EmailPattern, RegexOptions.IgnoreCase))
            {
                await _dialogService.DisplayAlertAsync(AppResource.Error, "Please provide valid Fabrikam Doamin Id.",
                            AppResource.OK);
                return false;
            }
      
            if (string.IsNullOrEmpty(UserRegistration.Role))
            {
                await _dialogService.DisplayAlertAsync(AppResource.Error, "Please provide access justification.",
                            AppResource.OK);
                return false;
            }

            if (string.IsNullOrEmpty(UserRegistration.Country))
            {
                await _dialogService.DisplayAlertAsync(AppResource.Error, "Please provide valid country name.",
                            AppResource.OK);
                return false;
            }

            if (SelectedEntity == null)
            {
                await _dialogService.DisplayAlertAsync(AppResource.Error, "Please provide valid organization name.",
                            AppResource.OK);
                return false;
            }

            if(UserRegistration.IsExternal)
            {
                // For external users the email address doubles as the login sent to the server.
                UserRegistration.Login = UserRegistration.EmailAddress;
            }
            // Copied only after every check has passed, so a failed validation leaves EntityId
            // unchanged.
            UserRegistration.EntityId = SelectedEntity.Id;
            return true;
        }
        #endregion
    }
}
