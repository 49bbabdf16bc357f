/*
 * Popup animation with a fixed 200 ms duration. Preparing leaves the content invisible at 80%
 * size, so Appearing can fade and scale it to full together with a cubic ease-out. Disappearing
 * reverses this with ease-in.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace FenneTor.Animations
{
    /// <summary>
    /// Popup animation: the content fades and grows in, and fades and shrinks out.
    /// </summary>
    public class UserAnimation : IPopupAnimation
    {
        const uint Duration = 200;

        public void Preparing(View content, PopupPage page)
        {
            content.Opacity = 0;
            content.Scale = 0.8;
        }

        /// <summary>
        /// Puts opacity and scale back to 1 once the popup is disposed.
        /// </summary>
        public void Disposing(View content, PopupPage page)
        {
            content.Opacity = 1;
            content.Scale = 1;
        }

        public Task Appearing(View content, PopupPage page)
        {
            return Task.WhenAll(content.FadeTo(1, Duration, Easing.CubicOut), content.ScaleTo(1, Duration, Easing.CubicOut));
        }

        public Task Disappearing(View content, PopupPage page)
        {
            return Task.WhenAll(content.FadeTo(0, Duration, Easing.CubicIn), content.ScaleTo(0.8, Duration, Easing.CubicIn));
        }
    }
}
