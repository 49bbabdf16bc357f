/*
 * Shows a localized loading message in a popup that neither a background tap nor the back button
 * can dismiss.
 */
using FenneTor.Resx;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingDialogPage : PopupPage
    {
        public LoadingDialogPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            UpdateDeviceLbl.Text = AppResource.popup_Loading;
        }
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
        protected override bool OnBackButtonPressed()
        {
            // True marks the back press handled, so it cannot close the popup.
            return true;
        }
    }
}
