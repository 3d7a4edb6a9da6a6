/*
 * Code-behind for a reference-search view that forwards its search button click and its
 * reference-type and reference-text changes to subscribers, and clears the home view model's
 * reference error on each change.
 */
using System;
using TALDEVAN.ViewModels.Capture;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class SearchManualReferenceView : ContentView
    {
        /// <summary>
        /// These are public delegate fields rather than events, so outside code can assign or
        /// invoke them; the null-conditional calls skip any that are unset.
        /// </summary>
        public EventHandler<EventArgs> ValueChanged;
        public EventHandler<EventArgs> SearchClicked;
        public SearchManualReferenceView()
        {
            InitializeComponent();
        }

        void BtnSearch_OnClicked(object sender, EventArgs e)
        {
            SearchClicked?.Invoke(sender, e);
        }

        private void DropRefType_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            ClearErrorMessage();
            ValueChanged?.Invoke(sender, e);
        }

        private void RefEntry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ClearErrorMessage();
            ValueChanged?.Invoke(sender, e);
        }

        void ClearErrorMessage()
        {
            if (BindingContext is HomeViewModel homeViewModel )
            {
                homeViewModel.LblErrorCheckReference = null;
            }
        }
    }
}
