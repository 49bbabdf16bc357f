// Stand-in for Syncfusion.XForms.Buttons.SfCheckBox: a check box whose IsChecked a tap toggles.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// Taps never toggle IsChecked here, unlike Syncfusion's check box, which toggles it when
    /// tapped.
    /// </summary>
    public class SfCheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfCheckBox), false, BindingMode.TwoWay);

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Color CheckedColor { get; set; }

        public Color UncheckedColor { get; set; }

        public double CornerRadius { get; set; }
    }
}
