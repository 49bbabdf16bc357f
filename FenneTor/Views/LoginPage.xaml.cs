/*
 * Shows the terms-of-use popup whenever the login page appears and the bound LoginPageViewModel
 * has not yet accepted them, and pushes it only if one is not already on the popup stack. The
 * sign-in handler runs the same check first, so it reaches the authentication provider only once
 * TermsofUse is set. A successful sign-in goes to the view model, and a failed one shows an alert.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FenneTor.Resx;
using FenneTor.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ShowTermsOfUse();
        }

        /// <summary>
        /// The dialog gets this page's view model, because its ACCEPT sets TermsofUse on it.
        /// </summary>
        async Task<bool> ShowTermsOfUse()
        {
            // BindingContext must be a LoginPageViewModel, because any other type makes this cast
            // throw.
            var vm = (LoginPageViewModel)BindingContext;
            if (vm.TermsofUse)
            {
                return false;
            }
            if (!PopupNavigation.Instance.PopupStack.OfType<TermOfUseDialogPage>().Any())
            {
                await PopupNavigation.Instance.PushAsync(new TermOfUseDialogPage { BindingContext = vm });
            }
            // This is also true when the dialog was already open, so OnSignIn stops in either
            // case.
            return true;
        }

        async void OnSignIn(object sender, EventArgs e)
        {
            // Sign-in waits until the terms of use are accepted.
            if (await ShowTermsOfUse())
            {
                return;
            }
            var vm = (LoginPageViewModel)BindingContext;
            if (await App.AuthenticationProvider.SignInAsync())
            {
                await vm.SuccessfulLogin(false);
            }
            else
            {
                await DisplayAlert(AppResource.Error, AppResource.azure_AuthError, AppResource.OK);
            }
        }
    }
}
