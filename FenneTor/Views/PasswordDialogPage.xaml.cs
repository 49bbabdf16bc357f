/*
 * Shows a popup with the result of a password request held by a late-bound view model: the
 * password when its error code is zero, otherwise the error code. The constructor stores the model
 * and an optional header. OnAppearing fills the labels and styles, and the buttons call back into
 * the model before closing the popup.
 */
using System;
using FenneTor.Resx;
using FenneTor.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordDialogPage : PopupPage
    {
        /// <summary>
        /// Dynamic, so PasswordModelObject, Retry and NavigatBack are bound at run time; a model
        /// lacking them throws when used.
        /// </summary>
        private dynamic vm;
        private string titleHeader;
        public PasswordDialogPage(dynamic model, string header = null)
        {
            vm = model;
            titleHeader = header;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            string text;
            string message;
            if (vm.PasswordModelObject.ErrorCode == 0)
            {
                text = AppResource.password_Password;
                message = vm.PasswordModelObject.Password;
                AddDeviceDialog.Style = (Style)App.Current.Resources["passwordLabel"];
            }
            else
            {
                text = AppResource.password_Input_Error;
                // An error code of 3 appends "3" to the localized prefix.
                message = AppResource.password_ErrorCode + vm.PasswordModelObject.ErrorCode;
                AddDeviceDialog.Style = (Style)App.Current.Resources["cellHeader"];
            }

            // For a DeviceDetailsPageViewModel only the single OK footer shows, and the title
            // becomes the header passed in, which is null if none was given.
            if (vm is DeviceDetailsPageViewModel)
            {
                singleFooterStack.IsVisible = true;
                footerStack.IsVisible = false;
                text = titleHeader;
            }

            AddUnitLbl.Text = text;
            AddDeviceDialog.Text = message;
            YesBtn.Text = AppResource.OK;
            NoBtn.Text = AppResource.Retry;
            SingleYesBtn.Text = AppResource.OK;
        }

        private void OnNo(object sender, EventArgs e)
        {
            vm.Retry();
            PopupNavigation.Instance.PopAsync();
        }

        private async void OnYes(object sender, EventArgs e)
        {
            // The model's navigation runs before the popup is removed.
            vm.NavigatBack();
            await PopupNavigation.Instance.PopAsync();
        }

        protected override bool OnBackgroundClicked()
        {
            // Prevent close when clicked outside popup
            return false;
        }
    }
}
