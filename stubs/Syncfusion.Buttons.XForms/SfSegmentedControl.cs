// Stand-in for Syncfusion.XForms.Buttons.SfSegmentedControl: one button per segment; the selected index raises SelectionChanged.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfSegmentedControl : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfSegmentedControl),
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).BuildSegments());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs((int)n)));

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// FontColor, BorderColor, SegmentHeight, Color and the other appearance settings here are
        /// stored but never applied to the segment buttons, unlike Syncfusion, which draws segments
        /// with them.
        /// </summary>
        public Color FontColor { get; set; }

        public Color BorderColor { get; set; }

        public double SegmentHeight { get; set; }

        public Color Color { get; set; }

        public SegmentDisplayMode DisplayMode { get; set; }

        public int VisibleSegmentsCount { get; set; }

        public Color SelectionTextColor { get; set; }

        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }

        void BuildSegments()
        {
            Children.Clear();
            if (!(ItemsSource is IEnumerable items))
                return;
            foreach (var item in items)
            {
                var index = Children.Count;
                var segment = new Button { Text = (item as SfSegmentItem)?.Text ?? item?.ToString() };
                segment.Clicked += (s, e) => SelectedIndex = index;
                Children.Add(segment);
            }
        }

        /// <summary>
        /// Empty here, so the segment buttons are never positioned or sized, unlike Syncfusion,
        /// which lays the segments out in a row.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
        }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }

    public class SfSegmentItem
    {
        public string Text { get; set; }
    }

    public class SelectionIndicatorSettings
    {
        public SelectionIndicatorPosition Position { get; set; }

        public Color Color { get; set; }
    }

    public enum SelectionIndicatorPosition
    {
        Top,
        Bottom,
        Fill,
        Border
    }

    public enum SegmentDisplayMode
    {
        Text,
        Image,
        ImageWithText
    }
}
