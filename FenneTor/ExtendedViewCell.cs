/*
 * A ViewCell that adds a bindable SelectedBackgroundColor property defaulting to Color.Default.
 * Nothing in this class reads it; it only carries the value for whatever consumes the cell.
 */
using Xamarin.Forms;

namespace FenneTor
{
    public class ExtendedViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(ExtendedViewCell), Color.Default);

        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }

        public ExtendedViewCell()
        {
        }
    }
}
