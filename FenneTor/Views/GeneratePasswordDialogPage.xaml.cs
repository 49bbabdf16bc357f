using Rg.Plugins.Popup.Pages;
using FenneTor.Resx;

namespace FenneTor.Views
{
    public partial class GeneratePasswordDialogPage : PopupPage
    {
        public GeneratePasswordDialogPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The message is read from resources each time the popup is shown.
            PasswordLbl.Text = AppResource.password_GeneratePassword;
        }

        /// <summary>
        /// Tapping outside must not dismiss the popup while the password is still being generated.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false; // TRUE = closed...
        }

        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return true;
        }
    }
}
