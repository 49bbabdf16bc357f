/*
 * A popup that lists alarm history entries handed in by the caller, fills its labels with
 * localized text each time it appears, and logs a screen-view analytics event with the entry
 * count.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using FenneTor.Model;
using System.Collections.Generic;
using Xamarin.Forms;
using FenneTor.Resx;

namespace FenneTor
{
    public partial class AlarmHistoryDialogPage : PopupPage
    {
        public List<AlarmHistoryCellView> Alarms { get; set; }

        public AlarmHistoryDialogPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DoneBtn.Text = AppResource.OK;
            AlarmAlertsLbl.Text = AppResource.detail_AlarmsAlertsHistory;
            LastHrsLbl.Text = "(" + AppResource.detail_Last7Days + ")";
        }

        /// <summary>
        /// Binds the given list to the view, then sends the event; a null list would throw at
        /// Alarms.Count.
        /// </summary>
        public void AddAlarmList(List<AlarmHistoryCellView> alarms)
        {
            Alarms = alarms;
            AlarmHistoryList.ItemsSource = Alarms;
            App.Instance.FirebaseAnalyticsService.SendEvent("screen_view", new Dictionary<string, string>
            {
                {"screen_name", "cs_alarms_history"},
                { "Alarms", Alarms.Count.ToString()}
            });

        }

        void OnClose(object sender, System.EventArgs e)
             => PopupNavigation.Instance.PopAsync(true);


        /// <summary>
        /// Returning false keeps the popup open when the user taps outside it.
        /// </summary>
        protected override bool OnBackgroundClicked() => false;
    }
}
