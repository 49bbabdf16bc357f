// Stand-in for Rg.Plugins.Popup 1.x: the animation contract popups name.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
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

// The app imports these two namespaces and uses nothing from them.
namespace Rg.Plugins.Popup.Animations
{
    internal static class Namespace
    {
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    internal static class Namespace
    {
    }
}
