// Stand-in for Rg.Plugins.Popup 1.x: the process-wide popup stack, shown on top of the current page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly IPopupNavigation _instance = new PopupNavigationImpl();

        public static IPopupNavigation Instance => _instance;
    }

    /// <summary>Every call runs on the caller's thread (nothing is drawn, so nothing animates); as the platform's view add and
    /// remove do, it completes on a later turn of the main loop.</summary>
    internal sealed class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (_popupStack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            // The page is only listed and sent Appearing, and the animate argument is ignored; the
            // library also adds the page's view over the current page and plays its animation.
            _popupStack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            await Task.Yield();
        }

        public async Task PopAsync(bool animate = true)
        {
            if (_popupStack.Count == 0)
                throw new IndexOutOfRangeException("There is not page in PopupStack");
            Remove(_popupStack[_popupStack.Count - 1]);
            await Task.Yield();
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (_popupStack.Count == 0)
                throw new IndexOutOfRangeException("There is not page in PopupStack");
            while (_popupStack.Count > 0)
                Remove(_popupStack[_popupStack.Count - 1]);
            await Task.Yield();
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_popupStack.Contains(page))
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            Remove(page);
            await Task.Yield();
        }

        void Remove(PopupPage page)
        {
            _popupStack.Remove(page);
            page.SendDisappearing();
        }
    }
}
