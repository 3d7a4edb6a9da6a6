/*
 * Loads one function of a booking when the page is opened with "bookingId" and "functionId"
 * parameters. It stores the function in Function and then raises FunctionLoaded. If the service
 * returns null, it alerts the user and navigates back.
 */
using System;
using Prism.Events;
using Prism.Navigation;
using Prism.Mvvm;
using Prism.Commands;
using TALDEVAN.Logic.Models;
using TALDEVAN.Logic.Services;
using Acr.UserDialogs;

namespace TALDEVAN.ViewModels
{
    public class FunctionDetailsPageViewModel : ViewModelBase
    {
        private Function _function;
        private readonly IBookingService _bookingService;
        private int _bookingId;
        private int _functionId;
        
        /// <summary>
        /// Subscribers get the same instance that was just stored in Function.
        /// </summary>
        public EventHandler<Function> FunctionLoaded;

        public FunctionDetailsPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IBookingService bookingService) :
   base(navigationService, eventAggregator)
        {
            _bookingService = bookingService;
        }

        public Function Function
        {
            get
            {
                return _function;
            }
            set
            {
                SetProperty(ref _function, value);
            }
        }

        public DelegateCommand<int> AcceptFoodItemCommand => new DelegateCommand<int>(AcceptFoodItem);

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Coming back to this page brings no ids: the function shown stays.
            if (!parameters.ContainsKey("functionId"))
            {
                return;
            }
            // Only "functionId" is checked above. Convert.ToInt32 turns a null value into 0.
            _bookingId = Convert.ToInt32(parameters["bookingId"]);
            _functionId = Convert.ToInt32(parameters["functionId"]);
            UserDialogs.Instance.ShowLoading("loading function data...");

            var function = await _bookingService.GetFunction(_bookingId, _functionId);
            // The loading dialog is hidden before the null check, so the failure alert is not
            // covered by it.
            UserDialogs.Instance.HideLoading();
            if (function == null)
            {
                await UserDialogs.Instance.AlertAsync("We were not able to load reqested data.", "Ooops, something went wrong!");
                // Going back on failure keeps the page from staying open with no function to show.
                await NavigationService.GoBackAsync();
                return;
            }

            Function = function;
            FunctionLoaded?.Invoke(this, function);
        }

        private void AcceptFoodItem(int index)
        {
        }
    }
}
