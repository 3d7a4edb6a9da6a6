/*
 * Page whose BtnClose click awaits PopModalAsync on NavigationService.Instance, closing the
 * topmost modal page.
 */
using System;
using Xamarin.Forms;
using TALDEVAN.Services;
using TALDEVAN.ViewModels.Validate;
using TALDEVAN.Framework;

namespace TALDEVAN.Pages.Validate
{
	public partial class LblHousePage : ContentPage
	{
		public LblHousePage ()
		{
			InitializeComponent ();

			// Must follow InitializeComponent, which is what assigns BtnClose.
			BtnClose.Clicked += async (s, e) =>
            {

                await NavigationService.Instance.PopModalAsync();

			};
		}

	}
}
