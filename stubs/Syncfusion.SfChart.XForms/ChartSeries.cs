// Stand-in for Syncfusion.SfChart.XForms series and behaviours: a series reads its points from ItemsSource by the binding paths.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartSeries : Element
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries),
                propertyChanged: (b, o, n) => ((ChartSeries)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath { get; set; }

        public string YBindingPath { get; set; }

        /// <summary>
        /// Nothing in this stub reads these styling, animation, tooltip, transpose and trackball
        /// settings, nor the behaviour classes below, so they change nothing shown, unlike
        /// Syncfusion, where they shape how the series is drawn and how touch acts on it.
        /// </summary>
        public Color Color { get; set; }

        public double StrokeWidth { get; set; }

        public bool EnableAnimation { get; set; }

        public bool EnableTooltip { get; set; }

        public bool IsTransposed { get; set; }

        public bool ShowTrackballInfo { get; set; }

        public DataTemplate TrackballLabelTemplate { get; set; }

        internal IEnumerable<object> XValues()
        {
            if (ItemsSource == null)
                yield break;
            foreach (var item in ItemsSource)
                yield return item?.GetType().GetProperty(XBindingPath)?.GetValue(item);
        }

        void OnItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null)
                oldItems.CollectionChanged -= OnCollectionChanged;
            if (newItems != null)
                newItems.CollectionChanged += OnCollectionChanged;
            (Parent as SfChart)?.UpdateText();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            (Parent as SfChart)?.UpdateText();
        }
    }

    public class ColumnSeries : ChartSeries
    {
    }

    public class FastLineSeries : ChartSeries
    {
    }

    public abstract class ChartBehavior : BindableObject
    {
    }

    public class ChartTrackballBehavior : ChartBehavior
    {
        public ChartTrackballActivationMode ActivationMode { get; set; }

        public bool ShowLabel { get; set; }

        public bool ShowLine { get; set; }

        public ChartLineStyle LineStyle { get; set; }
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public bool EnableSelectionZooming { get; set; }

        public ZoomMode ZoomMode { get; set; }

        public bool EnableDoubleTap { get; set; }
    }

    public class ChartLineStyle
    {
        public Color StrokeColor { get; set; }

        public double StrokeWidth { get; set; }
    }

    public enum ChartTrackballActivationMode
    {
        LongPress,
        TouchMove,
        None
    }

    public enum ZoomMode
    {
        X,
        Y,
        XY
    }
}
