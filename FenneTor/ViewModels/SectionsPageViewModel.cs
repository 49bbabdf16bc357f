/*
 * Builds and drives a page listing the active device's subsystems as collapsible groups of
 * metrics. The constructor wires the commands and blocks on Refresh, which copies
 * ActiveDevice.SubSystemMetrics, renames "Cooler", optionally translates names and values through
 * a JSON lookup, converts units and formats each value into ValWithUnit. Every group starts empty,
 * and HeaderSelectedCommand fills or clears a group when its header is tapped. Tapping a row finds
 * the matching metric in ActiveDevice data by MetricId and fetches its realtime history before
 * opening the graphs page. Push notification events are subscribed in OnNavigatedTo and
 * unsubscribed in OnNavigatedFrom.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FenneTor.Events;
using FenneTor.Extensions;
using FenneTor.Model;
using FenneTor.Resx;
using FenneTor.Views;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FenneTor.ViewModels
{
    public class SectionsPageViewModel : ViewModelBase, INavigationAware
    {
        #region Public Members
        private INavigationService _navigationService;
        private IPageDialogService _dialogService;
        public ObservableCollection<Grouping<SelectCategoryViewModel, Metric>> Sections { get; set; }
        public DelegateCommand NavigateBackCommand { get; set; }
        public DelegateCommand LoadSuccessCommand { get; set; }
        public DelegateCommand ImageErrorCommand { get; set; }
        public DelegateCommand ShowImageCommand { get; set; }
        public DelegateCommand<object> RowSelectedCommand { get; set; }
        /// <summary>
        /// Each read of this property builds a new command. A tap flips the category's Selected
        /// flag: opening adds the subsystem's metrics sorted by Name (for example "Temp", "Flow"
        /// become Flow, Temp), and closing empties the group. A null group is ignored.
        /// </summary>
        public DelegateCommand<Grouping<SelectCategoryViewModel, Metric>> HeaderSelectedCommand
        {
            get
            {
                return new DelegateCommand<Grouping<SelectCategoryViewModel, Metric>>((g) =>
                {
                    if (g == null)
                        return;
                    g.Key.Selected = !g.Key.Selected;
                    if (g.Key.Selected)
                    {
                        g.Key.SubSystemStatusModel.Metrics.OrderBy((s) => s.Name).ForEach(g.Add);
                    }
                    else
                    {
                        g.Clear();
                    }
                });
            }
        }

        private string _statusIconColor = string.Empty;
        public string StatusIconColor
        {
            get { return _statusIconColor; }
            set { SetProperty(ref _statusIconColor, value); }
        }

        private string _customerName = string.Empty;
        public string CustomerName
        {
            get { return _customerName; }
            set { SetProperty(ref _customerName, value); }
        }

        private string _imagePath = string.Empty;
        public string ImagePath
        {
            get { return _imagePath; }
            set { SetProperty(ref _imagePath, value); }
        }

        /// <summary>
        /// Starts true and is set false by both LoadSuccessCommand and ImageErrorCommand, so
        /// loading ends whether the device image loads or fails.
        /// </summary>
        private bool _isLoading = true;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }

        }

        #endregion
        public SectionsPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;

            NavigateBackCommand = new DelegateCommand(NavigatBack);
            LoadSuccessCommand = new DelegateCommand(LoadSuccess);
            ImageErrorCommand = new DelegateCommand(ErrorLoadingImage);
            ShowImageCommand = new DelegateCommand(ShowImage);
            RowSelectedCommand = new DelegateCommand<object>(SelectedSection);
            // Blocks until Refresh has finished, so Sections holds every group by the time the
            // constructor returns; Sections itself raises no change notification when it is
            // replaced.
            Refresh().Wait();
            App.Instance.FirebaseAnalyticsService.SendEvent("screen_view", new Dictionary<string, string> { { "screen_name", "cs_section_detail" } });
        }
        private async Task Refresh()
        {
            Sections = new ObservableCollection<Grouping<SelectCategoryViewModel, Metric>>();
            var selectCategories = new List<SelectCategoryViewModel>();

            // Refresh renames and reformats the metrics in this cloned list, while SelectedSection
            // later searches ActiveDevice.SubSystemMetrics itself.
            var subSystemStatusModels = App.Instance.ActiveDevice.SubSystemMetrics.Clone();

            var conversionRequired = App.Instance.CheckForConversion();

            var langconversionRequired = App.Instance.CheckForLanguageConversion();

            var metricsModel = new MetricsModel();

            // The model stays empty unless language conversion is required. Every lookup below is
            // guarded by that same flag.
            if (langconversionRequired)
                metricsModel = await GetChineseMetrics();

            if (subSystemStatusModels != null && subSystemStatusModels.Count > 0)
            {
                subSystemStatusModels.ForEach((subsystem) =>
                {
                    // The rename runs before the translation lookup, so the table is searched with
                    // "Evaporator", not "Cooler".
                    if (subsystem.Name.Equals("Cooler"))
                        subsystem.Name = "Evaporator";

                    if (langconversionRequired && metricsModel.Metrics.TryGetValue(subsystem.Name, out string subsystemResult))
                        subsystem.Name = subsystemResult;

                    subsystem.Metrics.ForEach((metric) =>
                    {
                        if (langconversionRequired && metricsModel.Metrics.TryGetValue(metric.Name, out string metricResult))
                            metric.Name = metricResult;

                        if (conversionRequired)
                        {
                            // Converts to metric units using the lowercased unit and the raw
                            // value. The returned Unit is used in both the numeric and the
                            // non-numeric branch.
                            UnitsConversion.UnitObject converted = UnitsConversion.convertValue(metric.Units.ToLower(), metric.Val, "Metric");

                            if (metric.Val.IsNumber())
                            {
                                // Tries decimal, then double, then int. A decimal is rounded to
                                // two places, so "12.3456" becomes "12.35". Exponent forms such as
                                // "1E-05" fail the decimal parse and fall through to double, where
                                // NaN is shown as "0". If nothing parses, Val keeps its text.
                                if (Decimal.TryParse(converted.Value, out decimal decimalResult))
                                    metric.Val = Convert.ToString(Math.Round(decimalResult, 2));
                                else if (Double.TryParse(converted.Value, out double doubleResult))
                                    metric.Val = double.IsNaN(doubleResult) ? "0" : doubleResult.ToString();
                                else if (int.TryParse(converted.Value, out int intResult))
                                    metric.Val = intResult.ToString();

                                // Only numeric values take on the converted unit as their own
                                // Units.
                                metric.Units = converted.Unit;
                                metric.ValWithUnit = metric.Val + metric.Units;
                            }
                            else
                            {
                                // Non-numeric values, such as status words, are translated first.
                                // Empty values and infinities are then shown as "-", followed by
                                // the converted unit.
                                if (langconversionRequired && metricsModel.Metrics.TryGetValue(metric.Val, out string metricValResult))
                                    metric.Val = metricValResult;

                                if (String.IsNullOrEmpty(metric.Val) || metric.Val == "∞" || metric.Val == "-∞" || metric.Val == "+∞")
                                {
                                    metric.Val = "-";
                                }
                                metric.ValWithUnit = metric.Val + converted.Unit;
                            }
                        }
                        else
                        {
                            // Without unit conversion, the same parse chain runs on the raw value
                            // and the original Units are kept.
                            if (metric.Val.IsNumber())
                            {
                                if (Decimal.TryParse(metric.Val, out decimal decimalResult))
                                    metric.Val = Convert.ToString(Math.Round(decimalResult, 2));
                                else if (Double.TryParse(metric.Val, out double doubleResult))
                                    metric.Val = double.IsNaN(doubleResult) ? "0": doubleResult.ToString();
                                else if (int.TryParse(metric.Val, out int intResult))
                                    metric.Val = intResult.ToString();

                                metric.ValWithUnit = metric.Val + metric.Units;
                            }
                            else
                            {
                                if (langconversionRequired && metricsModel.Metrics.TryGetValue(metric.Val, out string metricValResult))
                                    metric.Val = metricValResult;

                                // Here Units is cleared as well, so an empty or infinite value
                                // displays as just "-".
                                if (String.IsNullOrEmpty(metric.Val) || metric.Val == "∞" || metric.Val == "-∞" || metric.Val == "+∞")
                                {
                                    metric.Val = "-";
                                    metric.Units = "";
                                }
                                metric.ValWithUnit = metric.Val + metric.Units;
                            }
                        }

                    });
                });
            }

            // The null check above skipped null input, so it is replaced with an empty list here.
            // Each subsystem becomes an unselected category.
            foreach (var item in subSystemStatusModels ?? new List<SubSystemStatusModel>())
            {
                var categoryVm = new SelectCategoryViewModel();
                categoryVm.SubSystemStatusModel = item;
                categoryVm.Selected = false;
                selectCategories.Add(categoryVm);
            }

            selectCategories.ForEach((sc) =>
            {
                // Groups start empty, so all sections appear collapsed until HeaderSelectedCommand
                // adds their metrics.
                Sections.Add(new Grouping<SelectCategoryViewModel, Metric>(sc, new List<Metric>()));
            });
        }

        /// <summary>
        /// Clears the grouped devices and goes to the login page only when logout reports success.
        /// On false, nothing changes.
        /// </summary>
        public async Task Logout()
        {
            var result = await App.AuthenticationProvider.Logout();
            if (result)
            {
                App.Instance.GroupedDevices.Clear();
                await _navigationService.NavigateAsync(Constants.LoginPage);
            }
        }

        /// <summary>
        /// Loads the "MetricNames_zh" JSON and deserialises it into a MetricsModel. Its Metrics
        /// dictionary maps subsystem names, metric names and value texts to their translations.
        /// </summary>
        private async Task<MetricsModel> GetChineseMetrics()
        {
            var chineseModel = await StringHelpers.GetModelFromJson("MetricNames_zh");
            return chineseModel.ConvertJsonStringToModel<MetricsModel>();
        }

        /// <summary>
        /// Acts only while this page is the current view. A DeviceId that does not parse leaves 0
        /// and is ignored. Otherwise ActiveDevice is replaced by a model carrying only that id
        /// before navigating.
        /// </summary>
        public async void ShowDeviceDetails(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Sections)
            {
                int.TryParse(notification.DeviceId, out int deviceId);
                if (deviceId > 0)
                {
                    var model = new DeviceDetailsModel() { DeviceId = deviceId };
                    App.Instance.ActiveDevice = model;
                    await _navigationService.NavigateAsync(Constants.DetailsPage);
                }
            }
        }

        /// <summary>
        /// Shows the notification popup only while this page is the current view. The push is
        /// marshalled onto the main thread.
        /// </summary>
        private void ShowPushAlarmDialog(PushNotificationModel notification)
        {
            if (App.Instance.CurrentView == ActiveView.Sections)
            {
                var newDialog = new AlertPushNotificationDialogPage();
                newDialog.Notification = notification;

                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.Instance.PushAsync(newDialog, true);
                });
            }
        }

        private void NavigatBack()
        {
            _navigationService.GoBackAsync();
        }

        private void LoadSuccess()
        {
            IsLoading = false;
        }

        private void ErrorLoadingImage()
        {
            IsLoading = false;
        }

        private void ShowImage()
        {
            // Keeps the dialog on App.Instance before pushing it, so it can be reached from there.
            App.Instance.ImageDialog = new ImageDialogPage(ImagePath);
            PopupNavigation.Instance.PushAsync(App.Instance.ImageDialog, true);
        }
        private async void SelectedSection(object sender)
        {
            var metric = sender as Metric;
            // Discrete metrics get an alert saying graphs are not supported, instead of a history
            // request.
            if (metric.DataTypeName.Equals("discrete"))
            {
                await _dialogService.DisplayAlertAsync(AppResource.sectionDetails_GraphNotSupported, "", AppResource.OK);
            }
            else
            {
                // Replaces the tapped metric with the first metric in ActiveDevice data that has
                // the same MetricId. Its DeviceId and ShortName drive the history request.
                var matches = App.Instance.ActiveDevice.SubSystemMetrics.SelectMany(subsystem => subsystem.Metrics)
                                  .Where(subsystemMetric => subsystemMetric.MetricId.Equals(metric.MetricId));
                metric = matches.FirstOrDefault();
                await ShowHistoricalDetails(metric);
            }
        }


        private async Task ShowHistoricalDetails(Metric metric)
        {
            // History is requested only with Internet access; otherwise the no-internet popup is
            // shown.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                App.Instance.LoadingDialog = new LoadingDialogPage();
                await PopupNavigation.Instance.PushAsync(App.Instance.LoadingDialog, true);

                var historicalDetails = await App.Instance.RestService.GetPerformanceHistoryByType(metric.DeviceId, new[] { metric.ShortName }, Constants.REALTIME);
                // Pops every popup, including the loading dialog, before any result alert or
                // navigation.
                await PopupNavigation.Instance.PopAllAsync(true);
                if (historicalDetails != null)
                {
                    // Navigates only if at least one returned item has historical points. An empty
                    // list, or items with no points, shows the no-data alert; a null result shows
                    // the try-later error.
                    if (historicalDetails.Count > 0 && historicalDetails.FirstOrDefault(item => item.HistoricalDetails.Count > 0) != null)
                    {
                        App.Instance.FirebaseAnalyticsService.SendEvent("cs_historical_detail", new Dictionary<string, string> { { "screen_name", "cs_historical_detail" } });
                        NavigationParameters param = new NavigationParameters
                        {
                            { "SelectedMetric", metric },
                            { "SingleGraph", true },
                            { "HistoricalDetails", historicalDetails }
                        };

                        await _navigationService.NavigateAsync(Constants.GraphsPage, param);
                    }
                    else
                    {
                        await _dialogService.DisplayAlertAsync(AppResource.detail_NoHistoricalData, string.Empty, AppResource.OK);
                    }
                }
                else
                {
                    await _dialogService.DisplayAlertAsync(AppResource.Error, AppResource.TryLater, AppResource.OK);
                }
            }
            else
            {
                await NoInternetAvailable();
            }
        }
        /// <summary>
        /// Creates a new no-internet dialog and clears any open popups first, such as the loading
        /// dialog, so it is the only one on the stack.
        /// </summary>
        internal async Task NoInternetAvailable()
        {
            App.Instance.NoInternetDialog = new NoInternetDialogPage();
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            await PopupNavigation.Instance.PushAsync(App.Instance.NoInternetDialog, true);
        }

        #region Navigation

        /// <summary>
        /// Pairs with the subscriptions in OnNavigatedTo, so notification handlers stop once this
        /// page is left.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Unsubscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Unsubscribe(ShowDeviceDetails);
        }
        /// <summary>
        /// Marks this page as current, which the two notification handlers check before acting.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            App.Instance.CurrentView = ActiveView.Sections;
            // When CustomerName is passed, StatusIconColor and DeviceImage are read too. The image
            // name is formatted into the REST image URL, which ShowImage opens.
            if (parameters.ContainsKey("CustomerName"))
            {
                CustomerName = (String)parameters["CustomerName"];
                StatusIconColor = (String)parameters["StatusIconColor"];
                ImagePath = string.Format(Constants.REST_URL_IMAGE, (String)parameters["DeviceImage"]);
            }
            App.Instance.EventAggregator.GetEvent<ShowPushNotificationDialogEvent>().Subscribe(ShowPushAlarmDialog);
            App.Instance.EventAggregator.GetEvent<ShowDeviceDetailsEvent>().Subscribe(ShowDeviceDetails);

        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {

        }
        #endregion
    }
}
