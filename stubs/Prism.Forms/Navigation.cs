// Stand-in for Prism.Forms 7.x navigation: pages registered by name, pushed modally (no NavigationPage), with the
// INavigatingAware / INavigatedAware calls on the page and its view model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Mvvm;
using Unity;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public enum NavigationMode
    {
        Back,
        New
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        internal NavigationMode? Mode;

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            return (parameters as NavigationParameters)?.Mode ?? throw new ArgumentNullException(nameof(parameters), "NavigationMode is not available");
        }
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware
    {
    }

    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null);

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null);
    }

    sealed class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }

    sealed class PageNavigationService : INavigationService
    {
        internal static readonly ConditionalWeakTable<Page, object> Pages = new ConditionalWeakTable<Page, object>();

        internal static bool GoingBack;

        readonly IUnityContainer _container;

        // The page whose view model holds this service; null for the application's own service.
        internal Page Page;

        public PageNavigationService(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The name must be one registered page, pushed modally over the caller or made the main
        /// page if none exists; Prism reads it as a URI whose segments can stack several pages,
        /// with a leading slash replacing the main page, and uses a NavigationPage's stack when the
        /// caller sits in one.
        /// </summary>
        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null)
        {
            try
            {
                var segmentParameters = Copy(parameters, NavigationMode.New);
                var page = _container.Resolve<object>(name) as Page ?? throw new InvalidOperationException($"No page is registered for navigation as '{name}'");
                if (ViewModelLocator.GetAutowireViewModel(page) == null)
                    ViewModelLocator.SetAutowireViewModel(page, true);
                Pages.Add(page, null);
                var current = Page ?? Application.Current.MainPage;
                Invoke<INavigatingAware>(page, a => a.OnNavigatingTo(segmentParameters));
                if (current == null)
                    Application.Current.MainPage = page;
                else
                    await current.Navigation.PushModalAsync(page);
                OnNavigatedFrom(current, segmentParameters);
                OnNavigatedTo(page, segmentParameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null)
        {
            try
            {
                var segmentParameters = Copy(parameters, NavigationMode.Back);
                var navigation = (Page ?? Application.Current.MainPage).Navigation;
                Page popped;
                GoingBack = true;
                try
                {
                    // Only the modal stack is popped here; Prism pops a NavigationPage's stack
                    // first when the page sits in one.
                    popped = await navigation.PopModalAsync();
                }
                finally
                {
                    GoingBack = false;
                }
                if (popped == null)
                    return new NavigationResult();
                // Nothing is destroyed on the popped page or its view model here, unlike Prism,
                // which calls Destroy on those that implement IDestructible.
                OnNavigatedFrom(popped, segmentParameters);
                OnNavigatedTo(navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage, segmentParameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
        }

        static NavigationParameters Copy(INavigationParameters parameters, NavigationMode mode)
        {
            var copy = new NavigationParameters { Mode = mode };
            if (parameters != null)
                foreach (var entry in parameters)
                    copy.Add(entry.Key, entry.Value);
            return copy;
        }

        internal static void OnNavigatedFrom(Page page, INavigationParameters parameters) => Invoke<INavigatedAware>(page, a => a.OnNavigatedFrom(parameters));

        internal static void OnNavigatedTo(Page page, INavigationParameters parameters) => Invoke<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));

        static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            if (page is T view)
                action(view);
            if (page?.BindingContext is T viewModel)
                action(viewModel);
        }
    }
}
