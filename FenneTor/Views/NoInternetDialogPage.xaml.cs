/*
 * Shows a localized no-internet notice in a popup; OnClose pops the topmost popup off the shared
 * popup stack, and background taps keep the base class behavior.
 */
using FenneTor.Resx;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoInternetDialogPage : PopupPage
    {
        public NoInternetDialogPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Texts are reassigned each time the popup appears, rather than once in the
            // constructor.
            DoneBtn.Text = AppResource.OK;
            NoInternetDescLbl.Text = AppResource.Popup_NoConnection;
            NoInternetLbl.Text = AppResource.Popup_NoInternet;
        }

        private void OnClose(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }
    }
}
