/*
 * Holds one eagerly created instance of each screen's view model and hands them out by type. The
 * constructor fills every property once, so later reads return the same objects. Get<T> finds a
 * view model by reflecting over this class's own properties, and falls back to a fresh instance
 * when no property has that exact type.
 */
using System.Reflection;
using TALDEVAN.Framework;
using TALDEVAN.ViewModels.Authentication;
using TALDEVAN.ViewModels.Capture;
using TALDEVAN.ViewModels.ProcessDriven;
using TALDEVAN.ViewModels.Scanning;
using TALDEVAN.ViewModels.Settings;
using TALDEVAN.ViewModels.Validate;

namespace TALDEVAN.ViewModels
{
	public class ViewModelLocator : SingletonBase <ViewModelLocator>, ISingletonManageable
	{
		#region Properties

		public ErrorScanningViewModel ErrorScanningViewModel { get; private set;}

		public LabelValidationViewModel LabelValidationViewModel { get; private set;}

		/// <summary>
		/// Declared as the base type, so Get&lt;BaseViewModel&gt;() resolves to this instance
		/// rather than creating a new one.
		/// </summary>
		public BaseViewModel MainViewModel { get; private set;}

		public ApplicationViewModel ApplicationViewModel { get; private set;}

		public LoginViewModel LoginViewModel { get; private set;}

		public RegisterViewModel RegisterViewModel { get; private set;}

		public SettingsViewModel SettingsViewModel { get; private set;}

		public SettingsChangePassViewModel SettingsChangePassViewModel { get; private set;}

		public MoveAccountViewModel MoveAccountViewModel { get; private set;}

		public CaptureEventViewModel CaptureEventViewModel { get; private set;}

		public ReferenceViewModel ReferenceViewModel { get; private set;}

		public EventPieceViewModel EventPieceViewModel { get; private set;}

		public ManualSearchViewModel ManualSearchViewModel { get; private set;}

		public AirShipmentWarningViewModel AirShipmentWarningViewModel { get; private set;}

		public ContainerSelectionViewModel ContainerSelectionViewModel { get; private set;}

		public EditContainerNumberViewModel EditContainerNumberViewModel { get; private set;}

		public EventProcessSelectionViewModel EventProcessSelectionViewModel { get; private set;}

		public CheckEventsResultViewModel CheckEventsResultViewModel { get; private set;}

		public HistoryViewModel HistoryViewModel { get; private set;}

		#endregion

		/// <summary>
		/// Each view model is built once, here; none is created lazily, so every one of these
		/// constructors runs when the locator itself is built.
		/// </summary>
		public ViewModelLocator()
		{
			MainViewModel = new BaseViewModel ();
			ErrorScanningViewModel = new ErrorScanningViewModel ();
			LabelValidationViewModel = new LabelValidationViewModel ();
			ApplicationViewModel = new ApplicationViewModel ();
			LoginViewModel = new LoginViewModel ();
			RegisterViewModel = new RegisterViewModel ();
			SettingsViewModel = new SettingsViewModel ();
			SettingsChangePassViewModel = new SettingsChangePassViewModel ();
			MoveAccountViewModel = new MoveAccountViewModel ();
			CaptureEventViewModel = new CaptureEventViewModel ();
			ReferenceViewModel = new ReferenceViewModel ();
			EventPieceViewModel = new EventPieceViewModel ();
			ManualSearchViewModel = new ManualSearchViewModel ();
			AirShipmentWarningViewModel = new AirShipmentWarningViewModel ();
			ContainerSelectionViewModel = new ContainerSelectionViewModel ();
			EditContainerNumberViewModel = new EditContainerNumberViewModel ();
			EventProcessSelectionViewModel = new EventProcessSelectionViewModel ();
			CheckEventsResultViewModel = new CheckEventsResultViewModel ();
			HistoryViewModel = new HistoryViewModel ();
		}

		#region Methods

		public T Get<T>() where T : BaseViewModel, new()
		{
			// DeclaredProperties lists only properties declared on this class, not inherited ones,
			// and the reflection scan is repeated on every call.
			var properties = typeof(ViewModelLocator).GetTypeInfo().DeclaredProperties;

			foreach (var property in properties) {
				// The match is on the exact declared type: asking for a subclass or a base of a
				// property's type does not match that property.
				if (property.PropertyType == typeof(T)) {
					return (T)property.GetValue (this);
				}
			}

			// Reached when no property has type T; the new instance is not stored, so each such
			// call returns a different object.
			return new T ();
		}

		#endregion

	}
}
