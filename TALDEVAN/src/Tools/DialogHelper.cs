/*
 * Shows Xamarin.Forms action sheets and alerts on whichever page NavigationService reports as
 * active. Each method fetches that page first and returns a fallback without showing anything if
 * there is none. Otherwise it switches to the main thread, calls Busy.EnsureDismissed and awaits
 * the page's dialog.
 */
using System;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Services;
using Xamarin.Forms;

namespace TALDEVAN.Tools
{
    public class DialogHelper
    {
        public static async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var activePage = await NavigationService.Instance.GetActivePage();
            if (activePage == null)
            {
                // With no page to show the sheet on, the caller gets the cancel label back, as if
                // the user had cancelled.
                return cancel;
            }

            string result = null;
            
            // The lambda writes result, which is read only after the task returned by
            // RunOnMainThread has been awaited.
            await TaskHelper.RunOnMainThread(async () =>
            {
                Busy.EnsureDismissed();
                result = await activePage.DisplayActionSheet(title, cancel, destruction, buttons);
            });

            return result;
        }

        public static async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var activePage = await NavigationService.Instance.GetActivePage();
            // With no active page, the alert counts as declined.
            if (activePage == null)
                return false;

            bool result = false;
            
            await TaskHelper.RunOnMainThread(async () =>
            {
                Busy.EnsureDismissed();
                result = await activePage.DisplayAlert(title, message, accept, cancel);
            });

            return result;
        }

        public static async Task DisplayAlert(string title, string message, string cancel)
        {
            var activePage = await NavigationService.Instance.GetActivePage();
            if (activePage == null)
                return;
            
            await TaskHelper.RunOnMainThread(async () =>
            {
                Busy.EnsureDismissed();
                await activePage.DisplayAlert(title, message, cancel);
            });
        }
    }
}
