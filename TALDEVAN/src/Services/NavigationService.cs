/*
 * Keeps one shared Xamarin.Forms INavigation, maps string page keys to page types, and builds
 * pages by reflection. The push methods first prepare a view model for the key through
 * InitViewModel, then create the page and push it on the main thread. Pop methods set
 * _isNavigating while they run, and the readers of the stacks poll it every 250 ms before taking
 * _navLocker. Init must run before any key-based call, because it builds the key table.
 * SetDetailPage and GoToRegisterPage replace the shared Navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using TALDEVAN.Pages;
using TALDEVAN.Pages.Navigation;
using TALDEVAN.Tools;
using TALDEVAN.ViewModels;
using TALDEVAN.ViewModels.Authentication;
using TALDEVAN.ViewModels.Capture;
using Xamarin.Forms;
using INavigation = Xamarin.Forms.INavigation;

namespace TALDEVAN.Services
{
    public class NavigationService : SingletonBase<NavigationService>, ISingletonManageable
    {
        /// <summary>
        /// _navLocker guards swaps of Navigation and the stack snapshots taken from it.
        /// _isNavigating marks a pop in progress, so PopAsync, GetActivePage,
        /// GetFromNavigationStack, PopToRootAsync and AllowBackNavigation wait in 250 ms steps
        /// until it clears before reading the stacks.
        /// </summary>
        private readonly object _navLocker = new object();
        private bool _isNavigating = false;

        /// <summary>
        /// Stays null until Init runs. GetFromNavigationStack returns null in that state, while
        /// GetPage(string) needs it to be set.
        /// </summary>
        private Dictionary<string, Type> _pageKeys;
        /// <summary>
        /// The as-cast yields null whenever the main page is not a MasterDetailPage, for example
        /// after GoToRegisterPage has set a RegisterPage.
        /// </summary>
        private MasterDetailPage MasterDetailPage => Application.Current.MainPage as MasterDetailPage;
        public INavigation Navigation { get; private set; }
        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while pages are pushed
        /// or popped.
        /// </summary>
        public IReadOnlyList<Page> ModalStack { get { lock (_navLocker) return Navigation.ModalStack.ToList(); } }

        /// <summary>
        /// Calling this again replaces both the navigation and the whole key table. Several keys
        /// are literal strings that differ from the class they map to, such as "CaptureLoginPage"
        /// for LoginPage, so callers must pass the key, not the class name. InitViewModel switches
        /// on the same keys, so a new page that needs view model setup also needs a case there.
        /// </summary>
        public void Init(INavigation navigation)
        {
            Navigation = navigation;
            _pageKeys = new Dictionary<string, Type>
            {
                {
                    "CaptureLoginPage",
                    typeof(LoginPage)
                },
                {
                    "ErrorScanningScanningPage",
                    typeof(Pages.Modal.ErrorScanningPage)
                },
                {
                    nameof(Pages.Capture.CaptureEventPage),
                    typeof(Pages.Capture.CaptureEventPage)
                },
                {
                    nameof(Pages.Capture.ChooseScanActionPage),
                    typeof(Pages.Capture.ChooseScanActionPage)
                },
                {
                    nameof(ManualSearchPage),
                    typeof(Pages.ManualSearchPage)
                },
                {
                    nameof(Pages.Capture.EditContainerNumberPage),
                    typeof(Pages.Capture.EditContainerNumberPage)
                },
                {
                    nameof(EventProcessSelectionPage),
                    typeof(Pages.EventProcessSelectionPage)
                },
                {
                    nameof(CheckEventsCompletenessPage),
                    typeof(Pages.CheckEventsCompletenessPage)
                },
                {
                    nameof(CheckEventsResultPage),
                    typeof(Pages.CheckEventsResultPage)
                },
                {
                    "ResetPasswordPage",
                    typeof(Pages.Settings.SettingsResetPassPage)
                },
                {
                    "DefinePasswordPage",
                    typeof(Pages.Settings.SettingsChangePassPage)
                },
                {
                    nameof(ContainerSelectionPage),
                    typeof(Pages.ContainerSelectionPage)
                },
                {
                    nameof(Pages.Capture.ReferencePage),
                    typeof(Pages.Capture.ReferencePage)
                },
                {
                    nameof(Pages.Capture.EventPiecePage),
                    typeof(Pages.Capture.EventPiecePage)
                },
                {
                    nameof(Pages.Capture.AirShipmentWarningPage),
                    typeof(Pages.Capture.AirShipmentWarningPage)
                },
                {
                    nameof(Pages.Settings.MoveAccountPage),
                    typeof(Pages.Settings.MoveAccountPage)
                },
                {
                    "RegisterEspCapturePage",
                    typeof(RegisterPage)
                },
                {
                    nameof(Pages.Validate.LabelValidationPage),
                    typeof(Pages.Validate.LabelValidationPage)
                }
            };
        }

        /// <summary>
        /// Navigation is cleared under the lock first, so the pop methods see null and return. The
        /// main page is then swapped to a new RegisterPage on the main thread. Navigation stays
        /// null until Init or SetDetailPage sets it again.
        /// </summary>
        public void GoToRegisterPage()
        {
            lock (_navLocker)
            {
                Navigation = null;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                App.Current.MainPage = new RegisterPage();
            });
        }

        /// <summary>
        /// Runs on the main thread, so the method returns before the swap takes place. It wraps a
        /// fresh page in a NavigationPage, makes that the Detail of the current MasterDetailPage,
        /// and adopts its Navigation, so later pushes land in the new detail stack. It needs the
        /// main page to be a MasterDetailPage.
        /// </summary>
        public void SetDetailPage(Type pageType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (_navLocker)
                {
                    var navPage = new NavigationPage(GetPage(pageType));
                    MasterDetailPage.Detail = navPage;
                    Navigation = navPage.Navigation;
                }
            });
        }

        /// <summary>
        /// Assigning a new NavigationViewModel makes the menu rebind with current data. The method
        /// does nothing when there is no MasterDetailPage or no Master.
        /// </summary>
        public void RefreshMenu()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (MasterDetailPage?.Master == null)
                    return;
                MasterDetailPage.Master.BindingContext = new ViewModels.Navigation.NavigationViewModel();
            });
        }

        /// <summary>
        /// No view model is prepared here, because there is no key. The push is started without
        /// awaiting it, so the method returns once the push has begun. The catch covers creating
        /// the page and starting the push.
        /// </summary>
        public void PushModalAsync(Type pageType)
        {
            try
            {
                lock (_navLocker)
                {
                    Navigation.PushModalAsync(new NavigationPage(GetPage(pageType)));
                }
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e);
                $"Navigation to {pageType} failed with {e.Message}".ToToast(ToastNotificationType.Error, null);
            }
        }

        /// <summary>
        /// Passes a null parameter on to InitViewModel. For "CaptureLoginPage", the null becomes
        /// false through the bool? cast.
        /// </summary>
        public async Task PushAsync(string pageKey, bool animated = false)
        {
            await PushAsync(pageKey, null, animated);
        }

        public async Task PushModalAsync(string pageKey, bool animated = false)
        {
            await PushModalAsync(pageKey, null, animated);
        }

        /// <summary>
        /// The view model is initialised before the page is constructed, so the page starts against
        /// prepared state. An unknown key throws inside GetPage, and the catch reports it and shows
        /// an error toast. On iOS the main-thread task is not awaited, so the method can return
        /// before the push completes. On other platforms it waits for the push.
        /// </summary>
        public async Task PushAsync(string pageKey, object parameter, bool animated = false)
        {
            try
            {
                await InitViewModel(pageKey, parameter);
                if (Device.RuntimePlatform == Device.iOS)
                    TaskHelper.RunOnMainThread(async () => await Navigation.PushAsync(GetPage(pageKey), animated));
                else
                    await TaskHelper.RunOnMainThread(async () => await Navigation.PushAsync(GetPage(pageKey), animated));
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e);
                $"Navigation to {pageKey} failed with {e.Message}".ToToast(ToastNotificationType.Error, null);
            }
        }

        /// <summary>
        /// The page is wrapped in a NavigationPage, so the modal gets its own navigation bar and
        /// stack. This is why GetFromNavigationStack and AllowBackNavigation look through a
        /// NavigationPage to its CurrentPage.
        /// </summary>
        public async Task PushModalAsync(string pageKey, object parameter, bool animated = false)
        {
            try
            {
                await InitViewModel(pageKey, parameter);
                if (Device.RuntimePlatform == Device.iOS)
                    TaskHelper.RunOnMainThread(async () => await Navigation.PushModalAsync(new NavigationPage(GetPage(pageKey)), animated));
                else
                    await TaskHelper.RunOnMainThread(async () => await Navigation.PushModalAsync(new NavigationPage(GetPage(pageKey)), animated));
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e);
                $"Navigation to {pageKey} failed with {e.Message}".ToToast(ToastNotificationType.Error, null);
            }
        }

        /// <summary>
        /// The NavigationItem itself is the view model parameter, and its TargetPageKey selects
        /// both the InitViewModel case and the page type.
        /// </summary>
        public async Task PushAsync(NavigationItem item, bool animated = false)
        {
            try
            {
                await InitViewModel(item.TargetPageKey, item);
                if (Device.RuntimePlatform == Device.iOS)
                    TaskHelper.RunOnMainThread(async () => await Navigation.PushAsync(GetPage(item.TargetPageKey), animated));
                else
                    await TaskHelper.RunOnMainThread(async () => await Navigation.PushAsync(GetPage(item.TargetPageKey), animated));
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e);
                $"Navigation to {item.TargetPageKey} failed with {e.Message}".ToToast(ToastNotificationType.Error, null);
            }
        }

        /// <summary>
        /// Unlike the string-key modal overloads, this one pushes the bare page without a
        /// NavigationPage wrapper.
        /// </summary>
        public async Task PushModalAsync(NavigationItem item, bool animated = false)
        {
            try
            {
                await InitViewModel(item.TargetPageKey, item);
                if (Device.RuntimePlatform == Device.iOS)
                    TaskHelper.RunOnMainThread(async () => await Navigation.PushModalAsync(GetPage(item.TargetPageKey), animated));
                else
                    await TaskHelper.RunOnMainThread(async () => await Navigation.PushModalAsync(GetPage(item.TargetPageKey), animated));
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e);
                $"Navigation to {item.TargetPageKey} failed with {e.Message}".ToToast(ToastNotificationType.Error, null);
            }
        }

        /// <summary>
        /// Pops without animation.
        /// </summary>
        public async Task PopModalAsync()
        {
            await PopModalAsync(false);
        }

        /// <summary>
        /// The null check, the empty-stack check and setting the flag all happen in one lock, so no
        /// other holder of _navLocker sees the stack between the check and the flag. With no
        /// navigation or no modal, the method returns without touching the flag. A popped
        /// MainBaseContentPage gets DetachPage.
        /// </summary>
        public async Task PopModalAsync(bool animated)
        {
            lock (_navLocker)
            {
                if (Navigation == null)
                    return;
                if (Navigation.ModalStack.Count == 0)
                    return;
                _isNavigating = true;
            }

            try
            {
                await TaskHelper.RunOnMainThread(async () => {
                    var page = await Navigation.PopModalAsync(animated);
                    if (page is MainBaseContentPage contentPage)
                        contentPage.DetachPage();
                });
            }
            finally
            {
                // The flag is cleared whether the pop returns normally or throws.
                _isNavigating = false;
            }
        }

        /// <summary>
        /// The method first waits out any running pop, then claims the flag under the lock. The pop
        /// is always animated. It returns quietly when Navigation is null or the stack is empty.
        /// </summary>
        public async Task PopAsync()
        {
            while (_isNavigating)
            {
                await Task.Delay(250);
            }
            lock (_navLocker)
            {
                if (Navigation == null)
                    return;
                if (Navigation.NavigationStack.Count == 0)
                    return;
                _isNavigating = true;
            }

            try
            {
                await TaskHelper.RunOnMainThread(async () => {
                    var page = await Navigation.PopAsync(true);
                    if (page is MainBaseContentPage contentPage)
                        contentPage.DetachPage();
                });
            }
            finally
            {
                _isNavigating = false;
            }
        }

        /// <summary>
        /// The push methods catch this exception and turn it into a report and a toast.
        /// </summary>
        private Page GetPage(string pageKey)
        {
            if (_pageKeys.ContainsKey(pageKey) == false)
                throw new Exception("CreatePage: no page with key " + pageKey + " defined");

            return GetPage(_pageKeys[pageKey]);
        }

        /// <summary>
        /// Each call builds a new instance, so the page type needs a public parameterless
        /// constructor.
        /// </summary>
        private Page GetPage(Type pageType)
        {
            return (Page)Activator.CreateInstance(pageType);
        }

        /// <summary>
        /// A modal page takes precedence over the navigation stack. When there is no modal, the
        /// result is the top of the navigation stack, or null when that stack is empty.
        /// </summary>
        public async Task<Page> GetActivePage()
        {
            while (_isNavigating)
            {
                await Task.Delay(250);
            }
            lock (_navLocker)
            {
                if (Navigation.ModalStack != null && Navigation.ModalStack.Count > 0)
                    return Navigation.ModalStack.Last();
                else
                    return Navigation.NavigationStack?.LastOrDefault();
            }
        }

        /// <summary>
        /// Keys without a case need no preparation. Parameters are cast with as, so a parameter of
        /// the wrong type reaches Init as null. The exception is "CaptureLoginPage", where a
        /// non-bool parameter throws InvalidCastException, which is caught here. Failures are
        /// reported with Warning severity and swallowed, so navigation still goes on with whatever
        /// state the view model already holds.
        /// </summary>
        public async Task InitViewModel(string pageKey, object parameter)
        {
            try
            {
                switch (pageKey)
                {
                    case nameof(Pages.Capture.ReferencePage):
                        await SingletonBase<ViewModelLocator>.Instance.ReferenceViewModel.Init(parameter as ReferenceViewModel.NavigationViewModel);
                        break;
                    case nameof(Pages.Capture.EventPiecePage):
                        await SingletonBase<ViewModelLocator>.Instance.EventPieceViewModel.Init(parameter as EventPieceViewModel.NavigationViewModel, false);
                        break;
                    case nameof(ManualSearchPage):
                        await SingletonBase<ViewModelLocator>.Instance.ManualSearchViewModel.Init(parameter);
                        break;
                    case nameof(Pages.Capture.AirShipmentWarningPage):
                        await SingletonBase<ViewModelLocator>.Instance.AirShipmentWarningViewModel.Init(parameter as AirShipmentWarningViewModel.NavigationViewModel);
                        break;
                    case nameof(ContainerSelectionPage):
                        SingletonBase<ViewModelLocator>.Instance.ContainerSelectionViewModel.Init(parameter as NavigationItem);
                        break;
                    case nameof(Pages.Capture.EditContainerNumberPage):
                        SingletonBase<ViewModelLocator>.Instance.EditContainerNumberViewModel.Init(parameter as ContainerSelectionViewModel.ContainerItemViewModel);
                        break;
                    case "CaptureLoginPage":
                        SingletonBase<ViewModelLocator>.Instance.LoginViewModel.Init((bool?)parameter ?? false);
                        break;
                    case nameof(Pages.Capture.CaptureEventPage):
                        // The view model is only re-initialised when the parameter has the
                        // expected type. Otherwise it keeps its earlier state.
                        if (parameter is CaptureEventViewModel.NavigationViewModel captureEventParams)
                            await SingletonBase<ViewModelLocator>.Instance.CaptureEventViewModel.Init(captureEventParams);
                        break;
                    case "DefinePasswordPage":
                        // A ResetBindingModel selects reset mode, and any other parameter, null
                        // included, selects change-password mode.
                        if (!(parameter is ResetBindingModel data))
                            SingletonBase<ViewModelLocator>.Instance.SettingsChangePassViewModel.InitForChange();
                        else
                            SingletonBase<ViewModelLocator>.Instance.SettingsChangePassViewModel.InitForReset(data);
                        break;
                }
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e, AppCenterManager.Severity.Warning);
            }
        }

        /// <summary>
        /// The method searches the navigation stack first, then the modal stack, and returns the
        /// first match. A page matches when its exact type is the mapped type, or when it is a
        /// NavigationPage whose CurrentPage has that exact type, so subclasses do not match. For
        /// example, a modal NavigationPage around a LoginPage is found under "CaptureLoginPage". It
        /// returns null for an unknown key or before Init.
        /// </summary>
        public async Task<Page> GetFromNavigationStack(string pageKey)
        {
            if (Navigation == null || _pageKeys == null)
                return null;
            if (!_pageKeys.ContainsKey(pageKey))
                return null;
            var pageType = _pageKeys[pageKey];
            Func<Page, bool> isPageOfType = p => p != null && (p.GetType() == pageType || (p is NavigationPage && ((NavigationPage)p).CurrentPage.GetType() == pageType));

            while (_isNavigating)
            {
                await Task.Delay(250);
            }
            lock (_navLocker)
            {
                var page = Navigation.NavigationStack.ToList()
                    .FirstOrDefault(isPageOfType);
                if (page != null)
                    return page;
            }
            // The wait is repeated because a pop may have started between the two locked searches.
            while (_isNavigating)
            {
                await Task.Delay(250);
            }
            lock (_navLocker)
            {
                return Navigation.ModalStack.ToList().FirstOrDefault(isPageOfType);
            }
        }

        /// <summary>
        /// Also true for a page found only in the modal stack.
        /// </summary>
        public async Task<bool> IsInNavigationStack(string pageKey)
        {
            return await GetFromNavigationStack(pageKey) != null;
        }

        /// <summary>
        /// Under the lock, the method detaches every page above the root from the top down, then
        /// pops. For example, with the stack [Home, A, B], B is detached, then A, and Home is kept.
        /// It returns when the stack is empty.
        /// </summary>
        public async Task PopToRootAsync()
        {
            while (_isNavigating)
            {
                await Task.Delay(250);
            }
            lock (_navLocker)
            {
                if (Navigation.NavigationStack.Count == 0)
                    return;
                var navStack = Navigation.NavigationStack.ToList();
                for (int i = navStack.Count - 1; i > 0; i--)
                {
                    if (navStack[i] is MainBaseContentPage basePage)
                        basePage.DetachPage();

                }
                _isNavigating = true;
            }
            try
            {
                await TaskHelper.RunOnMainThread(async () => await Navigation.PopToRootAsync());
            }
            finally
            {
                _isNavigating = false;
            }
        }

        /// <summary>
        /// Returns true only when the caller should let the back action proceed normally. With a
        /// modal open, the result is false only if the top modal, unwrapped from its
        /// NavigationPage, is a login or register page. With exactly one page on the navigation
        /// stack, the result is always false. With more pages, or with no stacks, the result is
        /// true. An exception is reported and gives false.
        /// </summary>
        public async Task<bool> AllowBackNavigation()
        {
            try
            {
                while (_isNavigating)
                {
                    await Task.Delay(250);
                }

                lock (_navLocker)
                {
                    //check modal stack
                    if (Navigation.ModalStack != null && Navigation.ModalStack.Count >= 1)
                    {
                        var topPage = Navigation.ModalStack.Last();
                        if (topPage is NavigationPage navPage)
                            topPage = navPage.CurrentPage;
                        var rootPage = topPage is LoginPage || topPage is RegisterPage;
                        return !rootPage;
                    }
                    else if(Navigation.NavigationStack != null && Navigation.NavigationStack.Count == 1)
                    {
                        //check if current page is first page in app
                        if (Application.Current.MainPage is NavigationPage navPage && navPage.CurrentPage is RegisterPage)
                            return false; //navigation back on register page is not allowed
                        
                        // Falls back to the Detail itself when the Detail is not a NavigationPage.
                        var page = (MasterDetailPage.Detail as NavigationPage)?.CurrentPage ?? MasterDetailPage.Detail;
                        if (page.GetType() == typeof(Pages.Validate.ValidateHomePage)) //no back navigation allowed
                            return false;
                        else if (page.GetType() != typeof(Pages.Capture.HomePage)) //navigate to capture home page
                            SetDetailPage(typeof(Pages.Capture.HomePage));
                        return false;
                    }
                    return true; //go back on normal navigation stack
                }
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e, AppCenterManager.Severity.Warning);
            }
            return false;
        }

        /// <summary>
        /// The check uses the exact type, so a null main page or any other page, a subclass of
        /// RootPage included, is replaced by a new RootPage. Navigation is not changed here.
        /// </summary>
        public async Task EnsureRootPage()
        {
            if(Application.Current.MainPage?.GetType() != typeof(RootPage))
                await TaskHelper.RunOnMainThread(() =>
                {
                    App.Current.MainPage = new RootPage();
                });
        }
    }
}
