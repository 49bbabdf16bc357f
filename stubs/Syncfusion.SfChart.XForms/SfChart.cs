// Stand-in for Syncfusion.SfChart.XForms.SfChart: holds series, axes and title; shows the title and the X-axis labels as text.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    [ContentProperty(nameof(Series))]
    public class SfChart : Layout<View>
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(ChartTitle), typeof(SfChart), propertyChanged: OnPartChanged);

        public static readonly BindableProperty PrimaryAxisProperty =
            BindableProperty.Create(nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfChart), propertyChanged: OnPartChanged);

        public static readonly BindableProperty SecondaryAxisProperty =
            BindableProperty.Create(nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfChart), propertyChanged: OnPartChanged);

        readonly Label _titleLabel = new Label();
        readonly Label _axisLabel = new Label();

        public SfChart()
        {
            Series = new ChartSeriesCollection();
            Series.CollectionChanged += OnSeriesChanged;
            ChartBehaviors = new ChartBehaviorCollection();
            Children.Add(_titleLabel);
            Children.Add(_axisLabel);
        }

        public ChartSeriesCollection Series { get; }

        public ChartBehaviorCollection ChartBehaviors { get; }

        /// <summary>
        /// ChartPadding is stored but never read in this stub, unlike Syncfusion, where it insets
        /// the plot area.
        /// </summary>
        public Thickness ChartPadding { get; set; }

        public ChartTitle Title
        {
            get => (ChartTitle)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ChartAxis PrimaryAxis
        {
            get => (ChartAxis)GetValue(PrimaryAxisProperty);
            set => SetValue(PrimaryAxisProperty, value);
        }

        public ChartAxis SecondaryAxis
        {
            get => (ChartAxis)GetValue(SecondaryAxisProperty);
            set => SetValue(SecondaryAxisProperty, value);
        }

        static void OnPartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var chart = (SfChart)bindable;
            if (newValue is Element part)
                part.Parent = chart;
            chart.UpdateText();
        }

        void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var series in e.NewItems?.Cast<ChartSeries>() ?? Enumerable.Empty<ChartSeries>())
                series.Parent = this;
            UpdateText();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Title != null)
                SetInheritedBindingContext(Title, BindingContext);
            foreach (var series in Series)
                SetInheritedBindingContext(series, BindingContext);
        }

        /// <summary>As a render pass would: the X axis makes a label per point (raising LabelCreated) and the title is shown.</summary>
        internal void UpdateText()
        {
            _titleLabel.Text = Title?.Text;
            // Only the primary axis gets labels here; SecondaryAxis is kept but no Y-axis labels
            // are made, unlike Syncfusion, which labels both axes.
            var axis = PrimaryAxis;
            if (axis == null)
                return;
            var labels = new List<string>();
            foreach (var series in Series)
                foreach (var x in series.XValues())
                    labels.Add(axis.CreateLabel(x));
            axis.Labels = labels;
            _axisLabel.Text = string.Join(" ", labels);
        }

        /// <summary>
        /// Children are never measured or placed, and no series is plotted; only the title and
        /// X-axis labels exist, as text, unlike Syncfusion, which draws the series, axes and
        /// gridlines.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
        }
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior>
    {
    }

    public class ChartTitle : Element
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartTitle),
                propertyChanged: (b, o, n) => (((ChartTitle)b).Parent as SfChart)?.UpdateText());

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(ChartTitle));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public Color TextColor { get; set; }

        public double FontSize { get; set; }
    }
}
