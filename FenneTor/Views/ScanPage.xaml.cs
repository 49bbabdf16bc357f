/*
 * Runs a QR scanning page. On appearing it sets localized label texts, attempts a silent sign-in,
 * logs the view model out if sign-in failed, and then configures and starts the scanner. On
 * disappearing it stops scanning. It also trims the top padding when iOS reports a tall top safe
 * area.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using FenneTor.Resx;
using FenneTor.Helpers;
using System.Collections.Generic;
using ZXing.Mobile;
using ZXing;
using FenneTor.ViewModels;

namespace FenneTor.Views
{
    public partial class ScanPage : ContentPage
    {
        // Whether the page is on screen; the silent sign-in below may end after it has left.
        bool isShown;

        public ScanPage()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            isShown = true;

            UpdateLanguage();

            // The cast throws if BindingContext holds another type, so the view model must be
            // bound before the page appears.
            var vm = (ScanPageViewModel)BindingContext;
            await App.AuthenticationProvider.LoginSilentAsync();
            if (App.AuthenticationProvider.SignedInState == false)
            {
                // Scanner setup still runs after logout, and how far it goes depends only on
                // isShown.
                await vm.Logout();
            }
            // Options are assigned before IsScanning is set below, so scanning starts with the
            // back camera and QR codes only, and only while the page is still shown.
            ScannerView.Options = new MobileBarcodeScanningOptions
            {
                UseFrontCameraIfAvailable = false,
                AutoRotate = false,
                PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE }
            };

            ScanOverlay.TopText = AppResource.password_ScanQR;
            ScannerView.IsScanning = isShown;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            isShown = false;
            // Clearing isShown first means a sign-in that finishes later sets IsScanning to false
            // instead of restarting the camera.
            ScannerView.IsScanning = false;
        }

        void UpdateLanguage()
        {
            TitleLbl.Text = AppResource.password_Title;
            SubmitButton.Text = AppResource.password_Submit;
            OrLbl.Text = AppResource.password_OR;
            EnterCodeLbl.Text = AppResource.password_EnterCode;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "SafeAreaInsets")
            {
                CheckSafeArea();
            }
        }

        void CheckSafeArea()
        {
            var safeInsets = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
            var pad = Padding;

            // For example, a top inset of 44 sets the top padding to 10 and keeps the other sides.
            // An inset of 20 or less leaves the padding unchanged.
            if (safeInsets.Top > 20)
            {
                Padding = new Thickness(pad.Left, 10, pad.Right, pad.Bottom);
            }
        }
    }
}
