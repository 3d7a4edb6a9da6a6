/*
 * Wraps a SalesPerson in a bindable property so that a page can set or data-bind the sales person
 * this view holds.
 */
using TALDEVAN.Logic.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SalesPersonViewer : ContentView
	{
        #region Class properties
        public SalesPerson SalesPerson
        {
            // Both the getter and the setter use SalesPersonProperty, so bindings and direct
            // assignment share one stored value.
            get => (SalesPerson)GetValue(SalesPersonProperty);
            set => SetValue(SalesPersonProperty, value);
        }
        #endregion
        #region Bindable properties
        /// <summary>
        /// No change callback is registered, so assigning a new value runs no code in this class.
        /// </summary>
        public static readonly BindableProperty SalesPersonProperty =
            BindableProperty.Create(
                "SalesPerson",
                typeof(SalesPerson),
                typeof(SalesPersonViewer),
                default(SalesPerson),
                propertyChanged: null);
        #endregion
        public SalesPersonViewer()
		{
			InitializeComponent();
		}
	}
}
