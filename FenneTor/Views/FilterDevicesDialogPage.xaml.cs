/*
 * Shows a popup where the user picks a device filter for the main page's search results. On
 * appearing, it sets localized label texts and count colors, and fills each count from
 * App.Instance.SearchResults through GetCount. It also highlights the card whose lowercased
 * DeviceFilter name matches the view model's SelectedFilter. Tapping a card toggles that filter on
 * the shared view model, closes the popup and then asks the view model to filter again with its
 * current search text.
 */
using System;
using System.Linq;
using FenneTor.Resx;
using FenneTor.ViewModels;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterDevicesDialogPage : PopupPage
    {
        /// <summary>
        /// The view model shared with the calling page: its SelectedFilter is read to highlight a
        /// card and written when a card is tapped.
        /// </summary>
        MainPageViewModel vm;

        public FilterDevicesDialogPage(MainPageViewModel model)
        {
            vm = model;
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            NoBtn.Text = AppResource.Popup_Cancel;

            TitleLbl.Text = AppResource.dashboard_Chiller_Alarms_Alerts;
            AllLbl.Text = AppResource.dashboard_Chiller_Total;
            RunningLbl.Text = AppResource.dashboard_Chiller_Running;
            NotRunningLbl.Text = AppResource.dashboard_Chiller_NotRunning;
            AlertLbl.Text = AppResource.dashboard_Chiller_CriticalAlarm;
            NonAlertLbl.Text = AppResource.dashboard_Chiller_NonCriticalAlarm;
            OfflineLbl.Text = AppResource.dashboard_Chiller_Offline;
            InCommissionLbl.Text = AppResource.dashboard_Chiller_InCommission;
            StatusTitleLbl.Text = AppResource.dashboard_Chiller_Status;

            AlertCountLbl.TextColor = Color.FromHex(Constants.AlarmColor);
            NonAlertCountLbl.TextColor = Color.FromHex(Constants.NonCriticalAlarmColor);
            RunningCountLbl.TextColor = Color.FromHex(Constants.RunningColor);
            NotRunningCountLbl.TextColor = Color.FromHex(Constants.NotRunningColor);
            OfflineCountLbl.TextColor = Color.FromHex(Constants.OfflineColor);
            InCommissionCountLbl.TextColor = Color.FromHex(Constants.InCommissionColor);

            if (App.Instance.SearchResults != null)
            {
                AllCountLbl.Text = GetCount(Constants.DeviceFilter.AnyAlarm.ToString()).ToString();
                RunningCountLbl.Text = GetCount("ChillerRunning").ToString();
                // Opposite states reuse one status with value false: NotRunning is
                // ChillerRunning=false, Offline is ChillerOnline=false and NonCritical is
                // CriticalAlarm=false.
                NotRunningCountLbl.Text = GetCount("ChillerRunning", false).ToString();
                AlertCountLbl.Text = GetCount(Constants.DeviceFilter.CriticalAlarm.ToString()).ToString();
                NonAlertCountLbl.Text = GetCount(Constants.DeviceFilter.CriticalAlarm.ToString(), false).ToString();
                OfflineCountLbl.Text = GetCount("ChillerOnline", false).ToString();
                InCommissionCountLbl.Text = GetCount("ChillerInCommission").ToString();
            }

            string[] expectedValues = Enum.GetNames(typeof(Constants.DeviceFilter));
            for (int i = 0; i < expectedValues.Length; i++)
            {
                // Each DeviceFilter name maps to a BoxView named as its lowercase form plus
                // "card", for example CriticalAlarm to "criticalalarmcard"; every card is first
                // reset to white so that only the selected one stays blue.
                var card = containerGrid.FindByName<BoxView>(expectedValues[i].ToLower() + "card");
                card.BackgroundColor = Color.White;
                // SelectedFilter is compared against the lowercase enum name, and an empty
                // selection highlights no card.
                if (expectedValues[i].ToLower().Equals(vm.SelectedFilter) && !string.IsNullOrEmpty(vm.SelectedFilter))
                {
                    card.BackgroundColor = Color.FromHex(Constants.BlueColor);
                }
            }
        }

        /// <summary>
        /// Returns the StatusCount whose boolean StatusValue equals value for the status matched
        /// case-insensitively. Returns 0 when there are no results, no match or an exception.
        /// </summary>
        int GetCount(string status, bool value = true)
        {
            if (App.Instance.SearchResults != null)
            {
                try
                {
                    // If no status name matches, FirstOrDefault yields null and reading
                    // StatusValues throws; the catch logs this and the method returns 0.
                    var statusValues = App.Instance.SearchResults.Statuses.Where(i => i.StatusName.SafeToLower().Equals(status.ToLower())).FirstOrDefault().StatusValues;
                    if (statusValues != null && statusValues.Find(i => i.StatusValue.Equals(value)) != null)
                    {
                        // When several entries share the same boolean value, only the first one's
                        // count is returned.
                        return statusValues.Where(i => i.StatusValue.Equals(value)).FirstOrDefault().StatusCount;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return 0;
        }

        void OnNo(object sender, System.EventArgs e)
        {
            // Closes the popup and leaves the current filter unchanged.
            PopupNavigation.Instance.PopAsync();
        }

        async void SelectedFilter(object sender, System.EventArgs e)
        {

            // The tapped card's BindingContext carries its filter string.
            string filter = (sender as BoxView).BindingContext as string;
            // Tapping the card that is already selected clears the filter: with "running"
            // selected, tapping it again stores "".
            filter = vm.SelectedFilter != filter ? filter : "";
            vm.SelectedFilter = filter;
            // The popup is dismissed before the results are filtered again, so filtering runs
            // after the dialog has closed.
            await PopupNavigation.Instance.PopAsync();
            await vm.FilterResults(vm.SearchText, filter);
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open on outside taps, so only Cancel or a card
            // closes it.
            return false;
        }
    }
}
