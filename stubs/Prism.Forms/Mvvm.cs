// Stand-in for Prism 7.x Prism.Mvvm: BindableBase and the ViewModelLocator that sets a view's view model by convention.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        // Set by the application to resolve view models from its container; plain construction until then.
        internal static Func<BindableObject, Type, object> ViewModelFactory = (view, type) => Activator.CreateInstance(type);

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        // Convention: Xxx.Views.MainPage -> Xxx.ViewModels.MainPageViewModel (a name ending in "View" takes "Model").
        static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool?)newValue != true)
                return;
            var viewType = bindable.GetType();
            var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = viewName.EndsWith("View") ? "Model" : "ViewModel";
            var viewModelType = Type.GetType($"{viewName}{suffix}, {viewType.Assembly.FullName}");
            if (viewModelType != null)
                bindable.BindingContext = ViewModelFactory(bindable, viewModelType);
        }
    }
}
