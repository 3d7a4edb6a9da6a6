// Stand-in for Prism.Mvvm (Prism is not served): BindableBase, and the view-model auto-wiring that
// finds XPageViewModel for XPage (".Views." -> ".ViewModels.") and has the application build it.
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
            {
                return false;
            }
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
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false, propertyChanged: OnAutowireChanged);

        /// <summary>Builds a view model of the given type for the given view (the application sets it).</summary>
        internal static Func<BindableObject, Type, object> Factory;

        public static bool GetAutowireViewModel(BindableObject view) => (bool)view.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject view, bool value) => view.SetValue(AutowireViewModelProperty, value);

        static void OnAutowireChanged(BindableObject view, object oldValue, object newValue)
        {
            var viewType = view.GetType();
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel";
            var viewModelType = viewType.Assembly.GetType(name);
            if ((bool)newValue && viewModelType != null)
            {
                view.BindingContext = Factory(view, viewModelType);
            }
        }
    }
}
