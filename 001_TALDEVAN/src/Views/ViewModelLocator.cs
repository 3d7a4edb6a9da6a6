using System.Reflection;
using TALDEVAN.Framework;
using TALDEVAN.ViewModels;

namespace TALDEVAN.Views
{
	public class ViewModelLocator : SingletonBase <ViewModelLocator>, ISingletonManageable
	{
		#region Properties

		public ErrorScanningViewModel ErrorScanningViewModel { get; private set;}

		public LabelValidationViewModel LabelValidationViewModel { get; private set;}

		public BaseViewModel MainViewModel { get; private set;}

		#endregion

		public ViewModelLocator()
		{
			MainViewModel = new BaseViewModel ();
			ErrorScanningViewModel = new ErrorScanningViewModel ();
			LabelValidationViewModel = new LabelValidationViewModel ();
		}

		#region Methods

		/// <summary>
		/// Exact type match: Get&lt;BaseViewModel&gt; yields MainViewModel, never a subclass model.
		/// </summary>
		public T Get<T>() where T : BaseViewModel, new()
		{
			// Inherited properties are not searched.
			var properties = typeof(ViewModelLocator).GetTypeInfo().DeclaredProperties;

			foreach (var property in properties) {
				if (property.PropertyType == typeof(T)) {
					return (T)property.GetValue (this);
				}
			}

			// Unmatched types get a new, unstored instance on every call.
			return new T ();
		}

		#endregion

	}
}
