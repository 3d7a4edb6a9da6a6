using TALDEVAN.ViewModels;

namespace TALDEVAN
{
    /// <summary>
    /// A page bound to its view model, the locator's shared instance, which exists before the
    /// page's InitializeComponent runs.
    /// </summary>
    public class BaseContentPage<T> : MainBaseContentPage where T : BaseViewModel, new()
    {
        public T ViewModel { get; set; }

        public BaseContentPage()
        {
            ViewModel = ViewModelLocator.Instance.Get<T>();
            BindingContext = ViewModel;
        }

        protected virtual void Initialize()
        {
        }
    }
}
