/*
 * Base view model that reacts to page lifecycle calls, tracks busy and connectivity state, and
 * runs tasks under a shared cancellation source. The page calls the explicit IPageLifeCycleEvent
 * members, which refresh IsOnline and then call the overridable hooks. Overrides must call base to
 * keep the connectivity subscribe and unsubscribe paired. On disappearing, a dirty model is saved
 * through the virtual Save, which does nothing here. Busy shows a progress HUD for a using block
 * and hides it when the last open instance across all view models is disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Interfaces;
using static TALDEVAN.Models.GenericModel;
using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN
{
    public class BaseViewModel : BaseNotify, IPageLifeCycleEvent
    {
        protected Guid InstanceId { get; } = Guid.NewGuid();

        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private bool          _isBusy;
        private bool _isOnline = App.IsOnline;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetPropertyChanged(ref _isBusy, value);
        }

        public bool IsOnline
        {
            get => _isOnline;
            set => SetPropertyChanged(ref _isOnline, value);
        }

        void IPageLifeCycleEvent.OnAppearing()
        {
            IsOnline = App.IsOnline;
            OnAppearing();
        }

        void IPageLifeCycleEvent.OnBackButtonPressed()
        {
            OnBackButtonPressed();
        }

        async void IPageLifeCycleEvent.OnDisappearing()
        {
            OnDisappearing();

            if (IsDirty)
            {
                // The method is async void, so the page does not wait for this save before it
                // finishes disappearing.
                await Save(nameof(IPageLifeCycleEvent.OnDisappearing));
            }
        }

        protected virtual void OnAppearing()
        {
            MessagingCenter.Subscribe<App, bool>(this, MessageKeys.ConnectivityChanged, OnNetworkChangedOccurred);
        }
        protected virtual void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<App, bool>(this, MessageKeys.ConnectivityChanged);
        }
        protected virtual void OnBackButtonPressed() { }

        protected virtual void OnNetworkChangedOccurred(App app, bool isConnected)
        {
            IsOnline = isConnected;
        }

        public Action<Exception> OnTaskException { get; set; }

        public async Task RunSafeNet(Task task, bool notifyOnError = true)
        {
            // Errors go to OnExceptionOccured, and the task runs with whichever token source is
            // current at call time.
            await TaskHelper.RunSafeNet(task, notifyOnError, OnExceptionOccured, _cancellationTokenSource);
        }

        public void OnExceptionOccured(Exception exception)
        {
            MessagingCenter.Send(exception, MessageKeys.ExceptionOccurred);
        }

        public CancellationToken GetNewCancellationToken()
        {
            // The previous source is replaced without being cancelled, so tokens handed out
            // earlier are no longer reached by CancelTasks.
            _cancellationTokenSource = new CancellationTokenSource();
            return _cancellationTokenSource.Token;
        }

        public virtual void CancelTasks()
        {
            // Skips a second Cancel on a source already cancelled; a fresh source comes only from
            // GetNewCancellationToken.
            if (_cancellationTokenSource.IsCancellationRequested || !_cancellationTokenSource.Token.CanBeCanceled)
                return;

            _cancellationTokenSource.Cancel();
        }

        public bool IsCancellationRequested()
        {
            return _cancellationTokenSource.IsCancellationRequested;
        }

        public virtual async Task<bool> Save([System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null)
        {
            return false;
        }

        protected async void ReleaseIsBusyAfterDelay(int delayMs = 1000)
        {
            await Task.Delay(delayMs);
            IsBusy = false;
        }
    }

    public class Busy : IDisposable
    {
        private static int ActiveHudCnt;
        private readonly BaseViewModel _viewModel;

        public Busy(BaseViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.IsBusy = true;
            // Static count shared by every view model: with two Busy blocks open, disposing the
            // first leaves the count at 1 and the HUD up, though that view model's IsBusy is
            // already false.
            ActiveHudCnt += 1;
            Device.BeginInvokeOnMainThread(() => App.Current.Hud.DisplayProgress(i18n.ESPResource.commonHUDworking));
        }

        public void Dispose()
        {
            _viewModel.IsBusy = false;
            ActiveHudCnt -= 1;
            if (ActiveHudCnt > 0) return;
            Device.BeginInvokeOnMainThread(() => App.Current.Hud.Dismiss());
        }

        public static void EnsureDismissed()
        {
            // Hides the HUD without touching ActiveHudCnt.
            Device.BeginInvokeOnMainThread(() => App.Current.Hud.Dismiss());
        }
    }
}
