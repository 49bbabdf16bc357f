/*
 * Shows alarms in a popup, split into three segments by a one-letter type code, with each segment
 * title carrying its alarm count. AddAlarmList must run before counting or filtering, since both
 * read the Alarms property. Choosing a segment calls FilterAlarmList, which replaces the list's
 * item source with the matching alarms. Taps on the background do not close the popup.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FenneTor.Animations;
using FenneTor.Model;
using FenneTor.Resx;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmDetailsDialogPage
    {
        public AlarmDetailsDialogPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            DoneBtn.Text = AppResource.OK;
            AlarmAlertsLbl.Text = AppResource.detail_AlarmsAlerts;
            // The localized period label is shown wrapped in parentheses.
            LastHrsLbl.Text = $"({AppResource.detail_Last7Days})";
        }

        public void AddAlarmList(List<AlarmModelCellView> alarms)
        {
            Alarms = alarms;
            // Change Selection to Active Alarms selected
            SegControl.SelectedIndex = 0;
            // The title order must match the indexes mapped in Handle_ValueChanged. For example,
            // with two alarms coded "D", the first title is the device resource text followed by
            // "(2)".
            var segmentTitles = new List<string> {
                $"{AppResource.popup_Device}({AlarmCount(AlarmType.Device)})",
                $"{AppResource.popup_Threshold}({AlarmCount(AlarmType.Threshold)})",
                $"{AppResource.popup_Diagnostics}({AlarmCount(AlarmType.Diagnostics)})"
            };
            SegControl.ItemsSource = segmentTitles;

            // Each analytics value is a full segment title, count included, not a bare number.
            App.Instance.FirebaseAnalyticsService.SendEvent("screen_view", new Dictionary<string, string>()
            {
                {"screen_name", "cs_alarm_active" },
                {"DeviceAlarm", segmentTitles[0] },
                {"ThresholdAlarm", segmentTitles[1] },
                {"DiagnosticsAlarm", segmentTitles[2] }
            });
        }

        /// <summary>
        /// Counts alarms whose code is "D", "T" or "G", or returns the whole list size for All. Any
        /// other enum value returns "0". Alarms must already be set.
        /// </summary>
        public string AlarmCount(AlarmType t)
        {
            var retVal = "0";
            switch (t)
            {
                case AlarmType.Device:
                    retVal = Alarms.Count(x => x.AlarmType == "D").ToString();
                    break;
                case AlarmType.Threshold:
                    retVal = Alarms.Count(x => x.AlarmType == "T").ToString();
                    break;
                case AlarmType.Diagnostics:
                    retVal = Alarms.Count(x => x.AlarmType == "G").ToString();
                    break;
                case AlarmType.All:
                    retVal = Alarms.Count.ToString();
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// With All, the item source becomes the Alarms list itself rather than a filtered copy.
        /// </summary>
        public void FilterAlarmList(AlarmType t)
        {
            var retVal = new List<AlarmModelCellView>();
            switch (t)
            {
                case AlarmType.Device:
                    retVal = Alarms.Where(x => x.AlarmType == "D").ToList();
                    break;
                case AlarmType.Threshold:
                    retVal = Alarms.Where(x => x.AlarmType == "T").ToList();
                    break;
                case AlarmType.Diagnostics:
                    retVal = Alarms.Where(x => x.AlarmType == "G").ToList();
                    break;
                case AlarmType.All:
                    retVal = Alarms;
                    break;
            }
            // A null result can only come from All when Alarms is null. In that case the list
            // keeps its previous items.
            if (retVal != null)
            {
                AlarmList.ItemsSource = retVal;
            }
            else
            {
                retVal = new List<AlarmModelCellView>();
            }
        }

        private void OnClose(object sender, System.EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Returning false keeps the popup open when the background is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        // Segcontrol will call this.
        private void Handle_ValueChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // Only indexes 0 to 2 map to a filter. Any other index leaves the list unchanged, and
            // no segment selects All.
            switch(e.Index)
            {
                case 0:
                    FilterAlarmList(AlarmType.Device);
                    break;
                case 1:
                    FilterAlarmList(AlarmType.Threshold);
                    break;
                case 2:
                    FilterAlarmList(AlarmType.Diagnostics);
                    break;
                default:
                    break;
            }
        }

        public List<AlarmModelCellView> Alarms { get; set; }
        public ObservableCollection<SfSegmentItem> SegmentItems { get; set; }
    }
}
