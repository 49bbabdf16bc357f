/*
 * A StackLayout with plain, non-bindable StartColor and EndColor properties.
 */
using Xamarin.Forms;

namespace FenneTor
{
    public class GradientColorStack : StackLayout
    {
        public Color StartColor { get; set; }

        public Color EndColor { get; set; }
    }
}
