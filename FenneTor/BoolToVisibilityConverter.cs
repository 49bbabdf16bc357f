/*
 * Turns a bound boolean into a grid row or column size: false collapses it to zero, and anything
 * else, including true, null or a non-bool, sizes it to its content.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FenneTor
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (object.Equals(value, false))
            {
                return new GridLength(0, GridUnitType.Absolute);
            }

            return new GridLength(1, GridUnitType.Auto);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
