/*
 * Wraps work so that failures are reported and turned into callbacks or toasts instead of reaching
 * the caller. RunSafeNet awaits a task only while App.IsOnline. It reports the innermost exception
 * through AppCenterManager and invokes the callback with the original exception. Server errors are
 * broadcast to the UI, and other errors can raise a toast. RunSafe does the same for synchronous
 * actions. The RunOnMainThread overloads post work to the UI thread and poll a flag until it has
 * finished.
 */
using TALDEVAN.Managers;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALDEVAN.Tools
{
    public class TaskHelper
    {
        /// <summary>
        /// The token is checked only once, before awaiting, and is not passed into the task.
        /// Offline, the task is never awaited here, so its faults are not observed by this method.
        /// </summary>
        public static async Task RunSafeNet(Task task, bool notifyOnError = true, Action<Exception> onExceptionOccured = null, CancellationTokenSource cancellationTokenSrc = null)
        {
            if (App.IsOnline)
            {
                try
                {
                    if (cancellationTokenSrc != null && cancellationTokenSrc.IsCancellationRequested) return;
                    await task;
                }
                catch (TaskCanceledException) { return; }
                catch (Exception e)
                {
                    try
                    {
                        Exception realExp = e;
                        // For AggregateException(A(B)), B is what gets reported, while the
                        // callback still receives the outer aggregate.
                        if (e is AggregateException aggExp)
                        {
                            realExp = aggExp.InnerException;
                            while (realExp?.InnerException != null) realExp = realExp.InnerException;
                        }

                        AppCenterManager.Report(realExp, AppCenterManager.Severity.Warning);
                        onExceptionOccured?.Invoke(e);

                        // A ServerException is reported a second time at Error severity, broadcast
                        // as "Server500ExceptionOccured", and excluded from the toast below.
                        if (e is Framework.ServerException serverExp)
                        {
                            // Notify UI Layer
                            MessagingCenter.Send<App, Framework.ServerException>(App.Current, "Server500ExceptionOccured", serverExp);
                            AppCenterManager.Report(new Exception("Server error occured", serverExp), AppCenterManager.Severity.Error);
                        }

                        if (notifyOnError && !(e is Framework.ServerException)) TALDEVAN.i18n.TALDEVANResource.serverUnavailableForSyncNotification.ToToast(Interfaces.ToastNotificationType.Error, "Error");
                    }
                    catch (Exception exp)
                    {
                        // Failures while handling the error are reported as Critical and
                        // swallowed.
                        AppCenterManager.Report(new Exception($"Failed into Retry task with: {exp.Message}"), AppCenterManager.Severity.Critical);
                    }
                }
            }
            else
            {
                // Offline there is no report: only the callback hears of it, and only when
                // notifyOnError is true.
                if (notifyOnError)
                    onExceptionOccured?.Invoke(new WebException(TALDEVAN.i18n.TALDEVANResource.basePageErrorNoNetwork));
            }
        }

        public static void RunSafe(Action action, Action<Exception> onExceptionOccured = null, CancellationTokenSource cancellationTokenSrc = null)
        {
            try
            {
                if (cancellationTokenSrc != null && cancellationTokenSrc.IsCancellationRequested) return;

                action();
            }
            catch (TaskCanceledException) { return; }
            catch (Exception e)
            {
                Exception realExp = e;
                if (e is AggregateException aggExp)
                {
                    realExp = aggExp.InnerException;
                    while (realExp.InnerException != null) realExp = realExp.InnerException;
                }

                // Failures here are reported at Error severity, whereas RunSafeNet uses Warning.
                // The callback runs, then an Info toast is always shown.
                AppCenterManager.Report(realExp, AppCenterManager.Severity.Error);

                onExceptionOccured?.Invoke(e);
                $"Unexpected error occured: {e.Message}".ToToast(Interfaces.ToastNotificationType.Info, null);
            }
        }

        /// <summary>
        /// Waits by polling every 100 ms, so it returns up to 100 ms after the work ends. If the
        /// work throws, the error is reported and this call still returns.
        /// </summary>
        public static async Task RunOnMainThread(Func<Task> t)
        {
            bool executionDone = false;

            // BeginInvokeOnMainThread returns at once. The async lambda sets the flag in finally
            // only after its awaited work ends, and the polling loop waits on that flag.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await t();
                }
                catch (Exception exp)
                {
                    AppCenterManager.Report(exp, AppCenterManager.Severity.Critical);
                }
                finally
                {
                    executionDone = true;
                }
            });

            while (!executionDone) await Task.Delay(100);
        }

        /// <summary>
        /// Same rule as the async overload: the error is reported and the caller stops waiting.
        /// </summary>
        public static async Task RunOnMainThread(Action a)
        {
            bool executionDone = false;

            // The flag is set after the action runs on the main thread, whether or not it threw.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    a();
                }
                catch (Exception exp)
                {
                    AppCenterManager.Report(exp, AppCenterManager.Severity.Critical);
                }
                finally
                {
                    executionDone = true;
                }
            });

            while (!executionDone) await Task.Delay(100);
        }
    }
}
