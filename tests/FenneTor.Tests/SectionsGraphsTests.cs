/*
 * Checks the sections page, which groups a device's metrics under subsystems, and the graphs page
 * reached from a metric row or from the historical data button. Tests open a device through
 * OpenSections. They then read state from the page's binding context through Model, and from the
 * element tree through Find, which reaches charts and images that the screen text does not show.
 * Cases cover status colours and opening and closing groups, the image popup, a single realtime
 * graph with its points and axis labels, metrics that have no graph or no data, and a Chinese
 * metric user's labels and units.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FenneTor.Model;
using FenneTor.ViewModels;
using FFImageLoading.Forms;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xunit;

namespace FenneTor.Tests
{
    public class SectionsGraphsTests : PhoneTest
    {
        /// <summary>Signs in, opens the device and taps its sections button; returns the sections screen.</summary>
        string OpenSections(string email, string password, string serial, string sectionsButton)
        {
            // The sections button label is passed in because it is localised, as the Chinese case
            // shows.
            SignedIn(email, password);
            Phone.Do("tap " + serial);
            // Square brackets mark a button in the screen text.
            Assert.True(Phone.WaitFor("[" + sectionsButton + "]", 30000));
            Phone.Do("tap " + sectionsButton);
            Assert.True(Phone.WaitFor("=== SectionsPage", 30000));
            return Phone.Screen();
        }

        /// <summary>
        /// Casts inside Phone.OnMain; the cast throws if the page has another model type.
        /// </summary>
        T Model<T>() => Phone.OnMain(() => (T)Phone.CurrentPage.BindingContext);

        /// <summary>
        /// Depth-first over logical children: the element itself comes first, then each child's
        /// matches in order, so the list follows tree order and is empty if nothing matches.
        /// </summary>
        static List<T> Find<T>(Element e) where T : Element
        {
            var found = new List<T>();
            if (e is T t)
                found.Add(t);
            foreach (var child in ((IElementController)e).LogicalChildren)
                found.AddRange(Find<T>(child));
            return found;
        }

        [Fact]
        public void SectionsListTheSubsystemsWithStatusAndMetricsOfTheChosenOnesAndOpenTheImage()
        {
            var screen = OpenSections("alice@vendor.example", "Alice#2024", "NWE-19XR-0102", "Section Details");
            // Each group key carries a subsystem status model, and the names must come in this
            // order.
            var keys = Model<SectionsPageViewModel>().Sections.Select(g => g.Key.SubSystemStatusModel).ToList();
            Assert.Equal(new[] { "Evaporator", "Condenser", "Circuit A", "Circuit B", "Electrical", "General" }, keys.Select(k => k.Name));
            // Only the first four keys are checked for colour.
            Assert.Equal(new[] { "#DF5031", "#FFAB00", "#DF5031", "#0093E5" }, keys.Take(4).Select(k => k.StatusIconColor));
            // Groups start closed, so no metric rows show.
            Assert.DoesNotContain("Compressor A1", screen);
            Assert.True(PageTellsItsChanges());

            // Tapping Circuit A and then Evaporator leaves both open with the rows of both groups;
            // tapping Circuit A again closes only it, while Electrical stays closed throughout.
            Phone.Do("tap Circuit A");
            screen = Phone.Do("tap Evaporator");
            Assert.Contains("| Compressor A1  Off", screen);
            Assert.Contains("| Suction Pressure A  48.2psi", screen);
            Assert.Contains("| Chilled Water Flow Switch  Open", screen);
            screen = Phone.Do("tap Circuit A");
            Assert.DoesNotContain("Compressor A1", screen);
            Assert.Contains("| Leaving Chilled Water Temp  52.8°F", screen);
            Assert.DoesNotContain("| Line Voltage", screen);

            screen = Phone.Do("tap chillerImage");
            Assert.Contains("--- popup ImageDialogPage", screen);
            // The image is found in the top popup on the stack; its URI must equal the model's
            // ImagePath.
            var image = Phone.OnMain(() => Find<CachedImage>(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last()).Single().Source);
            Assert.Equal(Model<SectionsPageViewModel>().ImagePath, ((UriImageSource)image).Uri.ToString());
            Assert.Contains("/image/19XR_sm.png?", Model<SectionsPageViewModel>().ImagePath);
            Assert.DoesNotContain("ImageDialogPage", Phone.Do("tap OK"));
        }

        [Fact]
        public void MetricRowOpensItsRealtimeGraphOrSaysWhyNotAndBackReturns()
        {
            OpenSections("alice@vendor.example", "Alice#2024", "NWE-30XA-0101", "Section Details");
            Phone.Do("tap Evaporator");
            Phone.Do("tap Leaving Chilled Water Temp");
            Assert.True(Phone.WaitFor("=== GraphsPage", 30000));
            var graph = Model<GraphsPageViewModel>();
            // Opened from a metric row, the page shows a single graph.
            Assert.True(graph.IsSingleGraph);
            Assert.Equal("Leaving Chilled Water Temp (°F)", graph.MetricTitle);
            var points = graph.graphsHistorical.HistoricalDetails;
            // 192 points 15 minutes apart span 2880 minutes, which is 48 hours.
            Assert.Equal(192, points.Count);
            Assert.Equal(TimeSpan.FromMinutes(15), points[1].dateTime - points[0].dateTime);
            // Point values are strings, parsed here with the invariant culture.
            Assert.All(points, p => Assert.InRange(double.Parse(p.Value, CultureInfo.InvariantCulture), 40, 48));

            Assert.Contains("=== SectionsPage", Phone.Do("back"));
            // A metric without a graph gives an alert and stays on the sections page.
            Assert.Contains("*** alert: Graph is not supported for this metric", Phone.Do("tap Flow Switch"));
            Phone.Do("tap OK");
            Phone.Do("back");
            // Two backs go from sections through the device details to the dashboard.
            Assert.Contains("=== MainPage", Phone.Do("back"));

            Phone.Do("tap NWE-30RB-0103");
            Assert.True(Phone.WaitFor("[Section Details]", 30000));
            Phone.Do("tap Section Details");
            Assert.True(Phone.WaitFor("=== SectionsPage", 30000));
            // This device has no value for the metric, shown as "-"; tapping it waits for the
            // no-data alert and stays on sections.
            Assert.Contains("| Leaving Chilled Water Temp  -", Phone.Do("tap Evaporator"));
            Phone.Do("tap Leaving Chilled Water Temp");
            Assert.True(Phone.WaitFor("*** alert: No historical data available", 30000));
            Assert.Contains("=== SectionsPage", Phone.Screen());
        }

        [Fact]
        public void ChineseMetricUserSeesSectionsAndGraphsInHerLanguageAndUnits()
        {
            var screen = OpenSections("li.wei@vendor.example", "LiWei#2024", "NWW-19XR-0201", "部件详情");
            Assert.Contains("| # 蒸发器", screen);
            screen = Phone.Do("tap 蒸发器");
            Assert.Contains("| 冷冻水出水温度  6.78°C", screen);
            Assert.Contains("| 冷冻水流量  60.57l/s", screen);
            Assert.Contains("| 冷冻水流量开关  闭合", screen);

            Phone.Do("tap 冷冻水出水温度");
            Assert.True(Phone.WaitFor("=== GraphsPage", 30000));
            Assert.Equal("冷冻水出水温度 (°C)", Model<GraphsPageViewModel>().MetricTitle);
            // The realtime chart is the one whose first series is a fast line series; that series'
            // items are the historical points.
            var chart = Phone.OnMain(() => Find<SfChart>(Phone.CurrentPage).Single(c => c.Series[0] is FastLineSeries));
            var points = chart.Series[0].ItemsSource.Cast<HistoricalDetail>().ToList();
            Assert.Equal(192, points.Count);
            Assert.All(points, p => Assert.InRange(double.Parse(p.Value, CultureInfo.InvariantCulture), 4, 9));
            // Axis labels are each point's time formatted as "ddMMM" with the invariant culture,
            // in point order.
            Assert.Equal(points.Select(p => p.dateTime.ToString("ddMMM", CultureInfo.InvariantCulture)), chart.PrimaryAxis.Labels);

            Assert.Contains("=== SectionsPage", Phone.Do("back"));
            Phone.Do("back");
            // Two backs reach the device details, whose historical data button opens the
            // multi-graph page.
            Phone.Do("tap 历史数据");
            Assert.True(Phone.WaitFor("=== GraphsPage", 30000));
            var graph = Model<GraphsPageViewModel>();
            Assert.False(graph.IsSingleGraph);
            // Five metrics with seven points each, and the titles carry units in the user's
            // language.
            Assert.Equal(new[] { "冷冻水出水温度 (°C)", "负荷 (%)", "计算负荷 (%)", "性能指数 (千瓦/千瓦)", "线电压百分比 (%)" }, graph.GrpahsHistoricalDetails.Select(g => g.Metric));
            Assert.All(graph.GrpahsHistoricalDetails, g => Assert.Equal(7, g.HistoricalDetails.Count));
            Assert.InRange(double.Parse(graph.GrpahsHistoricalDetails[0].HistoricalDetails[0].Value, CultureInfo.InvariantCulture), 4, 9);
            // One column-series chart per metric, in the same order as the model's list.
            var charts = Phone.OnMain(() => Find<SfChart>(Phone.CurrentPage).Where(c => c.Series[0] is ColumnSeries).ToList());
            Assert.Equal(5, charts.Count);
            Assert.Equal(graph.GrpahsHistoricalDetails[4].HistoricalDetails.Select(p => p.dateTime.ToString("ddMMM", CultureInfo.InvariantCulture)), charts[4].PrimaryAxis.Labels);
            Assert.True(PageTellsItsChanges());
            // Back from the multi-graph page goes straight to the device details.
            Assert.Contains("=== DeviceDetailsPage", Phone.Do("back"));
        }
    }
}
