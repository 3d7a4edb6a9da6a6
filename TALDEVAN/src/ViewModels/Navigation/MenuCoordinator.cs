/*
 * Defines the side-menu entries and the static hub that announces menu selection. When tapped, a
 * MainMenuItem does one of four things: it hands the navigator to a custom action, unwinds the
 * stack back to an existing page of its type, pushes its page modally, or sets it as the detail
 * page. Only the last two paths then raise SelectedMenuItemChanged through MenuCoordinator.
 * NavigationGroup is a named list of items for grouped display, and NavigationCategory holds a
 * category's look and its items.
 */
using TALDEVAN.Framework;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TALDEVAN.ViewModels.Navigation
{
    public class MainMenuItem : INotifyPropertyChanged
    {
        private readonly bool _modal;
        private readonly bool _justNotifyNavigateIntent;
        private readonly Action<INavigation> _customNavigation;
        private string _badgeText;

        public event PropertyChangedEventHandler PropertyChanged;

        public Type PageType { get; }
        public string Name { get; }
        public char Icon { get; }
        public string BackgroundImage { get; }

        public string BadgeText
        {
            get => _badgeText;
            set
            {
                // A badge of "0" is stored as null, so a zero count shows no badge. The setter
                // raises no change notification, so callers follow it with RaisePropertyChanged
                // for BadgeText.
                if (value == "0")
                {
                    _badgeText = null;
                    return;
                }
                _badgeText = value;
            }
        }


        /// <summary>
        /// modal picks PushModalAsync over SetDetailPage. justNotifyNavigateIntent makes
        /// NavigateToMenuItem return at once. A customNavigation action replaces all built-in
        /// navigation.
        /// </summary>
        public MainMenuItem(string name, Type pageType, string backgroundImage, char icon = '\uF054', bool modal = false, bool justNotifyNavigateIntent = false, Action<INavigation> customNavigation = null)
        {
            Name = name;
            PageType = pageType;
            Icon = icon;
            BackgroundImage = backgroundImage;
            _modal = modal;
            _justNotifyNavigateIntent = justNotifyNavigateIntent;
            _customNavigation = customNavigation;
        }

        public void NavigateToMenuItem()
        {
            var ns = NavigationService.Instance;

            if (_justNotifyNavigateIntent)
                return;

            // The custom action receives the navigator even when it is null, and this path raises
            // no selection event.
            if (_customNavigation != null)
            {
                _customNavigation(ns.Navigation);
                return;
            }

            // Searches from the top of the stack for the nearest page of this item's type.
            // Example: with four pages and a match at index 1, removeIndex is 2 and removesBefore
            // is 2, so one page is removed at index 2 and PopAsync takes off the top, leaving the
            // match on top. A match already on top, or no match, leaves removesBefore at 0 and
            // opens a new page instead.
            int removesBefore = 0, removeIndex = 0;
            if (ns.Navigation == null)
                return;
            for (int i = ns.Navigation.NavigationStack.Count - 1; i >= 0; i--)
            {
                if (ns.Navigation.NavigationStack[i].GetType() == this.PageType)
                {
                    removeIndex = i + 1;
                    removesBefore = ns.Navigation.NavigationStack.Count - 1 - i;
                    break;
                }
            }
            if (removesBefore > 0)
            {
                //PopToRootAsync isn't supported on Modals -> removing all pages stacked above the page of the view
                for (int k = 1; k < removesBefore; k++)
                {
                    // Each removal shifts the next page down into removeIndex, so the same index
                    // is reused on every pass.
                    ns.Navigation.RemovePage(ns.Navigation.NavigationStack[removeIndex]);
                }
                // PopAsync is not awaited, and this unwinding path returns without raising the
                // selection event.
                ns.Navigation.PopAsync();
                return;
            }
            else if (_modal)
                ns.PushModalAsync(this.PageType);
            else
                ns.SetDetailPage(this.PageType);

            // Reached only after a modal push or a detail-page change.
            MenuCoordinator.RaiseMenuItemSelected(this);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public class NavigationCategory
    {
        public string Name { get; set; }
        public Color BackgroundColor { get; set; }
        public string BackgroundImage { get; set; }
        public List<MainMenuItem> PageList { get; set; }
        public char Icon { get; set; }
    }

    public class NavigationGroup : List<MainMenuItem>
    {
        readonly string _name;

        public NavigationGroup(string name)
        {
            _name = name;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }
    }

    /// <summary>
    /// Because the hub is static, subscribers see selections from every menu item. Events are sent
    /// with typeof(MenuCoordinator) as sender.
    /// </summary>
    public class MenuCoordinator
    {
        #region fields

        public static event EventHandler<MenuEventArgs> SelectedMenuItemChanged;
        public static event EventHandler<EventArgs> PresentMainMenuOnAppearance;

        static MainMenuItem _selectedMainMenuItem;

        #endregion

        #region members

        public static void RaisePresentMainMenuOnAppearance()
        {
            // Subscribers receive null event args here.
            PresentMainMenuOnAppearance?.Invoke(typeof(MenuCoordinator), null);
        }

        public static void RaiseMenuItemSelected(MainMenuItem mainMenuItem)
        {
            // Raises unconditionally and leaves SelectedMainMenuItem unchanged.
            SelectedMenuItemChanged?.Invoke(typeof(MenuCoordinator), new MenuEventArgs(mainMenuItem));
        }

        public static MainMenuItem SelectedMainMenuItem
        {
            get
            {
                return _selectedMainMenuItem;
            }
            set
            {
                // This is a reference comparison, so reassigning the same item raises nothing.
                if (_selectedMainMenuItem != value)
                {
                    _selectedMainMenuItem = value;
                    SelectedMenuItemChanged?.Invoke(typeof(MenuCoordinator), new MenuEventArgs(value));
                }
            }
        }

        public MenuCoordinator()
        {
        }

        #endregion
    }

    public class MenuEventArgs : EventArgs
    {
        public MainMenuItem MainMenuItem { get; }

        public MenuEventArgs(MainMenuItem newMainMenuItem)
        {
            MainMenuItem = newMainMenuItem;
        }
    }

}
