/*
 * Each time the page appears it sets its localized title, tries a silent sign-in and asks its view
 * model to log out if still signed out. On iOS it adjusts the top padding whenever the safe-area
 * insets change.
 */
using System;
using FenneTor.Resx;
using FenneTor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SectionsPage : ContentPage
    { 
        public SectionsPage()
        {
            InitializeComponent();  
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            UpdateLanguage();

            // The binding context must already be a SectionsPageViewModel, because any other type
            // makes this cast throw.
            var vm = (SectionsPageViewModel)BindingContext;
            await App.AuthenticationProvider.LoginSilentAsync();
            if (!App.AuthenticationProvider.SignedInState)
            {
                await vm.Logout();
            }     
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        private void UpdateLanguage()
        {
            TitleLbl.Text = AppResource.sectionDetails_Title;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "SafeAreaInsets")
            {
                CheckSafeArea();
            }
        }

        private void CheckSafeArea()
        {
            var safeArea = this.On<iOS>().SafeAreaInsets();
            var padding = Padding;
            // A top inset above 20, such as 44, sets the top padding to 10 and keeps the other
            // sides; an inset of 20 or less leaves the padding unchanged.
            if (safeArea.Top > 20)
                Padding = new Thickness(padding.Left, 10, padding.Right, padding.Bottom);
        }
    }
}
