/*
 * A popup that shows the image at the given path, labels its button from localized resources, and
 * closes when that button is pressed.
 */
using FenneTor.Resx;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageDialogPage : PopupPage
    {
        public ImageDialogPage(string ImagePath)
        {
            InitializeComponent();
            // The string converts implicitly to an ImageSource, so a file path or an absolute URI
            // both load.
            chillerImage.Source = ImagePath;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            DoneBtn.Text = AppResource.OK;
        }

        void OnClose(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the background is tapped.
            return false;
        }
    }
}
