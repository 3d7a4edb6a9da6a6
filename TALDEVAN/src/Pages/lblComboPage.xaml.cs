/*
 * Loads the page's XAML, then wires BtnClose so that a click pops the top modal page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    public partial class lblComboPage : ContentPage
    {
        public lblComboPage()
        {
            // Must run before the handler is attached, because BtnClose is assigned here.
            InitializeComponent();
            
            BtnClose.Clicked += async (s, e) => {
                await Navigation.PopModalAsync();
            };
        }
    }
}
