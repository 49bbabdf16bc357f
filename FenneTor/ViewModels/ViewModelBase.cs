/*
 * Shared base for view models: BindableBase supplies property-change notification, and empty
 * virtual navigation hooks let subclasses override only what they need.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace FenneTor.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware
    {
        public ViewModelBase()
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }
    }
}
