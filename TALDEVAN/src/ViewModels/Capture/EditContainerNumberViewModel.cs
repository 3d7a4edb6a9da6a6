/*
 * Edits one container item's type and number in a modal page. Init copies the values off the item,
 * and Validate writes them back only when the number is non-blank. It then selects the item and
 * puts it into ContainerSelectionViewModel's ContainersList through the locator. A new item is
 * appended, while an existing one is removed and reinserted at the same index, so either way the
 * list raises CollectionChanged and Done is re-evaluated.
 */
using TALDEVAN.Framework;
using TALDEVAN.Services;
using System;
using System.Collections.Generic;
using static TALDEVAN.Models.EventModel;
using Xamarin.Forms;

namespace TALDEVAN.ViewModels.Capture
{
    public class EditContainerNumberViewModel : BaseViewModel
    {
        private ContainerSelectionViewModel.ContainerItemViewModel _containerItemVm;

        private string _containerType;

        public string ContainerType
        {
            get => _containerType;
            set => SetPropertyChanged(ref _containerType, value);
        }

        private string _containerNumber;

        public string ContainerNumber
        {
            get => _containerNumber;
            set
            {
                SetPropertyChanged(ref _containerNumber, value);
                // The error shows while typing only for an empty value; a whitespace-only number
                // is caught at Validate.
                IsErrorVisible = String.IsNullOrEmpty(value);
            }
        }

        private bool _isTypeReadonly;

        public bool IsTypeReadonly
        {
            get => _isTypeReadonly;
            set => SetPropertyChanged(ref _isTypeReadonly, value);
        }

        private bool _isErrorVisible;

        public bool IsErrorVisible
        {
            get => _isErrorVisible;
            set => SetPropertyChanged(ref _isErrorVisible, value);
        }

        public Command CancelCommand { get; }

        public Command ValidateCommand { get; }

        public EditContainerNumberViewModel()
        {
            CancelCommand = new Command(OnCancelExecuted);
            ValidateCommand = new Command(OnValidateExecuted);
        }

        /// <summary>
        /// The type becomes read-only when the item already has one. The ContainerNumber setter
        /// sets the error flag first, and the last line then overrides it, so the error shows up
        /// front only when a type exists but the number is empty; for a blank new item (no type,
        /// null number) it ends up false.
        /// </summary>
        public void Init(ContainerSelectionViewModel.ContainerItemViewModel containerItemVm)
        {
            _containerItemVm = containerItemVm;
            ContainerType = _containerItemVm.Container.ContainerType;
            ContainerNumber = _containerItemVm.Container.Number;

            var hasContainerType = !string.IsNullOrEmpty(containerItemVm.Container.ContainerType);
            IsTypeReadonly = hasContainerType;
            IsErrorVisible = hasContainerType && String.IsNullOrEmpty(containerItemVm.Container.Number);
        }

        private async void OnValidateExecuted(object obj)
        {
            // Values are written to the item only once the number is valid, so a blank number
            // never ends up on the item and Cancel leaves it as it was.
            IsErrorVisible = string.IsNullOrWhiteSpace(ContainerNumber);

            if (IsErrorVisible)
                return;

            _containerItemVm.IsSelected = true;
            _containerItemVm.Container.ContainerType = ContainerType;
            _containerItemVm.Container.Number = ContainerNumber;

            var list = SingletonBase<ViewModelLocator>.Instance.ContainerSelectionViewModel.ContainersList;
            // Reference equality locates the item; removing and reinserting it makes the
            // collection raise change events even when only its contents changed.
            var existingIndex = list.IndexOf(_containerItemVm);
            if (existingIndex == -1)
            {
                list.Add(_containerItemVm);
            }
            else
            {
                list.Remove(_containerItemVm);
                list.Insert(existingIndex, _containerItemVm);
            }

            await SingletonBase<NavigationService>.Instance.PopModalAsync();
        }

        private async void OnCancelExecuted(object obj)
        {
            await SingletonBase<NavigationService>.Instance.PopModalAsync();
        }
    }
}
