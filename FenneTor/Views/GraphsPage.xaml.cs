/*
 * Each time it appears, the page resets its two label texts from localized resources, tries a
 * silent sign-in and logs out through its GraphsPageViewModel if the user is still signed out.
 * Chart axis labels are parsed as "ddMMM" in zh-Hans culture and reformatted when language
 * conversion applies. On iOS, top padding drops to 10 when the safe-area top inset exceeds 20.
 */
using System;
using FenneTor.Resx;
using FenneTor.ViewModels;
using Prism.Navigation;
using System.Globalization;
using Syncfusion;
using Syncfusion.SfChart.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphsPage : ContentPage
    {
        public GraphsPage()
        {
            InitializeComponent();
        }

        #region OnAppearing Method
        /// <summary>
        /// Method for page appearing
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The cast throws if BindingContext is not a GraphsPageViewModel; it runs before the
            // sign-in await.
            var vm = (GraphsPageViewModel)BindingContext;
            ExpressionTypeLbl.Text =  AppResource.graphs_Expression;
            MetricTypeLbl.Text =  AppResource.graphs_MaxReported;
            await App.AuthenticationProvider.LoginSilentAsync();
            if (!App.AuthenticationProvider.SignedInState)
            {
                await vm.Logout();
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Handles the Label created for Graph
        /// </summary>
        private void Handle_LabelCreated(object sender, ChartAxisLabelEventArgs e)
        {
            if (App.Instance.CheckForLanguageConversion())
            {
                string dateFormat = "ddMMM";
                // ParseExact throws a FormatException for any label that does not match "ddMMM" in
                // zh-Hans.
                e.LabelContent = DateTimeHelper.DayFormat(DateTime.ParseExact(e.LabelContent, dateFormat, new CultureInfo("zh-Hans")));
            }
        }

        #region  Notch Display Handling
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "SafeAreaInsets")
                CheckSafeArea();
        }
        void CheckSafeArea()
        {
            var safeInsets = On<iOS>().SafeAreaInsets();
            var currentPagePadding = Padding;
            // Only the top padding changes, and insets of 20 or less leave the padding as it is.
            if (safeInsets.Top > 20)
            {
                Padding = new Thickness(currentPagePadding.Left, 10, currentPagePadding.Right, currentPagePadding.Bottom);
            }
        }

        #endregion
        #endregion

    }
}
