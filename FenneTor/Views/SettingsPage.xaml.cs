/*
 * Code-behind for a Xamarin.Forms settings page that preselects the unit and language pickers from
 * the app's stored values and passes picker changes to a SettingsPageViewModel. Each time the page
 * appears, it refreshes the localized label texts, silently re-checks the user's sign-in and logs
 * out through the view model if the user is not signed in. It also colours the mobile number entry
 * by whether the text matches a regex, and adjusts padding and margin when the iOS safe-area
 * insets change. Several members cast BindingContext to SettingsPageViewModel, so the page's
 * binding context must be that type.
 */
using FenneTor.Resx;
using FenneTor.ViewModels;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace FenneTor.Views
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            // IndexOf returns -1 when the stored value is not one of the picker items, which
            // leaves the picker with no selection.
            this.UnitsPicker.SelectedIndex = UnitsPicker.Items.IndexOf(App.Instance.GetAppUnit());
            this.LanguagePicker.SelectedIndex = LanguagePicker.Items.IndexOf(App.Instance.GetAppLanguage());
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Labels are refreshed before the awaited login, so they update even while the silent
            // sign-in is still pending.
            UpdateLanguage();
            var vm = (SettingsPageViewModel)BindingContext;

            //This code checks the user credential each time the page appears
            await App.AuthenticationProvider.LoginSilentAsync();
            // If the silent login leaves the user signed out, the view model's Logout runs.
            if (!App.AuthenticationProvider.SignedInState)
            {
                await vm.Logout();
            }
        }

        /// <summary>
        /// Both pickers share this handler, and comparing the sender against each field decides
        /// which view-model property receives the selected item.
        /// </summary>
        void Handle_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            if (picker == UnitsPicker)
            {
                ((SettingsPageViewModel)this.BindingContext).Unit = (string)this.UnitsPicker.SelectedItem;
            }

            if (picker == LanguagePicker)
            {
                ((SettingsPageViewModel)this.BindingContext).Language = (string)this.LanguagePicker.SelectedItem;
            }
        }

        private void UpdateLanguage()
        {
            TitleLbl.Text = AppResource.settings_Title;
            UnitLbl.Text = AppResource.settings_Unit;
            LanguageLbl.Text = AppResource.settings_Language;
            LogoutBtn.Text = AppResource.settings_Logout;
            MobileLbl.Text = AppResource.mobileNumber;
            SaveBtn.Text = AppResource.settings_Save;
            CountryCodeLbl.Text = $"{AppResource.countryCode}\n +1";
            SubscriberNoLabel.Text = $"{AppResource.mobileNumber}\n  5555550123";
            var vm = (SettingsPageViewModel)this.BindingContext;
            VersionLbl.Text = vm.Version;
            NameTitleLbl.Text = AppResource.settings_Name;
            // NameLbl is only written when a user is present; otherwise it keeps its previous
            // text.
            if (App.AuthenticationProvider.AuthUser != null)
                NameLbl.Text = App.AuthenticationProvider.AuthUser.Identity.Name;
        }

        private void OnMobileTextChanged(object sender, TextChangedEventArgs e)
        {
            var userNumber = MobileEntry.Text;
            var pattern = Constants.PhoneFormatRegex;
            // Null or empty text skips the check, so the entry keeps whatever colour it was last
            // given.
            if (!string.IsNullOrEmpty(MobileEntry.Text))
            {
                if (Regex.IsMatch(userNumber, pattern))
                {
                    ((Entry)sender).TextColor = Color.FromHex(Constants.RegularColor);
                    return;
                }
                ((Entry)sender).TextColor = Color.Red;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The localized strings are reapplied on leaving as well as on appearing.
            this.UpdateLanguage();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Safe-area adjustments run only when the SafeAreaInsets property raises a change.
            if (propertyName == "SafeAreaInsets")
            {
                this.CheckSafeArea();
                //Code for Bottom margin in last row of menu.
                var bottom = this.VersionLbl.Margin;
                // Only the bottom value of the margin changes, to 8; the other sides keep their
                // values.
                bottom.Bottom = 8;
                this.VersionLbl.Margin = bottom;
            }
        }
        private void CheckSafeArea()
        {
            var safeArea = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
            var mypadding = this.Padding;
            // Only a top inset above 20 changes anything: an inset of 44 sets the top padding to
            // 10 and keeps the other sides, while an inset of 20 leaves the padding unchanged.
            if (safeArea.Top > 20)
            {
                this.Padding = new Thickness(mypadding.Left, 10, mypadding.Right, mypadding.Bottom);
            }
        }
    }
}
