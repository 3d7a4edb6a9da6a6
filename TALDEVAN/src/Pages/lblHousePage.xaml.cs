/*
 * Loads the page's XAML and makes a click on BtnClose pop the top page from the modal navigation
 * stack.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    public partial class lblHousePage : ContentPage
    {
        public lblHousePage()
        {
            // Creates BtnClose, so it must come before the Clicked subscription.
            InitializeComponent();

            BtnClose.Clicked += async (s, e) => {
                await Navigation.PopModalAsync();
            };
        }
    }
}
