// Stand-in for Prism.Forms / Prism.Unity.Forms 7.x: the application base that builds the Unity container and navigates.
using System.Linq;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        public new static PrismApplicationBase Current => (PrismApplicationBase)Application.Current;

        public IContainerProvider Container { get; }

        protected INavigationService NavigationService { get; set; }

        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            ModalPopped += OnModalPopped;
            var container = new Unity.UnityContainerExtension();
            Container = container;
            var unity = container.Instance;
            unity.RegisterInstance<IContainerRegistry>(container);
            unity.RegisterInstance<IContainerProvider>(container);
            // Only these services are registered before the app's own types; Prism also registers
            // others such as IDeviceService and IDependencyService, and resolving those fails
            // here.
            unity.RegisterInstance<IEventAggregator>(new EventAggregator());
            unity.RegisterInstance<IPageDialogService>(new PageDialogService());
            unity.RegisterFactory<INavigationService>(c => new PageNavigationService(c));
            ViewModelLocator.ViewModelFactory = (view, type) =>
            {
                var navigationService = (PageNavigationService)unity.Resolve<INavigationService>();
                navigationService.Page = view as Page;
                return unity.Resolve(type, new DependencyOverride(typeof(INavigationService), navigationService));
            };
            platformInitializer?.RegisterTypes(container);
            RegisterTypes(container);
            NavigationService = unity.Resolve<INavigationService>();
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        // The phone's back button pops the top modal page outside the navigation service; its view models hear of it here.
        void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (PageNavigationService.GoingBack || !PageNavigationService.Pages.TryGetValue(e.Modal, out _))
                return;
            var parameters = new NavigationParameters();
            parameters.Mode = NavigationMode.Back;
            PageNavigationService.OnNavigatedFrom(e.Modal, parameters);
            PageNavigationService.OnNavigatedTo(MainPage.Navigation.ModalStack.LastOrDefault() ?? MainPage, parameters);
        }
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer platformInitializer) : base(platformInitializer)
        {
        }
    }

    sealed class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        internal readonly IUnityContainer Instance = new UnityContainer();

        public void Register(System.Type from, System.Type to, string name) => Instance.RegisterType(from, to, name);

        public object Resolve(System.Type type) => Instance.Resolve(type);
    }
}

namespace Prism.AppModel
{
    // RegisterPageViewModel names this namespace; nothing in it is used.
    static class NamespaceAnchor
    {
    }
}
