/*
 * Popup showing a localized updating message that cannot be dismissed by tapping outside or
 * pressing back.
 */
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateDialogPage : PopupPage
    {
        public UpdateDialogPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            UpdateDeviceLbl.Text = Resx.AppResource.dashboard_Updating;
        }

        /// <summary>
        /// Returning false keeps the popup open when the area around it is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so nothing closes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
