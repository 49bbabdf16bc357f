/*
 * View model for a page that graphs historical metric series for the active device. It shows
 * either one metric passed in by the caller or every metric the device flags for its summary. On a
 * fresh navigation, OnNavigatingTo reads optional parameters and queues Refresh on the main
 * thread. Refresh rounds or converts each value, fixes units, can swap in Chinese names, and
 * appends the series to the collection the view binds to. While the page is shown it handles
 * push-notification and device-detail events from the app-wide event aggregator, and each handler
 * acts only when App.Instance.CurrentView is Graphs.
 */
using FenneTor.Events;
using FenneTor.Model;
using FenneTor.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenneTor.ViewModels
{
    public class GraphsPageViewModel : ViewModelBase, INavigationAware, INavigatedAware, INavigatingAware
    {
        public DelegateCommand NavigateBackCommand { get; set; }

        /// <summary>
        /// Starts as the historical-data resource text and is replaced by the built metric label in
        /// single-graph mode.
        /// </summary>
        private string metricTitle = Resx.AppResource.detail_HistoricalData;
        private INavigationService _navigationService = null;
        /// <summary>
        /// In single-graph mode this is the list from the navigation parameters, and its items are
        /// edited in place. Otherwise Refresh replaces it with a clone of the active device's list.
        /// </summary>
        private List<HistoricalDetailsModel> historicalDetailModels;
        /// <summary>
        /// Refresh only appends to this collection and never clears it.
        /// </summary>
        public ObservableCollection<GraphsHistoricalDetailsModel> GrpahsHistoricalDetails { get; set; }
        private bool _isSingleGraph;
        private Metric _selectedMetric;
        private GraphsHistoricalDetailsModel _graphsHistorical;

        public GraphsPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            NavigateBackCommand = new DelegateCommand(NavigatBack);
            GrpahsHistoricalDetails = new ObservableCollection<GraphsHistoricalDetailsModel>();
        }

        /// <summary>
        /// Acts only while this page is the current view, and only when DeviceId parses to a
        /// positive int. For example, "12" opens details for device 12, while "0", "-3" or "abc" do
        /// nothing.
        /// </summary>
        public async void ShowDeviceDetails(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Graphs)
            {
                if (int.TryParse(notification.DeviceId, out int id))
                {
                    if (id > 0)
                    {
                        // The new model carries only DeviceId and becomes the shared ActiveDevice
                        // before navigation starts.
                        DeviceDetailsModel device = new DeviceDetailsModel()
                        {
                            DeviceId = id
                        };
                        App.Instance.ActiveDevice = device;
                        await _navigationService.NavigateAsync(Constants.DetailsPage);
                    }
                }
            }
        }

        private void ShowPushAlarmDialog(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Graphs)
            {
                AlertPushNotificationDialogPage newDialog = new AlertPushNotificationDialogPage();
                newDialog.Notification = notification;
                // The push is marshalled to the main thread because popups are UI. The returned
                // task is not awaited.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.Instance.PushAsync(newDialog);
                });
            }
        }

        /// <summary>
        /// A new dialog replaces the shared App.Instance.NoInternetDialog. Any open popups are
        /// popped first, so it ends up the only popup on the stack.
        /// </summary>
        internal async Task NoInternetAvailable()
        {
            App.Instance.NoInternetDialog = new NoInternetDialogPage();
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
            await PopupNavigation.Instance.PushAsync(App.Instance.NoInternetDialog);
        }

        public async Task Logout()
        {
            // State is cleared only when the provider reports a successful logout. Otherwise
            // nothing changes and no navigation happens.
            if (await App.AuthenticationProvider.Logout())
            {
                App.AuthenticationProvider.SignedInState = false;

                App.Instance.GroupedDevices.Clear();

                await _navigationService.NavigateAsync(Constants.LoginPage);
            }
        }

        private void NavigatBack()
        {
            // The returned task is not awaited, so the command returns immediately.
            _navigationService.GoBackAsync();
        }

        public bool IsSingleGraph
        {
            get { return _isSingleGraph; }
            set { SetProperty(ref _isSingleGraph, value); }
        }

        public Metric SelectedMetric
        {
            get { return _selectedMetric; }
            set { SetProperty(ref _selectedMetric, value); }
        }

        public GraphsHistoricalDetailsModel graphsHistorical
        {
            get { return _graphsHistorical; }
            set { SetProperty(ref _graphsHistorical, value); }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Pairs with the subscriptions in OnNavigatedTo, so the handlers run only between
            // arriving at and leaving this page.
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Unsubscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Unsubscribe(ShowDeviceDetails);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Set before subscribing, so the CurrentView checks in both handlers pass for events
            // raised while this page is shown.
            App.Instance.CurrentView = ActiveView.Graphs;
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Subscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Subscribe(ShowDeviceDetails);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // Runs only on a New navigation. Returning to this page from another page does not
            // call Refresh again, so the bound collection is not appended to twice.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // When "SingleGraph" is present, "SelectedMetric" and "HistoricalDetails" are read
                // with direct casts and must carry those types.
                if (parameters.ContainsKey("SingleGraph"))
                {
                    IsSingleGraph = (bool)parameters["SingleGraph"];
                    SelectedMetric = (Metric)parameters["SelectedMetric"];
                    historicalDetailModels = (List<HistoricalDetailsModel>)parameters["HistoricalDetails"];
                }

                // Queued on the main thread because Refresh fills a bound ObservableCollection and
                // sets bound properties.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Refresh();
                });
            }
        }

        private async Task Refresh()
        {

            List<Metric> GraphMetrics;
            // One flag controls unit conversion, the other controls the Chinese names.
            bool conversionRequired = App.Instance.CheckForConversion();
            bool langconversionRequired = App.Instance.CheckForLanguageConversion();
            // Starts as an empty model. Its Metrics dictionary is read only when the language flag
            // is set and the JSON model has been loaded.
            MetricsModel ChineseConvertedMetrics = new MetricsModel();
            if (langconversionRequired)
            {
                ChineseConvertedMetrics = await GetChineseMetrics();
            }
            if (IsSingleGraph)
            {
                // In single-graph mode only the selected metric supplies the unit.
                GraphMetrics = new List<Metric>(new[] { SelectedMetric });
                App.Instance.FirebaseAnalyticsService.SendEvent("screen_view", new Dictionary<string, string>() { { "screen_name", "cs_daily_historical_detail" } });
            }
            else
            {
                // A copy, since the names and values below are changed in place.
                historicalDetailModels = App.Instance.ActiveDevice.AllKPIsHistoricalDetailsList.Clone();
                // Units come only from metrics with GraphOnSummary, so each summary series needs a
                // matching metric here.
                GraphMetrics = App.Instance.ActiveDevice.MainPageMetrics.Where(c => c.GraphOnSummary).ToList();
                App.Instance.FirebaseAnalyticsService.SendEvent("screen_view", new Dictionary<string, string>() { { "screen_name", "cs_7days_historical_detail" } });
            }


            if (historicalDetailModels != null && historicalDetailModels.Count > 0)
            {
                historicalDetailModels.ForEach(historicalDetail =>
                {
                    // SingleOrDefault throws if two metrics share the name, and .Units throws if
                    // none matches. Each series name must match exactly one metric. The lookup
                    // runs before the Chinese rename below, so it uses the original name.
                    string unit = GraphMetrics.SingleOrDefault(i => i.Name.Equals(historicalDetail.Metric)).Units;
                    string ChineseMetricName = null;
                    if (langconversionRequired && ChineseConvertedMetrics.Metrics.TryGetValue(historicalDetail.Metric, out ChineseMetricName))
                    {
                        //ChineseMetricName found
                        historicalDetail.Metric = ChineseMetricName;
                    }
                    // "Unitless", in any case, becomes empty. Then no unit suffix is added to the
                    // label below.
                    unit = unit.Equals("Unitless", StringComparison.OrdinalIgnoreCase) ? string.Empty : unit;
                    historicalDetail.HistoricalDetails.ForEach(metric =>
                    {
                        if (conversionRequired)
                        {
                            UnitsConversion.UnitObject converted = UnitsConversion.convertValue(unit.ToLower(), metric.Value, "Metric");

                            // The original value is tested, not the converted one, and non-numeric
                            // originals become "0".
                            if (StringHelpers.IsNumber(metric.Value))
                            {
                                // Parsing tries decimal first, then double, then int. Decimal
                                // results are rounded to two places, so "12.3456" becomes "12.35".
                                // Exponent strings such as "1E+30" fail the default decimal parse
                                // and fall through to double. A NaN result is stored as "0". If
                                // nothing parses, the value is left unconverted.
                                if (decimal.TryParse(converted.Value, out decimal decimalValue))
                                {
                                    metric.Value = Convert.ToString(Math.Round(decimalValue, 2));
                                }
                                else if (double.TryParse(converted.Value, out double doubleValue))
                                {
                                    metric.Value = double.IsNaN(doubleValue) ? "0" : doubleValue.ToString();
                                }
                                else if (int.TryParse(converted.Value, out int intValue))
                                {
                                    metric.Value = intValue.ToString();
                                }
                            }
                            else
                            {
                                metric.Value = "0";
                            }
                            // Every point gets the converted unit, whatever happened to its value.
                            metric.Unit = converted.Unit;
                        }
                        else
                        {
                            // Same rounding rules as above, applied to the raw value with the
                            // unconverted unit.
                            if (StringHelpers.IsNumber(metric.Value))
                            {
                                if (decimal.TryParse(metric.Value, out decimal decimalValue))
                                {
                                    metric.Value = Convert.ToString(Math.Round(decimalValue, 2));
                                }
                                else if (double.TryParse(metric.Value, out double doubleValue))
                                {
                                    metric.Value = double.IsNaN(doubleValue) ? "0" : doubleValue.ToString();
                                }
                                else if (int.TryParse(metric.Value, out int intValue))
                                {
                                    metric.Value = intValue.ToString();
                                }
                            }
                            else
                            {
                                metric.Value = "0";
                            }
                            metric.Unit = unit;
                        }
                    });

                    // Labels get a unit suffix only when a unit remains after the Unitless check.
                    if (!string.IsNullOrEmpty(unit))
                    {

                        string translatedType = string.Empty;
                        if (conversionRequired)
                        {
                            // A dummy "0" is converted only to learn the converted unit name, so
                            // the label matches the units set on the points.
                            UnitsConversion.UnitObject converted = UnitsConversion.convertValue(unit.ToLower(), "0", "Metric");
                            unit = converted.Unit;
                        }

                        if (langconversionRequired)
                        {
                            string ChineseName = string.Empty;
                            // The unit is looked up lowercased in the same name dictionary and
                            // falls back to the unit itself. For example, name "Flow" with unit
                            // "gpm" and no entry becomes "Flow (gpm)".
                            ChineseConvertedMetrics.Metrics.TryGetValue(unit.ToLower(), out ChineseName);
                            ChineseName = !string.IsNullOrEmpty(ChineseName) ? ChineseName : unit;
                            historicalDetail.Metric = $"{historicalDetail.Metric} ({ChineseName}){translatedType}";
                        }
                        else
                        {
                            historicalDetail.Metric = $"{historicalDetail.Metric} ({unit}){translatedType}";
                        }
                    }
                    if (IsSingleGraph)
                    {
                        // With more than one series, the last label processed becomes the title.
                        MetricTitle = historicalDetail.Metric;
                    }
                });
            }

            // A null list yields no series, and series with no points are skipped.
            // graphsHistorical is reassigned on each pass, so it ends as the last series built and
            // raises a change notification each time.
            foreach (var item in historicalDetailModels ?? new List<HistoricalDetailsModel>())
            {
                graphsHistorical = new GraphsHistoricalDetailsModel();
                graphsHistorical.Metric = item.Metric;
                foreach (var detail in item.HistoricalDetails)
                {
                    // The points are copied into a new ObservableCollection, but the
                    // HistoricalDetail objects are the same instances edited above.
                    graphsHistorical.HistoricalDetails.Add(detail);
                }
                if (graphsHistorical.HistoricalDetails.Count > 0)
                    GrpahsHistoricalDetails.Add(graphsHistorical);
            }
        }

        public string MetricTitle
        {
            get { return metricTitle; }
            set { SetProperty(ref metricTitle, value); }
        }


        private async Task<MetricsModel> GetChineseMetrics()
        {
            // The MetricsModel built from this JSON has a Metrics dictionary that Refresh uses for
            // both metric names and lowercased unit names.
            string json = await StringHelpers.GetModelFromJson("MetricNames_zh");
            return json.ConvertJsonStringToModel<MetricsModel>();
        }
    }

    /// <summary>
    /// Shape the view binds to for one graph: a label and its observable points. Both default to
    /// non-null, so points can be added straight away.
    /// </summary>
    public class GraphsHistoricalDetailsModel
    {
        public string Metric { get; set; } = string.Empty;
        public ObservableCollection<HistoricalDetail> HistoricalDetails { get; set; } = new ObservableCollection<HistoricalDetail>();
    }
}
