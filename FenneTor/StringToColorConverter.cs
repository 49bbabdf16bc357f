/*
 * Converts a bound string to a Color: an empty string gives Color.Default, "Accent" gives the
 * accent color, and anything else is read as hex, such as "#DF5031". Converting back yields null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FenneTor
{
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            switch (value.ToString())
            {
                case "":
                    return Color.Default;

                case "Accent":
                    return Color.Accent;
            }
            return Color.FromHex(value.ToString());

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
