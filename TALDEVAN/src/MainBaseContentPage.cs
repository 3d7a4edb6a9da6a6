/*
 * Base page that forwards lifecycle events to a view model implementing IPageLifeCycleEvent,
 * records navigation once per instance, and tears bindings down after the page leaves. OnAppearing
 * runs OnLoaded on first appearance only, then notifies the view model. OnDisappearing notifies it
 * and only afterwards sets HasDisappeared. DetachPage waits on that flag before detaching
 * registered pickers and clearing the binding context, so on a page that never disappears it keeps
 * polling.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN
{
    public class MainBaseContentPage : ContentPage
    {
        private bool _hasSubscribed;

        public bool HasDisappeared { get; set; }
        public Color BarTextColor { get; set; }
        public Color BarBackgroundColor { get; set; }
        protected List<Picker> _pickersToDetach { get; } = new List<Picker>();

        public MainBaseContentPage()
        {
            _hasSubscribed = true;
        }

        public bool HasInitialized { get; private set; }

        protected virtual void OnLoaded()
        {
            TrackPage(new Dictionary<string, string>());
        }

        protected override void OnAppearing()
        {
            HasDisappeared = false;

            if (!_hasSubscribed)
            {
                _hasSubscribed = true;
            }


            if (!HasInitialized)
            {
                HasInitialized = true;
                // Runs the tracking in OnLoaded once; later appearances of the same instance skip
                // it.
                OnLoaded();
            }

            if (BindingContext != null)
            {
                (BindingContext as IPageLifeCycleEvent)?.OnAppearing();
            }

            LogManager.Instance.TrackEvent("Navigation", GetType().Name + " appeared", null, LogLevel.Full);

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            _hasSubscribed = false;

            if (BindingContext != null)
            {
                (BindingContext as IPageLifeCycleEvent)?.OnDisappearing();
            }

            base.OnDisappearing();
            // Set after the view model's handler and base.OnDisappearing, so a DetachPage loop
            // waiting on it resumes only after both.
            HasDisappeared = true;
        }

        public virtual async void DetachPage()
        {
            // Polls every five seconds, but the first check is immediate, so a page already gone
            // detaches without waiting.
            while (!HasDisappeared)
            {
                await Task.Delay(5000);
            }

            if (_pickersToDetach != null)
            {
                foreach (var picker in _pickersToDetach)
                {
                    picker.RemoveBinding(Picker.SelectedIndexProperty);
                    picker.RemoveBinding(Picker.SelectedItemProperty);
                    picker.RemoveBinding(IsVisibleProperty);
                    picker.RemoveBinding(Picker.ItemsSourceProperty);
                    picker.BindingContext = null;

                    // Posted to the main thread, so it may run after the SelectedItem reset below.
                    Device.BeginInvokeOnMainThread(() => picker.ItemDisplayBinding = null);
                    picker.SelectedItem = null;
                }
            }
            await TaskHelper.RunOnMainThread(() => BindingContext = null);
        }

        public void AddToolbarButton(string text = "Done", ContentPage page = null)
        {
            ToolbarItem toolbarItem = new ToolbarItem() {Text = text};

            // Each button added this way pops the current modal when clicked, whichever page it is
            // placed on.
            toolbarItem.Clicked += async delegate { await NavigationService.Instance.PopModalAsync(); };
            
            page = page ?? this;
            
            page.ToolbarItems.Add(toolbarItem);
        }

        protected virtual void TrackPage(Dictionary<string, string> metadata)
        {
            // Dictionary.Add throws if the caller's metadata already holds a Page entry.
            metadata.Add("Page", GetType().Name);

            AppCenterManager.Track("Navigation", metadata);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null)
            {
                // The view model's back handler runs on a thread-pool thread and is not awaited,
                // so the base result below does not wait for it.
                Task.Run(() => ((IPageLifeCycleEvent)BindingContext).OnBackButtonPressed());
            }

            var result = base.OnBackButtonPressed();

            // A page leaves on back when its modal closes or the stack below it is popped; a root
            // page that nothing pops stays on screen with its bindings.
            if (result || Navigation.NavigationStack.Count > 1 || Navigation.ModalStack.Count > 0)
            {
                // DetachPage is async void and returns to this caller at its first await, so back
                // handling is not held up by the detach.
                DetachPage();
            }

            return result;
        }
    }
}
