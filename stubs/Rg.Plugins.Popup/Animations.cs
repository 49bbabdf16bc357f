// Stand-in for Rg.Plugins.Popup 1.x: the animation contract popups name, one stock animation and the INavigation extension.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
        void Preparing(View content, PopupPage page);

        void Disposing(View content, PopupPage page);

        Task Appearing(View content, PopupPage page);

        Task Disappearing(View content, PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class FadeAnimation : IPopupAnimation
    {
        public void Preparing(View content, PopupPage page)
        {
            page.Opacity = 0;
        }

        public void Disposing(View content, PopupPage page)
        {
            page.Opacity = 1;
        }

        public Task Appearing(View content, PopupPage page)
        {
            return page.FadeTo(1);
        }

        public Task Disappearing(View content, PopupPage page)
        {
            return page.FadeTo(0);
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }
    }
}
