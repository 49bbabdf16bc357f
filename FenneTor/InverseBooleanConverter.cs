/*
 * Negates a bound boolean for display; converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FenneTor
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only bool targets are accepted. The value is cast directly, so null or a non-bool
            // value throws.
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
