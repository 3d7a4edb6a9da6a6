/*
 * View model for the navigation menu. It copies the category, flat and grouped item lists built by
 * NavigationItemsDefinition, and keeps the history item's badge in step with counts delivered
 * through MessagingCenter. Only NavigationItemsGroupedByCategory raises PropertyChanged when
 * replaced, while the other lists and the capture-logo flag are read without notification.
 */
using TALDEVAN.Framework;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using TALDEVAN.Models;
using System.Collections.Generic;
using TALDEVAN.i18n;
using System.Linq;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Managers;
using static TALDEVAN.Services.WebApi.AuthenticationService;

namespace TALDEVAN.ViewModels.Navigation
{
    internal class NavigationViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public NavigationViewModel()
        {
            NavigationItemsDefinition.InitializeNavigationItems();
            NavigationItemsCategories = NavigationItemsDefinition.NavigationItemsCategories;
            AllNavigationItems = NavigationItemsDefinition.AllNavigationItems;
            NavigationItemsGroupedByCategory = NavigationItemsDefinition.NavigationItemsGroupedByCategory;
            // Subscribing before asking CaptureEventManager to update the badge lets any
            // UpdateBadge message sent during that call reach this instance.
            MessagingCenter.Subscribe<object, int>(this, "UpdateBadge", OnUpdateUploadBadge);
            SingletonBase<CaptureEventManager>.Instance.UpdateSyncCountingBadge();
        }

        public Dictionary<string, NavigationCategory> NavigationItemsCategories { get; set; }

        public List<MainMenuItem> AllNavigationItems { get; set; }

        List<NavigationGroup> _navigationItemsGroupedByCategory;
        public List<NavigationGroup> NavigationItemsGroupedByCategory

        {
            get => _navigationItemsGroupedByCategory;
            set
            {
                _navigationItemsGroupedByCategory = value;
                RaisePropertyChanged(nameof(NavigationItemsGroupedByCategory));
            }
        }

        public bool IsCaptureLogoVisible
        {
            // Evaluated from the activated modules on each read, and no notification is raised
            // when they change.
            get { return AuthenticationService.Instance.ActivatedModules.HasFlag(AppModules.EspCapture); }
        }

        void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnUpdateUploadBadge(object arg1, int badgeCount)
        {
            // The history entry is found by its localized title, so its Name must equal that
            // resource string. A null list or no match leaves every badge untouched.
            var menuHistory = AllNavigationItems?.FirstOrDefault(i => i.Name == TALDEVANResource.historyPageTitle);
            if (menuHistory == null)
                return;

            // A count of 0 becomes "0", which BadgeText stores as null. The explicit notification
            // is needed because the setter raises none.
            menuHistory.BadgeText = badgeCount.ToString();
            menuHistory.RaisePropertyChanged(nameof(menuHistory.BadgeText));
        }
    }
}
