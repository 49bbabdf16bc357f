// Stand-in for Syncfusion.SfChart.XForms axes: an axis formats a label per point and lets LabelCreated rewrite it.
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartAxis : Element
    {
        public event EventHandler<ChartAxisLabelEventArgs> LabelCreated;

        public ChartAxisLabelStyle LabelStyle { get; set; }

        public double LabelRotationAngle { get; set; }

        public bool IsInversed { get; set; }

        public bool OpposedPosition { get; set; }

        /// <summary>The labels as last produced, after LabelCreated.</summary>
        public IReadOnlyList<string> Labels { get; internal set; } = new List<string>();

        internal string CreateLabel(object value)
        {
            var e = new ChartAxisLabelEventArgs { LabelContent = Format(value) };
            LabelCreated?.Invoke(this, e);
            return e.LabelContent;
        }

        protected virtual string Format(object value)
        {
            return Convert.ToString(value);
        }
    }

    public class DateTimeAxis : ChartAxis
    {
        public double Interval { get; set; }

        public DateTimeIntervalType IntervalType { get; set; }

        protected override string Format(object value)
        {
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString(LabelStyle?.LabelFormat);
        }
    }

    /// <summary>
    /// Labels ignore LabelStyle.LabelFormat here and use plain Convert.ToString, unlike Syncfusion,
    /// where a numerical axis applies the format.
    /// </summary>
    public class NumericalAxis : ChartAxis
    {
    }

    public class ChartAxisLabelStyle
    {
        public string LabelFormat { get; set; }
    }

    public class ChartAxisLabelEventArgs : EventArgs
    {
        public string LabelContent { get; set; }
    }

    public enum DateTimeIntervalType
    {
        Auto,
        Milliseconds,
        Seconds,
        Minutes,
        Hours,
        Days,
        Months,
        Years
    }
}
