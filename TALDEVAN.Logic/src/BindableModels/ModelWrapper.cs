using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Prism.Mvvm;

namespace TALDEVAN.Logic.BindableModels
{
    /// <summary>
    /// A bindable face of a model: each property writes the model's property of the same name.
    /// </summary>
    public class ModelWrapper<T> : BindableBase
    {
        public ModelWrapper(T model)
        {
            Model = model;
        }

        public T Model { get; }

        protected void Set<TValue>(TValue value, [CallerMemberName] string propertyName = null)
        {
            typeof(T).GetProperty(propertyName).SetValue(Model, value);
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Keeps the model's list (when it has one) the same as the bindable collection.
        /// </summary>
        protected void RegisterCollection<TItem>(ObservableCollection<TItem> collection, List<TItem> modelCollection)
        {
            collection.CollectionChanged += (s, e) =>
            {
                modelCollection?.Clear();
                modelCollection?.AddRange(collection);
            };
        }
    }
}
