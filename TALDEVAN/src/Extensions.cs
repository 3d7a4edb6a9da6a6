using System;
using System.Threading.Tasks;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using Xamarin.Forms;

namespace TALDEVAN
{
    public static class Extensions
    {
        private static DateTime _lastQuitRequest;

        /// <summary>
        /// Shows the text as a toast through the platform's IToastNotifier, on the main thread.
        /// </summary>
        public static void ToToast(this string text, ToastNotificationType type = ToastNotificationType.Info, string title = null)
        {
            Device.BeginInvokeOnMainThread(() => DependencyService.Get<IToastNotifier>()?.Notify(type, title, text, TimeSpan.FromSeconds(3)));
        }

        /// <summary>
        /// True once the task has finished, whether it ran to completion, faulted or was cancelled.
        /// </summary>
        public static bool IsProcessingDone(this Task task)
        {
            return task.IsCompleted;
        }

        /// <summary>
        /// Back on a top-level page quits only when pressed a second time within two seconds.
        /// </summary>
        public static bool ConfirmAppQuit(this Page page)
        {
            var confirmed = DateTime.Now - _lastQuitRequest < TimeSpan.FromSeconds(2);
            _lastQuitRequest = confirmed ? DateTime.MinValue : DateTime.Now;
            if (!confirmed)
                ESPResource.back.ToToast();
            return confirmed;
        }
    }
}
