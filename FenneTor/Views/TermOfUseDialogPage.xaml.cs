/*
 * Shows the privacy policy from Constants.PrivacyPolicy in a modal popup web view, with a spinner
 * that shows while pages load. Accepting sets TermsofUse on the login view model and closes the
 * popup. Closing only closes it.
 */
using FenneTor.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermOfUseDialogPage : Rg.Plugins.Popup.Pages.PopupPage
    {

        public TermOfUseDialogPage()
        {
            InitializeComponent();
            webview.Source = Constants.PrivacyPolicy;
            progress.IsVisible = true;
            progress.IsRunning = true;
        }

        private void OnClose(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so back cannot dismiss the
            // popup.
            return true;
        }
        /// <summary>
        /// BindingContext must be a LoginPageViewModel, or the cast throws InvalidCastException
        /// before the popup closes.
        /// </summary>
        private void OnAccept(object sender, EventArgs e)
        {
            ((LoginPageViewModel)BindingContext).TermsofUse = true;
            PopupNavigation.Instance.PopAsync(true);
        }
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        /// <summary>
        /// Runs for every navigation, including followed links, so the spinner returns until
        /// webOnEndNavigating hides it.
        /// </summary>
        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            progress.IsVisible = true;
            progress.IsRunning = true;
        }

        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            progress.IsVisible = false;
            progress.IsRunning = false;
        }
    }
}
