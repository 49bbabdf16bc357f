// Stand-in for Xamarin.Forms.Platform.Android.FormsApplicationActivity: hosts the Forms Application on the headless platform.
using System.Linq;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        Application application;
        Page shown;

        /// <summary>Starts the app, then keeps the top page (last modal, else MainPage) told when it appears and disappears.
        /// A page that appears counts as drawn (IsPlatformEnabled), so its DisplayAlert calls reach the screen.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
            PhoneScreen.Attach();
            application.PageAppearing += (sender, page) => page.IsPlatformEnabled = true;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowTopPage();
            };
            application.ModalPushed += (sender, e) => ShowTopPage();
            // As after Android's pop animation: the page below appears once the popping code has run on.
            application.ModalPopped += (sender, e) => Device.BeginInvokeOnMainThread(ShowTopPage);
            application.SendStart();
            ShowTopPage();
        }

        void ShowTopPage()
        {
            var main = application.MainPage;
            var top = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            if (top == shown)
                return;
            shown?.SendDisappearing();
            shown = top;
            top?.SendAppearing();
        }
    }
}
