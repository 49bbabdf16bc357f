/*
 * Shows a popup error dialog whose button and labels get localized OK, try-later and error texts
 * each time it appears; OnClose dismisses every open popup.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorDialogPage
    {
	    public ErrorDialogPage ()
	    {
            InitializeComponent ();
	    }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Texts are reassigned from the resource strings on every appearance.
            DoneBtn.Text = Resx.AppResource.OK;
            NoInternetDescLbl.Text = Resx.AppResource.TryLater;
            NoInternetLbl.Text = Resx.AppResource.Error;
        }

        void OnClose(object sender, EventArgs e)
        {
            // Pops the whole popup stack with animation, not only this dialog.
            PopupNavigation.Instance.PopAllAsync(true);
        }

        protected override bool OnBackgroundClicked()
        {
            // Taps outside the dialog keep the base popup behaviour.
            return base.OnBackgroundClicked();
        }
    }
}
