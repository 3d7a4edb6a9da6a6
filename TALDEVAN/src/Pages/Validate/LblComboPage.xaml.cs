/*
 * Page whose BtnClose click pops the top modal page through the shared NavigationService.
 */
using System;
using Xamarin.Forms;
using TALDEVAN.Services;
using TALDEVAN.ViewModels.Validate;
using TALDEVAN.Framework;

namespace TALDEVAN.Pages.Validate
{
	public partial class LblComboPage : ContentPage
	{	

		public LblComboPage()
		{
			InitializeComponent();

			// Subscribed after InitializeComponent, because BtnClose is assigned when the XAML
			// loads.
			BtnClose.Clicked += async (s, e) =>
			{

				await NavigationService.Instance.PopModalAsync();

			};
		}

	}
}
